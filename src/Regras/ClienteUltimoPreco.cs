/*
 * Row type holding a customer's last sale price for one product.
 */
namespace ValviLin.Regras
{
    public class ClienteUltimoPreco
    {
        public long IDProduto { get; set; }
        public long IDCliente { get; set; }
        public double UltimoPrecoVendaCliente { get; set; }
    }
}
