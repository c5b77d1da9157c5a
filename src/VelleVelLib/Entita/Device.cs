/*
 * Describes a device registered on a channel, with integer codes for platform and notification
 * state, and a key that joins channel id and device id.
 */
using System.Runtime.Serialization;

namespace VelleVelLib.Entita
{
    [DataContract]
    public class Device
    {
        public const int TIPO_IOS = 0;
        public const int TIPO_ANDROID = 1;
        public const int STATO_ATTIVO = 0;
        public const int STATO_NOTIFICHE_DISATTIVATE = 1;

        [DataMember]
        public int IDCANALE { get; set; }

        [DataMember]
        public string DEVICEID { get; set; }

        [DataMember]
        public int TipoDispositivo { get; set; }

        [DataMember]
        public int Stato { get; set; }

        [DataMember]
        public string Versione { get; set; }

        [DataMember]
        public string NotificationUrl { get; set; }



        public Device()
        {
        }

        /// <summary>
        /// PK and GetPK build the same string, e.g. channel 5 and device "abc" give "5_abc", so a
        /// key can be rebuilt from its two parts without an instance.
        /// </summary>
        public string PK { get { return IDCANALE.ToString() + "_" + DEVICEID; } }

        public static string GetPK(int idcanale,string deviceid)
        {
            return idcanale.ToString() + "_" + deviceid;
        }

        public bool IsIos { get { return TipoDispositivo == TIPO_IOS; } }
        public bool IsAndroid { get { return TipoDispositivo == TIPO_ANDROID; } }
        /// <summary>
        /// Setting true stores 0 and false stores 1; reading is true only for 0, so any other
        /// stored Stato reads as inactive.
        /// </summary>
        public bool IsAttivo { get { return Stato == STATO_ATTIVO; } set { if (value) Stato = STATO_ATTIVO; else Stato = STATO_NOTIFICHE_DISATTIVATE; } }
    }
}
