/*
 * An order line item that SQLite persists and JSON carries, and that raises change notifications
 * so bound views stay in step. Setting Quantidade_Saida or Quantidade_Troca recalculates
 * Quantidade as their difference and then TotalItem. Setting Unitario or Quantidade recalculates
 * only TotalItem. TotalItem is always rebuilt from Quantidade_Saida minus Quantidade_Troca, not
 * from Quantidade, so a Quantidade set directly does not change it.
 */
using System;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValviLin.Regras
{
    public class PedidoItens : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public Int64 ID { get; set; }

        public Int64 IDNota { get; set; }
        public Int64 IDProduto { get; set; }
        public string DescricaoProduto { get; set; }
        public string UnidadeMedidaProduto { get; set; }
        public Double PrecoVendaPadrao { get; set; }

        /// <summary>
        /// Kept out of the JSON, though still a column for SQLite.
        /// </summary>
        [JsonIgnore]
        public String CodigoProduto { get; set; }

        [JsonIgnore]
        private double quantidade;
        public Double Quantidade
        {
            get { return quantidade; }

            set
            {
                // The equality check raises events and totals only on a real change, so setting
                // the same value again does nothing.
                if (quantidade != value)
                {
                    quantidade = value;
                    OnPropertyChanged("Quantidade");
                    TotalizaItem();
                }
            }
        }

        [JsonIgnore]
        private double quantidade_saida;
        public Double Quantidade_Saida
        {
            get { return quantidade_saida; }
            set
            {
                if (quantidade_saida != value)
                {
                    quantidade_saida = value;
                    OnPropertyChanged("Quantidade_Saida");
                    // Quantity must be updated before the total, and TotalizaQuantidade itself
                    // sets Quantidade, which recalculates TotalItem once more.
                    TotalizaQuantidade();
                    TotalizaItem();
                }
            }
        }

        [JsonIgnore]
        private double quantidade_troca;
        public Double Quantidade_Troca
        {
            get { return quantidade_troca; }
            set
            {
                if (quantidade_troca != value)
                {
                    quantidade_troca = value;
                    OnPropertyChanged("Quantidade_Troca");
                    TotalizaQuantidade();
                    TotalizaItem();
                }
            }
        }

        [JsonIgnore]
        private double unitario;
        public Double Unitario
        {
            get { return unitario; }
            set
            {
                if (unitario != value)
                {
                    unitario = value;
                    OnPropertyChanged("Unitario");
                    TotalizaItem();
                }
            }
        }

        /// <summary>
        /// Total do item. Ao editar pelo app não é aplicado calculo percentual de redução ou acréscimo.
        /// </summary>
        [JsonIgnore]
        private double totalitem;
        public Double TotalItem
        {
            get { return totalitem; }
            set
            {
                if (totalitem != value)
                {
                    totalitem = value;
                    OnPropertyChanged("TotalItem");
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0}" , DescricaoProduto );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber that unsubscribes between the null
            // check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void TotalizaQuantidade()
        {
            // Saida 10 with Troca 2 gives Quantidade 8, and the result can be negative if Troca
            // exceeds Saida.
            Quantidade = Quantidade_Saida - Quantidade_Troca;
        }

        private void TotalizaItem()
        {
            // Saida 10, Troca 2 and Unitario 3.5 give (10 - 2) * 3.5 = 28.
            TotalItem = (Quantidade_Saida - Quantidade_Troca) * Unitario;
        }

    }
}
