/*
 * Describes a video linked to an event through IDEVENTO, with two independent integer codes:
 * TipoVideo for the kind of video and Stato for its moderation and visibility state. Read-only Is
 * properties compare a code to its constant, and the SetStato methods write Stato, so callers can
 * change state without using the raw numbers.
 */
using System;
using System.Runtime.Serialization;

namespace VelleVelLib.Entita
{
    [DataContract]
    public class VideoFile
    {
        public const int TIPO_TRAILER = 0;
        public const int TIPO_VIDEO_PRINCIPALE = 1;
        public const int TIPO_VIDEO_UTENTE = 2;

        /// <summary>
        /// States 0 to 4 are exclusive: exactly one state property is true for a Stato in this
        /// range, and none for any other value.
        /// </summary>
        public const int STATO_ATTESA_MODERAZIONE = 0;
        public const int STATO_VISIBILE = 1;
        public const int STATO_CANCELLATO = 2;
        public const int STATO_SELEZIONATO_PER_DIRETTA = 3;
        public const int STATO_NASCOSTO = 4;
        
        public VideoFile()
        {
        }

        public int PK { get { return IDVIDEO; } set { IDVIDEO = value; } }

        [DataMember]
        public int IDVIDEO { get; set; }
        [DataMember]
        public int IDEVENTO { get; set; }
        [DataMember]
        public int TipoVideo { get; set; }
        [DataMember]
        public int OrderNum { get; set; }
        [DataMember]
        public int Stato { get; set; }    
        [DataMember]
        public int Durata { get; set; }    
        [DataMember]
        public string CopertinaUrl { get; set; }
        [DataMember]
        public string VideoUrl { get; set; }
        [DataMember]
        public DateTime Data { get; set; }
        [DataMember]
        public string IP { get; set; }
        [DataMember]
        public string Nome { get; set; }
        [DataMember]
        public string Descrizione { get; set; }
        [DataMember]
        public string VideoUrlADV { get; set; }

        public bool IsAttesaModerazione { get { return Stato == STATO_ATTESA_MODERAZIONE; } }
        public bool IsVisibile { get { return Stato == STATO_VISIBILE; } }
        public bool IsCancellato { get { return Stato == STATO_CANCELLATO; } }
        public bool IsSelezionatoPerDiretta { get { return Stato == STATO_SELEZIONATO_PER_DIRETTA; } }
        public bool IsNascosto { get { return Stato == STATO_NASCOSTO; } }

        /// <summary>
        /// Each setter overwrites Stato without checking the current state, so any transition is
        /// allowed, e.g. from STATO_CANCELLATO straight back to STATO_VISIBILE.
        /// </summary>
        public void SetStatoVisibile()
        {
            Stato = STATO_VISIBILE;
        }
        public void SetStatoAttesaModerazione()
        {
            Stato = STATO_ATTESA_MODERAZIONE;
        }

        public void SetStatoCancellato()
        {
            Stato = STATO_CANCELLATO;
        }

        public void SetStatoSelezionatoPerDiretta()
        {
            Stato = STATO_SELEZIONATO_PER_DIRETTA;
        }
        public void SetStatoNascosto()
        {
            Stato = STATO_NASCOSTO;
        }



        /// <summary>
        /// Kind checks read TipoVideo only, so they do not depend on Stato; a value other than 0, 1
        /// or 2 makes all three false.
        /// </summary>
        public bool IsTrailer { get { return TipoVideo == TIPO_TRAILER; } }
        public bool IsVideoPrincipale { get { return TipoVideo == TIPO_VIDEO_PRINCIPALE; } }
        public bool IsVideoUtente { get { return TipoVideo == TIPO_VIDEO_UTENTE; } }
    }
}
