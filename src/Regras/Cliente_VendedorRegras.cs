/*
 * Reads and writes customer-to-seller links in BrivobexBD.db3, the SQLite file found through the
 * platform IConfig service. Each instance opens its own connection in the constructor, ensures the
 * table exists, and must be disposed to release the connection. Links are found and updated by
 * CPF/CNPJ, since the row has no key of its own.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Cliente_VendedorRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public Cliente_VendedorRegras()
        {
            var _config = DependencyService.Get<IConfig>();

            // The file name is the same one the other rule classes use, so all their tables live
            // in one database file.
            conexaoSQLite = new SQLiteConnection(_config.Plataforma, Path.Combine(_config.DiretorioSQLite, "BrivobexBD.db3"));

            conexaoSQLite.CreateTable<Cliente_Vendedor>();
        }

        public void Inserir(Cliente_Vendedor cliente_vendedor)
        {
            conexaoSQLite.Insert(cliente_vendedor);
        }

        /// <summary>
        /// The link has no primary key: the seller is updated by the customer's CPF/CNPJ, as
        /// GetObjeto looks it up, and a row is deleted by both of its values.
        /// </summary>
        public void Atualizar(Cliente_Vendedor cliente_vendedor)
        {
            conexaoSQLite.Execute("UPDATE Cliente_Vendedor SET ID_Vendedor = ? WHERE CPF_CNPJ_Cliente = ?", cliente_vendedor.ID_Vendedor, cliente_vendedor.CPF_CNPJ_Cliente);
        }

        public void Deletar(Cliente_Vendedor cliente_vendedor)
        {
            conexaoSQLite.Table<Cliente_Vendedor>().Delete(c => c.CPF_CNPJ_Cliente == cliente_vendedor.CPF_CNPJ_Cliente && c.ID_Vendedor == cliente_vendedor.ID_Vendedor);
        }

        public void LimpaTabela()
        {
            conexaoSQLite.DeleteAll<Cliente_Vendedor>();
        }

        public Cliente_Vendedor GetObjeto(string CPF_CNPJ)
        {
            // Inserir does not check for an existing link, so several rows may share a CPF/CNPJ;
            // only the first one found is returned, and null when there is none.
            return conexaoSQLite.Table<Cliente_Vendedor>().FirstOrDefault(c => c.CPF_CNPJ_Cliente == CPF_CNPJ);
        }

        public List<Cliente_Vendedor> GetListagem()
        {
            // Sorted by CPF/CNPJ as text, in descending order.
            return conexaoSQLite.Table<Cliente_Vendedor>().OrderByDescending(c => c.CPF_CNPJ_Cliente).ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
