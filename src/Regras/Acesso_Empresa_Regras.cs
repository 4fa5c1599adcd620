using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    /// <summary>
    /// Each instance opens its own connection to the shared BrivobexBD.db3 file, so dispose it when
    /// done to release the handle.
    /// </summary>
    public class Acesso_Empresa_Regras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public Acesso_Empresa_Regras()
        {
            var _config = DependencyService.Get<IConfig>();

            conexaoSQLite = new SQLiteConnection(_config.Plataforma, Path.Combine(_config.DiretorioSQLite, "BrivobexBD.db3"));

            // CreateTable only creates the table or adds missing columns, so running it on every
            // construction keeps existing rows.
            conexaoSQLite.CreateTable<Acesso_Empresa>();
        }

        public void Inserir(Acesso_Empresa acesso)
        {
            conexaoSQLite.Insert(acesso);
        }

        public void Atualizar(Acesso_Empresa acesso)
        {
            conexaoSQLite.Update(acesso);
        }

        /// <summary>
        /// The row has no primary key, so it is deleted by both of its ids.
        /// </summary>
        public void Deletar(Acesso_Empresa acesso)
        {
            conexaoSQLite.Table<Acesso_Empresa>().Delete(c => c.ID_Usuario == acesso.ID_Usuario && c.ID_Empresa == acesso.ID_Empresa);
        }

        public void LimparTabela()
        {
            conexaoSQLite.DeleteAll<Acesso_Empresa>();
        }

        /// <summary>
        /// Returns an empty list, not null, when the user has no company access.
        /// </summary>
        public List<Acesso_Empresa> GetListagem(long id_usuario)
        {

            return conexaoSQLite.Table<Acesso_Empresa>().Where(c => c.ID_Usuario == id_usuario).ToList();

        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
