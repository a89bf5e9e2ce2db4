/*
 * Holds one in-app purchase catalogue entry as plain properties, with a nested custom-data object
 * whose fields are filled from lowercase JSON keys through Newtonsoft.Json attributes.
 */
using InfinityEngine.Serialization;
using ILogger = GaltaRio.ToolBox.Common.Utilities.Logger;
using LoggerType = GaltaRio.ToolBox.Common.Utilities.LogType;
using Newtonsoft.Json;

namespace GaltaRio.LudoParty
{
	public class IAPItemData
	{
		public string ID { get; set; }

		public IAPType IAPType { get; set; }

		public string IconURL { get; set; }

		public string Value { get; set; }

		public string Cost { get; set; }

		public IAPItemCustomData CustomData { get; set; }
	}

	public class IAPItemCustomData
	{
		[JsonProperty(PropertyName = "oldValue")]
		public string OldValue { get; set; }

		[JsonProperty(PropertyName = "tagline")]
		public string Tag { get; set; }

		[JsonProperty(PropertyName = "order")]
		public int Order { get; set; }

		/// <summary>
		/// The JSON key "percent" is read into this property and kept as a whole number (long), not
		/// as a fraction.
		/// </summary>
		[JsonProperty(PropertyName = "percent")]
		public long Multiplier { get; set; }

		[JsonProperty(PropertyName = "platform")]
		public string Platform { get; set; }
	}
}
