/*
 * Describes a certificate to be issued or stored: subject fields, subject alternative names, key
 * usage flags, format, validity dates, key size, hash algorithm and password, all marked for
 * data-contract serialization. Each SAN text property parses its semicolon- or newline-separated
 * string into a companion list whenever it is set. The hash algorithm property maps names to
 * HashAlgorithmName and falls back to SHA256. Validate enforces the required subject fields and
 * their lengths, and SubjectName joins the present fields into a distinguished-name string. Static
 * helpers translate between certificate formats, key visibility and filenames, in both directions.
 */
using Telsarel.Libraries.Linq;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Telsarel.Libraries.Certificates
{
    [Serializable]
    [DataContract]
    public class BaseCertificate
    {
        /// <summary>
        /// Attribute keys used as the "KEY=value" prefixes in SubjectName.
        /// </summary>
        private const string EmailFieldKey = "E";
        private const string CommonNameFieldKey = "CN";
        private const int CommonNameMaxLength = 64; // https://security.stackexchange.com/questions/31249/cn-maximum-length

        private const string OrganizationUnitFieldKey = "OU";
        private const int OrganizationUnitMaxLength = 32; // https://security.stackexchange.com/questions/35223/ou-max-length

        private const string OrganizationFieldKey = "O";
        private const int OrganizationMaxLength = 64; // https://security.stackexchange.com/questions/31249/cn-maximum-length

        private const string LocalityFieldKey = "L";

        private const string StateOrProvinceFieldKey = "ST";

        private const string CountryCodeFieldKey = "C";
        /// <summary>
        /// Validate requires the country code to be exactly this many characters long.
        /// </summary>
        private const int CountryCodeLength = 2;

        /// <summary>
        /// SupportedFileExtensions collects, by reflection, every private constant whose name ends
        /// with this suffix; renaming one of the constants below adds it to or drops it from that
        /// list.
        /// </summary>
        private const string SupportedFileExtensionFieldSuffix = "FileExtension";
        private const string PfxFileExtension = ".pfx";
        private const string P12FileExtension = ".p12";
        private const string CrtFileExtension = ".crt";
        /// <summary>
        /// Has the same value as CrtFileExtension, so Crt files with both keys and with the public
        /// key only get the same filename.
        /// </summary>
        private const string CrtPublicKeyOnlyFileExtension = ".crt";
        private const string CrtPrivateKeyOnlyFileExtension = ".key";
        private const string PemFileExtension = ".pem";
        /// <summary>
        /// PEM files that hold only one key are told apart by a suffix on the name rather than by
        /// the extension, for example "server-pub.pem".
        /// </summary>
        private const string PemPublicKeyOnlyFileSuffix = "-pub";
        private const string PemPrivateKeyOnlyFileSuffix = "-pri";

        public const string DefaultCaCertificateFilenameWithoutExtension = "ca-cert";

        /// <summary>
        /// An empty list means it has not yet been built; the getter fills it once, on first read.
        /// </summary>
        private static List<string> _supportedFileExtensions = new List<string>();
        public static List<string> SupportedFileExtensions
        {
            get
            {
                if (_supportedFileExtensions.Count == 0)
                {
                    // Anything we might need to commonly search for should be a constant string within this class that has the word "FileExtension" at the end.
                    var thisType = typeof(BaseCertificate);
                    // Literal fields are the const members; the binding flags limit the search to
                    // the private static ones.
                    var fieldInfos = thisType.GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.IsLiteral);
                    foreach (var fieldInfo in fieldInfos.Where(f => f.Name.EndsWith(SupportedFileExtensionFieldSuffix)))
                    {
                        _supportedFileExtensions.Add(fieldInfo.GetValue(null).ToString());
                    }

                    // Removes the second ".crt" contributed by CrtPublicKeyOnlyFileExtension,
                    // leaving five entries: .pfx, .p12, .crt, .key and .pem.
                    _supportedFileExtensions = _supportedFileExtensions.Distinct().ToList();
                }
                return _supportedFileExtensions;
            }
            private set { _supportedFileExtensions = value; }
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly System.Security.Cryptography.HashAlgorithmName DefaultHashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.SHA256;

        [DataMember]
        public string CommonName { get; set; }
        [DataMember]
        public string FriendlyName { get; set; }
        [DataMember]
        public string Organization { get; set; }
        [DataMember]
        public string OrganizationUnit { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string Locality { get; set; }
        [DataMember]
        public string StateOrProvince { get; set; }
        [DataMember]
        public string CountryCode { get; set; }
        [DataMember]
        public string RegisteredId { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        public byte[] GetSerialNumberAsBytes() => SerialNumber.ToBinaryByteArray();

        private string _sanDnsNames;
        /// <summary>
        /// Entries may be separated by semicolons or by the platform's newline sequence, and both
        /// can be mixed in one string.
        /// </summary>
        private static readonly string[] SanNamesSeparatorList = new string[] { ";", System.Environment.NewLine };
        [DataMember]
        public string SanDnsNames
        {
            get { return _sanDnsNames; }
            set
            {
                _sanDnsNames = value;
                // The list is rebuilt on every assignment. A null value leaves it empty, and blank
                // entries are dropped while the others are trimmed; for example, "a.com; ;b.com"
                // gives ["a.com", "b.com"].
                SanDnsNameList = new List<string>();
                value?.Split(SanNamesSeparatorList, StringSplitOptions.None).Where(d => !String.IsNullOrWhiteSpace(d)).ForEach(d => SanDnsNameList.Add(d.Trim()));
            }
        }
        [DataMember]
        public List<string> SanDnsNameList { get; private set; }

        private string _sanIpAddresses;
        [DataMember]
        public string SanIpAddresses
        {
            get { return _sanIpAddresses; }
            set
            {
                _sanIpAddresses = value;
                SanIpAddressList = new List<string>();
                if (value != null)
                {
                    foreach (var sanIpAddress in value.Split(SanNamesSeparatorList, StringSplitOptions.None).Where(d => !String.IsNullOrWhiteSpace(d)))
                    {
                        IPAddress address;
                        // The first entry that fails to parse throws ArgumentException. By then,
                        // _sanIpAddresses already holds the new string and the list holds only the
                        // entries accepted before the failure.
                        if (IPAddress.TryParse(sanIpAddress, out address))
                        {
                            SanIpAddressList.Add(sanIpAddress.Trim());
                        }
                        else
                        {
                            var message = "The IP address found (" + sanIpAddress + ") is not a valid IP address format.";
                            Logger.Info(message);
                            throw new ArgumentException(message);
                        }
                    }
                }
            }
        }
        [DataMember]
        public List<string> SanIpAddressList { get; private set; }

        private string _sanUris;
        [DataMember]
        public string SanUris
        {
            get { return _sanUris; }
            set
            {
                _sanUris = value;
                SanUriList = new List<Uri>();
                // Each entry must be an absolute URI; the Uri constructor throws on anything else,
                // leaving the list partly filled, as in the IP address setter.
                value?.Split(SanNamesSeparatorList, StringSplitOptions.None).Where(d => !String.IsNullOrWhiteSpace(d)).ForEach(d => SanUriList.Add(new Uri(d.Trim())));
            }
        }
        [DataMember]
        public List<Uri> SanUriList { get; private set; }

        private string _sanDirectoryAddresses;
        [DataMember]
        public string SanDirectoryAddresses
        {
            get { return _sanDirectoryAddresses; }
            set
            {
                _sanDirectoryAddresses = value;
                SanDirectoryAddressList = new List<string>();
                value?.Split(SanNamesSeparatorList, StringSplitOptions.None).Where(d => !String.IsNullOrWhiteSpace(d)).ForEach(d => SanDirectoryAddressList.Add(d.Trim()));
            }
        }
        [DataMember]
        public List<string> SanDirectoryAddressList { get; private set; }

        private string _sanEmails;
        [DataMember]
        public string SanEmails
        {
            get { return _sanEmails; }
            set
            {
                _sanEmails = value;
                SanEmailList = new List<string>();
                value?.Split(SanNamesSeparatorList, StringSplitOptions.None).Where(d => !String.IsNullOrWhiteSpace(d)).ForEach(d => SanEmailList.Add(d.Trim()));
            }
        }
        [DataMember]
        public List<string> SanEmailList { get; private set; }

        [DataMember]
        public bool IsServerAuthentication { get; set; }
        [DataMember]
        public bool IsClientAuthentication { get; set; }
        [DataMember]
        public CertificateIssuanceType CertificateIssuanceType { get; set; }

        [DataMember]
        public CertificateFormat CertificateFormat { get; set; }

        [DataMember]
        public bool IsKeyEmbedded { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public DateTime EndDate { get; set; }
        [DataMember]
        public int KeySize { get; set; }

        /// <summary>
        /// Until HashAlgorithmName is set, this holds the default struct value, not
        /// DefaultHashAlgorithmName.
        /// </summary>
        private System.Security.Cryptography.HashAlgorithmName _hashAlgorithmName;
        [DataMember]
        public string HashAlgorithmName
        {
            // Returns the algorithm's name, for example "SHA384", so a serialized value can be
            // assigned back through the setter.
            get { return _hashAlgorithmName.ToString(); }
            set
            {
                // Names are matched without regard to case, so "sha384" selects SHA384. MD5 and
                // SHA1 are still accepted; they only add a log line.
                if (string.Equals(value, System.Security.Cryptography.HashAlgorithmName.MD5.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info($"Note that the {System.Security.Cryptography.HashAlgorithmName.MD5} algorithm should not be used for cryptography. " +
                                $"{DefaultHashAlgorithmName} or stronger is recommended.");
                    _hashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.MD5;
                }
                else if (string.Equals(value, System.Security.Cryptography.HashAlgorithmName.SHA1.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info($"Note that the {System.Security.Cryptography.HashAlgorithmName.SHA1} algorithm should not be used for cryptography. " +
                                $"{DefaultHashAlgorithmName} or stronger is recommended.");
                    _hashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.SHA1;
                }
                else if (string.Equals(value, System.Security.Cryptography.HashAlgorithmName.SHA256.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _hashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.SHA256;
                }
                else if (string.Equals(value, System.Security.Cryptography.HashAlgorithmName.SHA384.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _hashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.SHA384;
                }
                else if (string.Equals(value, System.Security.Cryptography.HashAlgorithmName.SHA512.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _hashAlgorithmName = System.Security.Cryptography.HashAlgorithmName.SHA512;
                }
                else
                {
                    // Any other value, including null or an empty string, silently becomes SHA256
                    // rather than throwing.
                    Logger.Info($"The algorithm name could not be parsed (value={value}). Defaulting to {DefaultHashAlgorithmName}.");
                    _hashAlgorithmName = DefaultHashAlgorithmName;
                }
            }
        }

        [FieldMask("*", '*')]
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Checks run in a fixed order: the required country, state, locality, organization and
        /// common name first, then the length limits, then the serial number. Only the first
        /// failure is reported, as an ArgumentException, so the method either returns true or
        /// throws, and never returns false. Lengths count characters; for example, CountryCode
        /// "USA" fails because it is not two characters long. Email, OrganizationUnit and
        /// SerialNumber are optional.
        /// </summary>
        public bool Validate()
        {
            string message;

            if (String.IsNullOrWhiteSpace(CountryCode))
            {
                message = $"The country code is required.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (String.IsNullOrWhiteSpace(StateOrProvince))
            {
                message = $"The state or province is required.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (String.IsNullOrWhiteSpace(Locality))
            {
                message = $"The locality is required.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (String.IsNullOrWhiteSpace(Organization))
            {
                message = $"The organization is required.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (String.IsNullOrWhiteSpace(CommonName))
            {
                message = $"The common name is required.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (!String.IsNullOrWhiteSpace(CountryCode) && CountryCode.Length != CountryCodeLength)
            {
                message = $"The country code must be a {CountryCodeLength} letter ISO country code.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (!String.IsNullOrWhiteSpace(Organization) && Organization.Length > OrganizationMaxLength)
            {
                message = $"The organization cannot be longer than {OrganizationMaxLength} characters.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (!String.IsNullOrWhiteSpace(OrganizationUnit) && OrganizationUnit.Length > OrganizationUnitMaxLength)
            {
                message = $"The organization unit cannot be longer than {OrganizationUnitMaxLength} characters.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            if (!String.IsNullOrWhiteSpace(CommonName) && CommonName.Length > CommonNameMaxLength)
            {
                message = $"The common name cannot be longer than {CommonNameMaxLength} characters.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            // The serial number is optional and is checked only when it has a value.
            if (!String.IsNullOrWhiteSpace(SerialNumber) && !SerialNumber.IsNumericOnly())
            {
                message = $"The serial number can only contain numbers.";
                Logger.Info(message);
                throw new ArgumentException(message);
            }

            return true;
        }

        /// <summary>
        /// Builds the subject in the fixed order E, CN, OU, O, L, ST, C, skipping blank fields and
        /// inserting values as-is. For example, CommonName "web01", Organization "Example Org",
        /// Locality "Springfield", StateOrProvince "OR" and CountryCode "US" give "CN=web01,
        /// O=Example Org, L=Springfield, ST=OR, C=US".
        /// </summary>
        public string SubjectName()
        {
            Logger.Info("Begin");
            string result = "";
            try
            {
                try
                {
                    // A validation failure is only logged, so a subject is still produced from
                    // incomplete or over-long details.
                    Validate();
                }
                catch (Exception e)
                {
                    Logger.Info("The certificate details are not valid. Exception:", e);
                }

                var nameParts = new List<string>();

                if (!String.IsNullOrWhiteSpace(Email)) nameParts.Add(EmailFieldKey + "=" + Email);
                if (!String.IsNullOrWhiteSpace(CommonName)) nameParts.Add(CommonNameFieldKey + "=" + CommonName);
                if (!String.IsNullOrWhiteSpace(OrganizationUnit)) nameParts.Add(OrganizationUnitFieldKey + "=" + OrganizationUnit);
                if (!String.IsNullOrWhiteSpace(Organization)) nameParts.Add(OrganizationFieldKey + "=" + Organization);
                if (!String.IsNullOrWhiteSpace(Locality)) nameParts.Add(LocalityFieldKey + "=" + Locality);
                if (!String.IsNullOrWhiteSpace(StateOrProvince)) nameParts.Add(StateOrProvinceFieldKey + "=" + StateOrProvince);
                if (!String.IsNullOrWhiteSpace(CountryCode)) nameParts.Add(CountryCodeFieldKey + "=" + CountryCode);

                result = String.Join(", ", nameParts);

                return result;
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while generating the certificate subject.", e);
                // The exception is rethrown after logging; the finally block still logs the
                // result, which is empty at that point.
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Path.ChangeExtension appends the format's extension, so the name is expected to have no
        /// extension of its own. For base name "server": Pfx gives "server.pfx" and P12 gives
        /// "server.p12", ignoring keyVisibility for both. Crt gives "server.crt" for Both and
        /// PublicKeyOnly, and "server.key" for PrivateKeyOnly. Pem gives "server.pem",
        /// "server-pub.pem" or "server-pri.pem".
        /// </summary>
        public static string GetCertificateFilename(string filenameWithoutExtension, CertificateFormat certificateFormat, KeyVisibility keyVisibility)
        {
            Logger.Info($"Begin: Parameters: filenameWithoutExtension={filenameWithoutExtension}, certificateFormat={certificateFormat}, keyVisibility={keyVisibility}");
            string result = "";
            try
            {
                switch (certificateFormat)
                {
                    case CertificateFormat.Pfx:
                        result = Path.ChangeExtension(filenameWithoutExtension, PfxFileExtension);
                        break;
                    case CertificateFormat.P12:
                        result = Path.ChangeExtension(filenameWithoutExtension, P12FileExtension);
                        break;
                    case CertificateFormat.Crt:
                        switch (keyVisibility)
                        {
                            case KeyVisibility.Both:
                                result = Path.ChangeExtension(filenameWithoutExtension, CrtFileExtension);
                                break;
                            case KeyVisibility.PublicKeyOnly:
                                result = Path.ChangeExtension(filenameWithoutExtension, CrtPublicKeyOnlyFileExtension);
                                break;
                            case KeyVisibility.PrivateKeyOnly:
                                result = Path.ChangeExtension(filenameWithoutExtension, CrtPrivateKeyOnlyFileExtension);
                                break;
                            default:
                                // Enum values outside the three handled ones end up here; the
                                // exception is logged by the outer catch and rethrown.
                                throw new ArgumentException($"The {keyVisibility} key visibility is not supported.", nameof(keyVisibility));
                        }
                        break;
                    case CertificateFormat.Pem:
                        switch (keyVisibility)
                        {
                            case KeyVisibility.Both:
                                result = Path.ChangeExtension(filenameWithoutExtension, PemFileExtension);
                                break;
                            case KeyVisibility.PublicKeyOnly:
                                result = Path.ChangeExtension(filenameWithoutExtension + PemPublicKeyOnlyFileSuffix, PemFileExtension);
                                break;
                            case KeyVisibility.PrivateKeyOnly:
                                result = Path.ChangeExtension(filenameWithoutExtension + PemPrivateKeyOnlyFileSuffix, PemFileExtension);
                                break;
                            default:
                                throw new ArgumentException($"The {keyVisibility} key visibility is not supported.", nameof(keyVisibility));
                        }
                        break;
                    default:
                        throw new ArgumentException($"The {certificateFormat} certificate type is not supported.", nameof(certificateFormat));
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while getting the certificate filename.", e);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Returns one name when the key is embedded, or two names, public first and then private,
        /// when it is not. For example, a non-embedded Crt for "server" gives ["server.crt",
        /// "server.key"], and a non-embedded Pem gives ["server-pub.pem", "server-pri.pem"].
        /// </summary>
        public static List<string> GetCertificateFilenamesList(string filenameWithoutExtension, CertificateFormat certificateFormat, bool isKeyEmbedded)
        {
            Logger.Info($"Begin: Parameters: filenameWithoutExtension={filenameWithoutExtension}, certificateFormat={certificateFormat}, isKeyEmbedded={isKeyEmbedded}");
            List<string> result = new List<string>();
            try
            {
                // PFX and P12 always have the key embedded (only doing this line for clarity, otherwise, isKeyEmbedded
                // is ignored when doing GetCertificateFilename because these formats only have one filename possible).
                if (certificateFormat == CertificateFormat.Pfx || certificateFormat == CertificateFormat.P12)
                {
                    Logger.Info($"The {certificateFormat} format always includes the public and private key. Setting isKeyEmbedded to true.");
                    isKeyEmbedded = true;
                }    

                if (isKeyEmbedded)
                {
                    Logger.Info("IsKeyEmbedded=true. Adding single filename for both public and private keys.");
                    var singleFilename = GetCertificateFilename(filenameWithoutExtension, certificateFormat, KeyVisibility.Both);
                    result.Add(singleFilename);

                    Logger.Info($"Single filename ({singleFilename}) added.");
                }
                else
                {
                    Logger.Info("IsKeyEmbedded=false. First, adding filename for public key only.");
                    var certificateFilename = GetCertificateFilename(filenameWithoutExtension, certificateFormat, KeyVisibility.PublicKeyOnly);
                    result.Add(certificateFilename);

                    Logger.Info($"First filename ({certificateFilename}) added. Second, adding filename for private key only.");
                    var privateKeyFilename = GetCertificateFilename(filenameWithoutExtension, certificateFormat, KeyVisibility.PrivateKeyOnly);
                    result.Add(privateKeyFilename);

                    Logger.Info($"Second filename ({privateKeyFilename}) added.");
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while getting the certificate filenames list.", e);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Returns the parsed struct, not the name string; if HashAlgorithmName was never set, this
        /// is the default struct value.
        /// </summary>
        public System.Security.Cryptography.HashAlgorithmName GetParsedHashAlgorithmName()
        {
            return _hashAlgorithmName;
        }

        /// <summary>
        /// The extension must include the leading dot and is matched without regard to case: ".PFX"
        /// maps to Pfx, while "pfx" throws. ".key" maps to Crt, so a private-key file and its
        /// certificate resolve to the same format. PEM key suffixes are part of the file name, not
        /// the extension, so those files still map through ".pem". A null argument throws at
        /// ToLower, and that exception is logged and rethrown.
        /// </summary>
        public static CertificateFormat GetCertificateFormatFromFileExtension(string fileExtension)
        {
            Logger.Info($"Begin: Parameters: fileExtension={fileExtension}");
            CertificateFormat? result = null;
            try
            {
                fileExtension = fileExtension.ToLower();
                if (fileExtension == PfxFileExtension)
                {
                    result = CertificateFormat.Pfx;
                }
                else if (fileExtension.ToLower() == P12FileExtension)
                {
                    result = CertificateFormat.P12;
                }
                else if ((fileExtension.ToLower() == CrtFileExtension) || 
                         (fileExtension.ToLower() == CrtPublicKeyOnlyFileExtension) || 
                         (fileExtension.ToLower() == CrtPrivateKeyOnlyFileExtension))
                {
                    result = CertificateFormat.Crt;
                }
                else if (fileExtension.ToLower() == PemFileExtension)
                {
                    result = CertificateFormat.Pem;
                }
                else
                {
                    // Reading SupportedFileExtensions here builds its list if no earlier call has
                    // done so.
                    var errorMessage = $"The {fileExtension} file extension is not supported. The supported file extensions are: {string.Join(", ", SupportedFileExtensions)}";
                    Logger.Info(errorMessage);
                    throw new ArgumentException(errorMessage);
                }

                return result.Value;
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while parsing the file extension to a certificate format.", e);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Removes the directory and the last extension, then removes every "-pub" and "-pri"
        /// anywhere in what remains. This reverses the PEM naming, so "certs/server-pub.pem" gives
        /// "server", but a name such as "my-pub-site.pem" also loses its inner "-pub" and becomes
        /// "my-site". A null filename makes Path.GetFileNameWithoutExtension return null, which
        /// becomes an empty string.
        /// </summary>
        public static string GetFilenameRootWithoutExtension(string filename)
        {
            Logger.Info($"Begin: Parameters: filename={filename}");
            string result = string.Empty;
            try
            {
                result = Path.GetFileNameWithoutExtension(filename);
                if (result != null)
                {
                    // Strip off the public or private key only substrings used for PEM format.
                    result = result.Replace(PemPublicKeyOnlyFileSuffix, string.Empty).Replace(PemPrivateKeyOnlyFileSuffix, string.Empty);
                }
                else
                {
                    Logger.Info("Getting the filename without extension returned a null result. Original filename: " + filename);
                    result = string.Empty;
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Info("An error has occurred while getting the filename root without file extension.", e);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }
    }
}
