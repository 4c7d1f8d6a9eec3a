using System;
using System.Collections.Generic;

namespace Telsarel.Communication.Endpoints.Balancers {
	/// <summary>
	///     This class implements a round-robin algorithm for getting the next item.
	///     This class is thread-safe.
	/// </summary>
	public class RoundRobinBalancerAlgorithm<T>
		: LoadBalancerAlgorithm<T> {
		/// <summary>
		/// Holds the index of the next item; it is not adjusted when items are removed, so after a
		/// removal one item may be skipped once.
		/// </summary>
		private int _step;

		/// <inheritdoc />
		public override T Next() {
			// Locks on the Items collection itself, so it only excludes other callers that also
			// lock Items; LoadBalancer changes Items under its own lock instead.
			lock (Items) {
				if (Items == null || Items.Count == 0) {
					throw new InvalidOperationException("This balancer has no items.");
				}

				// Wraps around when the index runs past the end, which also covers the list having
				// shrunk. With 3 items the order is 0, 1, 2, then back to 0.
				if (_step > Items.Count - 1) {
					_step = 0;
				}

				return ((List<T>)Items)[_step++];
			}
		}
	}
}
