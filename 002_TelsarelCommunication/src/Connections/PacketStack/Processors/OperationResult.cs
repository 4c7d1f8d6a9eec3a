/*
 * Outcome codes for processor operations: success, timeout, cancellation or shutdown.
 */
namespace Telsarel.Communication.Connections.PacketStack.Processors
{
    public enum OperationResult
    {
         Success,
         Timeout,
         OperationCanceled,
         Shutdown = 2
    }
}
