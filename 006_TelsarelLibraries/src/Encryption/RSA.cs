/*
 * Wraps RSA encryption and decryption around Windows CSP key containers and certificate-store
 * keys. Plaintext is cut into pieces, each piece is encrypted with PKCS#1 v1.5 padding, and
 * MergeVariableLengthByteBlocks joins the ciphertexts with a 4-byte length prefix per block.
 * Decryption reverses this through SplitVariableLengthByteBlocks and appends the plaintext blocks
 * in order. Each operation has overloads taking a provider, CspParameters or a container name: the
 * name overload builds machine-store CspParameters and calls the CspParameters overload, which
 * opens a provider and calls the provider overload, and the string variants add UTF-8 conversion
 * on top. The only instance state is three settings read in the constructor and used by GetKey,
 * InstallNewKeyContainer and DeleteExistingKeyContainer.
 */
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Settings;
using Telsarel.Libraries.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Telsarel.Libraries.Encryption
{
	public class RSA
	{
		/// <summary>
		/// Default plaintext bytes per RSA call. With PKCS#1 v1.5 padding a 1024-bit key accepts at
		/// most 128 - 11 = 117 bytes, so 100 fits every key of at least MIN_KEY_SIZE.
		/// </summary>
		public const int BYTE_BLOCK_SIZE = 100;
		/// <summary>
		/// Smallest blockSize the encrypt overloads accept; a smaller value raises
		/// ArgumentOutOfRangeException before any key is opened.
		/// </summary>
		public const int MIN_BLOCK_SIZE = 50;
		/// <summary>
		/// Width of the length prefix written before each ciphertext block. BitConverter writes it
		/// in the machine's byte order, so packing and unpacking assume the same endianness.
		/// </summary>
		public const int BYTES_IN_INT = 4;
		public const int MIN_KEY_SIZE = 1024; // size MUST be >= MIN_KEY_SIZE and also divisible be 8
		/// <summary>
		/// On the read side, SplitVariableLengthByteBlocks rejects any length prefix above this
		/// value.
		/// </summary>
		public const int MAX_VARIABLE_BLOCK_SIZE = 8192; // this is thought to be more than enough for strings of any size (includes overhead, so actually 8KB)
		/// <summary>
		/// Fallbacks used by the constructor when the matching settings are absent or blank. The
		/// container-name overloads always pass provider type 1 and DEFAULT_CRYPTO_PROVIDER_NAME,
		/// whatever the settings say.
		/// </summary>
		public const int DEFAULT_CRYPTO_PROVIDER_TYPE = 1;
		public const string DEFAULT_CRYPTO_PROVIDER_NAME = "Microsoft Strong Cryptographic Provider";
		public const string DEFAULT_KEY_CONTAINER = "Telsarel_Key_Container";
		/// <summary>
		/// Configuration keys the constructor reads through SettingsHelper.
		/// </summary>
		public const string CONTAINER_NAME_SETTING_NAME = "Telsarel:KeyContainerName";
		public const string CRYPTO_PROVIDER_TYPE_SETTING_NAME = "Telsarel:CryptographicProviderTypeCode";
		public const string CRYPTO_PROVIDER_SETTING_NAME = "Telsarel:CryptographicProvider";
		/// <summary>
		/// HResult values compared against CryptographicException. ACCESS_DENIED_HRESULT is turned
		/// into UnauthorizedAccessException, and KEY_DOES_NOT_EXIST_HRESULT makes
		/// KeyContainerExists return false.
		/// </summary>
		public const int ACCESS_DENIED_HRESULT = (-2146893809);
		public const int KEY_DOES_NOT_EXIST_HRESULT = (-2146893802);

		private static readonly Telsarel.Libraries.Logging.ILog Logger = Telsarel.Libraries.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Container opened by GetKey. It is set from configuration in the constructor and can be
		/// reassigned before GetKey is called.
		/// </summary>
		private string _keyContainerName;
		public string KeyContainerName
		{
			get { return _keyContainerName; }
			set { _keyContainerName = value; }
		}

		/// <summary>
		/// Provider type used together with CryptoProviderName by GetKey, InstallNewKeyContainer
		/// and DeleteExistingKeyContainer; the container-name encrypt and decrypt overloads ignore
		/// both.
		/// </summary>
		private int _cryptoProviderType;
		public int CryptoProviderType
		{
			get { return _cryptoProviderType; }
			set { _cryptoProviderType = value; }
		}

		private string _cryptoProviderName;
		public string CryptoProviderName
		{
			get { return _cryptoProviderName; }
			set { _cryptoProviderName = value; }
		}

		/// <summary>
		/// Loads the three settings. A missing integer, or a null or whitespace string, counts as
		/// unset and is replaced by the matching DEFAULT_ constant. Any exception from
		/// SettingsHelper is logged and rethrown, so construction fails rather than returning a
		/// half-configured object.
		/// </summary>
		public RSA()
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");
			try
			{
				// Grab the crypto provider type code from config -- or use the default if not set in config
				var codePrvdrTypeCode = SettingsHelper.GetIntegerSetting(CRYPTO_PROVIDER_TYPE_SETTING_NAME);
				if (codePrvdrTypeCode.HasValue)
				{
					CryptoProviderType = codePrvdrTypeCode.Value;
				}
				else
				{
					CryptoProviderType = DEFAULT_CRYPTO_PROVIDER_TYPE;
				}

				// Grab the crypto provider from config -- or use the default if not set in config
				var prvdrName = SettingsHelper.GetStringSetting(CRYPTO_PROVIDER_SETTING_NAME);
				if (!string.IsNullOrWhiteSpace(prvdrName))
				{
					CryptoProviderName = prvdrName;
				}
				else
				{
					CryptoProviderName = DEFAULT_CRYPTO_PROVIDER_NAME;
				}

				// Grab the container name from config - or use the default if not set in config
				var keyContainerName = SettingsHelper.GetStringSetting(CONTAINER_NAME_SETTING_NAME);
				if (!string.IsNullOrWhiteSpace(keyContainerName))
				{
					KeyContainerName = keyContainerName;
				}
				else
				{
					KeyContainerName = DEFAULT_KEY_CONTAINER;
				}
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Encrypts with an already-open provider. Null data returns null before the key is
		/// checked, so a null payload with a null rsap does not throw.
		/// </summary>
		public byte[] Encrypt(RSACryptoServiceProvider rsap, byte[] data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: rsap: {rsap}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				if (data == null)
				{
					return null;
				}

				if (rsap == null)
				{
					throw new ArgumentNullException("rsap");
				}

				if (blockSize < MIN_BLOCK_SIZE)
				{
					throw new ArgumentOutOfRangeException("blockSize", blockSize, $"Provided block size is below the minimum: {MIN_BLOCK_SIZE}");
				}

				var encryptedDataBlocks = new List<byte[]>();

				// Encrypt in blocks
				foreach (var dataBlock in data.Split(blockSize))
				{
					// fOAEP false selects PKCS#1 v1.5 padding. Each piece yields a ciphertext as
					// long as the modulus, for example 128 bytes for a 1024-bit key, whatever the
					// piece's length.
					var encryptedDataBlock = rsap.Encrypt(dataBlock.ToArray(), false);
					encryptedDataBlocks.Add(encryptedDataBlock);
				}

				// With three pieces and a 1024-bit key the packed result is 3 × (4 + 128) = 396
				// bytes.
				return MergeVariableLengthByteBlocks(encryptedDataBlocks);
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Opens the key that csp describes and delegates to the provider overload. An
		/// access-denied CryptographicException, raised either while opening the key or while
		/// encrypting, becomes UnauthorizedAccessException with the original as the inner
		/// exception. Other cryptographic errors are rethrown without the logging done for
		/// non-crypto exceptions.
		/// </summary>
		public byte[] Encrypt(CspParameters csp, byte[] data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: csp: {csp}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				if (data == null)
				{
					return null;
				}

				if (csp == null)
				{
					throw new ArgumentNullException("csp");
				}

				// Repeated here so that a bad blockSize fails before a provider is constructed.
				if (blockSize < MIN_BLOCK_SIZE)
				{
					throw new ArgumentOutOfRangeException("blockSize", blockSize, $"Provided block size is below the minimum: {MIN_BLOCK_SIZE}");
				}

				var rsap = new RSACryptoServiceProvider(csp);
				return Encrypt(rsap, data, blockSize);
			}
			catch (CryptographicException cex)
			{
				if (cex.HResult == ACCESS_DENIED_HRESULT)
				{
					throw new UnauthorizedAccessException("You do not have access to the key specified. Please make sure your user has appropriate access to the key you are attempting to use.", cex);
				}
				else
				{
					throw;
				}
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Opens an existing key in the machine key store by container name. Because of
		/// UseExistingKey, the provider throws when the container is missing instead of generating
		/// a fresh key. No catch here, so errors pass through after the End log.
		/// </summary>
		public byte[] Encrypt(string containerName, byte[] data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: containerName: {containerName}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				var newCSP = new CspParameters(1, DEFAULT_CRYPTO_PROVIDER_NAME, containerName);
				newCSP.Flags |= CspProviderFlags.UseMachineKeyStore;
				newCSP.Flags |= CspProviderFlags.UseExistingKey;

				return Encrypt(newCSP, data, blockSize);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Reverses Encrypt. The packed input is split on its length prefixes, each block is
		/// decrypted with the same PKCS#1 v1.5 setting, and the plaintext blocks are appended in
		/// order. Decrypt needs the private key, so a provider holding only a public key fails
		/// here.
		/// </summary>
		public byte[] Decrypt(RSACryptoServiceProvider rsap, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: rsap: {rsap}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				if (encryptedData == null)
				{
					return null;
				}

				if (rsap == null)
				{
					throw new ArgumentNullException("rsap");
				}

				// Starts empty, so packed input holding no blocks decrypts to an empty array
				// rather than null.
				var decryptedData = new byte[0];

				foreach (var encryptedDataBlock in SplitVariableLengthByteBlocks(encryptedData))
				{
					var decryptedDataBlock = rsap.Decrypt(encryptedDataBlock, false);
					// Each block grows the result by allocating a new array and copying both parts
					// into it; for example, 117 bytes so far plus a 50-byte block gives a 167-byte
					// array.
					var localArray = new byte[decryptedData.Length + decryptedDataBlock.Length];
					decryptedData.CopyTo(localArray, 0);
					decryptedDataBlock.CopyTo(localArray, decryptedData.Length);
					decryptedData = localArray;
				}

				return decryptedData;
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Uses the same access-denied mapping as the CspParameters Encrypt. Other exceptions
		/// propagate after the End log.
		/// </summary>
		public byte[] Decrypt(CspParameters csp, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: csp: {csp}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				if (encryptedData == null)
				{
					return null;
				}

				if (csp == null)
				{
					throw new ArgumentNullException("csp");
				}

				var rsap = new RSACryptoServiceProvider(csp);
				return Decrypt(rsap, encryptedData);
			}
			catch (CryptographicException cex)
			{
				if (cex.HResult == ACCESS_DENIED_HRESULT)
				{
					throw new UnauthorizedAccessException("You do not have access to the key specified. Please make sure your user has appropriate access to the key you are attempting to use.", cex);
				}
				else
				{
					throw;
				}
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Container-name overload: machine store, existing key only, provider type 1 and the
		/// default provider name.
		/// </summary>
		public byte[] Decrypt(string containerName, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: containerName: {containerName}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				var newCSP = new CspParameters(1, DEFAULT_CRYPTO_PROVIDER_NAME, containerName);
				newCSP.Flags |= CspProviderFlags.UseMachineKeyStore;
				newCSP.Flags |= CspProviderFlags.UseExistingKey;

				return Decrypt(newCSP, encryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Encodes the string as UTF-8 and encrypts the bytes. Arguments are validated first, so a
		/// null key or a small block size fails before encoding.
		/// </summary>
		public byte[] EncryptString(RSACryptoServiceProvider rsap, string data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: rsap: {rsap}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				if (data == null)
				{
					return null;
				}

				if (rsap == null)
				{
					throw new ArgumentNullException("rsap");
				}

				if (blockSize < MIN_BLOCK_SIZE)
				{
					throw new ArgumentOutOfRangeException("blockSize", blockSize, $"Provided block size is below the minimum: {MIN_BLOCK_SIZE}");
				}

				var bytes = Encoding.UTF8.GetBytes(data);
				return Encrypt(rsap, bytes, blockSize);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Same as the provider overload, but it delegates to the CspParameters Encrypt, which
		/// opens the key and maps access-denied errors.
		/// </summary>
		public byte[] EncryptString(CspParameters csp, string data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: csp: {csp}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				if (data == null)
				{
					return null;
				}

				if (csp == null)
				{
					throw new ArgumentNullException("csp");
				}

				if (blockSize < MIN_BLOCK_SIZE)
				{
					throw new ArgumentOutOfRangeException("blockSize", blockSize, $"Provided block size is below the minimum: {MIN_BLOCK_SIZE}");
				}

				var bytes = Encoding.UTF8.GetBytes(data);
				return Encrypt(csp, bytes, blockSize);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Builds the same machine-store, existing-key parameters as the other container-name
		/// overloads, then runs the CspParameters string path.
		/// </summary>
		public byte[] EncryptString(string containerName, string data, int blockSize = BYTE_BLOCK_SIZE)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: containerName: {containerName}, data: {(data == null ? 0.ToString() : data.Length.ToString())} (length), blockSize: {blockSize}");
			try
			{
				var newCSP = new CspParameters(1, DEFAULT_CRYPTO_PROVIDER_NAME, containerName);
				newCSP.Flags |= CspProviderFlags.UseMachineKeyStore;
				newCSP.Flags |= CspProviderFlags.UseExistingKey;

				return EncryptString(newCSP, data, blockSize);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Decrypts and then decodes the bytes as UTF-8. Encoding.UTF8 turns invalid sequences into
		/// replacement characters rather than throwing.
		/// </summary>
		public string DecryptString(RSACryptoServiceProvider rsap, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: rsap: {rsap}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				if (encryptedData == null)
				{
					return null;
				}

				if (rsap == null)
				{
					throw new ArgumentNullException("rsap");
				}

				var decryptedData = Decrypt(rsap, encryptedData);
				return Encoding.UTF8.GetString(decryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Routes through the CspParameters Decrypt, so a denied key surfaces as
		/// UnauthorizedAccessException.
		/// </summary>
		public string DecryptString(CspParameters csp, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: csp: {csp}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				if (encryptedData == null)
				{
					return null;
				}

				if (csp == null)
				{
					throw new ArgumentNullException("csp");
				}

				var decryptedData = Decrypt(csp, encryptedData);
				return Encoding.UTF8.GetString(decryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Returns the plaintext as a char array, which the caller can overwrite after use, unlike
		/// a string.
		/// </summary>
		public char[] DecryptStringToCharArray(CspParameters csp, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: csp: {csp}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				if (encryptedData == null)
				{
					return null;
				}

				if (csp == null)
				{
					throw new ArgumentNullException("csp");
				}

				var decryptedData = Decrypt(csp, encryptedData);
				return Encoding.UTF8.GetChars(decryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Container-name wrapper over the CspParameters DecryptString, using provider type 1 and
		/// the default provider name.
		/// </summary>
		public string DecryptString(string containerName, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: containerName: {containerName}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				var newCSP = new CspParameters(1, DEFAULT_CRYPTO_PROVIDER_NAME, containerName);
				newCSP.Flags |= CspProviderFlags.UseMachineKeyStore;
				newCSP.Flags |= CspProviderFlags.UseExistingKey;

				return DecryptString(newCSP, encryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Container-name wrapper that opens an existing machine-store key and returns the decoded
		/// characters as an array.
		/// </summary>
		public char[] DecryptStringToCharArray(string containerName, byte[] encryptedData)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: containerName: {containerName}, encryptedData: {(encryptedData == null ? 0.ToString() : encryptedData.Length.ToString())} (length)");
			try
			{
				var newCSP = new CspParameters(1, DEFAULT_CRYPTO_PROVIDER_NAME, containerName);
				newCSP.Flags |= CspProviderFlags.UseMachineKeyStore;
				newCSP.Flags |= CspProviderFlags.UseExistingKey;
				return DecryptStringToCharArray(newCSP, encryptedData);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Creates a new key container, throwing an error if one by the same name already exists.
		/// <remarks>
		/// There are no built-in mechanisms to create a temporary key container - these all need to be persisted until they are deleted (when these are deleted, they immediately become unrecoverable).
		/// </remarks>
		/// </summary>
		/// <param name="keyContainerName">Name to assign to the container.</param>
		/// <param name="keySize">Size of the key - must be at least the static MIN_KEY_SIZE (1024). Defaults to 2048.</param>
		public void InstallNewKeyContainer(string keyContainerName, int keySize = 2048)
		{
			Logger.Info($"Begin, Args: {nameof(keyContainerName)}: {keyContainerName}, {nameof(keySize)}: {keySize}");
			try
			{
				ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyContainerName, nameof(keyContainerName));
				ArgumentHelpers.GuardAgainstLessThanOrEqualToDefault<int>(keySize, nameof(keySize));
				if (keySize < MIN_KEY_SIZE)
				{
					throw new ArgumentOutOfRangeException($"A key size larger than {MIN_KEY_SIZE} must be specified.");
				}

				// Checked first because constructing a provider on an existing container name
				// opens that container's key instead of generating a new one.
				if (KeyContainerExists(keyContainerName))
				{
					throw new InvalidOperationException("You are attempting to install a new key container over a container that already exists. You must delete that container before installing a new one.");
				}

				// Uses the configured provider type and name, while KeyContainerExists probes with
				// default CspParameters.
				var csp = new CspParameters(this.CryptoProviderType, this.CryptoProviderName);
				csp.KeyContainerName = keyContainerName;
				// UseArchivableKey lets the private key be exported later. There is no
				// UseExistingKey flag, so the provider generates a key.
				csp.Flags |= CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseArchivableKey;
				// Constructing the provider on a named container generates a keySize-bit key pair
				// and persists it in the machine store; the object itself is not used afterwards.
				var newRsa = new RSACryptoServiceProvider(keySize, csp);
			}
			finally
			{
				Logger.Info($"End");
			}
		}

		/// <summary>
		/// Deletes an existing key container. If it doesn't exist, nothing happens.
		/// </summary>
		/// <param name="keyContainerName"></param>
		public bool DeleteExistingKeyContainer(string keyContainerName)
		{
			Logger.Info("Begin, Args: keyContainerName: " + keyContainerName);
			try
			{
				ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyContainerName, nameof(keyContainerName));
				// Returns false both when the container is absent and, through the catch below,
				// when opening or clearing fails, so the result alone can't tell these cases
				// apart.
				if (!KeyContainerExists(keyContainerName))
				{
					return false;
				}

				var csp = new CspParameters(this.CryptoProviderType, this.CryptoProviderName);
				csp.KeyContainerName = keyContainerName;
				csp.Flags |= CspProviderFlags.UseMachineKeyStore;
				csp.Flags |= CspProviderFlags.UseExistingKey;

				Logger.Debug("Opening the key.");
				using (var rsa = new RSACryptoServiceProvider(csp))
				{
					Logger.Debug("Preparing to delete it.");
					// With persistence turned off, Clear releases the provider and removes the key
					// from the container, after which it can't be recovered.
					rsa.PersistKeyInCsp = false;
					rsa.Clear();
					Logger.Info("Deletion successful.");
				}

				return true;
			}
			catch (Exception ex)
			{
				Logger.Info("Error on deletion.", ex);
				return false;
			}
			finally
			{
				Logger.Info("End");
			}
		}

		/// <summary>
		/// Checks whether a container with the provided name exists.
		/// </summary>
		/// <param name="keyContainerName"></param>
		/// <returns>True if the container exists, false if it doesn't.</returns>
		public static bool KeyContainerExists(string keyContainerName)
		{
			Logger.Info("Begin, Args: keyContainerName: " + keyContainerName);
			bool retVal = false;
			try
			{
				ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyContainerName, nameof(keyContainerName));
				// Probes with default provider settings. UseExistingKey makes the constructor
				// throw when the container is missing, and that exception is how absence is
				// detected.
				var cspParams = new CspParameters()
				{
					Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey,
					KeyContainerName = keyContainerName
				};

				string cspContainerDoesNotExistMsg = "An error was thrown. But the exception is not because the key does not exist.";
				try
				{
					var rsa = new RSACryptoServiceProvider(cspParams);
				}
				catch (CryptographicException ce)
				{
					// Only the missing-key HResult means false. Any other failure, including
					// denied access, is wrapped and thrown so it isn't mistaken for absence.
					if (ce.HResult == KEY_DOES_NOT_EXIST_HRESULT)
					{
						retVal = false;
						return retVal;
					}
					else
					{
						Logger.Debug(cspContainerDoesNotExistMsg, ce);
						throw new Exception(cspContainerDoesNotExistMsg, ce);
					}
				}
				catch (Exception ex)
				{
					Logger.Debug(cspContainerDoesNotExistMsg, ex);
					throw new Exception(cspContainerDoesNotExistMsg, ex);
				}

				retVal = true;
				return retVal;
			}
			finally
			{
				// retVal is logged from finally, so paths that throw log its initial false.
				Logger.Info($"Result: {retVal}");
				Logger.Info("End");
			}
		}

		/// <summary>
		/// Opens the configured container in the machine store with the configured provider type
		/// and name; the returned provider can be passed to the provider overloads. Access denied
		/// becomes UnauthorizedAccessException, and every other failure is wrapped in a general
		/// Exception.
		/// </summary>
		public RSACryptoServiceProvider GetKey()
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin");
			try
			{
				// Create new RSACryptoServiceProvider from provided container name
				var csp = new CspParameters(_cryptoProviderType, _cryptoProviderName, _keyContainerName);
				csp.Flags |= CspProviderFlags.UseMachineKeyStore;
				csp.Flags |= CspProviderFlags.UseExistingKey;
				return new RSACryptoServiceProvider(csp);
			}
			catch (CryptographicException cex)
			{
				if (cex.HResult == ACCESS_DENIED_HRESULT)
				{
					throw new UnauthorizedAccessException("You do not have access to the key specified. Please make sure your user has appropriate access to the key you are attempting to use.", cex);
				}
				else
				{
					throw new Exception("There was an error creating a new RSACryptoServiceProvider from the provided CryptoServiceProvider information.", cex);
				}
			}
			catch (Exception ex)
			{
				throw new Exception("There was an error creating a new RSACryptoServiceProvider from the provided CryptoServiceProvider information.", ex);
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Writes each block as a 4-byte length followed by its bytes. For example, two 128-byte
		/// blocks give [128][128 bytes][128][128 bytes], 264 bytes in all; an empty list gives an
		/// empty array.
		/// </summary>
		private byte[] MergeVariableLengthByteBlocks(List<byte[]> byteBlocks)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: byteBlocks: {(byteBlocks == null ? 0.ToString() : byteBlocks.Count.ToString())} (count)");
			try
			{
				var bytes = new byte[0];
				using (var stream = new MemoryStream())
				{
					foreach (var byteBlock in byteBlocks)
					{
						var blockSize = BitConverter.GetBytes(byteBlock.Length);
						stream.Write(blockSize, 0, BYTES_IN_INT);
						stream.Write(byteBlock, 0, byteBlock.Length);
					}
					// Copies the stream out by seeking back to the start and reading its full
					// length into a new array.
					bytes = new byte[stream.Length];
					stream.Seek(0, SeekOrigin.Begin);
					stream.Read(bytes, 0, (int)stream.Length);
				}
				return bytes;
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Walks the layout written by MergeVariableLengthByteBlocks: read a 4-byte length, check
		/// it against MAX_VARIABLE_BLOCK_SIZE, then read that many bytes as one block.
		/// </summary>
		private List<byte[]> SplitVariableLengthByteBlocks(byte[] bytes)
		{
			Logger.Info($"{MethodBase.GetCurrentMethod().Name}: Begin, Args: bytes: {(bytes == null ? 0.ToString() : bytes.Length.ToString())} (length)");
			try
			{
				var byteBlocks = new List<byte[]>();
				var bytesUsed = 0;
				using (var stream = new MemoryStream(bytes))
				{
					// bytesUsed counts consumed bytes. In the 264-byte example it is 132 after the
					// first block and 264 after the second, which ends the loop.
					while (bytesUsed < stream.Length - 1)
					{
						var blockSizeBytes = new byte[BYTES_IN_INT];
						stream.Read(blockSizeBytes, 0, BYTES_IN_INT);
						var blockSize = BitConverter.ToInt32(blockSizeBytes, 0);
						bytesUsed += BYTES_IN_INT;
						// Stops a length prefix in data not produced by the merge from allocating
						// an arbitrarily large array.
						if (blockSize > MAX_VARIABLE_BLOCK_SIZE)
						{
							throw new ArgumentException($"A block was found that exceeds the maximum allowable block size. This is not allowed.");
						}
						var byteBlock = new byte[blockSize];
						stream.Read(byteBlock, 0, blockSize);
						bytesUsed += blockSize;
						byteBlocks.Add(byteBlock);
					}
				}
				return byteBlocks;
			}
			catch (Exception ex)
			{
				Logger.Info("An error occurred.", ex);
				throw;
			}
			finally
			{
				Logger.Info($"{MethodBase.GetCurrentMethod().Name}: End");
			}
		}

		/// <summary>
		/// Loads a key from a certificate.
		/// <remarks>
		/// The preferable methods of loading key parameters are from a key container or via the export and import of parameters directly.
		/// This method of key retrieval SHOULD NOT be used.
		/// </remarks>
		/// </summary>
		/// <param name="thumbprint"></param>
		/// <param name="loadPrivate"></param>
		/// <returns></returns>
		public static RSACryptoServiceProvider LoadCertificateByThumbprint(string thumbprint, bool loadPrivate = false)
		{
			// Searches the local machine's personal store, opened read-only.
			var store = new X509Store(StoreLocation.LocalMachine);

			// Scrub the thumbprint
			thumbprint = Regex.Replace(thumbprint, @"[^\da-zA-z]", string.Empty).ToUpper();


			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Opening the certificate store for read only access.");
			}

			store.Open(OpenFlags.ReadOnly);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("Store opened.");
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Looking for thumbprint: {thumbprint}");
			}

			RSACryptoServiceProvider certKey = null;

			// Load the proper certificate
			foreach (var cert in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
			{
				// If several certificates match, the loop keeps the last one's key, and with no
				// match the result stays null. The cast throws InvalidCastException when the key
				// isn't an RSACryptoServiceProvider.
				if (loadPrivate)
				{
					certKey = (RSACryptoServiceProvider)cert.PrivateKey;
				}
				else
				{
					certKey = (RSACryptoServiceProvider)cert.PublicKey.Key;
				}
			}

			return certKey;
		}


		/// <summary>
		/// Maps each scrubbed thumbprint that has a match in the local machine's personal store to
		/// that certificate's public RSA key. Thumbprints with no match are left out of the
		/// dictionary.
		/// </summary>
		internal static Dictionary<string, RSACryptoServiceProvider> GetPublicKeysFromThumbprints(List<string> thumbprints)
		{
			Logger.Info("Begin. Args: thumbprints: {0}", thumbprints);
			try
			{
				var certkeys = new Dictionary<string, RSACryptoServiceProvider>();
				var store = new X509Store(StoreLocation.LocalMachine);
				try
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Opening the certificate store for read only access.");
					}

					store.Open(OpenFlags.ReadOnly);

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Store opened.");
					}

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Finding all certificates with thumbprints matching the set of provided thumbprints.");
					}
					foreach (var thumbprint in thumbprints)
					{
						// Scrub the thumbprint
						var scrubbedThumbprint = Regex.Replace(thumbprint, @"[^\da-zA-z]", string.Empty).ToUpper();

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Looking for thumbprint: {thumbprint}");
						}

						// Load the proper certificate
						foreach (var cert in store.Certificates.Find(X509FindType.FindByThumbprint, scrubbedThumbprint, false))
						{
							// When a scrubbed thumbprint repeats or matches several certificates,
							// only the first key found is kept, so Add never sees a duplicate key.
							if (!certkeys.ContainsKey(scrubbedThumbprint))
							{
								certkeys.Add(scrubbedThumbprint, (RSACryptoServiceProvider)cert.PublicKey.Key);
							}
						}

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Inserted found thumbprints, if any.");
						}
					}
				}
				finally
				{
					// Closing in finally releases the store even when a cast or lookup throws.
					store.Close();
				}
				return certkeys;
			}
			finally
			{
				Logger.Info("End");
			}
		}

	}
}
