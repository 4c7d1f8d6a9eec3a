/*
 * Value type holding one test user's id, name and token, with equality over all three fields. The
 * == and != operators route to Equals.
 */
using System;

namespace Telsarel.Identity.Testing
{
    /// <summary>
    /// A structure that represents a user allowed to authenticate against the PAM and delegate authorization to it.
    /// </summary>
    public struct TestUser
    {
        #region Variables & Properties

        public int UserId;
        public string UserName;
        public Guid Token;

        #endregion

        #region Constructors

        public TestUser(int userId, string userName, Guid token)
        {
            UserId = userId;
            UserName = userName;
            Token = token;
        }

        #endregion

        #region Operators

        public static bool operator ==(TestUser a, TestUser b) => a.Equals(b);

        public static bool operator !=(TestUser a, TestUser b) => !a.Equals(b);

        #endregion

        #region Overrides

        /// <summary>
        /// Non-TestUser arguments, including null, return false. Names compare by string value, so
        /// two default(TestUser) values are equal, but a default never equals an entry that has any
        /// field set.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TestUser)) return false;

            TestUser other = (TestUser)obj;

            if (Token != other.Token) return false;
            if (UserId != other.UserId) return false;
            if (UserName != other.UserName) return false;

            return true;
        }

        #endregion
    }
}
