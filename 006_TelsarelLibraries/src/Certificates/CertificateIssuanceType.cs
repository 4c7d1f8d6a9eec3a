namespace Telsarel.Libraries.Certificates
{
    /// <summary>
    /// Values are implicit from 0, so CaSelfSign = 0 is the default of an unset field; adding
    /// members in the middle would renumber stored values.
    /// </summary>
    public enum CertificateIssuanceType
    {
        /// <summary>
        /// Self-Issued where the Issuer and the Subject Are the same
        /// </summary>
        CaSelfSign,

        /// <summary>
        /// Issued by a Non-Agreemnet Certificate Authority (CA), Non-Root
        /// </summary>
        CaIntermediate,

        /// <summary>
        /// Self-Issued where the Issuer and the Subject Are the same - DEPRECATED
        /// </summary>
        SelfSigned
    }
}
