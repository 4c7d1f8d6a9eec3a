/*
 * Holds one machine's status: agent and component states, timing, uptime, CPU and memory. Three of
 * those values are read from Windows performance counters. Deserialize turns a list of
 * JSON-bearing items into instances. For each item it parses the text to a SafeDynamicObject,
 * takes its machineStatus member, serializes that back to JSON and parses it as MachineStatus.
 * DeserializeSafeDynamicObject does the same round trip for a single object. UpdateCounters calls
 * the three Update methods in turn, and each one writes its reading straight onto the instance. A
 * counter that throws therefore leaves its property at the previous value while the others still
 * change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using Newtonsoft.Json;

using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class MachineStatus
    {
        /// <summary>
        /// These names go to the PerformanceCounter constructors below. A category or counter that
        /// does not exist on the machine makes the constructor throw. UpdateCounters catches that
        /// and counts it as one error.
        /// </summary>
        public const string CpuUsageCounterCategoryName = "Processor Information";
        public const string CpuUsageCounterName = "% Processor Time";
        public const string MemoryUsageCounterCategoryName = "Memory";
        public const string MemoryUsageCounterName = "Available MBytes";
        public const string SystemUsageCounterCategoryName = "System";
        public const string SystemUsageCounterName = "System Up Time";
        public const string CpuUsageCounterInstanceName = "_Total";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [System.Runtime.Serialization.DataMember]
        public Guid MachinePermanentId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int BusinessEntityId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AgentStatus AgentStatus { get; set; }

        /// <summary>
        /// This is the Enumerations.MachineStatus enum, not this class of the same name; the
        /// qualified name keeps the two apart.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Enumerations.MachineStatus Status { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<ComponentStatus> ComponentStatus { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime NextPredictedUpdateAt { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IsDuplicate { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int StatusUpdateInterval { get; set; }

        [System.Runtime.Serialization.DataMember]
        public float Uptime { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DotNetVersion { get; set; }

        /// <summary>
        /// Percent of processor time across all processors, set by UpdateCpuCounter from a 100 ms
        /// sample.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public float CpuUsage { get; set; }

        /// <summary>
        /// Megabytes of available memory, read from the "Available MBytes" counter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public float AvailableMemory { get; set; }

        /// <summary>
        /// Has no DataMember, and the class is a DataContract, so data contract serializers skip
        /// it. Json.NET honours that opt-in too, so the Deserialize round trips never fill it and
        /// it stays null.
        /// </summary>
        public dynamic Metadata { get; set; } = null;
        [System.Runtime.Serialization.DataMember]
        public bool HasTasks { get; set; }


        /// <summary>
        /// Deserializes a list of MachineStatus s.
        /// </summary>
        /// <param name="list">The list of DynamicSqlParameter s.</param>
        /// <returns>A list of MachineStatus objects.</returns>
        public static List<MachineStatus> Deserialize(List<dynamic> list)
        {
            // list.Count is only an upper bound, because skipped entries are never added; a null
            // list throws here.
            var formattedList = new List<MachineStatus>(list.Count);

            foreach (object parameter in list)
            {
                // Each item's ToString must yield JSON. This parse sits outside the try, so
                // malformed text throws out of the whole method instead of skipping the item.
                dynamic o = JsonConvert.DeserializeObject<SafeDynamicObject>(parameter.ToString());
                MachineStatus deserializedObject;

                try
                {
                    // An item whose machineStatus is null is dropped without a log entry.
                    if (o.machineStatus == null)
                        continue;

                    // Re-serializing the dynamic member and parsing it again yields a typed
                    // object. Json.NET falls back to case-insensitive name matching, so camelCase
                    // keys such as "cpuUsage" still fill CpuUsage.
                    deserializedObject = JsonConvert.DeserializeObject<MachineStatus>(
                        JsonConvert.SerializeObject(o.machineStatus));
                }
                catch (Exception ex)
                {
                    Logger.Warn((
                                    "There was a problem deserializing the machine status. " +
                                    "Under some conditions, such as a manual delete of the MachineStatus record from AWS, " +
                                    "this is normal. However, if the problem persists, please contact your administrator."),
                                ex);

                    // A failed item is logged as a warning and skipped. The result can be shorter
                    // than the input, with the remaining items in their original order.
                    continue;
                }

                formattedList.Add(deserializedObject);
            }

            return formattedList;
        }

        /// <summary>
        /// Deserializes a MachineStatus object.
        /// </summary>
        /// <param name="machineStatusSafeDynamicObject">The to-be deserialized object.</param>
        /// <returns>A well-formed MachineStatus object instance.</returns>
        public static MachineStatus DeserializeSafeDynamicObject(dynamic machineStatusSafeDynamicObject)
        {
            // Nothing is caught here, so parse errors propagate. A null argument serializes to
            // "null" and comes back as a null MachineStatus.
            return JsonConvert.DeserializeObject<MachineStatus>(JsonConvert.SerializeObject(machineStatusSafeDynamicObject));
        }

        /// <summary>
        /// Calls the Update methods of all performance counters. Catches exceptions and returns success flag.
        /// </summary>
        /// <returns>Success.</returns>
        public bool UpdateCounters()
        {
            int errors = 0;

            try
            {
                UpdateCpuCounter();
            }
            catch (Exception ex)
            {
                // Logged at Info and counted. The next counter is still tried, so one missing
                // counter does not block the others.
                Logger.Info("An error occurred during the operation for CPU counter.", ex);
                errors++;
            }

            try
            {
                UpdateAvailableMemory();
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred during the operation for Available Memory", ex);
                errors++;
            }

            try
            {
                UpdateSystemUpTime();
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred during the operation for system Uptime", ex);
                errors++;
            }

            // True only if no step threw. For example, if only memory fails, errors is 1 and the
            // result is false, yet CpuUsage and Uptime were already updated.
            return errors <= 0;
        }

        /// <summary>
        /// Takes the CPU Usage from the '_Total' _Instance_ of the Processor Information category
        /// EG: _Total for all CPUs,_0 For the first CPU, _1 For the 2nd, _2 For the 3rd...
        /// </summary>
        /// <exception cref="Exception">When there was an exception by the PerformanceCounter.</exception>
        public void UpdateCpuCounter()
        {
            using (var cpuPerformanceCounter = new PerformanceCounter(CpuUsageCounterCategoryName, CpuUsageCounterName, CpuUsageCounterInstanceName))
            {
                // A rate counter needs two samples, and its first NextValue returns 0. This call
                // only sets the baseline, and the read after the 100 ms sleep gives usage over
                // that interval. The calling thread blocks for that time.
                cpuPerformanceCounter.NextValue();
                Thread.Sleep(100);
                CpuUsage = cpuPerformanceCounter.NextValue();
            }
        }

        /// <summary>
        /// Gets the Available Memory in MB
        /// </summary>
        /// <exception cref="Exception">When there was an exception by the PerformanceCounter.</exception>
        public void UpdateAvailableMemory()
        {
            using (var availableMemoryCounter = new PerformanceCounter(MemoryUsageCounterCategoryName, MemoryUsageCounterName))
            {
                // Available MBytes is an instant value, so one read is enough.
                AvailableMemory = availableMemoryCounter.NextValue();
            }
        }

        public void UpdateSystemUpTime()
        {
            using (var upTimeCounter = new PerformanceCounter(SystemUsageCounterCategoryName, SystemUsageCounterName))
            {
                // The first read is discarded as with the CPU counter, but here the second read
                // follows at once with no pause.
                upTimeCounter.NextValue();
                Uptime = upTimeCounter.NextValue();
            }
        }
    }
}
