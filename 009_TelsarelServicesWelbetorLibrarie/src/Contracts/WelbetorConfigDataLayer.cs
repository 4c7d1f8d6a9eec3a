/*
 * Declares the abstract storage contract for component configuration. It covers schemas looked up
 * by id or by component type and version string, and serial/slot assignments read as the current
 * one, by id, or by a serial and slot pair. It also covers inserting an assignment and reading
 * device schema records.
 */
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using System.Collections.Generic;
using System;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
    public abstract class WelbetorConfigDataLayer
    {
        public abstract ComponentConfigSchema GetComponentSchemaBySchemaId(int componentSchemaId);

        public abstract ComponentSchemaMapping GetComponentSchemaMapping(ComponentType componentType, string componentVersion);

        public abstract ComponentSerialSlotAssignment GetCurrentComponentSerialSlotAssignment();

        public abstract ComponentSerialSlotAssignment GetComponentSerialSlotAssignment(int componentSerialSlotAssignmentId);

        public abstract ComponentSerialSlotAssignment GetComponentSerialSlotAssignment(Int32 componentSerial, Int32 componentSlot);

        public abstract ComponentSerialSlotAssignment InsertComponentSerialSlotAssignment(Int32 componentSerial, Int32 componentSlot);

        //Device attributes

        public abstract List<ComponentDevice> GetComponentDeviceSchemas(int version = 1);
        /// <summary>
        /// The optional version defaults are bound at each call site from the declared type, so an
        /// override with a different default only takes effect when called through the derived
        /// type.
        /// </summary>
        public abstract ComponentDevice GetComponentDeviceSchema(int id, int version = 1);

    }
}
