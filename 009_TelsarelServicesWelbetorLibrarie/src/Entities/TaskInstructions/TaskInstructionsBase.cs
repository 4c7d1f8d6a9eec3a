/*
 * Abstract root for task instruction payloads. It provides ToJson for all derived types.
 */
using Newtonsoft.Json;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    /// <summary>
    /// TaskInstructionsBase
    /// </summary>
    public abstract class TaskInstructionsBase
    {
        public string ToJson()
        {
            // SerializeObject uses the runtime type, so the properties of the derived class are
            // included.
            return JsonConvert.SerializeObject(this);
        }
    }
}
