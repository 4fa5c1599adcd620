/*
 * Keeps product price entries in a local SQLite database and lets callers insert, update, delete,
 * look up, list and clear them. Each Tabela_Preco_Regras instance opens its own connection in the
 * directory given by the platform's IConfig service, ensures the table exists, and holds the
 * connection until Dispose. Update, delete and lookup all match an entry by the pair of
 * price-table id and product id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace ValviLin.Regras
{
    public class Tabela_Preco
    {
        public long ID_Tabela_Precos { get; set; }
        public long IDProduto { get; set; }
        public double Preco { get; set; }
        public double PercentualDescontoUnitario { get; set; }
        public double ValorDescontoUnitario { get; set; }
        public double PercentualDescontoMaximo { get; set; }
        public double ValorDescontoMaximo { get; set; }
        public double Preco_Minimo_Permitido { get; set; }
    }

    public class Tabela_Preco_Regras : IDisposable
    {
        private SQLite.Net.SQLiteConnection conexaoSQLite;

        public Tabela_Preco_Regras()
        {
            //cria o banco  
            IConfig config = Xamarin.Forms.DependencyService.Get<IConfig>();
            // Every rules class opens this same database file, so their tables live side by side
            // in one database.
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma,
                                                              Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"),
                                                              storeDateTimeAsTicks: true);
            //cria a tabela no banco  
            conexaoSQLite.CreateTable<Tabela_Preco>();
        }
        public void Inserir(Tabela_Preco tabela)
        {
            // Nothing checks for an existing entry with the same table and product, so repeated
            // inserts leave duplicates that GetObjeto returns only one of.
            conexaoSQLite.Insert(tabela);
        }

        public void Atualizar(Tabela_Preco tabela)
        {
            // The entry has no primary key; its table and product identify it, as in GetObjeto.
            conexaoSQLite.Execute("UPDATE Tabela_Preco SET Preco = ?, PercentualDescontoUnitario = ?, ValorDescontoUnitario = ?, PercentualDescontoMaximo = ?, ValorDescontoMaximo = ?, Preco_Minimo_Permitido = ? WHERE ID_Tabela_Precos = ? AND IDProduto = ?",
                tabela.Preco, tabela.PercentualDescontoUnitario, tabela.ValorDescontoUnitario, tabela.PercentualDescontoMaximo, tabela.ValorDescontoMaximo, tabela.Preco_Minimo_Permitido, tabela.ID_Tabela_Precos, tabela.IDProduto);
        }

        public void Deletar(Tabela_Preco tabela)
        {
            // Removes every row matching the pair, duplicates included.
            conexaoSQLite.Table<Tabela_Preco>().Delete(c => c.ID_Tabela_Precos == tabela.ID_Tabela_Precos && c.IDProduto == tabela.IDProduto);
        }

        public Tabela_Preco GetObjeto(long idTabela, long idProduto)
        {
            // Returns null when the table has no entry for that product.
            return conexaoSQLite.Table<Tabela_Preco>().FirstOrDefault(c => c.ID_Tabela_Precos == idTabela && c.IDProduto == idProduto);

        }

        public List<Tabela_Preco> GetListagem()
        {
            return conexaoSQLite.Table<Tabela_Preco>().ToList();
        }

        public void LimpaTabela()
        {
            // Empties the table but keeps its structure.
            conexaoSQLite.DeleteAll<Tabela_Preco>();
        }

        public void Dispose()
        {
            // Closes the connection; the instance cannot be used after this.
            conexaoSQLite.Dispose();
        }
    }
}
