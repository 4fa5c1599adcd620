/*
 * Opens its own connection to the shared TelroTra.db3 file and ensures the Empresa table in the
 * constructor, then offers insert, update, delete, clear and read operations on it. Dispose closes
 * that connection.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class EmpresaRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public EmpresaRegras()
        {
            var config = DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLiteConnection(config.Plataforma, Path.Combine(
                config.DiretorioSQLite, "TelroTra.db3"));
            conexaoSQLite.CreateTable<Empresa>();
        }

        public void Inserir(Empresa empresa)
        {
            // ID_Pessoa is a plain primary key with no auto-increment, so inserting an ID that
            // already exists fails with a constraint error instead of adding a row.
            conexaoSQLite.Insert(empresa);
        }

        public void Atualizar(Empresa empresa)
        {
            conexaoSQLite.Update(empresa);
        }

        public void Deletar(Empresa empresa)
        {
            conexaoSQLite.Delete(empresa);
        }

        public void LimparTabela()
        {
            conexaoSQLite.DeleteAll<Empresa>();
        }

        public Empresa GetObjeto(long id)
        {
            // Reads the whole table into memory and searches it there, so the cost grows with
            // table size; returns null when no company has that ID.
            return conexaoSQLite.Table<Empresa>()
                .ToList().FirstOrDefault(c => c.ID_Pessoa == id);
        }

        public List<Empresa> GetListagem()
        {
            // The ordering is applied to the table query before ToList, so callers receive the
            // companies sorted by RazaoSocial.
            return conexaoSQLite.Table<Empresa>()
                .OrderBy(c => c.RazaoSocial).ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
