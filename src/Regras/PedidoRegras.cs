/*
 * Stores Pedido rows in the shared SQLite file and lists them for the current seller and company
 * held in Globais. The date listing filters in SQLite first, then narrows by client name in memory
 * through GetListagemNomeCliente. Atualiza_Pedidos_Nao_Sincronizados reads the PedidosApp_ERP
 * table in the same file, so that table must already exist when it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValviLin.Regras
{
    /// <summary>
    /// Each instance opens its own connection to the shared BrivobexBD.db3 file, so callers must
    /// dispose it (using) to release the file handle.
    /// </summary>
    public class PedidoRegras : IDisposable
    {
        SQLite.Net.SQLiteConnection conexaoSQLite;

        public PedidoRegras()
        {
            IConfig config = Xamarin.Forms.DependencyService.Get<IConfig>();
            
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma, Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"), true);
            conexaoSQLite.CreateTable<Pedido>();
        }

        public int Inserir(Pedido pedido)
        {
            // The int returned is what SQLite.Net's Insert reports, the count of rows added, not
            // the new key.
            return conexaoSQLite.Insert(pedido);
        }

        public void Atualizar(Pedido pedido)
        {
            conexaoSQLite.Update(pedido);
        }

        public void Deletar(Pedido pedido)
        {
            conexaoSQLite.Delete(pedido);
        }
        
        public void Deletar_Pedidos_Cliente(long idCliente)
        {          
            // Removes every order of the client in one statement, deleted-flagged or not.
            conexaoSQLite.Table<Pedido>().Delete(c => c.IDClienteFornecedor == idCliente);
        }

        public Pedido GetObjeto(long id)
        {
            // Looks the order up by IDNota, not by any other id, and returns null when none
            // matches.
            return conexaoSQLite.Table<Pedido>().FirstOrDefault(c => c.IDNota == id);
        }
                
        public List<Pedido> GetListagem(DateTime data1, DateTime data2, string texto = "")
        { 
            // Both date bounds are inclusive and DataEmissao is compared with its time part, so a
            // data2 at midnight leaves out later hours of that day; deleted orders are skipped and
            // the highest IDNota comes first.
            var oListagem = conexaoSQLite.Table<Pedido>().Where(c => c.PedidoExcluido == false
                                                                 && c.ID_Vendedor == Globais.ID_Vendedor_Atual
                                                                 && c.DataEmissao >= data1 && c.DataEmissao <= data2
                                                                 && c.IDEmpresa == Globais.ID_Empresa_Atual).OrderByDescending(c => c.IDNota).ToList();
            // A null or empty texto skips the name filter.
            if(!String.IsNullOrEmpty(texto))
            {
                oListagem = GetListagemNomeCliente(oListagem, texto);
            }
                
            return oListagem;
        }
        
        public List<Pedido> GetListagemSincronizacao()
        {
            // Orders of the current seller and company still waiting to be sent are those not
            // deleted and not marked as synchronized.
            return conexaoSQLite.Table<Pedido>().Where(c => c.PedidoExcluido == false
                                                        && c.ID_Vendedor == Globais.ID_Vendedor_Atual
                                                        && c.IDEmpresa == Globais.ID_Empresa_Atual
                                                        && c.Pedido_Sincronizado != true).ToList();
        }

        public List<Pedido> GetListagemNomeCliente(List<Pedido> oListagem, string texto = "")
        {
            // Matching ignores case by uppercasing both sides, so texto "ana" matches NomeCliente
            // "Mariana"; the result is sorted again by IDNota descending.
            return oListagem.Where(l => l.NomeCliente.ToUpper().Contains(texto.ToUpper())).OrderByDescending(c => c.IDNota).ToList();
        }
        
        public long GetPedidosCliente(long id_cliente)
        {
            return conexaoSQLite.Table<Pedido>().Where(c => c.IDClienteFornecedor == id_cliente).Count();
        }

        public void Atualiza_Pedidos_Nao_Sincronizados()
        {
            // Marks as not synchronized every order with a non-empty Chave_APP that has no
            // PedidosApp_ERP link with a Numero_Pedido_ERP above zero; false.ToString() stores the
            // text "False".
            List<Pedido> oPedidos = conexaoSQLite.Query<Pedido>("update Pedido set Pedido_Sincronizado='" + false.ToString() + "' where Chave_APP <> '' and Chave_APP is not null and Chave_APP not in (select Chave_APP from PedidosApp_ERP where Numero_Pedido_ERP > 0)").ToList();
            conexaoSQLite.UpdateAll(oPedidos);
        }

        /// <summary>
        /// One shared Random, so keys made close together do not come from generators seeded alike.
        /// </summary>
        static readonly Random r = new Random();

        public string GeraID_Randomico()
        {
            // The key is the user id padded to six digits, then the date as ddMMyy, the time as
            // HHmmss and a random number from 0 to 99999998 without padding, so its length varies;
            // user 42 gives a key starting 000042.
            return Globais.ID_Usuario_Atual.ToString("000000") +
                    DateTime.Now.ToString("ddMMyy") +
                    DateTime.Now.ToString("HHmmss") +
                    r.Next(99999999);
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
