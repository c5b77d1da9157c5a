/*
 * Builds each test's bench and runs the app against it. The constructor takes the sample from
 * DatiProva, lets the test edit it, writes it to a temporary file and finds a free loopback port.
 * It then points ApiRestClient at that port and, unless spento, starts Server.Crea there and keeps
 * the server's own Dati object. Avvia puts every static field of the app's assembly back to the
 * value captured when this class loaded, resets preferences and starts App on the one Telefono the
 * process shares. Tests run one at a time because of this shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using BellaRia;
using BellaRia.API;
using Dispositivo;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Plugin.DeviceInfo;
using ServerBellaRia;
using VelleVelLib.Entita;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BellaRia.Tests
{
    /// <summary>
    /// The bench: stubs/Server in-process on a loopback port with the test's own data, ApiRestClient pointed
    /// at it, and the app started afresh (statics, preferences) on the one phone of the process.
    /// </summary>
    public sealed class Banco : IDisposable
    {
        /// <summary>
        /// Created by the first bench and kept for the whole process; each later bench only resets
        /// Ios on it.
        /// </summary>
        static Telefono telefono;
        /// <summary>
        /// Null when built with spento, which is why Dispose uses null-conditional calls.
        /// </summary>
        readonly WebApplication server;
        readonly string indirizzo, file;
        public Dati Dati { get; }

        // The app's statics as a new process has them, taken before any test runs.
        static readonly List<(FieldInfo, object)> statiche = typeof(App).Assembly.GetTypes()
            .Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => { RuntimeHelpers.RunClassConstructor(t.TypeHandle); return t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); })
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, f.GetValue(null)))
            .ToList();

        /// <summary>
        /// Tests put this id into data rows that must match the device the app reports.
        /// </summary>
        public static string IdDevice => CrossDeviceInfo.Current.Id;

        /// <summary>
        /// modifica runs on the sample before it is written out, so its changes are what the server
        /// loads; AvvioTraMinuti becomes DataEvento only inside Server.Crea, counted from the
        /// moment the server starts.
        /// </summary>
        public Banco(Action<Dati> modifica = null, bool ios = false, bool spento = false)
        {
            var dati = DatiProva();
            modifica?.Invoke(dati);
            file = Path.GetTempFileName();
            File.WriteAllText(file, JsonSerializer.Serialize(dati));
            // Port 0 asks the OS for a free port; the listener is stopped at once so the server
            // can bind the same number.
            var ascolto = new TcpListener(IPAddress.Loopback, 0);
            ascolto.Start();
            indirizzo = $"http://127.0.0.1:{((IPEndPoint)ascolto.LocalEndpoint).Port}/";
            ascolto.Stop();
            // Set even when the server is off, so the app's calls go to a port where nothing
            // listens; ErroreSenzaServer gets its connection error this way.
            ApiRestClient.Indirizzo = indirizzo;
            if (!spento)
            {
                // The extra arguments reach WebApplication.CreateBuilder, so the server listens on
                // exactly this address.
                server = Server.Crea(file, "--urls", indirizzo);
                server.StartAsync().Wait();
                // The same instance the endpoints read and change, since it was registered as a
                // singleton: a test can add rows after start-up and read counts the app's calls
                // changed.
                Dati = server.Services.GetRequiredService<Dati>();
            }
            telefono ??= new Telefono { TempoFermo = true };
            telefono.Ios = ios;
        }

        /// <summary>A fresh start of the app, as a new process on the phone: statics and preferences reset.</summary>
        public string Avvia(params (string chiave, string valore)[] preferenze)
        {
            // A captured dictionary is the same object the app filled on its last run, so it is
            // also emptied; otherwise a restart would still see the previous test's entries.
            foreach (var (campo, valore) in statiche)
            {
                campo.SetValue(null, valore);
                (valore as IDictionary)?.Clear();
            }
            // Set again after the loop, which could have put it back to its first value if it is
            // one of the captured statics.
            ApiRestClient.Indirizzo = indirizzo;
            // Preferences live in memory for the whole process, so without this one test's stored
            // login would carry into the next.
            Preferences.Clear();
            foreach (var (chiave, valore) in preferenze)
                Preferences.Set(chiave, valore);
            return telefono.Avvia(() => new App());
        }

        /// <summary>Stored login of account 1, and its stored email.</summary>
        public static readonly (string, string)[] Anna = { ("Email", "anna@example.com"), ("ida", "1"), ("HashAccount", "hash-anna") };

        /// <summary>Runs the commands and returns the last screen.</summary>
        public string Esegui(params string[] comandi)
        {
            // Only the screen after the last command is kept; with no commands the result is null.
            string schermo = null;
            foreach (var comando in comandi)
                schermo = telefono.Esegui(comando);
            return schermo;
        }

        /// <summary>The screen once the app is idle.</summary>
        public string Schermata() => telefono.Schermata();

        public void Dispose()
        {
            server?.StopAsync().Wait();
            server?.DisposeAsync().AsTask().Wait();
            // Deleted even when no server ran, since the file is always written.
            File.Delete(file);
        }

        /// <summary>
        /// Account 1 is active with hash "hash-anna" and device "altro", which never matches the
        /// bench's id; accounts 2 and 3 have Stato 2 and 0. Live events 1 and 2 start 30 minutes
        /// and two days ahead; 10 and 11 lie about two weeks and one week back. On-demand 11 uses
        /// tariff 1 (4.5) and 10 has none. The stream servers carry loads 9 and 3, so
        /// getUrlStreaming first hands out live2 and raises its load to 4.
        /// </summary>
        public static Dati DatiProva() => new Dati
        {
            Versione = "9.9.9",
            Moltiplicatore = 2,
            Account = new List<Account>
            {
                new Account { IDACCOUNT = 1, Email = "anna@example.com", Password = "segreta", Stato = 1, Hash = "hash-anna", IDDEVICE = "altro" },
                new Account { IDACCOUNT = 2, Email = "bloccato@example.com", Password = "segreta", Stato = 2, Hash = "h2" },
                new Account { IDACCOUNT = 3, Email = "inattivo@example.com", Password = "segreta", Stato = 0, Hash = "h3" },
            },
            EventiLive = new List<EventoLiveDati>
            {
                new EventoLiveDati { IDEVENTO = 1, Nome = "Prima", Descrizione = "Sottotitolo prima", Testo = "Testo prima", CopertinaUrl = "img/prima.jpg", AvvioTraMinuti = 30, DurataMinuti = 60 },
                new EventoLiveDati { IDEVENTO = 2, Nome = "Seconda", Descrizione = "Sottotitolo seconda", Testo = "Testo seconda", CopertinaUrl = "img/seconda.jpg", AvvioTraMinuti = 2880, DurataMinuti = 60 },
                new EventoLiveDati { IDEVENTO = 10, Nome = "Opera", Testo = "Testo opera", CopertinaUrl = "img/opera.jpg", AvvioTraMinuti = -20000, DurataMinuti = 60 },
                new EventoLiveDati { IDEVENTO = 11, Nome = "Balletto", Testo = "Testo balletto", CopertinaUrl = "img/balletto.jpg", AvvioTraMinuti = -10000, DurataMinuti = 60 },
            },
            EventiOnDemand = new List<EventoOnDemand>
            {
                new EventoOnDemand { IDEVENTO = 10, IDCATEGORIA = 1, nVisualizzazioni = 7, LingueDisponibili = "it" },
                new EventoOnDemand { IDEVENTO = 11, IDCATEGORIA = 1, IDTARIFFA = 1, LingueDisponibili = "it,en" },
            },
            Categorie = new List<Categoria> { new Categoria(1, "Spettacoli") },
            Video = new List<VideoFile>
            {
                new VideoFile { IDVIDEO = 101, IDEVENTO = 11, TipoVideo = 0, Stato = 1, VideoUrl = "http://media.example/trailer.mp4" },
                new VideoFile { IDVIDEO = 102, IDEVENTO = 11, TipoVideo = 1, Stato = 1, Nome = "Balletto intero", VideoUrl = "balletto.mp4" },
                new VideoFile { IDVIDEO = 103, IDEVENTO = 10, TipoVideo = 1, Stato = 1, OrderNum = 2, Nome = "Secondo atto", VideoUrl = "https://media.example/atto2.mp4" },
                new VideoFile { IDVIDEO = 104, IDEVENTO = 10, TipoVideo = 1, Stato = 1, OrderNum = 1, Nome = "Primo atto", VideoUrl = "https://media.example/atto1.mp4", VideoUrlADV = "https://media.example/spot.mp4" },
                new VideoFile { IDVIDEO = 105, IDEVENTO = 10, TipoVideo = 1, Stato = 4, Nome = "Nascosto", VideoUrl = "https://media.example/x.mp4" },
                new VideoFile { IDVIDEO = 106, IDEVENTO = 1, TipoVideo = 0, Stato = 1, CopertinaUrl = "img/trailer_prima.jpg", VideoUrl = "https://media.example/trailer_prima.mp4" },
            },
            Tariffe = new List<Tariffa> { new Tariffa(1, 4.5f) },
            ServerStreaming = new List<ServerStreaming>
            {
                new ServerStreaming { Url = "https://live1.example/live.mp4", UrlHls = "https://live1.example/live.m3u8", Carico = 9 },
                new ServerStreaming { Url = "https://live2.example/live.mp4", UrlHls = "https://live2.example/live.m3u8", Carico = 3 },
            },
        };
    }
}
