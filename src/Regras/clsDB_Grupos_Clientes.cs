/*
 * Stores client groups, each an ID and a description, in the local SQLite table through
 * Globais.conexaoSQLite. Static helpers insert, update, delete, look up, list and clear the rows.
 */
using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class clsDB_Grupos_Clientes
    {
        /// <summary>
        /// There is no AutoIncrement, so the ID must be set before Inserir; Alterar and Deletar
        /// match rows on it.
        /// </summary>
        [PrimaryKey]
        public long ID
        {
            get; set;
        }
        public string Descricao
        {
            get; set;
        }
        /// <summary>
        /// The description alone is the display text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Descricao);
        }

        #region[Ações com Registros - DB SQLite]

        //Inserir
        public static void Inserir(clsDB_Grupos_Clientes oGrupo_Cliente)
        {
            Globais.conexaoSQLite.Insert(oGrupo_Cliente);
        }

        //Atualiza
        public static void Alterar(clsDB_Grupos_Clientes oGrupo_Cliente)
        {
            Globais.conexaoSQLite.Update(oGrupo_Cliente);
        }

        //Exclui
        public static void Deletar(clsDB_Grupos_Clientes oGrupo_Cliente)
        {
            Globais.conexaoSQLite.Delete(oGrupo_Cliente);
        }

        //Carrega Objeto pelo ID
        public static clsDB_Grupos_Clientes CarregarRegistro(long id)
        {
            // Null when no row has this ID.
            return Globais.conexaoSQLite.Table<clsDB_Grupos_Clientes>().FirstOrDefault(f => f.ID == id);
        }

        //Carrega Listagem
        public static List<clsDB_Grupos_Clientes> CarregarDados()
        {
            // Sorted alphabetically by description.
            return Globais.conexaoSQLite.Table<clsDB_Grupos_Clientes>().OrderBy(f => f.Descricao).ToList();
        }

        //Limpa registros
        public static void Limpar_Tabela()
        {
            // Empties the whole table.
            Globais.conexaoSQLite.DeleteAll<clsDB_Grupos_Clientes>();
        }

        #endregion
    }
}
