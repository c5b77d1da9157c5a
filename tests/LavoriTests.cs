/*
 * Drives the app end to end. Each test builds a Banco, sometimes editing the sample data first,
 * and starts the app with or without Anna's stored login. It then feeds text commands such as
 * "tap", "type", "back", "si" and "no", and checks the screen text that comes back; its first line
 * names the page ("== Page") and alerts start with "! ". Some tests also read or change
 * banco.Dati, the running server's data, to see the effect of a call or to change what the next
 * call answers.
 */
using System.Linq;
using ServerBellaRia;
using Xamarin.Essentials;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>Each of the jobs, through App on the phone stand-in against stubs/Server.</summary>
    public class LavoriTests
    {
        [Fact]
        public void HomeConEventoInEvidenzaEProssimi()
        {
            using var banco = new Banco();
            var s = banco.Avvia(Banco.Anna);
            // Read from the server's data because DataEvento was set from the clock when the
            // server started.
            var prima = banco.Dati.EventiLive[0];
            Assert.StartsWith("== MainPage", s);
            Assert.Contains($"Prima\nimg day.png\n{prima.DataEvento:d MMMM HH:mm}\nSottotitolo prima\n", s);
            // The start is 30 minutes after Server.Crea and GetProssimiEventi floors the minutes
            // left, so a few seconds later 29.9 gives 29; the pattern also accepts 28 for a slow
            // run.
            Assert.Matches("inizio tra 2[89] min", s);
            Assert.Contains("Prossimi eventi Live\nimg http://127.0.0.1", s);
            // Event 2 starts 2880 minutes, two days, after the same moment, so its short date is
            // event 1's date plus two days.
            Assert.Contains("Seconda\nimg day.png\n" + prima.DataEvento.AddDays(2).ToString("d MMM").ToUpper(), s);
            // With two upcoming events the home has no on-demand section; the next test shows it
            // once only one is left.
            Assert.DoesNotContain("ONDEMAND", s);
            Assert.Contains("analytics: MyEventHere", s);
        }

        [Fact]
        public void HomeConUnoONessunEvento()
        {
            // RemoveAt(1) drops Seconda, leaving one upcoming event and the two past ones.
            using (var banco = new Banco(d => d.EventiLive.RemoveAt(1)))
            {
                var s = banco.Avvia(Banco.Anna);
                Assert.Contains("ONDEMAND Spettacoli", s);
                Assert.DoesNotContain("Prossimi eventi Live", s);
            }
            // RemoveRange(0, 2) drops both upcoming events, so only events 10 and 11, days in the
            // past, remain.
            using (var banco = new Banco(d => d.EventiLive.RemoveRange(0, 2)))
            {
                var s = banco.Avvia(Banco.Anna);
                Assert.Contains("img nessunevento.png", s);
                Assert.DoesNotContain("img day.png", s);
                Assert.Contains("ONDEMAND Spettacoli", s);
            }
        }

        [Fact]
        public void ErroreSenzaServer()
        {
            // No server runs, but ApiRestClient still points at the bench's port.
            using var banco = new Banco(spento: true);
            // Start-up shows no error; the message appears only after switching tabs.
            Assert.DoesNotContain("Errore:", banco.Avvia(Banco.Anna));
            Assert.Contains("Errore: verificare la connessione internet", banco.Esegui("tap On Demand", "tap Home"));
        }

        [Fact]
        public void PrimoAvvioSenzaAccountPortaAlTutorial()
        {
            using var banco = new Banco();
            // No stored login and no account lists this device (account 1 has "altro"), so the app
            // shows the update alert; "si" leads to the tutorial.
            Assert.Contains("! Aggiornamento: Per poter ripristinare i tuoi acquisti", banco.Avvia());
            Assert.StartsWith("== Tutorial", banco.Esegui("si"));
        }

        [Fact]
        public void PrimoAvvioConAccountDelDispositivo()
        {
            // This machine's id in IDDEVICE2 lets getListaAccount find account 1, whose email the
            // app then stores without showing the alert.
            using var banco = new Banco(d => d.Account[0].IDDEVICE2 = Banco.IdDevice);
            Assert.DoesNotContain("! Aggiornamento", banco.Avvia());
            Assert.Equal("anna@example.com", Preferences.Get("Email", null));
        }

        [Fact]
        public void DebugConSetteTocchiSulLogo()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            // Six logo taps leave the cover of an event 30 minutes away inert; the seventh, sent
            // in a later Esegui, makes it open the live page, so the count survives between calls.
            var tocchi = Enumerable.Repeat("tap LogoGardarel", 6).ToArray();
            Assert.StartsWith("== MainPage", banco.Esegui(tocchi.Append("tap CopertinaEventoLive").ToArray()));
            Assert.StartsWith("== LiveFullScreenPage", banco.Esegui("tap LogoGardarel", "tap CopertinaEventoLive"));
        }

        [Fact]
        public void SchedaEvento()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap Prima");
            Assert.StartsWith("== SchedaEvento", s);
            Assert.Contains($"Prima\nimg day.png\n{banco.Dati.EventiLive[0].DataEvento:d MMMM HH:mm}\n", s);
            Assert.Contains("Testo prima\nTrailer\nimg http://127.0.0.1", s);
            // Event 1 has trailer video 106 (TipoVideo 0); event 2 has no video, so its page shows
            // no trailer.
            Assert.DoesNotContain("Trailer", banco.Esegui("back", "tap Seconda"));
        }

        [Fact]
        public void Diretta()
        {
            // Started ten minutes ago, so the app opens the live player, in landscape, as soon as
            // it starts.
            using var banco = new Banco(d => d.EventiLive[0].AvvioTraMinuti = -10);
            var s = banco.Avvia(Banco.Anna);
            Assert.StartsWith("== LiveFullScreenPage (orizzontale)", s);
            // getUrlStreaming takes the least loaded server, live2 at 3 against 9, and answers
            // with the mp4 Url when isApple is false, as on this Android bench.
            Assert.Contains("video https://live2.example/live.mp4 [Playing]", s);
            // With one loopback client GetUtentiOnline counts 1 viewer, and the sample sets
            // Moltiplicatore to 2.
            Assert.Contains("\n2 \n", banco.Esegui("tap OverlayView"));
            Assert.DoesNotContain("\n2 \n", banco.Esegui("attendi 3.5"));
            Assert.Contains("\n2 \n", banco.Esegui("tap ButZoom"));
            Assert.DoesNotContain("\n2 \n", banco.Esegui("tap ButZoom"));
            Assert.StartsWith("== MainPage", banco.Esegui("back"));
        }

        [Fact]
        public void Catalogo()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap On Demand");
            // The names shown match the live events with the same IDEVENTO, which
            // GetEventiOnDemandSuddivisi attaches as liveinfo.
            Assert.Contains("Spettacoli\nimg http://127.0.0.1", s);
            Assert.Contains("Opera\nimg http://127.0.0.1", s);
            // Balletto is priced through tariff 1, so 4.5 appears with two decimals.
            Assert.Contains("Balletto\nimg buy.png\n4.50 €\n", s);
            // Not bought, Balletto opens its trailer page; Opera, with no tariff, opens the event
            // page.
            Assert.StartsWith("== SchedaTrailer", banco.Esegui("tap Balletto"));
            Assert.StartsWith("== OnDemandEventoPage", banco.Esegui("back", "tap Opera"));
            // Opening Opera called IncrementaVisualizzazione, taking event 10 from 7 to 8 views.
            Assert.Equal(8, banco.Dati.EventiOnDemand[0].nVisualizzazioni);
        }

        [Fact]
        public void CatalogoConTariffaMancanteEEventoSenzaDatiLive()
        {
            // Tariff 2 does not exist, so GetTariffa answers null for Balletto; event 12 has a
            // category but no live event, so its liveinfo stays null.
            using var banco = new Banco(d =>
            {
                d.EventiLive.RemoveAt(1);
                d.EventiOnDemand[1].IDTARIFFA = 2;
                d.Categorie.Add(new Categoria(2, "Concerti"));
                d.EventiOnDemand.Add(new VelleVelLib.Entita.EventoOnDemand { IDEVENTO = 12, IDCATEGORIA = 2 });
            });
            // Only the text after the on-demand heading is checked: with Seconda removed, the
            // home's on-demand list begins with Opera.
            Assert.Contains("\nOpera\nimg http://127.0.0.1:", banco.Avvia(Banco.Anna).Split("ONDEMAND Spettacoli")[1]);
            // Balletto is followed directly by the next category, with no price line.
            Assert.Contains("\nBalletto\nConcerti\n", banco.Esegui("tap On Demand"));
        }

        [Fact]
        public void VideoDiUnEventoAcquistatoConToken()
        {
            // A purchase for account 1, event 11 and this device with token "tok", so
            // VerificaAcquistoToken answers "OK;tok".
            using var banco = new Banco(d => d.Acquisti.Add(new Acquisto(1, 11, Banco.IdDevice, "tok")));
            banco.Avvia(Banco.Anna);
            Assert.Contains("Balletto\nAcquistato\n", banco.Esegui("tap On Demand"));
            var s = banco.Esegui("tap Balletto");
            Assert.StartsWith("== OnDemandEventoPage", s);
            Assert.Contains("VIDEO\nimg http://127.0.0.1", s);
            // The player address carries the id of video 102 and the token, not the video's stored
            // relative address.
            Assert.Contains("video https://www.videoportal.example/getOndemandApple.ashx?IDVIDEO=102&HASH=tok [Playing]", banco.Esegui("tap Balletto intero"));
            // Event 11 started with no views, so opening it gives 1.
            Assert.Equal(1, banco.Dati.EventiOnDemand[1].nVisualizzazioni);
        }

        [Fact]
        public void PlayerOnDemandConPubblicita()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap On Demand", "tap Opera");
            // GetVideoOnDemand orders by OrderNum, so Primo atto (1) precedes Secondo atto (2)
            // though it comes later in the data.
            Assert.True(s.IndexOf("Primo atto") < s.IndexOf("Secondo atto"));
            // Video 105, with Stato 4 in the sample, must not be listed.
            Assert.DoesNotContain("Nascosto", s);
            s = banco.Esegui("tap Primo atto");
            Assert.StartsWith("== VideoFullScreenPage_Ondemand (orizzontale)", s);
            // Primo atto has a VideoUrlADV, so the spot plays first, without controls; the server
            // turns a null VideoUrlADV into "".
            Assert.Contains("video https://media.example/spot.mp4 [Playing] senza controlli", s);
            s = banco.Esegui("fine", "tap OverlayView");
            // After "fine" on the spot and a tap on the overlay, the act itself plays.
            Assert.Contains("video https://media.example/atto1.mp4 [Playing]\n", s);
            Assert.Contains("\n7\n", s);
            Assert.StartsWith("== OnDemandEventoPage (verticale)", banco.Esegui("back"));
        }

        [Fact]
        public void SchedaTrailerSenzaLogin()
        {
            using var banco = new Banco();
            banco.Avvia();
            // "no" answers the first-run alert and leaves the user logged out.
            var s = banco.Esegui("no", "tap On Demand", "tap Balletto");
            Assert.Contains("video https://media.example/trailer.mp4 [Playing]", s);
            // LingueDisponibili "it,en" gives one flag image per language, in order.
            Assert.Contains("Balletto\nTesto balletto\nimg buygrande.png\n4.50 €\nAudio disponibile in:\nimg it.png\nimg en.png\n", s);
            // With no login, Compra leads to the login form.
            Assert.StartsWith("== LoginPage", banco.Esegui("tap Compra"));
        }

        [Fact]
        public void AcquistoInCorsoOGiaFatto()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var p = banco.Esegui("tap On Demand", "tap Balletto", "tap Compra");
            Assert.StartsWith("== PagamentoPayPalWeb", p);
            // Pressing Compra again with no purchase on the server gives the "in corso" alert.
            Assert.Contains("! Acquisto in corso...", banco.Esegui("back", "tap Compra"));
            // Added straight to the live data; the row matches isPPVAutorizzato for account 1,
            // "hash-anna" and event 11, though its empty device id cannot match
            // VerificaAcquistoToken.
            banco.Dati.Acquisti.Add(new Acquisto(1, 11, "", ""));
            // "no" answers the pending alert; the next Compra then raises none.
            var s = banco.Esegui("no", "tap Compra");
            Assert.StartsWith("== SchedaTrailer", s);
            Assert.DoesNotContain("!", s);
        }

        [Fact]
        public void PagamentoERicaricaDelCatalogo()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap On Demand", "tap Balletto", "tap Compra");
            // Importo is tariff 1 with two decimals; the port is read back from
            // ApiRestClient.Indirizzo because the bench picks it at random.
            Assert.Contains($"web http://127.0.0.1:{new System.Uri(BellaRia.API.ApiRestClient.Indirizzo).Port}/PagamentoPayPal?IDEVENTO=11&Importo=4.50&NomeProdotto=Balletto&ida=1&IDDEVICE={Banco.IdDevice}", s);
            banco.Dati.Acquisti.Add(new Acquisto(1, 11, Banco.IdDevice, "tok"));
            Assert.StartsWith("== SchedaTrailer", banco.Esegui("back"));
            // Returning to the catalog shows Balletto as bought, so the catalog was asked again
            // after the row was added.
            Assert.Contains("Balletto\nAcquistato\n", banco.Esegui("back"));
        }

        [Fact]
        public void LoginDallaSchedaTrailer()
        {
            using var banco = new Banco();
            banco.Avvia();
            banco.Esegui("no", "tap On Demand", "tap Balletto", "tap Compra", "type Email anna@example.com", "type Password segreta");
            // A login started from the trailer page lands on the on-demand tab.
            Assert.StartsWith("== OnDemandPage", banco.Esegui("tap Esegui Accesso"));
            // ida, email and hash are account 1's; the password is stored empty.
            Assert.Equal(("1", "anna@example.com", "", "hash-anna"),
                (Preferences.Get("ida", null), Preferences.Get("Email", null), Preferences.Get("Password", null), Preferences.Get("HashAccount", null)));
        }

        [Fact]
        public void MessaggiDiLoginEDelTutorial()
        {
            using var banco = new Banco();
            banco.Avvia();
            // Order matters: an empty email fails first, an empty password is reported before the
            // malformed email "anna", an unknown email and a wrong password give the same message,
            // and Stato 0 and 2 give "non attivo" and "non autorizzato".
            var casi = new[]
            {
                ("", "", "Errore: Email non valida!"),
                ("anna", "", "Errore: Password non valida!"),
                ("anna", "segreta", "Errore: Email non valida!"),
                ("nessuno@example.com", "segreta", "Utente non risconosciuto!"),
                ("anna@example.com", "sbagliata", "Utente non risconosciuto!"),
                ("inattivo@example.com", "segreta", "Utente non attivo!"),
                ("bloccato@example.com", "segreta", "Utente non autorizzato!"),
            };
            foreach (var pagina in new[] { "Tutorial", "LoginPage" })
            {
                // The tutorial is reached by "si"; the login page by a correct login from the
                // tutorial after its cases, then Impostazioni and another user.
                if (pagina == "Tutorial")
                    banco.Esegui("si");
                else
                    banco.Esegui("type Email anna@example.com", "type Password segreta", "tap Esegui Accesso", "tap Impostazioni", "tap Accedi con un altro utente");
                foreach (var (email, password, messaggio) in casi)
                {
                    // Both fields are typed each time, so nothing carries over from the previous
                    // case.
                    var s = banco.Esegui($"type Email {email}", $"type Password {password}", "tap Esegui Accesso");
                    Assert.StartsWith("== " + pagina, s);
                    Assert.Contains("\n" + messaggio + "\n", s);
                }
            }
        }

        [Fact]
        public void RegistrazioneERecuperoPassword()
        {
            using var banco = new Banco();
            banco.Avvia();
            Assert.Contains("web " + BellaRia.API.ApiRestClient.Indirizzo + "Registrazione", banco.Esegui("si", "tap Registrati ora"));
            Assert.Contains("web " + BellaRia.API.ApiRestClient.Indirizzo + "RecuperaPassword", banco.Esegui("back", "tap Recuperala qui"));
        }

        [Fact]
        public void AccessoDalTutorial()
        {
            using var banco = new Banco();
            banco.Avvia();
            // A two-character password is refused with "Dati non validi" and the form stays.
            Assert.Contains("\nErrore: Dati non validi\n", banco.Esegui("si", "type Email anna@example.com", "type Password ab", "tap Esegui Accesso"));
            Assert.StartsWith("== MainPage", banco.Esegui("type Password segreta", "tap Esegui Accesso"));
            Assert.Equal(("hash-anna", ""), (Preferences.Get("HashAccount", null), Preferences.Get("Password", null)));
        }

        [Fact]
        public void Impostazioni()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap Impostazioni");
            // "Android" because this bench was built without ios.
            Assert.Contains("Versione app: 1.0.0\nNumero build: 0\n", s);
            Assert.Contains("VelleVel\nSviluppata da Studio Esempio", s);
            Assert.Contains("Informazioni device\nAndroid\nEmail: anna@example.com\n", s);
            // The API version is the sample's Versione, from GetVersionServerTest.
            Assert.Contains("API version: 9.9.9\n", s);
            Assert.DoesNotContain("Elimina Account", s);
            // Six taps leave the id hidden; the seventh, in a later call, shows this machine's id.
            Assert.DoesNotContain("ID: ", banco.Esegui(Enumerable.Repeat("tap Informazioni device", 6).ToArray()));
            Assert.Contains("ID: " + Banco.IdDevice, banco.Esegui("tap Informazioni device"));
            Assert.Contains("apre: https://play.google.com/store/apps/details?id=APP_PACKAGE_ID", banco.Esegui("tap frecciadx.png"));
            Assert.StartsWith("== LoginPage", banco.Esegui("tap Accedi con un altro utente"));
        }

        [Fact]
        public void EliminaAccountSuApple()
        {
            using var banco = new Banco(ios: true);
            banco.Avvia(Banco.Anna);
            var s = banco.Esegui("tap Impostazioni");
            // With ios the device line reads "Apple iOs" and Elimina Account appears.
            Assert.Contains("Apple iOs", s);
            Assert.Contains("! Attenzione", banco.Esegui("tap Elimina Account"));
            // Confirming calls EliminaAccount with ida 1 and "hash-anna", which removes the
            // account from the server's data.
            banco.Esegui("si");
            Assert.DoesNotContain(banco.Dati.Account, a => a.IDACCOUNT == 1);
            // The stored email and hash become empty strings, not missing keys.
            Assert.Equal(("", ""), (Preferences.Get("Email", null), Preferences.Get("HashAccount", null)));
        }

        [Fact]
        public void IndietroSullaRadiceChiedeSeUscire()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            // Back on each tab's root asks whether to quit; "no" must leave that page with no
            // alert.
            foreach (var (scheda, pagina) in new[] { ("Home", "MainPage"), ("On Demand", "OnDemandPage"), ("Impostazioni", "Impostazioni") })
            {
                Assert.Contains("! Vuoi uscire?: Sei sicuro che vuoi chiudere l'applicazione (Si / No)", banco.Esegui("tap " + scheda, "back"));
                var s = banco.Esegui("no");
                Assert.StartsWith("== " + pagina, s);
                Assert.DoesNotContain("! ", s);
            }
        }

        [Fact]
        public void TestPlayer()
        {
            using var banco = new Banco();
            banco.Avvia(Banco.Anna);
            // Pushed through the main-thread queue; Schermata then waits until the app is idle
            // before reading the screen.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Views.TestPlayer()));
            Assert.StartsWith("== TestPlayer (orizzontale)", banco.Schermata());
            Assert.True(DeviceDisplay.KeepScreenOn);
        }

        [Fact]
        public void Home_ContoAllaRovesciaEFineEvento()
        {
            // One minute ahead shows "sta per iniziare" instead of a countdown.
            using (var banco = new Banco(d => d.EventiLive[0].AvvioTraMinuti = 1))
                Assert.Contains("\nsta per iniziare\n", banco.Avvia(Banco.Anna));
            // Two hours after a start with DurataMinuti 60, the home thanks the viewer and drops
            // the subtitle.
            using (var banco = new Banco(d => d.EventiLive[0].AvvioTraMinuti = -120))
            {
                var s = banco.Avvia(Banco.Anna);
                Assert.Contains("Prima\nGrazie per la visione\n", s);
                Assert.DoesNotContain("Sottotitolo prima", s);
            }
        }
    }
}
