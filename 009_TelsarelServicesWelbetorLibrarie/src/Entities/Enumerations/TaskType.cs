/*
 * Kinds of task, grouped by value: lifecycle control, configuration and component info, upgrades,
 * device updates, offline mode and log upload.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum TaskType
    {
        Unknown                         = 0,

        Start                           = 1,
        Stop                            = 2,
        Restart                         = 3,

        UpdateConfig                    = 4,
        SyncConfigs                     = 5,
        UpdateComponentInfo             = 6,
        ResetSerialSlot                 = 7,

        UpgradeOrDowngradeComponent     = 8,
        UpgradeOrDowngradeAgent         = 9,

        UpdateDeviceForms               = 10,
        UpdateDeviceFirmware            = 11,

        /// <summary>
        /// No member uses 12 or 14, so those numbers cast to unnamed values.
        /// </summary>
        OfflineMode                     = 13,

        UploadLogsAndTrace              = 15,
    }
}
