// Test helper: runs the app as the launcher does, on the headless Android stand-in, against the ERP
// replacement on a free loopback port, with fresh SQLite files for each start; records the alerts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ValviLin.Tests
{
    public static class Aplicativo
    {
        public static readonly string UrlErp;
        public static readonly List<string> Alertas = new List<string>();
        public static int? ProcessoEncerrado;
        static readonly string pasta;

        static Aplicativo()
        {
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            UrlErp = "127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            ErpApi.Program.Criar(new[] { "--urls", "http://" + UrlErp, "--Logging:LogLevel:Default=Warning" }).StartAsync().Wait();

            Environment.SetEnvironmentVariable("HOME", Path.Combine(Path.GetTempPath(), "valvilin-" + Guid.NewGuid()));
            pasta = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify)).FullName;
            MessagingCenter.Subscribe<Page, AlertArguments>(Alertas, Page.AlertSignalName, (p, a) => Alertas.Add(a.Title + ": " + a.Message));
            Android.OS.Process.Encerrar = pid => ProcessoEncerrado = pid;
        }

        /// <summary>
        /// A first start on a new device: no SQLite file, the ERP as seeded.
        /// </summary>
        public static void Iniciar()
        {
            foreach (string arquivo in Directory.GetFiles(pasta))
                File.Delete(arquivo);
            ErpApi.Program.CarregarSemente();
            Reiniciar();
        }

        /// <summary>
        /// Starts the app again on the same device in a new process, as Android does: the app's
        /// statics back to their start values, then MainActivity.OnCreate.
        /// </summary>
        public static void Reiniciar()
        {
            foreach (FieldInfo campo in typeof(Regras.Globais).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                campo.SetValue(null, null);
            Regras.Globais.ID_Empresa_Atual = -1;
            Alertas.Clear();
            Executar(() => typeof(Droid.MainActivity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Droid.MainActivity(), new object[] { null }));
        }

        /// <summary>
        /// Runs the action on the main thread until it is idle; what the action throws is thrown here.
        /// </summary>
        public static void Executar(Action acao)
        {
            Exception erro = null;
            MainThread.Run(() => { try { acao(); } catch (Exception e) { erro = e; } });
            if (erro != null)
                throw erro;
        }

        public static Page Pagina
        {
            get
            {
                Page pagina = Xamarin.Forms.Application.Current.MainPage;
                while (pagina is NavigationPage || pagina is MasterDetailPage)
                    pagina = pagina is NavigationPage navegacao ? navegacao.CurrentPage : ((MasterDetailPage)pagina).Detail;
                return pagina;
            }
        }

        public static T Campo<T>(string nome) where T : Element => Pagina.FindByName<T>(nome);

        public static void Digitar(string campo, string texto) => Executar(() => Campo<InputView>(campo).Text = texto);

        public static void Clicar(string botao) => Executar(() => ((IButtonController)Campo<Button>(botao)).SendClicked());

        public static void Escolher(string picker, object item) => Executar(() => Campo<Picker>(picker).SelectedItem = item);

        public static void Tocar(string lista, int linha) => Executar(() => Campo<ListView>(lista).NotifyRowTapped(linha, null));

        public static void Pesquisar(string busca) => Executar(() => ((ISearchBarController)Campo<SearchBar>(busca)).OnSearchButtonPressed());

        public static void Barra(int item) => Executar(() => ((IMenuItemController)Pagina.ToolbarItems[item]).Activate());

        public static string UltimoAlerta => Alertas.LastOrDefault();

        /// <summary>
        /// A page's validation, run on the main thread, refuses with this alert.
        /// </summary>
        public static void Recusa(Func<bool> valida, string alerta)
        {
            Executar(() => Xunit.Assert.False(valida()));
            Xunit.Assert.Equal(alerta, UltimoAlerta);
        }

        /// <summary>
        /// The settings page's job: the ERP's URL typed and confirmed.
        /// </summary>
        public static void Configurar()
        {
            Digitar("txtURL_WebAPI", UrlErp);
            Clicar("cmdConfirmar");
        }

        public static void Logar(string nome = "vendedor", string senha = "Senha123")
        {
            Digitar("Nome", nome);
            Digitar("Senha", senha);
            Clicar("cmdLogar");
        }

        /// <summary>
        /// A new device up to the main menu of a company: 0 is COMERCIAL NORTE (orders in Pedido_New),
        /// 1 is DISTRIBUIDORA CENTRAL (pre-launched items, PedidoTab).
        /// </summary>
        public static void EntrarNaEmpresa(int empresa)
        {
            Iniciar();
            Configurar();
            Logar();
            Tocar("lstEmpresas", empresa);
        }
    }
}
