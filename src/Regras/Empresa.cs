/*
 * Company row keyed by ID_Pessoa, with length-limited tax ID and name columns. ToString gives only
 * RazaoSocial, or an empty string when that is null.
 */
using SQLite.Net.Attributes;

namespace ValviLin.Regras
{
    public class Empresa
    {
        [PrimaryKey]
        public long ID_Pessoa { get; set; }
        [MaxLength(20)]
        public string CPF_CNPJ { get; set; }
        [MaxLength(255)]
        public string RazaoSocial { get; set; }
        [MaxLength(255)]
        public string NomeFantasia { get; set; }
        public long ID_Tabela_Precos_Padrao { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", this.RazaoSocial);
        }

    }
}
