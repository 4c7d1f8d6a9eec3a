/*
 * Five small enums live here. IntegrationType, ObjectType and PanelType start at None = 0, so
 * their default is named. EphemeralWorkflow and PageType start at 1, so their default zero matches
 * no member.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security.Enumerations
{
    public enum EphemeralWorkflow
    {
        ConnectUtgToWelbetor = 1
    }

    public enum IntegrationType
    {
        None = 0,
        All = 1,
        Tender = 2,
    }

    public enum ObjectType
    {
        None = 0,
        All = 1,
        Discount = 2,
        OrganizationStandard = 3,
        OrganizationRoot = 4,
        OrganizationReseller = 5,
        MerchantStandard = 6,
        EphemeralWorkflow = 7
    }

    public enum PageType
    {
        LandingPage = 1,
        LoginPage = 2
    }

    public enum PanelType
    {
        None = 0,
        Left = 1,
        Right = 2,
        Center = 3
    }
}
