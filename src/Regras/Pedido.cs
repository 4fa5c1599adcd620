/*
 * Sales order row with computed display and lookup properties. Client data comes from the
 * in-memory Globais.ListagemClientesAPP, the delivery person is read from the database on every
 * access, and items are loaded once through PedidoItensRegras and then cached. ItensFiltrados
 * narrows the cached items by FiltroAtual. Several computed properties have no JsonIgnore, so
 * serializing an order runs those lookups and includes their results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Pedido
    {
        [Newtonsoft.Json.JsonIgnore]
        private List<PedidoItens> _Itens;
        [Newtonsoft.Json.JsonIgnore]
        private List<PedidoItens> _ItensFiltrados;
        /// <summary>
        /// Text typed by the user to filter items; ItensFiltrados reads it on each access.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string FiltroAtual;

        /// <summary>
        /// Auto-increment key, so Insert assigns IDNota. Items are linked to the order through this
        /// value.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long IDNota { get; set; }
        public long IDClienteFornecedor { get; set; }
        public DateTime DataEmissao { get; set; }
        public string DataEntrega { get; set; }
        public double ValorTotalNota { get; set; }
        public string InformacoesComplementares { get; set; }
        public long ID_Vendedor { get; set; }
        public long ID_Entregador { get; set; }
        public string TextoParcelamento { get; set; }
        public string NomeContato { get; set; }
        public long IDEmpresa { get; set; }
        public bool Avista { get; set; }

        /// <summary>
        /// Searches the global client list on each read, so that list must be loaded first;
        /// otherwise Find is called on a null list. Returns null when no client matches.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public clsDB_Cliente cliente
        {
            get
            {
                return Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == this.IDClienteFornecedor);
            }
        }

        /// <summary>
        /// Empty when the client is not found. Each getter reads cliente twice, so it runs two
        /// searches.
        /// </summary>
        public string NomeCliente
        {
            get
            {
                if (this.cliente == null)
                {
                    return "";
                }
                else
                {
                    return this.cliente.RazaoSocial.ToString();
                }
            }
        }

        /// <summary>
        /// Returns -1 when the client is not in the loaded list. This property and
        /// IDEndereco_Cliente are serialized, so they carry the client's ERP ID and address ID into
        /// the JSON.
        /// </summary>
        public long IDClienteFornecedor_ERP
        {
            get
            {
                if (this.cliente == null)
                {
                    return -1;
                }
                else
                {
                    return this.cliente.ID_Pessoa_ERP;
                }
            }
        }

        public long IDEndereco_Cliente
        {
            get
            {
                if (this.cliente == null)
                {
                    return -1;
                }
                else
                {
                    return this.cliente.ID_Endereco;
                }
            }
        }


        [Newtonsoft.Json.JsonIgnore]
        public string FormaPagamento
        {
            get
            {
                if (this.Avista)
                {
                    return "À Vista";
                }
                else
                {
                    return "À Prazo";
                }
            }
        }

        /// <summary>
        /// Builds a new rule object, and with it a new connection, on every read, then looks up
        /// ID_Entregador; the result is null when there is no match.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Entregadores_Vendedores entregador
        {
            get
            {
                var rEntregador = new Entregadores_VendedoresRegras();
                return rEntregador.GetObjeto(this.ID_Entregador);
            }
        }

        /// <summary>
        /// Reads entregador twice, so a found delivery person costs two database lookups.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NomeEntregador
        {
            get
            {
                if (this.entregador == null)
                {
                    return "";
                }
                else
                {
                    return this.entregador.RazaoSocial;
                }
            }
        }

        public bool PedidoExcluido { get; set; }
        /// <summary>
        /// Included in serialization, so serializing an order loads its items. After the first
        /// load, the list is cached in _Itens for the life of this object, so rows written to the
        /// database later are not seen.
        /// </summary>
        public List<PedidoItens> Itens
        {
            get
            {
                var rItens = new PedidoItensRegras();
                // The null check after loading guarantees callers never receive null, even if
                // GetListagem returns null.
                if (_Itens == null)
                {
                    _Itens = rItens.GetListagem(this.IDNota);
                }
                if (_Itens == null)
                {
                    _Itens = new List<PedidoItens>();
                }
                rItens = null;
                return _Itens;
            }
        }

        /// <summary>
        /// Builds a new list on every read. A null or empty FiltroAtual means "no filter".
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<PedidoItens> ItensFiltrados
        {
            get
            {
                // The result is a new list, so adding or removing entries in it does not change
                // Itens, although the item objects themselves are shared.
                _ItensFiltrados = new List<PedidoItens>();

                if (string.IsNullOrEmpty(this.FiltroAtual))
                {
                    _ItensFiltrados.AddRange(this.Itens);
                }
                else
                {
                    foreach (PedidoItens oRegistro in this.Itens)
                    {
                        if (this.FiltroAtual == "")
                        {
                            _ItensFiltrados.Add(oRegistro);
                        }
                        else
                        {
                            // Matches when the description or the product code contains the
                            // filter, ignoring case through ToUpper. Because the operator is a
                            // non-short-circuit |, both sides are always evaluated. For example, a
                            // filter of "ab" matches the code "XAB1".
                            if (oRegistro.DescricaoProduto.ToUpper().Contains(this.FiltroAtual.ToUpper())
                                |
                                oRegistro.CodigoProduto.ToUpper().Contains(this.FiltroAtual.ToUpper()))
                            {
                                _ItensFiltrados.Add(oRegistro);
                            }
                        }
                    }
                }

                return _ItensFiltrados;
            }
        }

        /// <summary>
        /// Drives both Sincronizado and Sincronizado_Color, which show green and red or the
        /// matching texts for the same flag.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Pedido_Sincronizado { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Sincronizado
        {
            get
            {
                if (this.Pedido_Sincronizado)
                {
                    return "Sincronizado";
                }
                else
                {
                    return "Não Sincronizado";
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Color Sincronizado_Color
        {
            get
            {
                if (this.Pedido_Sincronizado)
                {
                    return Color.Green;
                }
                else
                {
                    return Color.Red;
                }
            }
        }

        public bool FaturarPedido { get; set; }
        public bool PedidoBonificado { get; set; }

        /// <summary>
        /// Returns a suffix with a leading space so it can be appended to another label, and an
        /// empty string when the order is not bonus-flagged.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Bonificado
        {
            get
            {
                if (this.PedidoBonificado)
                {
                    return " (Bonificado)";
                }
                else
                {
                    return "";
                }
            }
        }

        public string Chave_APP { get; set; }
        public string Numero_Pedido_ERP { get; set; }
        public long Classificacao_Compra { get; set; }
       

    }
}
