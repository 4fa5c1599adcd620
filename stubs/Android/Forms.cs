// Stand-in for the Xamarin.Forms Android platform: a headless host with no renderer. It gives
// Xamarin.Forms a main thread, timers, a ticker for animations and the assemblies to search for
// [assembly: Dependency]; it prints each alert and answers it with its accept button, and prints the
// page that shows after each navigation.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool iniciado;

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.ServicosPlataforma();
            Device.SetIdiom(TargetIdiom.Phone);
            if (iniciado)
                return;
            iniciado = true;

            DependencyService.Register<ISystemResourcesProvider, Platform.Android.RecursosSistema>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (pagina, alerta) =>
            {
                Console.WriteLine("Alerta: " + alerta.Title + " | " + alerta.Message + " | " + alerta.Accept + " | " + alerta.Cancel);
                alerta.SetResult(alerta.Accept != null);
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The device's main thread: runs what is posted to it in order, as Android's main looper does,
    /// and is the synchronization context the app's awaits come back to.
    /// </summary>
    public sealed class MainThread : SynchronizationContext
    {
        static readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();
        static readonly MainThread contexto = new MainThread();
        static readonly Thread thread;
        static int pendentes;

        static MainThread()
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(contexto);
                foreach (Action acao in fila.GetConsumingEnumerable())
                {
                    try { acao(); }
                    catch (Exception erro) { Console.Error.WriteLine("Exceção não tratada: " + erro); }
                    finally { contexto.OperationCompleted(); }
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action acao)
        {
            contexto.OperationStarted();
            fila.Add(acao);
        }

        /// <summary>
        /// Runs the action on the main thread and waits until the thread is idle: the action, what it
        /// posted and every async void it started have ended.
        /// </summary>
        public static void Run(Action acao, int segundos = 120)
        {
            Post(acao);
            lock (fila)
                while (pendentes > 0)
                    if (!Monitor.Wait(fila, TimeSpan.FromSeconds(segundos)))
                        throw new TimeoutException("The main thread did not become idle.");
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref pendentes);

        public override void OperationCompleted()
        {
            if (Interlocked.Decrement(ref pendentes) == 0)
                lock (fila)
                    Monitor.PulseAll(fila);
        }
    }

    class Relogio : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => MainThread.Post(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class ServicosPlataforma : IPlatformServices
    {
        public bool IsInvokeRequired => !MainThread.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new Relogio();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine("Abrir: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Shows the app's main page: every page that enters the app is enabled as a renderer would
        /// (so its alerts are shown), and the page in view is printed after each navigation.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            application.DescendantAdded += (s, e) => Habilitar(e.Element);
            HabilitarArvore(application.MainPage);
            Mostrar(application);
        }

        static void Habilitar(Element elemento)
        {
            if (elemento is NavigationPage navegacao)
            {
                navegacao.Pushed += (s, e) => Mostrar(Application.Current);
                navegacao.Popped += (s, e) => Mostrar(Application.Current);
            }
            if (elemento is Page pagina)
                pagina.IsPlatformEnabled = true;
        }

        static void HabilitarArvore(Element elemento)
        {
            Habilitar(elemento);
            foreach (Element filho in ((IElementController)elemento).LogicalChildren)
                HabilitarArvore(filho);
        }

        static void Mostrar(Application application)
        {
            Page pagina = application.MainPage;
            while (pagina is NavigationPage || pagina is MasterDetailPage)
                pagina = pagina is NavigationPage navegacao ? navegacao.CurrentPage : ((MasterDetailPage)pagina).Detail;
            Console.WriteLine("Página: " + pagina?.GetType().FullName);
        }
    }
}
