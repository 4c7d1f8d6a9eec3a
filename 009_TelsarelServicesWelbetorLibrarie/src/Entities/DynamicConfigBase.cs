/*
 * Keeps a dynamic configuration object and its JSON text in step across serialization. Before
 * serializing, the text is rebuilt from Config with Json.NET. After deserializing, whichever side
 * arrived fills in the other, so a payload that carries only one of them still ends with both.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
	[Serializable]
	[DataContract]
	[JsonObject(MemberSerialization.OptOut)]
	public class DynamicConfigBase
	{
		#region Properties

		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public dynamic Config { get; set; }

		[DataMember]
		public string _internalConfigRepresentation { get; set; }

		#endregion Properties

		#region Private methods

		[OnSerializing]
		private void OnSerializing(StreamingContext context)
		{
			Logger.Info("Begin");
			try
			{
				if (Config == null)
				{
					Logger.Info("Config was null. Will set the inner _internalConfigRepresentation to null.");
					// Clearing the text here stops an earlier value from being written for a
					// config that is now null.
					_internalConfigRepresentation = null;
				}
				else
				{
					Logger.Debug("Config was not null.");
					_internalConfigRepresentation = JsonConvert.SerializeObject(Config);

					Logger.Debug("Serialized value: {0}", _internalConfigRepresentation);
				}
			}
			finally
			{
				Logger.Info("End");
			}
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			Logger.Info("Begin");
			try
			{
				// When both sides are empty, the checks below all fail and nothing changes, so
				// this branch only logs.
				if ((Config == null) && string.IsNullOrWhiteSpace(_internalConfigRepresentation))
				{
					Logger.Info("Both _internalConfigRepresentation and Config are null or whitespace.");
				}

				// A string in Config is taken as the JSON text itself; it is copied as-is and not
				// parsed.
				if (Config is string)
				{
					Logger.Debug("Config is string. Will set inner _internalConfigRepresentation. Value: {0}", Config);
					this._internalConfigRepresentation = Config;
					return;
				}

				Logger.Debug("Config is not string, will (de)serialize it.");

				if ((Config != null) && string.IsNullOrWhiteSpace(_internalConfigRepresentation))
				{
					Logger.Debug("Config is not null and _internalConfigRepresentation is empty. Will set inner _internalConfigRepresentation.");
					this._internalConfigRepresentation = JsonConvert.SerializeObject(Config);

					Logger.Debug("Config is not null and _internalConfigRepresentation was empty. Serialized value: {0}", _internalConfigRepresentation);
				}

				if (!string.IsNullOrWhiteSpace(_internalConfigRepresentation) && (Config == null))
				{
					Logger.Debug("Deserializing from _internalConfigRepresentation. Value: {0}", _internalConfigRepresentation);
					// Without a target type, Json.NET returns a generic token such as a JObject,
					// which Config then exposes dynamically.
					Config = JsonConvert.DeserializeObject(_internalConfigRepresentation);
				}
			}
			finally
			{
				Logger.Info("End");
			}
		}

		#endregion Private methods
	}
}
