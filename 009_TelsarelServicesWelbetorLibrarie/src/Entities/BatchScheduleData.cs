/*
 * Pairs a business entity, machine and component id with a next batch number and last task hash;
 * as a struct, every assignment copies all fields.
 */
using System;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public struct BatchScheduleData
    {
        public int BusinessEntityId;
        public Guid MachinePermanentId;
        public int ComponentId;
        public int NextBatchNumber;
        public string LastTaskHash;
    }
}
