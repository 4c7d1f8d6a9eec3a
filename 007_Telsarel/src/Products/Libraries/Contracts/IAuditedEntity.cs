/*
 * Defines an interface for entities carrying last-update audit fields, plus an extension method
 * that stamps them with the current UTC time and a user id.
 */
using System;

namespace Telsarel.Products.Libraries.Contracts
{
    public static class IAuditedEntityExtensions
    {
        public static void SetAuditColumns(this IAuditedEntity entity, int userId)
        {
            entity.LastUpdatedAt = DateTime.UtcNow;
            entity.LastUpdatedBy = userId;
        }
    }

    public interface IAuditedEntity
    {
        DateTime LastUpdatedAt { get; set; }
        int LastUpdatedBy { get; set; }
    }
}
