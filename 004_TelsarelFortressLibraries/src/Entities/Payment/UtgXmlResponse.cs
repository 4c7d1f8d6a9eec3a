using Telsarel.Libraries.Logging;
using System;
using System.Xml.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    /// <summary>
    /// Flat mapping of the gateway's xmldata reply. Every field is a string so values are parsed
    /// only where they are used, and an element that is absent stays null.
    /// </summary>
    [XmlRoot(ElementName = "xmldata")]
    public class UtgXmlResponse
    {
        public string reference { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string apisignature { get; set; }

        /// <summary>
        /// Two Letters
        /// </summary>
        public string apiformat { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string functionrequestcode { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string contenttype { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string requestorreference { get; set; }

        /// <summary>
        /// One letter
        /// </summary>
        public string errorindicator { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string primaryerrorcode { get; set; }

        /// <summary>
        /// Integer string
        /// </summary>
        public string secondaryerrorcode { get; set; }

        /// <summary>
        /// Integer string (1-999999999999999)
        /// </summary>
        public string merchantid { get; set; }

        /// <summary>
        /// Integer string (1-16777215)
        /// </summary>
        public string tranid { get; set; }

        /// <summary>
        /// Integer string (1-259999)
        /// </summary>
        public string invoice { get; set; }

        /// <summary>
        /// Card number (20 digits)
        /// </summary>
        public string cardnumber { get; set; }

        /// <summary>
        /// Name of vendor (max length 255 characters)
        /// </summary>
        public string vendor { get; set; }

        /// <summary>
        /// Card Type "VS"|"VD"|"VE"|"MC"|"MD"|"ME"|"MS"|"AX"|"AE"|"DS"|"CB"|"DC"|"TP"|"GC"|"JC"|"SC"|"NC"
        /// </summary>
        public string cardtype { get; set; }

        /// <summary>
        /// Entry method "M,T,C,N,MTC,MTN"
        /// </summary>
        public string cardentrymode { get; set; }

        /// <summary>
        /// Whether the card was physically present for the transaction "N,Y,C"
        /// </summary>
        public string cardpresent { get; set; }

        /// <summary>
        /// Date "YYYY-MM-DD"
        /// </summary>
        public string expirationdate { get; set; }

        /// <summary>
        /// Clerk number (max length 255 characters)
        /// </summary>
        public string clerk { get; set; }

        /// <summary>
        /// Date "YYYY-MM-DD"
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// Time "HH:mm:ss"
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// Indicator for how the transaction was handled "A"|"AU"|"AA"|"C"|"R"|"U"|"P"|"V"|"G"|"B"|"E"|"S"
        /// </summary>
        public string saleflag { get; set; }

        /// <summary>
        /// Amounts are kept as raw text, exactly as the gateway sent them.
        /// </summary>
        public string primaryamount { get; set; }

        public string secondaryamount { get; set; }

        public string response { get; set; }

        public string authorization { get; set; }

        public string avsresult { get; set; }

        public string avsstreetverified { get; set; }

        public string avszipverified { get; set; }

        public string validavs { get; set; }

        public string trackinformation { get; set; }

        public string customername { get; set; }

        public string streetaddress { get; set; }

        public string zipcode { get; set; }

        public string customerreference { get; set; }

        public string taxindicator { get; set; }

        public string taxamount { get; set; }

        /// <summary>
        /// Zip code (3-50 alphanumeric characters)
        /// </summary>
        public string destinationzip { get; set; }

        /// <summary>
        /// Integer greater than 0
        /// </summary>
        public string preauthorizedamount { get; set; }

        /// <summary>
        /// Integer 0-100
        /// </summary>
        public string preauthorizedtolerance { get; set; }

        /// <summary>
        /// 16 Numeric Characters
        /// </summary>
        public string retrievalreference { get; set; }

        public string authsource { get; set; }

        public string apioptions { get; set; }

        public string uniqueid { get; set; }

        public string tokenserialnumber { get; set; }

        public string receipttextcolumns { get; set; }

        public string customerreceipttext { get; set; }

        public string merchantreceipttext { get; set; }

        public string receipttext { get; set; }

        /// <summary>
        /// Balance fields are raw text; BalanceInquiryReply reads only the iyc balances.
        /// </summary>
        public string balancereturnindicator { get; set; }

        public string balance { get; set; }

        public string cvv2code { get; set; }

        public string cvv2result { get; set; }

        public string cvv2valid { get; set; }

        public string longerror { get; set; }

        public string shorterror { get; set; }

        public string cardlevelresults { get; set; }

        public string verifyid { get; set; }

        /// <summary>
        /// Decimal greater than or equal to zero and less than 1 billion
        /// </summary>
        public string iycavailablebalance { get; set; }

        /// <summary>
        /// Decimal greater than or equal to zero and less than 1 billion
        /// </summary>
        public string iycbalance { get; set; }

        public string iyccardformatted { get; set; }

        public string iycexpiration { get; set; }

        public string iycreasontext { get; set; }

        public string signatureblock { get; set; }

        public string signaturedevicetype { get; set; }

        public string emvrequiresignature { get; set; }

        public string emvonlinedecision { get; set; }

        public string emvofflinedecision { get; set; }

        public string notes { get; set; }

        public string stx { get; set; }

        public string etx { get; set; }

        /// <summary>
        /// Masked in logs, keeping the first and last four characters.
        /// </summary>
        [FieldMask("4*4", '0')]
        public string accesstoken { get; set; }

        /// <summary>
        /// 0 Basic, 1 Detail, 2 Trace 
        /// </summary>
        public string verbose { get; set; }

        public string voicemerchantaccount { get; set; }

        public string voicephonenumber { get; set; }

        /// <summary>
        /// Time of day "HH:mm:ss"
        /// </summary>
        public string dayendingtime { get; set; }

        /// <summary>
        /// First 4 digits of card number
        /// </summary>
        public string cardabb { get; set; }

        /// <summary>
        /// DBA name
        /// </summary>
        public string dba { get; set; }

        public string dbaaddressline1 { get; set; }

        public string dbaaddressline2 { get; set; }

        public string dbacity { get; set; }

        public string dbastate { get; set; }

        public string dbazipcode { get; set; }

        public string dbaphone { get; set; }

        public string merchanttype { get; set; }

        public string revision { get; set; }

        public string currencycode { get; set; }

        public string storecredit { get; set; }

        public string metatokentype { get; set; }

        /// <summary>
        /// Masked in logs the same way as the access token.
        /// </summary>
        [FieldMask("4*4", '0')]
        public string metatoken { get; set; }
    }
}
