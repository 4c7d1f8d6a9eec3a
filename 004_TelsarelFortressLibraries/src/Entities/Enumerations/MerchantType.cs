/*
 * Merchant categories; Default is zero, so an unset value reads as Default.
 */
namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    public enum MerchantType
    {
        Default = 0,
        FoodAndBeverage = 1,
        Retail = 2
    }
}
