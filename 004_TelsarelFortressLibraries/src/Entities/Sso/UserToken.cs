/*
 * Result of a user-token lookup: an integer result code, the user id and an integer image value.
 */
using System.Runtime.Serialization;


namespace Telsarel.Fortress.Libraries.Entities.Sso
{
    [DataContract]
    public class UserToken
    {
        [DataMember]
        public int Result { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int Image { get; set; }
    }
}
