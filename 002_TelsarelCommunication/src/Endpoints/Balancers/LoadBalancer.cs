using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.ServerErrors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Telsarel.Communication.Endpoints.Balancers {
	/// <summary>
	///     An abstraction that allows the consumer to manage a list of proxies <see cref="EndpointProxy" />.
	///     If a default constructor is used then the load balancer is set to use the <see cref="RoundRobinBalancerAlgorithm{T}" />.
	///     This class is thread-safe, but it rests on the correct implementation of your load balancer algorithm's Next() method.
	/// </summary>
	public class LoadBalancer {
		private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		///     We maintain a count separate from that maintained by the algorithm in order to synchronize
		///     the actual balancer algorithm Items collection. The consuming load balancer algorithm may
		///     offer up a read-only collection or otherwise make the act of synchronizing that collection
		///     impossible (at least at first glance).
		/// </summary>
		private int _proxyCount;

		/// <summary>
		///     Any object can be used because we're not actually locking on the collection itself,
		///     but treating the lock as a pernament fixture and using it for synchronization.
		/// </summary>
		protected object _balancerItemsLock = new object();

		/// <summary>
		///     This collection contains the proxies that have been connected, but are not yet
		///     in the balancing rotation. This primarily exists for discovery.
		/// </summary>
		private ConcurrentDictionary<EndpointProxy, DateTime> _unactivatedBalaners =
			new ConcurrentDictionary<EndpointProxy, DateTime>();

		/// <summary>
		///     This hashset is used as a safeguard to prevent deadlocks in the event that a proxy removal is
		///     scheduled in concert with its addition. As the addition and removal threads may be unable
		///     to prioritize the addition of the proxy in the balancer vs the synchronous removal of it,
		///     the removal thread must wait for the addition thread to complete. However, by scheduling the
		///     removal we can inform the thread about to add the proxy (or one engaged in the process of
		///     connecting it) that the proxy has been scheduled for removal and thus avoid a deadlock by
		///     simply removing the proxy after the connection process has been completed.
		/// </summary>
		private HashSet<EndpointProxy> _scheduledRemovals = new HashSet<EndpointProxy>();

		/// <summary>
		///     Returns the internal list.
		/// </summary>
		public List<EndpointProxy> Proxies {
			// Returns the algorithm's own collection, not a copy, so callers see and can change
			// the live rotation. The cast throws if the algorithm supplies an Items collection
			// that is not a List.
			get {
				if (Balancer == null) {
					return null;
				}

				return (List<EndpointProxy>)Balancer.Items;
			}
		}

		/// <summary>
		///     Returns a <see cref="Boolean" /> value that indicates whether or not there are any
		///     <see cref="EndpointProxy" /> objects in the <see cref="LoadBalancer" />.
		/// </summary>
		public bool CanSend {
			get {
				// The count is read under the same lock that AddProxy and RemoveProxy use, so it
				// agrees with the last completed add or remove.
				lock (_balancerItemsLock) {
					return _proxyCount > 0;
				}
			}
		}

		/// <inheritdoc cref="LoadBalancerAlgorithm{T}" />
		protected LoadBalancerAlgorithm<EndpointProxy> Balancer { get; set; }

		public LoadBalancer() {
			Balancer = new RoundRobinBalancerAlgorithm<EndpointProxy>();
		}

		/// <param name="algorithm">The load balancer algorithm that will determine how proxies are chosen.</param>
		/// Use when custom implementation of a LoadBalancerAlgorithm is desired
		public LoadBalancer(LoadBalancerAlgorithm<EndpointProxy> algorithm) {
			Balancer = algorithm;
		}

		protected bool AddProxy(EndpointProxy proxy) {
			// The hash code is only used to identify the proxy in log lines.
			var proxyHash = proxy.GetHashCode();

			lock (_balancerItemsLock) {
				// A removal that arrived before this proxy was added is honoured here: the pending
				// entry is consumed and the proxy never enters the rotation, so it is dropped
				// exactly once.
				if (_scheduledRemovals.Contains(proxy)) {
					Logger.Info(
						$"This proxy has been scheduled for removal, perhaps by another thread. Will not add this proxy. EndpointProxy Object: {proxyHash}");
					_scheduledRemovals.Remove(proxy);
					return false;
				}

				// Items and _proxyCount change together under _balancerItemsLock; keep them paired
				// or CanSend drifts from the real rotation.
				Balancer.Items.Add(proxy);
				_proxyCount++;
				return true;
			}
		}

		/// <summary>
		///     Connects to a specified EndpointProxy and does not yet activate it for balancing.
		///     This allows other activities such as authentication to occur on the proxy.
		///     Once the proxy is activated it will be added to the balancing rotation.
		/// </summary>
		public void ConnectProxy(EndpointProxy proxy) {
			// Handlers are attached before the proxy reaches the rotation, so a disconnect or
			// shutdown notice during authentication still reaches RemoveProxy.
			proxy.Disconnected += OnProxyDisconnected;
			proxy.MessageReceived += OnMessageReceived;

			// TryAdd leaves the first connect time in place if the same proxy is connected twice.
			_unactivatedBalaners.TryAdd(proxy, DateTime.UtcNow);
		}

		/// <inheritdoc />
		public async Task SendMessageAsync(Message m) {
			var messageId = m.Id;

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - SendMessageAsync Start");
			}

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - Getting a proxy from the balancer.");
			}

			// This check is made without _balancerItemsLock, so a proxy removed just after it can
			// still leave Next() facing an empty collection, and Next() throws in that case too.
			if (Balancer.Items.Count == 0) {
				throw new InvalidOperationException($"Message Id: {messageId} - This load balancer contains no proxies.");
			}

			var proxy = Balancer.Next();
			var proxyHashCode = proxy.GetHashCode();

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - Obtained proxy with hash code: {proxyHashCode}");
			}

			try {
				if (Logger.IsDebugEnabled) {
					Logger.Debug($"Message Id: {messageId} - Sending message through proxy.");
				}

				// ConfigureAwait(false) keeps the continuation off the caller's synchronization
				// context.
				await proxy.SendMessageAsync(m)
									.ConfigureAwait(false);

				if (Logger.IsDebugEnabled) {
					Logger.Debug($"Message Id: {messageId} - Message sent through proxy successfully.");
				}
			} catch (Exception ex) {
				Logger.Info($"Message Id: {messageId} - Failed to send message. EndpointProxy Object: {proxyHashCode}", ex);
				// The failure is logged and rethrown unchanged; the proxy stays in the rotation
				// after a failed send.
				throw;
			}
		}

		/// <summary>
		///     Sends an asynchronous request, expecting a response message in return.
		/// </summary>
		public async Task<Message> SendRequestAsync(Message m) {
			var messageId = m.Id;

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - SendRequestAsync Start");
			}

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - Getting a proxy from the balancer.");
			}

			if (Balancer.Items.Count == 0) {
				throw new InvalidOperationException($"Message Id: {messageId} - This load balancer contains no proxies.");
			}

			var proxy = Balancer.Next();
			var proxyHashCode = proxy.GetHashCode();

			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Message Id: {messageId} - Obtained proxy with hash code: {proxyHashCode}");
			}

			try {
				if (Logger.IsDebugEnabled) {
					Logger.Debug($"Message Id: {messageId} - Sending request through proxy.");
				}

				var response = await proxy.SendRequestAsync(m)
															.ConfigureAwait(false);

				if (response != null) {
					var responseMessageId = response.Id;

					if (Logger.IsDebugEnabled) {
						Logger.Debug($"Message Id: {messageId} - Received response from proxy. Response Message Id: {responseMessageId}");
					}
				} else {
					// A null response is turned into an exception, so callers never receive null;
					// it is then logged and rethrown by the catch below.
					throw new Exception($"Message Id: {messageId} - A null response was received. This is an invalid result.");
				}

				// The endpoint's shutdown reply is still returned to the caller, but the proxy is
				// taken out so later calls go elsewhere.
				if (response?.MessageType == "PENDING_SHUTDOWN") {
					if (Logger.IsDebugEnabled) {
						Logger.Debug($"Message Id: {messageId} - The remote endpoint is shutting down. Will remove this proxy from the balancer.");
					}

					RemoveProxy(proxy);

					if (Logger.IsDebugEnabled) {
						Logger.Debug($"Message Id: {messageId} - Proxy removed from the balancer.");
					}
				}

				if (Logger.IsDebugEnabled) {
					Logger.Debug($"Message Id: {messageId} - SendRequestAsync Complete");
				}

				return response;
			} catch (Exception ex) {
				Logger.Info($"Message Id: {messageId} - Failed to send request. EndpointProxy Object: {proxyHashCode}", ex);
				throw;
			}
		}

		/// <summary>
		///     Occurs when a <see cref="Message" /> has been received by one of the item in the
		///     <see cref="LoadBalancer" /> and has passed through the <see cref="Communication.Connections.PacketStack.PacketStack" />.
		/// </summary>
		public event MessageReceivedEventHandler MessageReceived;

		/// <summary>
		///     Handles a message received by one of the proxies. A pending shutdown message removes that proxy.
		/// </summary>
		/// <exception cref="ArgumentException"></exception>
		protected void OnMessageReceived(object sender, MessageEventArgs args) {
			Message message = null;

			if (args?.Message != null) {
				message = args.Message;
			} else {
				throw new ArgumentException("Args contains no message. Contents must not be null in MessageEventArgs.");
			}

			var messageId = args.Message.Id;

			// Removal happens before subscribers are notified, so a subscriber reacting to the
			// message will not be handed the same proxy again by Next().
			if (message.MessageType == "PENDING_SHUTDOWN") {
				Logger.Info($"Received a pending shutdown message. Removing this proxy from the load balancer. Message Id: {messageId}");
				RemoveProxy((EndpointProxy)sender);
			}

			if (MessageReceived != null) {
				if (Logger.IsDebugEnabled) {
					Logger.Debug($"Bubbling message up the stack. Message Id: {messageId}");
				}

				MessageReceived.Invoke(sender, args);
			}
		}

		/// <summary>
		///     Notifies subscribers of an individual proxy that the proxy has been disconnected.
		///     It does NOT mean that all proxies have been disconnected.
		/// </summary>
		public event ConnectionEventEventHandler ProxyDisconnected;

		/// <summary>
		///     Responds to the <see cref="EndpointProxy.Disconnected" /> event.
		/// </summary>
		private void OnProxyDisconnected(object sender, ConnectionEventEventArgs args) {
			// Handlers are detached after removal so no further events from this proxy reach the
			// balancer.
			RemoveProxy((EndpointProxy)sender);

			((EndpointProxy)sender).Disconnected -= OnProxyDisconnected;
			((EndpointProxy)sender).MessageReceived -= OnMessageReceived;

			NotifyDisconnectListeners(sender, args);
		}

		private void NotifyDisconnectListeners(object sender, ConnectionEventEventArgs args) {
			if (ProxyDisconnected != null) {
				ProxyDisconnected.Invoke(sender, args);
			}
		}

		/// <summary>
		///     Removes a proxy from the load balancer rotation.
		/// </summary>
		protected void RemoveProxy(EndpointProxy proxy) {
			// Null is rejected up front, so the null-conditional on the next line always yields
			// the real hash code.
			if (proxy == null) {
				throw new ArgumentNullException(nameof(proxy));
			}

			var proxyHash = proxy?.GetHashCode() ?? 0;
			
			Logger.Info($"Entered RemoveProxy. EndpointProxy Object: {proxyHash}");

			try {
				lock (_balancerItemsLock) {
					// The count is decremented only when the item was really present, so a
					// repeated removal leaves _proxyCount unchanged.
					if (Balancer.Items.Remove(proxy)) {
						_proxyCount--;
						return;
					}

					// A proxy that was supposed to be removed was not found.
					// This may have been due to a race condition: in the midst
					// of a proxy being connected and added to the load balancer
					// rotation (the addition being made by the connecting thread),
					// the removal was requested to be performed by a separate thread.
					// For the sake of balance we'll make certain the proxy is removed
					// after the entire installation of it has been completed.
					// Mitigrating evidence for this explanation is that _proxyCount
					// did not increment (because the proxy was not found for removal).
					Logger.Info(
						$"Unable to remove the proxy from the load balancer because it has not been added yet. Will prevent this proxy from being added by any other threads. EndpointProxy Object: {proxyHash}");
					// Adding to the HashSet twice has no effect, so repeated early removals record
					// one pending removal.
					_scheduledRemovals.Add(proxy);
				}
			} finally {
				Logger.Info($"Leaving RemoveProxy. EndpointProxy Object: {proxyHash}");
			}
		}

		/// <summary>
		///     Shuts down all of the <see cref="Endpoints.EndpointProxy" /> container by the
		///     <see cref="Endpoints.Balancers.LoadBalancer" />
		/// </summary>
		public async Task ShutdownAsync() {
			var tasks = new List<Task>();

			// ToArray snapshots the live list, so proxies removed while closing do not alter the
			// enumeration. Proxies not yet in the rotation are not closed here.
			foreach (var proxy in Proxies.ToArray()) {
				tasks.Add(proxy.CloseAsync());
			}

			try {
				await Task.WhenAll(tasks.ToArray())
									.ConfigureAwait(false);
			} catch (Exception ex) {
				// Close failures are swallowed and logged only at debug level, so shutdown always
				// completes.
				if (Logger.IsDebugEnabled) {
					Logger.Debug($"One or more proxies reported an error on shutdown.", ex);
				}
			}
		}

		public void AddToBalancerRotation(EndpointProxy ep) {
			if (_unactivatedBalaners.ContainsKey(ep) == true) {
				// The proxy leaves the unactivated set even when AddProxy refuses it because of a
				// scheduled removal.
				AddProxy(ep);
				DateTime connectedTime;
				_unactivatedBalaners.TryRemove(ep, out connectedTime);
			} else {
				throw new InvalidOperationException(
					"You are attempting to activate a proxy that has not yet been connected. You must connect the proxy before you attempt to activate it.");
			}
		}

		/// <summary>
		/// Only detaches handlers and forgets a not yet activated proxy; it neither removes it from
		/// the rotation nor closes it.
		/// </summary>
		internal void DisconnectProxy(EndpointProxy proxy) {
			try {
				proxy.Disconnected -= OnProxyDisconnected;
				proxy.MessageReceived -= OnMessageReceived;

				DateTime connectedTime;
				_unactivatedBalaners.TryRemove(proxy, out connectedTime);
			} catch (Exception ex) {
				Logger.Warn($"There was a failure when attempting to disconnect a proxy.", ex);
			}
		}
	}
}
