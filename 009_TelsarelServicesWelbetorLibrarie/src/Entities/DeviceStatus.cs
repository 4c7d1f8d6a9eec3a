/*
 * Describes one device's status as a data contract and rebuilds such records from JSON.
 * Deserialize turns each list entry into text with ToString, parses it into a SafeDynamicObject,
 * re-serializes that and binds it to DeviceStatus. Entries that fail the binding step are logged
 * and skipped, so one bad record does not lose the rest. DeserializeSafeDynamicObject does the
 * same round trip for a single object with no error handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class DeviceStatus
    {
        /// <summary>
        /// The logger is named after this class through reflection on the static initializer's
        /// declaring type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DataMember]
        public Guid MachinePermanentId { get; set; }

        [DataMember]
        public int ComponentId { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string ConfigSortKey { get; set; }

        [DataMember]
        public string DeviceRkSerial { get; set; }

        [DataMember]
        public string DeviceSerialNumber { get; set; }

        [DataMember]
        public int MachineId { get; set; }

        [DataMember]
        public string ApiTid { get; set; }

        [DataMember]
        public string StationName { get; set; }

        [DataMember]
        public string DevicePciVersion { get; set; }

        [DataMember]
        public DeviceHealthStats DeviceHealthStats { get; set; }

        [DataMember]
        public DeviceKeys DeviceKeys { get; set; }

        public static List<DeviceStatus> Deserialize(List<object> list)
        {
            Logger.Info("Begin");

            try
            {
                List<DeviceStatus> deserializedDeviceStatuses = new List<DeviceStatus>();

                foreach (var obj in list)
                {
                    // Only the binding step below is guarded, so text that fails to parse here
                    // throws out of the whole method, and a null entry fails on ToString.
                    dynamic json = JsonConvert.DeserializeObject<SafeDynamicObject>(obj.ToString());

                    DeviceStatus deviceStatus;

                    try
                    {
                        // The round trip through JSON text turns the dynamic object into a typed
                        // DeviceStatus by matching property names.
                        deviceStatus = JsonConvert.DeserializeObject<DeviceStatus>(JsonConvert.SerializeObject(json));
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("There was a problem deserializing the device status. Under some conditions, such as a manual delete of the deviceStatus record from AWS, this is normal. However, if the problem persists, please contact your administrator.", ex);
                        continue;
                    }

                    deserializedDeviceStatuses.Add(deviceStatus);
                }

                return deserializedDeviceStatuses;

            }
            finally
            {
                // End is logged whether the method returns or throws.
                Logger.Info("End");
            }
        }

        public static DeviceStatus DeserializeSafeDynamicObject(object deviceStatusSafeDynamicObject)
        {
            // Exceptions from either serialization step reach the caller unhandled.
            return JsonConvert.DeserializeObject<DeviceStatus>(
                JsonConvert.SerializeObject(deviceStatusSafeDynamicObject));
        }


    }
}
