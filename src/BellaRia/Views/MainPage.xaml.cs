/*
 * Runs the app's home screen. On construction it sets orientation from a stored preference,
 * resolves the account email and starts a 30-second timer; the timer and each appearance of the
 * page call RefreshVideo. RefreshVideo fetches upcoming live events from the shared ApiRestClient,
 * makes the first one the featured event and turns the rest into tappable tiles. When at most one
 * upcoming event exists, it builds an on-demand row through CaricaEventiSuScroll. Network work
 * runs on thread-pool tasks, while view changes are queued with Device.BeginInvokeOnMainThread,
 * and state such as eventoNext, the live flags and the refresh counter carries over between
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using VelleVelLib.Entita;
using BellaRia.Services;
using BellaRia.API;
using BellaRia.API.Entita;
using Xamarin.Essentials;
using Plugin.DeviceInfo;
using System.Diagnostics;
using Device = Xamarin.Forms.Device;



namespace BellaRia.Views
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Both start at -1, meaning not measured yet. Intro_SizeChanged stores the page bounds
        /// only the first time, and every tile size below is a fraction of these values.
        /// </summary>
        public static double ScreenHeight = -1;
        public static double ScreenWidth = -1;
        /// <summary>
        /// The seventh tap on the logo turns this on, and nothing in this page turns it off. When
        /// true, the live-availability checks are bypassed and the flag is passed to
        /// getUrlStreaming.
        /// </summary>
        public static bool isDebug = false;
        public static int contatore_d = 0;
        /// <summary>
        /// Stored from GetMoltiplicatore on each refresh that runs the fetch. It is static, so the
        /// latest value can be read without a page instance.
        /// </summary>
        public static float moltiplicatore=1F;

        public static string TokenIP = "";
        /// <summary>
        /// Set to true when the server returns no upcoming event at all.
        /// </summary>
        public static bool NessunLive = false;
        public static bool isFireStick = false;
        public static string versioneServer = "";

        private static bool isFirstLaunch = true;
        /// <summary>
        /// The featured upcoming event, taken from the first item of the last non-empty list. It is
        /// kept across refreshes, so an empty or failed fetch leaves the previous event in place.
        /// </summary>
        private EventoLive eventoNext;
        /// <summary>
        /// Static live state of the featured event, recomputed on each refresh. Its change from
        /// false to true marks the moment the event becomes live.
        /// </summary>
        private static bool GoLive = false;
        private bool IsRefreshing = false;
        private bool HeaderAdded = false;
        /// <summary>
        /// Countdown for rebuilding the row of upcoming tiles. It starts at 1, so the first refresh
        /// reaches 0 and rebuilds; it is then reset to 9, so rebuilds happen on refreshes 1, 10, 19
        /// and so on.
        /// </summary>
        private static int nAggiornamenti = 1;
        private static int nAggiornamenti_default = 9;
        /// <summary>
        /// Starts true, so the first refresh that finds the event not live takes the not-live
        /// branch. That branch fills the featured panel with the countdown and its tap handler.
        /// </summary>
        private bool IsStreamingLive = true;
        private bool IsProssimiEventiEmpty = true;
        private DateTime LastCheckpoint = DateTime.MinValue;


        public static ApiRestClient ClientGlobale;
        /// <summary>
        /// Guards IsRefreshing so that a timer-started refresh and an OnAppearing-started refresh
        /// cannot both pass the busy check.
        /// </summary>
        private object oLock = new object();

        /// <summary>
        /// Sets up the page once: orientation, analytics, account email, the periodic refresh and
        /// the hidden debug gesture on the logo.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            SizeChanged += Intro_SizeChanged;
            Shell.SetNavBarIsVisible(this, false);
            DeviceDisplay.KeepScreenOn = true;
            // A stored value of exactly "SI" selects landscape. The static isFireStick field is
            // set as well, so OnAppearing can reapply the same orientation.
            string isFireStick = GesGardarel.GetPreferences("isFireStick");
            if (isFireStick != null && isFireStick== "SI")
            {
                GesGardarel.schermo.ForceLandscape();
                MainPage.isFireStick = true;
            }
            else
            {
                GesGardarel.schermo.ForcePortrait();
            }
            RegisterAnalytics();

            var ML_Email = GesGardarel.GetPreferences("Email");
            // An email counts as missing when it is null, empty or a single character. In that
            // case the accounts linked to the device id are looked up on the UI thread. With none
            // found, the user is asked to log in or register; otherwise the first account's email
            // is stored, so later launches skip this lookup.
            if (String.IsNullOrEmpty(ML_Email) || ML_Email.Length < 2)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var list = await ClientGlobale.getListaAccount(App.GetDeviceId());
                    if ((list == null) || (list.Count == 0))
                    {
                        var answer = await DisplayAlert("Aggiornamento",
                                            $"Per poter ripristinare i tuoi acquisti, è necessario effettuare il login o la registrazione del tuo account. Vuoi procedere?", "Si", "No");
                        if (answer)
                        {
                            await Shell.Current.GoToAsync("///Upgrade");
                        }

                    }
                    else
                    {
                        GesGardarel.SavePreferences("Email", list[0].Email);
                    }

                });

                // Timer callbacks run on the UI thread, so the refresh is pushed to a task to keep
                // its network calls off it. Returning true keeps the timer firing every 30
                // seconds; both branches start the same timer.
                Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                {
                    _ = Task.Run(async () =>
                    {
                        await RefreshVideo(false);
                    });
                    return true;
                });


            }
            else
            {
                Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                {
                    _ = Task.Run(async () =>
                    {
                        await RefreshVideo(false);
                    });
                    return true;
                });
            }

            TapGestureRecognizer imgHeaderTouch = new TapGestureRecognizer();
            // The tap count is static and keeps rising, so only the seventh tap switches debug on
            // and later taps have no further effect.
            imgHeaderTouch.Tapped += (sf, e) =>
            {
                contatore_d++;
                if (contatore_d == 7)
                {
                    isDebug = true;
                }
            };
            LogoGardarel.GestureRecognizers.Add(imgHeaderTouch);

        }

        public void RegisterAnalytics()
        {
            // DependencyService.Get returns null when no platform implementation is registered,
            // and the null-conditional call then logs nothing.
            var service = DependencyService.Get<IFirebaseAnalyticsService>();
            service?.LogEvent("MyEventHere");
        }

        /// <summary>
        /// Each appearance reapplies the orientation chosen at construction and starts a refresh on
        /// a task with ReloadPlayer set. Both email branches start the same call.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (isFireStick)
            {
                GesGardarel.schermo.ForceLandscape();
            }
            else
            {
                GesGardarel.schermo.ForcePortrait();
            }
            var ML_Email = GesGardarel.GetPreferences("Email");
            if (!String.IsNullOrEmpty(ML_Email) && ML_Email.Length >= 2)
            {
                _ = Task.Run(async () =>
                {
                    await RefreshVideo(true);
                });
            }
            else
            {
                _ = Task.Run(async () =>
                {
                    await RefreshVideo(true);
                });
            }

        }

        private void Intro_SizeChanged(object sender, EventArgs e)
        {

            // Only the first size event records the bounds, so later resizes or rotations leave
            // the stored size unchanged.
            if (ScreenWidth < 0)
            {
                ScreenHeight = this.Bounds.Height;
                ScreenWidth = this.Bounds.Width;
            }
        }

        /// <summary>
        /// Refreshes the page in one pass: first the upcoming list and the on-demand row when they
        /// are due, then the featured panel and the switch between live and not live. If another
        /// refresh is already running, it returns at once.
        /// </summary>
        protected async Task RefreshVideo(bool ReloadPlayer)
        {
            // The check and the set happen under one lock, so two callers cannot both see false.
            // The caller that loses returns without waiting.
            lock (oLock)
            {
                if (IsRefreshing)
                {
                    return;
                }

                IsRefreshing = true;
            }

            // IsRefreshing is cleared in the finally block at the end, also when a call throws.
            try
            {
            // This flag comes from earlier client calls, so the banner shows the outcome of the
            // previous request, not of this refresh. The banner itself is set on the UI thread.
            bool isInternetFault = ApiRestClient.isInternetFault;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isInternetFault)
                {
                    Errore.IsVisible = true;
                }
                else
                {
                    Errore.IsVisible = false;
                }
            });
            bool EventoChanged = false;
            bool aggiornaListaSotto = false;
            // The server version is stored in the static field on every refresh, before anything
            // else is fetched.
            versioneServer = await ClientGlobale.GetVersionServerTest();

            // The counter is decremented on every refresh, even when the fetch branch below is
            // skipped, so a rebuild can fall on a refresh that never uses it.
            nAggiornamenti--;
            if (nAggiornamenti == 0)
            {
                nAggiornamenti = nAggiornamenti_default;
                aggiornaListaSotto = true;
            }
            // IsProssimiEventiEmpty becomes false only after the first successful list call. After
            // that, whether to fetch depends on eventoNext and the checkpoint time.
            if (IsProssimiEventiEmpty || eventoNext == null || LastCheckpoint.AddMinutes(5) < DateTime.Now)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
                bool firstDone = false;
                bool listAdded = false;
                try
                {
                    // Any exception during the fetch or the tile building is swallowed by the
                    // empty catch below. Control then moves on to the label update and the
                    // featured panel, using whatever state had been reached.
                    var list = await ClientGlobale.GetProssimiEventi();
                    moltiplicatore = await ClientGlobale.GetMoltiplicatore();
                    // Set only after both calls return, so a throw from either leaves it true and
                    // the next refresh fetches again.
                    IsProssimiEventiEmpty = false;
                    if (list != null && list.Count > 0)
                    {
                        // On a rebuild refresh, the old tiles are cleared first. The clear is
                        // queued on the UI thread before the adds below, so it runs ahead of them.
                        if (aggiornaListaSotto)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                NextLiveList.Children.Clear();
                            });
                        }
                        foreach (EventoLive item in list)
                        {
                            // The first item becomes the featured event and gets no tile; every
                            // further item is turned into a tile.
                            if (!firstDone)
                            {
                                firstDone = true;
                                if (eventoNext != null && eventoNext.IDEVENTO != item.IDEVENTO)
                                {
                                    EventoChanged = true;
                                }
                                if (eventoNext == null)
                                {
                                    EventoChanged = true;
                                }

                                EventoChanged = true;
                                eventoNext = item;

                            }
                            else
                            {
                                // Tile sizes scale with the stored screen size. For a 360 x 640
                                // page, a tile is 120 wide, its cover about 90 high, the title 28
                                // high and the side margin 360 / 51.4 ≈ 7.
                                var sl = new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    WidthRequest = ScreenWidth / 3,
                                    BackgroundColor = Color.Black,
                                    Margin = new Thickness(0, 0, 3, 0)
                                };
                                var ImgCopertina = new Image()
                                {
                                    Source = new UriImageSource()
                                    {
                                        Uri = ApiRestClient.GetUri(item.CopertinaUrl),
                                        CachingEnabled = true,
                                        CacheValidity = new TimeSpan(30, 0, 0, 0)
                                    },
                                    WidthRequest = ScreenWidth / 3,
                                    HeightRequest = ScreenHeight/ 7.11,
                                    Aspect = Aspect.AspectFill,
                                };
                                var mLeft = ScreenWidth / 51.4;
                                var LabTitolo = new Label
                                {
                                    Text = item.Nome,
                                    TextColor = Color.White,
                                    Margin = new Thickness(mLeft, 0, mLeft, 0),
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    HeightRequest = ScreenHeight / 22.8,
                                    FontSize = Uty.FontPiccolo()
                                };


                                sl.Children.Add(ImgCopertina);
                                sl.Children.Add(LabTitolo);

                                var sOrizzData = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Margin = new Thickness(mLeft, 0, mLeft,mLeft)
                                };

                                var IcoData = new Image()
                                {
                                    Source = "day.png",
                                    WidthRequest = ScreenWidth / 18,
                                    HorizontalOptions = LayoutOptions.StartAndExpand
                                };
                                sOrizzData.Children.Add(IcoData);
                                string showData = string.Empty;
                                // An event whose start time has already passed shows the
                                // about-to-start text. Otherwise the tile shows the day and short
                                // month name in the current culture, upper-cased, for example "5
                                // MAR" in an English culture.
                                if (item.DataEvento < DateTime.Now)
                                {
                                    showData = "La diretta sta per iniziare";
                                }
                                else
                                {
                                    if (item.DataEvento.AddMinutes(2) < DateTime.Now)
                                    {
                                        showData = "La diretta sta per iniziare";
                                    }
                                    else
                                    {
                                        showData = item.DataEvento.ToString("d MMM").ToUpper();

                                    }
                                }
                                var LabNextDate = new Label
                                {
                                    Text = showData,
                                    TextColor = Color.White,
                                    FontSize = Uty.FontMedio(),
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    HorizontalTextAlignment = TextAlignment.End,
                                    HorizontalOptions = LayoutOptions.EndAndExpand
                                };
                                sOrizzData.Children.Add(LabNextDate);
                                sl.Children.Add(sOrizzData);
                                TapGestureRecognizer imgTouch = new TapGestureRecognizer();
                                // The handler captures this iteration's item, so each tile opens
                                // the detail page of its own event.
                                imgTouch.Tapped += async (s, e) =>
                                {
                                    // handle the tap
                                    await Navigation.PushAsync(new SchedaEvento(item));
                                };

                                sl.GestureRecognizers.Add(imgTouch);


                                // Queued once per extra item. It hides the live and play icons,
                                // which the live branch further down shows again if the featured
                                // event is live.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    IconaLive.IsVisible = false;
                                    IconaPlay.IsVisible = false;
                                });
                                // Tiles are added only on a rebuild refresh. On other refreshes,
                                // listAdded is true when the row still holds tiles from an earlier
                                // rebuild, which keeps the next-live label visible.
                                if (aggiornaListaSotto)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        NextLiveList.Children.Add(sl);
                                        listAdded = true;
                                    });

                                }
                                else if (NextLiveList.Children.Count > 0)
                                {
                                    listAdded = true;
                                }
                            }

                        }
                    }

                    // With at most one upcoming event there are no tiles, so the on-demand section
                    // is shown instead. With zero events, the featured area shows the no-event
                    // image and NessunLive is set; with exactly one, the event's data panel is
                    // shown.
                    if (list == null || list.Count <= 1)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (list == null || list.Count == 0)
                            {
                                ImgNext.Source = App.UrlImgNoEvento;
                                STDatiNextEvento.IsVisible = false;
                                SlEventoNext.IsVisible = true;
                                IcoNextDay.IsVisible = false;
                                IconaLive.IsVisible = false;
                                IconaPlay.IsVisible = false;
                                NessunLive = true;
                            }
                            else
                            {
                                STDatiNextEvento.IsVisible = true;
                            }
                            ListaEventiOndemand.IsVisible = true;
                        });



                        // StartNew with an async lambda returns a task of a task. Awaiting it
                        // waits only until the lambda reaches its first await, so the refresh
                        // continues while the on-demand categories load.
                        await Task.Factory.StartNew(async () =>
                        {
                            var listaSuddivisi = await ClientGlobale.GetEventiOnDemandSuddivisi();


                            // Rows are built only while the container is empty, so once a row
                            // exists, later refreshes add no duplicates.
                            if (ListaEventiOndemand.Children.Count == 0)
                            {
                                if (listaSuddivisi != null && listaSuddivisi.Count > 0)
                                {
                                    foreach (ListaEventiOndemandSuddivisi item in listaSuddivisi)
                                    {


                                        // For a 360-wide screen, mLeft is 15: the heading gets 5
                                        // above and 15 on the sides and below, and the scroll row
                                        // is indented by 5.
                                        double mLeft = ScreenWidth / 24;
                                        var LabEventiPiuVisti = new Label
                                        {
                                            Text = $"ONDEMAND {item.nomeCategoria}",
                                            FontSize = Uty.FontMedio(),
                                            TextColor = Color.White,
                                            Margin = new Thickness(mLeft, mLeft / 3, mLeft, mLeft),
                                            VerticalTextAlignment = TextAlignment.Center
                                        };

                                        var ScrollPiuVisti = new ScrollView
                                        {
                                            Orientation = ScrollOrientation.Horizontal,
                                            Margin = new Thickness(mLeft / 3, 0, 0, 0),
                                            BackgroundColor = Color.FromHex("212121")
                                        };

                                        // The heading and the scroll view are added to the page
                                        // right away, and this call fills the scroll view with
                                        // tiles later.
                                        _ = CaricaEventiSuScroll(item.ListaEventiOndemand, LabEventiPiuVisti, ScrollPiuVisti);

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ListaEventiOndemand.Children.Add(LabEventiPiuVisti);
                                            ListaEventiOndemand.Children.Add(ScrollPiuVisti);
                                        });
                                        // The loop stops after its first category, so one heading
                                        // and one row are added.
                                        break;
                                    }

                                }
                            }


                        });

                    }
                }
                catch (Exception)
                {
                }

                // Shows the next-live heading only when tiles were added in this pass or were
                // already present.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (listAdded)
                    {
                        NextLiveLab.IsVisible = true;
                    }
                    else
                    {
                        NextLiveLab.IsVisible = false;
                    }

                });
            }

            // Runs on every refresh, including those that skip the fetch, so the featured panel
            // and the countdown follow the clock.
            if (eventoNext != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        // The panel date uses the long form, for example "5 March 20:30" in an
                        // English culture.
                        var titolo = eventoNext.Nome;
                        string data = eventoNext.DataEvento.ToString("d MMMM HH:mm");
                        var sottotitolo = eventoNext.Descrizione;
                        SlEventoNext.IsVisible = true;
                        ImgNext.Source = new UriImageSource()
                        {
                            Uri = ApiRestClient.GetUri(eventoNext.CopertinaUrl),
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(30, 0, 0, 0)
                        };
                        LabNextTitle.Text = titolo;
                        LabNextData.Text = data;
                        LabNextSubtitle.Text = sottotitolo;
                        LabNextSubtitle.LineBreakMode = LineBreakMode.TailTruncation;

                        TapGestureRecognizer gestureClick = new TapGestureRecognizer();
                        gestureClick.Tapped += async (s, e) =>
                        {

                            // An event counts as live when it has started (TimeToStart below 0),
                            // has not ended (TimeToEnd 0 or more) and is available; debug mode
                            // opens the player regardless. The stream URL is requested at tap
                            // time, not when the handler is attached.
                            if (((eventoNext.TimeToStart < 0) && (eventoNext.TimeToEnd >= 0) && eventoNext.IsDisponibile) || isDebug)
                            {
                                LiveFullScreenPage.LiveStreamUrl = await ApiBilanciamentoOld.getUrlStreaming(App.isAppleDevice(), isDebug);
                                LiveFullScreenPage.UrlImgEvento = eventoNext.CopertinaUrl;
                                LiveFullScreenPage.IDEVENTO = eventoNext.IDEVENTO;

                                await Navigation.PushAsync(new LiveFullScreenPage());
                            }
                            else
                            {
                                IconaLive.IsVisible = false;
                                IconaPlay.IsVisible = false;
                            }


                        };
                        // Only one handler is attached per cover. Because it reads the eventoNext
                        // field when tapped, a later change of the featured event needs no new
                        // handler.
                        if (CopertinaEventoLive.GestureRecognizers.Count == 0)
                        {
                            CopertinaEventoLive.GestureRecognizers.Add(gestureClick);
                        }

                    });

                Device.BeginInvokeOnMainThread(() =>
                    {
                        // Minutes to the start are cut toward zero for the text, so 45.7 gives
                        // "inizio tra 45 min". Above 60 the countdown is hidden. At 2 or less,
                        // including after the start time, the text becomes "sta per iniziare".
                        double Minuti = eventoNext.DataEvento.Subtract(DateTime.Now).TotalMinutes;
                        int intMinuti = (int)Minuti;
                        if (Minuti <= 60)
                        {
                            LayTempo.IsVisible = true;
                            LabNextCount.Text = "inizio tra " + intMinuti.ToString() + " min";
                        }
                        else
                        {
                            LayTempo.IsVisible = false;
                        }
                        if (Minuti <= 2)
                        {
                            LabNextCount.Text = "sta per iniziare";
                        }
                    });

                // When GoLive goes from false to true, ReloadPlayer is set; while the event stays
                // live, later refreshes leave it as passed in.
                if (((eventoNext.TimeToStart < 0) && (eventoNext.TimeToEnd >= 0) && eventoNext.IsDisponibile) || isDebug)
                {
                    if (GoLive == false)
                    {
                        ReloadPlayer = true;
                    }
                    GoLive = true;

                }
                else
                {
                    GoLive = false;

                }

                // The | operator binds tighter than &&, so this reads GoLive && (!IsStreamingLive
                // | EventoChanged). The live icons are shown when the event is live and either the
                // page was not yet showing it as live or the featured event changed.
                if (GoLive && !IsStreamingLive | EventoChanged)
                {
                    IsStreamingLive = GoLive;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IconaLive.IsVisible = true;
                        IconaPlay.IsVisible = true;
                        LayTempo.IsVisible = false;
                        // isFirstLaunch is static, so the player opens automatically at most once
                        // per process. Later live transitions only show the icons.
                        if (isFirstLaunch)
                        {
                            isFirstLaunch = false;

                            // The live test is repeated when the queued action runs, so the player
                            // opens only if the event is still live at that moment.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (((eventoNext.TimeToStart < 0) && (eventoNext.TimeToEnd >= 0) && eventoNext.IsDisponibile) || isDebug)
                                {
                                    LiveFullScreenPage.LiveStreamUrl =await ApiBilanciamentoOld.getUrlStreaming(App.isAppleDevice(),isDebug);
                                    LiveFullScreenPage.UrlImgEvento = eventoNext.CopertinaUrl;
                                    LiveFullScreenPage.IDEVENTO = eventoNext.IDEVENTO;
                                    await Navigation.PushAsync(new LiveFullScreenPage());
                                }
                                else
                                {
                                    IconaLive.IsVisible = false;
                                    IconaPlay.IsVisible = false;
                                }

                            });

                        }
                    });
                }
                else if (!GoLive && IsStreamingLive)
                {
                    // Reached when the event stops being live, and on the first not-live refresh
                    // because IsStreamingLive starts true. It hides the icons and restores the
                    // countdown and the featured panel.
                    IsStreamingLive = GoLive;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IconaLive.IsVisible = false;
                        IconaPlay.IsVisible = false;
                        double Minuti = eventoNext.DataEvento.Subtract(DateTime.Now).TotalMinutes;
                        int intMinuti = (int)Minuti;
                        if (Minuti <= 60)
                        {
                            LayTempo.IsVisible = true;
                            LabNextCount.Text = "inizio tra " + intMinuti.ToString() + " min";
                        }
                        else
                        {
                            LayTempo.IsVisible = false;
                        }
                        if (Minuti <= 2)
                        {
                            LabNextCount.Text = "sta per iniziare";
                        }
                        var titolo = eventoNext.Nome;
                        string data = eventoNext.DataEvento.ToString("d MMMM HH:mm");
                        var sottotitolo = eventoNext.Descrizione;
                        // A negative TimeToEnd means the event is over. The date line becomes a
                        // thank-you text, the subtitle is cleared and the day icon is hidden.
                        if (eventoNext.TimeToEnd < 0)
                        {
                            data =  "Grazie per la visione";
                            sottotitolo = string.Empty;
                            IcoNextDay.IsVisible = false;
                        }
                        else
                        {
                            IcoNextDay.IsVisible = true;
                        }
                        SlEventoNext.IsVisible = true;
                        ImgNext.Source = new UriImageSource()
                        {
                            Uri = ApiRestClient.GetUri(eventoNext.CopertinaUrl),
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(30, 0, 0, 0)
                        };
                        LabNextTitle.Text = titolo;
                        LabNextData.Text = data;
                        LabNextSubtitle.Text = sottotitolo;
                        LabNextSubtitle.LineBreakMode = LineBreakMode.TailTruncation;
                        TapGestureRecognizer touchSendNext = new TapGestureRecognizer();
                        touchSendNext.Tapped += async (sNext, eNext) =>
                        {
                            await Navigation.PushAsync(new SchedaEvento(eventoNext));
                        };
                        // As on the cover, one handler is attached; it reads the current eventoNext.
                        if (SlEventoNext.GestureRecognizers.Count == 0)
                        {
                            SlEventoNext.GestureRecognizers.Add(touchSendNext);
                        }
                    });
                }

            }
            }
            finally
            {
                // Cleared without the lock, since the lock only has to cover the check-and-set at
                // the start.
                IsRefreshing = false;
            }
        }




        /// <summary>
        /// The caller does not await it, and an error ends only this row. Tiles are therefore added
        /// to the row later, on the UI thread.
        /// </summary>
        protected async Task CaricaEventiSuScroll(List<EventoOnDemand> list, Label LabEventiPiuVisti, ScrollView ScrollPiuVisti)
        {
            // For a 360-wide page, mLeft is 15. Tiles are 225 wide and about 195 high, with a
            // cover 150 high.
            double mLeft = ScreenWidth / 24;
            var sOrizz = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("212121")
            };
            if (list != null)
            {
                if (list.Count > 0)
                {
                    foreach (EventoOnDemand item in list)
                    {
                        // Only items marked available and not hidden get a tile. A list whose
                        // items all fail this test still ends with an empty row set as the scroll
                        // content.
                        if (item.IsDisponibile && !item.IsNascosto)
                        {

                            var sl = new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                WidthRequest = ScreenWidth / 1.6,
                                HeightRequest = ScreenWidth / 1.85,
                                BackgroundColor = Color.Black
                            };
                            var webImage = new Image()
                            {
                                Source = new UriImageSource()
                                {
                                    Uri = ApiRestClient.GetUri(item.liveinfo.CopertinaUrl),
                                    CachingEnabled = true,
                                    CacheValidity = new TimeSpan(30, 0, 0, 0)
                                },
                                HeightRequest = ScreenWidth / 2.4,
                                WidthRequest = ScreenWidth / 1.6,
                                Aspect = Aspect.AspectFit,
                            };

                            var grid = new Grid();
                            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ScreenHeight / 15, GridUnitType.Absolute) });

                            // The star widths split the row 65 : 12 : 23 between the title, the
                            // purchase icon and the price.
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.65, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.12, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.23, GridUnitType.Star) });



                            var LabTitolo = new Label
                            {
                                Text = item.liveinfo.Nome,
                                TextColor = Color.White,
                                VerticalTextAlignment = TextAlignment.Start,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(mLeft / 3, 0, 0, 0),
                                FontSize = Uty.FontPiccolo(),
                            };
                            grid.Children.Add(LabTitolo, 0, 0);

                            var costo = new Label
                            {
                                Text = "",
                                TextColor = Color.White,
                                VerticalOptions = LayoutOptions.Center,
                                Margin = new Thickness(0, 0, 0, mLeft / 5),
                                HorizontalOptions = LayoutOptions.End,
                                LineBreakMode = LineBreakMode.NoWrap,
                                FontSize = Uty.FontPiccolo()
                            };

                            var img = new Image()
                            {
                                Source = "buy.png",
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFit,
                                HeightRequest = ScreenHeight / 30,
                                HorizontalOptions = LayoutOptions.End,
                                IsVisible = false
                            };
                            // A priced event needs two server calls per tile, awaited in order:
                            // one for the tariff and one asking whether the stored account is
                            // authorised for this event.
                            if (item.IDTARIFFA > 0)
                            {
                                var TariffaInfo = await ClientGlobale.GetTariffa(item.IDTARIFFA);
                                string IdAccount = GesGardarel.GetPreferences("ida");
                                string HashAccount = GesGardarel.GetPreferences("HashAccount");
                                string IdEvento = item.IDEVENTO.ToString();
                                string isPPVAutorizzato = await ClientGlobale.isPPVAutorizzato(IdAccount, HashAccount, IdEvento);

                                if (TariffaInfo != null)
                                {
                                    // An amount of 4.5 gives "4.50 €", using the decimal separator
                                    // of the current culture.
                                    costo.Text = String.Format("{0:0.00} €", TariffaInfo.Importo);
                                    img.IsVisible = true;
                                    // The near-black colour FromRgb(0, 0, 1) marks the tile as
                                    // priced and not yet bought. The tap handler tests for exactly
                                    // this colour to choose its path.
                                    sl.BackgroundColor = Color.FromRgb(0, 0, 1);

                                }
                                // An authorised purchase overrides the price. The tile turns plain
                                // black, so a tap plays the event directly, and the purchase icon
                                // stays hidden.
                                if (isPPVAutorizzato == "OK")
                                {
                                    costo.Text = "Acquistato";
                                    costo.TextColor = Color.FromRgb(122, 122, 122);
                                    costo.FontSize = Uty.FontMicro();
                                    img.Source = "buy_ok.png";
                                    sl.BackgroundColor = Color.FromRgb(0, 0, 0);
                                    img.IsVisible = false;
                                }
                            }



                            grid.Children.Add(img, 1, 0);
                            grid.Children.Add(costo, 2, 0);


                            sl.Children.Add(webImage);
                            sl.Children.Add(grid);

                            TapGestureRecognizer imgTouch = new TapGestureRecognizer();
                            imgTouch.Tapped += async (s, e) =>
                            {
                                // For a marked tile, authorisation is checked again at tap time.
                                // If granted, the view count is incremented and the event page
                                // opens. Otherwise, if a tariff is still returned, the trailer
                                // page opens after its static cover, id and price fields are set.
                                // Unmarked tiles count a view and open directly.
                                if (((StackLayout)s).BackgroundColor == Color.FromRgb(0, 0, 1))
                                {
                                    if (item.IDTARIFFA > 0)
                                    {
                                        if (await ClientGlobale.isPPVAutorizzato(GesGardarel.GetPreferences("ida"), GesGardarel.GetPreferences("HashAccount"), item.IDEVENTO.ToString()) == "OK")
                                        {
                                            await ClientGlobale.IncrementaVisualizzazione(item.IDEVENTO);
                                            await Navigation.PushAsync(new OnDemandEventoPage(item));
                                        }
                                        else
                                        {
                                            if(await ClientGlobale.GetTariffa(item.IDTARIFFA)!=null)
                                            {
                                                SchedaTrailer.ImmagineCopertina = webImage.Source;
                                                SchedaTrailer.IDEVENTO = item.IDEVENTO;
                                                SchedaTrailer.PrezzoLab = costo.Text;
                                                await Navigation.PushAsync(new SchedaTrailer(item));
                                            }

                                        }

                                    }
                                }
                                else
                                {
                                    await ClientGlobale.IncrementaVisualizzazione(item.IDEVENTO);
                                    await Navigation.PushAsync(new OnDemandEventoPage(item));
                                }
                                // handle the tap
                            };

                            sl.GestureRecognizers.Add(imgTouch);



                            // Each tile is queued for the UI thread in list order. The content
                            // assignment below is queued after all of them, so the row is shown
                            // with its tiles already added.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                sOrizz.Children.Add(sl);
                            });
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ScrollPiuVisti.Content = sOrizz;
                    });

                }


            }
        }


        /// <summary>
        /// Returning true stops the default back navigation. The user is asked to confirm, and a
        /// yes ends the whole process rather than closing only this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {


            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("Vuoi uscire?", "Sei sicuro che vuoi chiudere l'applicazione", "Si", "No");
                if (answer)
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            });

            return true;
        }



    }
}
