/*
 * Declares data-contract types for on-demand content. Two wrappers each carry a single string, one
 * for a subtitle and one for a language. The partial EventoOnDemand carries language and subtitle
 * data, image paths, availability flags, date windows and a nested live event.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace VelleVelLib.Entita
{
	/// <summary>
	/// Wraps one subtitle string so it can be serialized as a list element.
	/// </summary>
	[DataContract]
	public class Sottotitoli
	{
		[DataMember]
		public string Sottotitolo { get; set; }
	}
	/// <summary>
	/// Wraps one language string so it can be serialized as a list element.
	/// </summary>
	[DataContract]
	public class Lingue
	{
		[DataMember]
		public string Lingua { get; set; }
	}

	public partial class EventoOnDemand
	{
		[DataMember]
		public List<Sottotitoli> elencoSottotitoli { get; set; }
		[DataMember]
		public List<Lingue> elencoLingue { get; set; }
		/// <summary>
		/// Holds comma-separated language codes, which the trailer page splits on ','. There, "en"
		/// selects the English flag and any other code selects the Italian one.
		/// </summary>
		[DataMember]
		public string LingueDisponibili { get; set; }
		/// <summary>
		/// Subtitles arrive both as this plain array and as the elencoSottotitoli wrapper list.
		/// </summary>
		[DataMember]
		public string[] SottotitoliDisponibili { get; set; }
		[DataMember]
		public int IDAPP { get; set; }
		[DataMember]
		public string TitoloEvento { get; set; }
		[DataMember]
		public string DescrizioneEvento { get; set; }
		[DataMember]
		public string ImgVerticale { get; set; }
		[DataMember]
		public string ImgOrizzontale { get; set; }
		[DataMember]
		public string ImgEvento { get; set; }
		[DataMember]
		public string DirLoc { get; set; }
		[DataMember]
		public string Lingua { get; set; }
		[DataMember]
		public int DisponibileRentPlay { get; set; }
		[DataMember]
		public int DisponibileRentCasa { get; set; }
		[DataMember]
		public int DisponibilePPV { get; set; }
		[DataMember]
		public int DisponibileSale { get; set; }
		[DataMember]
		public int IDCATEGORIASUB { get; set; }
		[DataMember]
		public DateTime DA_DATA { get; set; }
		[DataMember]
		public DateTime A_DATA { get; set; }
		[DataMember]
		public DateTime A_DATAREC { get; set; }
		[DataMember]
		public DateTime DA_DATAFIX { get; set; }
		[DataMember]
		public DateTime A_DATAFIX { get; set; }
		[DataMember]
		public DateTime DA_DATA_LIVE_PLAYER { get; set; }
		[DataMember]
		public DateTime A_DATA_LIVE_PLAYER { get; set; }
        /// <summary>
        /// The player and home windows are nullable, while the live-player and live-home windows
        /// are plain DateTime values, so readers must handle null only for the nullable ones.
        /// </summary>
        [DataMember]
        public DateTime?  DA_DATA_PLAYER { get; set; }
        [DataMember]
        public DateTime?  A_DATA_PLAYER { get; set; }
        [DataMember]
		public DateTime DA_DATA_LIVE_CASA { get; set; }
		[DataMember]
		public DateTime A_DATA_LIVE_CASA { get; set; }
		[DataMember]
        public DateTime? DA_DATA_CASA { get; set; }
		[DataMember]
		public DateTime? A_DATA_CASA { get; set; }
		[DataMember]
		public DateTime? DA_ORARIO { get; set; }
		[DataMember]
		public DateTime? A_ORARIO { get; set; }
		[DataMember]
		public DateTime A_SHOW { get; set; }
		[DataMember]
		public int TipologiaOD { get; set; }
		/// <summary>
		/// The nested live event is serialized together with this object.
		/// </summary>
		[DataMember]
        public EventoLive evento { get; set; }


    }




}
