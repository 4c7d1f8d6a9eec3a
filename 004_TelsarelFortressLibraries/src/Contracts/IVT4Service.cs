/*
 * Declares a WCF service contract for reading and changing a merchant's accessories, discounts,
 * items, modifiers, modifier sets, shelf categories, link records between them, settings, tax
 * setup and tender types, and for pending sales, tenders, reports and sale history. Nearly every
 * operation takes an access token first, then usually a merchant or business-entity id that scopes
 * the call; retrieveCurrencies takes no arguments at all. Every operation declares a fault
 * contract for ServiceFault, so service-side failures can reach WCF clients as
 * FaultException<ServiceFault>. The interface holds no state, and nothing in the contract itself
 * forces an order between calls.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Telsarel.Communication.Hosting;
using Telsarel.Fortress.Libraries.Entities.Vt4;
using Telsarel.Fortress.Libraries.Entities.Security;
using UserManifest = Telsarel.Fortress.Libraries.Entities.Vt4.UserManifest;

namespace Telsarel.Fortress.Libraries.Contracts
{
	/// <summary>
	/// WCF publishes each operation under its method name, so names must stay unique within this
	/// interface, and an overload would need its own Name on OperationContract. UserManifest here
	/// resolves through the alias directive to the Vt4 entity, and an alias wins over any
	/// same-named type brought in by the namespace imports.
	/// </summary>
	[ServiceContract]
	public interface IVT4Service
	{
		// >>> BEGIN Accessory <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Accessory> retrieveAccessories(string accessToken, int merchantId);

		/// <summary>
		/// Finds one accessory by the pair merchantId and accessoryNumber; the list form above
		/// takes only merchantId.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Accessory retrieveAccessory(string accessToken, int merchantId, int accessoryNumber);

		/// <summary>
		/// Takes no separate merchantId, so any merchant scoping for an insert can only come from
		/// the Accessory itself or from the token.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Accessory insertAccessory(string accessToken, Accessory accessory);

		/// <summary>
		/// Returns an Accessory rather than void, so the caller gets the service's copy of the
		/// record back after the change.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Accessory updateAccessory(string accessToken, Accessory accessory);

		/// <summary>
		/// Returns void, so the caller learns of a failed delete only through a fault, never
		/// through a return value.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteAccessory(string accessToken, int merchantId, int accessoryNumber);
		// >>> END Accessory <<<

		// >>> BEGIN Discount <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Discount> retrieveDiscountsUserCanEdit(string accessToken, int merchantId);

		/// <summary>
		/// Names the user explicitly by userId, whereas retrieveDiscountsUserCanEdit above takes no
		/// user id and can only derive the user from the token.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Discount> retrieveDiscountsByUserId(string accessToken, int merchantId, int userId);

		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Discount retrieveDiscount(string accessToken, int merchantId, int Id);

		/// <summary>
		/// Like the other inserts that take only a token and an entity, the merchant must be
		/// carried inside the Discount or implied by the token.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Discount insertDiscount(string accessToken, Discount discount);

		/// <summary>
		/// Returns the Discount as the service holds it after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Discount updateDiscount(string accessToken, Discount discount);

		/// <summary>
		/// Same key pair as retrieveDiscount, with no return value.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteDiscount(string accessToken, int merchantId, int Id);
		// >>> END Discount <<<

		// >>> BEGIN ExternalIntegration <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ExternalIntegration> retrieveExternalIntegrations(string accessToken, int integrationTypeId);

		/// <summary>
		/// integrationTypeId = 0 is a C# default, so it helps only callers compiled against this
		/// interface; WSDL carries no such default, so a generated proxy's caller passes the value
		/// explicitly.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ExternalIntegrationSettings> retrieveExternalIntegrationSettingsByBusinessEntityId(string accessToken, int merchantId, int businessEntityId, int integrationTypeId = 0);

		/// <summary>
		/// Adds integrationSubType, also defaulting to 0, with the same caveat that the default
		/// exists only for direct C# callers.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ExternalIntegrationSettings> retrieveExternalIntegrationSettingsByBusinessEntityIdAndIntegrationSubType(string accessToken, int merchantId, int businessEntityId, int integrationTypeId = 0, int integrationSubType = 0);

		/// <summary>
		/// Takes one settings record and returns one, unlike the list returned by the lookups
		/// above.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ExternalIntegrationSettings insertExternalIntegrationSetting(string accessToken, ExternalIntegrationSettings externalIntegrationSetting);

		/// <summary>
		/// The update is named in the plural but takes and returns a single
		/// ExternalIntegrationSettings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ExternalIntegrationSettings updateExternalIntegrationSettings(string accessToken, ExternalIntegrationSettings externalIntegrationSetting);

		/// <summary>
		/// Here id comes before merchantId, unlike most deletes where merchantId is first; all four
		/// are int, so swapped arguments still compile.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteExternalIntegrationSetting(string accessToken, int id, int merchantId, int businessEntityId);
		// >>> END ExternalIntegration <<<

		// >>> BEGIN Item <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Item> retrieveItems(string accessToken, int merchantId);

		/// <summary>
		/// Finds one item by merchantId and itemNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Item retrieveItem(string accessToken, int merchantId, int itemNumber);

		/// <summary>
		/// The Item carries all data for the insert; no merchantId travels beside it.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Item insertItem(string accessToken, Item item);

		/// <summary>
		/// Returns the Item as the service holds it after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Item updateItem(string accessToken, Item item);

		/// <summary>
		/// Unlike most deletes in this contract, this returns bool, so a false result is a distinct
		/// outcome from a fault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		bool deleteItem(string accessToken, int merchantId, int itemNumber);
		// >>> END Item <<<

		// >>> BEGIN MerchantCampaign <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantCampaign retrieveMerchantCampaign(string accessToken, int merchantId, bool includeData);

		/// <summary>
		/// Passes merchantId beside the campaign object, unlike most inserts, which take only the
		/// entity.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantCampaign insertMerchantCampaign(string accessToken, int merchantId, MerchantCampaign merchantCampaign);
		// >>> END MerchantCampaign <<<

		// >>> BEGIN ItemModifier <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifier> retrieveItemModifiersByMerchant(string accessToken, int merchantId);

		/// <summary>
		/// ItemModifier lists can be fetched three ways: by merchant, by itemNumber, or by
		/// modifierNumber; this is the item-keyed one.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifier> retrieveItemModifiersByItem(string accessToken, int merchantId, int itemNumber);

		/// <summary>
		/// Looks up the same ItemModifier type keyed by modifierNumber instead of itemNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifier> retrieveItemModifiersByModifier(string accessToken, int merchantId, int modifierNumber);

		/// <summary>
		/// Takes and returns a List, so several links go in one call; this contract has no update
		/// for ItemModifier, so changing a link means deleting and inserting.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifier> insertItemModifiers(string accessToken, List<ItemModifier> itemModifiers);

		/// <summary>
		/// Deletes by id, a key separate from the item and modifier numbers used by the lookups.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteItemModifier(string accessToken, int merchantId, int id);
		// >>> END ItemModifier <<<

		// >>> BEGIN ItemModifierSet <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifierSet> retrieveItemModifierSetsByMerchant(string accessToken, int merchantId);

		/// <summary>
		/// ItemModifierSet lookups mirror the ItemModifier ones: by merchant, by itemNumber, or by
		/// modifierSetNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifierSet> retrieveItemModifierSetsByItem(string accessToken, int merchantId, int itemNumber);

		/// <summary>
		/// Keyed by modifierSetNumber within the merchant.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifierSet> retrieveItemModifierSetsByModifierSet(string accessToken, int merchantId, int modifierSetNumber);

		/// <summary>
		/// Batch insert taking and returning a List; there is no update operation for this type
		/// either.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ItemModifierSet> insertItemModifierSets(string accessToken, List<ItemModifierSet> itemModifierSets);

		/// <summary>
		/// Deletes a single link by its own id within the merchant.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteItemModifierSet(string accessToken, int merchantId, int id);
		// >>> END ItemModifierSet <<<

		// >>> BEGIN Modifier <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Modifier> retrieveModifiers(string accessToken, int merchantId);

		/// <summary>
		/// Finds one modifier by merchantId and modifierNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Modifier retrieveModifier(string accessToken, int merchantId, int modifierNumber);

		/// <summary>
		/// Insert with the whole Modifier as the only payload.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Modifier insertModifier(string accessToken, Modifier modifier);

		/// <summary>
		/// Returns the Modifier after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Modifier updateModifier(string accessToken, Modifier modifier);

		/// <summary>
		/// Keyed by modifierNumber; returns void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteModifier(string accessToken, int merchantId, int modifierNumber);
		// >>> END Modifier <<<

		// >>> BEGIN ModifierSet <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ModifierSet> retrieveModifierSets(string accessToken, int merchantId);

		/// <summary>
		/// Finds one modifier set by merchantId and modifierSetNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ModifierSet retrieveModifierSet(string accessToken, int merchantId, int modifierSetNumber);

		/// <summary>
		/// Insert with the whole ModifierSet as the only payload.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ModifierSet insertModifierSet(string accessToken, ModifierSet modifierSet);

		/// <summary>
		/// Returns the ModifierSet after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ModifierSet updateModifierSet(string accessToken, ModifierSet modifierSet);

		/// <summary>
		/// Keyed by modifierSetNumber; returns void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteModifierSet(string accessToken, int merchantId, int modifierSetNumber);
		// >>> END ModifierSet <<<

		// >>> BEGIN ModifierSetModifier <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ModifierSetModifier> retrieveModifierSetModifiersByMerchant(string accessToken, int merchantId);

		/// <summary>
		/// ModifierSetModifier lists can be fetched by merchant, by modifierSetNumber, or by
		/// modifierNumber; this one is keyed by set.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ModifierSetModifier> retrieveModifierSetModifiersByModifierSet(string accessToken, int merchantId, int modifierSetNumber);

		/// <summary>
		/// Same type looked up from the modifier side.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ModifierSetModifier> retrieveModifierSetModifiersByModifier(string accessToken, int merchantId, int modifierNumber);

		/// <summary>
		/// Batch insert of links through a List; this contract has no update for this type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ModifierSetModifier> insertModifierSetModifiers(string accessToken, List<ModifierSetModifier> modifierSetModifiers);

		/// <summary>
		/// Removes one link by its own id, not by set or modifier number.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteModifierSetModifier(string accessToken, int merchantId, int id);
		// >>> END ModifierSetModifier <<<

		// >>> BEGIN ShelfCategory <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ShelfCategory> retrieveShelfCategories(string accessToken, int merchantId);

		/// <summary>
		/// Finds one shelf category by merchantId and shelfCategoryNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ShelfCategory retrieveShelfCategory(string accessToken, int merchantId, int shelfCategoryNumber);

		/// <summary>
		/// Insert with the whole ShelfCategory as the only payload.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ShelfCategory insertShelfCategory(string accessToken, ShelfCategory shelfCategory);

		/// <summary>
		/// Returns the ShelfCategory after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ShelfCategory updateShelfCategory(string accessToken, ShelfCategory shelfCategory);

		/// <summary>
		/// Keyed by shelfCategoryNumber; returns void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteShelfCategory(string accessToken, int merchantId, int shelfCategoryNumber);
		// >>> END ShelfCategory <<<

		// >>> BEGIN ShelfCategoryItem <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ShelfCategoryItem> retrieveShelfCategoryItemsByMerchant(string accessToken, int merchantId);

		/// <summary>
		/// ShelfCategoryItem lists can be fetched by merchant, by shelfCategoryNumber, or by
		/// itemNumber; this one is keyed by category.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ShelfCategoryItem> retrieveShelfCategoryItemsByShelfCategory(string accessToken, int merchantId, int shelfCategoryNumber);

		/// <summary>
		/// Same type looked up from the item side.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ShelfCategoryItem> retrieveShelfCategoryItemsByItem(string accessToken, int merchantId, int itemNumber);

		/// <summary>
		/// Batch insert of category-item links taking and returning a List; no update exists for
		/// this type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<ShelfCategoryItem> insertShelfCategoryItems(string accessToken, List<ShelfCategoryItem> shelfCategoryItems);

		/// <summary>
		/// Removes one link by its own id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteShelfCategoryItem(string accessToken, int merchantId, int id);
		// >>> END ShelfCategoryItem <<<

		// >>> BEGIN Settings <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<BusinessEntityPMS> retrieveBusinessEntityPMSes(string accessToken, int businessEntityId);

		/// <summary>
		/// Scoped by merchantId, while retrieveBusinessEntityPMSes above is scoped by
		/// businessEntityId, so the two reads need different ids from the caller.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<BusinessEntityPMSSettings> retrieveBusinessEntityPMSSettingsByMerchantId(string accessToken, int merchantId);

		/// <summary>
		/// Takes one settings record and returns one.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		BusinessEntityPMSSettings insertBusinessEntityPMSSetting(string accessToken, BusinessEntityPMSSettings businessEntityPMSSetting);

		/// <summary>
		/// Named in the plural but handles a single BusinessEntityPMSSettings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		BusinessEntityPMSSettings updateBusinessEntityPMSSettings(string accessToken, BusinessEntityPMSSettings businessEntityPMSSetting);

		/// <summary>
		/// As with deleteExternalIntegrationSetting, id precedes merchantId, and both are int, so
		/// their order must be kept by hand.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteBusinessEntityPMSSetting(string accessToken, int id, int merchantId);
		// >>> END Settings <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		bool deleteMerchant(string accessToken, int merchantId);
		// >>> END StartupData <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Vt4ManageableMerchant> retrieveMerchantsManageable(string accessToken);
		// >>> END StartupData <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<PendingInfo> retrieveUserPendingInfo(string accessToken, int userId);
		// >>> END StartupData <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		UserManifest retrieveUserManifest(string accessToken);
		// >>> END StartupData <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantManifest retrieveMerchantManifest(string accessToken, int merchantId);
		// >>> END StartupData <<<

		// >>> BEGIN StartupData <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsGeneral retrieveSettingsGeneral(string accessToken, int merchantId);

		/// <summary>
		/// Each settings area (general, tax, tender, theme, receipt) has its own read keyed only by
		/// merchantId.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTax retrieveSettingsTax(string accessToken, int merchantId);

		/// <summary>
		/// Returns the tender settings object for the merchant.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTender retrieveSettingsTender(string accessToken, int merchantId);

		/// <summary>
		/// Returns the theme settings object for the merchant.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTheme retrieveSettingsTheme(string accessToken, int merchantId);

		/// <summary>
		/// Returns the receipt settings object for the merchant.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsReceipt retrieveSettingsReceipt(string accessToken, int merchantId);

		/// <summary>
		/// The settings updates pass merchantId beside the settings object and return the same
		/// settings type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsGeneral updateSettingsGeneral(string accessToken, int merchantId, MerchantSettingsGeneral settingsGeneral);

		/// <summary>
		/// Same shape as updateSettingsGeneral, for tax settings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTax updateSettingsTax(string accessToken, int merchantId, MerchantSettingsTax settingsTax);

		/// <summary>
		/// Same shape, for tender settings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTender updateSettingsTender(string accessToken, int merchantId, MerchantSettingsTender settingsTender);

		/// <summary>
		/// Same shape, for theme settings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsTheme updateSettingsTheme(string accessToken, int merchantId, MerchantSettingsTheme settingsTheme);

		/// <summary>
		/// Same shape, for receipt settings.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		MerchantSettingsReceipt updateSettingsReceipt(string accessToken, int merchantId, MerchantSettingsReceipt settingsReceipt);
		// >>> END StartupData <<<

		// >>> BEGIN GeneralSettings <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		GeneralSettings retrieveMerchantGeneralSettings(string accessToken, int merchantId);

		/// <summary>
		/// Uses GeneralSettings, a type separate from MerchantSettingsGeneral in
		/// updateSettingsGeneral above, though both are keyed by merchantId.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		GeneralSettings updateMerchantGeneralSettings(string accessToken, int merchantId, GeneralSettings generalSettings);
		// >>> END GeneralSettings <<<

		// >>> BEGIN ThemeSettings <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ThemeSettings retrieveMerchantThemeSettings(string accessToken, int merchantId);

		/// <summary>
		/// Likewise uses ThemeSettings, separate from the MerchantSettingsTheme type used by
		/// updateSettingsTheme.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		ThemeSettings updateMerchantThemeSettings(string accessToken, int merchantId, ThemeSettings themeSettings);
		// >>> END ThemeSettings <<<

		// >>> BEGIN MerchantSettings <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Item> retrieveMerchantItems(string accessToken, int merchantId);
		// >>> END MerchantSettings <<<

		// >>> BEGIN MerchantTenderType <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<MerchantTenderType> retrieveMerchantTenderTypes(string accessToken, int merchantId);

		/// <summary>
		/// Takes a List without a separate merchantId and returns a List, so any scoping must come
		/// from the entries or the token.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<MerchantTenderType> updateMerchantTenderTypes(string accessToken, List<MerchantTenderType> merchantTenderTypes);
		// >>> END MerchantTenderType <<<

		// >>> BEGIN InvoiceBlock <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		InvoiceBlock retrieveInvoiceBlock(string accessToken, int merchantId, int blockSize);
		// >>> END InvoiceBlock <<<

		// >>> BEGIN Sale <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Sale retrievePendingSale(string accessToken, int merchantId, int saleNumber, bool includeCompletedOffline);

		/// <summary>
		/// Start and update send a whole Sale, while finalize, cancel and the completed-offline
		/// call below name an existing sale only by merchantId and saleNumber.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Sale startPendingSale(string accessToken, Sale sale);

		/// <summary>
		/// Returns the Sale after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Sale updatePendingSale(string accessToken, Sale sale);

		/// <summary>
		/// Returns void, so only a fault signals failure.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void finalizePendingSale(string accessToken, int merchantId, int saleNumber);

		/// <summary>
		/// Keyed like finalizePendingSale and also returns void.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void cancelPendingSale(string accessToken, int merchantId, int saleNumber);

		/// <summary>
		/// Marks a pending sale by key alone; retrievePendingSale's includeCompletedOffline flag is
		/// the read-side counterpart.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void updatePendingSaleCompletedOffline(string accessToken, int merchantId, int saleNumber);

		/// <summary>
		/// Unlike finalizePendingSale, this takes a whole Sale and returns one.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Sale finalizeSale(string accessToken, Sale sale);
		// >>> END Sale <<<

		// >>> BEGIN TenderType <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<Currency> retrieveCurrencies();

		/// <summary>
		/// The tender calls, including cancel, take and return a whole Tender, unlike
		/// cancelPendingSale, which uses keys.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Tender startTender(string accessToken, Tender tender);

		/// <summary>
		/// Returns the Tender after finalizing.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Tender finalizeTender(string accessToken, Tender tender);

		/// <summary>
		/// Returns the Tender rather than void even when cancelling.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		Tender cancelTender(string accessToken, Tender tender);
		// >>> END TenderType <<<

		// >>> BEGIN Reports <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<PaymentsByTenderType> retrievePaymentsByTenderType(string accessToken, int businessEntityId, System.DateTime startDate, System.DateTime endDate);

		/// <summary>
		/// This report and retrievePaymentsByTenderType above are scoped by businessEntityId, with
		/// a start and end DateTime.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TaxProfileAmountsByMerchantReport> retrieveTaxProfileAmountsByMerchant(string accessToken, int businessEntityId, System.DateTime startDate, System.DateTime endDate);

		/// <summary>
		/// Scoped by merchantId rather than businessEntityId, unlike its neighbouring reports.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<UnknownTendersBySaleDate> retrieveUnknownTendersBySaleDate(string accessToken, int merchantId, System.DateTime startDate, System.DateTime endDate);

		/// <summary>
		/// Scoped by businessEntityId over a date range.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TransactionsBySaleDateTime> retrieveTransactionsBySaleDateTime(string accessToken, int businessEntityId, System.DateTime startDate, System.DateTime endDate);

		/// <summary>
		/// Returns the same row type as retrieveTransactionsBySaleDateTime but selects by
		/// saleNumber instead of a date range.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TransactionsBySaleDateTime> retrieveTransactionsDetail(string accessToken, int businessEntityId, int saleNumber);

		/// <summary>
		/// Adds a string cardType filter alongside merchantId and the date range.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<SalesByCardType> retrieveSalesByCardType(string accessToken, int merchantId, string cardType, System.DateTime startDate, System.DateTime endDate);
		// >>> END Reports <<<

		// >>> BEGIN SaleHistory <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<SaleHistory> retrieveSaleHistory(string accessToken, int merchantId, int rows, int anchorSaleNumber, bool newer, string search, int filterType, System.DateTime? startDate, System.DateTime? endDate);

		/// <summary>
		/// Fetches one sale by merchantId and saleNumber; retrieveSaleHistory above takes nullable
		/// dates, so either bound can be null there.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		SaleDetail retrieveSaleDetail(string accessToken, int merchantId, int saleNumber);

		/// <summary>
		/// The date bounds here are plain DateTime, so both must be supplied.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<SaleDetail> retrieveSaleDetails(string accessToken, int merchantId, System.DateTime startDate, System.DateTime  endDate);
		// >>> END SaleHistory <<<

		// >>> BEGIN RefundableSaleInfo <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		RefundableSaleInfo retrieveRefundableSaleInfo(string accessToken, int merchantId, int saleNumber);
		// >>> END RefundableSaleInfo <<<

		// >>> BEGIN ResendReceipt <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void resendReceipt(string accessToken, int merchantId, int saleNumber, string eMailAddress, bool isMerchant);
		// >>> END ResendReceipt <<<

		// >>> BEGIN ReportEmail <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void sendReports(string accessToken, List<int> merchantIds, System.DateTime startDate, System.DateTime endDate, string emailAddress);
		// >>> END ReportEmail <<<

		// >>> BEGIN TaxCategory <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TaxCategory> retrieveTaxCategories(string accessToken, int merchantId);

		/// <summary>
		/// Takes merchantId and a decimal taxRate but no category identifier, and returns a single
		/// TaxCategory.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		TaxCategory updateTaxCategory(string accessToken, int merchantId, decimal taxRate);
		// >>> END TaxCategory <<<

		// >>> BEGIN TaxProfile <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TaxProfile> retrieveTaxProfiles(string accessToken, int merchantId);

		/// <summary>
		/// Inserts a profile from the TaxProfile alone.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		TaxProfile insertTaxProfile(string accessToken, TaxProfile taxProfile);

		/// <summary>
		/// Rates pass merchantId beside the TaxProfileRate, unlike insertTaxProfile.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		TaxProfileRate insertTaxProfileRate(string accessToken, int merchantId, TaxProfileRate taxProfileRate);

		/// <summary>
		/// Returns the TaxProfile after the update.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		TaxProfile updateTaxProfile(string accessToken, TaxProfile taxProfile);

		/// <summary>
		/// Same shape as insertTaxProfileRate, for updates.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		TaxProfileRate updateTaxProfileRate(string accessToken, int merchantId, TaxProfileRate taxProfileRate);

		/// <summary>
		/// newTaxProfileId defaults to 0 only for direct C# callers; proxy callers pass it
		/// explicitly.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteTaxProfile(string accessToken, int merchantId, int taxProfileId, int newTaxProfileId = 0);

		/// <summary>
		/// Needs merchantId, the profile id and the rate id together to name one rate.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		void deleteTaxProfileRate(string accessToken, int merchantId, int taxProfileId, int taxProfileRateId);
		// >>> END TaxProfile <<<

		// >>> BEGIN TenderType <<<
		[OperationContract]
		[FaultContract(typeof(ServiceFault))]
		List<TenderType> retrieveTenderTypes(string accessToken);
		// >>> END TenderType <<<

	}
}
