/*
 * Stores app users with their password and seller id in the shared local SQLite database and
 * checks logins against them. The constructor opens the connection and ensures the table exists.
 * Users are keyed by ID, which Update and Delete use to find the row. A login succeeds only for a
 * user with a matching name, an identical password and a positive seller id.
 */
using SQLite.Net.Attributes;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace ValviLin.Regras
{
    public class Usuario
    {
        [PrimaryKey]
        public long ID { get; set; }

        [MaxLength(255)]
        public string Nome { get; set; }

        [MaxLength(255)]
        public string Senha { get; set; }

        public long ID_Vendedor { get; set; }

    }

    public class UsuarioRegras : IDisposable
    {

        private SQLite.Net.SQLiteConnection conexaoSQLite;

        public UsuarioRegras()
        {
            //cria o banco  
            IConfig config = Xamarin.Forms.DependencyService.Get<IConfig>();
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma,
                                                              Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"),
                                                              storeDateTimeAsTicks: true);
            //cria a tabela no banco  
            conexaoSQLite.CreateTable<Usuario>();
        }

        public void Inserir(Usuario login)
        {
            // Inserting a user whose ID already exists fails on the primary key.
            conexaoSQLite.Insert(login);
        }

        public void Atualizar(Usuario login)
        {

            conexaoSQLite.Update(login);
        }

        public void Deletar(Usuario login)
        {

            conexaoSQLite.Delete(login);
        }

        public Usuario GetObjeto(int id)
        {
            // The int argument is widened to compare with the long ID; returns null if absent.
            return conexaoSQLite.Table<Usuario>().FirstOrDefault(c => c.ID == id);
        }

        public List<Usuario> GetListagem()
        {
            return conexaoSQLite.Table<Usuario>().OrderBy(c => c.Nome).ToList();
        }

        /// <summary>
        /// Returns a count, not a seller id: 0 means no user with exactly this name is linked to a
        /// seller. The name must match exactly, unlike in LoginCorreto.
        /// </summary>
        public int GetVendedor(string sNome)
        {
            return conexaoSQLite.Table<Usuario>().Where(c => c.Nome == sNome && c.ID_Vendedor > 0).Count();
        }

        public bool LoginCorreto(string sNome, string sSenha, ref Usuario oUsuario)
        {
            // Both names are trimmed and upper-cased, so " abc " matches "ABC". The ref argument
            // receives the found user, or null, whatever the result.
            oUsuario = conexaoSQLite.Table<Usuario>().FirstOrDefault(c => c.Nome.Trim().ToUpper() == sNome.Trim().ToUpper());

            if (oUsuario == null)
            {
                return false;
            }
            else
            {
                // The password comparison is exact and case-sensitive.
                if (oUsuario.Senha == sSenha)
                {
                    // A user with seller id 0 or below is refused even with the right password.
                    if (oUsuario.ID_Vendedor <= 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }

        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
