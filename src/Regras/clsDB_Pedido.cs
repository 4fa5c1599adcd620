/*
 * Models a sales order kept in local SQLite. It combines stored columns, read-only properties that
 * resolve the client, deliverer and items for display, and static helpers for storage and listing.
 * The lists are limited to Globais.ID_Vendedor_Atual and Globais.ID_Empresa_Atual, so both must be
 * set before CarregarDados or CarregarDados_Sincronizacao runs. Orders flagged PedidoExcluido stay
 * in the table but drop out of both lists. Pedido_Sincronizado records whether an order has
 * reached the ERP, and Atualiza_Pedidos_Nao_Sincronizados resets it against the PedidosApp_ERP
 * table.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class clsDB_Pedido
    {
        #region[Campos com dados]

        /// <summary>
        /// SQLite assigns IDNota on Inserir. Atualizar, Deletar, CarregarRegistro and the item
        /// lookup in Itens all key on it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long IDNota
        {
            get; set;
        }
        public long IDClienteFornecedor
        {
            get; set;
        }
        /// <summary>
        /// Kept as DateTime so CarregarDados can filter by a date range; DataEntrega, by contrast,
        /// is plain text.
        /// </summary>
        public DateTime DataEmissao
        {
            get; set;
        }
        public string DataEntrega
        {
            get; set;
        }
        public double ValorTotalNota
        {
            get; set;
        }
        public string InformacoesComplementares
        {
            get; set;
        }
        public long ID_Vendedor
        {
            get; set;
        }
        public long ID_Entregador
        {
            get; set;
        }
        public string TextoParcelamento
        {
            get; set;
        }

        public string NomeContato
        {
            get; set;
        }

        public long IDEmpresa
        {
            get; set;
        }
        public bool Avista
        {
            get; set;
        }

        #region[Dados funções SQLite apenas]

        [Newtonsoft.Json.JsonIgnore]
        public clsDB_Cliente cliente
        {
            // Each read searches Globais.ListagemClientesAPP by ID_Pessoa again. The result
            // follows that in-memory list and is null when the client is not loaded.
            get
            {
                return Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == this.IDClienteFornecedor);
            }
        }
        public string NomeCliente
        {
            get
            {
                if (cliente == null)
                    return "";
                else
                    return cliente.RazaoSocial.ToString();
            }
        }
        /// <summary>
        /// Returns -1 when the client is not in the loaded list; IDEndereco_Cliente does the same.
        /// </summary>
        public long IDClienteFornecedor_ERP
        {
            get
            {
                if (cliente == null)
                    return -1;
                else
                    return cliente.ID_Pessoa_ERP;
            }
        }
        public long IDEndereco_Cliente
        {
            get
            {
                if (cliente == null)
                    return -1;
                else
                    return cliente.ID_Endereco;
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string FormaPagamento
        {
            get
            {
                if (this.Avista == true)
                    return "À Vista";
                else
                    return "À Prazo";
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Entregadores_Vendedores entregador
        {
            // Each read builds a new rules object and looks the deliverer up again; NomeEntregador
            // reads this property twice.
            get
            {
                Entregadores_VendedoresRegras regras = new Entregadores_VendedoresRegras();
                return regras.GetObjeto(ID_Entregador);
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public string NomeEntregador
        {
            get
            {
                if (entregador == null)
                    return "";
                else
                    return entregador.RazaoSocial;
            }
        }

        #endregion
        [Newtonsoft.Json.JsonIgnore]
        private List<clsDB_Pedidos_Item> _Itens;
        public List<clsDB_Pedidos_Item> Itens
        {
            // Items load once from clsDB_Pedidos_Item by IDNota and then stay cached for this
            // instance, so later changes to the items are not seen. A null result becomes an empty
            // list.
            get
            {
                if (this._Itens == null)
                    this._Itens = clsDB_Pedidos_Item.CarregarDados(this.IDNota);

                if (this._Itens == null)
                    this._Itens = new List<clsDB_Pedidos_Item>();

                return this._Itens;
            }
        }
        public bool PedidoExcluido
        {
            get; set;
        }
        /// <summary>
        /// A local-only flag, left out of JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Pedido_Sincronizado
        {
            get; set;
        }
        [Newtonsoft.Json.JsonIgnore]
        public string Sincronizado
        {
            get
            {
                if (this.Pedido_Sincronizado == true)
                    return "Sincronizado";
                else
                    return "Não Sincronizado";
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Color Sincronizado_Color
        {
            get
            {
                if (this.Pedido_Sincronizado == true)
                    return Color.Green;
                else
                    return Color.Red;
            }
        }
        public bool FaturarPedido
        {
            get; set;
        }
        public bool PedidoBonificado
        {
            get; set;
        }
        [Newtonsoft.Json.JsonIgnore]
        public string Bonificado
        {
            get
            {
                // The leading space lets this text be appended straight after another label;
                // orders that are not bonus orders add nothing.
                if (PedidoBonificado == true)
                    return " (Bonificado)";
                else
                    return "";
            }
        }
        public string Chave_APP
        {
            get; set;
        }
        public string Numero_Pedido_ERP
        {
            get; set;
        }
        public long Classificacao_Compra
        {
            get; set;
        }


        #endregion

        static readonly Random random = new Random();

        /// <summary>
        /// Builds the key from four parts: the current user id padded to six digits, the date as
        /// ddMMyy, the time as HHmmss, and an unpadded random number below 99999999. For user 42
        /// the key starts with "000042", then has 12 date and time digits, then 1 to 8 random
        /// digits. Keys therefore run from 19 to 26 characters while the user id fits in six
        /// digits.
        /// </summary>
        public static string GeraID_Randomico()
        {
            string cod = "";
            // One Random serves every call, so calls in quick succession draw different numbers.
            cod = Globais.ID_Usuario_Atual.ToString("000000") + DateTime.Now.ToString("ddMMyy") +
                  DateTime.Now.ToString("HHmmss") + (random.Next(99999999)).ToString();
            return cod;
        }

        #region[Funções das Tabelas DB SQLite]

        //Inserir
        public static void Inserir(clsDB_Pedido _oPedido)
        {
            Globais.conexaoSQLite.Insert(_oPedido);
        }

        //Atualiza
        public static void Atualizar(clsDB_Pedido _oPedido)
        {
            Globais.conexaoSQLite.Update(_oPedido);
        }

        //Deleta
        public static void Deletar(clsDB_Pedido _oPedido)
        {
            Globais.conexaoSQLite.Delete(_oPedido);
        }

        //Deleta os pedidos do cliente
        public static void Deletar_Pedidos_Cliente(long _iID_Cliente)
        {
            Globais.conexaoSQLite.Table<Pedido>().Delete(c => c.IDClienteFornecedor == _iID_Cliente);
        }

        //Carrega registro
        public static clsDB_Pedido CarregarRegistro(long _iID_Nota)
        {
            return Globais.conexaoSQLite.Table<clsDB_Pedido>().FirstOrDefault(c => c.IDNota == _iID_Nota);
        }

        //Carrega Listagem - Filtrada
        public static List<clsDB_Pedido> CarregarDados(DateTime _dData1, DateTime _dData2, string _sTexto = "")
        {
            // Filters in the database for orders that are not deleted, belong to the current
            // seller and company, and were issued between the two bounds inclusive. The newest key
            // comes first.
            List<clsDB_Pedido> oListagem = Globais.conexaoSQLite.Table<clsDB_Pedido>().Where(c => 
                                                                 c.PedidoExcluido == false &&
                                                                 c.ID_Vendedor == Globais.ID_Vendedor_Atual &&
                                                                 c.DataEmissao >= _dData1 &&
                                                                 c.DataEmissao <= _dData2 && 
                                                                 c.IDEmpresa == Globais.ID_Empresa_Atual
                                                            ).OrderByDescending(c => c.IDNota).ToList();

            // Name filtering runs in memory afterwards because NomeCliente is computed from the
            // loaded client list and is not a column.
            if (!string.IsNullOrEmpty(_sTexto))
            {
                oListagem = Carregar_Pedidos_Cliente(oListagem, _sTexto);
            }

            return oListagem;
        }

        //Carrega Listagem - Filtrada
        public static List<clsDB_Pedido> CarregarDados_Sincronizacao()
        {
            // Unlike CarregarDados, there is no date filter or ordering: every unsynchronized
            // order of the current seller and company is returned.
            return Globais.conexaoSQLite.Table<clsDB_Pedido>().Where(c =>
                                                                 c.PedidoExcluido == false &&
                                                                 c.ID_Vendedor == Globais.ID_Vendedor_Atual &&
                                                                 c.IDEmpresa == Globais.ID_Empresa_Atual &&
                                                                 c.Pedido_Sincronizado != true
                                                            ).ToList();
        }

        //Filtra pedidos pelo nome do cliente
        public static List<clsDB_Pedido> Carregar_Pedidos_Cliente(List<clsDB_Pedido> oListagem, string texto = "")
        {
            // Matching ignores case because both sides are upper-cased, so "silva" finds "Silva
            // Ltda". Orders whose client is not in the loaded list have an empty name and are
            // dropped.
            return oListagem.Where(l => !string.IsNullOrEmpty(l.NomeCliente) &&
                                        l.NomeCliente.ToUpper().Contains(texto.ToUpper()))
                                   .OrderByDescending(c => c.IDNota)
                                   .ToList();
        }

        public void Atualiza_Pedidos_Nao_Sincronizados()
        {
            // The statement marks as unsynchronized each order whose Chave_APP is non-empty and
            // has no matching row in PedidosApp_ERP with Numero_Pedido_ERP above zero.
            List<clsDB_Pedido> lPedidos = Globais.conexaoSQLite.Query<clsDB_Pedido>("update clsDB_Pedido set Pedido_Sincronizado='" + false.ToString() + "' where Chave_APP <> '' and Chave_APP is not null and Chave_APP not in (select Chave_APP from PedidosApp_ERP where Numero_Pedido_ERP > 0)").ToList();

            Globais.conexaoSQLite.UpdateAll(lPedidos);
        }
        #endregion
    }
}
