/*
 * Declares the abstract storage contract for controller registrations and their per-controller
 * assignments, machines registered for tasks under a permanent Guid, and signing keys. Each insert
 * method returns an entity, so callers can use the stored result rather than the object they
 * passed in.
 */
using Telsarel.Services.Welbetor.Libraries.Entities;
using System;
using System.Collections.Generic;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
    /// <summary>
    /// WelbetorControllerDataLayer
    /// </summary>
    public abstract class WelbetorControllerDataLayer
    {
        public abstract ControllerRegistration GetControllerRegistration(int id);

        public abstract ControllerRegistration GetControllerRegistration(Guid controllerGuid);

        public abstract List<ControllerRegistration> GetControllerRegistrations();

        public abstract ControllerRegistration InsertControllerRegistration(ControllerRegistration controllerRegistration);

        public abstract void DeleteControllerRegistration(int id);

        public abstract List<Assignment> GetAssignments(int controllerId);

        public abstract Assignment GetAssignmentByBeId(int beId);

        public abstract Assignment InsertAssignment(Assignment assignment);

        public abstract void DeleteAssignment(int id);

        /// <summary>
        /// Each tuple pairs a registration with an int, and the meaning of that int is set by the
        /// implementation.
        /// </summary>
        public abstract List<Tuple<ControllerRegistration, int>> GetControllerAssignmentMetrics();

        public abstract Machine GetMachineWithTask(Guid machinePermanentId);

        public abstract List<Machine> GetMachinesWithTasks(int businessEntityId);

        /// <summary>
        /// Registration takes the business entity and machine Guid, while removal and single lookup
        /// take only the Guid.
        /// </summary>
        public abstract void RegisterMachineWithTask(int businessEntityId, Guid machinePermanentId);

        public abstract void UnRegisterMachineWithTask(Guid machinePermanentId);

        public abstract List<SigningKey> GetSigningKeys(bool includeInactive);

        public abstract List<SigningKey> GetMasterKey();


    }
}
