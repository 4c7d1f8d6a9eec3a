using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Types;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Communication.Hosting.Rest;

namespace Telsarel.Fortress.Libraries.Contracts
{
    [ServiceContract]
    public interface ISecurityService
    {
        #region * APPLICATION *

        /// <summary>
        /// Retrieves the applications that have been marked as IsActive = 1.
        /// The static Application Group identifier can be found in the Constants file (Constants.*_APPLICATION_GROUP_ID)
        /// </summary>
        /// <param name="accessToken">Access token required to query</param>
        /// <param name="applicationGroupId">String Application Group identifier</param>
        /// <returns>List of Application</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/applications" + 
                                                        "?accesstoken={accessToken}" +
                                                        "&applicationgroupid={applicationGroupId}")]
        
        List<Application> GetApplications(string accessToken, string applicationGroupId);

        /// <summary>
        /// Retrieves the specific application page by the application identifier
        /// </summary>
        /// <param name="applicationId">String Application identifier</param>
        /// <returns>Application object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/applications" + "/{applicationId}")]
        Application GetApplication(string applicationId);

        #endregion

        #region * APPLICATIONGROUP *

        /// <summary>
        /// Retrieves all application groups that has been marked as IsActive = 1 
        /// </summary>
        /// <returns>List of ApplicationGroup objects </returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/applicationgroups")]
        List<ApplicationGroup> GetApplicationGroups();

        /// <summary>
        /// Retrieves a specific application group that has been marked as IsActive = 1.
        /// The static Application Group identifier can be found in the Constants file (Constants.*_APPLICATION_GROUP_ID)
        /// </summary>
        /// <param name="applicationGroupId">String Application group identifier</param>
        /// <returns>ApplicationGroup</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/applicationgroups" + "/{applicationGroupId}")]
        ApplicationGroup GetApplicationGroup(string applicationGroupId);

        #endregion

        #region * BUSINESSENTITY *
        /// <summary>
        /// Retrieves a business entity that has been marked as IsActive = 1
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="fullTree">True - return the complete tree, False - return only the specific node</param>
        /// <returns>BusinessEntity object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                        "?fulltree={fulltree}")]
        BusinessEntity GetBusinessEntity(string businessEntityId, bool fullTree);
        
        /// <summary>
        /// Retrieves business entities that has been marked as IsActive = 1
        /// There is no permissions check.
        /// </summary>
        /// <param name="parentBusinessEntityId">Integer business entity parent identifier</param>
        /// <param name="includeChildren">String Y/N - to include children of the business entities</param>
        /// <param name="includeParent">String Y/N - to include parents of the business entities</param>
        /// <returns>List of BusinessEntitySummary business entity summary objects</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentitysummaries" +
                                                        "?parentBusinessEntityId={parentBusinessEntityId}" +
                                                        "&includeChildren={includeChildren}" +
                                                        "&includeParent={includeParent}")]
        List<BusinessEntitySummary> GetBusinessEntitySummaries(string parentBusinessEntityId, string includeChildren, string includeParent);

        /// <summary>
        /// This method should only be used for list of Business entity in rest services.
        /// As a side effect, it sets the IsAugmented
        /// field for the Business entity summaries.
        /// </summary>
        void CheckPermissionsForBusinessEntitySummaries();

        /// <summary>
        /// User object can be of any type: User or EphemeralUser.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="isExpiredPasswordAllowed"></param>
        /// <returns></returns>
        IBaseUser validateAnyUserAccessToken(String accessToken, bool isExpiredPasswordAllowed = false);

        /// <summary>
        /// Retrieves the specific business entity summary by identifier.
        /// A Business entity is omitted if any of its parent Business entity has their IsActive field set to 0.
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <returns>BusinessEntitySummary business entity object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentitysummaries" + "/{businessEntityId}")]
        BusinessEntitySummary GetBusinessEntitySummary(string businessEntityId);

        /// <summary>
        /// Check if the user has the specified permission for the specified Business entity.
        /// Also checks up to the top level Root Business entity.
        /// </summary>
        /// <param name="userType">The type of the user.</param>
        /// <param name="userId">Integer identifier of the user</param>
        /// <param name="businessEntityId">Integer identifier of the Business entity</param>
        /// <param name="permissionKey">String identifier of the permission</param>
        /// <param name="permissionLevel">Permission level string identifier</param>
        /// <returns>True - user has permission, False otherwise</returns>
        bool ValidateAnyUserBusinessEntityPermissionUpToTopLevelRoot(
            Telsarel.Fortress.Libraries.Entities.Enumerations.UserType userType, 
            int userId, int businessEntityId, string permissionKey, string permissionLevel);

        /// <summary>
        /// This method has no OperationContract, so it is reachable only in process. It is not
        /// exposed over the web.
        /// </summary>
        List<BusinessEntityNode> GetNodesChangedSince(DateTime timestamp);
        
        /// <summary>
        /// Provides a list of business entities that should be considered as ancestors 
        /// for a business entity with a given ID. Starting with the business entity node
        /// the ID points to, and concluding with the root node, the function walks through
        /// the tree of nodes.
        /// Unless underwent a migration (relocation of parental ties), a node will only 
        /// have a single ancestor.
        /// The nodes changes through a migration are considered to be the entire set of
        /// ancestors with regards to the nodes that they were moved from AND moved to.
        /// All the other nodes are single-case scenarios with only a single parent.
        /// </summary>
        /// <param name="businessEntityId">
        /// an identifier of a business entity of interest
        /// </param>
        /// <returns>a list of child-parent pairs of business entities</returns>
        List<Entities.Security.BeChildParentPair> GetBusinessEntityAncestors(
            string businessEntityId);
        #endregion

        #region * ORGANIZATION *

        /// <summary>
        /// Retrieves a specific organization by identifier
        /// </summary>
        /// <param name="organizationId">Integer Organization identifier</param>
        /// <returns>Organization object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/organizations" + "/{organizationId}")]
        Organization GetOrganization(string organizationId);
        #endregion

        #region * BUSINESSENTITYTHEME *

        /// <summary>
        /// Retrieves all business entity themes by business entity identifier for a specific application group
        /// </summary>
        /// <param name="applicationGroupId">String application group identifier</param>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="isProvisioned">boolean for isprovisioned that deterimines under what url theme will be stored.</param>
        /// <returns>List of BusinessEntityTheme objects</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities/{businessEntityId}/businessentitythemes" +
                                                        "?applicationgroupid={applicationGroupId}" +
                                                        "&isprovisioned={isProvisioned}")]
        List<BusinessEntityTheme> GetBusinessEntityThemes(string businessEntityId, string applicationGroupId, bool isProvisioned = false);

        #endregion

        #region * VERSIONKEY *

        /// <summary>
        /// Check if the provided version key exists
        /// </summary>
        /// <param name="versionKey">String version key</param>
        /// <returns>True - version key exists, False otherwise</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/isvalidversionkey" + "/{versionKey}")]
        bool IsValidVersionKey(string versionKey);

        #endregion
       
        #region * PASSWORD SETTINGS *

        /// <summary>
        /// Retrieves the same password settings for all nodes between the business entity and the root.
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <returns>List of PasswordSettings</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                                                "/passwordsettings")]
        List<PasswordSettings> GetPasswordSettings(string businessEntityId);

        /// <summary>
        /// Updates the passwordSettings for a BusinessEntity with some permission checks.
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="id">String primary key for the table</param>
        /// <param name="passwordSettings">Object needing to be updated in the SQL database</param>
        /// <returns>Updated object (if successful update) from the database</returns>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "/api/businessentities" + 
                                                            "/{businessEntityId}" +
                                                            "/passwordsettings" + 
                                                            "/{id}")]
        PasswordSettings UpdatePasswordSettings(string businessEntityId, string id, PasswordSettings passwordSettings);
        #endregion

        #region * BUSINESSENTITYSETTINGSCOPYREQUEST *

        /// <summary>
        /// Copies security settings via a new business entity provision flow
        /// </summary>
        /// <param name="businessEntityId">business entity identifier</param>
        /// <param name="businessEntitySettingsCopyRequest">The request object containing what settings to copy</param>
        /// <returns>True / False upon success / failure</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/api/businessentities" +
                                                                                "/{businessEntityId}" +
                                                                                "/businessentitysettingscopyrequests")]
        bool CreateBusinessEntitySettingsCopyRequest(string businessEntityId, BusinessEntitySettingsCopyRequest businessEntitySettingsCopyRequest);
        #endregion

        #region * USERPROFILE *
        /// <summary>
        /// Gets UserProfile record by user identifier
        /// </summary>
        /// <param name="userId">Integer user identifier</param>
        /// <returns>UserProfile object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/userprofiles" + "/{userId}")]
        UserProfile GetUserProfile(string userId);
 
        /// <summary>
        /// Updates an existing UserProfile
        /// </summary>
        /// <param name="userId">Integer user identifier</param>
        /// <param name="userProfile">UserProfile object from request body</param>
        /// <returns>UserProfile object with additional information1 and information2 from the database</returns>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "/api/userprofiles" + "/{userId}")]
        UserProfile PutUserProfile(string userId, UserProfile userProfile);
        #endregion

        #region * EPHEMERALUSER *
        /// <summary>
        /// POST creates the user under the business entity given in the path. The EphemeralUser
        /// body is the one parameter not bound from the URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                       "/ephemeralUsers")]
        EphemeralUser CreateEphemeralUser(string businessEntityId, EphemeralUser ephemeralUser);

        /// <summary>
        /// Retrieves a list of ephemeral users that can be sorted by the parameters provided 
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="sortColumn">The name of the column in the Database that the data will be sorted by default Id</param>
        /// <param name="sortOrder">The order that the requested data will be sorted. Options are "ASC" and "DESC" default to "ASC"</param>
        /// <param name="pageNumber">Where in the range of the returned results should the page of results start from</param>
        /// <param name="pageSize">How many (max) results to return</param>
        /// <param name="fullDetail">Determines if only shortened or full detail of the record are returned</param>
        /// <returns>List of EphemeralUser</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                                "/ephemeralUsers" +
                                                                "?sortcolumn={sortColumn}" +
                                                                "&sortorder={sortOrder}" +
                                                                "&pagenumber={pageNumber}" +
                                                                "&pagesize={pageSize}" +
                                                                "&fulldetail={fullDetail}")]
        List<EphemeralUser> GetEphemeralUsers(string businessEntityId, string sortColumn = null,
                                          string sortOrder = null, string pageNumber = null,
                                          string pageSize = null, bool fullDetail = false);

        
        /// <summary>
        /// Gets the EphemeralUser record that has been marked as IsActive = 1 by ephemeralUserId
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="ephemeralUserId">Integer unique user identifier</param>
        /// <param name="fullDetail">Determines if only shortened or full detail of the record are returned</param>
        /// <returns>EphemeralUser object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                                "/ephemeralUsers" + "/{ephemeralUserId}" + 
                                                                "?fullDetail={fullDetail}")]
        EphemeralUser GetEphemeralUser(string businessEntityId, string ephemeralUserId, bool fullDetail = false);
        
        /// <summary>
        /// Gets a list of user sessions by businessentityid and ephemeralUserId
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="ephemeralUserId">Integer ephemeral user identifier</param>
        /// <returns>List of UserSessions</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" + 
                                                        "/ephemeralUsers" + "/{ephemeralUserId}" +
                                                        "/sessiontokens")]
        List<UserSession> GetEphemeralUserSessions(string businessEntityId, string ephemeralUserId);
        #endregion

        #region * USER *
        /// <summary>
        /// Gets a list of user records sorted by the parameters provided 
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="sortColumn">String with the name of the column in the Database that the data will be sorted by default Id</param>
        /// <param name="sortOrder">String value for the order that the requested data will be sorted. Options are "ASC" and "DESC" default to "ASC"</param>
        /// <param name="pageNumber">String value for where in the range of the returned results should the page of results start from</param>
        /// <param name="pageSize">String number for How many (max) results to return</param>
        /// <param name="search">String to search users for on the username</param>
        /// <param name="canGrant">Boolean grant filter</param>
        /// <param name="fullDetail">Determines if only shortened or full detail of the record are returned</param>
        /// <param name="userType">The type of the user</param>
        /// <returns>List of User</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + 
                                                                    "/{businessEntityId}" +
                                                                    "/users" +
                                                                        "?sortcolumn={sortColumn}" +
                                                                        "&sortorder={sortOrder}" +
                                                                        "&pagenumber={pageNumber}" +
                                                                        "&pagesize={pageSize}" +
                                                                        "&search={search}" +
                                                                        "&cangrant={canGrant}" +
                                                                        "&fulldetail={fullDetail}" +
                                                                        "&usertype={userType}")]
        List<User> GetUsers(string businessEntityId, string sortColumn, string sortOrder, 
                            string pageNumber, string pageSize, string search, bool canGrant = false, bool fullDetail = false, int userType = 0);

        /// <summary>
        /// Gets a list of users matching the access token provided
        /// </summary>
        /// <param name="accessToken">access token used to validate the request</param>
        /// <returns>List of User</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/users" + "?accesstoken={accessToken}")]
        List<User> GetUsersByAccessToken(string accessToken);

        /// <summary>
        /// Gets the User record that has been marked as IsActive = 1 by userId
        /// </summary>
        /// <param name="userId">Integer unique user identifier</param>
        /// <returns>User object</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/users" + "/{userId}")]
        User GetUser(string userId);

        /// <summary>
        /// Gets a list of UserManifests matching the access token provided
        /// </summary>
        /// <param name="accessToken">access token used to validate the request</param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/usermanifests" + "?accesstoken={accessToken}")]
        List<UserManifest> GetUserManifestsByAccessToken(string accessToken);

        #region * USER - COMPOSITES *

        /// <summary>
        /// Creates a new user and adds the user to the database
        /// </summary>
        /// <param name="businessEntityId">A string identifier for the business entity</param>
        /// <param name="user">A new instance of a User object</param>
        /// <returns>A new instance of User from the database, else null</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/api/businessentities" + "/{businessEntityId}" +
                                                                                "/users")]
        User CreateUser(string businessEntityId, User user);

        /// <summary>
        /// Updates an existing User
        /// </summary>
        /// <param name="userId">Integer user identifier</param>
        /// <param name="user">User object</param>
        /// <returns>User object from the database, null if failed</returns>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "/api/users" + "/{userId}")]
        User UpdateUser(string userId, User user);
        #endregion

        #region * USER - WELCOME EMAILS *
        /// <summary>
        /// Creates a welcome email request which will be place on the welcomeemails queue
        /// </summary>
        /// <param name="welcomeEmailRequest">WelcomeEmailRequest object</param>
        /// <returns>True / False upon success / failure</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/api/welcomeemailrequests")]
        bool CreateWelcomeEmailRequest(WelcomeEmailRequest welcomeEmailRequest);
        #endregion
        #endregion

        #region * USERROLEBUSINESSENTITIES

        /// <summary>
        /// Creates User Role assignment for the specific Business Entities
        /// </summary>
        /// <param name="userId">The ID of the user that is being granted the specified grantee role</param>
        /// <param name="roleId">The ID of the user Role that is being granted to the Business Entities specified</param>
        /// <param name="businessEntityIds">List of Business Entity IDs which are being granted the specified Role</param>
        /// <returns>List of successfully granted </returns>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/api/users" + "/{userId}" + "/roles" + "/{roleId}" + "/businessentities")]
        List<int> CreateUserRoleBusinessEntitiesAssignment(string userId, string roleId,
            List<int> businessEntityIds);

        #endregion

        #region * PERMISSIONS *

        /// <summary>
        /// Retrieves a list of permissons marked as not deleted
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/permissions")]
        List<Permission> GetPermissions();
        #endregion 

        #region * EFFECTIVEPERMISSIONS *

        /// <summary>
        /// Get list of effective permissions for a specific role
        /// </summary>
        /// <param name="roleId">The permission Role ID</param>
        /// <returns>List of EffectivePermission</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/effectivepermissions" + "/?roleid={roleId}")]
        List<EffectivePermission> GetEffectivePermissionsByRoleId(string roleId);
        #endregion 

        #region * PERMISSIONMASKS *

        /// <summary>
        /// Retrieves a list of permission bitwise operations by children business entity
        /// </summary>
        /// <param name="userId">Integer user identifier</param>
        /// <returns>List of PermissionMask</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/users" + "/{userId}" + "/permissionmasks")]
        List<PermissionMask> GetPermissionMasks(string userId);

        #endregion

        #region * USERSESSION *
        /// <summary>
        /// Gets a list of user sessions by businessentityid and userId
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <param name="userId">Integer user identifier</param>
        /// <returns>List of UserSessions</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" + "/users" + "/{userId}" +
                                                        "/sessiontokens")]
        List<UserSession> GetUserSessions(string businessEntityId, string userId);
        #endregion

        #region * USEREFFECTIVEROLE *

        /// <summary>
        /// Gets a list of Roles the user can use to grant to businessentitites
        /// </summary>
        /// <param name="userId">The user id</param>
        /// <returns>List of roles</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/usereffectiveroles" + "?userid={userId}")]
        List<UserEffectiveRole> GetUserEffectiveRolesByUserId(string userId);
        
        #endregion

        #region * ROLE *

        /// <summary>
        /// Get list of roles accessible by the business entity
        /// </summary>
        /// <param name="businessEntityId">Integer business entity identifier</param>
        /// <returns>List of Role</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" + "/roles")]
        List<Role> GetRoles(string businessEntityId);
        #endregion

        #region * BUSINESSENTITYCHILDRENIDS *

        /// <summary>
        /// Retrieves a list of integers representing the Business entities that are children of
        /// the Business entity passed in by the caller
        /// </summary>
        /// <param name="businessEntityId">ID of the business entity calling the API</param>
        /// <param name="hasFullTree">Indicates to recurse nested entities or not</param>
        /// <returns>List of integer Business entity IDs</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/businessentities" + "/{businessEntityId}" + 
            "/childrenids" + "?hasFullTree={hasFullTree}")]
        List<int> GetListOfAllChildren(string businessEntityId, bool hasFullTree);

        #endregion

        #region * VALIDATION REQUESTS *

        /// <summary>
        /// Posts a validation request to the auditing queue
        /// </summary>
        /// <param name="validationRequest">ValidationRequest object</param>
        /// <returns>Result with message of the request</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/api/validationrequests")]
        ResultWithMessage<bool> PostValidationRequest(ValidationRequest validationRequest);

        #endregion

        #region * OBJECT ROLE MAPPINGS - NON-MANIPULATIVE BACKWARDS COMPATIBLE *

        /// <summary>
        /// Retrieves a list of object role mappings
        /// </summary>
        /// <param name="objectTypeId">Integer object type identifier</param>
        /// <param name="objectId">User or business entity object identifier</param>
        /// <returns>List of ObjectRoleMapping</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "/api/objectrolemappings" + "?objecttypeid={objectTypeId}&objectid={objectId}")]
        List<ObjectRoleMapping> GetObjectRoleMappings(string objectTypeId, string objectId);

        #endregion
        
        #region * FILES / WILDCARD *
        /// <summary>
        /// Catch-all for GET paths that no other template matches. The more specific
        /// "/pub/{filename}" and api templates take priority over "*".
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "*")]
        void WildCardUriTemplate();

        /// <summary>
        /// Files are served only from a single segment under "/pub". A deeper path such as
        /// "/pub/a/b" falls through to the wildcard instead.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/pub/{filename}")]
        ByteResponse GetFile(string filename);
        #endregion
    }
}
