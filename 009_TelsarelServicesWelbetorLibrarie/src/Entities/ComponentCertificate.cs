/*
 * Describes a component's certificate as a serializable data contract and derives its file names
 * and storage keys from CertificateGuid. Filename and FilenameWithoutExtension share one
 * lowercased base name. When that name is blank, either getter stores the lowercase Guid in it, so
 * reading a property can change the object. The static key methods build businessEntityId/Guid/
 * paths and need no instance.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Libraries.Certificates;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [Serializable]
    [DataContract]
    public class ComponentCertificate : BaseCertificate, IAuditedEntity
    {
        private string _filenameWithoutExtension;

        [DataMember]
        public int Id                                { get; set; }

        [DataMember]
        public int BusinessEntityId                  { get; set; }

        [DataMember]
        public int ComponentId                       { get; set; }

        [DataMember]
        public Guid CertificateGuid                  { get; set; }

        [DataMember]
        public DateTime CreatedAt                    { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt                { get; set; }

        [DataMember]
        public int LastUpdatedBy                     { get; set; }

        [DataMember]
        public string CertificateFilePath            { get; set; }

        [DataMember]
        public string KeyFilePath                    { get; set; }

        [DataMember]
        public bool UseCaCert                        { get; set; }

        [DataMember]
        public string CaCertFilenameWithoutExtension { get; set; }

        [DataMember]
        public CertificateFormat CaCertFormat        { get; set; }

        [DataMember]
        public bool IsCaCertKeyEmbedded              { get; set; }

        [DataMember]
        [FieldMask("*", '*')]
        public string CaCertPassword                 { get; set; }

        [DataMember]
        public string Filename
        {
            get
            {
                // Once filled, the Guid-based name stays even if CertificateGuid changes later.
                if (string.IsNullOrWhiteSpace(_filenameWithoutExtension))
                    _filenameWithoutExtension = this.CertificateGuid.ToString().ToLower();
               
                return BaseCertificate.GetCertificateFilename(_filenameWithoutExtension, this.CertificateFormat, KeyVisibility.Both);
            }

            // Trims and lowercases the value, and Path.GetFileNameWithoutExtension drops any
            // folder and the last extension, so " Dir/Cert.PEM " stores "cert"; blank input stores
            // the Guid.
            set { _filenameWithoutExtension = string.IsNullOrWhiteSpace(value.Trim()) ? CertificateGuid.ToString().ToLower() : System.IO.Path.GetFileNameWithoutExtension(value.Trim().ToLower()); }
        }

        [DataMember]
        public string FilenameWithoutExtension
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_filenameWithoutExtension))
                    _filenameWithoutExtension = this.CertificateGuid.ToString().ToLower();
    
                return _filenameWithoutExtension;
            }

            // Keeps dots, so "cert.pem" stays as it is; blank input stays blank until a getter
            // substitutes the Guid.
            set { _filenameWithoutExtension = value.Trim().ToLower(); }
        }

        public bool IsDefaultFilename()
        {
            // A Guid string in its default form has 36 characters. A name such as "<guid>-old"
            // still counts as default when its first 36 characters parse to CertificateGuid;
            // shorter names fail before Substring is reached.
            var guidLength = Guid.Empty.ToString().Length;
            return this.FilenameWithoutExtension.Length >= guidLength && Guid.TryParse(this.FilenameWithoutExtension.Substring(0, guidLength), out var filenameGuid) && filenameGuid == this.CertificateGuid;
        }

        public static string GetCertificateFileAwsKey(int businessEntityId, Guid certificateGuid, string filename)
        {
            return GetCertificateFileAwsKeyPrefix(businessEntityId, certificateGuid) + filename;
        }

        public static string GetCertificateFileAwsKeyPrefix(int businessEntityId, Guid certificateGuid, string filenameWithoutExtension = null)
        {
            // With a base name the prefix ends in it, e.g. "7/<guid>/cert"; otherwise it ends in a
            // slash so GetCertificateFileAwsKey can append a file name.
            if (!string.IsNullOrWhiteSpace(filenameWithoutExtension))
                return $"{businessEntityId}/{certificateGuid}/{filenameWithoutExtension}";

            return $"{businessEntityId}/{certificateGuid}/";
        }
    }
}
