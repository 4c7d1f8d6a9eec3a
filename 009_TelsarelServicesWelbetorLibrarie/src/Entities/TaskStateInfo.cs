/*
 * Tracks a task's run: its workflow state, start time, reason, exception, current component status
 * and a string-to-string execution context. StartTask moves the state to InProgress and stamps the
 * start time. ToString renders the whole object as JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class TaskStateInfo
    {
        [DataMember]
        public Dictionary<string, string> ExecutionContext { get; set; }

        [DataMember]
        public DateTime? TaskStartedTime { get; set; }

        [DataMember]
        public TaskWorkflowState WorkflowState { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public Exception Exception { get; set; }

        [DataMember]
        [LogFormatter(WriteToLog = false)]
        public ComponentStatus CurrentStatus { get; set; }

        public TaskStateInfo()
        {
            // The context starts empty rather than null, so entries can be added right after
            // construction.
            ExecutionContext = new Dictionary<string, string>();
        }

        /// <summary>
        /// Sets the TaskStartedTime (if not previously set).
        /// </summary>
        public void StartTask()
        {
            // A second call while already InProgress keeps the first start time. A call from any
            // other state resets the start time to now.
            if (WorkflowState != TaskWorkflowState.InProgress)
            {
                TaskStartedTime = DateTime.UtcNow;
                WorkflowState = TaskWorkflowState.InProgress;
            }

            // Covers an object already marked InProgress but with no start time, such as one
            // deserialized with TaskStartedTime missing.
            if (!TaskStartedTime.HasValue)
            {
                TaskStartedTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Serializes this instance to a JSON string.
        /// </summary>
        /// <returns>Serialized values.</returns>
        public override string ToString()
        {
            try
            {
                return JsonConvert.SerializeObject(this);
            }
            catch (Exception)
            {
                // A serialization failure returns this fixed text instead of throwing.
                return "There was an error during ToString operation.";
            }
        }

    }
}
