namespace Telsarel.Libraries.Certificates
{
    /// <summary>
    /// Only Crt holds no private key; choose Pfx, Pem or P12 when the private key must travel with
    /// the certificate.
    /// </summary>
    public enum CertificateFormat
    {
        /// <summary>
        /// Certificate file format with extension of .pfx
        /// Used for IIS Staging and DigiCert Issuance. Supports private and public keys.
        /// </summary>
        Pfx,

        /// <summary>
        /// Certificate file format with extension of .crt
        /// Used for IIS Certificate Import from website. Supports public keys only.
        /// </summary>
        Crt,

        /// <summary>
        /// Certificate file format with extension of .pem
        /// Used for IIS Certificate Import. Supports private and public keys.
        /// </summary>
        Pem,

        /// <summary>
        /// Certificate file format with extension of .p12
        /// Used for IIS Certificate Import. Supports private and public keys.
        /// </summary>
        P12
    }
}
