/*
 * Checks the entity rules in VelleVelLib.Entita: derived event dates and "past" flags, primary
 * keys, device and video state setters, creating an on-demand event from a live one, and a
 * DataContractSerializer round trip of EventoOnDemand. Each test builds plain objects in memory
 * with no server.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using VelleVelLib.Entita;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>The entity rules that the server and the pages rest on.</summary>
    public class VelleVelLibTests
    {
        [Fact]
        public void EventoLive_StatiEFineEvento()
        {
            var evento = new EventoLive { Stato = EventoLive.STATO_PAUSA, DataEvento = new DateTime(2026, 3, 5, 20, 0, 0), DurataMinuti = 90 };
            Assert.True(evento.IsPausa);
            Assert.False(evento.IsDisponibile || evento.IsNascosto);
            // DataFine is DataEvento plus DurataMinuti: 20:00 plus 90 minutes gives 21:30.
            Assert.Equal(new DateTime(2026, 3, 5, 21, 30, 0), evento.DataFine);

            // Past by MinutiAvvio and ended more than a day ago: remote past.
            evento.DataEvento = DateTime.Now.AddHours(-30);
            evento.MinutiAvvio = -1;
            Assert.True(evento.IsEventoPassato);
            // It started 30 hours ago and lasted 90 minutes, so it ended 28.5 hours ago, more than
            // a day.
            Assert.True(evento.IsEventoPassatoRemoto);
            // Ended less than a day ago: not remote yet.
            evento.DataEvento = DateTime.Now.AddHours(-20);
            // It started 20 hours ago, so it ended 18.5 hours ago, less than a day.
            Assert.False(evento.IsEventoPassatoRemoto);
            // Not past by MinutiAvvio: never remote, whatever the date.
            evento.DataEvento = DateTime.Now.AddDays(-10);
            evento.MinutiAvvio = 0;
            Assert.False(evento.IsEventoPassatoRemoto);
        }

        [Fact]
        public void Chiavi_PkEGetPkCoincidono()
        {
            var device = new Device { IDCANALE = 5, DEVICEID = "abc" };
            // PK joins IDCANALE and DEVICEID with an underscore, and GetPK builds the same string,
            // so keys built either way match.
            Assert.Equal("5_abc", device.PK);
            Assert.Equal(device.PK, Device.GetPK(5, "abc"));

            // Setting PK writes the entity's own id field, shown here for events and videos.
            var live = new EventoLive { PK = 7 };
            Assert.Equal(7, live.IDEVENTO);
            var video = new VideoFile { PK = 9 };
            Assert.Equal(9, video.IDVIDEO);
            Assert.Equal(3, new Account { IDACCOUNT = 3 }.PK);
        }

        [Fact]
        public void Device_TipoEStato()
        {
            var device = new Device { TipoDispositivo = 2, Stato = 5 };
            // TipoDispositivo 2 counts as neither iOS nor Android, and Stato 5 is not active.
            Assert.False(device.IsIos || device.IsAndroid);
            Assert.False(device.IsAttivo);
            device.IsAttivo = true;
            // The IsAttivo setter rewrites Stato. False sets STATO_NOTIFICHE_DISATTIVATE, not the
            // earlier value 5.
            Assert.Equal(Device.STATO_ATTIVO, device.Stato);
            device.IsAttivo = false;
            Assert.Equal(Device.STATO_NOTIFICHE_DISATTIVATE, device.Stato);
        }

        [Fact]
        public void CreaDa_CopiaIdentitaENasconde()
        {
            var live = new EventoLive { IDEVENTO = 4, IDCANALE = 2, IDCATEGORIA = 3, IDTARIFFA = 1, DataEvento = new DateTime(2026, 1, 2), Stato = EventoLive.STATO_DISPONIBILE };
            var ondemand = EventoOnDemand.CreaDa(live);
            // The on-demand PK is the live IDEVENTO (4). The channel, category, tariff and date
            // are copied.
            Assert.Equal(4, ondemand.PK);
            Assert.Equal((2, 3, 1, live.DataEvento), (ondemand.IDCANALE, ondemand.IDCATEGORIA, ondemand.IDTARIFFA, ondemand.DataEvento));
            // It starts hidden even though the live event was available, and liveinfo is left
            // unset.
            Assert.True(ondemand.IsNascosto);
            Assert.False(ondemand.IsDisponibile);
            Assert.Null(ondemand.liveinfo);
            // A null source throws NullReferenceException, not an argument exception.
            Assert.Throws<NullReferenceException>(() => EventoOnDemand.CreaDa(null));
        }

        [Fact]
        public void VideoFile_SetterDiStato()
        {
            var video = new VideoFile { TipoVideo = VideoFile.TIPO_VIDEO_PRINCIPALE };
            // A new VideoFile starts awaiting moderation without any setter being called.
            Assert.True(video.IsAttesaModerazione);
            Assert.True(video.IsVideoPrincipale);
            // Each setter moves Stato to one state, and each is checked through its matching flag.
            video.SetStatoCancellato();
            Assert.True(video.IsCancellato);
            video.SetStatoVisibile();
            Assert.True(video.IsVisibile);
            video.SetStatoSelezionatoPerDiretta();
            Assert.True(video.IsSelezionatoPerDiretta);
            video.SetStatoNascosto();
            Assert.True(video.IsNascosto);
            video.SetStatoAttesaModerazione();
            Assert.True(video.IsAttesaModerazione);
        }

        [Fact]
        public void EventoOnDemand_UnSoloContrattoDaiDueFile()
        {
            var evento = new EventoOnDemand
            {
                IDEVENTO = 11, IDTARIFFA = 2, Stato = EventoOnDemand.STATO_DISPONIBILE, LingueDisponibili = "it,en",
                TitoloEvento = "Concerto", DA_DATA_PLAYER = null,
                liveinfo = new EventoLive { Nome = "Concerto live", Testo = "testo" },
            };
            var serializer = new DataContractSerializer(typeof(EventoOnDemand));
            var stream = new MemoryStream();
            // Writes the object to memory and reads it back from position 0 with the same
            // serializer.
            serializer.WriteObject(stream, evento);
            stream.Position = 0;
            var letto = (EventoOnDemand)serializer.ReadObject(stream);
            Assert.Equal((11, 2, "it,en", "Concerto"), (letto.IDEVENTO, letto.IDTARIFFA, letto.LingueDisponibili, letto.TitoloEvento));
            // The nested liveinfo event survives the round trip.
            Assert.Equal("Concerto live", letto.liveinfo.Nome);
            // A null DA_DATA_PLAYER stays null after the round trip.
            Assert.Null(letto.DA_DATA_PLAYER);
            // Stato is kept too, so the read copy is still available.
            Assert.True(letto.IsDisponibile);
        }
    }
}
