/*
 * Drives the installer's conversation with a remote runtime API: logging in with an auth code or
 * access token, looking up installations, business entity summaries, component profiles and
 * signing keys, and checking downloaded files and installation manifests against those keys.
 * Shared state is the login held by RuntimeApi. Every lookup except the one by verification ID
 * throws UnauthorizedException unless RuntimeApi.IsLoggedIn is already true, so a login call has
 * to come first. The lookups share one shape: guard the arguments, call the API, return null (or
 * an empty list) when the API reports HTTP 404, and log, report to Sentry and rethrow anything
 * else.
 */
using Newtonsoft.Json;
using Telsarel.ConsoleApps;
using Telsarel.Libraries.Utilities;
using Telsarel.Libraries.Types;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;
using System.ServiceProcess;
using Telsarel.Communication.Hosting.Exceptions;
using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Arguments;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;

namespace Telsarel.Services.Welbetor.Installer
{
    public partial class InstallerRuntime
    {
        /// <summary>
        /// Checks a downloaded file in three steps: hash it locally, ask the API for the signature
        /// registered under that hash, then have FileSigningHelper check hash and signature against
        /// the supplied signing keys. Never throws for failures inside the try; each one becomes a
        /// (false, reason) pair whose message names the file and its path.
        /// </summary>
        public (bool result, ResultWithMessage<bool> reason) VerifyInstallationFile(string filePath, string fileFriendlyName,
            List<SigningKey> signingKeys)
        {
            Logger.Info($"Begin");
            // One result object is shared by all failure branches; the success path does not use
            // it and returns a null reason.
            ResultWithMessage<bool> errorResult = new ResultWithMessage<bool>();
            string message = null;
            try
            {
                // Compute the hash of the downloaded file
                Logger.Info($"computing hash of downloaded {fileFriendlyName}...");
                string fileHash = FileSigningHelper.HashFile(filePath);
                Logger.Info($"computed hash: {fileHash}");

                // Escape the hash for use in the URL
                string escapedHash = Uri.EscapeDataString(fileHash);
                Logger.Info($"escaped hash: {escapedHash}");

                // Request the signature from API
                Logger.Debug($"calling API to retrieve file signature...");
                // The lookup is keyed by the hash of the bytes on disk, so a file whose content
                // differs from what was signed yields a different hash and, normally, no
                // signature.
                string signature = RuntimeApi.GetFileSignature(escapedHash);
                Logger.Debug($"found signature: {signature}");
                // A null reply means no signature is registered for this content; it is reported
                // as a failure before any key check runs.
                if (signature == null)
                {
                    message = $"Signature for {fileFriendlyName} at {filePath} was not found.";
                    Logger.Error(message);
                    errorResult.Result = false;
                    errorResult.Message = message;
                    return (false, errorResult);
                }

                // Verify the file using the hash and signature
                if (!FileSigningHelper.IsAuthentic(filePath, fileHash, signature, signingKeys))
                {
                    // Reached when FileSigningHelper.IsAuthentic rejects the hash and signature
                    // pair for every supplied key, or when the key list gives it nothing to
                    // accept.
                    message = $"{fileFriendlyName} at {filePath} has an INVALID hash or signature.";
                    Logger.Error(message);
                    errorResult.Result = false;
                    errorResult.Message = message;
                    return (false, errorResult);
                }
                Logger.Info("hash and signature are valid... file verified successfully...");

                // Success carries a null reason, so callers must test the bool before reading the
                // message.
                return (true, null);
            }
            catch (Exception ex)
            {
                // Exceptions from hashing, the API call or verification all end here and are
                // turned into a failure pair rather than propagated.
                message = $"An error occurred. Could not verify {fileFriendlyName} hash and signature for file at {filePath}.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Error(message, ex);
                errorResult.Result = false;
                errorResult.Message = message;
                return (false, errorResult);
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Runs utg2setup.exe from inside the given directory and waits for it, up to
        /// UtgInstallTimeout. The bool comes from ExternalProcessHelper; the log line records it as
        /// the exit code being zero. Exceptions are logged, reported and rethrown, so callers get
        /// either a bool or an exception.
        /// </summary>
        public bool InstallNewUtg(string utgInstallationDirectory)
        {
            Logger.Info($"Begin: Parameters: utgInstallationDirectory={utgInstallationDirectory}");
            bool result = false;
            // INSTALLPATH is wrapped in quotes so that a directory containing spaces stays a
            // single argument to the setup program.
            try
            {
                //Run the install command.
                result = ExternalProcessHelper.RunAndWaitForExit(Path.Combine(utgInstallationDirectory, "utg2setup.exe"),
                    $"/S IN4MINSTALL=TRUE INSTALLPATH=\"{utgInstallationDirectory}\"", UtgInstallTimeout);
                Logger.Info($"Returned ExitCode == 0: {result}");
                return result;
            }
            catch (Exception ex)
            {
                SentryLogger.CaptureException(ex);
                Logger.Info("An error has occurred while running the UTG installer.", ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Writes the manifest's "components" section to components.json in the given directory, as
        /// indented JSON. Unlike the lookups, failures are reported and turned into false instead
        /// of being rethrown.
        /// </summary>
        public bool CreateComponentsFile(Installation installation, string directoryName)
        {
            Logger.Info($"Begin: Parameters: installation={installation}");
            var result = false;
            try
            {
                // Manifest is dynamic, so the "components" value is read at run time through
                // DynamicHelper rather than through a typed property.
                var components = DynamicHelper.GetValueOrDefault<dynamic>(installation.Manifest, "components");

                //Create a components.json file from the install instructions
                string locationsFile = Path.Combine(directoryName, "components.json");
                // WriteAllText replaces any existing components.json, so a rerun overwrites the
                // previous output instead of appending to it.
                File.WriteAllText(locationsFile, JsonConvert.SerializeObject(components, Formatting.Indented));
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                string message = $"An error has occurred while creating the components.json file.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                result = false;
                return result;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Reads the login flag held by RuntimeApi; the other calls in this class consult the same
        /// flag.
        /// </summary>
        public bool IsLoggedIn() => RuntimeApi.IsLoggedIn;

        /// <summary>
        /// Logs in with an existing access token and reports whether RuntimeApi now considers
        /// itself logged in. Only the token's masked form is ever written to the log.
        /// </summary>
        public bool SetAccessToken(Guid accessToken)
        {
            // intentionally masked the access token here
            Logger.Info($"Begin: Parameters: {nameof(accessToken)}={MaskingExtensions.Mask(accessToken)}");
            try
            {
                // There is no catch block here, so a failing login call reaches the caller
                // directly; only the End log line is guaranteed.
                RuntimeApi.LogInWithAccessToken(accessToken);
                return IsLoggedIn();
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Exchanges the auth code for an access token.
        /// </summary>
        /// <param name="authCode">The authentication code.</param>
        /// <returns>
        /// An authentication access token that can be used and refreshed to make API calls on-demand for specific time periods.
        /// </returns>
        /// <exception cref="UnauthorizedException">The auth code was not able to be exchanged for an access token.</exception>
        public Guid ExchangeAuthCodeForAccessToken(Guid authCode)
        {
            // intentionally masked the auth code here
            Logger.Info($"Begin: Parameters: authCode={MaskingExtensions.Mask(authCode)}");
            // Starts as Guid.Empty so that the 401 branch and the finally block both have a value
            // to return and log even when the exchange never completes.
            Guid accessToken = Guid.Empty;

            try
            {
                // The guard runs inside the try, so a rejected auth code passes through the catch
                // block below, where it is logged, reported and rethrown.
                ArgumentHelpers.GuardAgainstNullOrDefault(@authCode, nameof(authCode));

                accessToken = RuntimeApi.LogInWithAuthCode(authCode);

                // An empty token from the API counts as a rejected code; the UnauthorizedException
                // thrown here is itself handled by the catch block below.
                if (accessToken == Guid.Empty)
                {
                    string errorMessage = $"The auth code was not able to be exchanged for an access token.";
                    Logger.Info(errorMessage);
                    throw new UnauthorizedException(errorMessage);
                }

                Logger.Info($"Logged in successfully with authentication code {authCode.Mask()} and exchanged it for access token {accessToken.Mask()}.");
                return accessToken;
            }
            catch (Exception ex)
            {
                // An HTTP 401 is treated as a soft failure: it is logged and reported, and
                // Guid.Empty is returned instead of throwing, so callers must compare the result
                // with Guid.Empty.
                if (ex.HasHttpStatusCode(HttpStatusCode.Unauthorized))
                {
                    string warningMessage = $"The auth code was not able to be exchanged for an access token.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return accessToken;
                }

                // Every other failure is reported under a generic message and rethrown unchanged.
                string message = $"An error has occurred while exchanging the auth code for an access token.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                // intentionally masked the access token here
                Logger.Info($"End: Result={accessToken.Mask()}");
            }
        }

        /// <summary>
        /// Gets the installation.
        /// </summary>
        /// <param name="verificationId">The verification identifier.</param>
        /// <returns>
        /// The <see cref="Installation" /> or NULL if not found.
        /// </returns>
        public Installation GetInstallation(string verificationId)
        {
            // Looks an installation up by verification ID. This is the only lookup in the class
            // without a login check, so it can run before any token exists.
            Logger.Info($"Begin: Parameters: verificationId={verificationId}");
            Installation installation = null;
            try
            {
                // Null, empty or whitespace IDs are rejected before any API call; that exception
                // is then logged and rethrown through the catch block.
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(verificationId, nameof(verificationId));

                installation = RuntimeApi.GetInstallation(verificationId);

                Logger.Info(@installation == null
                    ? $"The installation was not found for verification ID {verificationId}."
                    : $"Retrieved the installation details successfully.");

                return installation;
            }
            catch (Exception ex)
            {
                // A 404 from the API is logged and reported, then converted into a null result,
                // the same value returned when the API simply gives back nothing.
                if (ex.HasHttpStatusCode(HttpStatusCode.NotFound))
                {
                    string warningMessage = $"The installation was not found for verification ID {verificationId}.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return installation;
                }

                string message = $"An error has occurred while retrieving the installation by verification ID.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={installation}");
            }
        }

        /// <summary>
        /// Fetches a business entity summary, which requires a prior login. Returns null when the
        /// API returns nothing or answers 404.
        /// </summary>
        public BusinessEntitySummary GetBusinessEntitySummary(int businessEntityId)
        {
            Logger.Info($"Begin: Parameters: businessEntityId={businessEntityId}");
            BusinessEntitySummary result = null;
            try
            {
                // Zero and negative IDs are rejected; for example an ID of 0 throws before the
                // login check or any API call.
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, nameof(businessEntityId));

                // The UnauthorizedException thrown here is caught below, is not a 404, and so is
                // reported and rethrown to the caller.
                if (!RuntimeApi.IsLoggedIn)
                {
                    string errorMessage = $"Retrieving the business entity summary requires that the user is authenticated, but the authentication code was either not provided or the token exchange has failed.";
                    Logger.Info(errorMessage);
                    throw new UnauthorizedException(errorMessage);
                }

                result = RuntimeApi.GetBusinessEntitySummary(businessEntityId);

                Logger.Info(result == null
                    ? $"The business entity summary was not found for business entity ID {businessEntityId}."
                    : $"Retrieved the business entity summary successfully.");

                return result;
            }
            catch (Exception ex)
            {
                // Only a 404 is softened into null; every other failure, including the login check
                // above, propagates.
                if (ex.HasHttpStatusCode(HttpStatusCode.NotFound))
                {
                    string warningMessage = $"The business entity summary was not found for business entity ID {businessEntityId}.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return result;
                }

                string message = $"An error has occurred while retrieving the business entity summary.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={result}");
            }
        }

        /// <summary>
        /// Gets the installation by business entity identifier and installation identifier.
        /// </summary>
        /// <param name="businessEntityId">The business entity identifier.</param>
        /// <param name="installationId">The installation identifier.</param>
        /// <returns>
        /// The <see cref="Installation" />.
        /// </returns>
        /// <exception cref="UnauthorizedException">Retrieving the installation must be logged in to continue.
        /// This operation requires that the access token has been successfully retrieved before continuing.</exception>
        public Installation GetInstallation(int businessEntityId, int installationId)
        {
            // Fetches one installation by business entity and installation ID, both of which must
            // be positive, and requires a prior login.
            Logger.Info($"Begin: Parameters: businessEntityId={businessEntityId}, installationId={installationId}");
            Installation installation = null;
            try
            {
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, nameof(businessEntityId));
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(installationId, nameof(installationId));

                if (!RuntimeApi.IsLoggedIn)
                {
                    string errorMessage = $"Retrieving the installation requires that the user is authenticated, but the authentication code was either not provided or the token exchange has failed.";
                    Logger.Info(errorMessage);
                    throw new UnauthorizedException(errorMessage);
                }

                // A null return and an HTTP 404 both reach the caller as null, so callers cannot
                // tell the two cases apart.
                installation = RuntimeApi.GetInstallation(businessEntityId, installationId);

                Logger.Info(installation == null
                    ? $"The installation was not found for business entity ID {businessEntityId} and installation ID {installationId}."
                    : $"Retrieved the installation successfully.");

                return installation;
            }
            catch (Exception ex)
            {
                if (ex.HasHttpStatusCode(HttpStatusCode.NotFound))
                {
                    string warningMessage = $"The installation was not found for business entity ID {businessEntityId} and installation ID {installationId}.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return installation;
                }

                string message = $"An error has occurred while retrieving the installation.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={installation}");
            }
        }

        /// <summary>
        /// Fetches a component profile for a business entity and profile ID. It follows the same
        /// guard, login, lookup and 404-to-null sequence as the other lookups.
        /// </summary>
        public ComponentProfile GetComponentProfile(int businessEntityId, int profileId)
        {
            Logger.Info($"Begin: Parameters: businessEntityId={businessEntityId}, profileId={profileId}");
            ComponentProfile componentProfile = null;
            try
            {
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(businessEntityId, nameof(businessEntityId));
                ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault(profileId, nameof(profileId));

                if (!RuntimeApi.IsLoggedIn)
                {
                    string errorMessage = $"Retrieving the component profile requires that the user is authenticated, but the authentication code was either not provided or the token exchange has failed.";
                    Logger.Info(errorMessage);
                    throw new UnauthorizedException(errorMessage);
                }

                // The result stays null until this call succeeds, which is why the 404 branch
                // below returns null.
                componentProfile = RuntimeApi.GetComponentProfile(businessEntityId, profileId);

                Logger.Info(componentProfile == null
                    ? $"The component profile was not found for business entity ID {businessEntityId} and profile ID {profileId}."
                    : $"Retrieved the component profile successfully.");

                return componentProfile;
            }
            catch (Exception ex)
            {
                if (ex.HasHttpStatusCode(HttpStatusCode.NotFound))
                {
                    string warningMessage = $"The component profile was not found for business entity ID {businessEntityId} and profile ID {profileId}.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return componentProfile;
                }

                string message = $"An error has occurred while retrieving the component profile.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={componentProfile}");
            }
        }

        /// <summary>
        /// This method pulls the list of currently valid signing keys from the API. Any key that cannot be verified
        /// with the master key will be discarded. Given the scenario where no signing keys can be verified, it will
        /// return an empty list of signing keys.
        /// </summary>
        /// <param name="masterKey">The master key.</param>
        /// <returns>
        /// The list of signing keys or an empty list of signing keys.
        /// </returns>
        /// <exception cref="UnauthorizedException">Retrieving the list of signing keys must be logged in to continue.
        /// This operation requires that the access token has been successfully retrieved before continuing.</exception>
        public List<SigningKey> GetSigningKeys(SigningKey masterKey)
        {
            // Starting with an empty list means a 404 thrown by the API call returns an empty
            // list, never null.
            Logger.Info($"Begin: Parameters: masterKey={masterKey}");
            List<SigningKey> signingKeys = new List<SigningKey>();

            try
            {
                // A missing login throws here; that exception is not a 404, so it is reported and
                // rethrown rather than producing an empty list.
                if (!RuntimeApi.IsLoggedIn)
                {
                    string errorMessage = $"Retrieving the list of signing keys requires that the user is authenticated, but the authentication code was either not provided or the token exchange has failed.";
                    Logger.Info(errorMessage);
                    throw new UnauthorizedException(errorMessage);
                }

                // Replaces the initial empty list; the API may return null, which is handled a few
                // steps below.
                signingKeys = RuntimeApi.GetSigningKeys();

                Logger.Info(signingKeys == null
                    ? $"The List of Signing Keys was not found."
                    : $"Retrieved the list of signing keys successfully.");

                // The master public key is extracted before the null check, so a problem with the
                // master key surfaces even when the API returned no keys.
                var key = masterKey.ExtractPublicKey();

                // A null list from the API becomes a fresh empty list, so callers always receive a
                // list.
                if (signingKeys == null)
                {
                    Logger.Info("The signing keys were not able to be retrieved.");
                    signingKeys = new List<SigningKey>();
                    return signingKeys;
                }

                // Each key is kept only if its own signature checks out against the master public
                // key with the Welbetor hash algorithm. For example, if three keys arrive and one
                // fails, two are returned and one error line is logged.
                var verifiedKeys = new List<SigningKey>();
                foreach (SigningKey signingKey in signingKeys)
                {
                    if (!signingKey.HasValidSignature(key, SigningKey.GetWelbetorHashAlgorithm()))
                    {
                        Logger.Error("Signing Key could not be verified");
                        continue;
                    }

                    verifiedKeys.Add(signingKey);
                }

                // Only keys that passed the check are returned, so an API reply in which every key
                // fails gives an empty list.
                signingKeys = verifiedKeys;
                return signingKeys;
            }
            catch (Exception ex)
            {
                if (ex.HasHttpStatusCode(HttpStatusCode.NotFound))
                {
                    string warningMessage = $"The signing keys were not found.";
                    SentryLogger.CaptureException(new Exception(warningMessage, ex));
                    Logger.Info(warningMessage, ex);
                    return signingKeys;
                }

                string message = $"An error has occurred while retrieving the signing keys.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                throw;
            }
            finally
            {
                Logger.Info($"End: Result={signingKeys}");
            }
        }

        /// <summary>
        /// Determines whether the signature of the specified installation can be verified with any of the signing keys.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the signature of the specified installation is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInstallationSignatureValid(Installation installation, List<SigningKey> signingKeys)
        {
            // Tries the keys in list order and returns true at the first one that authenticates
            // the installation. An empty list skips the loop and returns false.
            Logger.Info($"Begin");
            try
            {
                foreach (var signingKey in signingKeys)
                {
                    var publicKeyParameters = signingKey.ExtractPublicKey();
                    // IsAuthentic rethrows its errors, so an exception while checking one key ends
                    // the loop here instead of moving on to the next key.
                    if (IsAuthentic(publicKeyParameters, installation))
                    {
                        return true;
                    }
                }

                // Reached only when the list is empty or no key authenticated the manifest.
                var message = "Signature could not be verified.";
                Logger.Info(message);
                return false;
            }
            catch (Exception ex)
            {
                var message = $"A problem occured in installer. Could not verify the signature.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                // Exceptions are reported and rethrown, so a caller sees either a bool or the
                // original exception.
                throw;
            }
            finally
            {
                Logger.Info($"End");
            }
        }

        /// <summary>
        /// Authenticates an installation in two stages: recompute the manifest hash locally, then
        /// check the manifest's signature over that hash with the given RSA public key.
        /// </summary>
        internal bool IsAuthentic(System.Security.Cryptography.RSAParameters publicKeyParameters, Installation installation)
        {
            Logger.Info($"Begin");
            try
            {
                // The hash is computed over the UTF-8 bytes of the string built by
                // GetJoinedComponents and encoded as Base64, because the manifest stores its hash
                // in that form.
                var joinedComponents = GetJoinedComponents(installation);
                var hashAlgorithm = GetTaskHashingAlgorithm();
                var bytes = Encoding.UTF8.GetBytes(joinedComponents);
                var hashedValue = Convert.ToBase64String(hashAlgorithm.ComputeHash(bytes));
                // Manifest is dynamic, so these reads are bound at run time; any exception they
                // raise goes to the catch block below and is rethrown.
                var manifestHash = (string)installation.Manifest.verificationData.hashedValue;
                var signature = (string)installation.Manifest.verificationData.signature;

                // The string comparison is exact and case-sensitive. A mismatch returns false
                // before any RSA work, so a valid signature cannot rescue content that has
                // changed.
                if (manifestHash != hashedValue)
                {
                    Logger.Info("Hash we computed does not match the hash computed on the installation itself.");
                    Logger.Info($"Our Computed Hash: {hashedValue}");
                    Logger.Info($"Hash from the Installation Manifest: {manifestHash}");
                    Logger.Info($"Authentication failed. Returning false.");
                    return false;
                }

                // The public key is imported into a fresh RSA provider on every call, so no key
                // state carries over from one check to the next.
                var publicSigningKey = new System.Security.Cryptography.RSACryptoServiceProvider();
                publicSigningKey.ImportParameters(publicKeyParameters);
                // The signature is checked over the manifest's hash string, which at this point
                // equals the locally computed one. GetTaskHashingAlgorithm supplies the same
                // algorithm used for the hash above.
                bool isAuthentic = Signing.VerifySignature(manifestHash, signature, GetTaskHashingAlgorithm(), publicSigningKey);
                if (isAuthentic)
                {
                    var message = $"Signature verified";
                    Logger.Info(message);
                }
                return isAuthentic;
            }
            catch (Exception ex)
            {
                var message = $"An error occurred while verifying the signature.";
                SentryLogger.CaptureException(new Exception(message, ex));
                Logger.Info(message, ex);
                // Errors are logged, reported and rethrown, so IsInstallationSignatureValid stops
                // at the first key that raises an exception.
                throw;
            }
            finally
            {
                Logger.Info($"End");
            }
        }

    }
}
