using System;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Libraries.Security
{
    /// <summary>
    /// Contains constants for permission keys that need to be language neutral.
    /// These keys are specifically formatted for use in the database and when parsing permissions.
    /// </summary>
    public static class PermissionKeys
    {
        /// <summary>
        /// The 4tress Application Theme permission key constant.
        /// </summary>
        public const string ApplicationTheme = "ApplicationTheme";

        /// <summary>
        /// The Bill To Accounts constant.
        /// </summary>
        public const string Bill_To_Accounts = "BillToAccounts";

        /// <summary>
        /// The Billable Activities constant.
        /// </summary>
        public const string Billable_Activities = "BillableActivities";

        /// <summary>
        /// The Billable Products constant.
        /// </summary>
        public const string Billable_Products = "BillableProducts";

        /// <summary>
        /// The 4tress Billing Collections File permission key constant.
        /// </summary>
        public const string BillingCollectionsFile = "BillingCollectionsFile";

        /// <summary>
        /// The 4tress Billing Config permission key constant.
        /// </summary>
        public const string BillingConfig = "BillingConfig";

        /// <summary>
        /// The 4tress Billing Cycles permission key constant.
        /// </summary>
        public const string BillingCycles = "BillingCycles";

        /// <summary>
        /// The 4tress Billing Cycles Pause/Resume permission key constant.
        /// </summary>
        public const string BillingCyclesPauseResume = "BillingCyclesPauseResume";

        /// <summary>
        /// The 4tress Billing Cycles Rerun permission key constant.
        /// </summary>
        public const string BillingCyclesRerun = "BillingCyclesRerun";

        /// <summary>
        /// The 4tress Business Entity Tree permission key constant.
        /// </summary>
        public const string BusinessEntityTree = "BusinessEntityTree";

        /// <summary>
        /// The 4tress Campaign Settings permission key constant.
        /// </summary>
        public const string CampaignSettings = "CampaignSettings";

        /// <summary>
        /// The 4tress Organization Companies permission key constant.
        /// </summary>
        public const string Companies = "Companies";

        /// <summary>
        /// The 4tress Organization Contacts permission key constant.
        /// </summary>
        public const string Contacts = "Contacts";

        /// <summary>
        /// The 4tress Currency Rates permission key constant.
        /// </summary>
        public const string CurrencyRates = "CurrencyRates";

        /// <summary>
        /// The 4tress Organization Discounts permission key constant.
        /// </summary>
        public const string Discounts = "Discounts";

        /// <summary>
        /// This allows the user to go to the Domains and App Names controller
        /// </summary>
        public const string Domains_And_AppNames = "DomainsAndAppNames";

        /// <summary>
        /// The 4tress Emails Theme permission key constant.
        /// </summary>
        public const string EmailsTheme = "EmailsTheme";

        /// <summary>
        /// The 4tress Reports permission key constant.
        /// </summary>
        public const string Fortress_Reports = "4tressReports";

        /// <summary>
        /// The 4tress Security Log User Activities permission key constant.
        /// </summary>
        public const string Fortress_LogUserActivities = "4tress:LogUserActivities";

        /// <summary>
        /// The 4tress Password Settings permission key constant.
        /// </summary>
        public const string Fortress_PasswordSettings = "4tress:PasswordSettings";

        /// <summary>
        /// The 4tress User Interface Security permission key constant.
        /// </summary>
        public const string Fortress_UI_Security = "4tress:UI:Security";

        /// <summary>
        /// The Normal Employee and Business Entity Manager Users permission key constant.
        /// </summary>
        public const string Fortress_Ephemeral_Users = "4tress:EphemeralUsers";

        /// <summary>
        /// The 4tress System Users permission key constant.
        /// </summary>
        public const string Fortress_SystemUsers = "4tress:SystemUsers";

        /// <summary>
        /// The 4tress Manage Full Organization Tree permission key constant.
        /// </summary>
        public const string Full_Organization_Tree = "FullOrganizationTree";

        /// <summary>
        /// The 4tress Manage Organization General Ledger permission key constant.
        /// </summary>
        public const string GeneralLedger = "GeneralLedger";
        /// <summary>
        /// The 4tress Organization General Settings permission key constant.
        /// </summary>
        public const string GeneralSettings = "GeneralSettings";

        /// <summary>
        /// The 4tress Groups permission key constant.
        /// </summary>
        public const string Groups = "Groups";

        /// <summary>
        /// The WELBETOR Account Tree permission key constant.
        /// </summary>
        public const string Welbetor_AccountTree = "Welbetor:AccountTree";

        /// <summary>
        /// The WELBETOR Agent Registrations permission key constant.
        /// </summary>
        public const string Welbetor_AgentRegistrations = "Welbetor:AgentRegistrations";

        /// <summary>
        /// The WELBETOR Devices permission key constant.
        /// </summary>
        public const string Welbetor_Devices = "Welbetor:Devices";

        /// <summary>
        /// The WELBETOR Device Configurations permission key constant.
        /// </summary>
        public const string Welbetor_DeviceConfigurations = "Welbetor:DeviceConfigurations";

        /// <summary>
        /// The WELBETOR Device Forms permission key constant.
        /// </summary>
        public const string Welbetor_DeviceForms = "Welbetor:DeviceForms";

        /// <summary>
        /// The WELBETOR Machines permission key constant.
        /// </summary>
        public const string Welbetor_Machines = "Welbetor:Machines";

        /// <summary>
        /// The WELBETOR UTG Configurations permission key constant.
        /// </summary>
        public const string Welbetor_UtgConfigurations = "Welbetor:UtgConfigurations";

        /// <summary>
        /// The WELBETOR UTG Installations permission key constant.
        /// </summary>
        public const string Welbetor_UtgInstallations = "Welbetor:UtgInstallations";

        /// <summary>
        /// The WELBETOR UTG Service Actions permission key constant.
        /// </summary>
        public const string Welbetor_UtgServiceActions = "Welbetor:UtgServiceActions";

        /// <summary>
        /// The WELBETOR UTG Service GUID Export permission key constant.
        /// </summary>
        public const string Welbetor_UtgServiceGuidExport = "Welbetor:UtgServiceGuidExport";

        /// <summary>
        /// The WELBETOR UTG Services permission key constant.
        /// </summary>
        public const string Welbetor_UtgServices = "Welbetor:UtgServices";

        /// <summary>
        /// The 4tress Organization Invoices permission key constant.
        /// </summary>
        public const string Invoices = "Invoices";

        /// <summary>
        /// The 4tress Invoices Theme permission key constant.
        /// </summary>
        public const string InvoicesTheme = "InvoicesTheme";

        /// <summary>
        /// The Log Billable Activities permission key constant.
        /// </summary>
        public const string Log_Billable_Activities = "LogBillableActivities";

        /// <summary>
        /// The Manage Billing Controller permission key constant.
        /// </summary>
        public const string Manage_Billing_Controller = "ManageBillingController";

        /// <summary>
        /// The Manage Billing Controller Tasks permission key constant.
        /// </summary>
        public const string Manage_Billing_Controller_Tasks = "ManageBillingControllerTasks";

        /// <summary>
        /// The 4tress Merchant Sets permission key constant.
        /// </summary>
        public const string MerchantSets = "MerchantSets";

        /// <summary>
        /// The 4tress MID Licenses permission key constant.
        /// </summary>
        public const string MIDLicenses = "MIDLicenses";

        /// <summary>
        /// The 4tress Organizations permission key constant.
        /// </summary>
        public const string Organizations = "Organizations";

        /// <summary>
        /// The 4tress Organization Payment Methods permission key constant.
        /// </summary>
        public const string PaymentMethods = "PaymentMethods";

        /// <summary>
        /// The Rate Profile Assignments Permission key constant.
        /// </summary>
        public const string Rate_Profile_Assignments = "RateProfileAssignments";

        /// <summary>
        /// The Rate Profiles Permission key constant.
        /// </summary>
        public const string Rate_Profiles = "RateProfiles";

        /// <summary>
        /// The 4tress Refunds permission key constant.
        /// </summary>
        public const string Refunds = "Refunds";

        /// <summary>
        /// The 4tress Roles permission key constant.
        /// </summary>
        public const string Roles = "Roles";

        /// <summary>
        /// The 4tress Organization Sales permission key constant.
        /// </summary>
        public const string Sales = "Sales";

        /// <summary>
        /// The 4tress Shelf Settings permission key constant.
        /// </summary>
        public const string ShelfSettings = "ShelfSettings";

        /// <summary>
        /// The Shift4User permission key constant.
        /// </summary>
        public const string Telsarel_User = "Shift4User";

        /// <summary>
        /// The 4tress Single Sign On Theme permission key constant.
        /// </summary>
        public const string SingleSignOnTheme = "SingleSignOnTheme";

        /// <summary>
        /// The 4tress Theme Settings permission key constant.
        /// </summary>
        public const string ThemeSettings = "ThemeSettings";

        /// <summary>
        /// The 4tress Users permission key constant.
        /// </summary>
        public const string Users = "Users";

        /// <summary>
        /// The VT4 Reports permission key constant.
        /// </summary>
        public const string VT4_Reports = "VT4Reports";

        /// <summary>
        /// The VT4 Settings permission key constant.
        /// </summary>
        public const string VT4Settings = "VT4Settings";

        /// <summary>
        /// Returns whether or not the supplied permission key is valid.
        /// </summary>
        /// <param name="permissionKey">The permission key to check.</param>
        /// <returns>A value indicating a permission key is valid.</returns>
        public static bool IsValid(string permissionKey)
        {
            return permissionKey.Equals(Organizations, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Roles, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Groups, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(MerchantSets, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Users, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(GeneralSettings, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(ThemeSettings, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(ShelfSettings, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Sales, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Discounts, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Refunds, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(VT4_Reports, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Fortress_Reports, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(MIDLicenses, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(VT4Settings, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(CampaignSettings, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(PaymentMethods, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Log_Billable_Activities, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Rate_Profile_Assignments, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Manage_Billing_Controller, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Full_Organization_Tree, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Manage_Billing_Controller_Tasks, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Telsarel_User, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Invoices, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BillingConfig, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BillingCycles, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BillingCyclesPauseResume, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BillingCyclesRerun, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BillingCollectionsFile, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(ApplicationTheme, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(EmailsTheme, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(InvoicesTheme, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(SingleSignOnTheme, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(BusinessEntityTree, StringComparison.OrdinalIgnoreCase) ||
                permissionKey.Equals(Domains_And_AppNames, StringComparison.OrdinalIgnoreCase);
        }
    }
}
