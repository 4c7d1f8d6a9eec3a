/*
 * Task instructions for a device firmware update. DeviceType, PciVersion and TerminalName match
 * the inputs of ToFirmwareDirectoryName. The remaining fields carry form and file details and a
 * flag saying whether firmware is included.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    public class UpdateDeviceFirmwareInstructions : TaskInstructionsBase
    {
        public ComponentDeviceType DeviceType { get; set; }

        public int PciVersion { get; set; }

        public string TerminalName { get; set; }

        public string ApiTid { get; set; }

        public int FormBusinessEntityId { get; set; }

        public int FormId { get; set; }

        public string FormName { get; set; }

        public string FileName { get; set; }

        public bool IncludesFirmware { get; set; }
    }
}
