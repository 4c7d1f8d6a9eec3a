namespace Telsarel.Fortress.Libraries
{
    /// <summary>
    /// Sub type of an organization unit (BusinessEntity.BusinessEntitySubTypeId).
    /// </summary>
    public enum OrgSubType
    {
        Standard = 1,
        Root = 2,
        Reseller = 3
    }
}
