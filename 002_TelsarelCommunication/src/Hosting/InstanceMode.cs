/*
 * Whether a single instance or multiple instances are used.
 */
using System;

namespace Telsarel.Communication.Hosting
{
    public enum InstanceMode
    {
        Single,
        Multiple
    }
}
