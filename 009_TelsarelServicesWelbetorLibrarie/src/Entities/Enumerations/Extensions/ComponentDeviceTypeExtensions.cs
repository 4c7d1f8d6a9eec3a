/*
 * Maps the ComponentDeviceType enum to a display name, to two device family tests, and to a
 * firmware directory name. The directory name can also depend on a PCI version number and a
 * terminal name. Every method logs a Begin line and an End line through one shared logger. Each
 * method logs and rethrows any exception. The firmware mapping throws NotSupportedException for
 * five listed types, and it builds that message by calling ToFullName.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations.Extensions
{
    public static class ComponentDeviceTypeExtensions
    {
        /// <summary>
        /// A static initializer runs once for the class, and GetCurrentMethod there resolves to the
        /// type initializer, so DeclaringType names this class as the logger source.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returned by ToFullName and ToFirmwareDirectoryName for Unknown and for any value not
        /// listed, including out-of-range enum casts.
        /// </summary>
        private const string UnknownName = "Unknown";
        private const int PciVersion3 = 3;
        private const int PciVersion4 = 4;

        /// <summary>
        /// Returns a vendor and model string through a switch. For example, L3000RBA yields
        /// "Ingenico Lane 3000" and Mx915P2PE yields "Verifone MX915 P2PE".
        /// </summary>
        public static string ToFullName(this ComponentDeviceType deviceType)
        {
            Logger.Info("Begin: Parameters: deviceType={0}", deviceType);

            // Starts at Unknown so that the finally block has a value to log even if the switch
            // never assigns one.
            var deviceFullName = UnknownName;
            try
            {
                switch (deviceType)
                {
                    case ComponentDeviceType.iPP320CAN:
                        deviceFullName = "Ingenico iPP320 CAN";
                        break;
                    case ComponentDeviceType.iCM122RBA:
                        deviceFullName = "Ingenico iCM122 RBA";
                        break;
                    case ComponentDeviceType.iMP352RBA:
                        deviceFullName = "Ingenico iMP352 RBA";
                        break;
                    case ComponentDeviceType.iMP627RBA:
                        deviceFullName = "Ingenico iMP627 RBA";
                        break;
                    case ComponentDeviceType.iMP657RBA:
                        deviceFullName = "Ingenico iMP657 RBA";
                        break;
                    case ComponentDeviceType.iPP320RBA:
                        deviceFullName = "Ingenico iPP320 RBA";
                        break;
                    case ComponentDeviceType.iPP350RBA:
                        deviceFullName = "Ingenico iPP350 RBA";
                        break;
                    case ComponentDeviceType.iSC250RBA:
                        deviceFullName = "Ingenico iSC250 RBA";
                        break;
                    case ComponentDeviceType.iSC350RBA:
                        deviceFullName = "Ingenico iSC350 RBA";
                        break;
                    case ComponentDeviceType.iSC480RBA:
                        deviceFullName = "Ingenico iSC480 RBA";
                        break;
                    case ComponentDeviceType.iWL250RBA:
                        deviceFullName = "Ingenico iWL250 RBA";
                        break;
                    case ComponentDeviceType.iWL252RBA:
                        deviceFullName = "Ingenico iWL252 RBA";
                        break;
                    case ComponentDeviceType.iWL258RBA:
                        deviceFullName = "Ingenico iWL258 RBA";
                        break;
                    case ComponentDeviceType.iUP250RBA:
                        deviceFullName = "Ingenico iUP250 RBA";
                        break;
                    case ComponentDeviceType.iUC285RBA:
                        deviceFullName = "Ingenico iUC285 RBA";
                        break;
                    case ComponentDeviceType.L3000RBA:
                        deviceFullName = "Ingenico Lane 3000";
                        break;
                    case ComponentDeviceType.L3600RBA:
                        deviceFullName = "Ingenico Lane 3600";
                        break;
                    case ComponentDeviceType.L5000RBA:
                        deviceFullName = "Ingenico Lane 5000";
                        break;
                    case ComponentDeviceType.L7000RBA:
                        deviceFullName = "Ingenico Lane 7000";
                        break;
                    case ComponentDeviceType.L8000RBA:
                        deviceFullName = "Ingenico Lane 8000";
                        break;
                    case ComponentDeviceType.Link2500:
                        deviceFullName = "Ingenico Link 2500";
                        break;
                    case ComponentDeviceType.Move5000:
                        deviceFullName = "Ingenico Move 5000";
                        break;
                    case ComponentDeviceType.Mx915P2PE:
                        deviceFullName = "Verifone MX915 P2PE";
                        break;
                    case ComponentDeviceType.Mx925P2PE:
                        deviceFullName = "Verifone MX925 P2PE";
                        break;
                    case ComponentDeviceType.Self2000:
                        deviceFullName = "Ingenico Self 2000";
                        break;
                    case ComponentDeviceType.Self3000:
                        deviceFullName = "Ingenico Self 3000";
                        break;
                    case ComponentDeviceType.Self4000:
                        deviceFullName = "Ingenico Self 4000";
                        break;
                    case ComponentDeviceType.Self5000:
                        deviceFullName = "Ingenico Self 5000";
                        break;
                    case ComponentDeviceType.Self70008000:
                        deviceFullName = "Ingenico Self 7000/8000";
                        break;
                    // Explicit Unknown shares the default arm, so an undefined numeric enum value
                    // also maps to "Unknown" and never throws.
                    case ComponentDeviceType.Unknown:
                    default:
                        deviceFullName = UnknownName;
                        break;
                }

                return deviceFullName;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while converting to the full device name.", ex);
                throw;
            }
            finally
            {
                // Runs after both the return and a rethrow, so every call logs an End line.
                Logger.Info("End: Result={0}", deviceFullName);
            }
        }

        /// <summary>
        /// Returns true for the Lane models, Link2500, Move5000 and the Self models, and false for
        /// everything else. That includes iPP320CAN, the two Verifone types and Unknown.
        /// </summary>
        public static bool IsTetra(this ComponentDeviceType deviceType)
        {
            Logger.Info("Begin: Parameters: deviceType={0}", deviceType);

            const string UnknownName = "Unknown";
            var deviceFullName = UnknownName;
            try
            {
                // The two true groups could be merged into one arm without changing the result;
                // they are only split visually.
                switch (deviceType)
                {
                    case ComponentDeviceType.L3000RBA:
                    case ComponentDeviceType.L3600RBA:
                    case ComponentDeviceType.L5000RBA:
                    case ComponentDeviceType.L7000RBA:
                    case ComponentDeviceType.L8000RBA:
                    case ComponentDeviceType.Link2500:
                        return true;
                    case ComponentDeviceType.Move5000:
                    case ComponentDeviceType.Self2000:
                    case ComponentDeviceType.Self3000:
                    case ComponentDeviceType.Self4000:
                    case ComponentDeviceType.Self5000:
                    case ComponentDeviceType.Self70008000:
                        return true;

                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while converting to the device firmware folder name.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", deviceFullName);
            }
        }

        /// <summary>
        /// Returns true for iPP320CAN and the i-prefixed RBA models, and false otherwise. No type
        /// is true for both this method and IsTetra. Mx915P2PE, Mx925P2PE and Unknown are false for
        /// both.
        /// </summary>
        public static bool IsRba(this ComponentDeviceType deviceType)
        {
            Logger.Info("Begin: Parameters: deviceType={0}", deviceType);

            const string UnknownName = "Unknown";
            var deviceFullName = UnknownName;
            try
            {
                switch (deviceType)
                {
                    case ComponentDeviceType.iPP320CAN:
                    case ComponentDeviceType.iCM122RBA:
                    case ComponentDeviceType.iMP352RBA:
                    case ComponentDeviceType.iMP627RBA:
                    case ComponentDeviceType.iMP657RBA:
                    case ComponentDeviceType.iPP320RBA:
                    case ComponentDeviceType.iPP350RBA:
                    case ComponentDeviceType.iSC250RBA:
                    case ComponentDeviceType.iSC350RBA:
                    case ComponentDeviceType.iSC480RBA:
                    case ComponentDeviceType.iWL250RBA:
                    case ComponentDeviceType.iWL252RBA:
                    case ComponentDeviceType.iWL258RBA:
                    case ComponentDeviceType.iUP250RBA:
                    case ComponentDeviceType.iUC285RBA:
                        return true;

                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while converting to the device firmware folder name.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", deviceFullName);
            }
        }



        /// <summary>
        /// Builds the folder name in one of three ways. Fixed-name models ignore pciVersion. Four
        /// models append it, so iSC480RBA with pciVersion 4 gives "iSC480v4". iUP250RBA branches on
        /// both pciVersion and terminalName. pciVersion is not range-checked, so 0 would give
        /// "iSC480v0".
        /// </summary>
        public static string ToFirmwareDirectoryName(this ComponentDeviceType deviceType, int pciVersion, string terminalName)
        {
            Logger.Info("Begin: Parameters: deviceType={0}, pciVersion={1}, terminalName={2}", deviceType, pciVersion, terminalName);

            var deviceFullName = UnknownName;
            try
            {
                switch (deviceType)
                {
                    case ComponentDeviceType.iCM122RBA:
                        deviceFullName = "iCM122";
                        break;
                    case ComponentDeviceType.iMP352RBA:
                        deviceFullName = "iMP352";
                        break;
                    case ComponentDeviceType.iMP627RBA:
                        deviceFullName = "iMP627";
                        break;
                    case ComponentDeviceType.iMP657RBA:
                        deviceFullName = "iMP657";
                        break;
                    case ComponentDeviceType.iPP320RBA:
                        // The version number is interpolated as-is after a literal "v", giving
                        // names such as "iPP320v3".
                        deviceFullName = $"iPP320v{pciVersion}";
                        break;
                    case ComponentDeviceType.iPP350RBA:
                        deviceFullName = $"iPP350v{pciVersion}";
                        break;
                    case ComponentDeviceType.iSC250RBA:
                        deviceFullName = $"iSC250v{pciVersion}";
                        break;
                    case ComponentDeviceType.iSC480RBA:
                        deviceFullName = $"iSC480v{pciVersion}";
                        break;
                    case ComponentDeviceType.iWL252RBA:
                        deviceFullName = "iWL252";
                        break;
                    case ComponentDeviceType.iWL258RBA:
                        deviceFullName = "iWL258";
                        break;
                    case ComponentDeviceType.iUP250RBA:
                        // Version 3 gives "iUP250" and ignores terminalName. Any other version
                        // gives "iUP250LE" when terminalName equals exactly "iUP250LE" (ordinal,
                        // case-sensitive). Otherwise it gives "iUP250LEv" plus the version, so
                        // version 4 with a null name gives "iUP250LEv4".
                        if (pciVersion == PciVersion3)
                        {
                            deviceFullName = "iUP250";
                        }
                        else
                        {
                            deviceFullName = terminalName == "iUP250LE" ? "iUP250LE" : $"iUP250LEv{pciVersion}";
                        }
                        break;
                    case ComponentDeviceType.iUC285RBA:
                        deviceFullName = "iUC285";
                        break;

                    case ComponentDeviceType.L3000RBA:
                        deviceFullName = "Lane3000";
                        break;
                    case ComponentDeviceType.L3600RBA:
                        deviceFullName = "Lane3600";
                        break;
                    case ComponentDeviceType.L5000RBA:
                        deviceFullName = "Lane5000";
                        break;
                    case ComponentDeviceType.L7000RBA:
                        deviceFullName = "Lane7000";
                        break;
                    case ComponentDeviceType.L8000RBA:
                        deviceFullName = "Lane8000";
                        break;
                    case ComponentDeviceType.Link2500:
                        deviceFullName = "Link2500";
                        break;
                    case ComponentDeviceType.Move5000:
                        deviceFullName = "Move5000";
                        break;
                    case ComponentDeviceType.Self2000:
                        // Self folder names contain a space, unlike the Lane and Link names.
                        deviceFullName = "Self 2000";
                        break;
                    case ComponentDeviceType.Self3000:
                        deviceFullName = "Self 3000";
                        break;
                    case ComponentDeviceType.Self4000:
                        deviceFullName = "Self 4000";
                        break;
                    case ComponentDeviceType.Self5000:
                        deviceFullName = "Self 5000";
                        break;
                    case ComponentDeviceType.Self70008000:
                        // The combined Self70008000 type maps to the single "Self 8000" folder.
                        deviceFullName = "Self 8000";
                        break;


                    // These five types are rejected rather than mapped. The exception passes
                    // through the catch below, which logs and rethrows it, and the finally block
                    // then logs Result as "Unknown".
                    case ComponentDeviceType.iPP320CAN:
                    case ComponentDeviceType.iSC350RBA:
                    case ComponentDeviceType.iWL250RBA:
                    case ComponentDeviceType.Mx915P2PE:
                    case ComponentDeviceType.Mx925P2PE:
                        throw new NotSupportedException($"Device type {deviceType} ({ToFullName(deviceType)}) is not supported.");
                    // Unknown and unlisted values return "Unknown" instead of throwing, so callers
                    // must check for that string themselves.
                    case ComponentDeviceType.Unknown:
                    default:
                        deviceFullName = UnknownName;
                        break;
                }

                return deviceFullName;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while converting to the device firmware folder name.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", deviceFullName);
            }
        }
    }
}
