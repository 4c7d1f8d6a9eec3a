/*
 * Property bag describing a user: ids, active, locked and reset flags, name and contact fields,
 * security-image choice and audit fields. LastLoginAt and ResetAt are nullable so they can be
 * absent, while LastUpdatedAt defaults to DateTime.MinValue.
 */
using System;
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity.Rest
{
    public class UserResponse
    {
        public int Id { get; set; }
        public int ParentBusinessEntityId { get; set; }
        public bool IsActive { get; set; }
        public bool IsLocked { get; set; }
        public bool IsReset { get; set; }
        public DateTime? LastLoginAt { get; set; }
        public DateTime? ResetAt { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        public int SecurityImageId { get; set; }
        public bool SecurityImageSelected { get; set; }
        public DateTime LastUpdatedAt { get; set; }
        public int LastUpdatedBy { get; set; }        
    }
}
