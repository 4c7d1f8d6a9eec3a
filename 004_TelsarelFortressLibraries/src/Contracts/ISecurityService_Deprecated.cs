/*
 * Declares a WCF service contract of security and configuration operations: app records, single
 * sign-on themes and settings, email templates, business-entity settings, external integrations,
 * organizations, merchants, groups, roles, users, tokens and currencies. Most operations take a
 * string access token as their first argument and return entity types from the Fortress entity
 * namespaces, but several take none, such as retrieveUser, retrieveApplications, insertToken,
 * retrieveToken and the VT4 settings calls. Every operation declares ServiceFault as its typed
 * fault, so clients can catch FaultException<ServiceFault> for it. The three using aliases bind
 * MerchantType, OrganizationType and Permission to the Security entity namespace ahead of any
 * same-named type from the namespace imports. The interface and several operations carry Obsolete
 * attributes without the error flag, so referencing code compiles with warnings.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using Telsarel.Communication.Hosting;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Email;
using Telsarel.Fortress.Libraries.Entities.Sso;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using MerchantType = Telsarel.Fortress.Libraries.Entities.Security.MerchantType;
using OrganizationType = Telsarel.Fortress.Libraries.Entities.Security.OrganizationType;
using Permission = Telsarel.Fortress.Libraries.Entities.Security.Permission;
using Telsarel.Libraries.Collections;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Fortress.Libraries.Entities;

namespace Telsarel.Fortress.Libraries.Contracts
{
    /// <summary>
    /// Operation names default to the method names, and parameter names become the message element
    /// names, so renaming either changes what existing clients send and expect. No operation sets
    /// IsOneWay, so each one, the void ones included, is request-reply and a failure reaches the
    /// caller as a fault. The regions below only group members in the editor and don't affect the
    /// contract.
    /// </summary>
    [ServiceContract]
    [Obsolete("This interface is obsolete. Use ISecurityService instead.")]
    public interface ISecurityService_Deprecated
    {
        #region AppRecord

        /// <summary>
        /// Filters by both a business-entity id and an application-group id and returns a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<AppRecord> retrieveAppRecordsByBusinessEntityIdAndApplicationGroupId(String accessToken, Int32 businessEntityId, Int32 applicationGroupId);

        /// <summary>
        /// Looks records up by a domain string instead of a business-entity id, still scoped by
        /// application group. The result is a list, so more than one record can come back for a
        /// domain.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<AppRecord> retrieveAppRecordsByDomain(String accessToken, String domain, Int32 applicationGroupId);

        /// <summary>
        /// The argument crosses the wire as a serialized copy, so values the service sets are only
        /// seen in the returned AppRecord, not in the caller's object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        AppRecord insertAppRecord(String accessToken, AppRecord appRecord);

        /// <summary>
        /// As with insertAppRecord, callers should keep the returned AppRecord rather than the
        /// instance they passed in.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        AppRecord updateAppRecord(String accessToken, AppRecord appRecord);

        #endregion AppRecord

        #region SingleSignOn

        #region Business Entity Themes

        /// <summary>
        /// Takes the same two ids as retrieveBusinessEntityThemeByBEAndApplicationGroupId but
        /// returns a single theme instead of a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityTheme retrieveBusinessEntityThemeProvisioned(String accessToken, Int32 businessEntityId, Int32 applicationGroupId);

        /// <summary>
        /// Returns every matching theme as a list for the entity and application group pair.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntityTheme> retrieveBusinessEntityThemeByBEAndApplicationGroupId(String accessToken, Int32 businessEntityId, Int32 applicationGroupId);

        /// <summary>
        /// Keyed by the theme's own id, with no business-entity or group scope in the signature.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityTheme retrieveBusinessEntityThemeById(String accessToken, Int32 businessEntityThemeId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityTheme insertBusinessEntityTheme(String accessToken, BusinessEntityTheme businessEntityTheme);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityTheme updateBusinessEntityTheme(String accessToken, BusinessEntityTheme businessEntityTheme);

        #endregion


        #region Email

        /// <summary>
        /// Returns a string array rather than a List and is keyed by business entity and the
        /// EmailTemplateType enum only, with no application group.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        String[] GetEmailSettingsTemplates(String accessToken, int businessEntityId, EmailTemplateType emailTemplateType);

        /// <summary>
        /// The two strings come back as Item1 and Item2 of a Tuple, which carry no names of their
        /// own, so callers rely on position. Unlike GetEmailSettingsTemplates, this call is also
        /// scoped by application group.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Tuple<string, string> GetEmailTemplateAndSettings(string accessToken, int businessEntityId, int applicationGroupId, EmailTemplateType emailTemplateType);

        /// <summary>
        /// Takes a caller-supplied defaultEmail alongside the entity and group ids and returns a
        /// single address string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        String GetSendFromEmail(String accessToken, int businessEntityId, Int32 applicationGroupId, String defaultEmail);

        #endregion


        #region Single Signon Settings

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<SingleSignOnGeneralSettings> retrieveSingleSignOnGeneralSettingsByBEAndApplicationGroupId(String accessToken, Int32 businessEntityId, Int32 applicationGroupId);

        /// <summary>
        /// getDefault is a C# optional parameter, so its false default is compiled into the caller.
        /// Clients built from service metadata rather than this interface don't get it and pass the
        /// value explicitly.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<SingleSignOnPages> retrieveSingleSignOnPages(String accessToken, Int32 businessEntityId, PageType pageTypeId, Boolean getDefault = false);

        /// <summary>
        /// Adds an application group and a PanelType to the lookup that retrieveSingleSignOnPages
        /// does, with the same optional getDefault flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<SingleSignOnPages> retrieveDefaultSingleSignOnPages(String accessToken, Int32 businessEntityId, Int32 applicationGroupId, PageType pageTypeId, PanelType panelTypeId, Boolean getDefault = false);

        /// <summary>
        /// The parameter name is the element name clients send, so it has to stay exactly as
        /// written for existing callers to keep matching.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        SingleSignOnGeneralSettings insertSingleSignOnGeneralSettings(String accessToken, SingleSignOnGeneralSettings singleSignOnGerGeneralSettings);

        /// <summary>
        /// Takes businessEntityId separately from the SingleSignOnPages object, whereas the
        /// general-settings insert takes the object alone.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        SingleSignOnPages insertSingleSignOnPages(String accessToken, Int32 businessEntityId, SingleSignOnPages singleSignOnPages);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        SingleSignOnGeneralSettings updateSingleSignOnGeneralSettings(String accessToken, SingleSignOnGeneralSettings singleSignOnGeneralSettings);

        /// <summary>
        /// Mirrors insertSingleSignOnPages: the business-entity id travels beside the pages object
        /// rather than only inside it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        SingleSignOnPages updateSingleSignOnPages(String accessToken, Int32 businessEntityId, SingleSignOnPages singleSignOnPages);

        #endregion Single Signon Settings

        #endregion SingleSignOn

        #region BusinessEntity
        
        /// <summary>
        /// Selects one settings record by four keys: entity, application group, settings group and
        /// settings name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntitySettings GetBusinessEntitySettings(String accessToken, Int32 businessEntityId, Int32 applicationGroupId, String settingsGroup, String settingsName);

        /// <summary>
        /// Same lookup as GetBusinessEntitySettings without the application-group key, so the
        /// result is a list that can span application groups.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntitySettings> GetBusinessEntitySettingsAllApplicationGroups(String accessToken, Int32 businessEntityId, String settingsGroup, String settingsName);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntitySettings InsertBusinessEntitySettings(String accessToken, BusinessEntitySettings businessEntitySettings);
        
        /// <summary>
        /// The template type is a raw Int32 here, while GetEmailSettingsTemplates and
        /// GetEmailTemplateAndSettings take the EmailTemplateType enum. getDefault is optional and
        /// false when the caller omits it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        EmailTemplate retrieveEmailTemplate(String accessToken, Int32 businessEntityId, Int32 applicationGroupId, Int32 emailTemplateTypeId, Boolean getDefault = false);

        /// <summary>
        /// Insert takes the entity and application-group ids beside the template, while
        /// updateEmailTemplate takes the template alone.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        EmailTemplate insertEmailTemplate(String accessToken, Int32 businessEntityId, Int32 applicationGroupId, EmailTemplate emailTemplate);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        EmailTemplate updateEmailTemplate(String accessToken, EmailTemplate emailTemplate);

        /// <summary>
        /// The single key is named Id with a capital letter, and that name is the element on the
        /// wire.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteEmailTemplate(String accessToken, Int32 Id);

        #endregion BusinessEntity

        #region Retrieval

        /// <summary>
        /// Marked obsolete in favour of GetBusinessEntity. Without the error flag, existing callers
        /// still compile, with a warning.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        [Obsolete("This method is obsolete. Use GetBusinessEntity instead.")]
        BusinessEntity retrieveBusinessEntityTree_Deprecated(String accessToken, Int32 id, Boolean fullTree);

        /// <summary>
        /// Returns bare merchant ids for a business entity, not Merchant objects.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Int32> retrieveBusinessEntityMerchantIds(String accessToken, Int32 businessEntityId);

        #endregion Retrieval

        #region BusinessEntity Grantable By User

        /// <summary>
        /// Scoped to one role, with the caller identified only through the access token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntity> retrieveBusinessEntitiesUserCanGrantForRole(String accessToken, Int32 roleId);

        #endregion BusinessEntity Grantable By User

        #region Retrieval

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntity> retrieveBusinessEntitiesByGroupId(String accessToken, Int32 groupId);

        #endregion Retrieval

        #region ExternalIntegration

        #region Retrieval

        /// <summary>
        /// Keyed by integration type only, with no business-entity argument.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<ExternalIntegration> retrieveExternalIntegrations(String accessToken, Int32 integrationTypeId);

        /// <summary>
        /// integrationTypeId defaults to 0 only for callers compiled against this interface.
        /// Clients built from metadata supply it themselves.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<ExternalIntegrationSettings> retrieveExternalIntegrationSettingsByBusinessEntityId(String accessToken, Int32 businessEntityId, Int32 integrationTypeId = 0);

        /// <summary>
        /// fullDetail is a nullable Boolean defaulting to true, so the type admits null as a third
        /// value besides true and false.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        ExternalIntegrationSettings retrieveExternalIntegrationSetting(String accessToken, Int32 id, Boolean? fullDetail = true);

        #endregion Retrieval

        #region CRUD

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        ExternalIntegrationSettings insertExternalIntegrationSetting(String accessToken, ExternalIntegrationSettings externalIntegrationSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        ExternalIntegrationSettings updateExternalIntegrationSetting(String accessToken, ExternalIntegrationSettings externalIntegrationSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteExternalIntegrationSetting(String accessToken, Int32 id);

        #endregion CRUD

        #endregion ExternalIntegration

        #region Organization

        #region Retrieval

        /// <summary>
        /// Returns a plain Int32 count for the organization rather than an entity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Int32 getMidsRemainingCount(String accessToken, Int32 organizationId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Organization retrieveOrganization(String accessToken, Int32 organizationId);

        #endregion Retrieval
        #region CRUD

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Organization insertOrganization(String accessToken, Organization organization);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Organization updateOrganization(String accessToken, Organization organization);

        /// <summary>
        /// Returns a Boolean, whereas deleteGroup, deleteRole and the other void deletes report
        /// problems only through faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean deleteOrganization(String accessToken, Int32 organizationId);

        #endregion CRUD

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<OrganizationType> retrieveOrganizationTypes(String accessToken);

        #endregion Organization

        #region Merchant

        #region Retrieval

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Merchant retrieveMerchant(String accessToken, Int32 merchantId);
        #endregion Retrieval

        #region CRUD

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Merchant insertMerchant(String accessToken, Merchant merchant);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Merchant updateMerchant(String accessToken, Merchant merchant);

        /// <summary>
        /// Like deleteOrganization, this delete returns a Boolean result instead of void.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean deleteMerchant(String accessToken, Int32 merchantId);

        #endregion CRUD

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<MerchantType> retrieveMerchantTypes(String accessToken);

        #endregion Merchant

        #region Group

        /// <summary>
        /// Void, so a failed delete surfaces to the caller only as a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteGroup(String accessToken, Int32 groupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Group insertGroup(String accessToken, Group group);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Group updateGroup(String accessToken, Group group);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Group retrieveGroupById(String accessToken, Int32 groupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Group> retrieveGroupsByBusinessEntityId(String accessToken, Int32 businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Group> retrieveGroupsGrantableByBusinessEntityId(String accessToken, Int32 businessEntityId);

        /// <summary>
        /// Returns the nested GroupRoleBusinessEntity form.
        /// retrieveGroupRoleBusinessEntitiesByGroupIdFlattened returns the flattened form for the
        /// same group id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<GroupRoleBusinessEntity> retrieveGroupRoleBusinessEntitiesByGroupId(String accessToken, Int32 groupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<GroupRoleBusinessEntityFlattened> retrieveGroupRoleBusinessEntitiesByGroupIdFlattened(String accessToken, Int32 groupId);

        /// <summary>
        /// Insert takes and returns the flattened type, not GroupRoleBusinessEntity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        GroupRoleBusinessEntityFlattened insertGroupRoleBusinessEntityModel(String accessToken, GroupRoleBusinessEntityFlattened groupRoleBusinessEntityModelFlattened);

        /// <summary>
        /// Removes by the group and role pair rather than by a row id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteGroupRoleBusinessEntity(String accessToken, Int32 groupId, Int32 roleId);

        #endregion Group

        #region ObjectRoleMapping

        #region Retrieval

        /// <summary>
        /// Mappings are addressed by an objectTypeId and objectId pair, and the same pair keys
        /// retrieveObjectRoles and deleteObjectRoleMappings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<ObjectRoleMapping> retrieveObjectRoleMapping(String accessToken, Int32 objectTypeId, Int32 objectId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> retrieveObjectRoles(String accessToken, Int32 objectTypeId, Int32 objectId);

        #endregion Retrieval

        #region CRUD

        /// <summary>
        /// Takes a list of mappings but returns Role objects, not the mappings that were inserted.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> insertObjectRoleMappings(String accessToken, List<ObjectRoleMapping> objectRoleMappings);

        /// <summary>
        /// Keyed by the object type and id alone, with no role id, while the insert takes
        /// individual mappings.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteObjectRoleMappings(String accessToken, Int32 objectTypeId, Int32 objectId);

        #endregion CRUD

        #endregion ObjectRoleMapping

        #region Role

        #region Retrieval

        /// <summary>
        /// The explicit false flag behaves like omitting it: callers get a compiler warning
        /// pointing to GetPermissions, not an error.
        /// </summary>
        [Obsolete("This method is obsolete. Use GetPermissions instead.", false)]
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Permission> retrievePermissions_Deprecated(String accessToken);

        /// <summary>
        /// Permission level and key are free strings here, the same pair used by
        /// validateAccessTokenToMerchantPermission and the validate permission calls below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> retrievePermissionRoles(String accessToken, String permissionLevel, String permissionKey);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteRole(String accessToken, Int32 roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Role insertRole(String accessToken, Role role);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<EffectivePermission> retrieveEffectivePermissionsByRoleId(String accessToken, Int32 roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<RolePermission> retrieveRolePermissionsByRoleId(String accessToken, Int32 roleId);

        /// <summary>
        /// Takes the full list of role permissions and returns EffectivePermission entries rather
        /// than echoing the RolePermission list it was given.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<EffectivePermission> setRolePermissions(String accessToken, Int32 roleId, List<RolePermission> rolePermissions);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Role updateRole(String accessToken, Role role);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Role retrieveRoleById(String accessToken, Int32 roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> retrieveRoles(String accessToken, Int32 organizationId);

        /// <summary>
        /// Takes only the access token, so the set of grantable roles depends on whoever the token
        /// identifies.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> retrieveRolesUserCanGrant(String accessToken);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Role> retrieveRolesByGroupId(String accessToken, Int32 groupId);

        #endregion Retrieval

        #endregion Role

        #region User

        #region Retrieval

        /// <summary>
        /// fullDetail is nullable with a default of true, like retrieveExternalIntegrationSetting.
        /// retrieveUsers takes a non-nullable fullDetail.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User retrieveUserById(String accessToken, Int32 userId, Boolean? fullDetail = true);

        /// <summary>
        /// Combines paging, a search string and the canGrant and fullDetail flags. userType falls
        /// back to UserType.Standard only for callers compiled against this interface.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<User> retrieveUsers(String accessToken, Int32 organizationId, PagingParameters pagingParameters, String search, Boolean canGrant, Boolean fullDetail, UserType userType = UserType.Standard);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<User> retrieveUsersByGroupId(String accessToken, Int32 groupId);

        #endregion Retrieval


        #region Security Token Service (STS) Membership Provider

        /// <summary>
        /// Takes only a user id with no access token, unlike retrieveUserById, which takes both.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User retrieveUser(Int32 userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<UserEffectiveRole> retrieveUserEffectiveRoles(String accessToken, Int32 userId);

        /// <summary>
        /// isExpiredPasswordAllowed is optional and false when omitted, so a caller has to pass
        /// true explicitly to accept an expired password.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User validateStandardUserAccessToken(String accessToken, Boolean isExpiredPasswordAllowed = false);

        /// <summary>
        /// This token is a Guid rather than a string and resolves to an EphemeralUser, while the
        /// standard-user calls take string tokens.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        EphemeralUser validateEphemeralUserAccessToken(Guid accessToken);

        /// <summary>
        /// Returns the IBaseUser interface, so the serializer can only send the result if the
        /// concrete user type behind it is known to it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        IBaseUser validateAnyUserAccessToken(String accessToken, Boolean isExpiredPasswordAllowed = false);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User validateAccessTokenToMerchant(String accessToken, Int32 merchantId);

        /// <summary>
        /// Extends validateAccessTokenToMerchant with a permission key and level, and returns the
        /// User rather than a Boolean.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User validateAccessTokenToMerchantPermission(String accessToken, Int32 merchantId, String permissionKey, String permissionLevel);

        /// <summary>
        /// Void and keyed only by the token string, so a failure reaches the caller only as a
        /// fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void extendAccess(String accessToken);

        /// <summary>
        /// Takes the token in string form and returns it as an AccessToken entity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        AccessToken getAccessTokenFromString(String accessToken);

        #endregion Security Token Service (STS) Membership Provider

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        ApplicationGroup retrieveApplicationGroupById(Int32 applicationGroupId);

        /// <summary>
        /// Obsolete in favour of GetApplicationGroups. It takes no arguments at all, not even an
        /// access token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        [Obsolete("This method is obsolete. Use GetApplicationGroups instead.", false)]
        List<ApplicationGroup> retrieveApplicationGroups_Deprecated();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User retrieveUserFromToken(String accessToken);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Application retrieveApplicationFromToken(String accessToken);

        /// <summary>
        /// These validate calls take a user id instead of a token and answer with a Boolean for one
        /// permission key and level.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean validateStandardUserOrganizationPermission(Int32 userId, Int32 organizationId, String permissionKey, String permissionLevel);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean validateEphemeralUserOrganizationPermission(Int32 userId, Int32 organizationId, String permissionKey, String permissionLevel);

        /// <summary>
        /// Merchant-scoped counterpart of validateStandardUserOrganizationPermission, with the same
        /// user-id and permission-string arguments.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean validateStandardUserMerchantPermission(Int32 userId, Int32 merchantId, String permissionKey, String permissionLevel);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntityPMS> retrieveBusinessEntityPMSesByBEId(String accessToken, Int32 businessEntityId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityPMS retrieveBusinessEntityPMS(String accessToken, Int32 id);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityPMSSettings retrieveBusinessEntityPMSSetting(String accessToken, Int32 id);

        /// <summary>
        /// Keyed by merchant id, while retrieveBusinessEntityPMSesByBEId is keyed by
        /// business-entity id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<BusinessEntityPMSSettings> retrieveBusinessEntityPMSSettingsByMerchantId(String accessToken, int merchantId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityPMSSettings insertBusinessEntityPMSSetting(String accessToken, BusinessEntityPMSSettings businessEntityPMSSetting);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        BusinessEntityPMSSettings updateBusinessEntityPMSSetting(String accessToken, BusinessEntityPMSSettings businessEntityPMSSetting);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteBusinessEntityPMSSetting(String accessToken, Int32 id);

        /// <summary>
        /// Application lookups here take no access token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Application retrieveApplicationById(Int32 applicationId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Application> retrieveApplications();

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Application> retrieveApplicationsByGroupId(Int32 applicationGroupId);


        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Merchant retrieveMerchantById(Int32 merchantId);

        /// <summary>
        /// Returns the merchants the token's user holds for the given permission key and level.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Merchant> retrieveMerchantsByUserPermission(String accessToken, String permissionKey, String permissionLevel);

        /// <summary>
        /// The user id is passed with the candidate username, and the answer is a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        bool verifyUsernameAvailable(String accessToken, Int32 userId, String username);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Boolean verifyEmailAddressAvailable(String accessToken, Int32 userId, String emailAddress);

        /// <summary>
        /// Returns a ValidateCreateOrg entity rather than a Boolean, checked against a parent
        /// business entity.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        ValidateCreateOrg verifyCreateOrganizationAdminEmail(String accessToken, Int32 parentBusinessEntityId, String email);

        /// <summary>
        /// Takes a list of business-entity ids for one user and role and returns a list of Int32
        /// values.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Int32> addRoleBusinessEntitiesToUser(String accessToken, Int32 userId, Int32 roleId, List<Int32> businessEntityIds);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Group> retrieveGroupsByUserId(string accessToken, int userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Int32> addGroupsToUser(String accessToken, Int32 userId, List<Int32> groupIds);

        /// <summary>
        /// Mirror of addGroupsToUser: one group and many user ids instead of one user and many
        /// group ids.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Int32> addUsersToGroup(String accessToken, Int32 groupId, List<Int32> users);

        /// <summary>
        /// Takes (groupId, userId), while deleteUserGroup takes (userId, groupId). Both are Int32,
        /// so swapped arguments still compile.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteGroupUser(String accessToken, Int32 groupId, Int32 userId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<RoleBusinessEntity> retrieveRoleBusinessEntitiesByUserId(String accessToken, int userId);

        /// <summary>
        /// Argument order is user first, then group, the reverse of deleteGroupUser.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteUserGroup(String accessToken, Int32 userId, Int32 groupId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void deleteUserRoleBusinessEntity(String accessToken, Int32 userId, Int32 roleId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User insertUser(String accessToken, User newUser);

        /// <summary>
        /// Unlike the other _Deprecated members, this one carries no Obsolete attribute, so callers
        /// get no compiler warning.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        User updateUser_Deprecated(String accessToken, User userToUpdate);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        UserManifest retrieveUserManifest(String accessToken);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<EffectivePermissionByUserReport> retrieveEffectivePermissionsByUserId(String accessToken, Int32 userId);

        /// <summary>
        /// Obsolete in favour of GetPermissionMasks, with a warning only.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        [Obsolete("This method is obsolete. Use GetPermissionMasks instead.", false)]
        List<PermissionMask> retrievePermissionMasks_Deprecated(String accessToken, Int32 userId);

        /// <summary>
        /// The three VT4 settings calls take no access token. This one is keyed by merchant id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Vt4Settings retrieveVT4Settings(Int32 merchantId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Vt4Settings insertVT4Settings(Vt4Settings vt4Settings);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Vt4Settings updateVT4Settings(Vt4Settings vt4Settings);

        #endregion User

        #region Token
        /// <summary>
        /// Takes no access token, while rollbackToken requires one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Token insertToken(Token token);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Token rollbackToken(String accessToken, Token token);

        /// <summary>
        /// A token is looked up by the merchant and application pair.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Token retrieveToken(Int32 merchantId, Int32 applicationId);
        #endregion Token

        #region Currency

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Currency retrieveCurrency(String accessToken, String currencyCode);

        /// <summary>
        /// Takes no access token, unlike retrieveCurrency, which takes one along with the currency
        /// code.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Currency> retrieveCurrencies();

        #endregion Currency

        /// <summary>
        /// Keyed by user id with no access token, unlike retrieveMerchantsByUserPermission, which
        /// resolves the user from a token and filters by permission.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        List<Merchant> retrieveUserMerchants(Int32 userId);
    }
}
