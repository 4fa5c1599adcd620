/*
 * Manages the Entregadores_Vendedores table through a private connection to TelroTra.db3, which it
 * opens and ensures in the constructor and closes in Dispose. Pedido.entregador builds a new
 * instance of this class on every read and calls GetObjeto with the order's ID_Entregador.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Entregadores_VendedoresRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public Entregadores_VendedoresRegras()
        {
            var config = DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLiteConnection(config.Plataforma, Path.Combine(
                config.DiretorioSQLite, "TelroTra.db3"));
            conexaoSQLite.CreateTable<Entregadores_Vendedores>();
        }

        public void Inserir(Entregadores_Vendedores entregadores_Vendedores)
        {
            conexaoSQLite.Insert(entregadores_Vendedores);
        }

        public void Atualizar(Entregadores_Vendedores entregadores_Vendedores)
        {
            conexaoSQLite.Update(entregadores_Vendedores);
        }

        public void Deletar(Entregadores_Vendedores entregadores_Vendedores)
        {
            conexaoSQLite.Delete(entregadores_Vendedores);
        }

        public void LimparTabela()
        {
            // Removes every row while keeping the table, which lets a full reload start from
            // empty.
            conexaoSQLite.DeleteAll<Entregadores_Vendedores>();
        }

        public Entregadores_Vendedores GetObjeto(long id)
        {
            // Loads all rows and filters in memory, and returns null for an unknown ID;
            // Pedido.NomeEntregador turns that null into an empty name.
            return conexaoSQLite.Table<Entregadores_Vendedores>()
                .ToList().FirstOrDefault(c => c.ID_Pessoa == id);
        }

        public List<Entregadores_Vendedores> GetListagem()
        {
            // Sorted by RazaoSocial in the table query before it is materialized.
            return conexaoSQLite.Table<Entregadores_Vendedores>()
                .OrderBy(c => c.RazaoSocial).ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
