/*
 * Declares one abstract WCF service contract for reading and changing the security and
 * configuration records of a business-entity hierarchy, including applications, sessions,
 * organizations, merchants, users, groups, roles, permissions, tokens and settings. It also
 * declares operations that check access tokens and permissions against that hierarchy. Every
 * member is abstract, so a concrete subclass supplies all behaviour, and the class itself holds no
 * state. All members but two carry OperationContract with a ServiceFault fault contract, so WCF
 * clients can call them and receive typed faults. The contract itself imposes no call order.
 */
using Telsarel.Communication.Hosting;
using Telsarel.Libraries.Monitoring;
using System;
using System.Collections.Generic;

using System.ServiceModel;

using Telsarel.Fortress.Libraries.Entities.Security;

using Telsarel.Fortress.Libraries.Entities.Enumerations;
using BusinessEntityType = Telsarel.Fortress.Libraries.Entities.Security.BusinessEntityType;
using MerchantType = Telsarel.Fortress.Libraries.Entities.Security.MerchantType;
using OrganizationType = Telsarel.Fortress.Libraries.Entities.Security.OrganizationType;
using Permission = Telsarel.Fortress.Libraries.Entities.Security.Permission;
using TokenType = Telsarel.Fortress.Libraries.Entities.Security.TokenType;

using Telsarel.Libraries.Collections;
using System.Runtime.CompilerServices;
using System.Web;

namespace Telsarel.Fortress.Libraries.Contracts
{
    /// <summary>
    /// ServiceContract sits on an abstract class, so WCF builds the contract from this class's
    /// methods marked OperationContract. A method without that attribute is left off the endpoint,
    /// even though a subclass must still implement it.
    /// </summary>
    [ServiceContract]
    public abstract class FortressDataAccess
    {
        #region AppRecord

        /// <summary>
        /// The three AppRecord lookups differ only in their key: a domain, a full domain, or a
        /// business entity id. Each returns a List, so one key may match several records.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<AppRecord> retrieveAppRecordsByDomain(string domain);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<AppRecord> retrieveAppRecordsByFullDomain(string fullDomain);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<AppRecord> retrieveAppRecordsByBusinessEntityId(int businessEntityId);

        /// <summary>
        /// WCF serializes arguments by value, so changes the service makes to the passed AppRecord
        /// never reach the caller. A caller should keep the returned instance instead. The same
        /// holds for every insert and update below that returns its entity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract AppRecord insertAppRecord(AppRecord appRecord);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract AppRecord updateAppRecord(AppRecord appRecord);

        /// <summary>
        /// Under the DataContractSerializer, parameter names become element names in the message.
        /// Renaming Id here, or any other parameter, changes the wire shape that existing clients
        /// send.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteAppRecord(int Id);

        #endregion

        #region BusinessEntityTheme
        /// <summary>
        /// Both theme lookups take the same pair of ids and return one BusinessEntityTheme. They
        /// are separate operations, so callers choose between them by name alone.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityTheme retrieveBusinessEntityThemeProvisioned(int businessEntityId, int applicationGroupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityTheme retrieveBusinessEntityThemeByBEAndApplicationGroupId(int businessEntityId, int applicationGroupId);

        /// <summary>
        /// A single setting is addressed by four parts: business entity id, application group id,
        /// setting group and setting name. The AllApplicationGroups variant drops the group id and
        /// returns a List instead of one item.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntitySettings retrieveBusinessEntitySettings(int businessEntityId, int applicationGroupId, string settingGroup, string settingName);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntitySettings> retrieveBusinessEntitySettingsAllApplicationGroups(int businessEntityId, string settingGroup, string settingName);

        /// <summary>
        /// Beyond the four-part key, settings can be fetched by numeric Id or, in the next
        /// operation, by a string version key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntitySettings retrieveBusinessEntitySettingsById(int Id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntitySettings retrieveBusinessEntitySettingsByVersionKey(string versionKey);

        /// <summary>
        /// The template type crosses the wire as an enum from the email library. The
        /// DataContractSerializer writes enum members by name, so both sides need a copy of the
        /// enum that knows the value sent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract string GetEmailSettingsTemplate(Telsarel.Libraries.Email.EmailTemplateType emailTemplateType, int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityTheme retrieveBusinessEntityThemeById(int businessEntityThemeId);

        /// <summary>
        /// The parameter shares its name with its type, BusinessEntityTheme. C# resolves each use
        /// by context, so implementations can still refer to the type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityTheme insertBusinessEntityTheme(BusinessEntityTheme BusinessEntityTheme);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntitySettings insertBusinessEntitySettings(BusinessEntitySettings businessEntitySettings);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityTheme updateBusinessEntityTheme(BusinessEntityTheme BusinessEntityTheme);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntitySettings updateBusinessEntitySettings(BusinessEntitySettings businessEntitySetting);

        /// <summary>
        /// Settings have a delete operation here, while themes are only inserted and updated.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteBusinessEntitySettings(int Id);
        #endregion

        #region Application

        /// <summary>
        /// Applications can be listed in full or by application group. Among these operations they
        /// are never deleted.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Application> retrieveApplications();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Application> retrieveApplicationsByApplicationGroup(int applicationGroupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Application retrieveApplication(int applicationId);

        /// <summary>
        /// Maps an access token string straight to an Application, separate from the user lookup by
        /// access token further down.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Application retrieveApplicationForAccessToken(string accessToken);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Application insertApplication(Application application);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Application updateApplication(Application application);
        #endregion

        #region ApplicationGroup

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ApplicationGroup> retrieveApplicationGroups();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationGroup retrieveApplicationGroup(int applicationGroupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationGroup insertApplicationGroup(ApplicationGroup applicationGroup);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationGroup updateApplicationGroup(ApplicationGroup applicationGroup);

        #endregion

        #region ApplicationSession

        /// <summary>
        /// Application sessions can be looked up three ways: by their own id, by token, or by the
        /// pair of user session id and application id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession retrieveApplicationSession(int applicationSessionId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession retrieveApplicationSessionByToken(string token);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession retrieveApplicationSessionByUserSession(int userSessionId, int applicationId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession insertApplicationSession(ApplicationSession applicationSession);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession updateApplicationSession(ApplicationSession applicationSession);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteApplicationSession(int applicationSessionId);

        /// <summary>
        /// The false default for withMultipleSessionsSupport is inserted by the C# compiler only
        /// for callers that compile against this class. WSDL does not carry parameter defaults, so
        /// callers using a generated proxy pass the flag explicitly.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ApplicationSession exchangeApplicationSession(UserSession userSession, ApplicationSession applicationSession, bool withMultipleSessionsSupport = false);

        #endregion

        #region BusinessEntity

        /// <summary>
        /// Each tree operation takes one businessEntityId and returns a flat List. The variants
        /// differ by name, by element type (BusinessEntity or BusinessEntitySummary) and, for the
        /// Full…Tree pair, by the hasFullTree flag that defaults to false.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveOrganizationTree(int businessEntityId);

        /// <summary>
        /// The DataContractSerializer keeps the DateTime kind, marking Utc and Local values
        /// differently. The timestamp's Kind therefore reaches the implementation unchanged and
        /// affects how it compares times.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntityNode> retrieveBusinessEntitiesChangedSince(DateTime timestamp);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveOrganizationMerchantTree(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveFullOrganizationTree(int businessEntityId);

        /// <summary>
        /// The hasFullTree default, like every optional parameter in this class, applies only to
        /// direct C# callers and not to proxy clients.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveFullBusinessEntityTree(int businessEntityId, bool hasFullTree = false);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntitySummary> retrieveFullBusinessEntitySummaryTree(int businessEntityId, bool hasFullTree = false);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveBusinessEntities(int businessEntityId);

        /// <summary>
        /// Attribute order has no effect, so listing FaultContract before OperationContract here
        /// gives the same contract as elsewhere.
        /// </summary>
        [FaultContract(typeof(ServiceFault))]
        [OperationContract]
        public abstract List<BeChildParentPair> retrieveBusinessEntityAncestors(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntity retrieveBusinessEntity(int businessEntityId);

        /// <summary>
        /// Returns summaries rather than full entities, and only for the given entity's direct
        /// children.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntitySummary> retrieveImmediateChildrenEntities(int businessEntityId);


        /// <summary>
        /// BusinessEntityType resolves to the Security type through the alias at the top of the
        /// file, which takes precedence over names brought in by the plain using directives.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntityType> retrieveBusinessEntityTypes();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityType retrieveBusinessEntityType(int businessEntityTypeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityType insertBusinessEntityType(BusinessEntityType businessEntityType);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityType updateBusinessEntityType(BusinessEntityType businessEntityType);

        #endregion

        #region DbDatabase

        /// <summary>
        /// The operation names spell DB in capitals while the entity type is DbDatabase. WCF uses
        /// the method name as the operation name, so clients see retrieveDBDatabases.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<DbDatabase> retrieveDBDatabases();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbDatabase retrieveDBDatabase(int dbDatabaseId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbDatabase insertDBDatabase(DbDatabase dbDatabase);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbDatabase updateDBDatabase(DbDatabase dbDatabase);
        #endregion

        #region DbServer

        /// <summary>
        /// Database servers follow the same list, get, insert and update pattern as databases, with
        /// no delete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<DbServer> retrieveDBServers();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbServer retrieveDBServer(int dbServerId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbServer insertDBServer(DbServer dbServer);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract DbServer updateDBServer(DbServer dbServer);
        #endregion

        #region EphemeralUser

        /// <summary>
        /// Ephemeral users are created over the contract but, as with the next member, are changed
        /// outside it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract EphemeralUser insertEphemeralUser(EphemeralUser ephemeralUser);

        /// <summary>
        /// This method has neither OperationContract nor FaultContract, so it is not part of the
        /// WCF endpoint. Only code holding a concrete subclass instance can call it. A null
        /// isRevoked is the default and is a distinct value from false.
        /// </summary>
        public abstract EphemeralUser patchEphemeralUser(int ephemeralUserId, bool? isRevoked = null);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract EphemeralUser retrieveEphemeralUser(int ephemeralUserId, bool fullDetail = false);

        /// <summary>
        /// Defaults to null paging and reduced detail for direct callers. pagingParameters is a
        /// reference, so a proxy client may also send null explicitly.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<EphemeralUser> retrieveEphemeralUsers(int organizationId, PagingParameters pagingParameters = null, bool fullDetail = false);

        #endregion

        #region ExternalIntegrations

        /// <summary>
        /// Integrations are read-only and listed by integration type id. Their per-entity settings
        /// get full create, read, update and delete below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ExternalIntegration> retrieveExternalIntegrations(int integrationTypeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ExternalIntegrationSettings retrieveExternalIntegrationSetting(int id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ExternalIntegrationSettings> retrieveExternalIntegrationSettings(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ExternalIntegrationSettings insertExternalIntegrationSetting(ExternalIntegrationSettings externalIntegrationSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract ExternalIntegrationSettings updateExternalIntegrationSetting(ExternalIntegrationSettings externalIntegrationSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteExternalIntegrationSetting(int id);

        #endregion

        #region Group

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Group> retrieveGroups(int organizationId);

        /// <summary>
        /// roleIds is a single string rather than a collection, so several role ids must be packed
        /// into one string in whatever format the implementation parses.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Group> retrieveGroupsUserCanGrant(int organizationId, string roleIds);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Group retrieveGroup(int groupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Group insertGroup(Group group);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Group updateGroup(Group group);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteGroup(int groupId);


        /// <summary>
        /// The List&lt;int&gt; is serialized as an array, and a null list and an empty list reach
        /// the service as different values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<GroupMetadata> retrieveGroupMetadata(List<int> groupIds, int organizationId);
        #endregion

        #region GroupRole

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> retrieveGroupRoles(int groupId);

        /// <summary>
        /// Unlike deleteGroup, this delete returns a List&lt;Role&gt; in its reply instead of void.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> deleteGroupRole(GroupRole groupRole);

        #endregion

        #region Merchant

        /// <summary>
        /// Obsolete with a null message and false gives a warning without text to any code that
        /// calls this method directly. Because OperationContract is still present, the operation
        /// remains on the endpoint.
        /// </summary>
        [Obsolete(null, false)]
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ManageableMerchant> retrieveReportsMerchants(int userId);

        /// <summary>
        /// permissionKey and permissionLevel are two free strings here, in key-then-level order.
        /// The validate operations at the end of the class use the same order.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Merchant> retrieveMerchantsByUserPermission(int userId, string permissionKey,
            string permissionLevel);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Merchant retrieveMerchant(int merchantId);

        /// <summary>
        /// Returns a MerchantMidsRemaining value for a business entity, not for a single merchant
        /// id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract MerchantMidsRemaining retrieveMidsRemaining(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Merchant insertMerchant(Merchant merchant);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Merchant updateMerchant(Merchant merchant);

        /// <summary>
        /// canDeleteMerchant and deleteMerchant are separate operations. A caller that wants the
        /// check first issues them as two requests, in that order.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract bool canDeleteMerchant(int merchantId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteMerchant(int merchantId);

        #endregion

        #region MerchantType

        /// <summary>
        /// Merchant types follow the same read, insert and update pattern as the other type tables,
        /// with no delete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<MerchantType> retrieveMerchantTypes();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract MerchantType retrieveMerchantType(int merchantTypeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract MerchantType insertMerchantType(MerchantType merchantType);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract MerchantType updateMerchantType(MerchantType merchantType);

        #endregion

        #region ObjectRoleMapping

        /// <summary>
        /// Mappings are addressed by the pair of object type id and object id, and the delete
        /// operation uses that same pair. Inserts take a whole list and return a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ObjectRoleMapping> retrieveObjectRoleMapping(int objectTypeId, int objectId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<ObjectRoleMapping> insertObjectRoleMappings(List<ObjectRoleMapping> objectRoleMappings);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteObjectRoleMapping(int objectTypeId, int objectId);

        #endregion

        #region Organization

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Organization retrieveOrganization(int organizationId);

        /// <summary>
        /// retrieveRootOrganization starts from a business entity id, while
        /// retrieveTopLevelRootOrganization takes no argument at all.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Organization retrieveRootOrganization(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Organization retrieveTopLevelRootOrganization();


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Organization insertOrganization(Organization organization);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Organization updateOrganization(Organization organization);


        /// <summary>
        /// As with merchants, the deletability check and the delete are two independent calls.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract bool canDeleteOrganization(int organizationId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteOrganization(int organizationId);

        #endregion

        #region OrganizationType
        /// <summary>
        /// Uses the Security OrganizationType through the alias declared at the top of the file.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<OrganizationType> retrieveOrganizationTypes();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract OrganizationType retrieveOrganizationType(int organizationTypeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract OrganizationType insertOrganizationType(OrganizationType organizationType);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract OrganizationType updateOrganizationType(OrganizationType organizationType);
        #endregion

        #region PasswordHistory

        /// <summary>
        /// Password history is append-only through this contract: it can be listed per user and
        /// inserted, with no update or delete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<PasswordHistory> retrievePasswordHistory(int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract PasswordHistory insertPasswordHistory(PasswordHistory passwordHistory);

        #endregion

        #region Permission

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Permission> retrievePermissions();

        /// <summary>
        /// The order here is level, then key, which is the reverse of every other operation taking
        /// both strings. Both are strings, so swapped arguments still compile.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> retrievePermissionRoles(string permissionLevel, string permissionKey);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Permission retrievePermission(int permissionId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Permission insertPermission(Permission permission);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Permission updatePermission(Permission permission);

        #endregion

        #region Role

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> retrieveRoles(int organizationId);

        /// <summary>
        /// Roles can be listed per organization or per object type id, the same id kind used by
        /// ObjectRoleMapping.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> retrieveRolesByObjectType(int objectTypeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Role retrieveRole(int roleId);

        /// <summary>
        /// Takes an int[] and answers with one bool for the whole array. Over WCF a null array and
        /// an empty array arrive as different values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract bool allowsEphemeral(int[] roleIds);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Role insertRole(Role role);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Role updateRole(Role role);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteRole(int roleId);


        /// <summary>
        /// The count is scoped to both a role and an organization, and comes back as a plain int.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract int retrieveRoleUserCount(int roleId, int organizationId);

        #endregion

        #region RolePermission

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RolePermission> retrieveRolePermissions(int roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract RolePermission retrieveRolePermission(int roleId, int permissionId);

        /// <summary>
        /// Takes RolePermission items but returns EffectivePermission items, a different type from
        /// the input.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<EffectivePermission> updateRolePermissions(List<RolePermission> rolePermissions);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<EffectivePermission> retrieveRoleEffectivePermissions(int roleId);

        #endregion

        #region PMS

        /// <summary>
        /// PMS entries are only listed. Their per-entity links and settings are managed in the next
        /// two regions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<PMS> retrievePMSes();

        #endregion

        #region BusinessEntityPMS

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntityPMS> retrieveBusinessEntityPMSes(int organizationId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMS retrieveBusinessEntityPMS(int id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMS insertBusinessEntityPMS(BusinessEntityPMS businessEntityPMS);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMS updateBusinessEntityPMS(BusinessEntityPMS businessEntityPMS);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteBusinessEntityPMS(int id);

        #endregion

        #region BusinessEntityPMSSettings

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMSSettings retrieveBusinessEntityPMSSetting(int id);

        /// <summary>
        /// This name uses Pms while its neighbours use PMS, and operation names are case-sensitive,
        /// so clients must call it with exactly this casing. It is keyed by merchantId rather than
        /// by an id of the setting itself.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntityPMSSettings> retrieveBusinessEntityPmsSettings(int merchantId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMSSettings insertBusinessEntityPMSSetting(
            BusinessEntityPMSSettings businessEntityPMSSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract BusinessEntityPMSSettings updateBusinessEntityPMSSetting(BusinessEntityPMSSettings businessEntityPMSSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteBusinessEntityPMSSetting(int id);

        #endregion

        #region Currencies

        /// <summary>
        /// Currencies are keyed by a string code. They can be read and inserted but not updated or
        /// deleted here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Currency retrieveCurrency(string currencyCode);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Currency> retrieveCurrencies();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Currency insertCurrency(Currency currency);
        #endregion

        #region Token

        /// <summary>
        /// A token is addressed by the same business entity and application group pair as themes.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Token retrieveToken(int businessEntityId, int applicationGroupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Token insertToken(Token token);

        /// <summary>
        /// rollbackToken takes a Token and returns one, following the same argument-and-reply
        /// pattern as insert.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Token rollbackToken(Token token);

        #endregion

        #region TokenType

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<TokenType> retrieveTokenTypes();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract TokenType retrieveTokenType(int tokenTypeId);

        /// <summary>
        /// Token types can be fetched by numeric id or by string name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract TokenType retrieveTokenTypeByName(string name);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract TokenType insertTokenType(TokenType tokenType);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract TokenType updateTokenType(TokenType tokenType);

        #endregion

        #region User

        /// <summary>
        /// paging and search both default to null for direct callers. userType comes from the
        /// enumerations namespace and is serialized by member name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<User> retrieveUsers(int organizationId, UserType userType, PagingParameters pagingParameters = null, string search = null);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User retrieveUser(int userId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User retrieveUserByUsername(string username);

        /// <summary>
        /// The operation name retrieveUserByeMail is what clients call, casing included.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User retrieveUserByeMail(string email);


        /// <summary>
        /// Resolves a user from an access token. The Validation region below adds an expiry window
        /// to the same kind of lookup.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User retrieveUserFromAccessToken(string accessToken);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Merchant> retrieveUserMerchants(int userId);

        /// <summary>
        /// Here userHasFullOrgTree must always be passed, while retrieveUserEffectiveRoles lets it
        /// default to false.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<EffectivePermission> retrieveUserEffectivePermissions(int userId, bool userHasFullOrgTree);

        /// <summary>
        /// Callers compiling against this get a warning pointing to GetPermissionMasks. The
        /// replacement takes only userType and userId and drops the userHasFullOrgTree flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        [Obsolete("This method is obsolete. Use GetPermissionMasks instead.", false)]
        public abstract List<PermissionMask> retrievePermissionMasks_Deprecated(UserType userType, int userId, bool userHasFullOrgTree = false);

        /// <summary>
        /// PascalCase here, unlike its camelCase neighbours. The operation name on the wire is
        /// exactly GetPermissionMasks.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<PermissionMask> GetPermissionMasks(UserType userType, int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<UserEffectiveRole> retrieveUserEffectiveRoles(int userId, bool userHasFullOrgTree = false);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User insertUser(User user);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User updateUser(User user);


        /// <summary>
        /// Group membership is edited from both sides. The next three calls return users, and the
        /// three after them return groups, while both sets take UserGroup items.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<User> retrieveGroupUsers(int groupId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<User> insertGroupUsers(List<UserGroup> userGroups);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<User> deleteGroupUser(UserGroup userGroup);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Group> retrieveUserGroups(int userId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Group> insertUserGroups(List<UserGroup> userGroups);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Group> deleteUserGroup(UserGroup userGroup);


        /// <summary>
        /// User role assignments tied to business entities can be read by user, by role or by
        /// business entity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> retrieveUserRoleBusinessEntitiesByUser(int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> retrieveUserRoleBusinessEntitiesByRole(int roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> retrieveUserRoleBusinessEntitiesByBusinessEntity(int businessEntityId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> insertUserRoleBusinessEntities(
            List<RoleBusinessEntity> userRoleBusinessEntities);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> deleteUserRoleBusinessEntity(RoleBusinessEntity userRoleBusinessEntity);


        /// <summary>
        /// Removes a role from a user by the user and role pair alone, with no business entity
        /// given.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<RoleBusinessEntity> deleteUserRole(int userId, int roleId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<GroupRoleBusinessEntity> retrieveGroupRoleBusinessEntitiesByGroup(int groupId);

        /// <summary>
        /// Group grants take the acting userId alongside the list of grants. The delete below is
        /// keyed by group and role.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<GroupRoleBusinessEntity> insertGroupRoleBusinessEntities(int userId, List<GroupRoleBusinessEntity> groupRoleBusinessEntities);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteGroupRoleBusinessEntity(int groupId, int roleId);

        #endregion

        #region UserSession

        /// <summary>
        /// User sessions can be looked up by session id, as the active session of a user, or by
        /// session token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract UserSession retrieveUserSession(int userSessionId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract UserSession retrieveUserSessionActive(int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract UserSession retrieveUserSessionBySessionToken(string sessionToken);

        /// <summary>
        /// userId is a string here, unlike the int user ids elsewhere. The ephemeral variant
        /// defaults its userType to UserType.Ephemeral for direct callers.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<UserSession> retrieveUserSessionsByUserId(string userId, UserType userType);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<UserSession> retrieveUserSessionsByEphemeralUserId(string ephemeralUserId, UserType userType = UserType.Ephemeral);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract UserSession insertUserSession(UserSession userSession);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract UserSession updateUserSession(UserSession userSession);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteUserSession(int userSessionId);

        #endregion

        #region Vt4Settings

        /// <summary>
        /// Vt4 settings are keyed by merchantId. The insert and update parameters are named
        /// vt4SettingsHelper but are typed Vt4Settings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4Settings retrieveVt4Settings(int merchantId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4Settings insertVt4Settings(Vt4Settings vt4SettingsHelper);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4Settings updateVt4Settings(Vt4Settings vt4SettingsHelper);

        #endregion

        #region Vt4RefundReason

        /// <summary>
        /// Refund reasons can be listed per business entity and deleted either one at a time by id
        /// or all together by business entity id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Vt4RefundReason> retrieveAllVt4RefundReasons(int businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4RefundReason retrieveVt4RefundReasonById(int id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4RefundReason insertVt4RefundReason(Vt4RefundReason vt4RefundReason);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract Vt4RefundReason updateVt4RefundReason(Vt4RefundReason vt4RefundReason);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteVt4RefundReason(int id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void deleteVt4RefundReasonByBusinessEntityId(int businessEntityId);


        #endregion

        #region Monitoring

        /// <summary>
        /// Has no OperationContract, so health status is available only to in-process code holding
        /// a concrete instance and not to WCF clients.
        /// </summary>
        public abstract ServiceStatus getLocalHealthStatus();


        #endregion

        #region Shortcut

        #region Validation

        /// <summary>
        /// Standard users present a string token, while ephemeral users present a Guid. Each call
        /// supplies its own expireMinutes instead of relying on a shared setting.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User validateStandardUserAccessToken(string accessToken, int expireMinutes);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract EphemeralUser validateEphemeralUserAccessToken(Guid accessToken, int expireMinutes);

        /// <summary>
        /// The merchant variants add a merchant id, and the next one also adds the key and level
        /// strings, so one call checks token, merchant and permission together.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User validateAccessTokenToMerchant(string accessToken, int merchantId, int expireMinutes);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract User validateAccessTokenToMerchantPermission(string accessToken, int merchantId, string permissionKey, string permissionLevel, int expireMinutes);

        #endregion

        #region Extend

        /// <summary>
        /// Returns nothing, so a caller learns of a failure only through a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract void extendAccess(string accessToken);

        #endregion

        #region Standard User

        /// <summary>
        /// The standard-user checks return the matching business entities as a List. Only the
        /// business-entity variant lets userHasFullOrgTree and isPermissionExplicit default to
        /// false, while the organization and merchant variants require the flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateStandardUserBusinessEntityPermission(int userId, int businessEntityId, string permissionKey, string permissionLevel, bool userHasFullOrgTree = false, bool isPermissionExplicit = false);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateStandardUserOrganizationPermission(int userId, int organizationId, string permissionKey, string permissionLevel, bool userHasFullOrgTree);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateStandardUserMerchantPermission(int userId, int merchantId, string permissionKey, string permissionLevel, bool userHasFullOrgTree);

        #endregion

        #region Ephemeral User

        /// <summary>
        /// Mirrors the standard-user checks parameter for parameter, including the defaults, but
        /// for ephemeral user ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateEphemeralUserBusinessEntityPermission(int userId, int businessEntityId, string permissionKey, string permissionLevel, bool userHasFullOrgTree = false, bool isPermissionExplicit = false);
        
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateEphemeralUserOrganizationPermission(int userId, int organizationId, string permissionKey, string permissionLevel, bool userHasFullOrgTree);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> validateEphemeralUserMerchantPermission(int userId, int merchantId, string permissionKey, string permissionLevel, bool userHasFullOrgTree);

        #endregion

        #region Grant

        /// <summary>
        /// Grant lookups list the roles a user can grant, then the business entities where the user
        /// can grant a given role.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<Role> retrieveRolesUserCanGrant(int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        public abstract List<BusinessEntity> retrieveBusinessEntitiesUserCanGrantByRole(int userId, int roleId);

        #endregion

        #endregion
    }
}
