/*
 * Models a serializable health report for a component: its identity, functional state, redundancy
 * and latency figures, plus child reports grouped by component type name. The factory methods
 * create single reports. MergeSiblings combines several reports into one parent according to
 * MergeStrategy flags and attaches each non-null sibling as a child through AddChildren.
 * FindStatus then searches that tree depth-first by StatusGuid. Child lists are deduplicated by
 * ServiceStatusComparer, which compares only StatusGuid, and the per-instance _sync lock guards
 * the child dictionary during adds and searches.
 */
namespace Telsarel.Libraries.Monitoring
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Note: -1 means no measurement because a request was made to the process from itself.
    /// </summary>
    [DataContract]
    public class ServiceStatus
    {
        /// <summary>
        /// Value used when no reply was received when requesting data.
        /// </summary>
        public const int NO_REPLY_MILLISECONDS = 999999;

        /// <summary>
        /// Value used when service has made a request from itself, meaning no latency measurements can be taken.
        /// </summary>
        public const int LOOPBACK_MILLISECONDS = -1;

        /// <summary>
        /// Per-instance lock taken by AddChildren and by FindStatus and its recursion, which locks
        /// each child's own object as it descends.
        /// </summary>
        private readonly object _sync = new object();

        #region Data Members

        /// <summary>
        /// UTC creation time set in the constructor, serialized with the status, and compared by
        /// IsExpired.
        /// </summary>
        [DataMember]
        private DateTime CreationTime { get; set; }

        [DataMember, Required]
        public string ComponentTypeName { get; set; }

        private int? _componentHashCode;
        /// <summary>
        /// Set-once: the first non-null assignment sticks and any later assignment throws, even
        /// with the same value; assigning null while unset leaves it unset.
        /// </summary>
        [DataMember, Required]
        public int? ComponentHashCode
        {
            get
            {
                return _componentHashCode;
            }
            set
            {
                if (!_componentHashCode.HasValue)
                {
                    _componentHashCode = value;
                }
                else
                {
                    throw new InvalidOperationException("This value can only be set once.");
                }
            }
        }

        private Guid? _statusGuid;
        /// <summary>
        /// Same set-once rule as ComponentHashCode; ThrowIfInvalid also rejects Guid.Empty here.
        /// </summary>
        [DataMember, Required]
        public Guid? StatusGuid
        {
            get
            {
                return _statusGuid;
            }
            set
            {
                if (!_statusGuid.HasValue)
                {
                    _statusGuid = value;
                }
                else
                {
                    throw new InvalidOperationException("This value can only be set once.");
                }
            }
        }

        /// <summary>
        /// 1 from CreateFunctionalStatus, 0 from CreateNotFunctionalStatus; MergeSiblings derives
        /// it from the siblings according to the strategy.
        /// </summary>
        [DataMember]
        public int MinimumRedundancy { get; set; }

        /// <summary>
        /// Stays 0 unless OverrideLatencies or MergeSiblings sets it; MergeSiblings reads it from
        /// each functional sibling.
        /// </summary>
        [DataMember]
        private double RequestLatency { get; set; }

        [DataMember]
        private double MaxDownstreamRequestLatency { get; set; }

        [DataMember]
        private double MinDownstreamRequestLatency { get; set; }

        [DataMember]
        private double AvgDownstreamRequestLatency { get; set; }

        [DataMember]
        public bool IsFunctional { get; set; }

        /// <summary>
        /// Keyed by child ComponentTypeName; it is private so that only AddChildren adds to it, but
        /// it is still serialized as a data member.
        /// </summary>
        [DataMember]
        private Dictionary<string, List<ServiceStatus>> InternalStatusPerComponent = new Dictionary<string, List<ServiceStatus>>();

        [DataMember]
        public List<ServiceStatus> MiscellaneousStatus { get; set; }

        /// <summary>
        /// The getter returns a new dictionary that shares the same lists, so adding to a returned
        /// list changes this status; the setter ignores every assignment.
        /// </summary>
        public Dictionary<string, List<ServiceStatus>> StatusPerComponent
        {
            get
            {
                return new Dictionary<string, List<ServiceStatus>>(InternalStatusPerComponent);
            }
            set
            {
                // Not allowing users to set this. This is a datacontract internal guard that needs a set accessor.
            }
        }

        #endregion Data Members

        /// <summary>
        /// Downstream latencies start at NO_REPLY_MILLISECONDS, so a status that was never merged
        /// or overridden reports no reply.
        /// </summary>
        public ServiceStatus()
        {
            CreationTime = DateTime.UtcNow;

            MiscellaneousStatus = new List<ServiceStatus>();

            AvgDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
            MaxDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
            MinDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
        }

        public static ServiceStatus CreateNotFunctionalStatus(Guid statusGuid, int hashCode, Type componentType)
        {
            return new ServiceStatus()
            {
                IsFunctional = false,
                StatusGuid = statusGuid,
                ComponentHashCode = hashCode,
                ComponentTypeName = componentType.Name,
                MinimumRedundancy = 0
            };
        }

        public static ServiceStatus CreateFunctionalStatus(Guid statusGuid, int hashCode, Type componentType)
        {
            return new ServiceStatus()
            {
                IsFunctional = true,
                StatusGuid = statusGuid,
                ComponentHashCode = hashCode,
                ComponentTypeName = componentType.Name,
                MinimumRedundancy = 1
            };
        }

        /// <summary>
        /// A null argument keeps the current value; OverrideLatencies(maxDownstreamLatency: 50)
        /// changes only the maximum.
        /// </summary>
        public void OverrideLatencies(double? latency = null, double? maxDownstreamLatency = null, double? minDownstreamLatency = null, double? averageDownstreamLatency = null)
        {
            RequestLatency = latency ?? RequestLatency;
            MaxDownstreamRequestLatency = maxDownstreamLatency ?? MaxDownstreamRequestLatency;
            MinDownstreamRequestLatency = minDownstreamLatency ?? MinDownstreamRequestLatency;
            AvgDownstreamRequestLatency = averageDownstreamLatency ?? AvgDownstreamRequestLatency;
        }

        /// <summary>
        /// Either returns true or throws ValidationException; it never returns false.
        /// </summary>
        public bool ThrowIfInvalid()
        {
            if (!ComponentHashCode.HasValue)
                throw new ValidationException($"{nameof(ComponentHashCode)} has not been set.");

            if (String.IsNullOrWhiteSpace(ComponentTypeName))
                throw new ValidationException($"{nameof(ComponentTypeName)} has not been set or is whitespace.");

            if (!StatusGuid.HasValue || StatusGuid == Guid.Empty)
                throw new ValidationException($"{nameof(StatusGuid)} has not been set.");

            return true;
        }

        /// <summary>
        /// A status created at time T with secondsValid 30 counts as expired only once the clock is
        /// strictly past T plus 30 seconds.
        /// </summary>
        public bool IsExpired(int secondsValid)
        {
            return CreationTime.AddSeconds(secondsValid) < DateTime.UtcNow;
        }

        /// <summary>
        /// Adds each child under its ComponentTypeName; an exception partway through keeps the
        /// children already added.
        /// </summary>
        public void AddChildren(params ServiceStatus[] children)
        {
            lock (_sync)
            {
                if (children == null)
                    throw new ArgumentNullException(nameof(children));

                if (children.Length == 0)
                    throw new ArgumentException(paramName: nameof(children), message: "no children were provided");

                foreach (var child in children)
                {
                    var childComponentName = child.ComponentTypeName;

                    if (String.IsNullOrWhiteSpace(childComponentName))
                        throw new InvalidOperationException($"Cannot add a {nameof(ServiceStatus)} where the {nameof(ComponentTypeName)} is null or whitespace.");

                    if (!(InternalStatusPerComponent.ContainsKey(childComponentName)))
                    {
                        InternalStatusPerComponent[childComponentName] = new List<ServiceStatus>();
                    }

                    // Duplicates are detected by StatusGuid and the first one is kept; two
                    // children with no guid count as equal, so only the first of them is stored.
                    if (!(InternalStatusPerComponent[childComponentName].Contains(child, new ServiceStatusComparer())))
                    {
                        InternalStatusPerComponent[childComponentName].Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a parent status from the siblings: redundancy and functional state follow the
        /// strategy flags, and min, max and average latency come from the functional siblings'
        /// RequestLatency.
        /// </summary>
        public static ServiceStatus MergeSiblings(MergeStrategy mergeStrategy, params ServiceStatus[] siblings)
        {
            if (siblings == null)
                throw new ArgumentNullException(nameof(siblings));

            if (siblings.Length == 0)
                throw new ArgumentException(paramName: nameof(siblings), message: "no siblings were provided");

            var status = new ServiceStatus();

            status.IsFunctional = false;

            // Homogenous is checked first, so a strategy carrying both flags merges as homogenous.
            if (mergeStrategy.HasFlag(MergeStrategy.Homogenous))
            {
                status.MinimumRedundancy = 0;
            }
            else if (mergeStrategy.HasFlag(MergeStrategy.Heterogenous))
            {
                // Starts at Int32.MaxValue so the first functional sibling's redundancy replaces
                // it; it stays at that value when no sibling is functional.
                status.MinimumRedundancy = Int32.MaxValue;
            }
            else
            {
                throw new ArgumentException(paramName: nameof(mergeStrategy), message: "The merge strategy does not contain a flag indicating whether siblings are Homogenous or Heterogenous.");
            }

            status.AvgDownstreamRequestLatency = 0;
            status.MaxDownstreamRequestLatency = 0;
            // Starts at NO_REPLY_MILLISECONDS so that any functional sibling's latency below it
            // replaces it.
            status.MinDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;

            double sumDownstreamLatency = 0;
            bool atLeastOneDownstreamIsNotFunctional = false;
            bool atLeastOneDownstreamIsFunctional = false;
            bool atLeastOneSiblingExists = false;

            foreach (var sibling in siblings)
            {
                // Null siblings are skipped and neither counted nor added as children.
                if (sibling != null)
                {
                    if (String.IsNullOrWhiteSpace(sibling.ComponentTypeName))
                        throw new InvalidOperationException($"Cannot add a {nameof(ServiceStatus)} where the {nameof(ComponentTypeName)} is null or whitespace.");

                    atLeastOneSiblingExists = true;

                    if (sibling.IsFunctional)
                    {
                        atLeastOneDownstreamIsFunctional = true;

                        if (mergeStrategy.HasFlag(MergeStrategy.Homogenous))
                        {
                            // Homogenous redundancy counts the functional siblings; heterogenous
                            // redundancy takes the smallest MinimumRedundancy among them.
                            status.MinimumRedundancy++;
                        }
                        else if (mergeStrategy.HasFlag(MergeStrategy.Heterogenous))
                        {
                            status.MinimumRedundancy = status.MinimumRedundancy > sibling.MinimumRedundancy ? sibling.MinimumRedundancy : status.MinimumRedundancy;
                        }
                        else
                        {
                            throw new ArgumentException(paramName: nameof(mergeStrategy), message: "The merge strategy does not contain a flag indicating whether siblings are Homogenous or Heterogenous.");
                        }

                        // Only functional siblings contribute to the latency sum, minimum and
                        // maximum.
                        sumDownstreamLatency += sibling.RequestLatency;

                        if (sibling.RequestLatency < status.MinDownstreamRequestLatency)
                        {
                            status.MinDownstreamRequestLatency = sibling.RequestLatency;
                        }

                        if (sibling.RequestLatency > status.MaxDownstreamRequestLatency)
                        {
                            status.MaxDownstreamRequestLatency = sibling.RequestLatency;
                        }
                    }
                    else
                    {
                        atLeastOneDownstreamIsNotFunctional = true;
                    }

                    // Every non-null sibling becomes a child, whether functional or not.
                    status.AddChildren(sibling);
                }
            }

            // Check if we're using And or Or logic.
            if (mergeStrategy.HasFlag(MergeStrategy.AtLeastOneRequired))
            {
                // AtLeastOneRequired is checked before AllRequired, so a strategy carrying both
                // uses the at-least-one rule.
                status.IsFunctional = atLeastOneDownstreamIsFunctional;
            }
            else if (mergeStrategy.HasFlag(MergeStrategy.AllRequired))
            {
                status.IsFunctional = !atLeastOneDownstreamIsNotFunctional;
            }
            else
            {
                throw new ArgumentException(paramName: nameof(mergeStrategy), message: "The merge strategy does not contain a flag indicating whether siblings are AllRequired to be functional or AtLeastOne.");
            }

            // The response time strategies take the fastest or the slowest functional sibling.
            if (atLeastOneDownstreamIsFunctional && mergeStrategy.HasFlag(MergeStrategy.DegradedWhenMinRedundency_MinimumResponseTime))
            {
                // Without either response-time flag, or without a functional sibling, the merged
                // RequestLatency stays 0.
                status.RequestLatency = status.MinDownstreamRequestLatency;
            }
            else if (atLeastOneDownstreamIsFunctional && mergeStrategy.HasFlag(MergeStrategy.DegradedWhenAnyDegraded_MaximumResponseTime))
            {
                status.RequestLatency = status.MaxDownstreamRequestLatency;
            }

            // This ensures we don't get a divide by zero exception if we weren't given any siblings.
            if (status.MinimumRedundancy > 0)
            {
                // Homogenous example: functional latencies 10 and 30 plus one failed sibling give
                // redundancy 2, sum 40, average 20, min 10 and max 30.
                status.AvgDownstreamRequestLatency = sumDownstreamLatency / status.MinimumRedundancy;
            }

            // When every sibling was null, all three downstream latencies report
            // NO_REPLY_MILLISECONDS.
            if (!atLeastOneSiblingExists)
            {
                status.MinDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
                status.MaxDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
                status.AvgDownstreamRequestLatency = ServiceStatus.NO_REPLY_MILLISECONDS;
            }

            return status;
        }

        /// <summary>
        /// Returns this status or the first descendant with the given guid, or null when none
        /// matches.
        /// </summary>
        public ServiceStatus FindStatus(Guid statusGuid)
        {
            lock (_sync)
            {
                return FindStatusImpl(this, statusGuid); // initialize the visited objects in the impl because the HashSet caches the hashcode.
            }
        }

        /// <summary>
        /// Searches MiscellaneousStatus before the component children, depth-first, and the shared
        /// visited set keeps shared or cyclic references from being searched twice.
        /// </summary>
        private ServiceStatus FindStatusImpl(ServiceStatus status, Guid statusGuid, HashSet<object> _visitedObjects = null)
        {
            lock (_sync)
            {
                if (_visitedObjects == null)
                {
                    _visitedObjects = new HashSet<object>();
                }

                if (!_visitedObjects.Contains(this))
                {
                    // An unset _statusGuid never equals the requested guid, so statuses without a
                    // guid are searched through but never returned.
                    if (_statusGuid == statusGuid)
                    {
                        return this;
                    }
                    else
                    {
                        _visitedObjects.Add(this);

                        foreach (var misc in this.MiscellaneousStatus)
                        {
                            var resultStatus = misc.FindStatusImpl(misc, statusGuid, _visitedObjects);
                            if (resultStatus != null)
                                return resultStatus;
                        }

                        foreach (var statuses in this.InternalStatusPerComponent.Values)
                        {
                            foreach (var componentStatus in statuses)
                            {
                                var resultStatus = componentStatus.FindStatusImpl(componentStatus, statusGuid, _visitedObjects);
                                if (resultStatus != null)
                                    return resultStatus;
                            }
                        }
                    }
                }

                return null;
            }
        }
    }

    /// <summary>
    /// Treats two statuses as equal when both StatusGuid values are unset or both hold the same
    /// guid.
    /// </summary>
    public class ServiceStatusComparer : EqualityComparer<ServiceStatus>
    {
        public override bool Equals(ServiceStatus x, ServiceStatus y)
        {
            var xValue = x.StatusGuid;
            var yValue = y.StatusGuid;

            if (xValue.HasValue != yValue.HasValue)
            {
                return false;
            }
            else if (!xValue.HasValue) // neither are "has value"
            {
                return true;
            }
            else // both are "has value"
            {
                return xValue.Value == yValue.Value;
            }
        }

        public override int GetHashCode(ServiceStatus obj)
        {
            // Enumerable.Contains with a comparer, as AddChildren uses it, calls only Equals, so
            // this hash code does not affect that check.
            return obj.GetHashCode();
        }
    }
}
