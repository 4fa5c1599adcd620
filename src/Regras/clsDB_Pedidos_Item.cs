/*
 * Represents one order item stored as a SQLite row, keeping its quantity and line total in step
 * with its quantities and unit price, and raising change notifications for data binding. Setting
 * Quantidade_Saida or Quantidade_Troca recomputes Quantidade as their difference. Those setters,
 * plus the Quantidade and Unitario setters, recompute TotalItem as that difference times Unitario.
 * Static methods insert, update, delete and query rows through the shared connection in Globais,
 * by row ID or by IDNota.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ValviLin.Regras
{
    public class clsDB_Pedidos_Item : INotifyPropertyChanged
    {

        [Newtonsoft.Json.JsonIgnore]
        private Double quantidade;

        [Newtonsoft.Json.JsonIgnore]
        private Double quantidade_saida;

        [Newtonsoft.Json.JsonIgnore]
        private Double quantidade_troca;

        [Newtonsoft.Json.JsonIgnore]
        private Double unitario;

        [Newtonsoft.Json.JsonIgnore]
        private Double totalitem;

        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public Int64 ID { get; set; }
        public Int64 IDNota { get; set; }
        public Int64 IDProduto { get; set; }
        public String DescricaoProduto { get; set; }
        public String UnidadeMedidaProduto { get; set; }
        public Double PrecoVendaPadrao { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String CodigoProduto { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Int64 Sequencia_Item { get; set; }

        public Double Quantidade
        {
            get { return quantidade; }
            set
            {

                // Returning early when the value is unchanged avoids needless notifications. It
                // also stops the chain Saida or Troca setter, then Quantidade setter, then
                // TotalizaItem from recalculating again.
                if (quantidade != value)
                {
                    quantidade = value;
                    OnPropertyChanged("Quantidade");
                    TotalizaItem();
                }
            }
        }

        public Double Quantidade_Saida
        {
            get { return quantidade_saida; }
            set
            {

                if (quantidade_saida != value)
                {
                    quantidade_saida = value;
                    OnPropertyChanged("Quantidade_Saida");
                    // TotalizaQuantidade runs first, and the Quantidade setter it triggers already
                    // recomputes TotalItem. The TotalizaItem that follows finds the same value and
                    // raises nothing. For example, Saida 10, Troca 2 and Unitario 5 give
                    // Quantidade 8 and TotalItem 40.
                    TotalizaQuantidade();
                    TotalizaItem();
                }
            }
        }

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

        public Double TotalItem
        {
            get { return totalitem; }
            // An assigned total lasts only until the next quantity or price change recomputes it.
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
            return string.Format("{0}", DescricaoProduto);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising it is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TotalizaQuantidade()
        {
            // No lower bound is applied, so Troca 5 against Saida 3 yields Quantidade -2.
            this.Quantidade = this.Quantidade_Saida - this.Quantidade_Troca;
        }

        private void TotalizaItem()
        {
            // The total uses Saida minus Troca, not Quantidade. With both at 0, setting Quantidade
            // to 3 and Unitario to 4 still leaves TotalItem at 0.
            this.TotalItem = (this.Quantidade_Saida - this.Quantidade_Troca) * this.Unitario;
        }

        public static void Inserir(clsDB_Pedidos_Item _oItem)
        {
            Globais.conexaoSQLite.Insert(_oItem);
        }

        public static void Atualizar(clsDB_Pedidos_Item _oItem)
        {
            Globais.conexaoSQLite.Update(_oItem);
        }

        public static void Deletar(clsDB_Pedidos_Item _oItem)
        {
            Globais.conexaoSQLite.Delete(_oItem);
        }

        public static clsDB_Pedidos_Item CarregarRegistro(Int64 _iID)
        {
            // Yields null when no row has this ID.
            return Globais.conexaoSQLite.Table<clsDB_Pedidos_Item>().FirstOrDefault(c => c.ID == _iID);
        }

        public static List<clsDB_Pedidos_Item> CarregarDados(Int64 _iID_Nota)
        {
            // Yields an empty list when the order has no items.
            return Globais.conexaoSQLite.Table<clsDB_Pedidos_Item>().Where(c => c.IDNota == _iID_Nota).ToList();
        }
    }
}
