/*
 * Reads the .NET Framework 4.x "Release" DWORD from the 32-bit view of HKLM and maps it to a
 * version label through a descending ladder of thresholds. GetVersion and GetVersionWithReleaseKey
 * both call GetReleaseKey, then GetVersionFromReleaseKey. Each method logs entry and exit and
 * rethrows any error after logging it.
 */
using System;
using System.Reflection;
using Telsarel.Libraries.Logging;
using Microsoft.Win32;


namespace Telsarel.Libraries.Utilities
{
    /// <summary>
    /// Class to determine which version of .NET Framework is installed.
    /// </summary>
    public static class DotNetVersionHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE whose Release value holds the installed 4.x release
        /// number.
        /// </summary>
        const string RegistrySubKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        const string RegistryReleaseKey = "Release";

        /// <summary>
        /// Logged as the result when a call fails, since result is reassigned only after both calls
        /// succeed; the exception is still rethrown.
        /// </summary>
        const string DefaultVersionResult = "Unknown";


        /// <summary>
        /// Checking the version using >= will enable forward compatibility, 
        /// however you should always compile your code on newer versions of
        /// the framework to ensure your app works the same. 
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            Logger.Info("Begin");
            string result = DefaultVersionResult;

            try
            {
                result = GetVersionFromReleaseKey(GetReleaseKey());

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while retrieving the .NET version number.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        public static string GetVersionWithReleaseKey()
        {
            Logger.Info("Begin");
            string result = DefaultVersionResult;

            try
            {
                int releaseKey = GetReleaseKey();
                // Appends the raw key in parentheses, so 461808 gives "4.7.2 (461808)" and a
                // missing key gives "No 4.5 or later version detected (0)".
                result = GetVersionFromReleaseKey(releaseKey) + " (" + releaseKey + ")";

                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while retrieving the .NET version number (with release key).", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Opens RegistryView.Registry32 regardless of process bitness. A missing subkey or value
        /// leaves 0, which GetVersionFromReleaseKey maps to "No 4.5 or later version detected". A
        /// value that is not a DWORD fails the int cast, and that exception is rethrown.
        /// </summary>
        public static int GetReleaseKey()
        {
            Logger.Info("Begin");
            int result = 0; // remains 0 when the registry key isn't found.

            try
            {
                // Opens the registry key for the .NET Framework entry.
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegistrySubKey))
                {
                    if (ndpKey != null && ndpKey.GetValue(RegistryReleaseKey) != null)
                        result = (int)ndpKey.GetValue(RegistryReleaseKey);
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Info("An error has occurred while retrieving the .NET release key.", ex);
                throw;
            }
            finally {
                Logger.Info("End: Result={0}", result);
            }
        }
        /// <summary>
        /// Thresholds are checked from highest to lowest, so the first one the key reaches wins.
        /// For example, 394803 passes 394802 but is below 460798, so it yields "4.6.2", and
        /// anything at or above 528040 yields "4.8+". Keys below 378389, including 0, fall to the
        /// last branch.
        /// </summary>
        public static string GetVersionFromReleaseKey(int releaseKey)
        {
            Logger.Info("Begin: Parameters: releaseKey={0}", releaseKey);
            string result = string.Empty;

            try {
                //Checking the release key, see https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed

                if (releaseKey >= 528040) 
                    result = "4.8+";
                else
                if (releaseKey >= 461808)
                    result = "4.7.2";
                else
                if (releaseKey >= 461308)
                    result = "4.7.1";
                else
                if (releaseKey >= 460798)
                    result = "4.7";
                else
                if (releaseKey >= 394802)
                    result = "4.6.2";
                else
                if (releaseKey >= 394254)
                    result = "4.6.1";
                else
                if (releaseKey >= 393295)
                    result = "4.6";
                else
                if ((releaseKey >= 379893))
                    result = "4.5.2";
                else
                if ((releaseKey >= 378675))
                    result = "4.5.1";
                else
                if ((releaseKey >= 378389))
                    result = "4.5";
                else
                    result = "No 4.5 or later version detected";
                    
                return result;
            }
            catch (Exception ex) {
                Logger.Info("An error has occurred while getting the .NET version number from a release key.", ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }
    }
}
