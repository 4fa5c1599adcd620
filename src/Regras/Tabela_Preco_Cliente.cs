/*
 * Keeps per-client product prices and discount limits in the shared local SQLite database, with
 * insert, update, delete, lookup and listing operations. The constructor resolves the database
 * directory through IConfig, opens a connection and ensures the table exists; the connection is
 * held until Dispose. An entry is matched by client id plus product id, and whole clients can be
 * cleared at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace ValviLin.Regras
{
    public class Tabela_Preco_Cliente
    {
        public long IDCliente { get; set; }
        public long IDProduto { get; set; }
        public double Preco { get; set; }
        public double PercentualDescontoUnitario { get; set; }
        public double ValorDescontoUnitario { get; set; }
        public double PercentualDescontoMaximo { get; set; }
        public double ValorDescontoMaximo { get; set; }
        public double Preco_Minimo_Permitido { get; set; }

    }

    public class Tabela_Preco_Cliente_Regras : IDisposable
    {
        private SQLite.Net.SQLiteConnection conexaoSQLite;

        public Tabela_Preco_Cliente_Regras()
        {
            //cria o banco  
            IConfig config = Xamarin.Forms.DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma,
                                                              Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"),
                                                              storeDateTimeAsTicks: true);
            //cria a tabela no banco  
            conexaoSQLite.CreateTable<Tabela_Preco_Cliente>();
        }

        /// <summary>
        /// No check for an existing client and product pair is made, so repeated inserts create
        /// duplicates.
        /// </summary>
        public void Inserir(Tabela_Preco_Cliente tabela)
        {
            conexaoSQLite.Insert(tabela);
        }

        public void Atualizar(Tabela_Preco_Cliente tabela)
        {
            // The entry has no primary key; its client and product identify it, as in GetObjeto.
            conexaoSQLite.Execute("UPDATE Tabela_Preco_Cliente SET Preco = ?, PercentualDescontoUnitario = ?, ValorDescontoUnitario = ?, PercentualDescontoMaximo = ?, ValorDescontoMaximo = ?, Preco_Minimo_Permitido = ? WHERE IDCliente = ? AND IDProduto = ?",
                tabela.Preco, tabela.PercentualDescontoUnitario, tabela.ValorDescontoUnitario, tabela.PercentualDescontoMaximo, tabela.ValorDescontoMaximo, tabela.Preco_Minimo_Permitido, tabela.IDCliente, tabela.IDProduto);
        }

        public void Deletar(Tabela_Preco_Cliente tabela)
        {
            // Deletes all rows for this client and product, duplicates included.
            conexaoSQLite.Table<Tabela_Preco_Cliente>().Delete(c => c.IDCliente == tabela.IDCliente && c.IDProduto == tabela.IDProduto);
        }

        public void Deletar_Tabelas_Cliente(long idCliente)
        {

            // Removes every price entry of one client, for example before reloading that client's
            // prices.
            conexaoSQLite.Table<Tabela_Preco_Cliente>().Delete(c => c.IDCliente == idCliente);
        }

        public void LimpaTabela()
        {
            // Drops all rows for all clients; the table itself stays.
            conexaoSQLite.DeleteAll<Tabela_Preco_Cliente>();
        }

        public Tabela_Preco_Cliente GetObjeto(long idCliente, long idProduto)
        {
            // Returns null when the client has no specific price for the product.
            return conexaoSQLite.Table<Tabela_Preco_Cliente>().FirstOrDefault(c => c.IDCliente == idCliente && c.IDProduto == idProduto);

        }

        public List<Tabela_Preco_Cliente> GetListagem()
        {
            // Lists all clients' entries, sorted by product id from highest to lowest.
            return conexaoSQLite.Table<Tabela_Preco_Cliente>().OrderByDescending(c => c.IDProduto).ToList();
        }

        public List<Tabela_Preco_Cliente> GetListagem_Cliente(long idCliente)
        {
            // Returns only one client's entries, in no particular order, or an empty list if the
            // client has none.
            return conexaoSQLite.Table<Tabela_Preco_Cliente>().Where(c => c.IDCliente == idCliente).ToList();
        }

        public void Dispose()
        {
            // Closes the connection; further calls on this instance will fail.
            conexaoSQLite.Dispose();
        }
    }
}
