using System.Collections.Generic;
using System.Runtime.Serialization;
using VelleVelLib.Entita;

namespace BellaRia.API.Entita
{
    /// <summary>
    /// The on-demand events of one category, as the server groups them.
    /// </summary>
    [DataContract]
    public class ListaEventiOndemandSuddivisi
    {
        [DataMember]
        public string nomeCategoria { get; set; }

        [DataMember]
        public List<EventoOnDemand> ListaEventiOndemand { get; set; }
    }
}
