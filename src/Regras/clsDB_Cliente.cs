/*
 * Customer record kept as a SQLite row with a local auto-increment id and a separate ERP id, and
 * serialized with Newtonsoft.Json. The JsonIgnore members are left out of JSON. The buying-cycle
 * texts are worked out on first read from Globais.ListagemClientes_Ciclo_de_Compras, matched on
 * ID_Pessoa_ERP, and then cached in private fields. As a result, later changes to that list are
 * not seen by an instance that has already cached a value.
 */
using Newtonsoft.Json;
using SQLite.Net.Attributes;
using System;

namespace ValviLin.Regras
{
    public class clsDB_Cliente
    {
        /// <summary>
        /// ID_Pessoa is the local key SQLite assigns on insert; ID_Pessoa_ERP is the id that the
        /// buying-cycle lookups and GetObjetoSincronizado match on.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID_Pessoa { get; set; }
        public long ID_Pessoa_ERP { get; set; }
        public string TipoPessoa { get; set; }
        public string RazaoSocial { get; set; }
        public string NomeFantasia { get; set; }
        public string TelefonePrincipal { get; set; }
        public string CelularPrincipal { get; set; }
        public string Nextel { get; set; }
        public string EmailPrincipal { get; set; }
        public string CPF_CNPJ { get; set; }
        public string IE { get; set; }
        public string IM { get; set; }
        public string Observacoes { get; set; }
        public DateTime DataCadastro { get; set; }
        public string RG { get; set; }
        public long IDGrupoCliente { get; set; }
        public long ID_Ramo_Atividade { get; set; }
        public bool Possui_Pedido_Binificado { get; set; }
        public long ID_Endereco { get; set; }
        public int TipoEndereco { get; set; }
        public string TipoLogradouro { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string UF { get; set; }
        public string Cidade { get; set; }
        public string CEP { get; set; }
        /// <summary>
        /// The listing queries and the CNPJ count filter rows on this flag instead of having them
        /// removed.
        /// </summary>
        public bool ClienteExcluido { get; set; }

        /// <summary>
        /// Stored in SQLite but kept out of JSON; GetListagemSincronizacao selects in-memory
        /// customers where it is true, and AtualizarGeral resets it to false in every row.
        /// </summary>
        [JsonIgnore]
        public bool ClienteAlterado { get; set; }

        [JsonIgnore]
        private string _Ciclo_Medio_de_Compras;
        [JsonIgnore]
        private string _Data_Ultimo_Pedido;

        [JsonIgnore]
        public string Ciclo_Medio_de_Compras
        {
            get
            {
                // The list is searched only while the cache is empty.
                if(string.IsNullOrEmpty(_Ciclo_Medio_de_Compras) == true)
                {
                    clsDB_Clientes_Ciclo_de_Compras cliente_ciclo_de_compras = Globais.ListagemClientes_Ciclo_de_Compras.Find(f => f.ID_Cliente == this.ID_Pessoa_ERP);
                    if(cliente_ciclo_de_compras != null)
                    {
                        _Ciclo_Medio_de_Compras = cliente_ciclo_de_compras.Ciclo_De_Compras_Medio.ToString();
                    }

                }

                // With no matching entry the value falls back to "0" and is cached, so later reads
                // never search the list again.
                if(string.IsNullOrEmpty(_Ciclo_Medio_de_Compras) == true)
                {
                    _Ciclo_Medio_de_Compras = "0";
                }

                
                return _Ciclo_Medio_de_Compras;
            }
        }

        [JsonIgnore]
        public string Data_Ultimo_Pedido
        {
            get
            {
                // No default is stored here: with no match the property returns null, and the list
                // is searched again on the next read.
                if (string.IsNullOrEmpty(_Data_Ultimo_Pedido) == true)
                {
                    clsDB_Clientes_Ciclo_de_Compras cliente_ciclo_de_compras = Globais.ListagemClientes_Ciclo_de_Compras.Find(f => f.ID_Cliente == this.ID_Pessoa_ERP);
                    if (cliente_ciclo_de_compras != null)
                    {
                        _Data_Ultimo_Pedido = cliente_ciclo_de_compras.Data_Ultimo_Pedido;
                    }
                }


                return _Data_Ultimo_Pedido;
            }
        }


        [JsonIgnore]
        private string _Ciclo_de_Compras;
        [JsonIgnore]
        public string Ciclo_de_Compras
        {
            get
            {
                // Built once from the two properties above. For example, a cycle of 30 with no
                // last order gives "Ciclo de Comp.: 30 dias - Últ. Ped.: ", and that text stays
                // cached even if a date appears later.
                if(string.IsNullOrEmpty(_Ciclo_de_Compras) == true)
                {
                    _Ciclo_de_Compras = ("Ciclo de Comp.: " + this.Ciclo_Medio_de_Compras + " dias - Últ. Ped.: " + this.Data_Ultimo_Pedido);
                }

                return _Ciclo_de_Compras;
            }
        }

        /// <summary>
        /// Shows only the company name; a null name gives an empty string.
        /// </summary>
        public override string ToString()
        {

            return string.Format("{0}", this.RazaoSocial);
        }
    }
}
