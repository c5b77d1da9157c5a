using System;
using System.Runtime.Serialization;

namespace VelleVelLib.Entita
{
    /// <summary>
    /// quando l'evento è finito, da evento live deve diventare on demand
    /// IDEVENTO mantiene lo stesso valore dell'evento live
    /// </summary>
    [DataContract]
    public partial class EventoOnDemand
    {
        /// <summary>
        /// Same values as the live states 0 and 1; there is no pause state here.
        /// </summary>
        public const int STATO_DISPONIBILE = 0;
        public const int STATO_NASCOSTO = 1;

        /// <summary>
        /// Optional copy of the live event's details; CreaDa leaves it null.
        /// </summary>
        [DataMember]
        public EventoLive liveinfo { get; set; }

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
        public int nVisualizzazioni { get; set; }


        /// <summary>
        /// questo determina l'ordine nella lista "Evidenza". Minore è, più importante è
        /// </summary>
        [DataMember]
        public int nOrdineEvidenza { get; set; }


        public int PK { get { return IDEVENTO; } set { IDEVENTO = value; } }

        /// <summary>
        /// se false è completamente invisibile, nemmeno nella ricerca e nei suggerimenti
        /// </summary>
        public bool IsDisponibile { get { return Stato == STATO_DISPONIBILE; } }

        /// <summary>
        /// se false nell'app non appare nella lista on demand e nei trending, però le ricerche dirette o i suggerimenti lo possono far visualizzare 
        /// </summary>
        public bool IsNascosto { get { return Stato == STATO_NASCOSTO; } }


        /// <summary>
        /// Copies the identity fields from the live event, keeping IDEVENTO so both share a key.
        /// Counts, order, languages and liveinfo stay at defaults, and Stato starts hidden so a new
        /// entry is off the on demand list until changed. A null live throws
        /// NullReferenceException.
        /// </summary>
        public static EventoOnDemand CreaDa(EventoLive live)
        {
            return new EventoOnDemand() {
                IDEVENTO = live.IDEVENTO,
                IDCANALE = live.IDCANALE,
                IDCATEGORIA = live.IDCATEGORIA,
                DataEvento = live.DataEvento,
                IDTARIFFA = live.IDTARIFFA,
                Stato = STATO_NASCOSTO
             };

        }

    }
}
