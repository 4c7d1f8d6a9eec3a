/*
 * Data record of one user action that extends ActivityRecord with the business entity, user and
 * application, a numeric action type, a target name and id, a location, the object's state before
 * the change and metadata, all as plain settable properties.
 */
using System;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Products.Libraries.Entities;

namespace Telsarel.Fortress.Libraries.Entities
{
    public class UserActivityRecord : ActivityRecord
    {
        public int          BusinessEntityId { get; set; }
        public int          UserId { get; set; }
        public Applications ApplicationId { get; set; }
        public int          ActionType { get; set; }
        public string       Target { get; set; }
        public int          TargetId { get; set; }
        public string       Location { get; set; }
        public string       ObjectBeforeChange { get; set; }
        public string       Metadata { get; set; }
    }
}
