/*
 * Payment terms for a client, one row per ID_Cliente, holding cash, installment text and invoicing
 * flags.
 */
using SQLite.Net.Attributes;

namespace ValviLin.Regras
{
    public class Forma_Pagto_Cliente
    {
        [PrimaryKey]
        public long ID_Cliente { get; set; }
        public bool Avista { get; set; }
        public string TextoParcelamento { get; set; }

        public bool Faturar { get; set; }
    }
}
