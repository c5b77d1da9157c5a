/*
 * Builds the sign-in screen: the constructor loads the layout, binds a LoginViewModel and attaches
 * tap handlers to three labels. Two taps open RegistraAccountWeb after setting its static tipo (1
 * for LinkRecuperaPSW, 0 for LinkRegistrati), so that value is set before each push. The third tap
 * checks the inputs, calls MainPage.ClientGlobale.Login, saves the account data to preferences and
 * pops back. The static isFromTrailer is read on success; when it is set, it is reset and
 * SchedaTrailer.Chiudi is raised.
 */
using System;
using BellaRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BellaRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Static, so it outlives any one LoginPage instance; it is cleared on a successful login,
        /// so a later login does not set Chiudi again.
        /// </summary>
        public static bool isFromTrailer = false;
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel();
            InizializzaEventi();
        }

        public void InizializzaEventi()
        {
            // Clears any text left in the error label before the handlers are attached.
            Errore.Text = "";
            TapGestureRecognizer gesturerecognizer = new TapGestureRecognizer();
            gesturerecognizer.Tapped += async (s, e) =>
            {
                RegistraAccountWeb.tipo = 1;
                await Navigation.PushAsync(new RegistraAccountWeb());
            };
            LinkRecuperaPSW.GestureRecognizers.Add(gesturerecognizer);
            gesturerecognizer = new TapGestureRecognizer();
            gesturerecognizer.Tapped += async (s, e) =>
            {
                RegistraAccountWeb.tipo = 0;
                await Navigation.PushAsync(new RegistraAccountWeb());
            };
            LinkRegistrati.GestureRecognizers.Add(gesturerecognizer);


            gesturerecognizer = new TapGestureRecognizer();
            gesturerecognizer.Tapped += async (s, e) =>
            {
                Errore.Text = "";
                string emailValue = Email.Text;
                string passwordValue = Password.Text;
                // The empty checks run on the raw text before spaces are stripped, so a field of
                // only spaces passes here and reaches the email check as an empty string.
                if (emailValue == null || emailValue.Length == 0)
                {
                    Errore.Text = "Errore: Email non valida!";
                    return;
                }
                if (passwordValue == null || passwordValue.Length == 0)
                {
                    Errore.Text = "Errore: Password non valida!";
                    return;
                }

                emailValue = Email.Text.Replace(" ", "");
                passwordValue = Password.Text.Replace(" ", "");

                if (!Services.Uty.IsValidEmailAddress(emailValue))
                {
                    Errore.Text = "Errore: Email non valida!";
                    return;
                }

                VelleVelLib.Entita.Account account = await MainPage.ClientGlobale.Login(emailValue, passwordValue);

                // A null account means the credentials were not recognised, and nothing is saved.
                if (account == null)
                {
                    Errore.Text = "Utente non risconosciuto!";
                    return;
                }
                // Stato 0 and 2 each stop with their own message; any other value goes on to save
                // the preferences.
                if (account.Stato == 0)
                {
                    Errore.Text = "Utente non attivo!";
                    return;
                }

                if (account.Stato == 2)
                {
                    Errore.Text = "Utente non autorizzato!";
                    return;
                }

                Services.GesGardarel.SavePreferences("ida", account.IDACCOUNT.ToString());
                Services.GesGardarel.SavePreferences("Email", emailValue);
                // The password is not kept on the device; one stored earlier is cleared.
                Services.GesGardarel.SavePreferences("Password", "");
                Services.GesGardarel.SavePreferences("HashAccount", account.Hash);

                // The flag is reset before Chiudi is raised, so it applies to one login only.
                if (isFromTrailer)
                {
                    isFromTrailer = false;
                    SchedaTrailer.Chiudi = true;
                }

                await Navigation.PopAsync();
            };
            ButtSalva.GestureRecognizers.Add(gesturerecognizer);
        }


        /// <summary>
        /// Returning true stops the default back navigation; the confirmation dialog runs on the
        /// main thread and, on "Si", ends the process.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                bool result = await base.DisplayAlert("Vuoi uscire?", "Sei sicuro che vuoi chiudere l'applicazione", "Si", "No");
                if (result == true)
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            });
            return true;
        }
    }
}
