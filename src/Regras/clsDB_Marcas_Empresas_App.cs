using SQLite.Net.Attributes;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    /// <summary>
    /// Links a company to a brand with no primary key, so the same pair can be inserted twice and
    /// duplicates are kept.
    /// </summary>
    public class clsDB_Marcas_Empresas_App
    {
        public long ID_Empresa
        {
            get; set;
        }
        public long ID_Marca
        {
            get; set;
        }

        #region[Ações com Registros - DB SQLite]

        /// <summary>
        /// Inserir
        /// </summary>
        public static void Inserir(clsDB_Marcas_Empresas_App oMarca_Empresa_App)
        {
            Globais.conexaoSQLite.Insert(oMarca_Empresa_App);
        }

        /// <summary>
        /// Atualiza
        /// </summary>
        public static void Alterar(clsDB_Marcas_Empresas_App oMarca_Empresa_App)
        {
            // Update looks the row up by primary key, which this type does not declare.
            Globais.conexaoSQLite.Update(oMarca_Empresa_App);
        }

        /// <summary>
        /// Exclui
        /// </summary>
        public static void Deletar(clsDB_Marcas_Empresas_App oMarca_Empresa_App)
        {
            // With no primary key, the pair is deleted by both of its ids, duplicates included.
            Globais.conexaoSQLite.Table<clsDB_Marcas_Empresas_App>().Delete(f =>
                                                                        f.ID_Empresa == oMarca_Empresa_App.ID_Empresa &&
                                                                        f.ID_Marca == oMarca_Empresa_App.ID_Marca);
        }

        /// <summary>
        /// Carrega Objeto pelo ID
        /// </summary>
        public static clsDB_Marcas_Empresas_App CarregarRegistro(long idEmpresa, long idMarca)
        {
            // Lookup uses both IDs together and returns null when the pair is absent.
            return Globais.conexaoSQLite.Table<clsDB_Marcas_Empresas_App>().FirstOrDefault(f =>
                                                                        f.ID_Empresa == idEmpresa &&
                                                                        f.ID_Marca == idMarca);
        }

        /// <summary>
        /// Carrega Listagem
        /// </summary>
        public static List<clsDB_Marcas_Empresas_App> CarregarDados()
        {
            // Only ordered by company, so brand order within one company is not fixed.
            return Globais.conexaoSQLite.Table<clsDB_Marcas_Empresas_App>().OrderBy(f => f.ID_Empresa).ToList();
        }

        /// <summary>
        /// Limpa registros
        /// </summary>
        public static void Limpar_Tabela()
        {
            Globais.conexaoSQLite.DeleteAll<clsDB_Marcas_Empresas_App>();
        }

        #endregion
    }
}
