namespace Telsarel.Fortress.Libraries.Entities.Vt4.Enumerations
{
    /// <summary>
    /// No zero member, so a default SaleStatus matches no named state.
    /// </summary>
    public enum SaleStatus
    {
        Pending = 1,
        Complete = 2,
        Cancelled = 3,
        /// <summary>
        /// Used to qualify sales recovered from offline machines
        /// </summary>
        CompletedOffline = 4
    }
}
