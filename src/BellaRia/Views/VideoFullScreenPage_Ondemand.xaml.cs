/*
 * Plays an on-demand video full screen in landscape, optionally preceded by an advert on the same
 * player. The constructor completes the video URL, decides whether an advert is due, and wires up
 * the gestures and a state handler. When the advert completes, that handler clears the advert flag
 * and runs OnAppearing again, which then loads the main video instead of the advert. Tapping shows
 * an overlay that hides itself after dt_seconds. OnSizeAllocated works out a 16:9 box, and the
 * zoom toggle switches the player between filling the whole page (cover) and fitting that box
 * (contain).
 */
using System;
using System.Linq;
using BellaRia.API;
using BellaRia.Services;
using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoFullScreenPage_Ondemand : ContentPage
    {
        /// <summary>
        /// The entity passed to the constructor; its VideoUrl may be rewritten there with an
        /// absolute address.
        /// </summary>
        VelleVelLib.Entita.VideoFile videoFile;

        /// <summary>
        /// ADV_DaVedere stays true while an advert is still to be played, and ADV_Visto is set once
        /// the advert completes.
        /// </summary>
        bool ADV_Visto = false, ADV_DaVedere = false;
        /// <summary>
        /// Static, so every instance shares it; it is shown in LabVisite at construction and on
        /// each overlay tap.
        /// </summary>
        public static int nVisualizzazioni;

        /// <summary>
        /// Static and shared by every instance; while it is true, overlay taps do not open the
        /// overlay and the timer does not close it.
        /// </summary>
        private static bool BloccaOverlay;
        /// <summary>
        /// The last page size seen by OnSizeAllocated; videowidth and videoheight hold the 16:9 box
        /// derived from it.
        /// </summary>
        double width;
        double height;
        double videowidth;
        double videoheight;
        /// <summary>
        /// True means the player fills the page (cover); false means it fits the 16:9 box
        /// (contain).
        /// </summary>
        bool FullScreenZoomCover;

        public VideoFullScreenPage_Ondemand(VelleVelLib.Entita.VideoFile video)
        {
            InitializeComponent();
            videoFile = video;
            if(videoFile != null)
            {
                // A URL without "http" is treated as a bare file name and gets a fixed base
                // prefixed.
                if (!videoFile.VideoUrl.Contains("http"))
                {
                    videoFile.VideoUrl = "https://www.media-host.example/ondemand/PPV/9382766374HD/" + video.VideoUrl;
                }
            }
            
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);

            // An advert counts as present only when VideoUrlADV is longer than four characters.
            if (videoFile.VideoUrlADV != "" && videoFile.VideoUrlADV.Length>4)
            {
                ADV_DaVedere = true;
            }
            InizializzaEventi();


            NavigationPage.SetHasNavigationBar(this, false);
            videoPlayer.PlayerStateChanged += (sender, e) => {
                VideoPlayer video = (VideoPlayer)sender;
                // The Loader is visible only while the player is in the Initialized state.
                if (video.State == PlayerState.Initialized) Loader.IsVisible = true;
                else Loader.IsVisible = false;

                // The same player plays the advert and then the main video, so Completed while
                // the advert plays ends the advert phase; clearing ADV_DaVedere before calling
                // OnAppearing makes it load the main URL instead of replaying the advert.
                // Completion of the main video ends playback.
                if (video.State == PlayerState.Completed && ADV_DaVedere)
                {
                    //fine adv vedi info sulla vera
                    OverlayBlockADV.IsVisible = false;
                    ADV_DaVedere = false;
                    ADV_Visto = true;
                    this.OnAppearing();
                }
            };

            LabVisite.Text = nVisualizzazioni.ToString() ?? "";
            videoPlayer.PlayerStateChanged += VideoPlayer_PlayerStateChanged;

            // OverlayViewIos, which holds ButBackIos, is shown only on iOS.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                OverlayViewIos.IsVisible = true;
            }
            else
            {
                OverlayViewIos.IsVisible = false;
            }
        }
        /// <summary>
        /// dt_seconds is the overlay auto-hide delay; dt_start records when the overlay was last
        /// opened.
        /// </summary>
        double dt_seconds = 3.00;

        DateTime dt_start = DateTime.MinValue;
        private void VideoPlayer_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
           
        }

        void InizializzaEventi()
        {
            

            // A single recognizer is shared by both back buttons, so either one pops the page.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {
                Navigation.PopAsync();
            };
            ButBack.GestureRecognizers.Add(tgr);
            ButBackIos.GestureRecognizers.Add(tgr);

            tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {
                // When the overlay is hidden, the first tap on ButZoom only reveals it; a tap
                // while it is visible switches the zoom mode.
                if (OverlayView.Opacity == 0)
                {
                    ToggleOverlay();
                }
                else
                {
                    GoFullScreenToggle();
                }
            };
            ButZoom.GestureRecognizers.Add(tgr);



            tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {

                ToggleOverlay();
                
            };
            // The pinch recognizer sits on the whole page content, and each PinchUpdated event
            // goes to the overload that toggles only when the pinch direction disagrees with the
            // current mode.
            PinchGestureRecognizer pinchGestureRecognizer = new PinchGestureRecognizer();
            pinchGestureRecognizer.PinchUpdated += (object s, PinchGestureUpdatedEventArgs e) => {
                GoFullScreenToggle(e);
            };

            videoPlayer.GestureRecognizers.Add(tgr);
            this.Content.GestureRecognizers.Add(pinchGestureRecognizer);


            tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => {
                LabVisite.Text = nVisualizzazioni.ToString() ?? "";
                if (!BloccaOverlay)
                {
                    ToggleOverlay();
                }
            };
            OverlayView.GestureRecognizers.Add(tgr);
            // Opacity 0 is the hidden state that ToggleOverlay and ButZoom both test, so the
            // overlay starts out hidden.
            OverlayView.Opacity = 0;
        }



        /// <summary>
        /// Runs on navigation and again from the Completed handler once the advert ends, so it
        /// picks its source from ADV_DaVedere each time.
        /// </summary>
        protected override void OnAppearing()
        {
            GesGardarel.schermo.ForceLandscape();
            string Url = ApiRestClient.GetUrl(videoFile.VideoUrl);
            //controllo se esiste la pubblicita'
            if (ADV_DaVedere)
            {
                Url = videoFile.VideoUrlADV;

                OverlayBlockADV.IsVisible = true;
                videoPlayer.DisplayControls = false;
            }
            else
            {
                OverlayBlockADV.IsVisible = false;
                videoPlayer.DisplayControls = true;
            }
            //imposto solo https
            Url = Url.Replace("http:", "https:");

            videoPlayer.Source = VideoSource.FromUri(Url);
        }

        protected override void OnDisappearing()
        {
            // Pairs with the ForceLandscape call in OnAppearing.
            GesGardarel.schermo.Ripristina();
        }

        protected void ToggleOverlay()
        {

            if (OverlayView.Opacity == 0)
            {
                OverlayView.Opacity = 1;
                ImgEventoLive.Opacity = 1;
                dt_start = DateTime.Now;
                // The timer fires once because it returns false, and it checks dt_start again
                // first. For example, if the overlay opens at 0 s, closes at 1 s and reopens at 2
                // s, the first timer fires at 3 s, finds 2+3 > 3 and skips; the second timer fires
                // at 5 s and closes the overlay.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(dt_seconds), () =>
                {
                    if ((dt_start.AddSeconds(dt_seconds) <= DateTime.Now)  &&  OverlayView.Opacity == 1 && !BloccaOverlay )
                    {
                        CloseOverlay();
                        videoPlayer.DisplayControls = true;
                    }
                    return false;
                });

            }
            else
            {
                CloseOverlay();
            }
        }
        protected void CloseOverlay()
        {
            // ImgEventoLive always follows the overlay's visibility.
            OverlayView.Opacity = 0;
            ImgEventoLive.Opacity = 0;
        }

        protected void GoFullScreenToggle(PinchGestureUpdatedEventArgs e)
        {
            // A pinch out (Scale > 1) switches to cover only when the player is not already in
            // cover, and a pinch in switches back only from cover; a Scale of exactly 1 changes
            // nothing.
            if (e.Scale > 1 && !FullScreenZoomCover)
            {
                GoFullScreenToggle();
            }else if (e.Scale < 1 && FullScreenZoomCover)
            {
                GoFullScreenToggle();
            }
        }
        protected void GoFullScreenToggle()
        {
            // Flips the mode, applies it and hides the overlay.
            FullScreenZoomCover = !FullScreenZoomCover;
            GoFullScreenZoom();
            CloseOverlay();
        }
        protected void GoFullScreenZoom()
        {
            if (FullScreenZoomCover)
            {
                GoFullScreenCover();
            }
            else
            {
                GoFullScreenContain();
            }
        }
        protected void GoFullScreenCover()
        {
            // Cover has no margin and requests the full page size.
            videoPlayer.Margin = new Thickness(0, 0, 0, 0);
            videoPlayer.WidthRequest = width;
            videoPlayer.HeightRequest = height;
        }
        protected void GoFullScreenContain()
        {
            
            // Side margin that centres the 16:9 area. For example, width 1920 and height 1000 give
            // videowidth 1777.8 and margine 71.1 on each side; margine is clamped to 0 when the video
            // is wider than the page.
            double margine = (width - videowidth) / 2;
            if (margine < 0) margine = 0;
            videoPlayer.Margin = new Thickness(margine, 0, margine, 0);
            videoPlayer.WidthRequest = videowidth;
            videoPlayer.HeightRequest = videoheight;
        }
        


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            // Until the player has been laid out (Width is 0), it just requests the page size. The
            // 16:9 box is computed only after that, and only when the page size has changed.
            if (videoPlayer.Width == 0)
            {
                videoPlayer.WidthRequest = width;
                videoPlayer.HeightRequest = height;
            }
            if (videoPlayer.Width > 0)
            {


                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    // In landscape, 1920x1080 gives videoheight 1080 and videowidth 1920. In
                    // portrait, 1080x1920 gives videowidth 1080 and videoheight 607.5.
                    if (width > height)
                    {
                        try
                        {
                            videoheight = height;
                            videowidth = height * 16 / 9;
                        }
                        catch { }
                    }
                    else
                    {
                        try
                        {
                            videowidth = width;
                            videoheight = width * 9 / 16;
                        }
                        catch { }
                    }
                    GoFullScreenZoom();

                }
            }

        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // The page pops itself and returns true, which marks the back press as handled.
            Navigation.PopAsync();
            return true;
        }

    }
}
