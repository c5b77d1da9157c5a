/*
 * Shows the videos of one on-demand event as tappable rows and opens a full-screen player for the
 * chosen video. The constructor only stores the event; the first OnAppearing starts a background
 * task. That task first resolves the pay-per-view token through SbloccaIpSePPV and then fetches
 * the main videos. For pay-per-view events it rewrites each video URL with the token, then adds a
 * row per video on the main thread. State is shared through static members on MainPage and
 * VideoFullScreenPage_Ondemand.
 */
using BellaRia.API;
using BellaRia.Services;
using VelleVelLib.Entita;
using VelleVelLib.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnDemandEventoPage : ContentPage
    {
        /// <summary>
        /// Gates loading so rows are built once. It turns false only after the video fetch returns,
        /// so if the token check or the fetch throws, the next appearance retries.
        /// </summary>
        bool IsListaEmpty = true;
        bool HeaderAdded = false;
        /// <summary>
        /// Only ever set to true, by SbloccaIpSePPV, and read when deciding whether to rewrite
        /// video URLs.
        /// </summary>
        bool isPPV = false;
        private EventoOnDemand evento;
        /// <summary>
        /// Loading is deferred to OnAppearing, so constructing the page makes no network calls.
        /// </summary>
        public OnDemandEventoPage(EventoOnDemand evento)
        {
            InitializeComponent();
            BackgroundColor = App.ColorSfondoContenuto;
            this.evento = evento;
        }

        /// <summary>
        /// For events with IDTARIFFA above zero, asks the service whether this device bought the
        /// event. A reply other than "NO" marks the page as pay-per-view. Events without a tariff
        /// leave MainPage.TokenIP untouched.
        /// </summary>
        public async Task SbloccaIpSePPV(EventoOnDemand evento)
        {

            // A static field, so it is copied before any player page is opened.
            VideoFullScreenPage_Ondemand.nVisualizzazioni = evento.nVisualizzazioni;
            // se è ppv cerco se ho l'ip dei token
            if (evento.IDTARIFFA > 0)
            {
                
                var result = await MainPage.ClientGlobale.VerificaAcquistoToken(evento.IDEVENTO, App.GetDeviceId());
                if (result.result != "NO")
                {
                    isPPV = true;
                    // A reply such as "x;abc" splits into two parts and stores "abc". A reply with
                    // one part or with three or more parts clears the token.
                    var lista = result.result.Split(';');
                    if (lista.Length == 2)
                    {
                        MainPage.TokenIP = lista[1];
                    }
                    else
                    {
                        MainPage.TokenIP = "";
                    }
                }
                else
                {
                    MainPage.TokenIP = "";
                }
            }
            
                
        }

        protected override  void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning from the player restores portrait.
            GesGardarel.schermo.ForcePortrait();
            // One twenty-fourth of the screen width, used for margins; a 360-wide screen gives 15.
            double mLeft = MainPage.ScreenWidth / 24;
            


            Xamarin.Forms.NavigationPage.SetHasNavigationBar(
            this, false);

            if (IsListaEmpty)
            {
                Loader.IsRunning = true;

                // Network calls run off the UI thread, so every change to the view below is
                // marshalled back to the main thread.
                Task.Run(async () =>
                {
                    try
                    {

                        // Must finish before URLs are built, because the rewrite reads isPPV and
                        // MainPage.TokenIP.
                        await SbloccaIpSePPV(evento);

                        List<VideoFile> lista = await MainPage.ClientGlobale.GetVideoOnDemand(evento.IDEVENTO, VideoFile.TIPO_VIDEO_PRINCIPALE);

                        IsListaEmpty = false;



                        if (lista != null)
                        {
                            if (lista.Count > 0)
                            {
                                foreach (var item in lista)
                                {
                                    //quando sono ppv devo poter passare i TOKEN al player
                                    if (isPPV)
                                    {
                                        // Replaces the service URL with one carrying the video id
                                        // and the purchased token as HASH.
                                        item.VideoUrl = "https://www.videoportal.example/getOndemandApple.ashx?IDVIDEO=" + item.IDVIDEO + "&HASH=" + MainPage.TokenIP;
                                    }
                                    StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };
                                    row.BackgroundColor = Color.Black;

                                    // The cover takes a third of the screen width and is cached
                                    // for 30 days.
                                    Image img = new Image
                                    {
                                        Aspect = Aspect.AspectFill,
                                        Source = new UriImageSource
                                        {
                                            Uri = ApiRestClient.GetUri(item.CopertinaUrl),
                                            CachingEnabled = true,
                                            CacheValidity = new TimeSpan(30, 0, 0, 0)
                                        },
                                        WidthRequest = MainPage.ScreenWidth / 3
                                    };

                                    StackLayout stackTxt = new StackLayout { Orientation = StackOrientation.Vertical, Margin=new Thickness(mLeft, mLeft, mLeft, mLeft) };
                                    
                                    Label NomeVideoLab = new Label
                                    {
                                        Text = item.Nome,
                                        TextColor = Color.White,
                                        FontSize=Uty.FontPiccolo()
                                    };
                                   
                                    Label DescrizioneVideo = new Label {
                                        
                                        Text = item.Descrizione, TextColor = Color.White,
                                        Margin = new Thickness(0, mLeft, 0, 0),
                                        FontSize = Uty.FontMicro()
                                    };
                                    
                                    stackTxt.Children.Add(NomeVideoLab);
                                    stackTxt.Children.Add(DescrizioneVideo);

                                    row.Children.Add(img);
                                    row.Children.Add(stackTxt);
                                    
                                    var tapGestureRecognizer = new TapGestureRecognizer();
                                    // Each handler captures its own item, so a tap opens the video
                                    // of that row.
                                    tapGestureRecognizer.Tapped += async (s, e) =>
                                    {
                                        
                                        await Navigation.PushAsync(new VideoFullScreenPage_Ondemand(item));
                                    };
                                    row.GestureRecognizers.Add(tapGestureRecognizer);
                                    // Rows are queued to the main thread one by one and appear in
                                    // list order.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        EventList.Children.Add(row);
                                    });
                                    
                                    
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    // Placed after the try/catch, so the spinner stops whether loading succeeded
                    // or threw.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Loader.IsRunning = false;
                    });



                });


            }


        }
    }
}
