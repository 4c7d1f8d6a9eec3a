/*
 * Declares the management REST surface as a WCF service contract. Each method marked
 * [OperationContract] is bound to an HTTP verb and a UriTemplate. WCF copies each template
 * variable, from the path or the query string, into the parameter of the same name, and reads the
 * one parameter left over, if any, from the request body. Most routes nest under a business entity
 * id, then a machine permanent id, then a component id, so a caller needs the outer ids before
 * reaching the inner resources. Ids arrive as strings, and the implementing service converts and
 * checks them. Regions only group the declarations and play no part in routing.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Communication.Hosting.Rest;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Types;
using Telsarel.Services.Welbetor.Libraries.Entities;

namespace Telsarel.Services.Welbetor.Libraries.Contracts
{
    /// <summary>
    /// WCF exposes only the methods that carry [OperationContract]. Any other method declared here
    /// can still be called on an implementation but gets no HTTP route.
    /// </summary>
    [ServiceContract]
    public interface IWelbetorManagementService
    {
        #region "Config Templates"

        /// <summary>
        /// The business entity id is a path segment and reaches the method as an unconverted
        /// string, like every id in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates")]
        List<ConfigTemplate> GetConfigTemplates(string businessEntityId);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates/{configTemplateId}")]
        ConfigTemplate GetConfigTemplate(string businessEntityId, string configTemplateId);

        /// <summary>
        /// This POST has no template id for the template itself. configTemplate is not named in the
        /// URI, so WCF fills it from the request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates")]
        ConfigTemplate InsertConfigTemplate(string businessEntityId, ConfigTemplate configTemplate);

        /// <summary>
        /// The id comes from the path and the template from the body. They are separate arguments,
        /// and nothing in the contract requires them to agree.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates/{configTemplateId}")]
        ConfigTemplate UpdateConfigTemplate(string businessEntityId, string configTemplateId, ConfigTemplate configTemplate);

        /// <summary>
        /// Has the same path as the GET and PUT above, so only the DELETE verb selects this
        /// operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates/{configTemplateId}")]
        void DeleteConfigTemplate(string businessEntityId, string configTemplateId);

        /// <summary>
        /// The parameter order differs from the template order, where {configTemplateId} comes
        /// before {componentId}. WCF binds by variable name, not by position, so either side can be
        /// reordered as long as the names still match. No parameter is left for a body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/configtemplates/{configTemplateId}/merge/{componentId}")]
        void ApplyConfigTemplate(string businessEntityId, string componentId, string configTemplateId);

        #endregion

        #region "Devices"

        /// <summary>
        /// queryJson is the only parameter absent from the template, so it is filled from the
        /// request body as a string for the service to parse. With the default bare body style, a
        /// second unbound parameter would be rejected when the service starts.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/devices/query")]
        List<DeviceView> QueryDevices(string businessEntityId, string queryJson);

        /// <summary>
        /// Takes the same body as QueryDevices on the same route with /csv appended, but returns a
        /// ByteResponse instead of a list of DeviceView.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/devices/query/csv")]
        ByteResponse ExportDevicesByBeId(string businessEntityId, string queryJson);

        /// <summary>
        /// Spells businessEntities with a capital E and uses beId and machineId as variable names,
        /// unlike the sibling routes. UriTemplate compares literal segments without regard to case,
        /// so both spellings match the same URLs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessEntities/{beId}/machines/{machineId}/agentregistrations")]
        Telsarel.Services.Welbetor.Libraries.Entities.AgentRegistration RegisterAgent(string beId, string machineId, Telsarel.Services.Welbetor.Libraries.Entities.AgentRegistration registration);

        #endregion

        #region "Certificates"

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates")]
        List<ComponentCertificate> GetComponentCertificates(string businessEntityId, string componentId);

        /// <summary>
        /// filename is the last path segment. A name containing a slash or other reserved
        /// characters must be percent-encoded by the caller so it stays a single segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates/{certificateGuid}/{filename}")]
        ByteResponse DownloadComponentCertificate(string businessEntityId, string componentId, string certificateGuid, string filename);

        /// <summary>
        /// Creates from the body alone, with no certificate guid in the URL. The PUT below
        /// addresses a given certificateGuid instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates")]
        ComponentCertificate InsertComponentCertificate(string businessEntityId, string componentId, ComponentCertificate componentCertificate);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates/{certificateGuid}")]
        ComponentCertificate InsertOrUpdateComponentCertificate(string businessEntityId, string componentId, string certificateGuid, ComponentCertificate componentCertificate);

        /// <summary>
        /// The Stream parameter receives the raw request body, so the file bytes arrive unwrapped
        /// rather than inside a serialized object. isCaCert is read from the iscacert query value
        /// and converted to bool, and a value that is not a valid boolean fails conversion before
        /// the method runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates/{certificateGuid}/{filename}?iscacert={isCaCert}")]
        ComponentCertificate UploadComponentCertificate(string businessEntityId, string componentId, string certificateGuid, string filename, bool isCaCert, Stream fileStream);

        /// <summary>
        /// Removes the certificate at the same path the PUT above writes to.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates/{certificateGuid}")]
        void DeleteComponentCertificate(string businessEntityId, string componentId, string certificateGuid);

        /// <summary>
        /// Uses the same POST verb and .../{certificateGuid}/ prefix as the upload route, but ends
        /// in the literal validationrequests with no query part. The ValidationRequest argument
        /// comes from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}/componentcertificates/{certificateGuid}/validationrequests")]
        ResultWithMessage<bool> ValidateComponentCertificatePassword(string businessEntityId, string componentId, string certificateGuid, ValidationRequest validationRequest);

        #endregion

        #region "Component Devices Forms"

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms")]
        List<ComponentDeviceForm> GetComponentDeviceForms(string businessEntityId);

        /// <summary>
        /// Plain insert on the collection path. The body is the form, and a ComponentDeviceForm is
        /// returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms")]
        ComponentDeviceForm InsertComponentDeviceForm(string businessEntityId, ComponentDeviceForm componentDeviceForm);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms/{formId}")]
        ComponentDeviceForm UpdateComponentDeviceForm(string businessEntityId, string formId, ComponentDeviceForm componentDeviceForm);

        /// <summary>
        /// Addresses the form by formId alone under the business entity, like the PUT above.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms/{formId}")]
        void DeleteComponentDeviceForm(string businessEntityId, string formId);

        /// <summary>
        /// Both formId and filename come from the path, and the file content is returned as a
        /// ByteResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms/{formId}/{filename}")]
        ByteResponse DownloadComponentDeviceFormsFile(string businessEntityId, string formId, string filename);

        /// <summary>
        /// Posts to the literal create segment rather than to the collection. It takes the same
        /// body type as InsertComponentDeviceForm but returns a PresignedURL instead of a form.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms/create")]
        PresignedURL CreateComponentDeviceForm(string businessEntityId, ComponentDeviceForm componentDeviceForm);

        /// <summary>
        /// Has no body at all. Only the two path ids reach the service, and the literal uploaded
        /// segment separates this PUT from UpdateComponentDeviceForm.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/componentdeviceforms/{formId}/uploaded")]
        void UpdateComponentDeviceFormUploadStatus(string businessEntityId, string formId);

        #endregion

        #region "Component Device Schemas"

        /// <summary>
        /// Not scoped to a business entity. version comes from the query string, not the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentdevices?version={version}")]
        List<ComponentDevice> GetComponentDeviceSchemas(string version);

        /// <summary>
        /// Takes id from the path and version from the query, the same version input as the list
        /// route above.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentdevices/{id}?version={version}")]
        ComponentDevice GetComponentDeviceSchema(string id, string version);

        #endregion

        #region "Component Profile"

        /// <summary>
        /// Uses the camel-cased componentProfiles segment. The DELETE below spells it in lowercase,
        /// and both match because literal segments compare without case.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/componentProfiles")]
        List<ComponentProfile> GetComponentProfiles(string businessEntityId);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/componentProfiles/{profileId}")]
        ComponentProfile GetComponentProfile(string businessEntityId, string profileId);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/componentProfiles")]
        ComponentProfile InsertComponentProfile(string businessEntityId, ComponentProfile componentProfile);

        /// <summary>
        /// The profile id comes from the path and the profile from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/componentProfiles/{profileId}")]
        ComponentProfile UpdateComponentProfile(string businessEntityId, string profileId, ComponentProfile componentProfile);

        /// <summary>
        /// Takes profileName from the query string alongside profileId from the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/componentprofiles/{profileId}?profilename={profileName}")]
        void DeleteComponentProfile(string businessEntityId, string profileId, string profileName);

        /// <summary>
        /// A top-level PATCH: the list of assignments is the body, while installationType and
        /// skipApplyingProfile stay strings from the query. WCF therefore does not parse
        /// skipApplyingProfile as a bool, and the service decides how to read it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PATCH", UriTemplate = "api/componentProfileAssignments?installationtype={installationType}&skipApplyingProfile={skipApplyingProfile}")]
        List<ComponentProfileAssignment> PatchComponentProfileAssignments(List<ComponentProfileAssignment> componentProfileAssignments, string installationType, string skipApplyingProfile);

        /// <summary>
        /// Has no path ids. Both the component id and its business entity id come from the query
        /// string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/componentProfileAssignments?componentId={componentId}&componentBusinessEntityId={componentBusinessEntityId}")]
        void DeleteComponentProfileAssignment(string componentId, string componentBusinessEntityId);

        #endregion

        #region "Components"

        /// <summary>
        /// Follows the same query-body pattern as QueryDevices and returns ServiceView items.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/components/query")]
        List<ServiceView> QueryComponents(string businessEntityId, string queryJson);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/components/query/csv")]
        ByteResponse ExportComponentsByBeId(string businessEntityId, string queryJson);

        /// <summary>
        /// Paged listing: all nine inputs come from the query string. The paging and sort values
        /// stay strings, while WCF converts the three trailing flags to bool. The = false defaults
        /// serve only direct C# callers of the interface, and over HTTP each flag is filled from
        /// its query value.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/components?businessentityid={businessEntityId}&sortcolumn={sortColumn}&sortorder={sortOrder}&pagenumber={pageNumber}&pagesize={pageSize}&search={search}&fulldetail={fullDetail}&includealldescendants={includeAllDescendants}&deviceStatusOnly={deviceStatusOnly}")]
        List<Component> GetComponents(string businessEntityId, string sortColumn, string sortOrder, string pageNumber, string pageSize, string search, bool fullDetail = false, bool includeAllDescendants = false, bool deviceStatusOnly = false);

        /// <summary>
        /// includeSchedulingData is split the same way as in GetComponents: the C# default applies
        /// to direct calls, the query value over HTTP.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components?includeSchedulingData={includeSchedulingData}")]
        List<Component> GetComponentsByMachinePermanentId(string businessEntityId, string machinePermanentId, bool includeSchedulingData = false);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components/{componentPermanentId}?includeSchedulingData={includeSchedulingData}")]
        Component GetComponent(string businessEntityId, string machinePermanentId, string componentPermanentId, bool includeSchedulingData = false);

        /// <summary>
        /// Addresses a component by componentId with no machine segment, unlike GetComponent, which
        /// needs both machine and component permanent ids.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/components/{componentId}")]
        Component GetComponentById(string businessEntityId, string componentId);

        /// <summary>
        /// The machine permanent id in the path places the new component, and the component itself
        /// is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components")]
        Component InsertComponent(string businessEntityId, string machinePermanentId, Component component);

        /// <summary>
        /// This PUT and the PATCH below share the path shape but name the last variable componentId
        /// and componentPermanentId. The verb selects the operation, and the variable name only
        /// decides which parameter receives the segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components/{componentId}")]
        Component UpdateComponent(string businessEntityId, string machinePermanentId, string componentId, Component component);

        [OperationContract]
        [WebInvoke(Method = "PATCH", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components/{componentPermanentId}")]
        Component PatchComponent(string businessEntityId, string machinePermanentId, string componentPermanentId, Component component);

        /// <summary>
        /// Uses the same path as PATCH and addresses the component by permanent id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/components/{componentPermanentId}")]
        void DeleteComponent(string businessEntityId, string machinePermanentId, string componentPermanentId);

        #endregion

        #region "Component Serial Slot Assignments"

        /// <summary>
        /// Serial slot assignment routes are top-level and keyed only by their own id, with no
        /// business entity in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentserialslots/{componentSerialSlotAssignmentId}")]
        ComponentSerialSlotAssignment GetComponentSerialSlotAssignment(string componentSerialSlotAssignmentId);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/componentserialslots")]
        ComponentSerialSlotAssignment InsertComponentSerialSlotAssignment(ComponentSerialSlotAssignment componentSerialSlotAssignment);

        /// <summary>
        /// The id comes from the path and the assignment from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/componentserialslots/{componentSerialSlotAssignmentId}")]
        ComponentSerialSlotAssignment UpdateComponentSerialSlotAssignment(string componentSerialSlotAssignmentId, ComponentSerialSlotAssignment componentSerialSlotAssignment);

        #endregion

        #region "Component Configurations"

        /// <summary>
        /// isApplied is read from the applied query value. The C# default covers only in-process
        /// callers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{beId}/machines/{machinePermanentId}/components/{componentPermanentId}/componentconfigs?applied={isApplied}")]
        List<ComponentConfig> GetComponentConfigs(string beId, string machinePermanentId, string componentPermanentId, bool isApplied = false);

        /// <summary>
        /// The template writes {beid} in lowercase while the parameter is beId. UriTemplate
        /// variable names are case-insensitive, so the value still binds.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{beid}/machines/{machinePermanentId}/components/{componentPermanentId}/componentconfigs/{revisionId}")]
        ComponentConfig GetComponentConfigByRevisionId(string beId, string machinePermanentId, string componentPermanentId, string revisionId);

        /// <summary>
        /// componentType is an int bound from the query string, so a non-numeric value fails
        /// conversion before reaching the service. componentVersion stays a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentconfigschemas?componenttype={componentType}&componentversion={componentVersion}")]
        ComponentConfigSchema GetComponentConfigSchema(int componentType, string componentVersion);

        /// <summary>
        /// Looks up a schema by its own id alone, without the type and version pair.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentconfigschemas/{componentSchemaId}")]
        ComponentConfigSchema GetComponentConfigSchemaBySchemaId(string componentSchemaId);

        /// <summary>
        /// Takes the same componentType and componentVersion query pair as GetComponentConfigSchema
        /// but returns a ComponentSchemaMapping.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/componentschemamappings?componenttype={componentType}&componentversion={componentVersion}")]
        ComponentSchemaMapping GetComponentSchemaMapping(int componentType, string componentVersion);

        /// <summary>
        /// Carries both a body, config, and a forceOverwrite query flag. revisionId comes from the
        /// path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{beId}/machines/{machinePermanentId}/components/{componentPermanentId}/componentconfigs/{revisionId}?forceOverwrite={forceOverwrite}")]
        ComponentConfig UpdateComponentConfig(string beId, string machinePermanentId, string componentPermanentId, string revisionId, ComponentConfig config, bool forceOverwrite = false);

        #endregion

        #region "Installations"

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/installations")]
        List<Installation> GetInstallations(string businessEntityId);

        /// <summary>
        /// Both ids come from the path, and an Installation is returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/installations/{installationId}")]
        Installation GetInstallation(string businessEntityId, string installationId);

        /// <summary>
        /// Has no business entity in the path, only the verificationId query value. The content is
        /// returned as bytes, while the next route returns the Installation for the same query.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/installations/packagezip?verificationId={verificationId}")]
        ByteResponse GetInstallationPackageZipByVerificationId(string verificationId);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/installations?verificationId={verificationId}")]
        Installation GetInstallationByVerificationId(string verificationId);

        /// <summary>
        /// The installation to insert is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/installations")]
        Installation InsertInstallation(string businessEntityId, Installation installation);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/installations/{installationId}")]
        void DeleteInstallation(string businessEntityId, string installationId);

        #endregion

        #region "Keys"

        /// <summary>
        /// Takes no input at all: no business entity, no query and no body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/awsapikeys")]
        List<string> GetAwsApiKeyDecrypted();

        #endregion

        #region "Machines"

        /// <summary>
        /// Uses the capital-E businessEntities segment and the beId name, as do all machine routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessEntities/{beId}/machines")]
        List<Machine> GetMachines(string beId);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessEntities/{beId}/machines/{permanentId}")]
        Machine GetMachineByPermanentId(string beId, string permanentId);

        /// <summary>
        /// Has neither [OperationContract] nor WebInvoke, so WCF exposes no route for it. Its ids
        /// are ints, unlike the string path values of the HTTP operations.
        /// </summary>
        Machine GetMachineByDataStoreId(int beId, int id);

        /// <summary>
        /// machinePermanentIds is one query string, and the service defines how several ids are
        /// packed into it. The "" default serves only direct C# callers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessEntities/{beId}/machinestatus?machinePermanentIds={machinePermanentIds}")]
        List<MachineStatus> GetMachineStatusByBusinessEntity(string beId, string machinePermanentIds = "");

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessEntities/{beId}/deviceStatus")]
        List<DeviceStatus> GetDeviceStatusByBusinessEntity(string beId);

        /// <summary>
        /// The machine status route spells machineStatus in camel case. The list route above uses
        /// machinestatus, and the two differ by their trailing segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessEntities/{beId}/machineStatus/{machinePermanentId}")]
        MachineStatus GetMachineStatus(string beId, string machinePermanentId);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessEntities/{beId}/machines")]
        Machine InsertMachine(string beId, Machine machine);

        /// <summary>
        /// The permanent id comes from the path and the machine from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessEntities/{beId}/machines/{permanentId}")]
        Machine UpdateMachine(string beId, string permanentId, Machine machine);

        /// <summary>
        /// A PUT with no body: the source business entity, the machine and the destination business
        /// entity are all path segments.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessEntities/{beId}/machines/{permanentId}/move/{destinationBeId}")]
        Machine MoveMachineBE(string beId, string permanentId, string destinationBeId);

        /// <summary>
        /// Shares the path of the GET and PUT above and differs only by verb.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessEntities/{beId}/machines/{permanentId}")]
        void DeleteMachine(string beId, string permanentId);

        #endregion

        #region "Management"
        /// <summary>
        /// includeInactive has no C# default, but over HTTP it is still read from the query string
        /// and converted to bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/signingkeys?includeInactive={includeInactive}")]
        List<SigningKey> GetSigningKeys(bool includeInactive);

        /// <summary>
        /// Returns List&lt;SigningKey&gt;, the same element type as GetSigningKeys, from a separate
        /// masterkeys route that takes no parameters.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/masterkeys")]
        List<SigningKey> GetMasterKey();

        #endregion

        #region "Tasks"

        /// <summary>
        /// Takes the same queryJson body as QueryTasks on the same route with /csv appended, and
        /// returns a ByteResponse.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/tasks/query/csv")]
        ByteResponse ExportTasksByBeId(string businessEntityId, string queryJson);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/tasks/query")]
        List<Telsarel.Services.Welbetor.Libraries.Entities.TaskView> QueryTasks(string businessEntityId, string queryJson);

        /// <summary>
        /// startDate and endDate are raw query strings. WCF does no date parsing here, so the
        /// implementation decides their format.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/tasks?startDate={startDate}&endDate={endDate}")]
        List<Task> GetTasksByBusinessEntity(string businessEntityId, string startDate, string endDate);

        /// <summary>
        /// taskStatus is an int from the query string, so a non-numeric value fails WCF conversion.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/tasks?taskstatus={taskStatus}")]
        List<Task> GetTasks(string businessEntityId, string machinePermanentId, int taskStatus);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/tasks/{taskId}")]
        Task GetTask(string businessEntityId, string machinePermanentId, string taskId);

        /// <summary>
        /// The task is the body and is attached through the machine permanent id in the path.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/tasks")]
        Task InsertTask(string businessEntityId, string machinePermanentId, Task task);

        /// <summary>
        /// Bulk insert: the whole List&lt;Task&gt; is the body, and no machine id appears in the
        /// route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/businessentities/{businessEntityId}/tasksbulk")]
        List<Task> InsertTasks(string businessEntityId, List<Task> tasks);

        /// <summary>
        /// The task id comes from the path and the task from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/tasks/{taskId}")]
        Task UpdateTask(string businessEntityId, string machinePermanentId, string taskId, Task task);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "api/businessentities/{businessEntityId}/machines/{machinePermanentId}/tasks/{taskId}")]
        void DeleteTask(string businessEntityId, string machinePermanentId, string taskId);

        #endregion

        /// <summary>
        /// A top-level GET under pub. filename is a single path segment, so only files addressable
        /// by one segment can be requested.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/pub/{filename}")]
        ByteResponse GetFile(string filename);

        /// <summary>
        /// The * template matches any GET path. WCF prefers more specific templates, so only GET
        /// requests that no other route matches reach this operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "*")]
        void WildCardUriTemplate();
    }
}
