// Replacement for the app's web API (which can't be had here): an ASP.NET Core minimal API answering
// GET /api/<Method>?<params> in JSON, as ApiRestClient and ApiBilanciamentoOld call it. It works on the
// JSON data file whose path it is given (dati.json beside it is a sample) and keeps changes in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using VelleVelLib.Entita;
using VelleVelLib.Response;

namespace ServerBellaRia
{
    public class Dati
    {
        public string Versione { get; set; }
        public float Moltiplicatore { get; set; } = 1;
        public List<Account> Account { get; set; } = new();
        public List<EventoLiveDati> EventiLive { get; set; } = new();
        public List<EventoOnDemand> EventiOnDemand { get; set; } = new();
        public List<Categoria> Categorie { get; set; } = new();
        public List<VideoFile> Video { get; set; } = new();
        public List<Tariffa> Tariffe { get; set; } = new();
        public List<Acquisto> Acquisti { get; set; } = new();
        public List<ServerStreaming> ServerStreaming { get; set; } = new();
    }

    /// <summary>A live event; AvvioTraMinuti, when given, sets DataEvento from the server's start.</summary>
    public class EventoLiveDati : EventoLive
    {
        public int? AvvioTraMinuti { get; set; }
    }

    public record Categoria(int IDCATEGORIA, string Nome);
    public record Tariffa(int IDTARIFFA, float Importo);
    public record Acquisto(int IDACCOUNT, int IDEVENTO, string IDDEVICE, string Token);

    public class ServerStreaming
    {
        public string Url { get; set; }
        public string UrlHls { get; set; }
        public int Carico { get; set; }
    }

    public static class Server
    {
        public static WebApplication Crea(string fileDati, params string[] args)
        {
            var dati = JsonSerializer.Deserialize<Dati>(File.ReadAllText(fileDati), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            foreach (var e in dati.EventiLive.Where(e => e.AvvioTraMinuti.HasValue))
                e.DataEvento = DateTime.Now.AddMinutes(e.AvvioTraMinuti.Value);
            // Who asked for an event's viewers, and when: those of the last 5 minutes are online.
            var spettatori = new Dictionary<(int, string), DateTime>();

            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton(dati);
            var app = builder.Build();
            var api = app.MapGroup("/api").AddEndpointFilter((ctx, next) => { lock (dati) return ValueTask.FromResult(next(ctx).Result); });

            api.MapGet("/Login", (string email, string password) =>
                dati.Account.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password));
            api.MapGet("/getListaAccount", (string deviceId) =>
                dati.Account.Where(a => deviceId == a.IDDEVICE || deviceId == a.IDDEVICE2 || deviceId == a.IDDEVICE3).ToList());
            api.MapGet("/GetVersionServerTest", () => Results.Json(dati.Versione));
            api.MapGet("/GetMoltiplicatore", () => dati.Moltiplicatore);
            api.MapGet("/GetProssimiEventi", () =>
            {
                var ora = DateTime.Now;
                foreach (var e in dati.EventiLive)
                {
                    e.TimeToStart = e.MinutiAvvio = (int)Math.Floor((e.DataEvento - ora).TotalMinutes);
                    e.TimeToEnd = (int)Math.Floor((e.DataFine - ora).TotalMinutes);
                }
                return dati.EventiLive.Where(e => !e.IsNascosto && !e.IsEventoPassatoRemoto).OrderBy(e => e.DataEvento).Cast<EventoLive>().ToList();
            });
            api.MapGet("/GetTariffa", (int id) => dati.Tariffe.FirstOrDefault(t => t.IDTARIFFA == id));
            api.MapGet("/isPPVAutorizzato", (int ida, string hash, int idevento) =>
                dati.Account.Any(a => a.IDACCOUNT == ida && a.Hash == hash) && dati.Acquisti.Any(p => p.IDACCOUNT == ida && p.IDEVENTO == idevento) ? Results.Json("OK") : Results.Json("NO"));
            api.MapGet("/IncrementaVisualizzazione", (int idevento) =>
            {
                var evento = dati.EventiOnDemand.FirstOrDefault(e => e.IDEVENTO == idevento);
                if (evento != null)
                    evento.nVisualizzazioni++;
                return evento?.nVisualizzazioni;
            });
            api.MapGet("/GetEventiOnDemandSuddivisi", () => dati.Categorie
                .Select(c => new { nomeCategoria = c.Nome, ListaEventiOndemand = dati.EventiOnDemand.Where(e => e.IDCATEGORIA == c.IDCATEGORIA).ToList() })
                .Where(c => c.ListaEventiOndemand.Count > 0)
                .Select(c => { c.ListaEventiOndemand.ForEach(e => e.liveinfo = dati.EventiLive.FirstOrDefault(l => l.IDEVENTO == e.IDEVENTO)); return c; })
                .ToList());
            api.MapGet("/EliminaAccount", (int ida, string hash) => dati.Account.RemoveAll(a => a.IDACCOUNT == ida && a.Hash == hash) > 0);
            api.MapGet("/GetUtentiOnline", (int idevento, HttpContext ctx) =>
            {
                var ora = DateTime.Now;
                spettatori[(idevento, ctx.Connection.RemoteIpAddress + "")] = ora;
                return spettatori.Count(s => s.Key.Item1 == idevento && s.Value > ora.AddMinutes(-5));
            });
            api.MapGet("/VerificaAcquistoToken", (int idevento, string deviceId) =>
            {
                var acquisto = dati.Acquisti.FirstOrDefault(p => p.IDEVENTO == idevento && p.IDDEVICE == deviceId);
                return new AppResponse { result = acquisto == null ? "NO" : "OK;" + acquisto.Token };
            });
            api.MapGet("/GetVideoOnDemand", (int idevento, int tipo) => dati.Video
                .Where(v => v.IDEVENTO == idevento && v.TipoVideo == tipo && v.IsVisibile)
                .OrderBy(v => v.OrderNum)
                .Select(v => { v.VideoUrlADV ??= ""; return v; })
                .ToList());
            // The balancer: the least loaded streaming server takes the viewer (Apple devices play HLS).
            api.MapGet("/getUrlStreaming", (bool isApple) =>
            {
                var server = dati.ServerStreaming.OrderBy(s => s.Carico).FirstOrDefault();
                if (server == null)
                    return null;
                server.Carico++;
                return new StreamingResponse { LiveStreamUrl = isApple ? server.UrlHls : server.Url };
            });
            return app;
        }
    }
}
