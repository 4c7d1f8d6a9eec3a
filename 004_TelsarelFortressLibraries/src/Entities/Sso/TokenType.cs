/*
 * Integer token-kind codes: 0 unknown, 1 access, 2 authorization, for use wherever an int is
 * stored.
 */
using System.Runtime.Serialization;


namespace Telsarel.Fortress.Libraries.Entities.Sso
{
    [DataContract]
    public class TokenType
    {
        [DataMember]
        public const int Unknown = 0;

        [DataMember]
        public const int Access = 1;

        [DataMember]
        public const int Authorization = 2;
    }
}
