/*
 * Builds payment gateway request objects and checks the query text their ToString produces. It
 * then deserializes an XML reply with XmlSerializer and parses it into a SaleReply. It also checks
 * how MakeCHDSafe masks card data.
 */
using System.IO;
using System.Xml.Serialization;
using Telsarel.Fortress.Libraries.Entities.Payment;
using Xunit;

namespace Telsarel.Tests.Fortress
{
    public class PaymentGatewayTests
    {
        [Fact]
        public void F1_builds_sale_void_and_referral_requests_and_parses_a_reply()
        {
            // An empty Stx and Etx still print as "stx=" and "etx=", while MerchantId, left unset,
            // is left out of the text entirely.
            var sale = new SaleCall { Stx = "", AccessToken = "T0KEN", FunctionRequestCode = "1D", Invoice = 12, TranId = 345, Vendor = "V", Etx = "" };
            string saleText = sale.ToString();
            Assert.StartsWith("stx=&AccessToken=T0KEN&FunctionRequestCode=1D", saleText);
            Assert.Contains("&Vendor=V&Invoice=12&TranId=345&", saleText);
            Assert.DoesNotContain("&MerchantId=", saleText);
            Assert.EndsWith("&etx=", saleText);

            var voidCall = new VoidCall { MerchantId = 77, ApiSerialNumber = "S", ApiPassword = "P", Invoice = 12, Notes = "a b" };
            // VoidCall text starts with "&" rather than "stx=", and the space in Notes is encoded
            // as "+".
            Assert.Equal("&MerchantId=77&APISerialNumber=S&APIPassword=P&Invoice=12&Notes=a+b", voidCall.ToString());

            var referral = new SaleWithReferralCall { AccessToken = "t", TranId = 345, Vendor = "V", Authorization = "AB12" };
            string referralText = referral.ToString();
            Assert.Contains("&Vendor=V&TranId=345&Authorization=AB12&", referralText);
            // Splitting on "&" finds exactly one field starting with "TranId=", so the referral
            // call prints it only once.
            Assert.Single(referralText.Split('&'), f => f.StartsWith("TranId="));

            const string xml = "<xmldata><tranid>345</tranid><invoice>12</invoice><merchantid>77</merchantid>" +
                "<cardnumber>4111111111111111</cardnumber><authorization>AB12</authorization><primaryamount>10</primaryamount>" +
                "<longerror>Approved+%2F+OK</longerror><voicephonenumber>555</voicephonenumber></xmldata>";
            // Element names are lowercase. Parse copies the typed fields, URL-decodes longerror
            // ("Approved+%2F+OK" becomes "Approved / OK") and reads voicephonenumber into
            // VoiceReferralNumber.
            var response = (UtgXmlResponse)new XmlSerializer(typeof(UtgXmlResponse)).Deserialize(new StringReader(xml));
            var reply = new SaleReply();
            reply.Parse(response);
            Assert.Equal(345, reply.TranId);
            Assert.Equal(12, reply.Invoice);
            Assert.Equal(10m, reply.PrimaryAmount);
            Assert.Equal("Approved / OK", reply.LongError);
            Assert.Equal("555", reply.VoiceReferralNumber);
            Assert.Equal("41111******11111", reply.CardNumber.MakeCHDSafe());
        }

        /// <summary>
        /// Every run of 16 digits keeps its first five and last five digits with six asterisks
        /// between, so both card numbers in one track are masked. A 12-digit run is left as it is,
        /// and null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("4111111111111111", "41111******11111")]
        [InlineData("%B4111111111111111^X=5500000000000004?", "%B41111******11111^X=55000******00004?")]
        [InlineData("411111111111", "411111111111")]
        [InlineData(null, "")]
        public void MakeCHDSafe_masks_every_16_digit_run(string track, string expected)
        {
            Assert.Equal(expected, track.MakeCHDSafe());
        }

        [Theory]
        [InlineData("02", "&P2PeDeviceType=02&P2PeBlock=010F")]
        [InlineData("01", "&P2PeDeviceType=01&P2PeBlock=AQ8=")]
        public void Sale_sends_the_P2PE_block_in_hex_only_for_device_type_02(string deviceType, string expected)
        {
            // Device type 02 sends the block as hex (010F for the text AQ8=), while type 01 sends
            // the Base64 text unchanged.
            var sale = new SaleCall { P2PeDeviceType = deviceType, P2PeBlock = "AQ8=" };
            Assert.EndsWith(expected, sale.ToString());
        }
    }
}
