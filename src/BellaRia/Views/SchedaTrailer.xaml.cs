/*
 * Shows a trailer page for an on-demand event and lets the user start buying it. The constructor
 * stores the event in a static field and sizes the views from the screen width. It then queues
 * trailer loading on the main thread and wires a tap on the buy control to the payment flow.
 * Trailer loading plays the first trailer video or falls back to the cover image, then fills in
 * the title, subtitle, price and language icons. Payment requires a stored email, skips events the
 * account already has, and blocks a repeat purchase for the same id within sixty seconds before
 * opening the PayPal page.
 */
using BellaRia.Models;
using BellaRia.Services;
using VelleVelLib.Entita;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Octane.Xamarin.Forms.VideoPlayer.Constants;

using BellaRia.API.Entita;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedaTrailer : ContentPage
    {
        /// <summary>
        /// Used as the event id for the authorization check and the purchase timestamps; this class
        /// only reads it and never assigns it from the event.
        /// </summary>
        public static int IDEVENTO = 0;
        public static string PrezzoLab = "";
        /// <summary>
        /// When this is true at OnAppearing, the page resets it, pauses the video and pops itself,
        /// so returning to the page closes it once.
        /// </summary>
        public static bool Chiudi = false;
        public static ImageSource ImmagineCopertina;
        public static EventoOnDemand evento;
        /// <summary>
        /// Records when each event id last opened the payment page. It is static, so a new page for
        /// the same id still sees the timestamp.
        /// </summary>
        private static Dictionary<int, DateTime> dt_ultimoAcquisto = new Dictionary<int, DateTime>();

        public SchedaTrailer(EventoOnDemand _evento)
        {
            InitializeComponent();
            evento = _evento;
            ImpostaDimensioniOggetti();
            // Avvia is awaited inside a main-thread callback, so the constructor returns without
            // waiting for the network call.
            Device.BeginInvokeOnMainThread(async () => await Avvia());
            var productTap = new TapGestureRecognizer();

            productTap.Tapped += async (s, e) =>
            {
                await EseguiPagamento();
            };

           Compra.GestureRecognizers.Add(productTap);
        }

        #region metodi di avvio

        private async Task Avvia()
        {
    
            await CaricaVideoTrailer();
        }


        #endregion

        #region proprietà dell pagina
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Chiudi)
            {
                Chiudi = false;
                videoView.Pause();

                Navigation.PopAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // Pause is queued on the main thread and any exception from the player is swallowed,
            // so a player error does not stop the page from disappearing.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    videoView.Pause();
                }
                catch { }
            });
            base.OnDisappearing();
        }
        #endregion

        #region ImpostaDimensioniOggetti
        protected void ImpostaDimensioniOggetti()
        {
            // Sizing is skipped while the screen height is zero or less, which leaves the XAML
            // sizes in place.
            if (MainPage.ScreenHeight > 0)
            {
                //Dimensione standard "trailer
                double _imgH = MainPage.ScreenWidth / 1.5;
                // The video uses a 16:9 height and the image a 3:2 height; for example, a width of
                // 360 gives 202.5 for the video and 240 for the image.
                double _videoH = MainPage.ScreenWidth / 1.7777777f;

                videoView.HeightRequest = _videoH;
                ImgTrailer.HeightRequest = _imgH;
                ImgTrailer.Source = ImmagineCopertina;
                LabTitolo.FontSize = Uty.FontMedio();
                LabSottoTitolo.FontSize = Uty.FontPiccolo();
                LabPrezzo.FontSize = Uty.FontPiccolo();
            }
        }

        #endregion

        #region  GesVideoTrailer
        private async Task CaricaVideoTrailer()
        {
            // Requests only trailer-type videos, using the event's own id.
            List<VideoFile> lista = await MainPage.ClientGlobale.GetVideoOnDemand(evento.IDEVENTO, VideoFile.TIPO_TRAILER);
            if (lista != null && lista.Count > 0)
            {
                // Only the first item is used: its source and playback are queued, then the break
                // ends the loop.
                foreach (var item in lista)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        videoView.Source = Uty.ConvertUrlinHttps(item.VideoUrl);
                        videoView.Play();
                    });

                    break;
                }

                try
                {
                    // This is queued after the source assignment above, so playback is requested
                    // again once the source is set.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        videoView.Play();
                    });
                }
                catch (Exception) { }
            }
            else
            {
                // With no trailer, the cover image is shown in place of the video player.
                Device.BeginInvokeOnMainThread(() => {
                    ImgTrailer.IsVisible = true;
                    videoView.IsVisible = false;
                    ImgTrailer.Source = ImmagineCopertina;
                });
            }
            LabTitolo.Text = evento.liveinfo.Nome;
            LabSottoTitolo.Text = evento.liveinfo.Testo;

            LabPrezzo.Text = PrezzoLab;



            // A list such as "it,en" adds a heading label and then one flag per entry. Any code
            // other than exactly "en", including " en" with a space, gets the Italian icon.
            if (evento.LingueDisponibili != null && evento.LingueDisponibili != "")
            {
                string[] arraLingue = evento.LingueDisponibili.Split(',');

                if (arraLingue.Length > 0)
                {
                    Label lanText = new Label { Text ="Audio disponibile in:", TextColor = Color.White, LineBreakMode = LineBreakMode.NoWrap, FontSize = Uty.FontMicro() };
                    StLingue.Children.Add(lanText);

                    for (int i = 0; i < arraLingue.Length; i++)
                    {
                        
                        Image Ico = new Image { Source = "it.png", VerticalOptions = LayoutOptions.Center,HeightRequest=10, HorizontalOptions = LayoutOptions.Start };

                        if (arraLingue[i].Equals("en"))
                        {
                            Ico.Source = "en.png";
                        }

                        StLingue.Children.Add(Ico);

                    }
                }
            }
        }

        #endregion

        #region Metodi Pagamento

        private async Task EseguiPagamento()
        {

            // An email shorter than five characters counts as not logged in. The login page is
            // then marked as opened from here and pushed, and the purchase stops.
            string user = GesGardarel.GetPreferences("Email");

            if (user == null || user.Length <= 4)
            {
                LoginPage.isFromTrailer = true;
                await Navigation.PushAsync(new LoginPage());
                return;
            }
            if (evento == null)
            {
                return;
            }

        
          
            // A server reply of "OK" means the account already has this pay-per-view, so nothing
            // is bought.
            if (await MainPage.ClientGlobale.isPPVAutorizzato(GesGardarel.GetPreferences("ida"), GesGardarel.GetPreferences("HashAccount"), IDEVENTO.ToString())=="OK")
            {
                return;
            }

          
            // The default of one day ago lets an id with no record pass the check. For example, a
            // record 30 seconds old shows the alert, while one 61 seconds old lets the purchase
            // continue.
            DateTime _dt_ultimoAcquisto = DateTime.Now.AddDays(-1);
            if (dt_ultimoAcquisto.ContainsKey(IDEVENTO))
            {
                _dt_ultimoAcquisto = dt_ultimoAcquisto[IDEVENTO];
            }
            if ((DateTime.Now.Subtract(_dt_ultimoAcquisto).TotalSeconds) <60)
            {
                await DisplayAlert("Acquisto in corso...", "C'è un acquisto in corso, per visualizzarlo riavviare l'app", "Ok");
                return;
            }
            

            // If no tariff comes back, nothing happens and no timestamp is stored.
            Tariffa tariffa = await MainPage.ClientGlobale.GetTariffa(evento.IDTARIFFA);
            if (tariffa != null)
            {
                // The amount and product name are passed through static fields of the payment page
                // before the page is pushed.
                PagamentoPayPalWeb.Importo = (decimal)tariffa.Importo;
                PagamentoPayPalWeb.NomeProdotto = evento.liveinfo.Nome;
                await Navigation.PushAsync(new PagamentoPayPalWeb(evento));

                // The timestamp is stored after the push returns; removing and then adding
                // replaces any older entry for the id.
                if (dt_ultimoAcquisto.ContainsKey(IDEVENTO))
                {
                    dt_ultimoAcquisto.Remove(IDEVENTO);
                    dt_ultimoAcquisto.Add(IDEVENTO, DateTime.Now);
                }
                else
                {
                    dt_ultimoAcquisto.Add(IDEVENTO, DateTime.Now);
                }
            }

        }

        #endregion

        private void videoView_Failed(object sender, VideoPlayerErrorEventArgs e)
        {

        }

        private void videoView_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
            // Once playback reaches the playing state, the cover image is hidden, so it shows only
            // until the video starts.
            if (e.CurrentState == PlayerState.Playing)
            {
                ImgTrailer.IsVisible = false;
            }
        }
    }
}
