using ValviLin.Componentes;
using ValviLin.Regras;
using Xamarin.Forms;

namespace ValviLin
{
    /// <summary>
    /// The app, loaded by MainActivity: opens the shared connection, restores the Web API URL from
    /// the stored settings, and shows the settings page on first use, Login afterwards.
    /// </summary>
    public class Application : Xamarin.Forms.Application
    {
        public Application()
        {
            Globais.Conectar();

            Configuracoes oConfiguracao;
            using (ConfiguracoesRegras oDados = new ConfiguracoesRegras())
            {
                oConfiguracao = oDados.GetObjeto();
            }

            if (string.IsNullOrEmpty(oConfiguracao?.URLBase_API))
            {
                MainPage = new NavigationPage(new Configuracao(false));
            }
            else
            {
                Globais.URLBase_API = oConfiguracao.URLBase_API;
                MainPage = new NavigationPage(new Login());
            }
        }
    }
}
