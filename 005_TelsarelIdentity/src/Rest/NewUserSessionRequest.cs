/*
 * Request naming a user id, a FieldMask-marked session token and an application id for a new
 * session.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Rest
{
    public class NewUserSessionRequest
    {
        public int UserId { get; set; }

        [FieldMask("4*4", '0')]
        public Guid SessionToken { get; set; }

        public int ApplicationId { get; set; }
    }
}
