using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BellaRia.API.Entita;
using BellaRia.Models;
using Newtonsoft.Json;
using VelleVelLib.Entita;
using VelleVelLib.Response;

namespace BellaRia.API
{
    /// <summary>
    /// Client of the app's web API: each call is GET {Indirizzo}api/{method}?{parameters}, answered in
    /// JSON. A call that cannot reach the server sets isInternetFault and returns the type's default.
    /// </summary>
    public class ApiRestClient
    {
        /// <summary>
        /// The server's base address; the start may point it elsewhere.
        /// </summary>
        public static string Indirizzo = "https://www.videoportal.example/";

        /// <summary>
        /// True after a call that could not reach the server, false after one that did.
        /// </summary>
        public static bool isInternetFault = false;

        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// A relative path is made absolute on Indirizzo; an absolute address stays as it is.
        /// </summary>
        public static Uri GetUri(string url)
        {
            return new Uri(new Uri(Indirizzo), url ?? "");
        }

        public static string GetUrl(string url)
        {
            return GetUri(url).AbsoluteUri;
        }

        internal static async Task<T> Chiama<T>(string metodo, params (string nome, object valore)[] parametri)
        {
            string query = "";
            foreach (var (nome, valore) in parametri)
                query += (query.Length == 0 ? "?" : "&") + nome + "=" + Uri.EscapeDataString(Convert.ToString(valore) ?? "");
            HttpResponseMessage risposta;
            try
            {
                risposta = await http.GetAsync(GetUri("api/" + metodo + query)).ConfigureAwait(false);
            }
            catch (Exception)
            {
                isInternetFault = true;
                return default;
            }
            isInternetFault = false;
            if (!risposta.IsSuccessStatusCode)
                return default;
            return JsonConvert.DeserializeObject<T>(await risposta.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        public Task<Account> Login(string email, string password) => Chiama<Account>("Login", ("email", email), ("password", password));

        public Task<List<Account>> getListaAccount(string deviceId) => Chiama<List<Account>>("getListaAccount", ("deviceId", deviceId));

        public Task<string> GetVersionServerTest() => Chiama<string>("GetVersionServerTest");

        public Task<List<EventoLive>> GetProssimiEventi() => Chiama<List<EventoLive>>("GetProssimiEventi");

        public Task<float> GetMoltiplicatore() => Chiama<float>("GetMoltiplicatore");

        public Task<Tariffa> GetTariffa(int idtariffa) => Chiama<Tariffa>("GetTariffa", ("id", idtariffa));

        /// <summary>
        /// "OK" when the account (id and hash) has bought the event.
        /// </summary>
        public Task<string> isPPVAutorizzato(string ida, string hash, string idevento) => Chiama<string>("isPPVAutorizzato", ("ida", ida), ("hash", hash), ("idevento", idevento));

        public Task IncrementaVisualizzazione(int idevento) => Chiama<object>("IncrementaVisualizzazione", ("idevento", idevento));

        public Task<List<ListaEventiOndemandSuddivisi>> GetEventiOnDemandSuddivisi() => Chiama<List<ListaEventiOndemandSuddivisi>>("GetEventiOnDemandSuddivisi");

        public Task EliminaAccount(string ida, string hash) => Chiama<object>("EliminaAccount", ("ida", ida), ("hash", hash));

        public Task<int> GetUtentiOnline(int idevento) => Chiama<int>("GetUtentiOnline", ("idevento", idevento));

        /// <summary>
        /// result is "NO", or "OK;token" when the device has bought the event.
        /// </summary>
        public Task<AppResponse> VerificaAcquistoToken(int idevento, string deviceId) => Chiama<AppResponse>("VerificaAcquistoToken", ("idevento", idevento), ("deviceId", deviceId));

        public Task<List<VideoFile>> GetVideoOnDemand(int idevento, int tipo) => Chiama<List<VideoFile>>("GetVideoOnDemand", ("idevento", idevento), ("tipo", tipo));
    }
}
