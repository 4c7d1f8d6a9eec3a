/*
 * Task instructions for a device forms update. They carry the device type, ApiTid and the form's
 * business entity, id and name.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public class UpdateDeviceFormsInstructions : TaskInstructionsBase
    {
        public ComponentDeviceType DeviceType { get; set; }

        public string ApiTid { get; set; }

        public int FormBusinessEntityId { get; set; }

        public int FormId { get; set; }

        public string FormName { get; set; }
    }
}
