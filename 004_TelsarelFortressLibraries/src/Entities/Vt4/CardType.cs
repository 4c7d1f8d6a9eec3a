/*
 * Maps two-letter card type codes to display names. Each constant's name is its own code, so
 * GetDescription returns the constant named like its input, and IsValid accepts exactly the eleven
 * codes the switch knows; both are string extension methods and compare case-sensitively. A new
 * code must be added in all three places to stay consistent.
 */
using System;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    public static class CardType
    {
        public const string AX = "American Express";
        public const string MC = "MasterCard";
        public const string NS = "Discover";
        public const string PL = "Private Label";
        public const string VS = "Visa";
        public const string GC = "Gift Card";
        public const string YC = "It's Your Card";
        public const string DB = "Debit";
        public const string SR = "Sears";
        public const string SC = "Sears Canada";
        public const string JC = "JCB";

        /// <summary>
        /// Example: "VS".IsValid() is true, while "vs" and null give false.
        /// </summary>
        public static bool IsValid(this string cardType)
        {
            return cardType == "AX" ||
                   cardType == "MC" ||
                   cardType == "NS" ||
                   cardType == "PL" ||
                   cardType == "VS" ||
                   cardType == "GC" ||
                   cardType == "YC" ||
                   cardType == "DB" ||
                   cardType == "SR" ||
                   cardType == "SC" ||
                   cardType == "JC";
        }

        public static string GetDescription(this string cardType)
        {
            switch (cardType)
            {
                case "AX": return CardType.AX;
                case "MC": return CardType.MC;
                case "NS": return CardType.NS;
                case "PL": return CardType.PL;
                case "VS": return CardType.VS;
                case "GC": return CardType.GC;
                case "YC": return CardType.YC;
                case "DB": return CardType.DB;
                case "SR": return CardType.SR;
                case "SC": return CardType.SC;
                case "JC": return CardType.JC;
                // Unknown codes, lowercase codes and null all land here and get an empty string,
                // never null.
                default: return "";
            }
        }
    }
}
