/*
 * Holds one account record as a data contract, so each property marked DataMember is carried when
 * the object is serialized, while the read-only PK is not.
 */
using System;
using System.Runtime.Serialization;

namespace VelleVelLib.Entita
{
    [DataContract]
    public class Account
    {
        public Account() { }

        /// <summary>
        /// PK mirrors IDACCOUNT and has no setter, so it always reads the current IDACCOUNT value
        /// and serialization skips it.
        /// </summary>
        public int PK { get { return IDACCOUNT; } }

        [DataMember]
        public int IDACCOUNT { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string IDDEVICE { get; set; }

        [DataMember]
        public System.DateTime DataRegistrazione { get; set; }

        [DataMember]
        public int Stato { get; set; }

        [DataMember]
        public string IDDEVICE2 { get; set; }

        [DataMember]
        public string IDDEVICE3 { get; set; }

        [DataMember]
        public string NomeD1 { get; set; }

        [DataMember]
        public string NomeD2 { get; set; }

        [DataMember]
        public string NomeD3 { get; set; }

        [DataMember]
        public string NomeCognome { get; set; }

        [DataMember]
        public string Hash { get; set; }
    }
}
