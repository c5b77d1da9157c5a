/*
 * Builds the on-demand catalogue page. When the page is first shown, or after a refresh request,
 * it fetches event categories in the background. For each category it adds a title label and a
 * horizontal scroll strip to ListaEventiOndemand. CaricaEventiSuScroll fills each strip with
 * tappable cards and looks up a tariff and purchase status for priced events. A card's tap handler
 * opens either the playback page or the trailer page, and UI changes made from background work are
 * posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using BellaRia.API.Entita;
using BellaRia.Services;
using VelleVelLib.Entita;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace BellaRia.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class OnDemandPage : ContentPage {
    /// <summary>
    /// Starts true so the first OnAppearing loads. It becomes false once the fetch returns, even
    /// with no categories. If the fetch throws before that, it stays true and the next appearance
    /// retries.
    /// </summary>
    private bool IsListaEmpty = true;
    /// <summary>
    /// Static so other code can request a reload through RefreshaTutto without a page reference.
    /// The next OnAppearing reads and clears it.
    /// </summary>
    public static bool Refresh = false;
    private bool HeaderAdded = false;

    /// <summary>
    /// Each constructor call overwrites this, so it points at the most recently created instance.
    /// </summary>
    public static OnDemandPage CurrentOnDemandPage;

    public OnDemandPage() {
      InitializeComponent();
      Shell.SetNavBarIsVisible(this, false);
      GesGardarel.schermo.ForcePortrait();
      CurrentOnDemandPage = this;
      this.BackgroundColor = App.ColorSfondoContenuto;
    }

    protected override void OnAppearing() {
      base.OnAppearing();
      GesGardarel.schermo.ForcePortrait();
      NavigationPage.SetHasNavigationBar(this, false);


      // Loading runs only on the first appearance, after a fetch that threw early, or after
      // RefreshaTutto. Any other appearance keeps the cards already shown.
      if (IsListaEmpty || Refresh) {
        Loader.IsRunning = true;
        if (Refresh) {
          Refresh = false;
          IsListaEmpty = true;
          // The clear is queued from the UI thread before the background task starts, so it runs
          // ahead of every row the fetch posts later.
          Device.BeginInvokeOnMainThread(() => {
            ListaEventiOndemand.Children.Clear();
          });
        }

        // The fetch and row building run off the UI thread. An exception stops any further
        // categories from being added, and the loader is still hidden afterwards.
        Task.Run(async () => {
          try {
            List<ListaEventiOndemandSuddivisi> listaEventi = await MainPage.ClientGlobale.GetEventiOnDemandSuddivisi();

            IsListaEmpty = false;
            if (listaEventi != null && listaEventi.Count > 0) {
              foreach (ListaEventiOndemandSuddivisi item in listaEventi) {
                // The margin unit is one twenty-fourth of the screen width. For example, a width
                // of 360 gives 15, so the label gets 15 on the left, right and bottom, and 5 on
                // top.
                double mMarDefault = MainPage.ScreenWidth / 24;

                Label LabEventiPiuVisti = new Label {
                  Text = item.nomeCategoria,
                  FontSize = Uty.FontMedio(),
                  TextColor = Color.White,
                  Margin = new Thickness(mMarDefault, mMarDefault / 3, mMarDefault, mMarDefault),
                  VerticalTextAlignment = TextAlignment.Center,
                };
                ScrollView ScrollPiuVisti = new ScrollView { Orientation = ScrollOrientation.Horizontal, Margin = new Thickness(mMarDefault / 3, 0, 0, 0), BackgroundColor = Color.FromHex("212121") };

                // Not awaited, so the loop moves on at once. Rows are added in category order, but
                // each strip's cards arrive when its own tariff lookups finish.
                _ = CaricaEventiSuScroll(item.ListaEventiOndemand, LabEventiPiuVisti, ScrollPiuVisti);

                Device.BeginInvokeOnMainThread(() => {
                  ListaEventiOndemand.Children.Add(LabEventiPiuVisti);
                  ListaEventiOndemand.Children.Add(ScrollPiuVisti);
                });
              }
            }
          } catch (Exception) {
          }

          Device.BeginInvokeOnMainThread(() => {
            Loader.IsRunning = false;
          });
        });

      }
    }

    protected override void OnDisappearing() {
      base.OnDisappearing();
    }
    public static void RefreshaTutto() {
      Refresh = true;
    }

    /// <summary>
    /// Adds one card for each event that is available and not hidden to a horizontal stack, then
    /// sets that stack as the strip's content. Priced events await two service calls each, so cards
    /// are built one after another. A null or empty list leaves the scroll view without content.
    /// </summary>
    protected async Task CaricaEventiSuScroll(List<EventoOnDemand> list, Label LabEventiPiuVisti, ScrollView ScrollPiuVisti) {
      double mLeft = MainPage.ScreenWidth / 24;
      StackLayout sOrizz = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.FromHex("212121") };

      if (list != null && list.Count > 0) {
        foreach (EventoOnDemand item in list) {
          if (item.IsDisponibile && item.IsNascosto == false) {
            // Card sizes come from the screen width. At 360 the card is 225 wide and about 194.6
            // tall, and its cover image is 150 tall.
            var sl = new StackLayout {
              Orientation = StackOrientation.Vertical,
              WidthRequest = MainPage.ScreenWidth / 1.6f,
              HeightRequest = MainPage.ScreenWidth / 1.85f,
              BackgroundColor = Color.Black,
            };
            var webImage = new Image() {
              Source = new UriImageSource { Uri = API.ApiRestClient.GetUri(item.liveinfo.CopertinaUrl), CachingEnabled = true, CacheValidity = TimeSpan.FromDays(30) },
              HeightRequest = MainPage.ScreenWidth / 2.4f,
              WidthRequest = MainPage.ScreenWidth / 1.6f,
              Aspect = Aspect.AspectFit,
            };

            // One row, ScreenHeight/15 tall, split in star proportions of 65, 12 and 23 between
            // the title, the cart icon and the price.
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(MainPage.ScreenHeight / 15, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.12, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.23, GridUnitType.Star) });

            Label LabelTitoloProgramma = new Label { Text = item.liveinfo.Nome, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(mLeft / 3, 0, 0, 0), FontSize = Uty.FontPiccolo() };
            grid.Children.Add(LabelTitoloProgramma, 0, 0);

            Label LabelCosto = new Label { Text = "", TextColor = Color.White, LineBreakMode = LineBreakMode.NoWrap, FontSize = Uty.FontPiccolo(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, mLeft / 5) };
            Image imgCarrello = new Image { Source = "buy.png", VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, HeightRequest = MainPage.ScreenHeight / 30, HorizontalOptions = LayoutOptions.End, IsVisible = false };

            // Events without a positive tariff id skip both lookups and keep the black background,
            // so a tap opens them directly.
            if (item.IDTARIFFA > 0) {
              var tariffaInfo = await MainPage.ClientGlobale.GetTariffa(item.IDTARIFFA);
              string isAcquistatoPPV = await MainPage.ClientGlobale.isPPVAutorizzato( GesGardarel.GetPreferences("ida"), GesGardarel.GetPreferences("HashAccount"), item.IDEVENTO.ToString());
              
              if (tariffaInfo != null) {
                // The price is shown with two decimals, e.g. 4.5 becomes "4.50 €".
                LabelCosto.Text = String.Format("{0:0.00} €", tariffaInfo.Importo);
                imgCarrello.IsVisible = true;
                // This colour marks a priced card that has not been bought. The tap handler
                // compares against exactly this value to choose the purchase flow.
                sl.BackgroundColor = Color.FromRgb(0, 0, 1);
              }
              // A purchase result of "OK" replaces the price with "Acquistato" and resets the
              // colour to black, so a bought event opens like a free one.
              if (isAcquistatoPPV == "OK") {
                LabelCosto.Text = "Acquistato";
                LabelCosto.TextColor = Color.FromRgb(122, 122, 122);
                LabelCosto.FontSize = Uty.FontMicro();
                imgCarrello.Source = "buy_ok.png";
                sl.BackgroundColor = Color.FromRgb(0, 0, 0);
                imgCarrello.IsVisible = false;
              }
            }

            grid.Children.Add(imgCarrello, 1, 0);
            grid.Children.Add(LabelCosto, 2, 0);

            sl.Children.Add(webImage);
            sl.Children.Add(grid);
            var cardsTap = new TapGestureRecognizer();
            cardsTap.Tapped += async (s, e) => {
              //controllo che il "carrello" sia visibile, se lo è allora il contenuto è a pagamento e devo mostrare la pagina della scheda 

              if ((s as StackLayout).BackgroundColor == Color.FromRgb(0, 0, 1)) {
                if (item.IDTARIFFA > 0) {
                  // controllo se la visione è a pagamento se si faccio il controllo sull'autorizzazione: 
                  if (await MainPage.ClientGlobale.isPPVAutorizzato( GesGardarel.GetPreferences("ida"), GesGardarel.GetPreferences("HashAccount"), item.IDEVENTO.ToString()) == "OK") {
                    //incremento la visualizzazione:
                    await MainPage.ClientGlobale.IncrementaVisualizzazione(item.IDEVENTO);
                    await Navigation.PushAsync(new OnDemandEventoPage(item));
                  } else {
                    //controlliamo che la tariffa non sia nulla
                    var tariffa = await MainPage.ClientGlobale.GetTariffa(item.IDTARIFFA);
                    // If the tariff lookup now returns null, the tap does nothing.
                    if (tariffa != null) {
                      // These static fields on SchedaTrailer are set before its page is
                      // constructed. They carry the card's cover, event id and displayed price
                      // text.
                      SchedaTrailer.ImmagineCopertina = webImage.Source;
                      SchedaTrailer.IDEVENTO = item.IDEVENTO;
                      SchedaTrailer.PrezzoLab = LabelCosto.Text;
                      await Navigation.PushAsync(new SchedaTrailer(item));
                    }
                  }
                }
              } else {
                //incremento la visualizzazione:
                await MainPage.ClientGlobale.IncrementaVisualizzazione(item.IDEVENTO);
                await Navigation.PushAsync(new OnDemandEventoPage(item));
              }
            };
            sl.GestureRecognizers.Add(cardsTap);

            Device.BeginInvokeOnMainThread(() => {
              sOrizz.Children.Add(sl);
            });
          }
        }

        // Every card add above was posted earlier, so those queued adds run before this
        // assignment.
        Device.BeginInvokeOnMainThread(() => {
          ScrollPiuVisti.Content = sOrizz;
        });
      }
    }

    protected override bool OnBackButtonPressed() {
      // Returning true consumes the back press. The process ends only if the user answers "Si";
      // otherwise the page stays.
      Device.BeginInvokeOnMainThread(async () => {
        if (await DisplayAlert("Vuoi uscire?", "Sei sicuro che vuoi chiudere l'applicazione", "Si", "No")) {
          Process.GetCurrentProcess().Kill();
        }
      });
      return true;
    }
  }
}
