/*
 * Lists the kinds of business entity, numbered from 1.
 */
namespace Telsarel.Fortress.Libraries
{
    public enum BusinessEntityTypeEnum
    {
        Merchant = 1,
        OrganizationUnit = 2
    }
}
