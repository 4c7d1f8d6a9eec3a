/*
 * Defines the recognised device-mode strings and classifies a mode as RS-232 or Ethernet,
 * comparing ordinally without regard to case.
 */
using System;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public static class DeviceMode
    {
        public const string Rs232 = "rs232";

        public const string TcpDirect = "tcpDirect";

        public const string TcpStub = "tcpStub";

        public static bool IsRs232(string deviceMode)
        {
            return string.Equals(deviceMode, Rs232, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both tcpDirect and tcpStub count as Ethernet, so "TCPSTUB" returns true, while null,
        /// empty or any other value returns false.
        /// </summary>
        public static bool IsEthernet(string deviceMode)
        {
            return
                string.Equals(deviceMode, TcpDirect, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(deviceMode, TcpStub, StringComparison.OrdinalIgnoreCase);
        }
    }
}
