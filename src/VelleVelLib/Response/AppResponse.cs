/*
 * Defines two serializable reply shapes: a result string paired with an error string, and a single
 * live stream address.
 */
using System.Runtime.Serialization;

namespace VelleVelLib.Response
{
    [DataContract]
    public class AppResponse
    {
        [DataMember]
        public string result { get; set; }

        [DataMember]
        public string error { get; set; }
    }


    [DataContract]
    public class StreamingResponse
    {
        [DataMember]
        public string LiveStreamUrl { get; set; }
    }
}
