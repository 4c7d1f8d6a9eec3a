using System;
using Telsarel.Libraries.Logging;
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity.WcfRest
{
    /// <summary>
    /// Both Guids are nullable. LogIn dereferences SessionToken on AlreadyActive and Valid and
    /// checks AuthenticationCode for null.
    /// </summary>
    public class VerifyPasswordResponse
	{
        public UserStatus Result { get; set; }

        [FieldMask("4*4", '0')]
        public Guid? SessionToken { get; set; }

        [FieldMask("4*4", '0')]
        public Guid? AuthenticationCode { get; set; }
	}
}
