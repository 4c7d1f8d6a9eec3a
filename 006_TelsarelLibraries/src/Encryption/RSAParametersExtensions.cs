/*
 * Converts between RSAParameters and ExportablePrivateParameters in both directions by assigning
 * the eight RSA fields by name, so key material can pass between the framework type and the
 * exportable type and back.
 */
namespace Telsarel.Libraries.Encryption
{
	public static class RSAParametersExtensions
	{
		public static System.Security.Cryptography.RSAParameters ToRSAParameters(this ExportablePrivateParameters epp)
		{
			return new System.Security.Cryptography.RSAParameters()
			{
				D = epp.D,
				DP = epp.DP,
				DQ = epp.DQ,
				Exponent = epp.Exponent,
				InverseQ = epp.InverseQ,
				Modulus = epp.Modulus,
				P = epp.P,
				Q = epp.Q,
			};
		}

		public static ExportablePrivateParameters ToExportablePrivateParameters(this System.Security.Cryptography.RSAParameters rsap)
		{
			return new ExportablePrivateParameters()
			{
				D = rsap.D,
				DP = rsap.DP,
				DQ = rsap.DQ,
				Exponent = rsap.Exponent,
				InverseQ = rsap.InverseQ,
				Modulus = rsap.Modulus,
				P = rsap.P,
				Q = rsap.Q,
			};
		}
	}
}
