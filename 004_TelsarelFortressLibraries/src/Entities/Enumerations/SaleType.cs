namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Types for a sale
    /// </summary>
    public enum SaleType
    {
        /// <summary>
        /// Sale is zero, so an unset SaleType reads as an ordinary sale.
        /// </summary>
        Sale    = 0,
        Refund  = 1,
        Cashout = 2,
    }
}
