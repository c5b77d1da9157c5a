/*
 * Landscape full-screen page: the constructor hides the Shell tab and navigation bars, forces
 * landscape and keeps the display awake.
 */
using BellaRia.Services;
using Octane.Xamarin.Forms.VideoPlayer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPlayer : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares one value, which must be set before the page appears.
        /// </summary>
        public static string LiveStreamUrl;
        public TestPlayer()
        {
            
            InitializeComponent();
            // These attached Shell properties are set on this page only, so other pages keep their
            // bars.
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);
            GesGardarel.schermo.ForceLandscape();
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;

        }

        protected override void OnAppearing()
        {
            // With no URL set, it returns before base.OnAppearing, so the base handler does not
            // run.
            if (LiveStreamUrl == null)
            {
                return;
            }
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                   
                  
                });
            }
            catch (Exception)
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
                   
                });

            }
            catch { }
            // The base call follows the try block, so it still runs if queuing the main-thread
            // work throws.
            base.OnDisappearing();
        }
    }
}
