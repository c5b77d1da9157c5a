/*
 * Builds the settings page: it fills labels with the app version, build, platform, saved email,
 * device ID and server API version, and wires tap handlers for a hidden device-info reveal, the
 * store update link, login and account deletion. Handlers are attached once in the constructor,
 * and the labels are refilled every time the page appears. Account data is read from and cleared
 * in preferences through GesGardarel, and deletion is forwarded to MainPage.ClientGlobale. The
 * back button asks for confirmation before ending the process.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BellaRia.Services;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Impostazioni : ContentPage
    {
        /// <summary>
        /// Counts taps on InfoDevice_titolo for this page instance; it is never reset, so once
        /// revealed the device ID stays visible.
        /// </summary>
        int contatore_d = 0;
        public static bool isGeneraAbilitato = true;
        public Impostazioni()
        {
            InitializeComponent();
            
            // Must follow InitializeComponent, because the handlers attach to elements created
            // from the XAML.
            InizializzaEventi();

            Shell.SetNavBarIsVisible(this, false);
            this.BackgroundColor = App.ColorSfondoContenuto;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasNavigationBar(this, false);
            // Runs on every appearance, so values such as the saved email and server version are
            // re-read after returning from other pages, for example after login.
            CaricaContenuto();
        }



        private void InizializzaEventi()
        {

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                contatore_d++;
                // The seventh tap reveals the hidden ID label; later taps only raise the counter
                // further.
                if (contatore_d >= 7) InfoDevice_hide.IsVisible = true;
            };

            InfoDevice_titolo.GestureRecognizers.Add(tapGestureRecognizer);

            //Evento per lanciare l'app di aggiornamento
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                string UrlUpdate_android = "https://play.google.com/store/apps/details?id=APP_PACKAGE_ID";
                string UrlUpdate_ios = "https://itunes.apple.com/it/app/APP_NAME/idAPP_STORE_ID?mt=8";

                string url = UrlUpdate_android;

                // The Android store link is the default and is replaced only when
                // App.isAppleDevice() reports an Apple device.
                if (App.isAppleDevice()) url = UrlUpdate_ios;

                Device.OpenUri(new Uri(url));
            };
            Update_titolo.GestureRecognizers.Add(tapGestureRecognizer);
            // One recognizer instance is shared, so tapping either the title or the arrow opens
            // the same link.
            Update_freccia.GestureRecognizers.Add(tapGestureRecognizer);



            //Evento di login
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                await Navigation.PushAsync(new LoginPage());
            };
            ButtAccedi.GestureRecognizers.Add(tapGestureRecognizer);

            //Cancella account
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if(await this.DisplayAlert("Attenzione", "Stai per eliminare definitivamente il tuo account comprensivo dei tuoi acquisti. L'operazione è irreversibile. Vuoi procedere?","Si","No"))
                {
                    //cancello account
                    string IdAccount = GesGardarel.GetPreferences("ida");
                    string HashAccount = GesGardarel.GetPreferences("HashAccount");
                    // Deletion needs a non-empty account id and a hash of at least two characters;
                    // otherwise the handler returns without touching any stored value.
                    if (IdAccount == null || IdAccount.Length == 0 || HashAccount == null || HashAccount.Length < 2)
                        return; //non posso eliminare

                    // Local credentials are cleared before the server call is awaited, so they are
                    // gone even if EliminaAccount fails.
                    GesGardarel.SavePreferences("ida", "");
                    GesGardarel.SavePreferences("Email", "");
                    GesGardarel.SavePreferences("Password", "");
                    GesGardarel.SavePreferences("HashAccount", "");
                    await MainPage.ClientGlobale.EliminaAccount(IdAccount, HashAccount);
                }
                
            };
            ButtElimina.GestureRecognizers.Add(tapGestureRecognizer);


        }

        

        private void CaricaContenuto()
        {
            Versione_Titolo.Text = "Versione app: " + GesGardarel.schermo.GetVersion();
            Versione_Desc.Text = "Numero build: " + GesGardarel.schermo.GetBuild().ToString();
            Update_titolo.Text = "Controlla aggiornamenti";
            Credits_titolo.Text = "VelleVel";
            Credits_desc.Text = "Sviluppata da Studio Esempio s.r.l.s\ninfo@studioesempio.example\nwww.studioesempio.example";
            InfoDevice_titolo.Text = "Informazioni device";

            string sistema = "Sistema: ";
            if(App.isAppleDevice())
            {
                sistema = "Apple iOs";
                // The delete button is visible only on Apple devices and hidden on Android.
                ButtElimina.IsVisible = true;
            }
            else
            {
                sistema = "Android";
                ButtElimina.IsVisible = false;
            }
            InfoDevice_desc.Text = sistema;
            InfoAccount_email.Text = "Email: " + GesGardarel.GetPreferences("Email");

            InfoDevice_hide.Text = "ID: " + App.GetDeviceId();

            InfoServerVersione.Text = "API version: "+ MainPage.versioneServer;
            
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog runs asynchronously on the main thread while the method returns at once;
            // returning true blocks the default back navigation, and confirming kills the current
            // process.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await this.DisplayAlert("Vuoi uscire?", "Sei sicuro che vuoi chiudere l'applicazione", "Si", "No"))
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            });
            return true;
        }

    }
}
