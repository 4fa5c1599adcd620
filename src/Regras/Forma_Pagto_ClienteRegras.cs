/*
 * Reads and writes the payment terms of each client through its own connection to TelroTra.db3.
 * The constructor ensures the table and Dispose closes the connection. Unlike the other rule
 * classes, it has no clear-all or listing method.
 */
using System;
using System.Linq;
using System.IO;
using SQLite.Net;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Forma_Pagto_ClienteRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public Forma_Pagto_ClienteRegras()
        {
            var config = DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLiteConnection(config.Plataforma, Path.Combine(
                config.DiretorioSQLite, "TelroTra.db3"));
            conexaoSQLite.CreateTable<Forma_Pagto_Cliente>();
        }

        public void Inserir(Forma_Pagto_Cliente oRegistro)
        {
            // ID_Cliente is the primary key, so a client can have only one row, and inserting a
            // second row for the same client fails.
            conexaoSQLite.Insert(oRegistro);
        }

        public void Atualizar(Forma_Pagto_Cliente oRegistro)
        {
            conexaoSQLite.Update(oRegistro);
        }

        public void Deletar(Forma_Pagto_Cliente oRegistro)
        {
            conexaoSQLite.Delete(oRegistro);
        }

        public Forma_Pagto_Cliente GetObjeto(long idCliente)
        {
            // Scans the whole table in memory and returns null when the client has no stored
            // terms, so callers must handle the missing case.
            return conexaoSQLite.Table<Forma_Pagto_Cliente>()
                .ToList().FirstOrDefault(c => c.ID_Cliente == idCliente);
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
