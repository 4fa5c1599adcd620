/*
 * Delivery person or seller row keyed by ID_Pessoa; ToString returns RazaoSocial, or an empty
 * string when it is null.
 */
using SQLite.Net.Attributes;

namespace ValviLin.Regras
{
    public class Entregadores_Vendedores
    {
        [PrimaryKey]
        public long ID_Pessoa { get; set; }
        [MaxLength(255)]
        public string RazaoSocial { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", this.RazaoSocial );
        }

    }
}
