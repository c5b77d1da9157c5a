/*
 * A fare as the server's JSON gives it: only the amount.
 */
using System.Runtime.Serialization;

namespace BellaRia.Models
{
    [DataContract]
    public class Tariffa
    {
        [DataMember]
        public float Importo { get; set; }
    }
}
