/*
 * Defines the Produto record with static price rules, plus ProdutoRegras for its SQLite table.
 * Consulta_Preco_Produto falls back from the client's price table to the company's default table
 * to the caller's unit price. Valida_Preco_Produto checks a price against the minimum from the
 * client table, or else from the company table. Both rules read the price lists and current
 * company held in Globais, so those must be loaded before either is called; ProdutoRegras itself
 * only reads and writes the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Forms;

namespace ValviLin.Regras
{
    public class Produto
    {
        [SQLite.Net.Attributes.PrimaryKey]
        public long IDProduto { get; set; }     
        public string DescricaoReduzida { get; set; }
        public string UnidadeMedida { get; set; }
        public double Preco { get; set; }        
        public string CodigoInterno { get; set; }        
        public string CodigoBarras { get; set; }
        public long IDGrupo { get; set; }
        public long IDMarca { get; set; }

        public static double Consulta_Preco_Produto(long idCliente, long idProduto, double vUnitario)
        {
            Tabela_Preco_Cliente oPrecoCliente = new Tabela_Preco_Cliente();
            Tabela_Preco oPrecoEmpresa = new Tabela_Preco();
            double vPreco = 0;

            try
            {
                // A client id of zero or less skips the client table completely.
                if (idCliente > 0)
                {
                    oPrecoCliente = Globais.ListagemTabelaPreco_Clientes.Find(c => c.IDCliente == idCliente && c.IDProduto == idProduto);
                }
                else
                {
                    oPrecoCliente = null;
                }

                if (oPrecoCliente != null)
                {
                    vPreco = oPrecoCliente.Preco;
                }

                // A zero client price counts as missing, so the company default table is tried,
                // but only when the company has one set.
                if (vPreco == 0 && Globais.Empresa_Atual.ID_Tabela_Precos_Padrao > 0)
                {
                    oPrecoEmpresa = Globais.ListagemTabelaPreco_Empresas.Find(c => c.ID_Tabela_Precos == Globais.Empresa_Atual.ID_Tabela_Precos_Padrao && c.IDProduto == idProduto);

                    if (oPrecoEmpresa != null)
                    {
                        vPreco = oPrecoEmpresa.Preco;
                    }
                }

                // With no client price and no company price, vUnitario 12.5 gives 12.5; a client
                // price of 10 gives 10 whatever vUnitario is.
                if (vPreco == 0)
                {                    
                    vPreco = vUnitario;                    
                }
                
                return vPreco;
            }
            catch (Exception erro)
            {
                // Any exception is rethrown as a plain Exception carrying the method name and the
                // original message, without the original as inner exception.
                throw new Exception("Erro em [Produto.Consulta_Preco_Produto]: " + erro.Message);
            }
            finally
            {
                oPrecoCliente = null;
                oPrecoEmpresa = null;                
            }
        }

        public static bool Valida_Preco_Produto(long _iID_Cliente, long _iID_Produto, double _vPreco_Produto)
        {
            Tabela_Preco_Cliente oPrecoCliente = new Tabela_Preco_Cliente();
            Tabela_Preco oPrecoEmpresa = new Tabela_Preco();
            double vPreco_Minimo = 0;
            double vPreco_Preco = 0;
            bool bRetorno = false;

            try
            {
                // Unlike Consulta_Preco_Produto, the client table is searched even when the client
                // id is zero or less.
                oPrecoCliente = Globais.ListagemTabelaPreco_Clientes.Find(p => p.IDCliente == _iID_Cliente && p.IDProduto == _iID_Produto);
                if(oPrecoCliente == null || oPrecoCliente.Preco_Minimo_Permitido == 0)
                {                    
                    oPrecoEmpresa = Globais.ListagemTabelaPreco_Empresas.Find(p => p.ID_Tabela_Precos == Globais.Empresa_Atual.ID_Tabela_Precos_Padrao && p.IDProduto == _iID_Produto);
                    if (oPrecoEmpresa != null)
                    {
                        // Se o preco minimo do cliente para este produto for zero OU o cliente não possuir preco em sua tabela, pega da tabela da empresa
                        vPreco_Minimo = oPrecoEmpresa.Preco_Minimo_Permitido;
                        vPreco_Preco = oPrecoEmpresa.Preco;                        
                    }
                }
                else
                {
                    vPreco_Minimo = oPrecoCliente.Preco_Minimo_Permitido;
                    vPreco_Preco = oPrecoCliente.Preco;                    
                }

                // Valida preço minimo com o preço informado
                if(vPreco_Minimo > 0)
                {
                    // With a minimum of 8.0, a price of 7.99 returns false and 8.0 returns true;
                    // when no minimum above zero is found, any price passes.
                    if(_vPreco_Produto < vPreco_Minimo )
                    {
                        return bRetorno;
                    }
                }
                
                bRetorno = true;
                return bRetorno;
            }
            catch (Exception erro)
            {
                // Failures are rethrown the same way as in Consulta_Preco_Produto.
                throw new Exception("Erro em [Produto.Valida_Preco_Produto]: " + erro.Message);
            }
            finally
            {
                oPrecoCliente = null;
                oPrecoEmpresa = null;
            }
        }
    }

    public class ProdutoRegras : IDisposable
    {
        SQLite.Net.SQLiteConnection conexaoSQLite;

        public ProdutoRegras()
        {
            IConfig config = DependencyService.Get<IConfig>();
            
            conexaoSQLite = new SQLite.Net.SQLiteConnection(config.Plataforma, Path.Combine(config.DiretorioSQLite, "BrivobexBD.db3"), true);
            conexaoSQLite.CreateTable<Produto>();
        }

        public void Inserir(Produto produto)
        {
            conexaoSQLite.Insert(produto);
        }

        public void Atualizar(Produto produto)
        {
            conexaoSQLite.Update(produto);
        }

        public void Deletar(Produto produto)
        {
            conexaoSQLite.Delete(produto);
        }

        public void LimpaTabela()
        {
            // Empties the product table but keeps the table itself.
            conexaoSQLite.DeleteAll<Produto>();
        }

        public Produto GetObjeto(int id)
        {
            return conexaoSQLite.Table<Produto>().FirstOrDefault(c => c.IDProduto == id);
        }

        public List<Produto> GetListagem()
        {
            // Products come back sorted by DescricaoReduzida in descending order, Z to A.
            return conexaoSQLite.Table<Produto>().OrderByDescending(c => c.DescricaoReduzida).ToList();
        }

        public void Dispose()
        {
            conexaoSQLite.Dispose();
        }
    }
}
