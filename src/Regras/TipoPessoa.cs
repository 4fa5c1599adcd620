/*
 * Code and description pair; ToString returns only the description, so a null description gives an
 * empty string.
 */
namespace ValviLin.Regras
{
    public class TipoPessoa
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", this.Descricao);
        }
    }
}
