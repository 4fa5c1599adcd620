/*
 * Supplies the fixed list of the twenty-seven Brazilian UF codes, including DF, as a new list on
 * each call; the catch rethrows only the original message.
 */
using System;
using System.Collections.Generic;

namespace ValviLin.Regras
{
    public class Cidades
    {
        public static List<string> RetornaListaUF()
        {
            try
            {
                return new List<string>() { "AC", "AL", "AM", "AP", "BA", "CE", "DF", "ES", "GO", "MA", "MG", "MS", "MT", "PA", "PB", "PE", "PI", "PR", "RJ", "RN", "RO", "RR", "RS", "SC", "SE", "SP", "TO" };
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

    }

}
