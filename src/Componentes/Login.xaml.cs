/*
 * Signs a user in by checking a local user table, and on first use fetches the user from a web API
 * and runs a full data sync before that local check. Logar is the single path. It disables the
 * button, and only while the local user table is empty it queries the API with the typed name and
 * password. It then runs IniciaAsync, ProcessaAsync and FinalizaAsync in that order, stores
 * today's date as the last sync date and saves the user. After that it checks the credentials
 * locally, fills the Globais current-user fields, loads the shared in-memory lists through
 * Carregar_Tabelas_Globais and replaces this page with the company page. The finally block
 * restores the button on every exit path.
 */
using ValviLin.Regras;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace ValviLin.Componentes
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// One instance is shared by the first web API call in Logar and by every step of
        /// ProcessaAsync.
        /// </summary>
        private Regras.Sincronizar oSincronizar = new Regras.Sincronizar();

        public Login()
        {

            // This is set before InitializeComponent, so a background set in the page's XAML would
            // replace it.
            BackgroundColor = Color.FromRgb(179, 229, 252);
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        //Processa método de logar
        private async Task Logar()
        {
            // The outer try/finally makes the button reset run on every exit, including the early
            // returns after a failed sync or company load and the path through the catch below.
            try
            {
                try
                {
                    // The button turns green and is disabled on the main thread, which blocks
                    // repeated taps while the login runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cmdLogar.BackgroundColor = Color.Green;
                        cmdLogar.IsEnabled = false;
                    });

                    Usuario oLogin = new Usuario();
                    oLogin.Nome = Nome.Text.Trim();
                    oLogin.Senha = Senha.Text.Trim();

                    UsuarioRegras oDados = new UsuarioRegras();

                    // The remote lookup and sync run only while the local user table has no rows.
                    // Once a user is stored, later taps go straight to the local check below and
                    // never reach the API here. A different user's credentials then fail that
                    // check.
                    if (oDados.GetListagem().Count == 0)
                    {
                        //Inicia web services com timeout initial a URL padrão
                        await oSincronizar.AcessoWebAPI("");

                        //Carrega usuario do metodo proc_app_validaexisteusuario com retorno json
                        await this.DisplayAlert("BrivobexPedidos", "Buscando Usuário. Aguarde.", "OK");

                        using HttpClient getClient = new HttpClient();

                        //Com valor padrão que retorne algo.
                        using HttpResponseMessage response = await getClient.GetAsync(Globais.URLBase_API + "/api/validaexisteusuario/API_KEY_PLACEHOLDER/" + Uri.EscapeDataString(oLogin.Nome.ToUpper().Trim()) + "/" + Uri.EscapeDataString(oLogin.Senha.Trim()));

                        // The body is read before the status check; only the success branch uses
                        // it.
                        string strUsuario = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            //Converte os dados recebidos em Json para Listagem do C#
                            strUsuario = Globais.AjustaJson(strUsuario);

                            // The JSON is passed through Globais.AjustaJson before it is
                            // deserialized into a single Usuario. An ID of -1 marks a failed
                            // lookup.
                            Usuario oUsuarioJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Usuario>(strUsuario);

                            //Valida existencia de usuario
                            if (oUsuarioJson.ID == -1)
                            {
                                // After this alert, control still reaches the local check below.
                                // Because the table is still empty, that check fails too, and a
                                // second "incorrect" alert follows.
                                await this.DisplayAlert("BrivobexPedidos", "Não foi encontrado nenhum usuário com o Nome e Senha informados.", "OK");
                            }
                            else
                            {
                                // IniciaAsync shows the progress bar and waits for an alert to be
                                // dismissed before ProcessaAsync starts the sync. FinalizaAsync
                                // runs only after a successful sync.
                                await IniciaAsync();
                                // A failed sync stores neither the sync date nor the user, so the
                                // next tap asks the ERP and syncs again.
                                if (!await ProcessaAsync(oUsuarioJson.ID, oUsuarioJson.ID_Vendedor, lblSincronizacao))
                                    return;
                                await FinalizaAsync();

                                ConfiguracoesRegras oConfigDados = new ConfiguracoesRegras();

                                Configuracoes oConfiguracoesItens = new Configuracoes();
                                oConfiguracoesItens = oConfigDados.GetObjeto();

                                // When GetObjeto returns null, a new Configuracoes is inserted;
                                // otherwise the existing one is updated with the new date.
                                if (oConfiguracoesItens == null)
                                {
                                    oConfiguracoesItens = new Configuracoes();

                                    // The round trip through ToShortDateString drops the time of
                                    // day, so a login at 14:35 stores midnight of the same day. It
                                    // relies on the current culture parsing its own short date
                                    // format.
                                    oConfiguracoesItens.DataUltimaSincronizacao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                                    oConfigDados.Inserir(oConfiguracoesItens);
                                }
                                else
                                {
                                    oConfiguracoesItens.DataUltimaSincronizacao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                                    oConfigDados.Atualizar(oConfiguracoesItens);
                                }


                                // The user is inserted last, only after the sync and the date are
                                // stored. From then on the table is not empty, and the remote
                                // branch is skipped.
                                oDados.Inserir(oUsuarioJson);
                            }
                        }
                        else
                        {
                            // On a non-success status, nothing is stored, so the next tap queries
                            // the API again.
                            await this.DisplayAlert("BrivobexPedidos", "Erro em LogarClick" + response.ToString(), "OK");
                        }
                    }

                    Acesso_Empresa_Regras oEmpresaDados = new Acesso_Empresa_Regras();

                    Usuario oUsuario = new Usuario();

                    // LoginCorreto fills oUsuario through ref when it returns true; the entry
                    // texts are trimmed again here.
                    if (oDados.LoginCorreto(Nome.Text.Trim(), Senha.Text.Trim(), ref oUsuario))
                    {
                        // Other pages read these Globais fields, for example MasterPageDetail
                        // shows Nome_Usuario_Atual.
                        Globais.Nome_Usuario_Atual = Nome.Text.Trim();
                        Globais.ID_Usuario_Atual = oUsuario.ID;
                        Globais.ID_Vendedor_Atual = oUsuario.ID_Vendedor;

                        // A user with no company links stays on the login page.
                        if (oEmpresaDados.GetListagem(oUsuario.ID).Count == 0)
                        {
                            // The returned bool is ignored, so both buttons simply close the
                            // alert.
                            await this.DisplayAlert("Login", "Usuário não possui empresa vinculada.", "OK", "Cancelar");
                        }
                        else
                        {
                            // Carregar_Tabelas_Globais shows its own error alert and returns
                            // false. Returning here leaves the user on this page, and finally
                            // re-enables the button.
                            if (!await Carregar_Tabelas_Globais())
                                return;

                            //Vai para pagina de empresas vinculada ao Usuario

                            Navigation.InsertPageBefore(new Empresa(), this);
                            // Inserting Empresa before this page and then popping swaps the login
                            // page out of the stack, so going back does not return to it.
                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        await this.DisplayAlert("Login", "Usuário e/ou Senha incorretos.", "OK", "Cancelar");
                    }

                }
                catch (Exception exErro)
                {
                    // Any exception from the steps above ends in this single alert, and the button
                    // is still restored by the finally block.
                    await this.DisplayAlert("Erro em [Logar]", exErro.Message, "OK");
                }

            }
            finally
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cmdLogar.BackgroundColor = Color.FromHex("#f58220");
                    cmdLogar.IsEnabled = true;
                });
            }
        }

        //Método de login
        private async void LogarClick(object sender, EventArgs e)
        {
            try
            {
                // Exceptions that escape an async void handler are raised on the synchronization
                // context and can end the app, so this catch covers anything Logar lets through,
                // such as a failure in its finally block.
                await Logar();
            }
            catch (Exception exErro)
            {
                await DisplayAlert("Erro em LogarClick", exErro.Message, "OK");
            }

        }

        /// <summary>
        /// Makes the progress bar visible and holds the sync until the user dismisses the start
        /// alert.
        /// </summary>
        private async Task IniciaAsync()
        {

            cmdLogar.IsEnabled = false;
            progressBar.IsVisible = true;

            await this.DisplayAlert("BrivobexPedidos", "Iniciando Sincronização. Aguarde.", "OK");
        }

        /// <summary>
        /// Runs the sync steps in a fixed order, and each step is followed by a 250 ms animation of
        /// the bar to a fraction between 0 and 1. It returns true after the last step. The first
        /// exception skips the remaining steps, shows an alert and returns false, so Logar stores
        /// neither the date nor the user.
        /// </summary>
        private async Task<bool> ProcessaAsync(long iIDUsuario, long iIDVendedor, Label oLabel)
        {
            try
            {
                //Pega Tabelas de acesso as Empresas
                await oSincronizar.AcessoWebAPI("");
                // iIDUsuario drives the company access and company steps; iIDVendedor drives the
                // client, order-return, group and purchase-cycle steps.
                await oSincronizar.SincronizaAcessoEmpresas(iIDUsuario, oLabel);
                // ProgressTo takes a fraction, so .6 / 10 is 0.06. The values climb through the
                // method to 10 / 10, a full bar.
                await progressBar.ProgressTo(.6 / 10, 250, Easing.CubicInOut); 

                //Pega Empresas de acordo com o Usuario Logado
                await oSincronizar.SincronizarEmpresasUsuario(iIDUsuario, oLabel);
                await progressBar.ProgressTo(1.2 / 10, 250, Easing.CubicInOut); 

                await oSincronizar.SincronizarVendedores_Entregadores(oLabel);
                await progressBar.ProgressTo(1.8 / 10, 250, Easing.CubicInOut); 

                //Pega todos os produtos de todas as empresas
                await oSincronizar.SincronizarProdutos(oLabel);
                await progressBar.ProgressTo(2.4 / 10, 250, Easing.CubicInOut);

                //Pega todos os Clientes de todas as empresas
                await Task.Run(() => oSincronizar.SincronizarClientesEmpresas(true, iIDVendedor, oLabel));
                await progressBar.ProgressTo(3.5 / 10, 250, Easing.CubicInOut);

                //Pega todos os Pedidos e grava em todas as tabelas do sistema ERP
                await oSincronizar.SincronizaPedidosAPP_ERP(-1,oLabel);
                await progressBar.ProgressTo(4.1 / 10, 250, Easing.CubicInOut);

                // The flag chooses which variant fetches the order returns. Both variants end at
                // the same 0.52 progress.
                if (Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                {
                    //Pega todos os Pedidos gerados pelo APP e grava retorno no APP
                    await oSincronizar.SincronizaPedidosRetorno(iIDVendedor, oLabel);
                    await progressBar.ProgressTo(5.2 / 10, 250, Easing.CubicInOut);
                }
                else
                {
                    //Pega todos os Pedidos gerados pelo APP e grava retorno no APP
                    await oSincronizar.SincronizaPedidosRetorno_New(iIDVendedor, oLabel);
                    await progressBar.ProgressTo(5.2 / 10, 250, Easing.CubicInOut);
                }

                //Pega tabelas de preco do Cliente

                await Task.Run(() => oSincronizar.SincronizarTabelaPrecoCliente(oLabel));
                await progressBar.ProgressTo(5.8 / 10, 250, Easing.CubicInOut);


                await Task.Run(() => oSincronizar.SincronizaTabelaPreco(oLabel));
                await progressBar.ProgressTo(6.4 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Grupos e SubGrupos do Vendedor
                await oSincronizar.SincronizaGruposSubGrupos_Vendedor(iIDVendedor, oLabel);
                await progressBar.ProgressTo(7.0 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Clientes do Vendedor
                await oSincronizar.SincronizarClientes_Vendedores(oLabel);
                await progressBar.ProgressTo(7.6 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Grupos de Clientes
                await oSincronizar.SincronizaGrupos_Clientes(oLabel);
                await progressBar.ProgressTo(8.2 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Ramos_Atividade
                await oSincronizar.SincronizaRamo_Atividade(oLabel);
                await progressBar.ProgressTo(8.8 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Ciclo de Compras dos Clientes
                await oSincronizar.SincronizaClientes_Ciclo_de_Compras(oLabel, iIDVendedor);
                await progressBar.ProgressTo(9.4 / 10, 250, Easing.CubicInOut);

                //Pega tabelas de Marcas vinculadas ao APP
                await oSincronizar.SincronizaMarcas_Empresas_App(oLabel);
                // 10 / 10 is integer division giving 1, which fills the bar.
                await progressBar.ProgressTo(10 / 10, 250, Easing.CubicInOut);

                return true;
            }
            catch (Exception exErro)
            {
                // The exception message is appended directly after the fixed text, with no
                // separator.
                await this.DisplayAlert("BrivobexPedidos", "Não foi possível conectar com o Banco de Dados, verifique sua conexão com a Internet." + exErro.Message, "OK");
                return false;
            }
        }

        /// <summary>
        /// Re-enables the button before the end alert; Logar's finally block enables it again in
        /// any case.
        /// </summary>
        private async Task FinalizaAsync()
        {
            cmdLogar.IsEnabled = true;

            await this.DisplayAlert("BrivobexPedidos", "Sincronização Finalizada!", "OK");
        }

        /// <summary>
        /// Reads the local tables into the Globais lists used by other pages, and labels twelve
        /// steps on lblSincronizacao. Any exception stops the loading, shows an alert and returns
        /// false, which makes Logar stay on the login page.
        /// </summary>
        private async Task<bool> Carregar_Tabelas_Globais()
        {
            try
            {
                progressBar.IsVisible = true;

                lblSincronizacao.Text = "Passo 1 de 12";
                await progressBar.ProgressTo(.8 / 10, 250, Easing.CubicInOut);

                //Carrega Empresas , tanto vinculadas ao Usuario com as todas as Empresas
                EmpresaRegras oEmpresaDados = new EmpresaRegras();

                Globais.ListagemEmpresas = oEmpresaDados.GetListagem();

                // This call receives the list loaded on the line above, so it must stay after that
                // load.
                Globais.DEFINE_CUSTOMIZACAO_EMPRESAS(Globais.ListagemEmpresas);

                lblSincronizacao.Text = "Passo 2 de 12";
                await progressBar.ProgressTo(2.0 / 10, 250, Easing.CubicInOut);

                //Carrega todos os Clientes , para quando ele voltar a tela de pedido pegar os dados novos do cliente selecionado
                clsDB_ClienteRegras oDadosClienteApp = new clsDB_ClienteRegras();

                Globais.ListagemClientesAPP = oDadosClienteApp.GetListagem("");
                // The target repeats the 0.2 already reached, so the bar does not move at this
                // point.
                await progressBar.ProgressTo(2.0 / 10, 250, Easing.CubicInOut);

                lblSincronizacao.Text = "Passo 3 de 12";
                await progressBar.ProgressTo(2.8 / 10, 250, Easing.CubicInOut);
                //Carrega tabelas de preco do Cliente
                Tabela_Preco_Cliente_Regras oDados_Tabela_Preco_Cliente = new Tabela_Preco_Cliente_Regras();
                Globais.ListagemTabelaPreco_Clientes = oDados_Tabela_Preco_Cliente.GetListagem();

                lblSincronizacao.Text = "Passo 4 de 12";
                await progressBar.ProgressTo(3.6 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de preco daempresa
                Tabela_Preco_Regras oDados_Tabela_Preco = new Tabela_Preco_Regras();
                Globais.ListagemTabelaPreco_Empresas = oDados_Tabela_Preco.GetListagem();

                lblSincronizacao.Text = "Passo 5 de 12";
                await progressBar.ProgressTo(4.4 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de clientes x vendedores
                Cliente_VendedorRegras oDados_Cliente_Vendedor = new Cliente_VendedorRegras();
                Globais.ListagemClientes_x_Vendedores = oDados_Cliente_Vendedor.GetListagem();

                lblSincronizacao.Text = "Passo 6 de 12";
                await progressBar.ProgressTo(5.2 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de Clientes grupos de Vinculo
                Globais.ListagemGrupos_Clientes = clsDB_Grupos_Clientes.CarregarDados();

                lblSincronizacao.Text = "Passo 7 de 12";
                await progressBar.ProgressTo(6.0 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de Ramos Atividade
                Globais.ListagemRamos_Atividade = clsDB_Ramo_Atividade.CarregarDados();

                lblSincronizacao.Text = "Passo 8 de 12";
                await progressBar.ProgressTo(6.8 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas do Clientes Ciclo Compras
                Globais.ListagemClientes_Ciclo_de_Compras = clsDB_Clientes_Ciclo_de_Compras.CarregarDados();

                lblSincronizacao.Text = "Passo 9 de 12";
                await progressBar.ProgressTo(7.6 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de Marcas vinculadas ao APP                
                Globais.ListagemMarcas_Empresas_App = clsDB_Marcas_Empresas_App.CarregarDados();

                lblSincronizacao.Text = "Passo 10 de 12";
                await progressBar.ProgressTo(8.4 / 10, 250, Easing.CubicInOut);

                //Atualiza pedidos que nao foram Sincronizados
                PedidoRegras oPedido = new PedidoRegras();
                // This step calls a method on the order rules instead of loading a list into
                // Globais.
                oPedido.Atualiza_Pedidos_Nao_Sincronizados();

                lblSincronizacao.Text = "Passo 11 de 12";
                await progressBar.ProgressTo(9.2 / 10, 250, Easing.CubicInOut);

                //Carrega tabelas de produtos
                ProdutoRegras oDados = new ProdutoRegras();
                Globais.ListagemProdutos = oDados.GetListagem();

                lblSincronizacao.Text = "Passo 12 de 12";
                // The bar reaches 1 before the last load below runs, so that load happens with the
                // bar already full.
                await progressBar.ProgressTo(1, 250, Easing.CubicInOut);

                //Carrega tabelas Vinculo Pessoas
                Vinculo_Pessoas_Regras oDados_Vinculo_Pessoas = new Vinculo_Pessoas_Regras();
                Globais.Listagem_Vinculos_Pessoas = oDados_Vinculo_Pessoas.GetListagemTotal();

                return true;
            }
            catch (Exception exErro)
            {
                await DisplayAlert("Erro em [Carregar_Tabelas_Globais]", exErro.Message, "OK");
                return false;
            }
        }

        /// <summary>
        /// Moves focus from the name entry to the password entry when the name entry is completed.
        /// </summary>
        private void Nome_Completed(object sender, EventArgs e)
        {
            try
            {
                //Mata teclado e desvia para o proximo campo
                Senha.Focus();
            }
            catch (Exception exErro)
            {
                // The handler is not async, so the alert is shown without being awaited.
                DisplayAlert("Erro em Nome_Completed", exErro.Message, "OK");
            }
        }

        /// <summary>
        /// Pushes a Configuracao page built with true onto the navigation stack.
        /// </summary>
        public async void Definir_WebAPI(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new Configuracao(true));
            }
            catch (Exception exErro)
            {
                await DisplayAlert("Erro em [Definir_WebAPI]", exErro.Message, "OK");
            }
        }
    }
}
