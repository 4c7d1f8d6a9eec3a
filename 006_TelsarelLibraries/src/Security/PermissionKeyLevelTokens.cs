/*
 * Permission key strings held as compile-time constants in two regions. Every key ends with
 * KEY_LEVEL_SEPARATOR and one level word, View, Edit, Delete, Enabled or Grant, after a resource
 * name; some keys put one or more prefixes ending in PREFIX_SEPARATOR before the resource. Because
 * each member is const, its value is copied at compile time into every assembly that reads it, so
 * a changed string only reaches callers after they are rebuilt.
 */
namespace Telsarel.Libraries.Security
{
    /// <summary>
    /// Only const strings live here, so adding a level or resource means adding a literal; nothing
    /// derives keys from FORTRESS_PREFIX or the separators.
    /// </summary>
    public static class PermissionKeyLevelTokens
    {
        /// <summary>
        /// A key can hold several of these colons: '4tress:UI:Security.Enabled' has two, so
        /// splitting at the first colon alone doesn't isolate the resource.
        /// </summary>
        public const string PREFIX_SEPARATOR = @":";
        /// <summary>
        /// Each key contains exactly one dot, right before the level, so splitting there gives
        /// resource and level: 'Welbetor:Devices.Edit' yields 'Welbetor:Devices' and 'Edit'.
        /// </summary>
        public const string KEY_LEVEL_SEPARATOR = @".";

        //0.x
        #region Welbetor

        public const string Welbetor_ViewAccountTree = "Welbetor:AccountTree.View";
        /// <summary>
        /// All Welbetor keys carry the "Welbetor:" prefix.
        /// </summary>
        public const string Welbetor_ViewUtgServices = "Welbetor:UtgServices.View";
        /// <summary>
        /// Each constant name in this region also begins Welbetor_, so here the name's prefix
        /// always matches the string's, which the second region does not keep.
        /// </summary>
        public const string Welbetor_ViewUtgConfigurations = "Welbetor:UtgConfigurations.View";
        public const string Welbetor_ViewUtgInstallations = "Welbetor:UtgInstallations.View";
        public const string Welbetor_ViewDevices = "Welbetor:Devices.View";
        public const string Welbetor_ViewDeviceConfigurations = "Welbetor:DeviceConfigurations.View";
        public const string Welbetor_ViewDeviceForms = "Welbetor:DeviceForms.View";
        public const string Welbetor_ViewMachines = "Welbetor:Machines.View";
        
        /// <summary>
        /// Edit keys reuse the View resource strings with only the level changed; AccountTree has
        /// View and Grant keys but no Edit or Delete key in this class.
        /// </summary>
        public const string Welbetor_EditUtgServices = "Welbetor:UtgServices.Edit";
        public const string Welbetor_EditUtgConfigurations = "Welbetor:UtgConfigurations.Edit";
        public const string Welbetor_EditUtgInstallations = "Welbetor:UtgInstallations.Edit";        
        public const string Welbetor_EditDevices = "Welbetor:Devices.Edit"; 
        public const string Welbetor_EditDeviceConfigurations = "Welbetor:DeviceConfigurations.Edit";        
        public const string Welbetor_EditDeviceForms = "Welbetor:DeviceForms.Edit";         
        public const string Welbetor_EditMachines = "Welbetor:Machines.Edit";

        /// <summary>
        /// Six Delete keys; UtgInstallations has View, Edit and Grant keys but no Delete key here.
        /// </summary>
        public const string Welbetor_DeleteUtgServices = "Welbetor:UtgServices.Delete";
        public const string Welbetor_DeleteUtgConfigurations = "Welbetor:UtgConfigurations.Delete";
        public const string Welbetor_DeleteDevices = "Welbetor:Devices.Delete";
        public const string Welbetor_DeleteDeviceConfigurations = "Welbetor:DeviceConfigurations.Delete";
        public const string Welbetor_DeleteDeviceForms = "Welbetor:DeviceForms.Delete"; 
        public const string Welbetor_DeleteMachines = "Welbetor:Machines.Delete";

        /// <summary>
        /// Each of these three Enabled resources also has a Grant key below with the same resource
        /// string, e.g. 'Welbetor:AgentRegistrations.Grant'.
        /// </summary>
        public const string Welbetor_UtgServiceActionsEnabled = "Welbetor:UtgServiceActions.Enabled";
        public const string Welbetor_UtgServiceGuidExportEnabled = "Welbetor:UtgServiceGuidExport.Enabled";
        public const string Welbetor_AgentRegistrationsEnabled = "Welbetor:AgentRegistrations.Enabled";
        
        /// <summary>
        /// One Grant key per resource used in this region, eleven in all, covering AccountTree and
        /// the Enabled resources as well as the View resources.
        /// </summary>
        public const string Welbetor_GrantAccountTree = "Welbetor:AccountTree.Grant";
        public const string Welbetor_GrantUtgServices = "Welbetor:UtgServices.Grant";
        public const string Welbetor_GrantUtgServiceActions = "Welbetor:UtgServiceActions.Grant";
        public const string Welbetor_GrantUtgServiceGuidExport = "Welbetor:UtgServiceGuidExport.Grant";
        public const string Welbetor_GrantUtgConfigurations = "Welbetor:UtgConfigurations.Grant";
        public const string Welbetor_GrantUtgInstallations = "Welbetor:UtgInstallations.Grant";
        public const string Welbetor_GrantDevices = "Welbetor:Devices.Grant";
        public const string Welbetor_GrantDeviceConfigurations = "Welbetor:DeviceConfigurations.Grant";
        public const string Welbetor_GrantDeviceForms = "Welbetor:DeviceForms.Grant";
        public const string Welbetor_GrantMachines = "Welbetor:Machines.Grant";
        public const string Welbetor_GrantAgentRegistrations = "Welbetor:AgentRegistrations.Grant";

        #endregion

        //1.x
        #region Fortress (AKA Security)

        public const string FORTRESS_PREFIX = @"Fortress:";

        #region View

        /// <summary>
        /// Most keys here have no prefix at all, so 'BillableProducts.View' is the whole key;
        /// FORTRESS_PREFIX, 'Fortress:', starts only the two LogUserActivities keys.
        /// </summary>
        public const string ViewBillableProducts = "BillableProducts.View";
        public const string ViewBillableActivities = "BillableActivities.View";
        public const string ViewRateProfiles = "RateProfiles.View";
        public const string ViewOrganizations = "Organizations.View";
        public const string ViewRoles = "Roles.View";
        public const string ViewGroups = "Groups.View";
        public const string ViewMerchantSets = "MerchantSets.View";
        public const string ViewUsers = "Users.View";
        /// <summary>
        /// SystemUsers and EphemeralUsers keys start '4tress:' even though their constant names
        /// lack Fortress_, so the name doesn't show whether a key is prefixed.
        /// </summary>
        public const string ViewSystemUsers = @"4tress:SystemUsers.View";
        public const string ViewEphemeralUsers = @"4tress:EphemeralUsers.View";        
        public const string ViewGeneralSettings = "GeneralSettings.View";
        public const string ViewThemeSettings = "ThemeSettings.View";
        public const string ViewShelfSettings = "ShelfSettings.View";
        public const string ViewCompanies = "Companies.View";
        public const string ViewBillToAccounts = "BillToAccounts.View";
        public const string ViewContacts = "Contacts.View";
        public const string ViewPaymentMethods = "PaymentMethods.View";
        public const string ViewInvoices = "Invoices.View";
        public const string ViewBillingConfig = "BillingConfig.View";
        /// <summary>
        /// BillingCycles has only this View key; its other keys are the BillingCyclesPauseResume
        /// and BillingCyclesRerun Enabled switches below.
        /// </summary>
        public const string ViewBillingCycles = "BillingCycles.View";        
        public const string ViewRateProfileAssignments = "RateProfileAssignments.View";
        public const string ViewCurrencyRates = "CurrencyRates.View";
        public const string ViewGeneralLedger = "GeneralLedger.View";

        /// <summary>
        /// The five theme and domain resources each get View, Edit and Grant keys; their Grant
        /// constants are plural, e.g. GrantApplicationThemes holds 'ApplicationTheme.Grant'.
        /// </summary>
        public const string ViewApplicationTheme = "ApplicationTheme.View";
        public const string ViewEmailsTheme = "EmailsTheme.View";
        public const string ViewInvoicesTheme = "InvoicesTheme.View";
        public const string ViewSingleSignOnTheme = "SingleSignOnTheme.View";
        public const string ViewDomainsAndAppNames = "DomainsAndAppNames.View";

        /// <summary>
        /// Named Fortress_, yet its string starts '4tress:', not FORTRESS_PREFIX.
        /// </summary>
        public const string Fortress_ViewSecurityPasswordSettings = @"4tress:PasswordSettings.View";

        #endregion

        #region Edit

        /// <summary>
        /// Edit keys mirror the View block's resource strings and prefixes; only the text after the
        /// dot changes, e.g. 'Users.View' becomes 'Users.Edit'.
        /// </summary>
        public const string EditBillableProducts = "BillableProducts.Edit";
        public const string EditBillableActivities = "BillableActivities.Edit";
        public const string EditRateProfiles = "RateProfiles.Edit";
        public const string EditOrganizations = "Organizations.Edit";
        public const string EditRoles = "Roles.Edit";
        public const string EditGroups = "Groups.Edit";
        public const string EditMerchantSets = "MerchantSets.Edit";
        public const string EditUsers = "Users.Edit";
        public const string EditSystemUsers = @"4tress:SystemUsers.Edit";
        public const string EditEphemeralUsers = @"4tress:EphemeralUsers.Edit";        
        public const string EditGeneralSettings = "GeneralSettings.Edit";
        public const string EditThemeSettings = "ThemeSettings.Edit";
        public const string EditShelfSettings = "ShelfSettings.Edit";
        public const string EditCompanies = "Companies.Edit";
        public const string EditBillToAccounts = "BillToAccounts.Edit";
        public const string EditContacts = "Contacts.Edit";
        public const string EditPaymentMethods = "PaymentMethods.Edit";
        public const string EditInvoices = "Invoices.Edit";
        public const string EditBillingConfig = "BillingConfig.Edit";
        public const string EditRateProfileAssignments = "RateProfileAssignments.Edit";
        public const string EditCurrencyRates = "CurrencyRates.Edit";
        public const string EditGeneralLedger = "GeneralLedger.Edit";

        public const string EditApplicationTheme = "ApplicationTheme.Edit";
        public const string EditEmailsTheme = "EmailsTheme.Edit";
        public const string EditInvoicesTheme = "InvoicesTheme.Edit";
        public const string EditSingleSignOnTheme = "SingleSignOnTheme.Edit";
        public const string EditDomainsAndAppNames = "DomainsAndAppNames.Edit";

        public const string Fortress_EditSecurityPasswordSettings = @"4tress:PasswordSettings.Edit";

        #endregion

        #region Delete

        /// <summary>
        /// Eleven Delete keys, all unprefixed; resources like RateProfiles, Companies or Invoices
        /// have View and Edit keys but no Delete key in this class.
        /// </summary>
        public const string DeleteBillableProducts = "BillableProducts.Delete";
        public const string DeleteBillableActivities = "BillableActivities.Delete";
        public const string DeleteOrganizations = "Organizations.Delete";
        public const string DeleteRoles = "Roles.Delete";
        public const string DeleteGroups = "Groups.Delete";
        public const string DeleteMerchantSets = "MerchantSets.Delete";
        public const string DeleteUsers = "Users.Delete";        
        public const string DeleteGeneralSettings = "GeneralSettings.Delete";
        public const string DeleteThemeSettings = "ThemeSettings.Delete";
        public const string DeleteShelfSettings = "ShelfSettings.Delete";
        public const string DeleteContacts = "Contacts.Delete";

        #endregion

        /// <summary>
        /// Sales and Refunds pair with GrantSales and GrantRefunds further down.
        /// </summary>
        public const string SalesEnabled = "Sales.Enabled";
        public const string RefundsEnabled = "Refunds.Enabled";

        /// <summary>
        /// The underscore is only in the constant names; the strings read 'VT4Reports.Enabled' and
        /// 'VT4Reports.Grant'.
        /// </summary>
        public const string VT4_ReportsEnabled = "VT4Reports.Enabled";
        /// <summary>
        /// No colon, so '4tressReports' is the whole resource name rather than a '4tress:' prefix
        /// plus a resource.
        /// </summary>
        public const string Fortress_ReportsEnabled = @"4tressReports.Enabled";
        public const string MIDLicensesEnabled = "MIDLicenses.Enabled";
        
        /// <summary>
        /// These two switches, and the BillingCycles and LogBillableActivities switches below, have
        /// no matching Grant key in this class.
        /// </summary>
        public const string ManageBillingController = "ManageBillingController.Enabled";
        public const string ManageBillingControllerTasks = "ManageBillingControllerTasks.Enabled";

        public const string BillingCyclesPauseResumeEnabled = "BillingCyclesPauseResume.Enabled";
        public const string BillingCyclesRerunEnabled = "BillingCyclesRerun.Enabled";

        public const string LogBillableActivitiesEnabled = "LogBillableActivities.Enabled";

        public const string Shift4UserEnabled = "Shift4User.Enabled";
        /// <summary>
        /// Its Grant key is GrantBusinessEntityTrees, which has a plural constant name and a
        /// singular 'BusinessEntityTree.Grant' string.
        /// </summary>
        public const string BusinessEntityTreeEnabled = "BusinessEntityTree.Enabled";
        
        /// <summary>
        /// Carries two prefixes, FORTRESS_PREFIX then '4tress:', so removing one prefix still
        /// leaves '4tress:LogUserActivities.Enabled'.
        /// </summary>
        public const string Fortress_LogUserActivitiesEnabled = @"Fortress:4tress:LogUserActivities.Enabled";
        /// <summary>
        /// Also has two colons, but here 'UI:' is the second segment, between '4tress:' and the
        /// resource 'Security'.
        /// </summary>
        public const string Fortress_UI_SecurityEnabled = @"4tress:UI:Security.Enabled";

        /// <summary>
        /// Grant keys reuse a resource string and its prefix with level Grant, so GrantSystemUsers
        /// is '4tress:SystemUsers.Grant'.
        /// </summary>
        public const string GrantBillableProducts = "BillableProducts.Grant";
        public const string GrantBillableActivities = "BillableActivities.Grant";
        public const string GrantRateProfiles = "RateProfiles.Grant";
        public const string GrantOrganizations = "Organizations.Grant";
        public const string GrantRoles = "Roles.Grant";
        public const string GrantGroups = "Groups.Grant";
        public const string GrantMerchantSets = "MerchantSets.Grant";
        public const string GrantUsers = "Users.Grant";
        public const string GrantSystemUsers = @"4tress:SystemUsers.Grant";
        public const string GrantEphemeralUsers = @"4tress:EphemeralUsers.Grant";
        public const string GrantGeneralSettings = "GeneralSettings.Grant";
        public const string GrantThemeSettings = "ThemeSettings.Grant";
        public const string GrantShelfSettings = "ShelfSettings.Grant";        
        public const string GrantSales = "Sales.Grant";
        public const string GrantRefunds = "Refunds.Grant";
        public const string GrantVT4_Reports = "VT4Reports.Grant";
        public const string GrantFortress_Reports = @"4tressReports.Grant";
        public const string GrantMIDLicenses = "MIDLicenses.Grant";
        public const string GrantCompanies = "Companies.Grant";
        public const string GrantBillToAccounts = "BillToAccounts.Grant";
        public const string GrantContacts = "Contacts.Grant";

        public const string GrantApplicationThemes = "ApplicationTheme.Grant";
        public const string GrantEmailsThemes = "EmailsTheme.Grant";
        public const string GrantInvoicesThemes = "InvoicesTheme.Grant";
        public const string GrantSingleSignOnThemes = "SingleSignOnTheme.Grant";
        public const string GrantBusinessEntityTrees = "BusinessEntityTree.Grant";
        public const string GrantDomainsAndAppNames = "DomainsAndAppNames.Grant";
        /// <summary>
        /// Shares both prefixes with Fortress_LogUserActivitiesEnabled and differs only after the
        /// dot.
        /// </summary>
        public const string Fortress_GrantLogUserActivities = @"Fortress:4tress:LogUserActivities.Grant";

        /// <summary>
        /// Pairs with the '4tress:' PasswordSettings View and Edit keys above; all three constants
        /// are named Fortress_ and none starts with FORTRESS_PREFIX.
        /// </summary>
        public const string Fortress_GrantSecurityPasswordSettings = @"4tress:PasswordSettings.Grant";

        #endregion
    }
}
