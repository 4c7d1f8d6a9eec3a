/*
 * Provides the installer's helper steps: it creates a SHA-512 hasher, joins manifest sections into
 * one string, rewrites the single entry of components.json from an attribute dictionary, checks
 * for files, starts a stopped Windows service, extracts a zip archive, creates or probes an RSA
 * key container, and deletes the agent state repository file. Each method logs "Begin" and "End"
 * around its work. On failure it wraps the exception, reports it to Sentry, logs it and rethrows,
 * except CreateKeyContainer, which returns false instead. UpdateComponentsFile needs
 * components.json to exist already in the target directory.
 */
using Newtonsoft.Json;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Text;

namespace Telsarel.Services.Welbetor.Installer
{
    /// <summary>
    /// The Installer Runtime class.
    /// </summary>
    public partial class InstallerRuntime
    {
        /// <summary>
        /// Returns a new SHA-512 instance on every call, so the caller owns it and should dispose
        /// it; only a failure in the constructor reaches the catch.
        /// </summary>
        internal HashAlgorithm GetTaskHashingAlgorithm()
        {
            Logger.Info("Begin");

            try
            {
                return new SHA512CryptoServiceProvider();
            }
            catch (Exception ex)
            {
                string error = $"An error occurred while signing the installation.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Concatenates the manifest's components, machine and tasks sections in that fixed order
        /// with no separator, skipping null sections; for example components "A", machine null,
        /// tasks "T" gives "AT". Reordering the appends changes the resulting string. A null
        /// installation or Manifest throws inside the try and is reported and rethrown.
        /// </summary>
        private string GetJoinedComponents(Installation installation)
        {
            Logger.Info("Begin");

            try
            {
                StringBuilder joined = new StringBuilder();

                if (installation.Manifest.components != null)
                {
                    joined.Append(installation.Manifest.components);
                }

                if (installation.Manifest.machine != null)
                {
                    joined.Append(installation.Manifest.machine);
                }

                if (installation.Manifest.tasks != null)
                {
                    joined.Append(installation.Manifest.tasks);
                }

                return joined.ToString();
            }
            catch (Exception ex)
            {
                string error = $"An error occurred while joining the components of the installation.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Reads components.json from directoryName, deserializes it as a list of Component,
        /// overwrites only the fields whose keys appear in componentAttributes, and writes the list
        /// back as indented JSON. It returns true or throws; it never returns false.
        /// </summary>
        public bool UpdateComponentsFile(string directoryName, Dictionary<string, string> componentAttributes)
        {
            Logger.Info("Begin Parameters: directoryName={0}, attributes={1}", directoryName, componentAttributes);

            bool result = false;

            try
            {
                string message;

                message = $"Updating the components.json file.";
                Logger.Info(message);

                string componentsFileName = Path.Combine(directoryName, "components.json");

                // A missing file throws here, and the outer catch then reports it a second time
                // under its own message before rethrowing.
                if (!File.Exists(componentsFileName))
                {
                    message = $"The components.json file could not be found in the installation directory ({directoryName}).";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                string fileContents;

                try
                {
                    fileContents = File.ReadAllText(componentsFileName);
                }
                catch (Exception ex)
                {
                    message = $"An error occurred reading the components.json file in ({directoryName}).";
                    SentryLogger.CaptureException(new Exception(message, ex));
                    Logger.Info(message, ex);
                    // The exception thrown here carries only the message; the original read error
                    // survives only in the Sentry report and the log.
                    throw new Exception(message);
                }

                // File content of "null" yields a null list, so Count throws. An empty array "[]"
                // passes the count check; First() then throws only if at least one known key is
                // supplied, and with no known keys "[]" is written back unchanged.
                List<Component> components = JsonConvert.DeserializeObject<List<Component>>(fileContents);

                message = String.Format("Deserialized file contents to a List<Component> successfully. Count={0}", components.Count);
                Logger.Info(message);

                // Only zero or one component is accepted; every update below targets First().
                if (components.Count > 1)
                {
                    message = $"Found more than one component. This is not supported yet.";
                    Logger.Info(message);
                    throw new Exception(message);
                }

                // A key that is absent leaves the field as read from the file; a key present with
                // a null value sets the field to null. Three of the six keys come from class
                // constants rather than literals.
                if (componentAttributes.ContainsKey("softwareVersion"))
                {
                    components.First().SoftwareVersion = componentAttributes["softwareVersion"];
                }

                if (componentAttributes.ContainsKey("merchant"))
                {
                    components.First().Merchant = componentAttributes["merchant"];
                }

                if (componentAttributes.ContainsKey(ComponentNicknameJsonKey))
                {
                    components.First().Nickname = componentAttributes[ComponentNicknameJsonKey];
                }

                if (componentAttributes.ContainsKey("location"))
                {
                    components.First().Location = componentAttributes["location"];
                }

                if (componentAttributes.ContainsKey(LaneJsonKey))
                {
                    components.First().Lane = componentAttributes[LaneJsonKey];
                }

                if (componentAttributes.ContainsKey(FileIdJsonKey))
                {
                    components.First().FileId = componentAttributes[FileIdJsonKey];
                }

                // The whole file is rewritten from the deserialized objects, so its contents after
                // this point reflect what Component serializes, not the original text.
                string updatedFileContent = JsonConvert.SerializeObject(components, Formatting.Indented);

                try
                {
                    File.WriteAllText(componentsFileName, updatedFileContent);
                }
                catch (Exception ex)
                {
                    message = $"An error occurred writing the components.json file to ({directoryName}).";
                    Logger.Info(message, ex);
                    throw new Exception(message, ex);
                }

                // result becomes true only after the write succeeds, so the "End" log shows false
                // for every failure path.
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                string error = $"An error occurred while updating the components.json file.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: result={0}", result);
            }
        }

        /// <summary>
        /// Returns true when directoryName combined with filename names an existing file. A rooted
        /// filename makes Path.Combine ignore directoryName. A null argument makes Path.Combine
        /// throw, which is reported and rethrown.
        /// </summary>
        public bool IsFilePresent(string directoryName, string filename)
        {
            Logger.Info("Begin Parameters: directoryName={0}, filename={1}", directoryName, filename);

            try
            {
                string absoluteFilePath = Path.Combine(directoryName, filename);

                if (File.Exists(absoluteFilePath))
                {
                    string message = $"The file ({absoluteFilePath}) already exists.";
                    Logger.Info(message);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                string error = $"An error occurred while checking if the file is present.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Issues Start only when the service is Stopped and returns true without waiting for it to
        /// reach Running. Any other status, such as Running, StartPending or Paused, is logged and
        /// returns false. An unknown service name makes Status throw, which is reported and
        /// rethrown.
        /// </summary>
        public bool StartWindowsService(string serviceName)
        {
            Logger.Info("Begin Parameters: serviceName={0}", serviceName);

            try
            {
                ServiceController service = new ServiceController(serviceName);

                switch (service.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        service.Start();
                        return true;

                    default:
                        Logger.Info("Current Service Status :" + service.Status.ToString());
                        Logger.Info("Unable to start");
                        return false;
                }
            }
            catch (Exception ex)
            {
                string error = "An error occurred while starting the service " + serviceName + ".";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public bool ExtractZipFile(string zipFileLocation, string directoryName)
        {
            Logger.Info("Begin: Parameters: zipFileLocation={0}, directoryName={1}", zipFileLocation, directoryName);

            try
            {
                // These validation exceptions are also caught below and rewrapped, so callers see
                // the generic extraction message with this one as the inner exception.
                if (string.IsNullOrEmpty(zipFileLocation))
                {
                    string error = "The zip file location is null or invalid";
                    Logger.Info(error);
                    throw new Exception(error);
                }

                if (string.IsNullOrEmpty(directoryName))
                {
                    string error = "The directory to which the file is to be extracted to is either null or invalid";
                    Logger.Info(error);
                    throw new Exception(error);
                }

                // Relative paths are resolved against the process's current directory before
                // extraction.
                string absoluteFilePath = Path.GetFullPath(zipFileLocation);
                directoryName = Path.GetFullPath(directoryName);

                // This overload does not overwrite: a file from the archive that already exists in
                // the destination makes it throw an IOException.
                ZipFile.ExtractToDirectory(absoluteFilePath, directoryName);

                return true;
            }
            catch (Exception ex)
            {
                string error = $"An error occurred while extracting the zipFile.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                // Unlike the other methods, this one throws a new wrapping exception rather than
                // rethrowing the original.
                throw new Exception(error, ex);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Installs a new RSA key container with the given name and key size, 1024 bits by default.
        /// Every failure is reported and logged but turned into a false return, so callers must
        /// check the result rather than rely on an exception.
        /// </summary>
        public bool CreateKeyContainer(string keyContainerName, int keySize = 1024)
        {
            Logger.Info("Begin: Parameters: keyContainerName={0}, keySize={1}", keyContainerName, keySize);

            bool result = false;

            try
            {
                new Telsarel.Libraries.Encryption.RSA().InstallNewKeyContainer(keyContainerName, keySize);
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                string error = "An error has occurred while creating the key container.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                result = false;
                return result;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Returns the static RSA check's answer; unlike CreateKeyContainer, errors here are
        /// rethrown.
        /// </summary>
        public bool KeyContainerExists(string keyContainerName)
        {
            Logger.Info("Begin: Parameters: keyContainerName={0}", keyContainerName);

            bool result = false;

            try
            {
                result = Telsarel.Libraries.Encryption.RSA.KeyContainerExists(keyContainerName);
                return result;
            }
            catch (Exception ex)
            {
                string error = "An error has occurred while checking if the key container exists.";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Deletes the agent state repository file at its fixed location when it exists; an absent
        /// file is a no-op. A failed delete, for example a locked file, is reported and rethrown.
        /// </summary>
        public void DeleteAgentStateRepository()
        {
            Logger.Info("Begin");

            try
            {
                if (File.Exists(Constants.AgentStateRepositoryFileLocation))
                {
                    File.Delete(Constants.AgentStateRepositoryFileLocation);
                }
            }
            catch (Exception ex)
            {
                string error = $"An error has occurred while deleting the agent state repository file ({Constants.AgentStateRepositoryFileLocation}).";
                SentryLogger.CaptureException(new Exception(error, ex));
                Logger.Info(error, ex);
                throw;
            }
            finally
            {
                Logger.Info("End");
            }
        }
    }
}
