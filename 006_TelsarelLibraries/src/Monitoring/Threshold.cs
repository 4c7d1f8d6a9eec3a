/*
 * Error is 6 and includes Warn's bit, so HasFlag(Warn) is true for Error.
 */
using System;

namespace Telsarel.Libraries.Monitoring
{
    [Flags]
    enum Threshold
    {
        None = 1,
        Warn = 1 << 1,
        Error = 1 << 2 | Warn
    }
}
