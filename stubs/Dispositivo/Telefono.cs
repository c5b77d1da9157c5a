// Stand-in for the phone that the app runs on (Xamarin.Forms' Android platform can't run here). It gives
// Xamarin.Forms its platform services with one main thread, shows App.MainPage as the platform does
// (the current Shell page created, laid out at the screen size, enabled, sent Appearing), hands in the
// screen and analytics services, prints the screen as text and takes the user's input as commands:
// tap <x:Name or shown text>, type <Entry x:Name> <text>, back, si, no, fine, attendi <seconds>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BellaRia.Services;
using FFImageLoading.Forms;
using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Dispositivo
{
    public class Telefono : IPlatformServices, ISchermo, IFirebaseAnalyticsService
    {
        readonly BlockingCollection<Action> coda = new BlockingCollection<Action>();
        readonly Thread principale;
        readonly List<string> notizie = new List<string>();
        readonly Rete rete = new Rete();
        int inCorso, generazione;
        bool orizzontale, orizzontalePrima;
        Page mostrata;
        AlertArguments avviso;
        readonly List<(TimeSpan quando, TimeSpan intervallo, Func<bool> callback)> sveglie = new List<(TimeSpan, TimeSpan, Func<bool>)>();
        TimeSpan orologio;

        public bool Ios { get; set; }

        /// <summary>For the tests: time stands still between commands, so the app's timers fire only when
        /// `attendi` lets their time pass, however slow the machine is.</summary>
        public bool TempoFermo { get; set; }

        public Telefono(bool ios = false)
        {
            Ios = ios;
            principale = new Thread(Ciclo) { IsBackground = true, Name = "principale" };
            principale.Start();
            DiagnosticListener.AllListeners.Subscribe(rete);
            Device.PlatformServices = this;
            Device.Info = new Schermo();
            DependencyService.Register<ISystemResourcesProvider, RisorseDiSistema>();
            DependencyService.RegisterSingleton<ISchermo>(this);
            DependencyService.RegisterSingleton<IFirebaseAnalyticsService>(this);
            // Alerts are kept to be answered with si or no instead of being shown as a dialog; a
            // later alert replaces one still unanswered.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (pagina, argomenti) => avviso = argomenti);
        }

        /// <summary>Starts the app as the platform does (timers of an earlier start stop) and returns the screen.</summary>
        public string Avvia(Func<Application> crea)
        {
            SulPrincipale(() =>
            {
                generazione++;
                lock (sveglie)
                    sveglie.Clear();
                avviso = null;
                mostrata = null;
                Application.Current = crea();
            });
            return Schermata();
        }

        /// <summary>Runs one input command, waits until the app is idle and returns the screen.</summary>
        public string Esegui(string riga)
        {
            var parti = riga.Trim().Split(' ', 2);
            var resto = parti.Length > 1 ? parti[1].Trim() : "";
            // An alert is modal: it takes no taps, and back dismisses it as "no".
            if (avviso != null && (parti[0] == "tap" || parti[0] == "type" || parti[0] == "fine"))
                Notizia("prima si risponde all'avviso (si / no)");
            else switch (avviso != null && parti[0] == "back" ? "no" : parti[0])
            {
                case "tap": SulPrincipale(() => Tocca(resto)); break;
                case "type":
                    var campo = resto.Split(' ', 2);
                    SulPrincipale(() =>
                    {
                        if (PerNome(mostrata, campo[0]) is Entry entry)
                            entry.Text = campo.Length > 1 ? campo[1] : "";
                        else
                            Notizia("nessun campo: " + campo[0]);
                    });
                    break;
                case "back": SulPrincipale(() => Application.Current.MainPage.SendBackButtonPressed()); break;
                case "si":
                case "no": SulPrincipale(() => { var a = avviso; avviso = null; a?.SetResult(riga.Trim() == "si"); }); break;
                case "fine": SulPrincipale(() => { foreach (var p in Elementi(mostrata).OfType<VideoPlayer>().Where(p => p.State == PlayerState.Playing && !p.Repeat)) p.State = PlayerState.Completed; }); break;
                case "attendi":
                    double.TryParse(resto, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double secondi);
                    Thread.Sleep(TimeSpan.FromSeconds(secondi));
                    if (TempoFermo)
                        Avanza(TimeSpan.FromSeconds(secondi));
                    break;
                default: return "comando sconosciuto: " + riga;
            }
            return Schermata();
        }

        /// <summary>The current page as text, once the app is idle.</summary>
        public string Schermata()
        {
            AttendiQuiete();
            string testo = null;
            SulPrincipale(() => testo = Descrivi());
            return testo;
        }

        string Descrivi()
        {
            var sb = new StringBuilder($"== {mostrata?.GetType().Name} ({(orizzontale ? "orizzontale" : "verticale")})\n");
            Scrivi(mostrata, sb);
            if (mostrata != null && Shell.GetTabBarIsVisible(mostrata) && Application.Current.MainPage is Shell shell && shell.CurrentItem is TabBar tab)
                sb.AppendLine(string.Join(" ", tab.Items.Select(s => s == tab.CurrentItem ? $"<{s.Title}>" : $"[{s.Title}]")));
            if (avviso != null)
                sb.AppendLine($"! {avviso.Title}: {avviso.Message} ({string.Join(" / ", new[] { avviso.Accept, avviso.Cancel }.Where(b => b != null))})");
            lock (notizie)
            {
                notizie.ForEach(n => sb.AppendLine(n));
                notizie.Clear();
            }
            return sb.ToString();
        }

        static void Scrivi(Element elemento, StringBuilder sb)
        {
            if (elemento is VisualElement v && (!v.IsVisible || v.Opacity == 0))
                return;
            string riga = elemento switch
            {
                Label l => l.Text,
                Entry e => $"[{NomeDi(e)}] {(e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text)}",
                Image i => "img " + Sorgente(i.Source),
                CachedImage c => "img " + Sorgente(c.Source),
                WebView w => "web " + (w.Source as UrlWebViewSource)?.Url,
                VideoPlayer p => $"video {p.Source?.Uri} [{p.State}]{(p.DisplayControls ? "" : " senza controlli")}",
                _ => null
            };
            if (!string.IsNullOrEmpty(riga))
                sb.AppendLine(riga);
            foreach (var figlio in ((IElementController)elemento).LogicalChildren)
                Scrivi(figlio, sb);
        }

        static string Sorgente(ImageSource sorgente) => sorgente switch
        {
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            _ => ""
        };

        static IEnumerable<Element> Elementi(Element radice, bool soloMostrati = false)
        {
            if (radice == null || (soloMostrati && radice is VisualElement v && (!v.IsVisible || v.Opacity == 0)))
                yield break;
            yield return radice;
            foreach (var figlio in ((IElementController)radice).LogicalChildren)
                foreach (var e in Elementi(figlio, soloMostrati))
                    yield return e;
        }

        // The x:Name of an element: the page's field that holds it.
        static string NomeDi(Element elemento)
        {
            var pagina = elemento.Parent;
            while (pagina != null && !(pagina is Page))
                pagina = pagina.Parent;
            return pagina?.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(f => f.GetValue(pagina) == elemento)?.Name;
        }

        static Element PerNome(Page pagina, string nome) =>
            pagina?.GetType().GetField(nome, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(pagina) as Element;

        void Tocca(string cosa)
        {
            var elemento = PerNome(mostrata, cosa)
                ?? Elementi(mostrata, true).FirstOrDefault(e => TestoDi(e) == cosa)
                ?? Elementi(mostrata, true).FirstOrDefault(e => TestoDi(e)?.Contains(cosa) == true);
            for (var e = elemento; e != null; e = e.Parent)
            {
                var tocchi = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (tocchi?.Count > 0)
                {
                    tocchi.ForEach(t => t.SendTapped((View)e));
                    return;
                }
            }
            // The tab bar.
            if (Application.Current.MainPage is Shell shell && shell.CurrentItem is TabBar tab && tab.Items.FirstOrDefault(s => s.Title == cosa) is ShellSection sezione)
            {
                tab.CurrentItem = sezione;
                return;
            }
            Notizia(elemento == null ? "non trovato: " + cosa : "non si tocca: " + cosa);
        }

        static string TestoDi(Element e) => e switch
        {
            Label l => l.Text,
            Image i => Sorgente(i.Source),
            _ => null
        };

        void Notizia(string testo)
        {
            lock (notizie)
                notizie.Add(testo);
        }

        // What the platform shows: the Shell's current page, created, laid out and sent Appearing.
        void Mostra()
        {
            var app = Application.Current;
            Page pagina = app?.MainPage;
            if (pagina is Shell shell && shell.CurrentItem?.CurrentItem is ShellSection sezione)
            {
                pagina = sezione.Stack.Count > 1 ? sezione.Stack[sezione.Stack.Count - 1] : ((IShellContentController)sezione.CurrentItem).GetOrCreateContent();
                shell.Layout(Schermo.Area(orizzontale));
            }
            if (pagina == null)
                return;
            if (pagina != mostrata)
            {
                mostrata?.SendDisappearing();
                mostrata = pagina;
                ((IVisualElementController)pagina).IsPlatformEnabled = true;
                // The page is only laid out at the fixed screen area and sent Appearing; unlike on
                // a phone, no native view is created or drawn for it.
                pagina.Layout(Schermo.Area(orizzontale));
                pagina.SendAppearing();
            }
            else if (pagina.Bounds != Schermo.Area(orizzontale))
                pagina.Layout(Schermo.Area(orizzontale));
        }

        void Ciclo()
        {
            SynchronizationContext.SetSynchronizationContext(new Contesto(this));
            foreach (var azione in coda.GetConsumingEnumerable())
            {
                try
                {
                    azione();
                    if (coda.Count == 0)
                        Mostra();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("eccezione: " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref inCorso);
                }
            }
        }

        void SulPrincipale(Action azione)
        {
            var fatto = new ManualResetEventSlim();
            BeginInvokeOnMainThread(() => { try { azione(); } finally { fatto.Set(); } });
            fatto.Wait();
        }

        // Idle: nothing queued on the main thread, no request under way, no pool work waiting, and no more
        // pool threads at work than the fewest seen while waiting (the caller's own and those blocked for
        // good), for 150 ms in a row.
        void AttendiQuiete()
        {
            var fine = DateTime.Now.AddSeconds(15);
            int quieti = 0, minimo = int.MaxValue;
            while (quieti < 15 && DateTime.Now < fine)
            {
                Thread.Sleep(10);
                ThreadPool.GetMaxThreads(out int massimo, out _);
                ThreadPool.GetAvailableThreads(out int liberi, out _);
                minimo = Math.Min(minimo, massimo - liberi);
                quieti = inCorso == 0 && rete.InVolo == 0 && ThreadPool.PendingWorkItemCount == 0 && massimo - liberi <= minimo ? quieti + 1 : 0;
            }
        }

        // With time standing still: the timers due by the end of the wait fire in their turn on the main
        // thread, each once the app is idle after the one before.
        void Avanza(TimeSpan tempo)
        {
            var fine = orologio + tempo;
            while (true)
            {
                AttendiQuiete();
                (TimeSpan quando, TimeSpan intervallo, Func<bool> callback) sveglia;
                lock (sveglie)
                {
                    sveglia = sveglie.Where(s => s.quando <= fine).OrderBy(s => s.quando).FirstOrDefault();
                    if (sveglia.callback == null)
                        break;
                    sveglie.Remove(sveglia);
                }
                orologio = sveglia.quando;
                SulPrincipale(() =>
                {
                    if (sveglia.callback())
                        StartTimer(sveglia.intervallo, sveglia.callback);
                });
            }
            orologio = fine;
        }

        // IPlatformServices
        public bool IsInvokeRequired => Thread.CurrentThread != principale;
        public string RuntimePlatform => Ios ? Device.iOS : Device.Android;
        /// <summary>
        /// Always dark here, whereas a phone reports the system's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action)
        {
            Interlocked.Increment(ref inCorso);
            coda.Add(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // With TempoFermo the timer only waits in sveglie at the stood-still clock and fires
            // from Avanza, not after real time as on a phone.
            if (TempoFermo)
            {
                lock (sveglie)
                    sveglie.Add((orologio + interval, interval, callback));
                return;
            }
            int avvio = generazione;
            DateTime scadenza = DateTime.Now + interval;
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                // A phone's timer never calls back before its interval has passed: an early wake waits out the rest.
                TimeSpan resto = scadenza - DateTime.Now;
                if (resto > TimeSpan.Zero)
                    timer.Change(resto + TimeSpan.FromMilliseconds(1), Timeout.InfiniteTimeSpan);
                else if (avvio == generazione && callback())
                {
                    scadenza = DateTime.Now + interval;
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Only noted on the printed screen; a phone hands the address to the system, which opens
        /// it in a browser or another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Notizia("apre: " + uri);
        public Ticker CreateTicker() => new Battito(this);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Files go to a folder under this machine's temporary path, shared by every Telefono and
        /// every run, instead of the app's private storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new Memoria();
        public void QuitApplication() => Environment.Exit(0);
        /// <summary>
        /// Every view measures as zero here, whereas a phone measures the native control behind it.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>
        /// Fixed sizes for every element type: Micro 10, Medium 17, Large 22, any other 14; a phone
        /// also weighs the element type and the user's font scale.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            _ => 14
        };

        // ISchermo: the orientation is kept and shown; version and build come from the app's assembly.
        public void ForceLandscape() => Orienta(true);
        public void ForcePortrait() => Orienta(false);
        public void Ripristina() => Orienta(orizzontalePrima);
        public string GetVersion() => typeof(BellaRia.App).Assembly.GetName().Version.ToString(3);
        public int GetBuild() => typeof(BellaRia.App).Assembly.GetName().Version.Revision;

        void Orienta(bool valore)
        {
            orizzontalePrima = orizzontale;
            orizzontale = valore;
        }

        // IFirebaseAnalyticsService
        public void LogEvent(string nomeEvento) => Notizia("analytics: " + nomeEvento);

        class Contesto : SynchronizationContext
        {
            readonly Telefono telefono;
            public Contesto(Telefono telefono) => this.telefono = telefono;
            public override void Post(SendOrPostCallback d, object state) => telefono.BeginInvokeOnMainThread(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (telefono.IsInvokeRequired)
                    telefono.SulPrincipale(() => d(state));
                else
                    d(state);
            }
        }

        class Battito : Ticker
        {
            readonly Telefono telefono;
            Timer timer;
            public Battito(Telefono telefono) => this.telefono = telefono;
            /// <summary>
            /// Ticks every 16 ms from a thread-pool timer, posted to the main thread, instead of
            /// being paced by the display's frames.
            /// </summary>
            protected override void EnableTimer() => timer = new Timer(_ => telefono.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        class Schermo : DeviceInfo
        {
            /// <summary>
            /// A fixed 360 by 640 screen at scale 3, with the page area swapped to 640 by 360 in
            /// landscape; a phone reports its own sizes.
            /// </summary>
            public static Rectangle Area(bool orizzontale) => orizzontale ? new Rectangle(0, 0, 640, 360) : new Rectangle(0, 0, 360, 640);
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        // The app's own storage (the image cache), in a folder of this machine's temporary files.
        class Memoria : IIsolatedStorageFile
        {
            static readonly string radice = Path.Combine(Path.GetTempPath(), "bellaria-telefono");
            static string Percorso(string path) => Path.Combine(radice, path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Percorso(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Percorso(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Percorso(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Percorso(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Percorso(path), mode, access, share));
        }

        class RisorseDiSistema : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so the platform's system styles behind Device.Styles find
            /// nothing here, unlike on a phone.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Counts the HTTP requests under way, so that idle means the answers are in too.
        class Rete : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public int InVolo;
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }
            public void OnNext(KeyValuePair<string, object> evento)
            {
                if (evento.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref InVolo);
                else if (evento.Key == "System.Net.Http.Response")
                    Interlocked.Decrement(ref InVolo);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
