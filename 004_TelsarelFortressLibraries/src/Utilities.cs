/*
 * Makes sure an image directory exists, reporting the outcome as a bool instead of throwing.
 */
using Telsarel.Libraries.Logging;
using System;
using System.IO;

namespace Telsarel.Fortress.Libraries
{
    public static class Utilities
    {
        /// <summary>
        /// Returns true if the path already existed or was created, with CreateDirectory also
        /// making any missing parent folders; any exception, such as from a null or malformed path
        /// or denied access, is swallowed and gives false.
        /// </summary>
        public static bool CreateImageDirectory(string baseImagePath)
        {
            bool retval = false;
            try
            {
                if (!Directory.Exists(baseImagePath))
                {
                    Directory.CreateDirectory(baseImagePath);
                    retval = true;
                }
                else
                    retval = true;
            }
            catch (Exception)
            {
            }
            return retval;
        }
    }
}
