using BellaRia.API;
using Xamarin.Forms;

namespace BellaRia.Views
{
    /// <summary>
    /// The site's registration page (tipo 0) or password recovery page (tipo 1).
    /// </summary>
    public class RegistraAccountWeb : ContentPage
    {
        public static int tipo = 0;

        public RegistraAccountWeb()
        {
            BackgroundColor = App.ColorSfondoContenuto;
            Content = new WebView { Source = ApiRestClient.GetUrl(tipo == 1 ? "RecuperaPassword" : "Registrazione") };
        }
    }
}
