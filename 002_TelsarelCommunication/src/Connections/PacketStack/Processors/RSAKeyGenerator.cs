/*
 * A process-wide singleton that keeps a current RSA key pair refreshed on a low-priority
 * background thread. The thread first builds a key of the configured minimum size so callers are
 * unblocked quickly, signals an event, waits a random ramp delay, then loops making maximum-size
 * keys, swapping each in under a write lock. GetCurrentRSAKey blocks on that event until the first
 * key exists or its token is cancelled, returning null on cancellation, and otherwise returns
 * whichever key is current at that moment. The instance, and with it the thread, is created on
 * first access to Instance.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
	internal sealed class RSAKeyGenerator
	{
		#region Static Variables

		static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

		static RSAKeyGenerator? _instance;
		static object _instanceLock = new object();

		#endregion

		#region Member Variables

		/// <summary>
		/// These are copied from Settings once, when the instance is built; later changes to
		/// Settings are not seen.
		/// </summary>
		private int MINIMUM_KEY_SIZE = Settings.MinimumKeySize;
		private int MAXIMUM_KEY_SIZE = Settings.MaximumKeySize;

		private int ASYMMETRIC_KEY_LIFESPAN = Settings.AsymmetricKeyLifespan;

		private int MINIMUM_TIME_TO_KEY_RAMP = Settings.MinimumTimeToKeyRamp;
		private int MAXIMUM_TIME_TO_KEY_RAMP = Settings.MaximumTimeToKeyRamp;

		/// <summary>
		/// Written only by the generator thread; GetCurrentRSAKey skips waiting on the event once
		/// it is true.
		/// </summary>
		private bool _firstAsymmetricKeyGenerated = false;
		private ReaderWriterLockSlim _keyLock = new ReaderWriterLockSlim();
		private ManualResetEventSlim _waitFirstAsymmetricKeyGenerated = new ManualResetEventSlim();

		private RSACryptoServiceProvider _currentRSAKey = null!;
		private Thread _keyGenThread;

		#endregion

		#region Properties

		public static RSAKeyGenerator Instance
		{
			get
			{
				// The lock ensures concurrent first callers share one instance, so only one
				// generator thread is ever started.
				lock (_instanceLock)
				{
					if (_instance == null)
					{
						_instance = new RSAKeyGenerator();
					}
					return _instance;
				}
			}
		}

		#endregion

		#region Private Properties

		private RSACryptoServiceProvider CurrentRSAKey
		{
			get
			{
				try
				{
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Obtaining RSA Key read lock."); }
					_keyLock.EnterReadLock();
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Obtained RSA Key read lock."); }
					// The finally releases the read lock after the reference is read; the lock
					// guards only the swap of the reference, not later use of the returned key.
					return _currentRSAKey;
				}
				finally
				{
					_keyLock.ExitReadLock();
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Exited RSA Key read lock."); }
				}
			}
			set
			{
				try
				{
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Obtaining RSA Key write lock."); }
					_keyLock.EnterWriteLock();
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Obtained RSA Key write lock."); }
					_currentRSAKey = value;
				}
				finally
				{
					_keyLock.ExitWriteLock();
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Exited RSA Key write lock."); }
				}
			}
		}

		#endregion

		#region Constructors

		private RSAKeyGenerator()
		{
			Logger.Info("RSAKeyGenerator - Creating a new instance.");

			_keyGenThread = new Thread(GenerateAsymmetricKeys);
			_keyGenThread.Name = "RSAKeyGenerator.GenerateAsymmetricKeys";
			// A background thread does not keep the process alive, which matters because the loop
			// below never ends on its own.
			_keyGenThread.IsBackground = true;
			_keyGenThread.Priority = ThreadPriority.Lowest;

			Logger.Info("RSAKeyGenerator - Starting thread to generate asymmetric keys.");

			_keyGenThread.Start();

			Logger.Info("RSAKeyGenerator - Thread started.");
		}

		#endregion

		#region Private Methods

		private void GenerateAsymmetricKeys()
		{
			Random random = new Random();
			// Half the lifespan, e.g. a lifespan of 1000 gives 500, so each later delay is 1000 +
			// Next(-500, 500), between 500 and 1499.
			int randomVariance = (int)(ASYMMETRIC_KEY_LIFESPAN * 0.5);

			while (true)
			{
				RSACryptoServiceProvider rsa;
				if (!_firstAsymmetricKeyGenerated)
				{
					Logger.Info($"RSAKeyGenerator - Generating key of size: {MINIMUM_KEY_SIZE}");
					rsa = new RSACryptoServiceProvider(MINIMUM_KEY_SIZE);
				}
				else
				{
					Logger.Info($"RSAKeyGenerator - Generating key of size: {MAXIMUM_KEY_SIZE}");
					rsa = new RSACryptoServiceProvider(MAXIMUM_KEY_SIZE);
				}
				// RSACryptoServiceProvider creates its key pair lazily; exporting the private
				// parameters forces generation here on this thread instead of on a caller's first
				// use.
				var _ = rsa.ExportParameters(true);
				int hashcode = rsa.GetHashCode();
				Logger.Info($"RSAKeyGenerator - Hash code of the clr object: {hashcode}");
				CurrentRSAKey = rsa;

				// The key is published before the flag and event are set, so a waiter released by
				// Set always finds a key.
				if (!_firstAsymmetricKeyGenerated)
				{
					_firstAsymmetricKeyGenerated = true;
					_waitFirstAsymmetricKeyGenerated.Set();
					Logger.Info($"RSAKeyGenerator - Minimum size key generated. Asymmetric key generation thread going to sleep for {MINIMUM_TIME_TO_KEY_RAMP} to {MAXIMUM_TIME_TO_KEY_RAMP} seconds before starting generation of the maximum key.");
					try
					{
						// Next returns a value from the minimum up to one less than the maximum.
						Task.Delay(random.Next(MINIMUM_TIME_TO_KEY_RAMP, MAXIMUM_TIME_TO_KEY_RAMP)).Wait();
					}
					catch (OperationCanceledException)
					{
						break;
					}
				}
				else
				{
					Logger.Info($"RSAKeyGenerator - Asymmetric key generation thread going to sleep for {ASYMMETRIC_KEY_LIFESPAN - randomVariance} to {ASYMMETRIC_KEY_LIFESPAN + randomVariance} seconds before starting generation of the next key.");
					try
					{
						Task.Delay(ASYMMETRIC_KEY_LIFESPAN + random.Next(-randomVariance, randomVariance)).Wait();
					}
					catch (OperationCanceledException)
					{
						break;
					}
				}
			}
		}

		#endregion

		#region Public Methods

		public RSACryptoServiceProvider? GetCurrentRSAKey(CancellationToken token)
		{
			try
			{
				Logger.Info("RSAKeyGenerator - Entering GetCurrentRSAKey.");

				if (!_firstAsymmetricKeyGenerated)
				{
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Waiting for the first asymmetric key to be generated."); }
					// Wait(token) throws OperationCanceledException when the token is cancelled,
					// which is turned into a null result below.
					_waitFirstAsymmetricKeyGenerated.Wait(token);
					if (Logger.IsDebugEnabled) { Logger.Debug("RSAKeyGenerator - Finished waiting for the first asymmetric key to be generated."); }
				}
				return CurrentRSAKey;
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			finally
			{
				Logger.Info("RSAKeyGenerator - Exiting GetCurrentRSAKey.");
			}
		}

		/// <summary>
		/// Releases only the first-key event; the generator thread and key lock are left as they
		/// are.
		/// </summary>
		public void Dispose()
		{
			if (_waitFirstAsymmetricKeyGenerated != null)
			{
				try
				{
					_waitFirstAsymmetricKeyGenerated.Dispose();
				}
				catch (Exception) { }
			}
			_waitFirstAsymmetricKeyGenerated = null!;
		}
		#endregion
	}
}
