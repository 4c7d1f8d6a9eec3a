using System.Collections.Generic;

namespace Telsarel.Communication.Endpoints.Balancers {
	/// <summary>
	///     The abstract base class used by specific implementations of a load balancer.
	/// </summary>
	/// <typeparam name="T"> The type of item that the load balancer will obtain. </typeparam>
	/// Adds a consistent interface to all specific implementations.
	public abstract class LoadBalancerAlgorithm<T> {
		/// <summary>
		///     Gets the next item in the load balancer. Implementations should be
		///     prepared to handle thread-safe scenarios.
		/// </summary>
		public abstract T Next();

		/// <summary>
		///     The items the algorithm will pull from.
		/// </summary>
		public ICollection<T> Items { get; set; }

		/// <param name="items"> Initializes the load balancer items with the passed-in collection. </param>
		public LoadBalancerAlgorithm(ICollection<T> items) {
			// The given collection is kept as it is, not copied, so the caller and the balancer
			// share it. LoadBalancer.Proxies needs it to be a List.
			Items = items;
		}
		
		/// <summary>
		/// Initializes the collection to empty
		/// </summary>
		protected LoadBalancerAlgorithm() {
			// A List is used here because RoundRobinBalancerAlgorithm and LoadBalancer.Proxies
			// both cast Items to List<T>.
			Items = new List<T>();
		}
	}
}
