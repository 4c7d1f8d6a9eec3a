namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Type of business entity in the hierarchy
    /// </summary>
    public enum BusinessEntityType
    {
        /// <summary>
        /// No zero member, so a default-initialized value matches neither type.
        /// </summary>
        Merchant = 1,
        OrganizationUnit = 2,
    }
}
