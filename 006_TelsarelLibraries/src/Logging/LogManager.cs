/*
 * Each call returns a new Logger wrapping log4net for type.
 */
using System;

namespace Telsarel.Libraries.Logging
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new Logger(type);
        }
    }
}
