using System.Collections.Generic;
using Telsarel.Fortress.Libraries.Entities.Htng;

namespace Telsarel.Fortress.Libraries.Contracts {
    /// <summary>
    /// Contract for fetching Htng values from the data source.
    /// </summary>
    public abstract class HtngDemoPmsDataAccess {

        #region Public Methods

        /// <summary>
        /// Retrieves the specified number of test room stay charge entities.
        /// </summary>
        /// <param name="merchantId">Used as a seed to return a merchant-specific charge.</param>
        /// <param name="limit">The number of charges to return.</param>
        /// <returns>A list of <see cref="RoomStayCharge"/> entities.</returns>
        public abstract List<RoomStayCharge> GetRoomStayCharges(string merchantId, int limit);

        #endregion
    }
}
