/*
 * Plays a live stream full screen, with an overlay that appears on tap and closes itself after a
 * few seconds, and lets the user switch the video between filling the page and a fitted 16:9 box.
 * Callers set the static fields before navigating here, to pass the stream URL, the event image
 * and the event id. Taps and pinches go through ToggleOverlay and GoFullScreenToggle.
 * OnSizeAllocated records the page size and works out the 16:9 box that GoFullScreenContain
 * applies. Tapping the overlay also refreshes the online-user label, and playback starts in
 * OnAppearing and pauses on leaving.
 */
using System;
using BellaRia.Services;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BellaRia.Views
{
    public partial class LiveFullScreenPage : ContentPage
    {
        /// <summary>
        /// These are static so a caller can set them before pushing the page: the constructor reads
        /// UrlImgEvento, OnAppearing reads LiveStreamUrl and GetUtentiOnline reads IDEVENTO.
        /// </summary>
        public static string UrlImgEvento = "";
        public static int IDEVENTO = -1;
        public static string LiveStreamUrl = null;
        /// <summary>
        /// width and height hold the last page size seen by OnSizeAllocated, and videowidth and
        /// videoheight hold the 16:9 box derived from them.
        /// </summary>
        double width;
        double height;
        double videowidth;
        double videoheight;
        /// <summary>
        /// dt_seconds is the overlay auto-close delay, and dt_start marks when the overlay was last
        /// opened, so a pending timer can tell whether it was reopened since.
        /// </summary>
        private double dt_seconds = 3;
        private DateTime dt_start = DateTime.MinValue;
        /// <summary>
        /// True when the video is sized to the whole page (cover), false when it is sized to the
        /// 16:9 box (contain).
        /// </summary>
        private bool FullScreenZoomCover = false;
        /// <summary>
        /// While true, taps on the overlay do not hide it and the auto-close timer leaves it open.
        /// </summary>
        private static bool BloccaOverlay = false;
        public LiveFullScreenPage()
        {
            InitializeComponent();
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);
            GesGardarel.schermo.ForceLandscape();
            // The event image stays visible until the player reports Playing.
            ImgEvento.Source = UrlImgEvento;
            InizializzaEventi();
        }

        public void InizializzaEventi()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // On the zoom button, a tap while the overlay is hidden only reveals it, and a tap
            // while it is visible switches cover and contain, which also hides the overlay.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                if (OverlayView.Opacity == 0)
                {
                    ToggleOverlay();
                }
                else
                {
                    GoFullScreenToggle();
                }
            };
            ButZoom.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                ToggleOverlay();
            };
            // The pinch is attached to the whole content, so it works anywhere on the page.
            var pinchGestureRecognizer = new PinchGestureRecognizer();
            pinchGestureRecognizer.PinchUpdated += (s, e) =>
            {
                GoFullScreenToggle(e);
            };

            videoViewFull.GestureRecognizers.Add(tapGestureRecognizer);
            this.Content.GestureRecognizers.Add(pinchGestureRecognizer);

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                GetUtentiOnline();
                if (!BloccaOverlay)
                    ToggleOverlay();
            };

            OverlayView.GestureRecognizers.Add(tapGestureRecognizer);

            // The overlay starts hidden, so the first tap on the video shows it.
            OverlayView.Opacity = 0;
            ImgEventoLive.Opacity = 0;

            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // Pausing before the pop stops the stream when the user leaves with the back
                // button.
                videoViewFull.Pause();
                await Navigation.PopAsync();
            };
            ButBack.GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected override void OnAppearing()
        {
            // With no URL nothing plays, and the image and loader stay on screen because only the
            // Playing state hides them.
            if (LiveStreamUrl == null)
                return;
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        videoViewFull.Source = LiveStreamUrl;
                        videoViewFull.Play();
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
            catch (Exception ex)
            {

            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try { videoViewFull.Pause(); }
                    catch { }
                });
            }
            catch { }
            base.OnDisappearing();
        }

        protected void ToggleOverlay()
        {
            if (OverlayView.Opacity == 0)
            {
                OverlayView.Opacity = 1;
                ImgEventoLive.Opacity = 1;
                // timer di chiusura automatica
                dt_start = DateTime.Now;
                // The timer runs once because it returns false. For example, if the overlay opens
                // at second 0, is closed by a tap and reopens at second 2, the first timer fires
                // at second 3, sees that dt_start plus 3 is second 5, still later than now, and
                // skips; the second timer closes it at second 5.
                Device.StartTimer(TimeSpan.FromSeconds(dt_seconds), () =>
                {
                    // facendo il controllo su orario chiudo solo the non ha riaperto in seguito
                    if (dt_start.AddSeconds(dt_seconds) <= DateTime.Now && (OverlayView.Opacity == 1) && (!BloccaOverlay))
                    {
                        CloseOverlay();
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
            OverlayView.Opacity = 0;
            ImgEventoLive.Opacity = 0;
        }

        protected void GoFullScreenToggle(PinchGestureUpdatedEventArgs e)
        {
            // Only an outward pinch from contain or an inward pinch from cover switches the mode.
            // Further updates of the same pinch therefore do not flip it back.
            if (e.Scale > 1 && (!FullScreenZoomCover))
            {
                GoFullScreenToggle();
            }
            else if (e.Scale < 1 && (FullScreenZoomCover))
            {
                GoFullScreenToggle();
            }
        }

        protected void GoFullScreenToggle()
        {
            FullScreenZoomCover = !FullScreenZoomCover;
            GoFullScreenZoom();
            CloseOverlay();
        }

        protected void GoFullScreenZoom()
        {
            if (FullScreenZoomCover)
                GoFullScreenCover();
            else
                GoFullScreenContain();
        }

        protected void GoFullScreenCover()
        {
            // Cover mode removes the margin and requests the full page size.
            videoViewFull.Margin = new Thickness(0, 0, 0, 0);
            videoViewFull.WidthRequest = width;
            videoViewFull.HeightRequest = height;
        }

        protected void GoFullScreenContain()
        {
            // This centres the box horizontally. For example, a 1000x450 page gives an 800-wide
            // box and margins of 100 on each side; the clamp keeps the margin at 0 when the box is
            // not narrower than the page.
            var margine = (width - videowidth) / 2;
            if (margine < 0)
                margine = 0;
            videoViewFull.Margin = new Thickness(margine, 0, margine, 0);
            videoViewFull.WidthRequest = videowidth;
            videoViewFull.HeightRequest = videoheight;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called
            // Before the first layout the video has zero width, so it is given the page size; the
            // 16:9 sizing waits for a later allocation in which the video has a width and the page
            // size has changed.
            if (videoViewFull.Width == 0)
            {
                videoViewFull.WidthRequest = width;
                videoViewFull.HeightRequest = height;
            }
            if (videoViewFull.Width > 0 && ((this.width != width) || (this.height != height)))
            {
                this.width = width;
                this.height = height;
                // In landscape the height binds, so an 800x450 page gives an 800x450 box; in
                // portrait the width binds, so 450x800 gives 450x253.125.
                if (width > height)
                {
                    try
                    {
                        videoheight = height;
                        videowidth = height * 16.0 / 9.0;
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        videowidth = width;
                        videoheight = width * 9.0 / 16.0;
                    }
                    catch { }
                }
                GoFullScreenZoom();
            }
        }

        private void videoViewFull_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
            if (e.CurrentState == PlayerState.Playing)
            {
                ImgEvento.IsVisible = false;
                Loader.IsVisible = false;
            }
        }

        void GetUtentiOnline()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var utentionline = await MainPage.ClientGlobale.GetUtentiOnline(IDEVENTO);
                // A zero count is raised to 1 before it is scaled by MainPage.moltiplicatore, and
                // the cast truncates, so 0 with a multiplier of 2.5 shows 2.
                if (utentionline == 0)
                    utentionline = 1;
                utentionline = (int)(utentionline * MainPage.moltiplicatore);
                var strdebug = "";
                // In debug builds the label also shows the stream's host, so the server in use is
                // visible.
                if (MainPage.isDebug)
                    strdebug = " -> " + getNameServerFromUrl(LiveStreamUrl);
                LabUtentiOnline.Text = utentionline.ToString() + " " + strdebug;
            });
        }

        private string getNameServerFromUrl(string url)
        {
            try { 
                if (url == null)
                    return "";
                var strprefix = "[ ]";
                if (url.Contains("https"))
                    strprefix = "[S]";
                int indice = url.IndexOf("//");
                url = url.Substring(indice + 2);
                indice = url.IndexOf("/");
                url = url.Substring(0, indice);
                return strprefix + url;
            }
            catch (Exception) { return ""; }
        }
    }
}
