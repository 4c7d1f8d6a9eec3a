/*
 * Declares, as abstract methods with no bodies, the storage operations a concrete subclass must
 * supply. These cover a health status, per-merchant catalogue records and the links between them,
 * pending-sale and tender steps, refund lookups and date-range reports. Nearly every operation is
 * scoped by an int merchantId. The few that are not are keyed by a record id, a user id, or
 * nothing at all. The class holds no state and enforces no call order itself, so sequences such as
 * starting a pending sale before finalizing it rest with callers and overrides.
 */
using System.Collections.Generic;

using Telsarel.Libraries.Monitoring;
using Telsarel.Fortress.Libraries.Entities;
using Telsarel.Fortress.Libraries.Entities.Vt4;
using Telsarel.Libraries.Types;

namespace Telsarel.Fortress.Libraries.Contracts
{
    /// <summary>
    /// A subclass must override every member below, keeping these lower camel case names and exact
    /// signatures.
    /// </summary>
    public abstract class VT4DataAccess
    {
        #region "Health" Methods
        public abstract ServiceStatus getLocalHealthStatus();
        #endregion

        #region Accessory
        /// <summary>
        /// Accessories, like most catalogue records here, are addressed by merchantId together with
        /// a per-merchant number rather than by one global key.
        /// </summary>
        public abstract List<Accessory> retrieveAccessories(int merchantId);
        public abstract Accessory retrieveAccessory(int merchantId, int accessoryNumber);
        public abstract Accessory insertAccessory(Accessory accessory);
        public abstract Accessory updateAccessory(Accessory accessory);
        public abstract void deleteAccessory(int merchantId, int accessoryNumber);
        #endregion

        #region Discount
        public abstract List<Discount> retrieveDiscounts(int merchantId);
        /// <summary>
        /// Unlike accessories, a single discount is fetched and deleted by Id alone, with no
        /// merchantId, while the list is still read per merchant.
        /// </summary>
        public abstract Discount retrieveDiscount(int Id);
        public abstract Discount insertDiscount(Discount discount);
        public abstract Discount updateDiscount(Discount discount);
        public abstract void deleteDiscount(int Id);
        #endregion

        #region Item
        public abstract List<Item> retrieveItems(int merchantId);
        public abstract Item retrieveItem(int merchantId, int itemNumber);
        /// <summary>
        /// Returns an Item, not a bool. How a free UPC and a clash are told apart through that Item
        /// is left to the override.
        /// </summary>
        public abstract Item validateItemUpcIsUnique(int merchantId, string upc);
        public abstract Item insertItem(Item item);
        public abstract Item updateItem(Item item);
        public abstract void deleteItem(int merchantId, int itemNumber);
        #endregion

        #region ItemModifier
        /// <summary>
        /// Item-modifier links can be read three ways: all of them for a merchant, those of one
        /// item, or those of one modifier.
        /// </summary>
        public abstract List<ItemModifier> retrieveItemModifiersByMerchant(int merchantId);
        public abstract List<ItemModifier> retrieveItemModifiersByItem(int merchantId, int itemNumber);
        public abstract List<ItemModifier> retrieveItemModifiersByModifier(int merchantId, int modifierNumber);
        /// <summary>
        /// Links are inserted as a batch that returns a list, but they are removed one at a time by
        /// merchantId and link id.
        /// </summary>
        public abstract List<ItemModifier> insertItemModifiers(List<ItemModifier> itemModifiers);
        public abstract void deleteItemModifier(int merchantId, int id);
        #endregion

        #region ItemModifierSet
        public abstract List<ItemModifierSet> retrieveItemModifierSetsByMerchant(int merchantId);
        public abstract List<ItemModifierSet> retrieveItemModifierSetsByItem(int merchantId, int itemNumber);
        public abstract List<ItemModifierSet> retrieveItemModifierSetsByModifier(int merchantId, int modifierSetNumber);
        public abstract List<ItemModifierSet> insertItemModifierSets(List<ItemModifierSet> itemModifierSets);
        public abstract void deleteItemModifierSet(int merchantId, int id);
        #endregion

        #region ItemTaxCategory
        public abstract List<ItemTaxCategory> retrieveItemTaxCategoriesByMerchant(int merchantId);
        public abstract List<ItemTaxCategory> retrieveItemTaxCategoriesByItem(int merchantId, int itemNumber);
        /// <summary>
        /// An item tax link has no id of its own. It is identified by merchantId, itemNumber and
        /// the string taxCode together, for both reading and deleting.
        /// </summary>
        public abstract ItemTaxCategory retrieveItemTaxCategory(int merchantId, int itemNumber, string taxCode);
        public abstract ItemTaxCategory insertItemTaxCategory(ItemTaxCategory itemTaxCategory);
        public abstract void deleteItemTaxCategory(int merchantId, int itemNumber, string taxCode);
        #endregion

        #region Merchant
        /// <summary>
        /// A separate yes/no query that callers can use before deleteMerchant. The contract itself
        /// does not tie the two calls together.
        /// </summary>
        public abstract bool canDeleteMerchant(int merchantId);
        public abstract void deleteMerchant(int merchantId);
        #endregion

        #region MerchantCampaign
        /// <summary>
        /// includeData lets the caller ask for the campaign with or without its data. What is left
        /// out is decided by the override.
        /// </summary>
        public abstract MerchantCampaign retrieveMerchantCampaign(int merchantId, bool includeData);
        public abstract MerchantCampaign insertMerchantCampaign(int merchantId, MerchantCampaign merchantCampaign);
        #endregion

        #region MerchantCounter
        public abstract MerchantCounter retrieveMerchantCounter(int merchantId);
        #endregion

        #region MerchantTenderType
        /// <summary>
        /// Takes a requested blockSize and returns a single int. The contract does not say which
        /// number of the block that is, so check the override before relying on it.
        /// </summary>
        public abstract int getNextInvoiceBlock(int merchantId, int blockSize);
        public abstract List<MerchantTenderType> retrieveMerchantTenderTypes(int merchantId);
        /// <summary>
        /// Merchant tender types are updated as a whole list, and there is no single-row insert or
        /// delete.
        /// </summary>
        public abstract List<MerchantTenderType> updateMerchantTenderTypes(List<MerchantTenderType> merchantTenderTypes);
        #endregion

        #region Modifier
        public abstract List<Modifier> retrieveModifiers(int merchantId);
        public abstract Modifier retrieveModifier(int merchantId, int modifierNumber);
        public abstract Modifier insertModifier(Modifier modifier);
        public abstract Modifier updateModifier(Modifier modifier);
        public abstract void deleteModifier(int merchantId, int modifierNumber);
        #endregion

        #region ModifierSet
        public abstract List<ModifierSet> retrieveModifierSets(int merchantId);
        public abstract ModifierSet retrieveModifierSet(int merchantId, int modifierSetNumber);
        public abstract ModifierSet insertModifierSet(ModifierSet modifierSet);
        public abstract ModifierSet updateModifierSet(ModifierSet modifierSet);
        public abstract void deleteModifierSet(int merchantId, int modifierSetNumber);
        #endregion

        #region ModifierSetModifier
        public abstract List<ModifierSetModifier> retrieveModifierSetModifiersByMerchant(int merchantId);
        public abstract List<ModifierSetModifier> retrieveModifierSetModifiersByModifierSet(int merchantId, int modifierSetNumber);
        public abstract List<ModifierSetModifier> retrieveModifierSetModifiersByModifier(int merchantId, int modifierNumber);
        public abstract List<ModifierSetModifier> insertModifierSetModifiers(List<ModifierSetModifier> modifierSetModifiers);
        public abstract void deleteModifierSetModifier(int merchantId, int id);
        #endregion

        #region RefundableSales
        /// <summary>
        /// All three refund reads share merchantId and saleNumber, so the sale info, items and
        /// tenders of one sale are fetched by separate calls.
        /// </summary>
        public abstract RefundableSaleInfo retrieveRefundableSaleInfo(int merchantId, int saleNumber);
        public abstract List<RefundableSaleItem> retrieveRefundableSaleItems(int merchantId, int saleNumber);
        public abstract List<RefundableTender> retrieveRefundableTenders(int merchantId, int saleNumber);
        #endregion

        #region Reporting
        /// <summary>
        /// Every report here except retrieveTransactionsDetail takes a startDate and endDate.
        /// Whether the end bound is inclusive is decided by the override.
        /// </summary>
        public abstract List<TenderReport> retrieveTenderReport(int merchantId, System.DateTime startDate, System.DateTime endDate);
        public abstract List<SaleReport> retrieveSaleReport(int merchantId, System.DateTime startDate, System.DateTime endDate);
        /// <summary>
        /// This report and two others accept a list of merchant ids so that one call can cover
        /// several merchants. The remaining reports take a single merchantId.
        /// </summary>
        public abstract List<PaymentsByTenderType> retrievePaymentsByTenderType(List<int> merchantIds, System.DateTime startDate, System.DateTime endDate);
        public abstract List<TaxProfileAmountsByMerchant> retrieveTaxProfilesByMerchant(List<int> merchantIds, System.DateTime startDate, System.DateTime endDate);
        public abstract List<UnknownTendersBySaleDate> retrieveUnknownTendersBySaleDate(int merchantId, System.DateTime startDate, System.DateTime endDate);
        public abstract List<TransactionsBySaleDateTime> retrieveTransactionsBySaleDateTime(List<int> merchantIds, System.DateTime startDate, System.DateTime endDate);
        /// <summary>
        /// Adds a cardType string filter on top of the merchant and date range.
        /// </summary>
        public abstract List<SalesByCardType> retrieveSalesByCardType(int merchantId, string cardType, System.DateTime startDate, System.DateTime endDate);
        public abstract List<TransactionsDetail> retrieveTransactionsDetail(int merchantId, int saleNumber);
        public abstract List<ItemReport> retrieveItemReport(int merchantId, System.DateTime startDate, System.DateTime endDate);
        #endregion

        #region Sale
        /// <summary>
        /// Keyed only by userId, with no merchantId, as is hasPossiblyCompletedOffline below.
        /// </summary>
        public abstract PendingInfo hasPendingSale(int userId);
        public abstract PendingInfo hasPossiblyCompletedOffline(int userId);

        public abstract Sale retrieveSale(int merchantId, int saleNumber);
        /// <summary>
        /// A pending sale goes through start and update calls, then a finalize or cancel call that
        /// takes the keys and userId rather than the Sale object.
        /// </summary>
        public abstract Sale startPendingSale(Sale sale);
        public abstract Sale updatePendingSale(Sale sale);
        public abstract Sale finalizePendingSale(int merchantId, int saleNumber, int userId);
        public abstract void cancelPendingSale(int merchantId, int saleNumber, int userId);
        public abstract void tenderOutstanding(List<Tender> tenders);
        public abstract void updatePendingSaleCompletedOffline(int merchantId, int saleNumber, int userId);

        /// <summary>
        /// Takes a complete Sale directly, separately from the pending-sale calls above.
        /// </summary>
        public abstract Sale finalizeSale(Sale sale);
        public abstract SaleDiscount retrieveSaleDiscount(int merchantId, int saleNumber);
        /// <summary>
        /// Besides search text and an int filterType whose values are not defined here, it takes
        /// rows, anchorSaleNumber and newer. The dates are nullable, so either bound can be left
        /// unset.
        /// </summary>
        public abstract List<SaleHistory> retrieveSaleHistory(int merchantId, int rows, int anchorSaleNumber, bool newer, string search, int filterType, System.DateTime? startDate, System.DateTime? endDate);
        public abstract List<SaleHistory> retrieveRefunds(int merchantId, int saleNumber);
        #endregion

        #region ShelfCategory
        public abstract List<ShelfCategory> retrieveShelfCategories(int merchantId);
        public abstract ShelfCategory retrieveShelfCategory(int merchantId, int shelfCategoryNumber);
        public abstract ShelfCategory insertShelfCategory(ShelfCategory shelfCategory);
        public abstract ShelfCategory updateShelfCategory(ShelfCategory shelfCategory);
        public abstract void deleteShelfCategory(int merchantId, int shelfCategoryNumber);
        #endregion

        #region ShelfCategoryItem
        /// <summary>
        /// Same pattern as the item-modifier links: three ways to read, batch insert, and single
        /// delete by id.
        /// </summary>
        public abstract List<ShelfCategoryItem> retrieveShelfCategoryItemsByMerchant(int merchantId);
        public abstract List<ShelfCategoryItem> retrieveShelfCategoryItemsByShelfCategory(int merchantId, int shelfCategoryNumber);
        public abstract List<ShelfCategoryItem> retrieveShelfCategoryItemsByItem(int merchantId, int itemNumber);
        public abstract List<ShelfCategoryItem> insertShelfCategoryItems(List<ShelfCategoryItem> shelfCategoryItems);
        public abstract void deleteShelfCategoryItem(int merchantId, int id);
        #endregion

        #region TaxProfile
        public abstract List<TaxProfile> retrieveTaxProfiles(int merchantId);
        /// <summary>
        /// A tax profile is fetched and deleted by taxProfileId alone, but listed per merchant.
        /// </summary>
        public abstract TaxProfile retrieveTaxProfile(int taxProfileId);
        /// <summary>
        /// The argument order is profileName first and merchantId second, the reverse of most
        /// methods here.
        /// </summary>
        public abstract TaxProfile retrieveTaxProfileByProfileName(string profileName, int merchantId);
        public abstract TaxProfile insertTaxProfile(TaxProfile taxProfile);
        public abstract TaxProfile updateTaxProfile(TaxProfile taxProfile);
        public abstract void deleteTaxProfile(int taxProfileId);
        #endregion

        #region TaxProfileRate
        /// <summary>
        /// Deleting a rate needs both the profile id and the rate id, and rates have no read method
        /// of their own.
        /// </summary>
        public abstract void deleteTaxProfileRate(int taxProfileId, int taxProfileRateId);
        public abstract TaxProfileRate insertTaxProfileRate(TaxProfileRate taxProfileRate);
        public abstract TaxProfileRate updateTaxProfileRate(TaxProfileRate taxProfileRate);
        #endregion

        #region TaxCategory
        public abstract List<TaxCategory> retrieveTaxCategories(int merchantId);
        public abstract TaxCategory retrieveTaxCategory(int merchantId, string taxCode);
        public abstract TaxCategory insertTaxCategory(TaxCategory taxCategory);
        public abstract TaxCategory updateTaxCategory(TaxCategory taxCategory);
        public abstract void deleteTaxCategory(int merchantId, string taxCode);
        #endregion

        #region Tender
        /// <summary>
        /// A tender is started, then finalized or cancelled, and each step takes and returns the
        /// whole Tender.
        /// </summary>
        public abstract Tender startTender(Tender tender);
        public abstract Tender finalizeTender(Tender tender);
        public abstract Tender cancelTender(Tender tender);
        #endregion

        #region TenderType
        /// <summary>
        /// Tender types take no merchantId, and there is no delete method for them.
        /// </summary>
        public abstract List<TenderType> retrieveTenderTypes();
        public abstract TenderType retrieveTenderType(int id);
        public abstract TenderType insertTenderType(TenderType tenderType);
        public abstract TenderType updateTenderType(TenderType tenderType);
        #endregion
    }
}
