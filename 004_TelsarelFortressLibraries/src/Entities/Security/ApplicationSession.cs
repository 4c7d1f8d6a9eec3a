/*
 * Session record tying a user session to an application through a typed token, with issue and
 * last-access times. Both methods accept only a session of token type 2 and produce one of type 1
 * with a fresh GUID token. ConvertToNewAccessToken changes this object in place, while
 * IssueNewAccessSession writes only to the object returned by AutoMapper.Map. Each method logs
 * Begin and End, and End is logged even when the type check throws.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class ApplicationSession
    {
        /// <summary>
        /// A single logger shared by all instances, named after this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int UserSessionId { get; set; }
        [DataMember]
        public int ApplicationId { get; set; }
        [DataMember]
        public int TokenTypeId { get; set; }
        [DataMember]
        [FieldMask("4*4", '0')]
        public string Token { get; set; }
        [DataMember]
        public DateTime IssueDateTime { get; set; }
        [DataMember]
        public DateTime LastAccessDateTime { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The two timestamps come from separate UtcNow calls, so they can differ by a few ticks.
        /// Id, UserSessionId and ApplicationId stay unchanged.
        /// </summary>
        public void ConvertToNewAccessToken()
        {
            Logger.Info("Begin");
            try
            {
                if (this.TokenTypeId != 2)
                    throw new InvalidOperationException("You are attempting to convert a token of incorrect type to an access token. This is invalid. The only token type support is the Authorization type.");
                this.TokenTypeId = 1; //Convert to AccessToken from AuthorizationType
                this.Token = Guid.NewGuid().ToString();
                this.IssueDateTime = DateTime.UtcNow;
                this.LastAccessDateTime = DateTime.UtcNow;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        public ApplicationSession IssueNewAccessSession()
        {
            Logger.Info("Begin");
            try
            {
                if (this.TokenTypeId != 2)
                    throw new InvalidOperationException("You are attempting to convert a token of incorrect type to an access token. This is invalid. The only token type support is the Authorization type.");
                // Which other members carry over depends on AutoMapper.Map's mapping setup; the
                // four values set below replace whatever it copied.
                ApplicationSession nasession = AutoMapper.Map<ApplicationSession>(this);
                nasession.IssueDateTime = DateTime.UtcNow;
                nasession.LastAccessDateTime = DateTime.UtcNow;
                nasession.Token = Guid.NewGuid().ToString();
                nasession.TokenTypeId = 1; //Convert to AccessToken from AuthorizationType
                return nasession;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion
    }
}
