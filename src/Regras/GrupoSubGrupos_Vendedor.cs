/*
 * Links a seller, through ID_Vendedor, to a product group or subgroup, in a row with its own
 * non-generated ID key.
 */
using SQLite.Net;
using Xamarin.Forms;
using SQLite.Net.Attributes;

namespace ValviLin.Regras
{
    public class GrupoSubGrupos_Vendedor
    {
        [PrimaryKey]
        public long ID { get; set; }
        public long ID_Vendedor { get; set; }
        public long ID_GrupoSubGrupo { get; set; }

    }
}
