/*
 * Runs ApiRestClient and ApiBilanciamentoOld against a stub server whose data comes from Banco:
 * login, upcoming events, on-demand groups, purchases, load balancing and the offline flag. Each
 * test builds a Banco, optionally editing its data through a delegate, and may also change
 * banco.Dati between calls; the assertions show that the following calls see those changes.
 */
using System.Linq;
using System.Threading.Tasks;
using BellaRia.API;
using ServerBellaRia;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>ApiRestClient against stubs/Server: the rules that the pages rest on.</summary>
    public class ServerTests
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own client.
        /// </summary>
        readonly ApiRestClient client = new ApiRestClient();

        [Fact]
        public async Task Login_GiustaESbagliata()
        {
            // Banco is disposed when the method returns, scoping its data to this test.
            using var banco = new Banco();
            Assert.Equal("hash-anna", (await client.Login("anna@example.com", "segreta")).Hash);
            // A wrong password returns null, not an object with an empty hash.
            Assert.Null(await client.Login("anna@example.com", "altra"));
        }

        [Fact]
        public async Task ProssimiEventi_SenzaNascostiNePassatiRemoti()
        {
            using var banco = new Banco(d =>
            {
                d.EventiLive[1].Stato = 1;
                // Started 120 minutes ago and lasting 60, so it ended an hour ago: past, but
                // within a day.
                d.EventiLive.Add(new EventoLiveDati { IDEVENTO = 20, Nome = "Ieri", AvvioTraMinuti = -120, DurataMinuti = 60 });
            });
            var lista = await client.GetProssimiEventi();
            // Comparing sequences checks order too, so event 20 must come before event 1.
            Assert.Equal(new[] { 20, 1 }, lista.Select(e => e.IDEVENTO));
            Assert.True(lista[0].TimeToStart < 0 && lista[0].TimeToEnd < 0 && lista[0].IsEventoPassato);
            Assert.True(lista[1].TimeToStart > 0 && lista[1].TimeToEnd > lista[1].TimeToStart);
        }

        [Fact]
        public async Task OnDemand_PerCategoriaConLiveinfo()
        {
            // Category 2 has no events and yields no group, so only one group is returned.
            using var banco = new Banco(d => d.Categorie.Add(new Categoria(2, "Vuota")));
            var gruppo = Assert.Single(await client.GetEventiOnDemandSuddivisi());
            Assert.Equal("Spettacoli", gruppo.nomeCategoria);
            Assert.Equal(new[] { "Opera", "Balletto" }, gruppo.ListaEventiOndemand.Select(e => e.liveinfo.Nome));
        }

        [Fact]
        public async Task Acquisti_PpvETokenSoloConAcquisto()
        {
            using var banco = new Banco();
            // With no purchase recorded, both checks answer NO.
            Assert.Equal("NO", await client.isPPVAutorizzato("1", "hash-anna", "11"));
            Assert.Equal("NO", (await client.VerificaAcquistoToken(11, "tel-1")).result);
            // Changing banco.Dati mid-test is enough; the next calls see the new purchase.
            banco.Dati.Acquisti.Add(new Acquisto(1, 11, "tel-1", "tok"));
            Assert.Equal("OK", await client.isPPVAutorizzato("1", "hash-anna", "11"));
            // The purchase alone is not enough: a different hash is refused.
            Assert.Equal("NO", await client.isPPVAutorizzato("1", "hash-falso", "11"));
            // On success the stored token follows "OK;" in the result.
            Assert.Equal("OK;tok", (await client.VerificaAcquistoToken(11, "tel-1")).result);
            Assert.Equal("NO", (await client.VerificaAcquistoToken(11, "tel-2")).result);
        }

        [Fact]
        public async Task Bilanciatore_ServerMenoCaricoEHlsPerApple()
        {
            using var banco = new Banco();
            Assert.Equal("https://live2.example/live.m3u8", await ApiBilanciamentoOld.getUrlStreaming(true, false));
            // After the pick, live2 reads a load of 4.
            Assert.Equal(4, banco.Dati.ServerStreaming[1].Carico);
            // Raising live2 to 20 makes live1 the less loaded server, and the first argument false
            // gives the .mp4 address.
            banco.Dati.ServerStreaming[1].Carico = 20;
            Assert.Equal("https://live1.example/live.mp4", await ApiBilanciamentoOld.getUrlStreaming(false, false));
        }

        [Fact]
        public async Task InternetFault_SoloSeIlServerNonRisponde()
        {
            using (new Banco(spento: true))
            {
                Assert.Null(await client.GetVersionServerTest());
                // With the server off, the call returns null and the static flag is set.
                Assert.True(ApiRestClient.isInternetFault);
            }
            // The flag is static and outlives the disposed Banco, so this part checks that a
            // successful call clears it.
            using var banco = new Banco();
            Assert.Equal("9.9.9", await client.GetVersionServerTest());
            Assert.False(ApiRestClient.isInternetFault);
        }
    }
}
