/*
 * Lets the user enter the Web API base URL, tests it, and only then stores it in Globais and in
 * the settings row before moving on to Login. SetarDados fills the entry from the stored settings
 * when the page is built. The confirm button and the entry's Completed event both go through
 * Definir_Configuracao, which trims the text, drops a trailing slash, tests the URL and then saves
 * it. oConfiguracao is shared between the load and the save, and its ID decides between update and
 * insert.
 */
using ValviLin.Regras;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValviLin.Componentes
{
    public partial class Configuracao : ContentPage
    {
        /// <summary>
        /// True when opened from the login page: saving then just returns there. Otherwise a new
        /// Login page is placed beneath this one before popping.
        /// </summary>
        private bool _Chamou_Pelo_Login;

        /// <summary>
        /// AcessoWebAPI on this instance is the reachability check; if it throws,
        /// Definir_Configuracao stops before saving.
        /// </summary>
        Sincronizar oSincronizacao = new Sincronizar();
        /// <summary>
        /// SetarDados replaces this with the stored row, or with a fresh object when none exists,
        /// and Definir_Configuracao writes into this same instance.
        /// </summary>
        Configuracoes oConfiguracao = new Configuracoes();

        public Configuracao(bool bChamou_Pelo_Login)
        {
            _Chamou_Pelo_Login = bChamou_Pelo_Login;

            InitializeComponent();
            // SetarDados is async void and is not awaited. Its stored-settings load is
            // synchronous, so only its error alert can finish after the constructor returns.
            SetarDados();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            txtURL_WebAPI.Focus();
        }

        private async void SetarDados()
        {
            ConfiguracoesRegras oDados = new ConfiguracoesRegras();

            try
            {
                oConfiguracao = oDados.GetObjeto();
                if (oConfiguracao != null)
                {
                    if (string.IsNullOrEmpty(oConfiguracao.URLBase_API))
                    {
                        txtURL_WebAPI.Text = "";
                    }
                    else
                    {
                        txtURL_WebAPI.Text = oConfiguracao.URLBase_API.Replace("http://", "").Trim();
                    }
                }
                else
                {
                    oConfiguracao = new Configuracoes();
                }
            }

            catch (Exception erro)
            {
                await DisplayAlert("Erro em [SetarDados]", erro.Message, "OK");
            }
        }

        /// <summary>
        /// Both this handler and the Completed handler await the same method, so pressing Enter and
        /// tapping the button behave alike.
        /// </summary>
        private async void cmdConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Definir_Configuracao();
            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [cmdConfirmar_Clicked]", erro.Message, "OK");
            }
        }

        private async void txtURL_WebAPI_Completed(object sender, EventArgs e)
        {
            try
            {
                await Definir_Configuracao();
            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [txtURL_WebAPI_Completed]", erro.Message, "OK");
            }
        }

        private async Task Definir_Configuracao()
        {
            string sURL_Base = "";
            ConfiguracoesRegras oDados = new ConfiguracoesRegras();

            try
            {
                // Rejecting blank or whitespace-only text also ensures the trimmed text has at
                // least one character, which the Substring call below needs.
                if (string.IsNullOrWhiteSpace(txtURL_WebAPI.Text))
                {
                    await DisplayAlert("BrivobexRestaurante", "Informe a URL Base da WebAPI", "OK");
                    txtURL_WebAPI.Focus();
                    return;
                }

                // A single trailing slash is dropped, so "host:8080/" becomes "host:8080" and
                // paths can be appended with their own slash.
                if (txtURL_WebAPI.Text.Trim().Substring(txtURL_WebAPI.Text.Trim().Length - 1, 1) == "/")
                {
                    sURL_Base = txtURL_WebAPI.Text.Trim().Remove(txtURL_WebAPI.Text.Trim().Length - 1, 1);
                }
                else
                {
                    sURL_Base = txtURL_WebAPI.Text.Trim();
                }

                // If the test call throws, the catch below shows the error and nothing is saved or
                // changed in Globais.
                await Testar_Web_API(sURL_Base);

                Globais.URLBase_API = "http://" + sURL_Base.Trim();
                oConfiguracao.URLBase_API = "http://" + sURL_Base.Trim();

                // ID 0 means no row was loaded yet, so insert. The fixed 01/01/2001 last-sync date
                // precedes any real data; its parsing depends on the current culture.
                if (oConfiguracao.ID > 0)
                {
                    oDados.Atualizar(oConfiguracao);
                }
                else
                {
                    oConfiguracao.DataUltimaSincronizacao = Convert.ToDateTime("01/01/2001");
                    oDados.Inserir(oConfiguracao);
                }

                if (_Chamou_Pelo_Login)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    Navigation.InsertPageBefore(new Login(), this);
                    await Navigation.PopAsync();
                }

            }
            catch (Exception erro)
            {
                await DisplayAlert("Erro em [Definir_Configuracao]", erro.Message, "OK");
            }
        }

        private async Task Testar_Web_API(string sURL_Teste = "")
        {
            await oSincronizacao.AcessoWebAPI("http://" + sURL_Teste.Trim());
        }
    }
}
