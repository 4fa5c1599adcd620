/*
 * Supplies a fixed list of sixteen upper-case street-type words, in the order written rather than
 * alphabetically, as a new list on each call; the catch rethrows only the message.
 */
using System;
using System.Collections.Generic;

namespace ValviLin.Regras
{
    public class TipoLogradouro
    {
        public static List<string> RetornaListaTipoLogradouro()
        {
            try
            {
                return new List<string>() { "RUA", "AVENIDA", "VIA", "RODOVIA", "PRAÇA", "PRAIA", "BECO", "ESTRADA", "FAZENDA", "LADEIRA", "LARGO", "LOTEAMENTO", "MORRO", "LUGAR", "TRAVESSA", "VILA" };
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

    }

}
