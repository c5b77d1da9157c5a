using System;
using System.Globalization;
using BellaRia.API;
using BellaRia.Services;
using VelleVelLib.Entita;
using Xamarin.Forms;

namespace BellaRia.Views
{
    /// <summary>
    /// The site's PayPal page for one event, amount and product, paid by the stored account. On close
    /// the on-demand catalogue reloads, so a purchase shows there.
    /// </summary>
    public class PagamentoPayPalWeb : ContentPage
    {
        public static decimal Importo;
        public static string NomeProdotto = "";

        public PagamentoPayPalWeb(EventoOnDemand evento)
        {
            BackgroundColor = App.ColorSfondoContenuto;
            Content = new WebView
            {
                Source = ApiRestClient.GetUrl("PagamentoPayPal?IDEVENTO=" + evento.IDEVENTO
                    + "&Importo=" + Importo.ToString("0.00", CultureInfo.InvariantCulture)
                    + "&NomeProdotto=" + Uri.EscapeDataString(NomeProdotto ?? "")
                    + "&ida=" + Uri.EscapeDataString(GesGardarel.GetPreferences("ida") ?? "")
                    + "&IDDEVICE=" + Uri.EscapeDataString(App.GetDeviceId()))
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OnDemandPage.RefreshaTutto();
        }
    }
}
