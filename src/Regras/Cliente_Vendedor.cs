/*
 * Row type linking a customer's CPF/CNPJ to a seller id, with no primary key.
 */
namespace ValviLin.Regras
{
    public class Cliente_Vendedor
    {
        public string CPF_CNPJ_Cliente { get; set; }
        public long ID_Vendedor { get; set; }
    }
}
