/*
 * Keeps the links between an app order key, Chave_APP, and the id and number the ERP gave that
 * order, in the PedidosApp_ERP table of the shared SQLite file. A link whose Numero_Pedido_ERP is
 * above zero is what PedidoRegras treats as a synchronized order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class PedidosApp_ERP
    {
        public Int64 ID_Usuario { get; set;  }
        public string Chave_APP { get; set; }
        public Int64 ID_Pedido_ERP { get; set; }
        public Int64 Numero_Pedido_ERP { get; set; }
    }

    public class PedidosApp_ERP_Regras : IDisposable
    {
        SQLite.Net.SQLiteConnection conexaoSQLite;

        public PedidosApp_ERP_Regras()
        {
            IConfig config = DependencyService.Get<IConfig>();

            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma, Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"), true);
            conexaoSQLite.CreateTable<PedidosApp_ERP>();
        }

        public int Inserir(PedidosApp_ERP registro)
        {
            return conexaoSQLite.Insert(registro);
        }

        /// <summary>
        /// The link has no primary key, so it is updated and deleted by its Chave_APP.
        /// </summary>
        public void Atualizar(PedidosApp_ERP registro)
        {
            // Every row holding this Chave_APP is rewritten, so duplicate keys all get the same
            // values; a key with no row changes nothing.
            conexaoSQLite.Execute("UPDATE PedidosApp_ERP SET ID_Usuario = ?, ID_Pedido_ERP = ?, Numero_Pedido_ERP = ? WHERE Chave_APP = ?", registro.ID_Usuario, registro.ID_Pedido_ERP, registro.Numero_Pedido_ERP, registro.Chave_APP);
        }

        public void Deletar(PedidosApp_ERP registro)
        {
            // Removes all rows with the same Chave_APP as the given record.
            conexaoSQLite.Table<PedidosApp_ERP>().Delete(c => c.Chave_APP == registro.Chave_APP);
        }

        public PedidosApp_ERP GetObjeto_Chave(string _chaveAPP)
        {
            // Returns null when no link has this key.
            return conexaoSQLite.Table<PedidosApp_ERP>().FirstOrDefault(c => c.Chave_APP == _chaveAPP);
        }

        public List<PedidosApp_ERP> GetListagem()
        {
            return conexaoSQLite.Table<PedidosApp_ERP>().ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
