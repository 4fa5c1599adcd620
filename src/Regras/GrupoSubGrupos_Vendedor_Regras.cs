/*
 * Stores the seller-to-group links through a private connection to TelroTra.db3, which is opened
 * and the table ensured in the constructor and closed in Dispose. GetListagem gives the links of
 * one seller, and GetObjeto finds one link by its row ID.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class GrupoSubGrupos_Vendedor_Regras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public GrupoSubGrupos_Vendedor_Regras()
        {
            IConfig config = DependencyService.Get<IConfig>();
            this.conexaoSQLite = new SQLiteConnection(config.Plataforma, Path.Combine(
                config.DiretorioSQLite, "TelroTra.db3"));
            this.conexaoSQLite.CreateTable<GrupoSubGrupos_Vendedor>();
        }

        public void Inserir(GrupoSubGrupos_Vendedor oRegistro)
        {
            conexaoSQLite.Insert(oRegistro);
        }

        public void Atualizar(GrupoSubGrupos_Vendedor oRegistro)
        {
            conexaoSQLite.Update(oRegistro);
        }

        public void Deletar(GrupoSubGrupos_Vendedor oRegistro)
        {
            conexaoSQLite.Delete(oRegistro);
        }

        public void LimparTabela()
        {
            // Empties the table for every seller at once, not only for the current one.
            conexaoSQLite.DeleteAll<GrupoSubGrupos_Vendedor>();
        }

        public GrupoSubGrupos_Vendedor GetObjeto(long id)
        {
            // Loads every link before filtering in memory, and returns null when no row has that
            // ID.
            return conexaoSQLite.Table<GrupoSubGrupos_Vendedor>()
                .ToList().FirstOrDefault(c => c.ID == id);
        }

        public List<GrupoSubGrupos_Vendedor> GetListagem(long iID_Vendedor)
        {
            // The seller filter is part of the table query, so only that seller's rows are
            // materialized. An unknown seller gives an empty list, not null.
            return conexaoSQLite.Table<GrupoSubGrupos_Vendedor>()
                .Where(c => c.ID_Vendedor == iID_Vendedor).ToList();
        }


        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
