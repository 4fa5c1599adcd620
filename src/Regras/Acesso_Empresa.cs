/*
 * Plain row type linking a user id to a company id.
 */
namespace ValviLin.Regras
{
    public class Acesso_Empresa
    {
        public long ID_Usuario { get; set; }
        public long ID_Empresa { get; set; }
    }
}
