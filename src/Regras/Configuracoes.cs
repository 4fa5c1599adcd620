/*
 * SQLite settings row with an auto-numbered ID, the last synchronization time and the API base
 * URL.
 */
using SQLite.Net.Attributes;
using System;

namespace ValviLin.Regras
{
    public class Configuracoes
    {
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }
        public DateTime DataUltimaSincronizacao { get; set; }
        public string URLBase_API { get; set; }
    }
}
