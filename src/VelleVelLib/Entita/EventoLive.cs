/*
 * Describes a scheduled live event as a data contract, with a state code, a start date and a
 * duration in minutes. The end time is derived from start plus duration, and the past-event checks
 * rely on MinutiAvvio, which this class only stores and never computes.
 */
using System;
using System.Runtime.Serialization;

namespace VelleVelLib.Entita
{
    [DataContract]
    public class EventoLive
    {
        public const int STATO_DISPONIBILE = 0;
        public const int STATO_NASCOSTO = 1;
        public const int STATO_PAUSA = 2;

        public EventoLive()
        {
        }

        public int PK { get { return IDEVENTO; } set { IDEVENTO = value; } }

        [DataMember]
        public int IDEVENTO { get; set; }

        [DataMember]
        public int IDCANALE { get; set; }

        [DataMember]
        public int IDCATEGORIA { get; set; }
        
        [DataMember]
        public DateTime DataEvento { get; set; }

        [DataMember]
        public int IDTARIFFA { get; set; }

        [DataMember]
        public int Stato { get; set; }

        [DataMember]
        public int DurataMinuti { get; set; }

        [DataMember]
        public int LimiteMassimoUtenti { get; set; }

        [DataMember]
        public string ApiKey { get; set; }

        [DataMember]
        public string Nome { get; set; }

        [DataMember]
        public string Descrizione { get; set; }

        [DataMember]
        public string Testo { get; set; }

        [DataMember]
        public string CopertinaUrl { get; set; }

        [DataMember]
        public int MinutiAvvio { get; set; }

        [DataMember]
        public int TimeToStart { get; set; }

        [DataMember]
        public int TimeToEnd { get; set; }


        public bool IsDisponibile { get { return Stato == STATO_DISPONIBILE; } }
        public bool IsNascosto { get { return Stato == STATO_NASCOSTO; } }
        public bool IsPausa { get { return Stato == STATO_PAUSA; } }


        /// <summary>
        /// An event counts as past as soon as MinutiAvvio is negative; zero still counts as not
        /// past.
        /// </summary>
        public bool IsEventoPassato
        {
            get
            {
                return MinutiAvvio < 0;
            }
        }

        /// <summary>
        /// A past event becomes remote once a full day has passed since DataFine, compared with
        /// local DateTime.Now; e.g. an event ending at 20:00 stays non-remote until 20:00 the next
        /// day.
        /// </summary>
        public bool IsEventoPassatoRemoto
        {
            get
            {
                if (MinutiAvvio < 0)
                {
                    return (DataFine.AddHours(24) < DateTime.Now);
                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Computed from DataEvento plus DurataMinuti, e.g. 21:00 with 90 minutes gives 22:30;
        /// without DataMember it is not serialized.
        /// </summary>
        public DateTime DataFine
        {
            get
            {
                return this.DataEvento.AddMinutes(this.DurataMinuti);
            }
        }
    }
}
