/*
 * Returns the ISO 4217 currency code of the culture's region, for example USD for en-US.
 */
using System.Globalization;

namespace Telsarel.Libraries.Globalization
{
    public static class CultureInfoExtensions
    {
        public static string CurrencyAbbreviation(this CultureInfo ci)
        {
            var clone = (CultureInfo)ci.Clone();
            return new RegionInfo(clone.Name).ISOCurrencySymbol;
        }
    }
}
