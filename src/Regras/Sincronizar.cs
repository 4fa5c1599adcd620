/*
 * Pulls reference data from a web API into the device's local tables and pushes locally created
 * orders and clients back. Most pull methods build a GET URL from Globais.URLBase_API, unwrap the
 * body with Globais.AjustaJson, deserialize a list with Newtonsoft.Json, skip rows whose key is
 * not positive and store the rest, often after clearing the table. Company loops read the Empresa
 * table that SincronizarEmpresasUsuario fills. Price-table and order pulls map ERP client ids
 * through Globais.ListagemClientesAPP, which the client methods reload at their end. Progress goes
 * to a Label on the UI thread, and failures reach callers as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ValviLin.Regras
{
    /// <summary>
    /// Holds no fields, so instances carry no state between calls. Each call creates its own rules
    /// objects and its own HttpClient. The order in which the methods must run comes only from what
    /// each one reads from the local tables and from Globais.
    /// </summary>
    public class Sincronizar: IDisposable
    {
        /// <summary>
        /// Returns quietly when a GET gets a success status whose reason phrase is "OK", and
        /// otherwise throws. An empty sURL_Teste probes the API's own Internet endpoint under
        /// Globais.URLBase_API. Any other value, null included, takes the else branch and is
        /// requested as given.
        /// </summary>
        public async Task AcessoWebAPI(string sURL_Teste)
        {
            try
            {
                using HttpClient client = new HttpClient();
                HttpResponseMessage response;

                if (sURL_Teste == "")
                    response = await client.GetAsync(Globais.URLBase_API + "/api/Internet/CHAVE_API_PLACEHOLDER");
                else
                    response = await client.GetAsync(sURL_Teste);

                var AcessoWeb = response.ReasonPhrase;
                // Only a success status with the reason phrase "OK" passes here. Every exception
                // below, network errors included, is replaced by the same message.
                if (!response.IsSuccessStatusCode || AcessoWeb != "OK")
                {
                    throw new Exception("Não foi possível conectar a Internet.");
                }
            }
            catch (Exception)
            {
                throw new Exception("Não foi possível conectar a Internet.");
            }
        }

        //Política de sincronização de empresas
        //1-Atualiza os acessos x empresas => Acesso_Empresa_Regras
        //2-Após isso busco os dados cadastrais das empresas => EmpresaRegras

        public async Task SincronizaAcessoEmpresas(long iIDUsuario, Label oLabel)
        {
            // Replaces the user-company access table with the list the API returns for iIDUsuario.
            // The body is parsed before LimparTabela runs, so a body that fails to parse throws
            // while the old rows are still there. A failure during the inserts leaves the table
            // partly filled.
            Acesso_Empresa_Regras dados = new Acesso_Empresa_Regras();

            try
            {
                // Label changes must run on the UI thread. Queuing them through
                // BeginInvokeOnMainThread lets this method be called from any thread, and the
                // download starts without waiting for the text to change.
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Acessos x Empresas";
                });

                // iIDUsuario is the last path segment, so user 42 ends the path with "/42".
                var URI = new Uri(Globais.URLBase_API + "/api/acessoempresa/CHAVE_API_PLACEHOLDER/" + iIDUsuario);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // The API may return each list as a JSON string that holds JSON. AjustaJson
                    // reads that string, so the text parses as a list. Example: "[{\"ID\":1}]"
                    // with its outer quotes becomes [{"ID":1}]. Field values are left as they
                    // are. Every pull method below applies the same unwrapping.
                    content = Globais.AjustaJson(content);
                    List<Acesso_Empresa> lResult = JsonConvert.DeserializeObject<List<Acesso_Empresa>>(content);

                    //Limpa a tabela do aparelho primeiro
                    dados.LimparTabela();

                    foreach (var Item in lResult)
                    {
                        // Rows with a zero or negative ID_Usuario or ID_Empresa are skipped, so
                        // only pairs that name both a user and a company are stored.
                        if (Item.ID_Usuario > 0 && Item.ID_Empresa > 0)
                        {
                            dados.Inserir(Item);
                        }
                    }
                }
                else
                {
                    // HttpResponseMessage.ToString includes the status code, reason phrase and
                    // headers, so the message carries more than the status number alone.
                    throw new Exception("Erro em SincronizaAcessoEmpresas: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message text. The original exception type, inner
                // exception and stack trace are not passed on, so callers can only tell failures
                // apart by the wording, and each pull method below does the same.
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
            }
        }

        /// <summary>
        /// Replaces the local Empresa table with the companies the API lists for iIDUsuario. This
        /// table drives the per-company loops in SincronizarVendedores_Entregadores,
        /// SincronizaClientes_Para_Excluir, SincronizarClientesEmpresas and
        /// SincronizarVinculoPessoas, so it has to be loaded before any of them runs.
        /// </summary>
        public async Task SincronizarEmpresasUsuario(long iIDUsuario, Label oLabel)
        {
            EmpresaRegras dados = new EmpresaRegras();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Empresas x Usuários";
                });
                var URI = new Uri(Globais.URLBase_API + "/api/empresa/CHAVE_API_PLACEHOLDER/" + iIDUsuario);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    List<Empresa> lResult = JsonConvert.DeserializeObject<List<Empresa>>(content);

                    //Limpa a tabela do aparelho primeiro
                    dados.LimparTabela();

                    foreach (var Item in lResult)
                    {
                        // Only companies with a positive ID_Pessoa are stored. That value later
                        // becomes the company segment of per-company URLs and the ID_Empresa of
                        // client links.
                        if (Item.ID_Pessoa > 0)
                        {
                            dados.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizarEmpresasUsuario: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
            }
        }

        /// <summary>
        /// Rebuilds the sellers-and-deliverers table from one GET per local company. Rows from
        /// every company accumulate in the table, which is cleared once before the loop.
        /// </summary>
        public async Task SincronizarVendedores_Entregadores(Label oLabel)
        {
            Entregadores_VendedoresRegras dados = new Entregadores_VendedoresRegras();
            EmpresaRegras dadosEmpresa = new EmpresaRegras();
            List<Empresa> lstEmpresas = new List<Empresa>();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Vendedores e Entregadores";
                });

                // The table is cleared before any download, so if a request fails midway it keeps
                // only the people from the companies handled so far. If the Empresa table is
                // empty, the loop does nothing and the table stays empty.
                dados.LimparTabela();

                lstEmpresas = dadosEmpresa.GetListagem();

                foreach (var itemEmp in lstEmpresas)
                {
                    var URI = new Uri(Globais.URLBase_API + "/api/entregadores_vendedores/CHAVE_API_PLACEHOLDER/" + itemEmp.ID_Pessoa);

                    using HttpClient client = new HttpClient();
                    HttpResponseMessage response = await client.GetAsync(URI);

                    string content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        content = Globais.AjustaJson(content);
                        List<Entregadores_Vendedores> lResult = JsonConvert.DeserializeObject<List<Entregadores_Vendedores>>(content);

                        foreach (var Item in lResult)
                        {
                            if (Item.ID_Pessoa > 0)
                            {
                                Entregadores_Vendedores dadosConsulta = new Entregadores_Vendedores();
                                // GetObjeto looks up a person already stored, and a null result
                                // means the person is new. A person listed by two companies is
                                // therefore stored once, with the row from the first company that
                                // lists them.
                                dadosConsulta = dados.GetObjeto(Item.ID_Pessoa);

                                if (dadosConsulta == null)
                                    dados.Inserir(Item);
                            }
                        }
                    }
                    else
                    {
                        // Throwing here ends the loop, so the companies after the failing one are
                        // not requested at all.
                        throw new Exception("Erro em SincronizarVendedores_Entregadores: " + response.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
                dadosEmpresa = null;
                lstEmpresas = null;
            }
        }

        /// <summary>
        /// Deletes from the device the clients that the API flags for removal since the last sync.
        /// It calls the same clientes_v2 endpoint as SincronizarClientesEmpresas, but bool.ToString
        /// puts "True" in the last segment instead of "False". Each flagged client found locally is
        /// removed together with its company links, payment form, customer price tables and orders.
        /// Globais.ListagemClientesAPP is then reloaded.
        /// </summary>
        public async Task SincronizaClientes_Para_Excluir(long iID_Vendedor, Label oLabel)
        {
            clsDB_ClienteRegras oDadosCliente = new clsDB_ClienteRegras();
            clsDB_Cliente oClienteEncontrado;

            ConfiguracoesRegras dadosConfig = new ConfiguracoesRegras();
            Configuracoes oConfig = new Configuracoes();

            EmpresaRegras dadosEmpresa = new EmpresaRegras();
            List<Empresa> lstEmpresas = new List<Empresa>();

            Vinculo_Pessoas_Regras oDadosVinculos = new Vinculo_Pessoas_Regras();

            Forma_Pagto_ClienteRegras oDadosForma_Pagto_Cliente = new Forma_Pagto_ClienteRegras();
            Forma_Pagto_Cliente oRegForma_Pagto_Cliente = new Forma_Pagto_Cliente();

            Tabela_Preco_Cliente_Regras oDadosTabela_Preco_Cliente = new Tabela_Preco_Cliente_Regras();

            PedidoRegras oDadosPedido = new PedidoRegras();

            List<clsDB_Cliente> oClientesAPP;

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Atualizando Clientes";
                });

                oConfig = dadosConfig.GetObjeto();

                // The date of the last sync, formatted dd-MM-yyyy as a URL segment, limits what
                // the server returns; with no configuration row it is 01-01-1900, as in
                // SincronizarClientesEmpresas.
                string DataPesquisa = (oConfig == null ? new DateTime(1900, 1, 1) : oConfig.DataUltimaSincronizacao).ToString("dd-MM-yyyy");

                lstEmpresas = dadosEmpresa.GetListagem();

                // The local client list is read once, before the company loop. Matching uses this
                // in-memory copy, not the table, so deletions made during this run are seen only
                // through the Remove below.
                oClientesAPP = oDadosCliente.GetListagem("");
                foreach (var itemEmp in lstEmpresas)
                {
                    var URI = new Uri(Globais.URLBase_API + "/api/clientes_v2/CHAVE_API_PLACEHOLDER/" + itemEmp.ID_Pessoa + "/" + iID_Vendedor + "/" + DataPesquisa + "/" + true.ToString());

                    using HttpClient client = new HttpClient();
                    HttpResponseMessage response = await client.GetAsync(URI);

                    string content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        content = Globais.AjustaJson(content);
                        var lResult = JsonConvert.DeserializeObject<List<clsDB_Cliente>>(content);

                        foreach (var oCliente in lResult)
                        {
                            if (oCliente.ID_Pessoa_ERP > 0)
                            {
                                // A server row is matched first by ERP id and then by CPF_CNPJ.
                                // For example, take a server row with ERP id 500 and document X,
                                // and a local row with ERP id 0 and document X: the first Find
                                // returns null and the second returns the local row.
                                oClienteEncontrado = oClientesAPP.Find(f => f.ID_Pessoa_ERP == oCliente.ID_Pessoa_ERP);

                                if (oClienteEncontrado == null)
                                    oClienteEncontrado = oClientesAPP.Find(f => f.CPF_CNPJ == oCliente.CPF_CNPJ);

                                if (oClienteEncontrado != null)
                                {
                                    // Copying the device's ID_Pessoa onto the server row means
                                    // Deletar and the calls after it receive the local key, not
                                    // the server's.
                                    oCliente.ID_Pessoa = oClienteEncontrado.ID_Pessoa;
                                    oDadosCliente.Deletar(oCliente);
                                    // Dependents are removed by the same local ID_Pessoa: company
                                    // links, the payment-form row if GetObjeto finds one, customer
                                    // price tables and orders. After this, these four kinds of
                                    // records no longer refer to the deleted client.
                                    oDadosVinculos.Deletar_Vinculos_Cliente(oCliente.ID_Pessoa);

                                    oRegForma_Pagto_Cliente = oDadosForma_Pagto_Cliente.GetObjeto(oCliente.ID_Pessoa);
                                    if (oRegForma_Pagto_Cliente != null)
                                    {
                                        oDadosForma_Pagto_Cliente.Deletar(oRegForma_Pagto_Cliente);
                                        oRegForma_Pagto_Cliente = null;
                                    }


                                    oDadosTabela_Preco_Cliente.Deletar_Tabelas_Cliente(oCliente.ID_Pessoa);

                                    oDadosPedido.Deletar_Pedidos_Cliente(oCliente.ID_Pessoa);
                                }
                                // Taking the match out of the in-memory list means a later row for
                                // the same client, returned by another company, finds nothing and
                                // is skipped instead of being deleted a second time.
                                oClientesAPP.Remove(oClienteEncontrado);
                                oClienteEncontrado = null;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Erro em SincronizarClientesEmpresas: " + response.ToString());
                    }
                }

                // Reloading the shared list after the deletions keeps later steps that map ERP ids
                // through Globais.ListagemClientesAPP from resolving to deleted clients.
                // SincronizarTabelaPrecoCliente and SincronizaPedidosRetorno are two such steps.
                Globais.ListagemClientesAPP = oDadosCliente.GetListagem("");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dadosConfig = null;
                oDadosCliente = null;
                oConfig = null;
                dadosEmpresa = null;
                lstEmpresas = null;
                oClientesAPP = null;
            }
        }

        /// <summary>
        /// Inserts or updates the clients the API returns for each local company since the last
        /// sync, records each client's link to that company, and reloads
        /// Globais.ListagemClientesAPP. With bPrimeiraSincronizacao the client and link tables are
        /// emptied first, so every returned client is inserted. Otherwise existing rows are updated
        /// in place, and links are inserted without clearing the link table.
        /// </summary>
        public async Task SincronizarClientesEmpresas(bool bPrimeiraSincronizacao, long iID_Vendedor, Label oLabel)
        {
            ConfiguracoesRegras dadosConfig = new ConfiguracoesRegras();
            clsDB_ClienteRegras dados = new clsDB_ClienteRegras();
            Configuracoes oConfig = new Configuracoes();

            EmpresaRegras dadosEmpresa = new EmpresaRegras();
            List<Empresa> lstEmpresas = new List<Empresa>();

            Vinculo_Pessoas_Regras oDadosVinculos = new Vinculo_Pessoas_Regras();
            Vinculo_Pessoas oRegVinculos = new Vinculo_Pessoas();

            int iTotClienteGravados = 0;

            clsDB_Cliente oClienteEncontrado;
            int iRegistroNaTela = 0;


            int vTotalEmp = 0, vRegistroEmp = 0;
            List<clsDB_Cliente> oClientesAPP;
            try
            {
                //Limpa as Tabelas primeiro
                if (bPrimeiraSincronizacao)
                {
                    dados.LimparTabela();
                    oDadosVinculos.LimparTabela();
                }

                oConfig = dadosConfig.GetObjeto();

                string DataPesquisa;
                // DateTime.MinValue is 01-01-0001, and adding 1899 years gives 01-01-1900. In
                // "dd-MM-yyyy" the dash is a literal, so the date never carries a culture
                // separator such as a slash into the URL path.
                if (oConfig == null)
                {
                    DateTime vDataSistema = DateTime.MinValue;
                    vDataSistema = vDataSistema.AddYears(1899);
                    DataPesquisa = vDataSistema.ToString("dd-MM-yyyy");
                }
                else
                {
                    DataPesquisa = oConfig.DataUltimaSincronizacao.ToString("dd-MM-yyyy");
                }

                lstEmpresas = dadosEmpresa.GetListagem();

                // Read once before the loop. Every stored row is appended to this list below, so
                // it grows to cover both the device's earlier rows and the rows just written.
                oClientesAPP = dados.GetListagem("");

                vTotalEmp = lstEmpresas.Count;
                vRegistroEmp = 0;
                // Progress reads "Empresa n/total", for example "Empresa 2/5. Aguarde." for the
                // second of five companies.
                foreach (var itemEmp in lstEmpresas)
                {
                    vRegistroEmp = vRegistroEmp + 1;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Empresa " + vRegistroEmp.ToString() + "/" + vTotalEmp.ToString() + ". Aguarde.";
                    });

                    var URI = new Uri(Globais.URLBase_API + "/api/clientes_v2/CHAVE_API_PLACEHOLDER/" + itemEmp.ID_Pessoa + "/" + iID_Vendedor + "/" + DataPesquisa + "/" + false.ToString());

                    using HttpClient client = new HttpClient();
                    HttpResponseMessage response = await client.GetAsync(URI);

                    string content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        content = Globais.AjustaJson(content);
                        var lResult = JsonConvert.DeserializeObject<List<clsDB_Cliente>>(content);
                        iTotClienteGravados = lResult.Count;
                        iRegistroNaTela = 0;
                        foreach (var oCliente in lResult)
                        {
                            if (oCliente.ID_Pessoa_ERP > 0)
                            {
                                // With no match, the server row is inserted as a new client. With
                                // a match, the device's ID_Pessoa is copied onto the server row,
                                // so Atualizar overwrites that device row with the server's
                                // values.
                                oClienteEncontrado = oClientesAPP.Find(f => f.ID_Pessoa_ERP == oCliente.ID_Pessoa_ERP);

                                if (oClienteEncontrado == null)
                                    oClienteEncontrado = oClientesAPP.Find(f => f.CPF_CNPJ == oCliente.CPF_CNPJ);

                                if (oClienteEncontrado == null)
                                {
                                    // Both branches store the row with ClienteAlterado false, so
                                    // the server copy replaces any changed mark on an updated
                                    // client.
                                    oCliente.ClienteAlterado = false;
                                    dados.Inserir(oCliente);
                                }
                                else
                                {
                                    oCliente.ID_Pessoa = oClienteEncontrado.ID_Pessoa;

                                    oCliente.ClienteAlterado = false;

                                    dados.Atualizar(oCliente);
                                }

                                oClienteEncontrado = null;
                                //Grava o vinculo da empresa com o cliente
                                oRegVinculos = new Vinculo_Pessoas();
                                oRegVinculos.ID_Empresa = itemEmp.ID_Pessoa;
                                oRegVinculos.ID_Pessoa = oCliente.ID_Pessoa;
                                oDadosVinculos.Inserir(oRegVinculos);
                                oRegVinculos = null;
                                // Adding the stored row lets a later company's copy of the same
                                // client match here and be updated instead of inserted again. For
                                // example, a client listed by companies 10 and 20 is inserted
                                // during company 10, updated during company 20, and ends with two
                                // link rows.
                                oClientesAPP.Add(oCliente);
                                iRegistroNaTela++;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // One UI update is queued per stored client, and each shows
                                    // that client's RazaoSocial.
                                    oLabel.Text = "Cliente: " + oCliente.RazaoSocial;
                                });
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Erro em SincronizarClientesEmpresas: " + response.ToString());
                    }
                }
                // The shared list is reloaded from the table rather than taken from oClientesAPP,
                // so it reflects what was actually stored, with device keys.
                Globais.ListagemClientesAPP = dados.GetListagem("");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dadosConfig = null;
                dados = null;
                oConfig = null;
                dadosEmpresa = null;
                lstEmpresas = null;
                oClientesAPP = null;
            }
        }

        /// <summary>
        /// Replaces both the customer-group table and Globais.ListagemGrupos_Clientes with the API
        /// list, keeping only rows with a positive ID.
        /// </summary>
        public async Task SincronizaGrupos_Clientes(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Grupos de Clientes";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/grupos_clientes/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    List<clsDB_Grupos_Clientes> lResult = JsonConvert.DeserializeObject<List<clsDB_Grupos_Clientes>>(content);

                    clsDB_Grupos_Clientes.Limpar_Tabela();
                    // A new list is assigned before filling, so code that still holds the old list
                    // keeps seeing the previous groups. If an insert throws, the shared list holds
                    // the same rows as the table up to that point.
                    Globais.ListagemGrupos_Clientes = new List<clsDB_Grupos_Clientes>();

                    foreach (var Item in lResult)
                    {
                        if (Item.ID > 0)
                        {
                            Globais.ListagemGrupos_Clientes.Add(Item);
                            clsDB_Grupos_Clientes.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaGrupos_Clientes: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same replace pattern as SincronizaGrupos_Clientes, for business sectors,
        /// filling the static clsDB_Ramo_Atividade table and Globais.ListagemRamos_Atividade.
        /// </summary>
        public async Task SincronizaRamo_Atividade(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Ramos de Atividade";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/ramoatividade_cliente/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    List<clsDB_Ramo_Atividade> lResult = JsonConvert.DeserializeObject<List<clsDB_Ramo_Atividade>>(content);

                    clsDB_Ramo_Atividade.Limpar_Tabela();
                    Globais.ListagemRamos_Atividade = new List<clsDB_Ramo_Atividade>();

                    foreach (var Item in lResult)
                    {
                        if (Item.ID > 0)
                        {
                            Globais.ListagemRamos_Atividade.Add(Item);
                            clsDB_Ramo_Atividade.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaRamo_Atividade: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same replace pattern as SincronizaGrupos_Clientes, for customers' purchase
        /// cycles. Both the static table and Globais.ListagemClientes_Ciclo_de_Compras are filled.
        /// </summary>
        public async Task SincronizaClientes_Ciclo_de_Compras(Label oLabel, long iID_Vendedor)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Ciclo de Compra dos Clientes";
                });

                // The segment before the seller is fixed at -1 on every call, and iID_Vendedor is
                // the last segment.
                var URI = new Uri(Globais.URLBase_API + "/api/clientes_ciclo_de_compras/CHAVE_API_PLACEHOLDER/-1/" + iID_Vendedor);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    List<clsDB_Clientes_Ciclo_de_Compras> lResult = JsonConvert.DeserializeObject<List<clsDB_Clientes_Ciclo_de_Compras>>(content);

                    clsDB_Clientes_Ciclo_de_Compras.Limpar_Tabela();
                    Globais.ListagemClientes_Ciclo_de_Compras = new List<clsDB_Clientes_Ciclo_de_Compras>();

                    foreach (var Item in lResult)
                    {
                        if (Item.ID > 0)
                        {
                            Globais.ListagemClientes_Ciclo_de_Compras.Add(Item);
                            clsDB_Clientes_Ciclo_de_Compras.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaClientes_Ciclo_de_Compras: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the person-link table from one GET per local company. Unlike the other pulls,
        /// it shows no progress text and stores every returned row without a key check.
        /// SincronizarClientesEmpresas also writes into this table, so running this method after it
        /// replaces those links with the server's list.
        /// </summary>
        public async Task SincronizarVinculoPessoas()
        {
            Vinculo_Pessoas_Regras dados = new Vinculo_Pessoas_Regras();
            EmpresaRegras dadosEmpresa = new EmpresaRegras();
            List<Empresa> lstEmpresas = new List<Empresa>();
            try
            {
                //Limpa a tabela do aparelho primeiro
                dados.LimparTabela();

                lstEmpresas = dadosEmpresa.GetListagem();

                foreach (var itemEmp in lstEmpresas)
                {
                    var URI = new Uri(Globais.URLBase_API + "/api/vinculopessoa/CHAVE_API_PLACEHOLDER/" + itemEmp.ID_Pessoa);

                    using HttpClient client = new HttpClient();
                    HttpResponseMessage response = await client.GetAsync(URI);

                    string content = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        content = Globais.AjustaJson(content);
                        List<Vinculo_Pessoas> lResult = JsonConvert.DeserializeObject<List<Vinculo_Pessoas>>(content);

                        foreach (var Item in lResult)
                        {
                            dados.Inserir(Item);
                        }
                    }
                    else
                    {
                        throw new Exception("Erro em SincronizarVinculos: " + response.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
                dadosEmpresa = null;
                lstEmpresas = null;
            }
        }

        /// <summary>
        /// Replaces the product table with the produtos_v2 list, storing only rows with a positive
        /// IDProduto. The list is parsed before LimpaTabela runs.
        /// </summary>
        public async Task SincronizarProdutos(Label oLabel)
        {
            ProdutoRegras dados = new ProdutoRegras();

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Produtos";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/produtos_v2/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<Produto>>(content);

                    dados.LimpaTabela();
                    foreach (var Item in lResult)
                    {
                        if (Item.IDProduto > 0)
                        {
                            dados.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizarProdutos: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
            }
        }

        /// <summary>
        /// Replaces the customer price-table table with the API list, turning each row's IDCliente
        /// from an ERP id into the device's ID_Pessoa through Globais.ListagemClientesAPP. Rows
        /// whose client is not on the device are dropped. This method must therefore run after a
        /// client sync has loaded that list.
        /// </summary>
        public async Task SincronizarTabelaPrecoCliente(Label oLabel)
        {
            Tabela_Preco_Cliente_Regras dados = new Tabela_Preco_Cliente_Regras();
            clsDB_ClienteRegras dadosClienteRegras = new clsDB_ClienteRegras();
            clsDB_Cliente oClienteEncontrado = new clsDB_Cliente();

            int vRegistroTab = 0, vTotRegistroTab = 0;

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Tabelas de Preço de Clientes";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/tabelaprecocliente/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {

                    content = Globais.AjustaJson(content);
                    List<Tabela_Preco_Cliente> lResult = JsonConvert.DeserializeObject<List<Tabela_Preco_Cliente>>(content);

                    dados.LimpaTabela();

                    vRegistroTab = 0;
                    vTotRegistroTab = lResult.Count;
                    foreach (var oTabela in lResult)
                    {
                        vRegistroTab = vRegistroTab + 1;

                        // One UI update is queued per row, counted against lResult.Count, for
                        // example "Tab.Preços 3/120".
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            oLabel.Text = "Tab.Preços " + vRegistroTab.ToString() + "/" + vTotRegistroTab.ToString();
                        });
                        // A row needs both a positive product and a positive client. For example,
                        // a row with IDCliente 500 is stored with IDCliente 12 when the list holds
                        // a client with ID_Pessoa_ERP 500 and ID_Pessoa 12. Without such a client,
                        // the row is skipped.
                        if (oTabela.IDProduto > 0 && oTabela.IDCliente > 0)
                        {
                            oClienteEncontrado = Globais.ListagemClientesAPP.Find(f => f.ID_Pessoa_ERP == oTabela.IDCliente);

                            if (oClienteEncontrado != null)
                            {
                                oTabela.IDCliente = oClienteEncontrado.ID_Pessoa;
                                dados.Inserir(oTabela);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizarTabelaPrecoCliente: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
            }
        }

        /// <summary>
        /// Replaces the company price-item table for Globais.ID_Empresa_Atual, keeping rows with a
        /// positive IDProduto and ID_Tabela_Precos. Unlike most pulls, the table is cleared before
        /// the body is parsed, so a body that fails to deserialize leaves it empty.
        /// </summary>
        public async Task SincronizaTabelaPreco(Label oLabel)
        {
            Tabela_Preco_Regras oDados = new Tabela_Preco_Regras();
            clsDB_ClienteRegras dadosClienteRegras = new clsDB_ClienteRegras();

            int vRegistroTab = 0, vTotRegistroTab = 0;

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Tabelas de Preço das Empresas";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/tabelapreco_itens/CHAVE_API_PLACEHOLDER/" + Globais.ID_Empresa_Atual);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    oDados.LimpaTabela();

                    content = Globais.AjustaJson(content);
                    List<Tabela_Preco> lResult = JsonConvert.DeserializeObject<List<Tabela_Preco>>(content);

                    vRegistroTab = 0;
                    vTotRegistroTab = lResult.Count;
                    foreach (var Item in lResult)
                    {
                        vRegistroTab = vRegistroTab + 1;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            oLabel.Text = "Tab.Preços " + vRegistroTab.ToString() + "/" + vTotRegistroTab.ToString();
                        });

                        if (Item.IDProduto > 0 && Item.ID_Tabela_Precos > 0)
                        {
                            oDados.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizarTabelaPreco: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Appends to the local table the ERP orders the API lists for iIDEmpresa since the last
        /// sync date, keeping rows with a positive ID_Usuario and ID_Pedido_ERP. The table is not
        /// cleared first. The configuration is read before the try block, so an exception from
        /// GetObjeto reaches the caller with its own type.
        /// </summary>
        public async Task SincronizaPedidosAPP_ERP(long iIDEmpresa, Label oLabel)
        {
            PedidosApp_ERP_Regras oDados = new PedidosApp_ERP_Regras();

            Configuracoes oConfig = new Configuracoes();
            ConfiguracoesRegras dadosConfig = new ConfiguracoesRegras();

            oConfig = dadosConfig.GetObjeto();

            string DataPesquisa;
            if (oConfig == null)
            {
                DateTime vDataSistema = DateTime.MinValue;
                vDataSistema = vDataSistema.AddYears(1899);
                DataPesquisa = vDataSistema.ToString("dd-MM-yyyy");
            }
            else
            {
                DataPesquisa = oConfig.DataUltimaSincronizacao.ToString("dd-MM-yyyy");
            }

            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Pedidos ERP para o APP";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/pedidosapp_erp/CHAVE_API_PLACEHOLDER/" + iIDEmpresa + "/" + DataPesquisa);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<PedidosApp_ERP>>(content);

                    foreach (var Item in lResult)
                    {
                        if (Item.ID_Usuario > 0 && Item.ID_Pedido_ERP > 0)
                        {
                            oDados.Inserir(Item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Downloads the orders the API holds for iID_Vendedor and stores them, with their items,
        /// as already synchronized. Client ids arrive as ERP ids and are mapped to the device's
        /// ID_Pessoa through Globais.ListagemClientesAPP, so a client sync has to run first.
        /// </summary>
        public async Task SincronizaPedidosRetorno(long iID_Vendedor, Label oLabel)
        {
            PedidoRegras oDadosPedido = new PedidoRegras();
            PedidoItensRegras oDadosPedidoItens = new PedidoItensRegras();
            clsDB_Cliente oClienteEncontrado = new clsDB_Cliente();
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Pedidos Gerados anteriormente";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/pedidos/CHAVE_API_PLACEHOLDER/" + iID_Vendedor);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<Pedido>>(content);

                    foreach(var oRegistro in lResult)
                    {
                        if (oRegistro.IDNota > 0)
                        {
                            // For example, an order with IDClienteFornecedor 500 is stored with 12
                            // when a device client has ERP id 500 and ID_Pessoa 12. With no such
                            // client, the order is still stored, with -1.
                            oClienteEncontrado = Globais.ListagemClientesAPP.Find(c => c.ID_Pessoa_ERP == oRegistro.IDClienteFornecedor);
                            if (oClienteEncontrado != null)
                            {
                                oRegistro.IDClienteFornecedor = oClienteEncontrado.ID_Pessoa;
                            }
                            else
                            {
                                oRegistro.IDClienteFornecedor = -1;
                            }

                            oRegistro.Pedido_Sincronizado = true;
                            oDadosPedido.Inserir(oRegistro);
                            foreach (var oItem in oRegistro.Itens)
                            {
                                // Each item gets its parent's IDNota before insert, so items are
                                // tied to their order by that key whatever the JSON carried for
                                // them.
                                oItem.IDNota = oRegistro.IDNota;
                                oDadosPedidoItens.Inserir(oItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as SincronizaPedidosRetorno, but deserializes into clsDB_Pedido
        /// and writes through the static clsDB_Pedido.Inserir and clsDB_Pedidos_Item.Inserir
        /// instead of rules objects.
        /// </summary>
        public async Task SincronizaPedidosRetorno_New(long iID_Vendedor, Label oLabel)
        {
            clsDB_Cliente oClienteEncontrado = new clsDB_Cliente();
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Pedidos Gerados anteriormente";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/pedidos/CHAVE_API_PLACEHOLDER/" + iID_Vendedor);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<clsDB_Pedido>>(content);

                    foreach (var oRegistro in lResult)
                    {
                        if (oRegistro.IDNota > 0)
                        {
                            oClienteEncontrado = Globais.ListagemClientesAPP.Find(c => c.ID_Pessoa_ERP == oRegistro.IDClienteFornecedor);
                            if (oClienteEncontrado != null)
                            {
                                oRegistro.IDClienteFornecedor = oClienteEncontrado.ID_Pessoa;
                            }
                            else
                            {
                                oRegistro.IDClienteFornecedor = -1;
                            }

                            oRegistro.Pedido_Sincronizado = true;
                            clsDB_Pedido.Inserir(oRegistro);
                            foreach (var oItem in oRegistro.Itens)
                            {
                                oItem.IDNota = oRegistro.IDNota;
                                clsDB_Pedidos_Item.Inserir(oItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the table of product groups and subgroups open to iID_Vendedor. The body is
        /// parsed before LimparTabela runs, and only rows with a positive ID are stored.
        /// </summary>
        public async Task SincronizaGruposSubGrupos_Vendedor(long iID_Vendedor, Label oLabel)
        {
            GrupoSubGrupos_Vendedor_Regras oDados = new GrupoSubGrupos_Vendedor_Regras();
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Grupos de Produtos que o Vendedor tem acesso.";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/grupossubgrupos_vendedor/CHAVE_API_PLACEHOLDER/" + iID_Vendedor);

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<GrupoSubGrupos_Vendedor>>(content);

                    oDados.LimparTabela();
                    foreach (var oRegistro in lResult)
                    {
                        if (oRegistro.ID > 0)
                        {
                            oDados.Inserir(oRegistro);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the client-seller link table with the full API list, keeping rows with a
        /// positive ID_Vendedor. The URL names no seller or company, so every link the API returns
        /// is stored.
        /// </summary>
        public async Task SincronizarClientes_Vendedores(Label oLabel)
        {
            Cliente_VendedorRegras dados = new Cliente_VendedorRegras();
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Vínculo Cliente x Vendedor";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/clientes_vendedores/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    var lResult = JsonConvert.DeserializeObject<List<Cliente_Vendedor>>(content);

                    //Limpa a tabela do aparelho primeiro
                    dados.LimpaTabela();
                    foreach (var Item in lResult)
                    {
                        if (Item.ID_Vendedor > 0)
                        {
                            dados.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizarClientes_Vendedores: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                dados = null;
            }
        }

        /// <summary>
        /// Sends every order from GetListagemSincronizacao in one POST, then marks each order as
        /// synchronized and saves it. Nothing is sent when the list is empty. When the POST fails,
        /// the exception is raised before any order is marked.
        /// </summary>
        public async Task SincronizaPedidos(Label oLabel)
        {
            List<Pedido> oListagemPedidos = new List<Pedido>();
            List<Dados> oJson = new List<Dados>();

            PedidoRegras oDados = new PedidoRegras();
            try
            {
                oListagemPedidos = oDados.GetListagemSincronizacao();
                if (oListagemPedidos.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Enviando Pedidos";
                    });
                    foreach (Pedido oPed in oListagemPedidos)
                    {
                        // Items with zero or negative quantity are removed from the in-memory
                        // orders before serialization. They are neither sent nor part of the
                        // objects passed to Atualizar below.
                        oPed.Itens.RemoveAll(i => i.Quantidade <= 0);
                    }

                    //Compacta o string para envio
                    string vRetCompacta = Globais.Compacta(JsonConvert.SerializeObject(oListagemPedidos));

                    Dados oDados2 = new Dados();
                    oDados2.Conteudo = vRetCompacta;

                    oJson.Add(oDados2);
                    string json = JsonConvert.SerializeObject(oJson); //Formata o Item para envio              
                    using (var client = new HttpClient())
                    {
                        // The trailing slash matters. The relative path "api/pedidos/..." is
                        // resolved against BaseAddress, and without the slash the last segment of
                        // Globais.URLBase_API would be replaced instead of kept.
                        client.BaseAddress = new Uri(Globais.URLBase_API + "/");
                        // Company and user come from Globais.ID_Empresa_Atual and
                        // Globais.ID_Usuario_Atual at send time, not from the orders. Only this
                        // message's URI and content are used, because PostAsync builds its own
                        // request from them.
                        var msg = new HttpRequestMessage(HttpMethod.Post, "api/pedidos/?iIDEmpresa=" + Globais.ID_Empresa_Atual.ToString() + "&iIDUsuario=" + Globais.ID_Usuario_Atual.ToString());
                        msg.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(msg.RequestUri, msg.Content);

                        string content = await response.Content.ReadAsStringAsync();
                        // Orders the ERP did not accept stay unsynchronized, to be sent again.
                        if (!response.IsSuccessStatusCode)
                            throw new Exception("Erro em SincronizaPedidos: " + response.ToString());
                    }

                    //Atualizando o campo depois do envio
                    foreach (Pedido oPedido in oListagemPedidos)
                    {
                        // Runs only after a success status. Each order is saved with the flag set
                        // and with its item list as trimmed above.
                        oPedido.Pedido_Sincronizado = true;
                        oDados.Atualizar(oPedido);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                oListagemPedidos = null;
                oDados = null;
            }
        }

        /// <summary>
        /// Follows the same send flow as SincronizaPedidos, posting to the same api/pedidos
        /// endpoint with the same query parameters. It reads pending orders from
        /// clsDB_Pedido.CarregarDados_Sincronizacao and saves them back through
        /// clsDB_Pedido.Atualizar.
        /// </summary>
        public async Task SincronizaPedidos_New(Label oLabel)
        {
            List<clsDB_Pedido> oListagemPedidos = new List<clsDB_Pedido>();
            List<Dados> oJson = new List<Dados>();
            try
            {
                oListagemPedidos = clsDB_Pedido.CarregarDados_Sincronizacao();
                if (oListagemPedidos.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Enviando Pedidos";
                    });
                    foreach (clsDB_Pedido oPed in oListagemPedidos)
                    {
                        oPed.Itens.RemoveAll(i => i.Quantidade <= 0);
                    }

                    //Compacta o string para envio
                    string vRetCompacta = Globais.Compacta(JsonConvert.SerializeObject(oListagemPedidos));

                    Dados oDados2 = new Dados();
                    oDados2.Conteudo = vRetCompacta;

                    oJson.Add(oDados2);
                    string json = JsonConvert.SerializeObject(oJson); //Formata o Item para envio              
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(Globais.URLBase_API + "/");
                        var msg = new HttpRequestMessage(HttpMethod.Post, "api/pedidos/?iIDEmpresa=" + Globais.ID_Empresa_Atual.ToString() + "&iIDUsuario=" + Globais.ID_Usuario_Atual.ToString());
                        msg.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(msg.RequestUri, msg.Content);

                        string content = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                            throw new Exception("Erro em SincronizaPedidos_New: " + response.ToString());
                    }

                    //Atualizando o campo depois do envio
                    foreach (clsDB_Pedido oPedido in oListagemPedidos)
                    {
                        oPedido.Pedido_Sincronizado = true;
                        clsDB_Pedido.Atualizar(oPedido);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                oListagemPedidos = null;
            }
        }

        /// <summary>
        /// Posts the clients from GetListagemSincronizacao("") as plain JSON to clientes_v2,
        /// without the Globais.Compacta wrapping used for orders. The current company and
        /// Globais.ID_Vendedor_Atual go in the query string. Nothing is sent when the list is
        /// empty, and no local client is changed afterwards.
        /// </summary>
        public async Task SincronizaClientes(Label oLabel)
        {

            List<clsDB_Cliente> oListagemCliente = new List<clsDB_Cliente>();
            clsDB_ClienteRegras oDados = new clsDB_ClienteRegras();

            try
            {
                oListagemCliente = oDados.GetListagemSincronizacao("");
                if (oListagemCliente.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        oLabel.Text = "Enviando Clientes";
                    });
                    var json = JsonConvert.SerializeObject(oListagemCliente);
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(Globais.URLBase_API + "/");
                        var msg = new HttpRequestMessage(HttpMethod.Post, "api/clientes_v2/?iIDEmpresa=" + Globais.ID_Empresa_Atual.ToString() + "&iID_Vendedor=" + Globais.ID_Vendedor_Atual.ToString());
                        msg.Content = new StringContent(json, Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(msg.RequestUri, msg.Content);

                        string content = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                oListagemCliente = null;
                oDados = null;
            }
        }

        /// <summary>
        /// Follows the same replace pattern as SincronizaGrupos_Clientes, for companies' brands.
        /// Rows with a positive ID_Empresa go into both the static table and
        /// Globais.ListagemMarcas_Empresas_App.
        /// </summary>
        public async Task SincronizaMarcas_Empresas_App(Label oLabel)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    oLabel.Text = "Recebendo Marcas das Empresas";
                });

                var URI = new Uri(Globais.URLBase_API + "/api/marcas_empresas_app/CHAVE_API_PLACEHOLDER");

                using HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(URI);

                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    content = Globais.AjustaJson(content);
                    List<clsDB_Marcas_Empresas_App> lResult = JsonConvert.DeserializeObject<List<clsDB_Marcas_Empresas_App>>(content);

                    clsDB_Marcas_Empresas_App.Limpar_Tabela();
                    Globais.ListagemMarcas_Empresas_App = new List<clsDB_Marcas_Empresas_App>();

                    foreach (var Item in lResult)
                    {
                        if (Item.ID_Empresa > 0)
                        {
                            Globais.ListagemMarcas_Empresas_App.Add(Item);
                            clsDB_Marcas_Empresas_App.Inserir(Item);
                        }
                    }
                }
                else
                {
                    throw new Exception("Erro em SincronizaMarcas_Empresas_App: " + response.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The class owns no fields, so Dispose has nothing to release. SuppressFinalize only tells
        /// the runtime not to run a finalizer for this instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
