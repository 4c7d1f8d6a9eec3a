/*
 * Declares, as abstract members only, the data-access operations a concrete store must supply for
 * config templates, device records, agent registrations, component certificates, component
 * configs, device forms, profiles and their assignments, components, installations, machines,
 * machine status and tasks. It holds no state and no logic: callers code against this contract,
 * and a subclass decides how each call is stored and read. Most members are scoped by a business
 * entity id, and most writes also take the acting user's id as their first argument. Task in these
 * signatures is the entity type named by the using alias, not the threading Task.
 */
using System;
using System.Collections.Generic;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.Databases.Filtering;
using Telsarel.Libraries.Certificates;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using Task = Telsarel.Services.Welbetor.Libraries.Entities.Task;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
	/// <summary>
	/// Every member is abstract and the class has no fields, so a subclass must implement all of
	/// them before it can be instantiated.
	/// </summary>
	public abstract class WelbetorCoreDataLayer
	{
		#region Config Template
		
        /// <summary>
        /// Templates are addressed by business entity id plus template id, and update takes that id
        /// separately from the template body.
        /// </summary>
        public abstract List<ConfigTemplate> GetConfigTemplates(int businessEntityId);
        public abstract ConfigTemplate GetConfigTemplate(int businessEntityId, int id);
        public abstract ConfigTemplate InsertConfigTemplate(int userId, int businessEntityId, ConfigTemplate configTemplate);
        public abstract ConfigTemplate UpdateConfigTemplate(int userId, int businessEntityId, int id, ConfigTemplate configTemplate);
        public abstract void DeleteConfigTemplate(int userId, int businessEntityId, int id);
        
		#endregion

		
		#region DeviceConfigRecord
		/// <summary>
		/// This query returns DeviceView rows built from a filtering Query, not DeviceConfigRecord
		/// entities.
		/// </summary>
		public abstract List<DeviceView> QueryDevices(int businessEntityId, Query query);
		public abstract List<DeviceConfigRecord> GetDeviceConfigRecords(int businessEntityId);
		public abstract List<DeviceConfigRecord> GetDeviceConfigRecords(int businessEntityId, int componentId);
		public abstract DeviceConfigRecord GetDeviceConfigRecord(int businessEntityId, int componentId, int deviceId);
		/// <summary>
		/// This overload finds a record within a component by its API terminal id string instead of
		/// the numeric device id; the compiler chooses between the two by the type of the last
		/// argument.
		/// </summary>
		public abstract DeviceConfigRecord GetDeviceConfigRecord(int businessEntityId, int componentId, string apiTerminalId);
		/// <summary>
		/// Device record writes, unlike most writes in this contract, take no user id.
		/// </summary>
		public abstract DeviceConfigRecord InsertDeviceConfigRecord(int businessEntityId, int componentId, DeviceConfigRecord configuredDevice);
		public abstract void DeleteDeviceConfigRecord(int businessEntityId, int componentId, int deviceId);
		public abstract DeviceConfigRecord UpdateDeviceConfigRecord(int businessEntityId, int componentId, int deviceId, DeviceConfigRecord configuredDevice);

		/// <summary>
		/// Device status is keyed by the API terminal id and written only through this upsert, with
		/// no separate insert or update.
		/// </summary>
		public abstract DeviceStatusRecord UpsertDeviceStatusRecord(int businessEntityId, int componentId, string apiTerminalId, DeviceStatusRecord deviceStatusRecord);
		#endregion
		
		#region Agent Registration
		public abstract List<AgentRegistration> GetAgentRegistrations(int beId);
		
		/// <summary>
		/// Registrations are disabled rather than deleted by this group, and this lookup takes an
		/// includeInactive flag that is false when omitted.
		/// </summary>
		public abstract List<AgentRegistration> GetAgentRegistrationsByMachineId(int beId, int machineId, bool includeInactive = false);

		public abstract AgentRegistration GetAgentRegistration(int beId, int id);
		public abstract AgentRegistration InsertAgentRegistration(int userId, int beId, AgentRegistration agentRegistration);
		public abstract AgentRegistration UpdateAgentRegistration(int userId, int beId, int id, AgentRegistration agentRegistration);
		public abstract void DisableAgentRegistration(int userId, int beId, int id);
		#endregion

		#region ComponentCertificate

        /// <summary>
        /// The default new Guid() equals Guid.Empty and the issuance type defaults to null, so a
        /// call with only the two ids supplies neither filter value; later certificate writes
        /// address a record by its Guid, not by an integer id.
        /// </summary>
        public abstract List<ComponentCertificate> GetComponentCertificates(int businessEntityId, int componentId, Guid certificateGuid = new Guid(),
			CertificateIssuanceType? certificateIssuanceType = null);
		public abstract ComponentCertificate InsertComponentCertificate(int userId, int businessEntityId, int componentId, ComponentCertificate componentCertificate);
		public abstract ComponentCertificate UpdateComponentCertificate(int userId, int businessEntityId, int componentId, Guid certificateGuid, ComponentCertificate componentCertificate);
		public abstract void DeleteComponentCertificate(int userId, int businessEntityId, int componentId, Guid certificateGuid);
        
		#endregion
		
		#region Component Config
		public abstract ComponentConfig GetComponentConfigByRevisionId(int businessEntityId, int componentId, int revisionId);
		public abstract ComponentConfig GetComponentConfigWorkingCopy(int businessEntityId, int componentId);
		/// <summary>
		/// isCommitted and isApplied are nullable and default to null when omitted; single configs
		/// are read either by revision id or as the working copy.
		/// </summary>
		public abstract List<ComponentConfig> GetComponentConfigs(int businessEntityId, int componentId, bool? isCommitted = null, bool? isApplied = null);
		/// <summary>
		/// The safe and unsafe upserts have identical signatures, so callers choose between them
		/// only by name.
		/// </summary>
		public abstract ComponentConfig SafeUpsertComponentConfig(int userId, int businessEntityId, int componentId, ComponentConfig config);
		public abstract ComponentConfig UnsafeUpsertComponentConfig(int userId, int businessEntityId, int componentId, ComponentConfig config);
        /// <summary>
        /// The state change takes a whole ComponentConfig rather than a separate state value.
        /// </summary>
        public abstract ComponentConfig ChangeConfigState(int userId, int businessEntityId, int componentId, ComponentConfig config);
        public abstract ComponentConfig InsertComponentConfig(int userId, int businessEntityId, int componentId, ComponentConfig config);
		#endregion

		#region Component Device Form
		
		public abstract List<ComponentDeviceForm> GetComponentDeviceForms(int businessEntityId);
		public abstract ComponentDeviceForm GetComponentDeviceForm(int businessEntityId, int formId);
		public abstract ComponentDeviceForm InsertComponentDeviceForm(int userId, int businessEntityId, ComponentDeviceForm componentDeviceForm);
		public abstract ComponentDeviceForm UpdateComponentDeviceForm(int userId, int businessEntityId, int formId, ComponentDeviceForm componentDeviceForm);
		public abstract void DeleteComponentDeviceForm(int userId, int businessEntityId, int formId);

		#endregion

		#region Component Profile
		
		public abstract List<ComponentProfile> GetComponentProfiles(int businessEntityId);
		public abstract ComponentProfile GetComponentProfile(int businessEntityId, int profileId);
		public abstract ComponentProfile InsertComponentProfile(int userId, int businessEntityId, ComponentProfile componentProfile);
		public abstract ComponentProfile UpdateComponentProfile(int userId, int businessEntityId, ComponentProfile componentProfile);
		public abstract ComponentProfile UpdateComponentProfileLastAppliedAt(int userId, int businessEntityId, ComponentProfile componentProfile);
		/// <summary>
		/// Deleting a profile, unlike the other profile writes, takes no user id.
		/// </summary>
		public abstract void DeleteComponentProfile(int businessEntityId, int id);

		#endregion

		#region Component Profile Assignment
		
		/// <summary>
		/// The single lookup uses a ComponentProfileAssignment object as its key instead of ids,
		/// and the list query takes several business entity ids at once as a List&lt;int&gt;.
		/// </summary>
		public abstract ComponentProfileAssignment GetComponentProfileAssignment(ComponentProfileAssignment componentProfileAssignments);
		public abstract List<ComponentProfileAssignment> GetComponentProfileAssignmentsByBusinessEntityId(List<int> businessEntityId);
		public abstract ComponentProfileAssignment InsertComponentProfileAssignment(ComponentProfileAssignment componentProfileAssignment);
		/// <summary>
		/// Deletion is by the component's business entity id and component id, and no assignment
		/// operation takes a user id.
		/// </summary>
		public abstract void DeleteComponentProfileAssignment(int componentBusinessEntityId, int componentId);
		public abstract ComponentProfileAssignment UpdateComponentProfileAssignment(ComponentProfileAssignment componentProfileAssignment);

		#endregion

		#region Component
		
		/// <summary>
		/// The full overload takes paging, a search string, detail and descendant flags, an
		/// explicit list of child ids and a list of component profiles, and deviceStatusOnly is
		/// false when omitted; GetComponentsRaw and the one-argument overload take only the
		/// business entity id.
		/// </summary>
		public abstract List<Component> GetComponents(int businessEntityId, PagingParameters pagingParameters, string search, bool fullDetail, bool includeAllDescendants, List<int> childrenList, List<ComponentProfile> componentProfiles, bool deviceStatusOnly = false);
		public abstract List<Component> GetComponentsRaw(int businessEntityId);

		public abstract List<Component> GetComponents(int businessEntityId);
		public abstract List<ServiceView> QueryComponents(int businessEntityId, Query query);
		public abstract List<Component> GetComponentsByMachinePermanentId(int businessEntityId, Guid machinePermanentId);
		public abstract Component GetComponent(int businessEntityId, int componentId);
		public abstract Component GetComponent(int businessEntityId, Guid componentPermanentId);
		/// <summary>
		/// Insert needs the owning machine's permanent Guid, while delete uses the component's own
		/// permanent Guid.
		/// </summary>
		public abstract Component InsertComponent(int userId, int businessEntityId, Guid machinePermanentId, Component component);
		public abstract void DeleteComponent(int userId, int businessEntityId, Guid permanentId);

		/// <summary>
		/// localConfigRevisionId defaults to 0 and hasConfigChanges to null when a caller omits
		/// them.
		/// </summary>
		public abstract Component PatchComponentConfigAndConfigState(int userId, int businessEntityId, int componentId, int localConfigRevisionId = 0, bool? hasConfigChanges = null);
		public abstract Component PatchComponentSoftwareVersion(int userId, int businessEntityId, int componentId, string softwareVersion);
		public abstract Component UpdateComponent(int userId, int businessEntityId, int componentId, Component component);
		public abstract Component UpdateComponentSerialSlotAssignment(int userId, int businessEntityId, int componentId, int componentSerialSlotAssignmentId);
        
        #endregion

        #region Installation
        
		public abstract List<Installation> GetInstallations(int businessEntityId);
		/// <summary>
		/// This is the only installation lookup without a business entity id.
		/// </summary>
		public abstract Installation GetInstallationByVerificationId(string verificationId);
		public abstract Installation GetInstallation(int businessEntityId, int installationId);
		/// <summary>
		/// This method and InsertVerificationRecord take installationId before businessEntityId,
		/// the reverse of the other members; both are ints, so swapped arguments still compile.
		/// </summary>
		public abstract string GetVerificationIdByInstallationId(int installationId, int businessEntityId);
		public abstract void DeleteInstallation(int userId, int businessEntityId, int installationId);
		public abstract bool InsertVerificationRecord(int installationId, int businessEntityId, string  verificationId);
		public abstract Installation InsertInstallation(int userId, int businessEntityId, Installation installation);
        #endregion

        #region Machine
        
		public abstract List<Machine> GetMachinesRaw(int beId);
		public abstract List<Machine> GetMachines(int beId);
		public abstract List<Machine> GetInactiveMachines(int beId);
		/// <summary>
		/// Machines are addressed either by permanent Guid or by int id, and the two DeleteMachine
		/// overloads follow the same split.
		/// </summary>
		public abstract Machine GetMachine(int beId, Guid permanentId);
		public abstract Machine GetMachine(int beId, int machineId);
		public abstract Machine InsertMachine(int userId, int beId, Machine machine);
		public abstract Machine UpdateMachine(int userId, int beId, Guid permanentId, Machine machine);
		/// <summary>
		/// The move takes both the current beId and a destinationBeId, together with the machine's
		/// permanent id.
		/// </summary>
		public abstract Machine MoveMachineBE(int userId, int beId, int destinationBeId, Guid permanentId);

		public abstract void DeleteMachine(int userId, int beId, Guid permanentId);
		public abstract void DeleteMachine(int userId, int beId, int id);
        
        #endregion
        #region MachineStatusEntity
        
        /// <summary>
        /// Machine status has only a list read and an upsert, and the upsert returns nothing.
        /// </summary>
        public abstract List<MachineStatusEntity> GetMachineStatusEntities(int beId);
        public abstract void UpsertMachineStatus(int userId, int beId, MachineStatusEntity machineStatusEntity);
        
        #endregion
        
        #region Task
        
		public abstract Task InsertTask(int userId, int businessEntityId, Guid machinePermanentId, Task task);
		/// <summary>
		/// InsertTask ties one task to a machine permanent id, while this batch insert takes a list
		/// with no machine id argument.
		/// </summary>
		public abstract List<Task> InsertTasks(int userId, int businessEntityId, List<Task> task);
		public abstract List<Task> GetTaskFragments(int businessEntityId, TaskStatus status);
		/// <summary>
		/// This overload takes nullable start and end dates, and the next one filters by machine
		/// and TaskStatus instead.
		/// </summary>
		public abstract List<Task> GetTasks(int businessEntityId, DateTime? startDate, DateTime? endDate);
		public abstract List<Task> GetTasks(int businessEntityId, Guid machinePermanentId, TaskStatus taskStatus);
		public abstract List<TaskView> QueryTasks(int businessEntityId, Query query);
		public abstract Task GetTask(int businessEntityId, Guid machinePermanentId, int taskId);
		public abstract Task GetTaskFull(int businessEntityId, int taskId);
		public abstract List<Machine> GetMachinesByTasks(int businessEntityId, TaskStatus statusFilter);
		public abstract Task UpdateTask(int userId, int businessEntityId, Guid machinePermanentId, int taskId, Task task);
		public abstract void DeleteTask(int userId, int businessEntityId, Guid machinePermanentId, int taskId);
		/// <summary>
		/// perspective is BatchScheduleDataPerspective.Agent when a caller omits it.
		/// </summary>
		public abstract BatchScheduleData GetBatchScheduleData(int businessEntityId, Guid machinePermanentId, int componentId, BatchScheduleDataPerspective perspective = BatchScheduleDataPerspective.Agent);
        public abstract Task MoveUpdateConfigTaskToCompletion(int userId, int businessEntityId, Guid machinePermanentId, Task task);
        #endregion
    }
}
