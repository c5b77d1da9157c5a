/*
 * Shows the details of one live event. The constructor builds the XAML layout, locks the screen to
 * portrait, sizes the controls from the screen width, and then fills them from the event. The
 * content method is async void, so the constructor returns while the trailer request is still
 * pending.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BellaRia.API;
using BellaRia.Services;
using FFImageLoading;
using VelleVelLib.Entita;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedaEvento : ContentPage
    {
        public SchedaEvento(VelleVelLib.Entita.EventoLive evento)
        {
            InitializeComponent();

            GesGardarel.schermo.ForcePortrait();
            ImpostaDimensioniOggetti();
            CaricaElementiEvento(evento);
        }

        /// <summary>
        /// The trailer list is awaited first, so the cover, title, date and description stay empty
        /// until that request returns.
        /// </summary>
        public async void CaricaElementiEvento(VelleVelLib.Entita.EventoLive evento)
        {
            List<VideoFile> resultVOD = await MainPage.ClientGlobale.GetVideoOnDemand(evento.IDEVENTO, VideoFile.TIPO_TRAILER);

            if (resultVOD != null && resultVOD.Count>0)
            {
                // With several trailers, each pass overwrites the icon source, so the last
                // trailer's cover is the one shown, and each pass adds another tap recognizer to
                // the same icon.
                foreach (VideoFile vi in resultVOD)
                {
                    IcoTrailer.IsVisible = true;
                    Trailer.IsVisible = true;
                    // Cover images are cached for 30 days.
                    IcoTrailer.Source = new UriImageSource() { Uri = ApiRestClient.GetUri(vi.CopertinaUrl), CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0, 0) };
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                    };
                    IcoTrailer.GestureRecognizers.Add(tapGestureRecognizer);
                }
            }

            ImgNext.Source = new UriImageSource() { Uri = ApiRestClient.GetUri(evento.CopertinaUrl) , CachingEnabled = true, CacheValidity = new TimeSpan(30, 0, 0, 0) };

            LabNextTitle.Text = evento.Nome;
            // The custom format gives the day without a leading zero, the full month name in the
            // current culture and a 24-hour time.
            LabNextData.Text = evento.DataEvento.ToString("d MMMM HH:mm");

            DescrizioneEvento.Text = evento.Testo;
        }

        protected void ImpostaDimensioniOggetti()
        {
            // No sizing is applied while the screen height is zero or less, so the XAML defaults
            // stay in place.
            if (MainPage.ScreenHeight > 0)
            {
                // All sizes scale with the screen width. For a width of 360, Margin is 15 and
                // HTOmbra is 240, which makes the shadow 216 high, the title offset 108, the day
                // icon 50 wide and the trailer icon 120 wide.
                double Margin = MainPage.ScreenWidth / 24d;

                double HTOmbra = (MainPage.ScreenWidth / 1.5);

                SlEventoNext.HeightRequest = HTOmbra;
                ImgNext.HeightRequest = HTOmbra;

                double ImgTop = HTOmbra * 0.9f;
                Ombra.HeightRequest = ImgTop;
                // A negative top margin equal to its own height pulls the shadow up so it overlaps
                // the content above it.
                Ombra.Margin = new Thickness(0, -ImgTop, 0, 0);
                Ombra.Aspect = Aspect.AspectFill;
                Ombra.HorizontalOptions = LayoutOptions.FillAndExpand;
                Ombra.VerticalOptions = LayoutOptions.Start;

                STDatiNextEvento.Margin = new Thickness(Margin, 0, Margin, Margin);

                double MarTit = HTOmbra * 0.45f;
                // A negative top margin lifts the title by 45% of the cover height.
                LabNextTitle.Margin = new Thickness(15, -MarTit, 0, 0);

                LabNextTitle.VerticalOptions = LayoutOptions.Start;

                DescrizioneEvento.Margin = new Thickness(Margin / 2, 0, Margin / 2, Margin);

                LabNextData.VerticalOptions = LayoutOptions.Center;

                LabNextTitle.FontSize = Uty.FontGrande();
                LabNextData.FontSize = Uty.FontGrande();

                LabNextSubtitle.FontSize = Uty.FontMicro();

                DescrizioneEvento.FontSize = Uty.FontPiccolo();

               IcoNextDay.WidthRequest = MainPage.ScreenWidth / 7.2f;

                Trailer.FontSize = Uty.FontMedio();
                IcoTrailer.WidthRequest = HTOmbra/2;

                Margin_fine.Margin = new Thickness(0, Margin, 0, Margin);
            }
        }
    }
}
