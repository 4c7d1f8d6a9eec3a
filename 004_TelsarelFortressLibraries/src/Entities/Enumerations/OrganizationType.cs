/*
 * Organization kinds; Default is zero, so an unset value reads as Default.
 */
namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    public enum OrganizationType
    {
        Default = 0,
        Standard = 1,
        Root = 2,
        Reseller = 3
    }
}
