/*
 * Keeps a local SQLite table of per-client purchase-cycle records, one row per ID. Static helpers
 * do all the work through the shared connection Globais.conexaoSQLite. Instances are plain rows,
 * and the list and lookup helpers return them sorted by client name or found by key.
 */
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class clsDB_Clientes_Ciclo_de_Compras 
    {
        /// <summary>
        /// The key has no AutoIncrement, so the caller must set ID before Inserir. Alterar, Deletar
        /// and CarregarRegistro all find the row by this value.
        /// </summary>
        [PrimaryKey]
        public long ID
        {
            get; set;
        }
        public long ID_Empresa
        {
            get; set;
        }
        public long ID_Cliente
        {
            get; set;
        }
        /// <summary>
        /// Stored as text, so the table does not order or compare it as a date.
        /// </summary>
        public string Data_Ultimo_Pedido
        {
            get; set;
        }
        public long Ciclo_De_Compras_Medio
        {
            get; set;
        }
        public string RazaoSocial_Cliente
        {
            get; set;
        }
        public long ID_Vendedor_Cliente
        {
            get; set;
        }
        /// <summary>
        /// Shows only the client name wherever the object is turned into text, such as in lists
        /// that call ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", RazaoSocial_Cliente);
        }

        #region[Ações com Registros - DB SQLite]

        //Inserir
        public static void Inserir(clsDB_Clientes_Ciclo_de_Compras oCliente_Ciclo_de_Compra)
        {
            Globais.conexaoSQLite.Insert(oCliente_Ciclo_de_Compra);
        }

        //Atualiza
        public static void Alterar(clsDB_Clientes_Ciclo_de_Compras oCliente_Ciclo_de_Compra)
        {
            Globais.conexaoSQLite.Update(oCliente_Ciclo_de_Compra);
        }

        //Exclui
        public static void Deletar(clsDB_Clientes_Ciclo_de_Compras oCliente_Ciclo_de_Compra)
        {
            Globais.conexaoSQLite.Delete(oCliente_Ciclo_de_Compra);
        }

        //Carrega Objeto pelo ID
        public static clsDB_Clientes_Ciclo_de_Compras CarregarRegistro(long id)
        {
            // Returns null when no row has this ID.
            return Globais.conexaoSQLite.Table<clsDB_Clientes_Ciclo_de_Compras>().FirstOrDefault(f => f.ID == id);
        }

        //Carrega Listagem
        public static List<clsDB_Clientes_Ciclo_de_Compras> CarregarDados()
        {
            // Sorted alphabetically by client name; an empty table gives an empty list.
            return Globais.conexaoSQLite.Table<clsDB_Clientes_Ciclo_de_Compras>().OrderBy(f => f.RazaoSocial_Cliente).ToList();
        }

        //Limpa registros
        public static void Limpar_Tabela()
        {
            // Removes every row, whatever its company or seller.
            Globais.conexaoSQLite.DeleteAll<clsDB_Clientes_Ciclo_de_Compras>();
        }

        #endregion
    }
}
