/*
 * Wraps one SQLite connection to BrivobexBD.db3 for saving and reading PedidoItens rows. The
 * constructor gets the platform and database folder through the Xamarin.Forms DependencyService,
 * opens the file and creates the table if it is missing. Every method then uses that same
 * connection until Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class PedidoItensRegras : IDisposable
    {
        SQLite.Net.SQLiteConnection conexaoSQLite;

        public PedidoItensRegras()
        {
            IConfig config = DependencyService.Get<IConfig>();
            
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma, Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"), true);
            conexaoSQLite.CreateTable<PedidoItens>();
        }

        public void Inserir(PedidoItens pedidoitens)
        {
            conexaoSQLite.Insert(pedidoitens);
        }

        public void Atualizar(PedidoItens pedidoitens)
        {
            conexaoSQLite.Update(pedidoitens);
        }
                       
        public void Deletar(PedidoItens pedidoitens)
        {
            conexaoSQLite.Delete(pedidoitens);
        }

        public PedidoItens GetObjeto(long id)
        {
            // Returns null when no item has this ID.
            return conexaoSQLite.Table<PedidoItens>().FirstOrDefault(c => c.ID == id);
        }

        public List<PedidoItens> GetListagem(long idNota)
        {
            // Returns every item of the given order; an order with no items gives an empty list,
            // not null.
            return conexaoSQLite.Table<PedidoItens>().Where(c => c.IDNota == idNota).ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
