/*
 * Flags enum of endpoint states. Each value is a distinct bit, so states combine and are tested
 * with a bitmask.
 */
using System;

namespace Telsarel.Communication.Endpoints
{
    [Flags]
    public enum ConnectionStatus
    {
        Created = 8,
        Startup = 16,
        Listening = 64,
        Connected = 512,
        Connecting = 1024,
        ExchangingKeys = 2048,
        Faulted = 8192,
        ShutdownPending = 32768,
        Shutdown = 65536,
        Busy = 1048576
    }
}
