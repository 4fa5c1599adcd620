/*
 * Holds a single text payload in Conteudo and has no other behavior.
 */
namespace ValviLin.Regras
{
    class Dados
    {
        public string Conteudo { get; set; }
    }
}
