/*
 * Stores and queries clsDB_Cliente rows in BrivobexBD.db3, and also reads the ClienteUltimoPreco
 * table through the same connection. Most queries read the database, but NomeCliente_Pedido and
 * GetListagemSincronizacao work from Globais.ListagemClientesAPP, so that list must be loaded
 * first. The sync listing keeps only changed customers that have a Vinculo_Pessoas link to
 * Globais.ID_Empresa_Atual.
 */
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    /// <summary>
    /// Customer queries; each instance opens its own connection to BrivobexBD.db3 and must be
    /// disposed.
    /// </summary>
    public class clsDB_ClienteRegras : IDisposable
    {
        private SQLiteConnection conexaoSQLite;

        public clsDB_ClienteRegras()
        {
            var _config = DependencyService.Get<IConfig>();

            conexaoSQLite = new SQLiteConnection(_config.Plataforma, Path.Combine(_config.DiretorioSQLite, "BrivobexBD.db3"));

            // Only the customer table is ensured here, so the ClienteUltimoPreco table must
            // already exist in the file when GetUltimoPrecoProdutoCliente runs.
            conexaoSQLite.CreateTable<clsDB_Cliente>();
        }

        public void Inserir(clsDB_Cliente cliente)
        {
            conexaoSQLite.Insert(cliente);
        }

        public void Atualizar(clsDB_Cliente cliente)
        {
            conexaoSQLite.Update(cliente);
        }

        public void AtualizarGeral()
        {
            // Resets the change flag on every row in one statement; the customers held in the
            // Globais list keep their own flags.
            conexaoSQLite.Execute("UPDATE clsDB_Cliente SET ClienteAlterado = 0");
        }

        public void Deletar(clsDB_Cliente cliente)
        {
            // Removes the row outright by its ID_Pessoa key, unlike the ClienteExcluido flag the
            // listings filter on.
            conexaoSQLite.Delete(cliente);
        }

        public void LimparTabela()
        {
            conexaoSQLite.DeleteAll<clsDB_Cliente>();
        }

        /// <summary>
        /// Looks the name up in the in-memory Globais list, not the database, so the customer must
        /// be loaded there; a missing id gives null.
        /// </summary>
        public string NomeCliente_Pedido(long id)
        {
            return Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa == id)?.RazaoSocial.ToString();
        }

        public clsDB_Cliente GetObjetoSincronizado(long id)
        {
            // Matches the ERP id, not the local ID_Pessoa; excluded customers are matched too, and
            // null comes back when no row fits.
            return conexaoSQLite.Table<clsDB_Cliente>().FirstOrDefault(c => c.ID_Pessoa_ERP == id);
        }

        public clsDB_Cliente GetObjetoSincronizado_CNPJ(string sCNPJ)
        {
            return conexaoSQLite.Table<clsDB_Cliente>().FirstOrDefault(c => c.CPF_CNPJ == sCNPJ);
        }

        public long ExisteClienteCNPJ(string CPF_CNPJ)
        {
            // Counts only customers not flagged as excluded, so a caller compares the result with
            // zero.
            return conexaoSQLite.Table<clsDB_Cliente>().Where(c => c.CPF_CNPJ == CPF_CNPJ && c.ClienteExcluido == false).Count();
        }

        public List<clsDB_Cliente> GetListagem(string texto = "")
        {

            // Without text, all active customers are returned sorted by company name; with text,
            // only rows whose company or trade name contains it, so "MAR" matches "MARTINS LTDA".
            if (string.IsNullOrEmpty(texto) == true)
            {
                return conexaoSQLite.Table<clsDB_Cliente>().Where(c => c.ClienteExcluido == false).OrderBy(c => c.RazaoSocial).ToList();
            }
            else
            {
                return conexaoSQLite.Table<clsDB_Cliente>().Where(c => (c.RazaoSocial.Contains(texto) || c.NomeFantasia.Contains(texto)) && c.ClienteExcluido == false).OrderBy(c => c.RazaoSocial).ToList();
            }            
        }

        public List<clsDB_Cliente> GetListagemExcluidos(string texto = "")
        {
            // Returns every customer flagged as excluded, ordered by company name.
            return conexaoSQLite.Table<clsDB_Cliente>().Where(c => c.ClienteExcluido == true).OrderBy(c => c.RazaoSocial).ToList();
        }

        public ClienteUltimoPreco GetUltimoPrecoProdutoCliente(long id_cliente, long id_produto)
        {
            // Null when no last price is stored for that customer and product pair.
            return conexaoSQLite.Table<ClienteUltimoPreco>().FirstOrDefault(c => c.IDCliente == id_cliente && c.IDProduto == id_produto);
        }

        public List<clsDB_Cliente> GetListagemSincronizacao(string texto = "")
        {
            List<clsDB_Cliente> slQuery = new List<clsDB_Cliente>();


            using Vinculo_Pessoas_Regras vinculo_pessoas_regras = new Vinculo_Pessoas_Regras();
            Vinculo_Pessoas vinculo_pessoas = new Vinculo_Pessoas();

            // The scan runs over the in-memory list, not the database: each customer flagged as
            // changed is kept only when GetVinculo finds a link between the current company and
            // its local ID_Pessoa.
            foreach (var cli in Globais.ListagemClientesAPP.FindAll(f => f.ClienteAlterado == true)) {

                vinculo_pessoas = new Vinculo_Pessoas();
                vinculo_pessoas = vinculo_pessoas_regras.GetVinculo(Globais.ID_Empresa_Atual, cli.ID_Pessoa);

                if (vinculo_pessoas != null)
                {
                    slQuery.Add(cli);
                }

            }

            return slQuery;
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
