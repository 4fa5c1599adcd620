/*
 * A Xamarin.Forms page whose code-behind runs a staged synchronization flow. Sincronizar runs the
 * start, execute and finish stages in that order, and each stage runs a task that posts an alert
 * naming itself to the main thread. Each stage catches and reports its own failures as alerts, so
 * a failing stage does not stop the later ones.
 */
using ValviLin;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValviLin.Componentes
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class Loading : ContentPage
	{


        public Loading()
        {
            // Loads the page's XAML at runtime, since XAML compilation is skipped, and creates
            // indLoading before AtivaDesativaLoading can use it.
            InitializeComponent();
        }

        private void SincronizarNovo()
        {

        }

        private static void Sincronizar(Loading oForm)
        {
            try
            {
                Iniciar_Sincronizacao(oForm);
                Executar_Sincronizacao(oForm);
                Finalizar_Sincronizacao(oForm);
            }
            catch (Exception ex)
            {
                // Shows only the exception message, while the stage handlers append the whole
                // exception text.
                oForm.DisplayAlert("BrivobexPedidos", "Erro em [Sincronizar]: " + ex.Message, "OK");
            }
        }

        private static void Iniciar_Sincronizacao(Loading oForm)
        {
            try
            {
                Task t = new Task(() =>
                {
                    ExibeMensagem(oForm, "Iniciar_Sincronizacao");
                });
                t.Start();
                // Wait blocks the caller until the task ends. ExibeMensagem only queues the alert,
                // so the stage finishes before the user dismisses it. An exception thrown inside
                // the task reaches the catch wrapped in an AggregateException.
                t.Wait();
            }
            catch (Exception ex)
            {
                oForm.DisplayAlert("BrivobexPedidos", "Erro em [Iniciar_Sincronizacao]: " + ex, "OK");
            }
        }

        private static void Executar_Sincronizacao(Loading oForm)
        {
            try
            {
                Task t = new Task(() =>
                {
                    ExibeMensagem(oForm, "Executar_Sincronizacao");
                });
                t.Start();
                t.Wait();
            }
            catch (Exception ex)
            {
                oForm.DisplayAlert("BrivobexPedidos", "Erro em [Executar_Sincronizacao]: " + ex, "OK");
            }
        }

        private static void Finalizar_Sincronizacao(Loading oForm)
        {
            try
            {
                Task t = new Task(() =>
                {
                    ExibeMensagem(oForm, "Finalizar_Sincronizacao");
                });
                t.Start();
                t.Wait();
            }
            catch (Exception ex)
            {
                oForm.DisplayAlert("BrivobexPedidos", "Erro em [Finalizar_Sincronizacao]: " + ex, "OK");
            }
        }

        private static void ExibeMensagem(Loading oForm, string sMsg)
        {
            // Stages run on pool threads, so the alert is shown from the main thread. It is not
            // awaited, so this returns before the user dismisses it.
            Device.BeginInvokeOnMainThread(() => oForm.DisplayAlert("BrivobexPedidos", sMsg, "OK"));
        }

        private static void AtivaDesativaLoading(Loading oForm, bool bAtivo)
        {
            // Passing true starts the indLoading spinner and passing false stops it.
            oForm.indLoading.IsRunning = bAtivo;
        }

        private void IniciaSincronizacao(object sender, EventArgs e)
        {

        }

        private void FinalizaSincronizacao(object sender, EventArgs e)
        {

        }

        private void SincronizandoTabela(object sender, EventArgs e)
        {

        }


    }
}
