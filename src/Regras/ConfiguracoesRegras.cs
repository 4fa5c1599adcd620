/*
 * Keeps its own SQLite connection to the shared TelroTra.db3 file and uses it to insert, update
 * and read the settings row. The constructor gets the directory and platform from the IConfig
 * dependency service and makes sure the table exists before any call runs. Dispose closes the
 * connection, so each instance belongs in a using block.
 */
using SQLite.Net;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class ConfiguracoesRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public ConfiguracoesRegras()
        {
            var config = DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLiteConnection(config.Plataforma, Path.Combine(
                config.DiretorioSQLite, "TelroTra.db3"));
            conexaoSQLite.CreateTable<Configuracoes>();
        }

        public void Inserir(Configuracoes configuracoes)
        {
            conexaoSQLite.Insert(configuracoes);
        }

        public void Atualizar(Configuracoes configuracoes)
        {
            conexaoSQLite.Update(configuracoes);
        }

        public Configuracoes GetObjeto()
        {
            // Takes the first row in table order, or returns null when the table is empty;
            // Atualizar matches rows by the ID that Inserir assigned.
            return conexaoSQLite.Table<Configuracoes>().FirstOrDefault();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
