/*
 * Workflow states with spaced values from Unstarted 0 to Archived 256.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum TaskWorkflowState
    {
        Unstarted                   = 0,

        InProgress                  = 8,
        InProgressWaitingOnUtg      = 16,

        Succeeded                   = 32,
        /// <summary>
        /// Completed shares 32 with Succeeded, so the two compare equal and ToString on 32 may give
        /// either name.
        /// </summary>
        Completed                   = 32,


        BusyRetryable               = 48,


        AbortedRetryable            = 56,
        FailedRetryable             = 64,

        Failed                      = 128,


        Archived                    = 256,
    }
}
