/*
 * Login screen for the app. The constructor hides the Shell tab and nav bars and locks
 * orientation: landscape when MainPage.isFireStick is set, portrait otherwise. InizializzaEventi
 * wires three tap handlers: two open RegistraAccountWeb in registration or password-recovery mode,
 * and one validates input, calls MainPage.ClientGlobale.Login and saves the account to
 * preferences. A successful login either returns to the previous page, when isAccessoConPush was
 * set, or goes to the Shell route ///MainPage.
 */
using System;
using System.Diagnostics;
using BellaRia.Services;
using VelleVelLib.Entita;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tutorial : ContentPage
    {
        /// <summary>
        /// Static flag shared across instances. When set, a successful login pops back instead of
        /// routing to MainPage, and is cleared first so later logins go to MainPage.
        /// </summary>
        public static bool isAccessoConPush = false;

        public Tutorial()
        {
            InitializeComponent();
            InizializzaEventi();
            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);

            if (MainPage.isFireStick)
            {
                GesGardarel.schermo.ForceLandscape();
            }
            else
            {
                GesGardarel.schermo.ForcePortrait();
            }
        }

        public void InizializzaEventi()
        {
            Errore.Text = "";

            //APRI FINESTRA REGISTRAZIONE
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // The static tipo is set before the page is constructed: 0 here, 1 for recovery.
                RegistraAccountWeb.tipo = 0;
                await Navigation.PushAsync(new RegistraAccountWeb());
            };
            LinkRegistrazione.GestureRecognizers.Add(tapGestureRecognizer);



            //APRI FINESTRA RECUPERA PSW
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                RegistraAccountWeb.tipo = 1;
                await Navigation.PushAsync(new RegistraAccountWeb());
            };
            LinkRecuperaPSW.GestureRecognizers.Add(tapGestureRecognizer);


            //CONTROLLO E ACCEDI
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                Errore.Text = "";
                var email = Email.Text;
                var password = Password.Text;

                // Null is checked before Replace, which would throw on null. The check runs on the
                // raw text, so "   " passes here and becomes empty below.
                if (email == null || email.Length == 0)
                {
                    Errore.Text = "Errore: Email non valida!";
                    return;
                }

                if (password == null || password.Length == 0)
                {
                    Errore.Text = "Errore: Password non valida!";
                    return;
                }
  
                // Spaces are stripped, so the later checks apply to the cleaned values. Example:
                // password " ab c " becomes "abc", length 3, which passes.
                email = Email.Text.Replace(" ", "");
                password = Password.Text.Replace(" ", "");

                if (!Uty.IsValidEmailAddress(email))
                {
                    Errore.Text = "Errore: Email non valida!";
                    return;
                }

                // Catches values emptied by stripping, such as password "  " becoming "" with
                // length 0.
                if (email.Length < 4 || password.Length < 3)
                {
                    Errore.Text = "Errore: Dati non validi";
                    return;
                }
                Account utente = await MainPage.ClientGlobale.Login(email, password);
                if (utente == null)
                {
                    Errore.Text = "Utente non risconosciuto!";
                    return;
                }
                // Only Stato values 0 and 2 are rejected; any other value proceeds to the saved
                // session.
                if (utente.Stato == 0)
                {

                    Errore.Text = "Utente non attivo!";
                    return;
                }
                if (utente.Stato == 2)
                {
                    Errore.Text = "Utente non autorizzato!";
                    return;
                }

                // Account id, email and hash are saved only after every check has passed.
                GesGardarel.SavePreferences("ida", utente.IDACCOUNT.ToString());
                GesGardarel.SavePreferences("Email", email);
                // The password is not kept on the device; one stored earlier is cleared.
                GesGardarel.SavePreferences("Password", "");
                GesGardarel.SavePreferences("HashAccount", utente.Hash);

                //CENTRO PUSH
                if (isAccessoConPush)
                {
                    isAccessoConPush = false;
                    await Navigation.PopAsync();
                }
                else
                {
                    await Shell.Current.GoToAsync("///MainPage");
                }
            };
            ButtSalva.GestureRecognizers.Add(tapGestureRecognizer);           
        }

        protected override bool OnBackButtonPressed()
        {
            // The confirmation runs asynchronously because this override must return
            // synchronously.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("Vuoi uscire?", "Sei sicuro che vuoi chiudere l'applicazione", "Si", "No");

                if (result)
                {
                    // Choosing "Si" ends the whole process.
                    Process.GetCurrentProcess().Kill();
                }
            });

            // Returning true consumes the back press, so the page stays open unless the user
            // confirms.
            return true;
        }

    }
}
