/*
 * Abstract base for a stage that turns an item of type T into another for a given Direction, with
 * Start, ShutdownAsync and Process left to subclasses. Its fault state is a flag plus a reason,
 * both read and written under one reader-writer lock. Fault records a reason only while the
 * processor is not yet faulted. Dispose releases that lock, so IsFaulted and FaultReason must not
 * be read after it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
	public abstract class Processor<T> : IDisposable
	{
		#region Public Member Variables

		public ReaderWriterLockSlim _faultLock = new ReaderWriterLockSlim();
		
		#endregion

		#region Protected Member Variables

		/// <summary>
		/// Not assigned anywhere in this class; a subclass that reads it must set it first.
		/// </summary>
		protected PacketStackSettings? _packetStackSettings;

		#endregion

		#region Private Member Variables

		private bool _isFaulted = false;
		private string? _faultReason = null;

		readonly object _disposing = new object();

		private bool _disposed = false;

		#endregion

		#region Constructors

		protected Processor()
		{
		}

		#endregion

		#region Destructor

		public virtual void Dispose()
		{
			// The monitor and the _disposed flag make repeated or concurrent Dispose calls release
			// the lock only once; later calls do nothing.
			lock (_disposing)
			{
				if (!_disposed)
				{
					if (_faultLock != null)
					{
						try
						{
							_faultLock.Dispose();
						}
						catch (Exception) { }
					}
					// Dispose exceptions are swallowed so a second failure cannot stop _disposed
					// from being set.
					_faultLock = null!;

					_disposed = true;
				}
			}
		}
		#endregion

		#region Properties

		public bool IsFaulted
		{
			get
			{
				_faultLock.EnterReadLock();
				bool copy = _isFaulted;
				_faultLock.ExitReadLock();
				return copy;
			}
			
			private set
			{
				_faultLock.EnterWriteLock();
				_isFaulted = value;
				_faultLock.ExitWriteLock();
			}
		}

		public string? FaultReason
		{
			get
			{
				_faultLock.EnterReadLock();
				string? copy = _faultReason;
				_faultLock.ExitReadLock();
				return copy;
			}

			private set
			{
				_faultLock.EnterWriteLock();
				_faultReason = value;
				_faultLock.ExitWriteLock();
			}
		}

		#endregion

		#region Protected Methods

		protected virtual void Fault(string faultReason)
		{
			// Only the first reason is kept: once faulted, later calls return without touching
			// FaultReason.
			if (!IsFaulted)
			{
				IsFaulted = true;
				FaultReason = faultReason;
			}
		}

		#endregion

		#region Public Methods

		public abstract Task ShutdownAsync();

		public abstract void Start();

		public abstract T Process(T t, Direction direction);

		#endregion
	}
}
