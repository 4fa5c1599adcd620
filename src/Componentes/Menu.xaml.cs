/*
 * Main menu page: its buttons open the client and order screens, and a single flag in Globais
 * picks between two page variants for orders. The sync button asks for confirmation, disables the
 * page, and awaits ProcessaAsync. ProcessaAsync runs a fixed sequence of steps on the shared
 * oSincronizar field and advances progressBar after each one. On success, the stored last-sync
 * date is inserted or updated and a new Login page replaces this one. On failure, the colours are
 * reset and the buttons are enabled again. The constructor fills lblSincronizacao with the stored
 * date.
 */
using ValviLin.Regras;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes
{
	public partial class Menu : ContentPage
	{
        /// <summary>
        /// A single Sincronizar instance lives as long as the page and is reused by every step of
        /// ProcessaAsync.
        /// </summary>
        Sincronizar oSincronizar = new Sincronizar();

        public Menu ()
		{
            BackgroundColor = Color.White;
            Title = "BrivobexPedidos";

			InitializeComponent ();

            // This runs after InitializeComponent because it writes to lblSincronizacao, which the
            // XAML loading creates.
            AtualizaUltimaSincronizacao();
		}

        /// <summary>
        /// Reads the Configuracoes record and shows its DataUltimaSincronizacao in dd/MM/yyyy form.
        /// When GetObjeto returns null, the label keeps the text it already had. An exception is
        /// reported in an alert and does not stop the page from opening.
        /// </summary>
        private void AtualizaUltimaSincronizacao()
        {
            ConfiguracoesRegras oConfiguracoesRegras = new ConfiguracoesRegras();
            Configuracoes oConfiguracoes = new Configuracoes();

            try
            {
                oConfiguracoes = oConfiguracoesRegras.GetObjeto();

                if (oConfiguracoes != null)
                    lblSincronizacao.Text = "Data da Última Sincronização: " + oConfiguracoes.DataUltimaSincronizacao.ToString("dd/MM/yyyy");
            }
            catch (Exception ex)
            {
                DisplayAlert("Erro em AtualizaUltimaSincronizacao", ex.Message, "OK");
            }
            finally
            {
                oConfiguracoesRegras = null;
                oConfiguracoes = null;
            }
        }

        async void Cliente_Click(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new NovoCliente(false));
        }

        public async void ListagemClientes_Click(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ListagemClientes());
        }

        async void Pedido_Click(object sender, EventArgs e)
        {
            // Both order pages receive the same arguments (false, null, -1L); only the page class
            // differs by flag.
            if (Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                await Navigation.PushAsync(new PedidoTab(false, null, -1L));

            else
                await Navigation.PushAsync(new Pedido_New(false, null, -1L));
        }

        async void ListagemPedidos_Click(object sender, EventArgs e)
        {
            // The same flag as in Pedido_Click picks the listing page, so the listing and the
            // new-order screen come from the same variant.
            if (Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                await Navigation.PushAsync(new ListagemPedidos());

            else
                await Navigation.PushAsync(new ListagemPedidos_New());
        }

        async void Sincronizar_Click(object sender, EventArgs e)
        {
            try
            {
                // The two-button DisplayAlert returns true only for "Sim". Any other answer leaves
                // the page untouched, and the finally block only re-enables controls that were
                // already enabled.
                if (await DisplayAlert("BrivobexPedidos", "Após a Sincronização o Aplicativo será reiniciado." + "\r\n" + "Deseja continuar?", "Sim", "Não") == true)
                {
                    // The colour change is queued on the main thread, so it may take effect after
                    // the buttons below are disabled.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        lblSincronizacao.TextColor = Color.Green;
                        progressBar.BackgroundColor = Color.Green;
                    });

                    #region Desabilita

                    // Disabling the page and each button blocks a second sync or navigation while
                    // the steps run; the finally block turns them back on.
                    this.IsEnabled = false;
                    cmdCliente.IsEnabled = false;
                    cmdListagemClientes.IsEnabled = false;
                    cmdPedido.IsEnabled = false;
                    cmdListagemPedidos.IsEnabled = false;
                    cmdSincornizar.IsEnabled = false;
                    cmdLogonOff.IsEnabled = false;

                    #endregion

                    // ProcessaAsync catches and shows its own errors and then returns false; the
                    // sync date is kept and the app is not restarted.
                    if (!await ProcessaAsync(Globais.ID_Usuario_Atual, lblSincronizacao))
                        return;

                    ConfiguracoesRegras oRegra = new ConfiguracoesRegras();
                    Configuracoes oTabela = new Configuracoes();

                    oTabela = oRegra.GetObjeto();

                    // The first successful sync creates the Configuracoes record, and later syncs
                    // update it.
                    if (oTabela == null)
                    {
                        oTabela = new Configuracoes();
                        // Converting today's date to its short string and back drops the time of
                        // day, so midnight of today is stored. Both conversions use the current
                        // culture.
                        oTabela.DataUltimaSincronizacao = Convert.ToDateTime(DateTime.Now.ToShortDateString());
                        oRegra.Inserir(oTabela);
                    }
                    else
                    {
                        oTabela.DataUltimaSincronizacao = Convert.ToDateTime(DateTime.Now.ToShortDateString());

                        oRegra.Atualizar(oTabela);
                    }
                    
                    // Login is inserted beneath this page and this page is then popped, so Login
                    // becomes the visible page. This is the restart that the confirmation message
                    // announces.
                    Navigation.InsertPageBefore(new Login(), this);
                    await Navigation.PopAsync();
                }
            }
            catch(Exception ex)
            {
                // This catches errors raised outside ProcessaAsync, such as those from reading or
                // saving Configuracoes or from navigation.
                Device.BeginInvokeOnMainThread(() => 
                {
                    lblSincronizacao.TextColor = Color.Black;
                    progressBar.BackgroundColor = Color.Transparent;
                });

                await DisplayAlert("Erro em [Sincronizar_Click]", ex.Message, "OK");
            }          
            finally
            {
                // A sync that stops short of the restart leaves the menu usable again.
                this.IsEnabled = true;
                cmdCliente.IsEnabled = true;
                cmdListagemClientes.IsEnabled = true;
                cmdPedido.IsEnabled = true;
                cmdListagemPedidos.IsEnabled = true;
                cmdSincornizar.IsEnabled = true;
                cmdLogonOff.IsEnabled = true;
            }
        }

        /// <summary>
        /// The steps are awaited one after another in a fixed order. After each one, the bar
        /// animates over 250 ms to a fixed fraction, rising from 0.05 to 1. An exception from any
        /// step skips the remaining steps, resets the colours, shows the message and returns false.
        /// Sync steps start from 0.05, not 0. iIDUsuario feeds only the two company-access steps;
        /// the others use the IDs in Globais.
        /// </summary>
        private async Task<bool> ProcessaAsync(long iIDUsuario, Label oLabel)
        {

            try
            {
                await oSincronizar.AcessoWebAPI("");

                await oSincronizar.SincronizaAcessoEmpresas(iIDUsuario, oLabel);

                await progressBar.ProgressTo(0.05, 250, Easing.CubicInOut); 


                await oSincronizar.SincronizarEmpresasUsuario(iIDUsuario, oLabel);

                await progressBar.ProgressTo(0.10, 250, Easing.CubicInOut);


                await oSincronizar.SincronizarVendedores_Entregadores(oLabel);

                await progressBar.ProgressTo(0.15, 250, Easing.CubicInOut);


                await oSincronizar.SincronizaClientes(oLabel);

                await progressBar.ProgressTo(0.23, 250, Easing.CubicInOut);


                await oSincronizar.SincronizarProdutos(oLabel);

                await progressBar.ProgressTo(0.31, 250, Easing.CubicInOut);


                // The steps wrapped in Task.Run execute on a thread-pool thread; the others are
                // awaited directly from the page.
                await Task.Run(() => oSincronizar.SincronizarClientesEmpresas(false, Globais.ID_Vendedor_Atual, oLabel));

                await progressBar.ProgressTo(0.39, 250, Easing.CubicInOut);


                await Task.Run(() => oSincronizar.SincronizaClientes_Para_Excluir(Globais.ID_Vendedor_Atual, oLabel));

                await progressBar.ProgressTo(0.44, 250, Easing.CubicInOut);


                // Both order branches end at the same progress value of 0.52, so the remaining
                // fractions do not depend on the flag.
                if (Globais.POSSUI_CUSTOMIZACAO_PEDIDO_ITENS_PRE_LANCADOS)
                {
                    await oSincronizar.SincronizaPedidos(oLabel);

                    await progressBar.ProgressTo(0.52, 250, Easing.CubicInOut);
                }
                else
                {
                    await oSincronizar.SincronizaPedidos_New(oLabel);

                    await progressBar.ProgressTo(0.52, 250, Easing.CubicInOut);
                }


                await Task.Run(() => oSincronizar.SincronizaPedidosAPP_ERP(Globais.ID_Empresa_Atual, oLabel));

                await progressBar.ProgressTo(0.6, 250, Easing.CubicInOut);


                await Task.Run(() => oSincronizar.SincronizarTabelaPrecoCliente(oLabel));

                await progressBar.ProgressTo(0.65, 250, Easing.CubicInOut);


                await Task.Run(() => oSincronizar.SincronizaTabelaPreco(oLabel));

                await progressBar.ProgressTo(0.7, 250, Easing.CubicInOut);


                await oSincronizar.SincronizaGruposSubGrupos_Vendedor(Globais.ID_Vendedor_Atual, oLabel);

                await progressBar.ProgressTo(0.75, 250, Easing.CubicInOut);


                await oSincronizar.SincronizarClientes_Vendedores(oLabel);

                await progressBar.ProgressTo(0.8, 250, Easing.CubicInOut);


                await oSincronizar.SincronizaGrupos_Clientes(oLabel);

                await progressBar.ProgressTo(0.85, 250, Easing.CubicInOut);


                await oSincronizar.SincronizaRamo_Atividade(oLabel);

                await progressBar.ProgressTo(0.9, 250, Easing.CubicInOut);

                
                await oSincronizar.SincronizaClientes_Ciclo_de_Compras(oLabel, Globais.ID_Vendedor_Atual);

                await progressBar.ProgressTo(0.95, 250, Easing.CubicInOut);

                await oSincronizar.SincronizaMarcas_Empresas_App(oLabel);

                await progressBar.ProgressTo(1, 250, Easing.CubicInOut);

                return true;
            }
            catch(Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblSincronizacao.TextColor = Color.Black;
                    progressBar.BackgroundColor = Color.Transparent;
                });

                // This alert is awaited before returning false, so Sincronizar_Click resumes only
                // after the user dismisses it.
                await DisplayAlert("ValviLin", ex.Message, "OK");
                return false;
            }    
        }

        public async void LogonOff_Click(object sender, EventArgs e)
        {
            // If the user answers "Sim", the app ends at once by killing its own Android process.
            if (await DisplayAlert("Logoff", "Deseja realmente fazer o Logoff?", "Sim", "Não") == true)
            {
                // The process ends without popping pages or saving state; only data already
                // written by earlier code remains.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }
    }
}
