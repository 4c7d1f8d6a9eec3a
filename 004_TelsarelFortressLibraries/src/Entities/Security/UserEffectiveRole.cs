using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    /// <summary>
    /// This is a grouping of role and BE Id(s) mapped together.
    /// This object will only be used internally and solely for the
    /// use of the security service.
    /// 
    /// This object should be kept as lightweight as possible.
    /// </summary>
    public class UserEffectiveRole
    {
        #region Members
		
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The Id of the role that is mapped to the BEs.
        /// </summary>
        [DataMember]
        public int RoleId { get; set; }
        /// <summary>
        /// An array of BE Ids that have the role assigned.
        /// </summary>
        [DataMember]
        public int[] BEList { get; set; }

        #endregion Members
    }
}
