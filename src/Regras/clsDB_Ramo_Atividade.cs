/*
 * Business-line lookup row together with static methods for insert, update, delete, clear and
 * read. Every method uses Globais.conexaoSQLite, so Globais.Conectar must run first, and Conectar
 * also creates this table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;

namespace ValviLin.Regras
{
    public class clsDB_Ramo_Atividade
    {
        [PrimaryKey]
        public long ID { get; set; }
        public string Descricao { get; set; }
        public override string ToString()
        {
            return string.Format("{0}", this.Descricao );
        }

        #region [acoes]
        public static void Inserir(clsDB_Ramo_Atividade oRamo_Atividade)
        {
            Globais.conexaoSQLite.Insert(oRamo_Atividade); //this faz o INSET
        }

        public static void Alterar(clsDB_Ramo_Atividade oRamo_Atividade)
        {
            Globais.conexaoSQLite.Update(oRamo_Atividade);//this faz o Update
        }

        public static void Deletar(clsDB_Ramo_Atividade oRamo_Atividade)
        {
            Globais.conexaoSQLite.Delete(oRamo_Atividade);//this faz o DELETE
        }
        #endregion

        #region [listagem/consultas]
        public static clsDB_Ramo_Atividade CarregarRegistro(long id)
        {
            // Materializes the whole table and searches it in memory, returning null for an
            // unknown ID.
            return Globais.conexaoSQLite.Table<clsDB_Ramo_Atividade>().ToList().FirstOrDefault(f => f.ID == id);
        }

        public static List<clsDB_Ramo_Atividade> CarregarDados()
        {
            // The descriptions are sorted in the table query, and an empty table gives an empty
            // list.
            return Globais.conexaoSQLite.Table<clsDB_Ramo_Atividade>().OrderBy(f => f.Descricao).ToList();
        }

        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Ramo_Atividade>();
        }
        #endregion
    }
}
