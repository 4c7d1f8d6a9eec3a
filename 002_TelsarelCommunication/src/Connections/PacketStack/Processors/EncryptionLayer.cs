using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telsarel.Communication.Connections;
using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Connections.PacketStack.Processors;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Telsarel.Communication.Utils;
using Telsarel.Libraries.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
	public class EncryptionLayer : PacketProcessor, IDisposable
	{
		#region A few helper definitions

		private const string ENCRYPTION_LAYER_HEADER = "ENCRYPTION_LAYER";
		private const string KEY_EXCHANGE_HEADER = "KEY_EXCHANGE";
		private const string ASYMMETRIC_KEY_HEADER = "ASYMMETRIC_KEY";
		private const string SESSION_KEY_HEADER = "SESSION_KEY";
		private const string SESSION_KEY_ID_HEADER = "SESSION_KEY_ID";
		private const string ENCRYPTOR_IV_HEADER = "ENCRYPTOR_IV";

		private const string KEY_EXCHANGE_SIGNAL = "START_KEY_EXCHANGE";
		private const string KEY_EXCHANGE_IN_PROGRESS_SIGNAL = "KEY_EXCHANGE_IN_PROGRESS";
		private const string KEY_EXCHANGE_FINISHED_SIGNAL = "KEY_EXCHANGE_FINISHED";
		private const string KEY_EXCHANGE_CONFIRM_SIGNAL = "CONFIRM_START_KEY_EXCHANGE";

		private const string KEY_SIGNATURE_HEADER = "KEY_SIGNATURE";
		private const string KEY_EXCHANGE_ID_HEADER = "KEY_EXCHANGE_ID";

		//PROV_RSA_AES - on system this is mapped to Microsoft Enhanced RSA and AES cryptographic provider.
		private const int RSA_AES_PROVIDER = 24;
		public const int ASYMMETRIC_BYTE_BLOCK_SIZE = 60;
		#endregion

		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private static object _sync = new object();

		private DefaultSerializer _serializer = new DefaultSerializer();
		private Dictionary<int, AesCryptoServiceProvider> _sessionKeys = new Dictionary<int, AesCryptoServiceProvider>();
		private int SYMMETRIC_KEY_LIFESPAN = Settings.SymmetricKeyLifespan;
		private int KEY_EXCHANGE_TIMEOUT = Settings.KeyExchangeTimeout;

		private object _startup = new object();
		private bool _started;
		private bool _shuttingDown;
		
		//Convert to an instance variable so they are associated with authentication only
		private Guid keyExchangeTrackingId = Guid.Empty;
		private string publicKeySignature;
		private RSAParameters? _activePublicKey;
		private RSAParameters? _activePrivateKey;
		private int _currentSessionKeyId;

		private object _keyExchangeLock = new object();
		private object _swapKeys = new object();
		private object _ivSync = new object();
		private ReaderWriterLockSlim _sessionKeyLock = new ReaderWriterLockSlim();
		private int _newSessionKeyId;

		private AesCryptoServiceProvider aesEncryptingProvider = new AesCryptoServiceProvider();

		private object _keyExchangeStatusLock = new object();

		private ManualResetEventSlim waitKESConfirm = new ManualResetEventSlim();
		private ManualResetEventSlim waitSessionKey = new ManualResetEventSlim();
		private ManualResetEventSlim waitAsymmetricKey = new ManualResetEventSlim();
		private ManualResetEventSlim waitKeyExchangeFinished = new ManualResetEventSlim();
		private CancellationTokenSource keyExchangeCancelTokens = new CancellationTokenSource();

		private static List<string> _thumbprints = Settings.SigningCertThumbprints.ToList();
		private static ConcurrentDictionary<string, X509Certificate2> _activeSigningCerts = new ConcurrentDictionary<string, X509Certificate2>();
		private static RSACryptoServiceProvider _signingCertPrivateKey = null; 
		private static ConcurrentDictionary<string, RSACryptoServiceProvider> _publicKeys = new ConcurrentDictionary<string, RSACryptoServiceProvider>();

		private Thread keyGenThread;
		private int _keyExchangeCtr;
		private int elObjectHash;

		private bool _disposed;
		private readonly object _disposing = new object();

		/// <summary>
		/// Create the EncryptionLayer Processor
		/// </summary>
		/// <param name="settings">The PacketStackSettings for this Packetstack.</param>
		/// <param name="sendPacketDelegate">A reference to the method to call to send a packet from this stack.</param>
		public EncryptionLayer(PacketStackSettings settings, SendPacketDelegate sendPacketDelegate)
				: base(settings, sendPacketDelegate)
		{
			Logger.Info($"Creating a new encryption layer.");
			switch (_packetStackSettings.EndpointType)
			{
				case EndpointType.Requestor:
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Starting thread to periodically generate new symmetric (i.e. session) keys.");
					}
					keyGenThread = new Thread(new ThreadStart(TriggerSessionKeyExchange));
					keyGenThread.IsBackground = true;
					keyGenThread.Start();
					break;
				case EndpointType.Responder:
					lock (_sync)
					{
						if (_signingCertPrivateKey == null)
						{
							Logger.Info("Will attempt to grab the first thumbprint in the list of signing cert thumbprints to use as the private key.");
							string defaultThumbprint = _thumbprints[0];
							if (_activeSigningCerts.TryGetValue(defaultThumbprint, out X509Certificate2 cert))
							{
								if (cert == null)
								{
									Logger.Fatal("A thumbprint was found for which there is no cert in the _activeSigningCerts dictionary. This indicates a possible logic issue in Bayonet.");
									throw new InvalidOperationException($"No certificate was found for thumbprint: {defaultThumbprint}");
								}
								try
								{
									_signingCertPrivateKey = (RSACryptoServiceProvider)cert.PrivateKey;
								}
								catch (Exception e)
								{
									Logger.Fatal("Unable to load the signing cert private key. Make sure that the first thumbprint in the list of signing cert thumbprints is the one with the private key. Also, check that the service has access to the private key and that the private key was installed correctly.", e);
									throw;
								}
							}
							else
							{
								var message = $"No certificate was found for thumbprint: {defaultThumbprint}";
								Logger.Error(message);

								Logger.Fatal("Unable to load the signing cert private key. Make sure that the first thumbprint in the list of signing cert thumbprints is the one with the private key. Also, check that the service has access to the private key and that the private key was installed correctly.");
								throw new InvalidOperationException(message);
							}
						}
					}
					break;
			}
			Logger.Info($"Exiting encryption layer constructor.");
		}

		#region Static constructor
		static EncryptionLayer()
		{
			//If the proper signing cert is not found the EncryptionLayer Ctor will throw an exception. The EncryptionLayer should not continue without a signing cert.
			//The remote endpoint will require this signing cert to continue it's startup sequence and confirm that if the remote endpoint is evil there is a signing cert it can check against (it won't find signing cert match since evil endpoints don't typically have the signing cert, or else it wouldn't be an evil endpoint :)).
			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Grabbing the signing cert from the LocalMachine certificate store.");
				}
				var store = new X509Store(StoreLocation.LocalMachine);
				try
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Opening the certificate store for read only access.");
					}
					store.Open(OpenFlags.ReadOnly);
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Store opened.");
					}

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug("Finding all certificates with thumbprints matching the set of provided thumbprints.");
					}
					foreach (var t in _thumbprints)
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Looking for thumbprint: {t}");
						}
						X509Certificate2Collection certCollection = store.Certificates.Find(X509FindType.FindByThumbprint, t, false);
						foreach (X509Certificate2 cert in certCollection)
						{
							if (!_activeSigningCerts.ContainsKey(t))
							{
								_activeSigningCerts.TryAdd(t, cert);
								_publicKeys.TryAdd(t, (RSACryptoServiceProvider)cert.PublicKey.Key);
							}
						}
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug("Inserted found thumbprints, if any.");
						}
					}

					//If no signing certs were found in the local computer store, throw an exception.
					if (_activeSigningCerts.Count == 0)
					{
						Logger.Fatal("No signing certificates were found.");
						throw new Exception("No signing certificate was found.");
					}

				}
				finally
				{
					store.Close();
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				Logger.Fatal("The signing cert was not found. Key exchange is not secure without a signing cert.");
				throw new Exception("The signing cert was not found. Key exchange is not secure without a signing cert.");
			}
			catch (Exception)
			{
				Logger.Fatal("Unable to obtain the signing cert. Key exchange is not secure without a signing cert. Key exchange will not be completed.");
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Process a packet to determine what, if anything, to do with it.
		/// </summary>
		/// <param name="p">The packet to process.</param>
		/// <param name="direction">The direction the packet is traveling in.</param>
		/// <returns>A Task containing the processed packet.</returns>
		public override Packet Process(Packet p, Direction direction)
		{
			Guid tmpPacketTrackingId = p.Id;
			if (p.HasHeader(ENCRYPTION_LAYER_HEADER))
			{
				if (Equals(direction, Direction.Outgoing))
				{
					//Since any packets explicitly sent from the encryption layer should be complete, return it.
					return p;
				}

				if (Equals(direction, Direction.Incoming))
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Received encryption layer packet. Will respond appropriately.");
					}
					//This is an encryption layer packet, so it should be handled accordingly.

					#region Packet process message type handling
					if (p.HasHeader(KEY_EXCHANGE_HEADER))
					{
						//This is a key exchange packet, who knows what it could be!
						if (p.GetContentsAsString() == KEY_EXCHANGE_SIGNAL)
						{
							#region Packet process message type handling - KEY_EXCHANGE_SIGNAL
							if (_keyExchangeCtr > 0)
							{
								Logger.Warn($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - A key exchange is being attempted while another is still in progress. This is invalid protocol behavior. Ignoring this message.");
								return null;
							}

							if (_packetStackSettings.EndpointType == EndpointType.Responder)
							{
								Task.Run(() =>
								{
									//Try to grab the KeyExchangeId from the packet. If this is not possible, set the KeyExchangeId to a new one to track logs (this is purely for log tracking and correlation).
									try
									{
										if (Guid.TryParse(p.GetHeaderValue(KEY_EXCHANGE_ID_HEADER), out Guid tmpGuid))
										{
											keyExchangeTrackingId = tmpGuid;
										}
										else
										{
											Logger.Warn("Received key exchange Id could not be parsed. Generating a new Guid and using that to track key exchange logs.");
											keyExchangeTrackingId = Guid.NewGuid();
										}
									}
									catch (Exception e)
									{
										Logger.Warn("Key exchange id could not be extracted. Generating a new Guid and using that to track key exchange logs.", e);
										keyExchangeTrackingId = Guid.NewGuid();
									}

									if (Logger.IsDebugEnabled)
									{
										Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The requestor is triggering a key exchange. Will start key exchange.");
									}
									SendConfirmKeyExchangeSignal();
									DoKeyExchange();
									if (Logger.IsDebugEnabled)
									{
										Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Exiting key exchange.");
									}
								});
							}
							#endregion
						}
						else if (p.GetContentsAsString() == KEY_EXCHANGE_CONFIRM_SIGNAL)
						{
							#region Packet process message type handling - KEY_EXCHANGE_CONFIRM_SIGNAL
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Received key exchange confirmation signal. The remote endpoint is ready to do a key exchange.");
							}
							waitKESConfirm.Set();

							#endregion
						}
						else if (p.HasHeader(ASYMMETRIC_KEY_HEADER))
						{
							#region Packet process message type handling - ASYMMETRIC_KEY_HEADER
							//Setting the public key signature. 
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - An asymmetric key has been provided to use to encrypt the session key. Will attempt to extract the key from the packet.");
							}
							publicKeySignature = ExtractSignatureFromPacket(p);
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to verify the signature on the asymmetric key to ensure this was sent from a trusted endpoint.");
							}
							if (!VerifyPublicKeySignature(p.GetContentsAsString(), publicKeySignature))
							{
								string message = "The signature on the asymmetric key failed to verify. This remote endpoint is untrusted! Make sure the remote endpoint has a valid signing key. Bayonet will not communicate with an untrusted endpoint.";
								Logger.Error(message);
								Fault(message);
								return null;
							}

							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The signature on the asymmetric key is valid. Retrieving the asymmetric key from the received packet.");
							}
							_activePublicKey = GetAsymmetricKeyFromPacket(p);
							waitAsymmetricKey.Set();
							#endregion
						}
						else if (p.HasHeader(SESSION_KEY_HEADER))
						{
							#region Packet process message type handling - SESSION_KEY_HEADER
							if (_keyExchangeCtr < 1)
							{
								Logger.Warn("A session key packet has been received when there is no key exchange in progress. Ignoring the received packet.");
								return null;
							}

							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - A session key packet has been received.");
							}
							SessionKeyInfo key = ExtractSessionKeyInfoFromPacket(p);
							if (key.IV == null || key.IV.Length == 0 ||
									key.Key == null || key.Key.Length == 0)
							{
								//means the expected header didn't exist. Not sure what to do here. 
								var message = "A session key was expected but was not found in the session key packet. Key exchange failed. This processor will be faulted.";
								Logger.Warn(message);
								Fault(message);
								return null;
							}

							var newhashKey = ExtractSessionKeyId(p);

							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Creating a new symmetric algorithm instance and setting the session key data.");
							}
							AesCryptoServiceProvider aesKey = new AesCryptoServiceProvider();
							aesKey.Key = key.Key;
							aesKey.IV = key.IV;
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Adding this new key to the set of usable session keys.");
							}
							_sessionKeys.Add(newhashKey, aesKey);
							_newSessionKeyId = newhashKey;

							//Swap the newly received key to be the default.
							lock (_swapKeys)
							{
								if (Logger.IsDebugEnabled)
								{
									Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Setting the new session key to the default.");
								}
								SwapKeys(newhashKey);
							}
							waitSessionKey.Set();
							#endregion
						}
						else if (p.GetContentsAsString() == KEY_EXCHANGE_FINISHED_SIGNAL)
						{
							#region Packet process message type handling - KEY_EXCHANGE_FINISHED_SIGNAL
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Received a key exchange finished signal.");
							}

							//This is to preclude the possibility of the key exchange being finished, but the last packet with the receiver's symmetric key not getting processed before this.
							if (_packetStackSettings.EndpointType == EndpointType.Responder)
							{
								if (Logger.IsDebugEnabled)
								{
									Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Waiting to make sure we receive the key exchange packet.");
								}
								waitSessionKey.Wait();
							}
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Raising key exchange finished.");
							}
							waitKeyExchangeFinished.Set();
							#endregion
						}
					}
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Completed processing encryption layer packet.");
					}
					//Since this is an encryption layer packet that was never exposed above anything, there is no need to notify any listeners.
					return null;
					#endregion
				}
			}

			//Otherwise, this is not an encryption layer packet.

			#region Not encryption layer packet handling
			//If the encryption layer packet is in the process of starting up (i.e. doing a key exchange), block until the startup sequence completes.
			//We want to block because incoming requests are in a state that they cannot be encrypted and can't be sent because there is no key to encrypt before key exchange has taken place.
			//Outgoing packets, such as a response, may be available. 
			//Note: We need to pass through empty packets to be sent to the responder so that the session and packet timeout timers are reset. This is regardless of whether we pass auth.
			if (HasEncryptionKey() == false)
			{
				//Check to block until key exchange is completed. 
				//By doing this here, it means no other processor in the stack can possibly access inbound or outbound packets. 
				//It is also not critical to unblock to send packets on the packet stack that should be sent, since those packets are still not returned to any listeners / endpoints.
				//Once the endpoint is ready to encrypt / decrypt and returns to the listener, all queued packets will be able to be sent (including concurrently).
				if (p.RespondingTo == Guid.Empty && p.Contents != null && p.Contents.Length > 0)
				{
					//Standard incoming packet (not to be confused with and encryption layer packet, which is already handled). Make sure to block until key exchange is done.
					//Encrypt packets **MUST** finish the start sequence (i.e. do a key exchange) before sending any responses. Otherwise, they can't be encrypted and the remote endpoint will not be able to make sense of it.
					//The reason we do this here is that it means other endpoints don't need to guarantee that processing will take place in a certain order beforehand -
					//the appropriate calls will just block until encryption & decryption is ready to take place. This also has the net effect that responses stay in FIFO order.
					throw new InvalidOperationException("Key negotiation is not complete. Cannot send packets until key negotiation has completed.");
				}
				//If this is a response packet, it can still be sent so the session timeout is reset and does not expire. The network layer will suppress returning it to any listeners.
				if (p.RespondingTo == Guid.Empty && Logger.IsDebugEnabled)
				{
					Logger.Debug($"PacketId {tmpPacketTrackingId}: Received an empty packet.");
				}
				//Return p to keep the session going.
				return p;
			}
			//Contents are null, these packets don't need to be processed; they are sent to keep sessions alive and to reset packet timeout timers, but there is nothing that needs to be done with them since there are no contents to encrypt / decrypt.
			else if (p.Contents == null)
			{
				return p;
			}
			
			switch (direction)
			{
				case Direction.Incoming:
					return DecryptPacket(p);
				case Direction.Outgoing:
					return EncryptPacket(p);
				default:
					var message = "Process was called with an unsupported direction. Encryption only supports directions incoming and outgoing.";
					Fault(message);
					throw new ArgumentOutOfRangeException(message);
			}
			#endregion
		}

		#region Session key management helper functions
		/// <summary>
		/// Extract a session id from a packet.
		/// </summary>
		/// <param name="p">The packet containing the session id to extract.</param>
		/// <returns>The session id from the packet.</returns>
		private static int ExtractSessionKeyId(Packet p)
		{
			return Convert.ToInt32(p.GetHeaderValue(SESSION_KEY_ID_HEADER));
		}

		/// <summary>
		/// Add the session id to a packet.
		/// </summary>
		/// <param name="p">The packet to add the session id to.</param>
		private void SetSessionKeyId(Packet p)
		{
			p.AddKeyValueHeader(SESSION_KEY_ID_HEADER, Convert.ToString(_currentSessionKeyId));
		}
		#endregion

		#region Symmetric key cipher operations

		/// <summary>
		/// Decrypt a packet using the current symmetric (i.e. session) key.
		/// </summary>
		/// <param name="p_prime">The packet to decrypt.</param>
		/// <returns>The decrypted packet.</returns>
		private Packet DecryptPacket(Packet p_prime)
		{
			try
			{
				_sessionKeyLock.EnterReadLock();
				int hashCd = 0;
				try
				{
					Packet p;
					//Get the session key
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Extracting session key from packet p_prime.");
					}
					hashCd = ExtractSessionKeyId(p_prime);

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Looking for session key with matching id: {hashCd}");
					}
					byte[] symmetricKey = _sessionKeys[hashCd].Key;

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Extracting the IV from packet p_prime.");
					}
					string strIV = p_prime.GetHeaderValue(ENCRYPTOR_IV_HEADER);
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - IV: {strIV}");
					}
					byte[] iv = Convert.FromBase64String(strIV);

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Creating a decryptor from the session key.");
					}
					using (var decryptor = _sessionKeys[hashCd].CreateDecryptor(symmetricKey, iv))
					{
						byte[] decryptedBytes;
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Encryption Layer Object: {elObjectHash} - Decrypting bytes.");
						}
						decryptedBytes = decryptor.TransformFinalBlock(p_prime.Contents, 0, p_prime.Contents.Length);

						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Encryption Layer Object: {elObjectHash} - Cloning p_prime.");
						}
						p = p_prime.Clone(false);
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Encryption Layer Object: {elObjectHash} - Setting p.Contents = decryptedBytes from p_prime.");
						}
						p.Contents = decryptedBytes;
						if (Logger.IsDebugEnabled)
						{
							Logger.Debug($"Encryption Layer Object: {elObjectHash} - Completed decryption.");
						}
						return p;
					}
				}
				catch (Exception e)
				{
					var message = $"An error occurred during decryption trying to use existing key. Key id: {hashCd}";
					Logger.Warn(message, e);
					Fault(message);
					return null;
				}
			}
			finally
			{
				_sessionKeyLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Encrypt a packet using the current symmetric (i.e. session) key.
		/// </summary>
		/// <param name="p">The packet to encrypt.</param>
		/// <returns>The encrypted packet.</returns>
		private Packet EncryptPacket(Packet p)
		{
			try
			{
				_sessionKeyLock.EnterReadLock();
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Encryption Layer Object: {elObjectHash} - Encrypting packet.");
				}
				Packet p_prime = p.Clone(false);

				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Encryption Layer Object: {elObjectHash} - Creating encrptyor from session key with id: {_currentSessionKeyId}");
				}
				byte[] key = _sessionKeys[_currentSessionKeyId].Key;
				byte[] iv;
				lock (_ivSync)
				{
					_sessionKeys[_currentSessionKeyId].GenerateIV();
					iv = _sessionKeys[_currentSessionKeyId].IV;
				}
				using (var encryptor = _sessionKeys[_currentSessionKeyId].CreateEncryptor(key, iv))
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Encrypting packet contents.");
					}
					byte[] encryptedBytes = encryptor.TransformFinalBlock(p.Contents, 0, p.Contents.Length);

					//Since the remote endpoint may not have the same key ids as the local endpoint, transmit the local endpoint's session key id in the packet header so it can decrypt with the right key id on decryption.
					p_prime.AddKeyValueHeader(SESSION_KEY_ID_HEADER, Convert.ToString(_currentSessionKeyId));

					var base64Iv = Convert.ToBase64String(iv);
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - IV: {base64Iv}");
					}
					p_prime.AddKeyValueHeader(ENCRYPTOR_IV_HEADER, base64Iv);

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Setting packet p_prime contents to encrypted bytes from packet p.");
					}
					p_prime.Contents = encryptedBytes;
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash} - Completed encryption.");
					}
					return p_prime;
				}
			}
			finally
			{
				_sessionKeyLock.ExitReadLock();
			}
		}
		#endregion

		#region Key exchange methods -  Pieces of functionality that are shared by requestor and responder during key exchange.

		/// <summary>
		/// Extract session käy info from a packet.
		/// </summary>
		/// <param name="p">The packet to extract the session key info from.</param>
		/// <returns>The session key info from the packet.</returns>
		private SessionKeyInfo ExtractSessionKeyInfoFromPacket(Packet p)
		{
			if (p != null && p.Contents != null && p.Contents.Length > 0)
			{
				return DecryptSessionKey(p.Contents);
			}
			return new SessionKeyInfo();
		}

		/// <summary>
		/// Extract a public key from a packet.
		/// </summary>
		/// <param name="p">The packet to extract the public key from.</param>
		/// <returns>The public key in the packet.</returns>
		private RSAParameters? GetAsymmetricKeyFromPacket(Packet p) 
		{
			string xmlString = p.GetContentsAsString();
			RSACryptoServiceProvider rsap = new RSACryptoServiceProvider();
			rsap.FromXmlString(xmlString);
			return rsap.ExportParameters(false);
		}

		/// <summary>
		/// Extract the signature from a packet.
		/// </summary>
		/// <param name="p">The packet to extract the signature from.</param>
		/// <returns>The signature from the packet.</returns>
		private string ExtractSignatureFromPacket(Packet p)
		{
			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Extracting key signature from packet.");
				}
				var authSignature = p.GetHeaderValue(KEY_SIGNATURE_HEADER);
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Signature extracted successfully.");
				}
				return authSignature;
			}
			catch (Exception)
			{
				string message = "Unable to extract key signature from headers. No signature header was found.";
				Logger.Warn(message);
				Fault(message);
				return null;	
			}
		}
		#endregion

		#region Key exchange functionality

		/// <summary>
		/// Trigger a symmetric key exchange.
		/// </summary>
		private void TriggerSessionKeyExchange()
		{
			if (Thread.CurrentThread.Name == null)
			{
				elObjectHash = this.GetHashCode();
				Thread.CurrentThread.Name = $"TriggerSessionKeyExchange.EncryptionLayer.{elObjectHash}";
			}

			while (!_shuttingDown && keyExchangeCancelTokens.IsCancellationRequested == false)
			{
				//Make sure at least one key has been established at some point before triggering a session key exchange.
				if (HasEncryptionKey() && _started == true)
				{
					Task doExchange;
					lock (_keyExchangeLock)
					{
						doExchange = Task.Run(() =>
						{
							DoKeyExchange();
						});
					}
					
					try
					{
						doExchange.Wait(keyExchangeCancelTokens.Token);
					}
					catch (OperationCanceledException)
					{
						return;
					}
					if (keyExchangeCancelTokens.IsCancellationRequested)
					{
						break;
					}
					if (IsFaulted) //Don't continue the loop iteration to sleep.
					{
						Logger.Info($"The Processor is faulted. Reason: {FaultReason}");
						return;
					}
					Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Key exchange completed. Trigger key exchange thread going to sleep for {SYMMETRIC_KEY_LIFESPAN} seconds before triggering the next key exchange.");
				}

				try
					{
					Task.Delay(Debugger.IsAttached ? Int32.MaxValue : SYMMETRIC_KEY_LIFESPAN).Wait(keyExchangeCancelTokens.Token);
					}
				catch (OperationCanceledException)
				{
					return;
				}
			}
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Shutting down the trigger session key exchange loop.");
		}

		private void SwapKeys(int newSessionKeyId)
		{
			lock (_swapKeys)
			{
				try
				{
					_sessionKeyLock.EnterWriteLock();
					_currentSessionKeyId = newSessionKeyId;
					var oldIds = _sessionKeys.Keys.Where(id => id != _currentSessionKeyId).ToArray();

					//Remove the old keys after the keep alive timeout has passed. This ensures expired session's old keys don't sit around forever (i.e. exponentially affected by number of session keys)
					Task.Run(() =>
					{
						try
						{
							Task.Delay(Settings.RequestTimeout).Wait(keyExchangeCancelTokens.Token);
						}
						catch (OperationCanceledException)
						{
							return;
						}
						foreach (var id in oldIds)
						{
							_sessionKeys.Remove(id);
						}
					});
				}
				finally
				{
					_sessionKeyLock.ExitWriteLock();
				}
			}
		}

		/// <summary>
		/// Check if the stack has ever had an encryption key.
		/// </summary>
		/// <returns>A boolean with the value true if this endpoint has ever had an encryption key, false otherwise.</returns>
		private bool HasEncryptionKey()
		{
			//Check if we have any keys in our list of session keys
			if (_sessionKeys.Keys.Count > 0)
				return true;

			//Since there are no keys, return false
			return false;
		}

		/// <summary>
		/// Start the encryption layer and do a key exchange if the encryption layer is for the requestor in the session.
		/// </summary>
		public override void Start()
		{
			elObjectHash = GetHashCode();
			Logger.Info($"Encryption Layer Object: {elObjectHash} - Starting the EncryptionLayer.");
			Logger.Info($"Encryption Layer Object: {elObjectHash} - Waiting for the startup lock.");
			lock (_startup)
			{
				Logger.Info($"Encryption Layer Object: {elObjectHash} - Obtained the startup lock.");
				Logger.Info($"Encryption Layer Object: {elObjectHash} - Waiting on the keyExchangeLock.");
				lock (_keyExchangeLock)
				{
					Logger.Info($"Encryption Layer Object: {elObjectHash} - Obtained the keyExchangeLock.");
					if (!_started)
					{
						if (_packetStackSettings.EndpointType == EndpointType.Requestor)
						{
							Logger.Info($"Encryption Layer Object: {elObjectHash} - Completing the initial key exchange.");
							DoKeyExchange();
							if (!IsFaulted)
							{
								Logger.Info($"Encryption Layer Object: {elObjectHash} - Key exchange completed successfully.");
							}
						}
						
						if (IsFaulted)
						{
							Logger.Info($"Encryption Layer Object: {elObjectHash} - The encryption layer faulted during startup.");
						}
						else
						{
							Logger.Info($"Encryption Layer Object: {elObjectHash} - The encryption layer started successfully.");
						}
						_started = true;
					}
				}
			}
		}


		/// <summary>
		/// Cancel any key exchange in progress and wait for the key exchange trigger thread to terminate.
		/// </summary>
		public override async Task ShutdownAsync()
		{
			_shuttingDown = true;
			keyExchangeCancelTokens.Cancel();
			

			await Task.Run(() =>
			{
				if (keyGenThread != null && keyGenThread.ThreadState != System.Threading.ThreadState.Unstarted)
				{
					keyGenThread.Join();
				}
			}).ConfigureAwait(false);
		}

		private OperationResult WaitStep(ManualResetEventSlim wait, CancellationToken cancelToken,
				int timeoutPeriod)
		{
			try
			{
				if (wait.Wait(timeoutPeriod, cancelToken))
					return OperationResult.Success;
				else
					return OperationResult.Timeout;
			}
			catch (OperationCanceledException e)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("The operation was canceled.", e);
				}
				return OperationResult.OperationCanceled;
			}
		}

		/// <summary>
		/// Coordinate a key exchange according to the parameters in the PacketStackSettings.
		/// </summary>
		private void DoKeyExchange()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash} - Starting a key exchange.");
			lock (_keyExchangeStatusLock)
			{
				if (_keyExchangeCtr > 0)
				{
					return;
				}
				_keyExchangeCtr++;
			}
			try
			{
				lock (_keyExchangeLock)
				{
					OperationResult result = OperationResult.Success;
					switch (_packetStackSettings.EndpointType)
					{
						case EndpointType.Requestor:
							Logger.Info($"Encryption Layer Object: {elObjectHash} - Starting Requestor specific key exchange logic.");
							result = DoRequestorKeyExchange();
							Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished Requestor specific key exchange logic.");
							break;
						case EndpointType.Responder:
							Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Starting Responder specific key exchange logic.");
							result = DoResponderKeyExchange();
							Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished Responder specific key exchange logic.");
							break;
					}
					if (IsFaulted || result == OperationResult.OperationCanceled || result == OperationResult.Timeout)
					{
						var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - This processor is faulted. This may be a result of an error on key exchange.";
						Fault(message);
						Logger.Warn(message);
						return;
					}
					Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Notifying the remote endpoint that key exchange is finished.");
					SendKeyExchangeFinished();
					Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Wait for the remote endpoint to confirm that its side of the key exchange is finished.");
					result = WaitStep(waitKeyExchangeFinished, keyExchangeCancelTokens.Token, Debugger.IsAttached ? Int32.MaxValue : KEY_EXCHANGE_TIMEOUT);

					if (result == OperationResult.Success)
					{
						Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Remote endpoint confirmed it has completed its key exchange.");
						if (_packetStackSettings.EndpointType == EndpointType.Requestor)
						{
							//At this point both endpoints have received and installed the new symmetric key. 
							Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Switching to the new symmetric (session) key.");
							SwapKeys(_newSessionKeyId);
						}
					}
					else
					{
						if (result == OperationResult.Timeout)
						{
							var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The remote endpoint failed to send the key exchange finished signal in time. Faulting this processor";
							Logger.Warn(message);
							Fault(message);
							return;
						}
						else if (result == OperationResult.OperationCanceled || result == OperationResult.OperationCanceled)
						{
							Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - A shutdown has been requested. This packet stack is shutting down.");
							Fault($"An operation was canceled or this packet stack is shutting down.");
							return;
						}
					}
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Key exchange succeeded. Cleaning up after key exchange.");
					}
					KeyExchangeCleanup();
				}
			}
			catch (Exception e)
			{
				bool isCanceledException = false;
				if (e is AggregateException agg)
				{
					if (agg.InnerException is OperationCanceledException)
					{
						isCanceledException = true;
					}
					else if (agg.InnerExceptions != null && agg.InnerExceptions.Any(ex => ex is OperationCanceledException))
					{
						isCanceledException = true;
					}
				}

				var message = "Exception occurred during key exchange.";
				if (isCanceledException)
				{
					Logger.Info(message, e);
				}
				else
				{
					Logger.Warn(message, e);
				}
				Fault(message);
				return;
			}
			finally
			{
				lock (_keyExchangeStatusLock)
				{
					_keyExchangeCtr--;
				}
			}
		}

		/// <summary>
		/// Free wait handle resources that have completed through an asymmetric key exchange. Called at the end of a successful key exchange.
		/// </summary>
		private void KeyExchangeCleanup()
		{
			waitKESConfirm.Reset();
			waitSessionKey.Reset();
			waitAsymmetricKey.Reset();
			waitKeyExchangeFinished.Reset();
		}

		/// <summary>
		/// Do the requestor side portions of a symmetric key exchange.
		/// </summary>
		private OperationResult DoRequestorKeyExchange()
		{

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash} - Start requestor specific portion of key exchange.");
			}

			keyExchangeTrackingId = Guid.NewGuid();
			SendKeyExchangeSignal();
			OperationResult result;
			result = WaitStep(waitKESConfirm, keyExchangeCancelTokens.Token, Debugger.IsAttached ? Int32.MaxValue : KEY_EXCHANGE_TIMEOUT);

			if (result == OperationResult.Timeout)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The remote endpoint failed to respond in time to our key exchange request. Faulting this processor";
				Logger.Warn(message);
				Fault(message);
				return result;
			}
			else if (result == OperationResult.OperationCanceled || result == OperationResult.OperationCanceled)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - An operation has been canceled or a shutdown has been requested. This packet stack is shutting down.";
				Logger.Info(message);
				Fault(message);
				return result;
			}


			result = WaitStep(waitAsymmetricKey, keyExchangeCancelTokens.Token, Debugger.IsAttached ? Int32.MaxValue : KEY_EXCHANGE_TIMEOUT);
			if (result == OperationResult.Timeout)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The remote endpoint failed to respond in time to our key exchange request. Faulting this processor";
				Logger.Warn(message);
				Fault(message);
				return result;
			}
			else if (result == OperationResult.OperationCanceled || result == OperationResult.OperationCanceled)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - An operation has been canceled or a shutdown has been requested. This packet stack is shutting down.";
				Logger.Info(message);
				Fault(message);
				return result;
			}

			//Create and send the symmetric session key
			var symmetricKey = new AesCryptoServiceProvider();
			_newSessionKeyId = _currentSessionKeyId;
			while(_sessionKeys.ContainsKey(_newSessionKeyId))
			{
				_newSessionKeyId++;
			}
			_sessionKeys.Add(_newSessionKeyId, symmetricKey);
			SendSessionKey(symmetricKey, _newSessionKeyId);
			

			//Still waiting on result from responder for key exchange to complete.
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Completed requestor specific portion of key exchange.");
			}
			return OperationResult.Success;
		}

		/// <summary>
		/// Do the responder side portions of a symmetric key exchange.
		/// </summary>
		private OperationResult DoResponderKeyExchange()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Start responder specific portion of key exchange.");
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Grabbing the static RSA key.");
			var key = RSAKeyGenerator.Instance.GetCurrentRSAKey(keyExchangeCancelTokens.Token);
			var keyHash = key.GetHashCode();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Clr object hash for RSA key instance to be used for this public/private key pair: {keyHash}");
			//record both the public and private key from the generation results.
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Extracting the private key...");
			}
			_activePrivateKey = key.ExportParameters(true);
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished extracting the private key...");
			}
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Extracting the public key...");
			}
			_activePublicKey = key.ExportParameters(false);
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished extracting the public key...");
			}
			if (keyExchangeCancelTokens.IsCancellationRequested || _shuttingDown)
			{
				var messageCanceled = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Key exchange was canceled. Please logs for more information.";
				Fault(messageCanceled);
				Logger.Info(messageCanceled);
				return OperationResult.OperationCanceled;
			}
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished obtaining the asymmetric key.");
			SendAsymmetricKey();


			OperationResult result;
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Waiting for the symmetric key packet.");
			result = WaitStep(waitSessionKey, keyExchangeCancelTokens.Token, Debugger.IsAttached ? Int32.MaxValue : KEY_EXCHANGE_TIMEOUT);

			if (result == OperationResult.Timeout)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The remote endpoint failed to send the session key in time. Faulting this processor";
				Logger.Warn(message);
				Fault(message);
				return result;
			}
			else if (result == OperationResult.OperationCanceled || result == OperationResult.OperationCanceled)
			{
				var message = $"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - A shutdown has been requested. This packet stack is shutting down.";
				Logger.Info(message);
				Fault(message);
				return result;
			}

			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Completed responder specific portion of key exchange.");

			return OperationResult.Success;
		}

		#region Key exchange packet sending functions
		/// <summary>
		/// Send a key exchange signal packet.
		/// </summary>
		private void SendKeyExchangeSignal()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to send key exchange signal packet.");
			var p = GetNewEncryptionLayerPacket(new List<string>() { KEY_EXCHANGE_HEADER });
			p.AddKeyValueHeader(KEY_EXCHANGE_ID_HEADER, keyExchangeTrackingId.ToString());
			p.SetContentsFromString(KEY_EXCHANGE_SIGNAL);
			_SendPacket(p).Wait();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Sent key exchange signal packet.");
		}

		/// <summary>
		/// Send a key exchange finished packet.
		/// </summary>
		private void SendKeyExchangeFinished()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to send key exchange finished packet.");
			var p = GetNewEncryptionLayerPacket(new List<string>() { KEY_EXCHANGE_HEADER });
			p.SetContentsFromString(KEY_EXCHANGE_FINISHED_SIGNAL);
			_SendPacket(p).Wait();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Sent key exchange finished packet.");
		}

		/// <summary>
		/// Send a confirmation to start key exchange msesage packet.
		/// </summary>
		private void SendConfirmKeyExchangeSignal()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to send confirm key exchange signal packet.");
			var p = GetNewEncryptionLayerPacket(new List<string>() { KEY_EXCHANGE_HEADER });
			p.SetContentsFromString(KEY_EXCHANGE_CONFIRM_SIGNAL);
			_SendPacket(p).Wait();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Sent confirm key exchange signal packet.");
		}

		/// <summary>
		/// Send an asymmetric key packet.
		/// </summary>
		private void SendAsymmetricKey()
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to send asymmetric key.");
			var p = GetNewEncryptionLayerPacket(new List<string>() { KEY_EXCHANGE_HEADER, ASYMMETRIC_KEY_HEADER });
			//Remote endpoint will use the asymmetric key to encrypt the session key. 
			RSACryptoServiceProvider rsap = new RSACryptoServiceProvider();
			rsap.ImportParameters(_activePublicKey.Value);
			string rsaPublicKeyAsString;
			var sig = GetAsymmetricKeyAndSignature(rsap, out rsaPublicKeyAsString);
			p.SetContentsFromString(rsaPublicKeyAsString);
			p.AddKeyValueHeader(KEY_SIGNATURE_HEADER, sig);
			_SendPacket(p).Wait();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Sent asymmetric key.");

		}

		/// <summary>
		/// Send a packet containing the a symmetric key.
		/// </summary>
		private void SendSessionKey(AesCryptoServiceProvider aesCryptoServiceProvider, int newestKeyId)
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to send symmetric (session) key.");
			Packet p = GetNewEncryptionLayerPacket(new List<string>() { KEY_EXCHANGE_HEADER, SESSION_KEY_HEADER });
			SessionKeyInfo sessionKeyInfo;
			sessionKeyInfo.Key = aesCryptoServiceProvider.Key;
			sessionKeyInfo.IV = aesCryptoServiceProvider.IV;
			p.AddKeyValueHeader(SESSION_KEY_ID_HEADER, Convert.ToString(newestKeyId));
			var contents = EncryptSessionKey(sessionKeyInfo);
			p.Contents = contents;
			_SendPacket(p).Wait();
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Sent symmetric (session) key.");
		}

		#endregion

		/// <summary>
		/// Encrypt skey with the asymmetric key for sending to the remote endpoint.
		/// </summary>
		/// <param name="skey">The key to encrypt.</param>
		/// <returns></returns>
		private byte[] EncryptSessionKey(SessionKeyInfo skey)
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Encrypting the symmetric (session) key with the provided public key.");
			string jsonSKey = _serializer.Serialize(skey);
			byte[] skeyBytes = Encoding.UTF8.GetBytes(jsonSKey);
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Creating a new encryptor to encrypt the session key.");
			}
			//Create a new encryptor per operation because the encryptor can become invalid after EncryptData. 
			

			RSACryptoServiceProvider rsap = new RSACryptoServiceProvider();
			rsap.ImportParameters(_activePublicKey.Value);
			List<byte[]> encryptedByteBlockList = new List<byte[]>();

			//Since data is restricted in size because it is asymmetric cryptography, split the large data into blocks which do conform to the size requirements.
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Splitting session key into 100 byte blocks and encrypting each block.");
			}
			foreach (var byteBlock in skeyBytes.Split(ASYMMETRIC_BYTE_BLOCK_SIZE))
			{
				byte[] encryptedDataBlock = rsap.Encrypt(byteBlock.ToArray(), true);
				encryptedByteBlockList.Add(encryptedDataBlock);
			}
			string json = _serializer.Serialize(encryptedByteBlockList);
			return Encoding.UTF8.GetBytes(json);
		}

		/// <summary>
		/// Decrypt the provided encrypted session key with the private asymmetric key.
		/// </summary>
		/// <param name="encryptedByteBlocksListAsBytes">Encypted session key.</param>
		/// <returns></returns>
		private SessionKeyInfo DecryptSessionKey(byte[] encryptedByteBlocksListAsBytes)
		{
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Decrypting the symmetric (session) key with the private key.");

			//Create a new cipher per operation because the cipher can become invalid after DecryptData.

			RSACryptoServiceProvider rsap = new RSACryptoServiceProvider();
			rsap.ImportParameters(_activePrivateKey.Value);
			string json = Encoding.UTF8.GetString(encryptedByteBlocksListAsBytes);
			var encryptedDataBlocksList = _serializer.Deserialize<List<byte[]>>(json);

			//Failsafe - array should be non null already unless there is an error in the program logic where it is being stored/transported.
			byte[] decryptedBytes = new byte[] { };

			//For each blocked range provided while encrypting, do the same operations on the single block and add it to the appropriate location in the decryptedBytesArray.
			foreach (var encryptedDataBlock in encryptedDataBlocksList)
			{
				var decryptedDataBlock = rsap.Decrypt(encryptedDataBlock, true);
				var combinedDataBlock = new byte[decryptedBytes.Length + decryptedDataBlock.Length];
				decryptedBytes.CopyTo(combinedDataBlock, 0);
				decryptedDataBlock.CopyTo(combinedDataBlock, decryptedBytes.Length);
				decryptedBytes = combinedDataBlock;
			}

			string decryptedString = Encoding.UTF8.GetString(decryptedBytes);
			SessionKeyInfo sessionKeyInfo = _serializer.Deserialize<SessionKeyInfo>(decryptedString);
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Extracted symmetric (session) key successfully.");
			return sessionKeyInfo;
		}

		/// <summary>
		/// Grab the asymmetric key from the asymmetric key service, and extract the specific encryption and decryption keys. Also grab the signature of the public asymmetric key from the asymmetric key service.
		/// </summary>
		/// <param name="rsap">Active RSA Parameters</param>
		/// <param name="rsaPublicKeyAsString">The string representation of the asymmetric key.</param>
		/// <returns></returns>
		private string GetAsymmetricKeyAndSignature(RSACryptoServiceProvider rsap, out string rsaPublicKeyAsString)
		{

			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Getting the Asymmetric public key and creating a signature for the public key from signing certificate.");
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Extracting public key as xml.");
			rsaPublicKeyAsString = rsap.ToXmlString(false);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Converting public key xml to bytes.");
			}
			var keyBytes = Encoding.UTF8.GetBytes(rsaPublicKeyAsString);

			//Get a signature for the AKO
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Signing certificate with private key.");
			var rsa = _signingCertPrivateKey;
			if (rsa == null)
			{
				Logger.Fatal($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The private key could not be obtained. Make sure the correct key thumbprint has been provided, and that the application has sufficient access to the key in the keystore."); //this should never get hit, as the ctr will exception if the key can't be loaded.
				throw new Exception($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - The signing certificate private key could not be obtained. Make sure the correct key thumbprint has been provided, and that the application has sufficient access to the key in the keystore."); //this should never get hit, as the ctr will exception if the key can't be loaded.
			}

			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Signing public key bytes.");
			var bestHash = PickBestAvailableHashAlgorithm(rsa);
			if (bestHash == null)
			{
				throw new InvalidOperationException("The given signing cert does not provide a supported hash algorithm. Please see the log for more detail.");
			}
			var bestHashName = bestHash.GetType().Name;
			Logger.Info($"Using hash algorithm class: {bestHashName} for signature.");
			var sig = rsa.SignData(keyBytes, bestHash);
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Converting signature bytes to a Base64 string.");
			}
			string sigToEncode = Convert.ToBase64String(sig);
			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Finished creating key and signature.");
			return sigToEncode;

		}

		/// <summary>
		/// Verify the given rsa public key inside rsaPublicKeyAsString was signed with encodedPublicKeySignature.
		/// </summary>
		/// <param name="rsaPublicKeyAsString">The RSA public key inside rsaPublicKeyAsString.</param>
		/// <param name="encodedPublicKeySignature">The public key signature, which was signed by the server with it's signing cert's - public key.</param>
		/// <returns></returns>
		private bool VerifyPublicKeySignature(string rsaPublicKeyAsString, string encodedPublicKeySignature)
		{

			Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Attempting to verify public key signature.");
			foreach (var thumbprint in _thumbprints)
			{
				Logger.Info($"KeyExchangeId: {keyExchangeTrackingId} - Trying public key from signature cert with thumbprint: {thumbprint}");
				var rsa = _publicKeys[thumbprint];
				if (rsa == null)
				{
					throw new InvalidOperationException($"No certificate was found with thumprint: {thumbprint}. This indicates a likely logic bug in Bayonet, since all signing certs and their keys are loaded at EncrptionLayer creation.");
				}
				Logger.Info("Obtained public key.");
				var publicKeyBytes = Encoding.UTF8.GetBytes(rsaPublicKeyAsString);
				var publicKeySignature = Convert.FromBase64String(encodedPublicKeySignature);

				var bestHash = PickBestAvailableHashAlgorithm(rsa);
				if (bestHash != null)
				{
					var bestHashName = bestHash.GetType().Name;
					Logger.Info($"Will attempt to use the best available hash algorithm for the given certificate. Hash algorithm selected is: {bestHashName}.");
					
					if (rsa.VerifyData(publicKeyBytes, bestHash, publicKeySignature))
					{
						Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Key signature verified successfully.");
						return true;
					}
					else
					{
						if (Settings.AllowSHA1HashAlgorithm)
						{
							Logger.Info($"Signature failed using strongest available hash algorithm. However, SHA1 is enabled. The sender may be using a weaker hash algorithm. Will attempt to verify using SHA1.");
							if (rsa.VerifyData(publicKeyBytes, new SHA1CryptoServiceProvider(), publicKeySignature))
							{
								Logger.Info($"Encryption Layer Object: {elObjectHash}, KeyExchangeId: {keyExchangeTrackingId} - Key signature verified successfully using SHA1.");
								return true;
							}
						}
					}
				}
			}
			var message = "Key signature does not verify with any of the available signing certs!";
			Logger.Warn(message);
			Fault(message);
			return false;

		}

		private static HashAlgorithm PickBestAvailableHashAlgorithm(RSACryptoServiceProvider rsa)
		{
			Logger.Info("Starting PickBestAvailableHashAlgorithm");
			HashAlgorithm bestHash = null;
			try
			{
				int providerType = rsa.CspKeyContainerInfo.ProviderType;
				Logger.Info("Obtained provider type.");
				if (providerType == RSA_AES_PROVIDER)
				{
					bestHash = new SHA256CryptoServiceProvider();
				}
				else if (Settings.AllowSHA1HashAlgorithm)
				{
					bestHash = new SHA1CryptoServiceProvider();
				}
				else
				{
					Logger.Warn($"The given key does not support a hash algorithm stronger than SHA1, however, SHA1 is disabled. Please configure a cert that uses Windows CSP ProviderType with Id: {RSA_AES_PROVIDER} (i.e. Microsoft Enhanced RSA and AES Cryptographic Provider).");
					return null;
				}
				return bestHash;
			}
			finally
			{
				Logger.Info("Leaving PickBestAvailableHashAlgorithm");
			}
		}

		private Packet GetNewEncryptionLayerPacket(List<string> headers)
		{
			headers.Add(ENCRYPTION_LAYER_HEADER);
			var p = new Packet();
			foreach (var header in headers)
			{
				p.AddHeader(header);
			}
			return p;
		}
		#endregion

		public override void Dispose()
		{
			lock (_disposing)
			{
				if (!_disposed)
				{
					_disposed = true;
					try
					{
						base.Dispose();
					}
					catch (Exception)
					{
						//No logger here because it may be disposed already.
					}
					if (waitAsymmetricKey != null)
					{
						try
						{
							waitAsymmetricKey.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}
					if (waitKESConfirm != null)
					{
						try
						{
							waitKESConfirm.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}
					if (waitKeyExchangeFinished != null)
					{
						try
						{
							waitKeyExchangeFinished.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}
					if (waitSessionKey != null)
					{
						try
						{
							waitSessionKey.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}
					if (aesEncryptingProvider != null)
					{
						try
						{
							aesEncryptingProvider.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}
					if (_sessionKeyLock != null)
					{
						try
						{
							_sessionKeyLock.Dispose();
						}
						catch (Exception)
						{
							//No logger here because it may be disposed already.
						}
					}

					waitAsymmetricKey = null;
					waitKESConfirm = null;
					waitKeyExchangeFinished = null;
					waitSessionKey = null;
					aesEncryptingProvider = null;
					keyGenThread = null;
					_sessionKeyLock = null;
				}
			}
		}
	}
}
