/*
 * Stores links between a person id and a company id in the shared local SQLite database. The
 * constructor opens the connection and ensures the table exists. A link is identified only by its
 * two ids; callers can list a person's links, look one up, delete one, delete all of a person's
 * links, or clear the table.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace ValviLin.Regras
{
    public class Vinculo_Pessoas
    {
        public long ID_Pessoa { get; set; }
        public long ID_Empresa { get; set; }
    }

    public class Vinculo_Pessoas_Regras : IDisposable
    {
        private SQLite.Net.SQLiteConnection conexaoSQLite;

        public Vinculo_Pessoas_Regras()
        {
            //cria o banco  
            IConfig config = Xamarin.Forms.DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma,
                                                              Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"),
                                                              storeDateTimeAsTicks: true);
            //cria a tabela no banco  
            conexaoSQLite.CreateTable<Vinculo_Pessoas>();
        }
        public void Inserir(Vinculo_Pessoas vinculo)
        {
            // Duplicate pairs are not checked, so the same link can be stored twice.
            conexaoSQLite.Insert(vinculo);
        }

        public void Atualizar(Vinculo_Pessoas vinculo)
        {

            conexaoSQLite.Update(vinculo);
        }

        public void Deletar(Vinculo_Pessoas vinculo)
        {
            // The link has no primary key, so it is deleted by both of its ids.
            conexaoSQLite.Table<Vinculo_Pessoas>().Delete(c => c.ID_Pessoa == vinculo.ID_Pessoa && c.ID_Empresa == vinculo.ID_Empresa);
        }

        public void Deletar_Vinculos_Cliente(long idCliente)
        {

            // Deletes every link of this person, whatever the company.
            conexaoSQLite.Table<Vinculo_Pessoas>().Delete(c => c.ID_Pessoa == idCliente);
        }

        public Vinculo_Pessoas GetVinculo(long iID_Empresa, long iID_Pessoa)
        {

            // Takes the company id first and the person id second, the reverse of the field order;
            // returns null when there is no link.
            return conexaoSQLite.Table<Vinculo_Pessoas>().FirstOrDefault(c => c.ID_Pessoa == iID_Pessoa && c.ID_Empresa == iID_Empresa);

        }

        public List<Vinculo_Pessoas> GetListagem(long idPessoa)
        {

            // Returns an empty list when the person has no links.
            return conexaoSQLite.Table<Vinculo_Pessoas>().Where(c => c.ID_Pessoa == idPessoa).ToList();
        }

        public List<Vinculo_Pessoas> GetListagemTotal()
        {

            return conexaoSQLite.Table<Vinculo_Pessoas>().ToList();
        }

        public void LimparTabela()
        {

            // Removes all links for everyone; the table stays.
            conexaoSQLite.DeleteAll<Vinculo_Pessoas>();
        }

        public void Dispose()
        {
            // Closes the connection; the instance cannot be used afterwards.
            conexaoSQLite.Dispose();
        }
    }
}
