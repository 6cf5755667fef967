/*
 * Maps each kind of transfer row on the main form to its batch date, its batch code, whether it
 * may be selected, the selection set it belongs to, and a description of what to delete in the
 * destination database. Each helper takes an untyped value and runs a chain of `as` casts over the
 * same item classes. The first cast that succeeds decides the result, and a null or unrecognized
 * value falls through to a default: an empty string, false, nothing added, or null.
 * ClearCurrentSelection empties one of the form's selection sets chosen by the definition key, and
 * AddCurrentSelection puts a row's id into the set for its class. BuildCleanupTarget builds the
 * cleanup description, mostly through T, which returns null for a blank table, a blank id column
 * or an empty id, while treasury, monthly payroll and foreign purchase settings get their own
 * shapes.
 */
using System;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns the date text of a dated document or operation row. Coding, master and any other
        /// values, including null, get an empty string because no cast below matches them.
        /// </summary>
        private static string GetBatchDate(object value)
        {
            // A manual document reports SanadDate, receipts and issues report their own stock
            // dates, and every operation class reports OperationDate.
            var sanad = value as ManualAccountingDocumentItem; if (sanad != null) return sanad.SanadDate;
            var receipt = value as InventoryReceiptItem; if (receipt != null) return receipt.ReceiptStockDate;
            var issue = value as InventoryIssueItem; if (issue != null) return issue.OrderStockDate;
            var invOperation = value as InventoryOperationItem; if (invOperation != null) return invOperation.OperationDate;
            var salesOperation = value as SalesOperationItem; if (salesOperation != null) return salesOperation.OperationDate;
            var treasuryOperation = value as TreasuryOperationItem; if (treasuryOperation != null) return treasuryOperation.OperationDate;
            var fixedAssetOperation = value as FixedAssetOperationItem; if (fixedAssetOperation != null) return fixedAssetOperation.OperationDate;
            var payrollOperation = value as PayrollOperationItem; if (payrollOperation != null) return payrollOperation.OperationDate;
            var productionOperation = value as ProductionOperationItem; if (productionOperation != null) return productionOperation.OperationDate;
            var foreignPurchaseOperation = value as ForeignPurchaseOperationItem; if (foreignPurchaseOperation != null) return foreignPurchaseOperation.OperationDate;
            return string.Empty;
        }

        /// <summary>
        /// Returns the code or number shown for a row: account code, detail id, sub-detail code,
        /// document number, master Code or operation number, depending on the class. Null or
        /// unrecognized values yield an empty string.
        /// </summary>
        private static string GetBatchCode(object value)
        {
            var coding = value as CodingAccountItem; if (coding != null) return coding.AccCode;
            // DetailId is nullable, so a missing id becomes an empty string. A present id is
            // formatted with the invariant culture, so 1234 becomes "1234" whatever the user's
            // regional settings are.
            var detailGroup = value as DetailGroupItem; if (detailGroup != null) return detailGroup.DetailId.HasValue ? detailGroup.DetailId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            var subDetail = value as SubDetailItem; if (subDetail != null) return subDetail.SubDetailCode;
            var sanad = value as ManualAccountingDocumentItem; if (sanad != null) return sanad.SanadNo;
            var inv = value as InventoryMasterItem; if (inv != null) return inv.Code;
            var receipt = value as InventoryReceiptItem; if (receipt != null) return receipt.ReceiptStockNo;
            var issue = value as InventoryIssueItem; if (issue != null) return issue.OrderStockNo;
            var invOperation = value as InventoryOperationItem; if (invOperation != null) return invOperation.OperationNo;
            var sales = value as SalesMasterItem; if (sales != null) return sales.Code;
            var salesOperation = value as SalesOperationItem; if (salesOperation != null) return salesOperation.OperationNo;
            var treasury = value as TreasuryMasterItem; if (treasury != null) return treasury.Code;
            var treasuryOperation = value as TreasuryOperationItem; if (treasuryOperation != null) return treasuryOperation.OperationNo;
            var fixedAsset = value as FixedAssetMasterItem; if (fixedAsset != null) return fixedAsset.Code;
            var fixedAssetOperation = value as FixedAssetOperationItem; if (fixedAssetOperation != null) return fixedAssetOperation.OperationNo;
            var payroll = value as PayrollMasterItem; if (payroll != null) return payroll.Code;
            var payrollOperation = value as PayrollOperationItem; if (payrollOperation != null) return payrollOperation.OperationNo;
            var production = value as ProductionMasterItem; if (production != null) return production.Code;
            var productionOperation = value as ProductionOperationItem; if (productionOperation != null) return productionOperation.OperationNo;
            var foreignPurchase = value as ForeignPurchaseMasterItem; if (foreignPurchase != null) return foreignPurchase.Code;
            var foreignPurchaseOperation = value as ForeignPurchaseOperationItem; if (foreignPurchaseOperation != null) return foreignPurchaseOperation.OperationNo;
            return string.Empty;
        }

        /// <summary>
        /// Asks the row itself whether it may be picked for transfer by reading its
        /// CanSelectForTransfer flag. A null or unrecognized value returns false, so such a row is
        /// reported as not selectable.
        /// </summary>
        private static bool CanSelectForTransfer(object value)
        {
            var coding = value as CodingAccountItem; if (coding != null) return coding.CanSelectForTransfer;
            var detailGroup = value as DetailGroupItem; if (detailGroup != null) return detailGroup.CanSelectForTransfer;
            var subDetail = value as SubDetailItem; if (subDetail != null) return subDetail.CanSelectForTransfer;
            var sanad = value as ManualAccountingDocumentItem; if (sanad != null) return sanad.CanSelectForTransfer;
            var inv = value as InventoryMasterItem; if (inv != null) return inv.CanSelectForTransfer;
            var receipt = value as InventoryReceiptItem; if (receipt != null) return receipt.CanSelectForTransfer;
            var issue = value as InventoryIssueItem; if (issue != null) return issue.CanSelectForTransfer;
            var invOperation = value as InventoryOperationItem; if (invOperation != null) return invOperation.CanSelectForTransfer;
            var sales = value as SalesMasterItem; if (sales != null) return sales.CanSelectForTransfer;
            var salesOperation = value as SalesOperationItem; if (salesOperation != null) return salesOperation.CanSelectForTransfer;
            var treasury = value as TreasuryMasterItem; if (treasury != null) return treasury.CanSelectForTransfer;
            var treasuryOperation = value as TreasuryOperationItem; if (treasuryOperation != null) return treasuryOperation.CanSelectForTransfer;
            var fixedAsset = value as FixedAssetMasterItem; if (fixedAsset != null) return fixedAsset.CanSelectForTransfer;
            var fixedAssetOperation = value as FixedAssetOperationItem; if (fixedAssetOperation != null) return fixedAssetOperation.CanSelectForTransfer;
            var payroll = value as PayrollMasterItem; if (payroll != null) return payroll.CanSelectForTransfer;
            var payrollOperation = value as PayrollOperationItem; if (payrollOperation != null) return payrollOperation.CanSelectForTransfer;
            var production = value as ProductionMasterItem; if (production != null) return production.CanSelectForTransfer;
            var productionOperation = value as ProductionOperationItem; if (productionOperation != null) return productionOperation.CanSelectForTransfer;
            var foreignPurchase = value as ForeignPurchaseMasterItem; if (foreignPurchase != null) return foreignPurchase.CanSelectForTransfer;
            var foreignPurchaseOperation = value as ForeignPurchaseOperationItem; if (foreignPurchaseOperation != null) return foreignPurchaseOperation.CanSelectForTransfer;
            return false;
        }

        /// <summary>
        /// Empties at most one selection set, chosen from the definition's key. A key that matches
        /// no branch clears nothing. Both item and item.Key must be non-null, because Key.Equals is
        /// called on them directly.
        /// </summary>
        private void ClearCurrentSelection(TransferSelectionItemDefinition item)
        {
            // The first six keys are compared literally, ignoring case, and the Is...Item
            // predicates are tried after them in order. The first true branch wins. Within each
            // area the operation test comes before the master test, so a definition that meets
            // both clears only the operation set.
            if (item.Key.Equals("FIN.CODING", StringComparison.OrdinalIgnoreCase)) selectedCodingIds.Clear();
            else if (item.Key.Equals("FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) selectedDetailGroupIds.Clear();
            else if (item.Key.Equals("FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) selectedSubDetailIds.Clear();
            else if (item.Key.Equals("FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) selectedManualDocumentIds.Clear();
            else if (item.Key.Equals("INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) selectedInventoryReceiptIds.Clear();
            else if (item.Key.Equals("INV.ISSUE", StringComparison.OrdinalIgnoreCase)) selectedInventoryIssueIds.Clear();
            else if (IsRemainingInventoryOperationItem(item)) selectedInventoryOperationIds.Clear();
            else if (IsInventoryMasterItem(item)) selectedInventoryIds.Clear();
            else if (IsSalesOperationItem(item)) selectedSalesOperationIds.Clear();
            else if (IsSalesMasterItem(item)) selectedSalesMasterIds.Clear();
            else if (IsTreasuryOperationItem(item)) selectedTreasuryOperationIds.Clear();
            else if (IsTreasuryMasterItem(item)) selectedTreasuryMasterIds.Clear();
            else if (IsFixedAssetOperationItem(item)) selectedFixedAssetOperationIds.Clear();
            else if (IsFixedAssetMasterItem(item)) selectedFixedAssetMasterIds.Clear();
            else if (IsPayrollOperationItem(item)) selectedPayrollOperationIds.Clear();
            else if (IsPayrollMasterItem(item)) selectedPayrollMasterIds.Clear();
            else if (IsProductionOperationItem(item)) selectedProductionOperationIds.Clear();
            else if (IsProductionMasterItem(item)) selectedProductionMasterIds.Clear();
            else if (IsForeignPurchaseOperationItem(item)) selectedForeignPurchaseOperationIds.Clear();
            else if (IsForeignPurchaseMasterItem(item)) selectedForeignPurchaseMasterIds.Clear();
        }

        /// <summary>
        /// Records a row's identifier in the selection set for its class. Coding, detail group,
        /// sub-detail, document, receipt and issue rows use their own global id property, master
        /// rows use GlobalId, and operation rows use OperationId. Each branch returns after adding,
        /// so at most one set is touched.
        /// </summary>
        private void AddCurrentSelection(object value)
        {
            var coding = value as CodingAccountItem; if (coding != null) { selectedCodingIds.Add(coding.GAccId); return; }
            var detailGroup = value as DetailGroupItem; if (detailGroup != null) { selectedDetailGroupIds.Add(detailGroup.GDetailId); return; }
            var subDetail = value as SubDetailItem; if (subDetail != null) { selectedSubDetailIds.Add(subDetail.GSubDetailId); return; }
            var sanad = value as ManualAccountingDocumentItem; if (sanad != null) { selectedManualDocumentIds.Add(sanad.GSanadId); return; }
            // Every inventory master kind, whether group, item or other, goes into the same
            // selectedInventoryIds set.
            var inv = value as InventoryMasterItem; if (inv != null) { selectedInventoryIds.Add(inv.GlobalId); return; }
            var receipt = value as InventoryReceiptItem; if (receipt != null) { selectedInventoryReceiptIds.Add(receipt.GReceiptStockId); return; }
            var issue = value as InventoryIssueItem; if (issue != null) { selectedInventoryIssueIds.Add(issue.GOrderStockId); return; }
            var invOperation = value as InventoryOperationItem; if (invOperation != null) { selectedInventoryOperationIds.Add(invOperation.OperationId); return; }
            var sales = value as SalesMasterItem; if (sales != null) { selectedSalesMasterIds.Add(sales.GlobalId); return; }
            var salesOperation = value as SalesOperationItem; if (salesOperation != null) { selectedSalesOperationIds.Add(salesOperation.OperationId); return; }
            var treasury = value as TreasuryMasterItem; if (treasury != null) { selectedTreasuryMasterIds.Add(treasury.GlobalId); return; }
            var treasuryOperation = value as TreasuryOperationItem; if (treasuryOperation != null) { selectedTreasuryOperationIds.Add(treasuryOperation.OperationId); return; }
            var fixedAsset = value as FixedAssetMasterItem; if (fixedAsset != null) { selectedFixedAssetMasterIds.Add(fixedAsset.GlobalId); return; }
            var fixedAssetOperation = value as FixedAssetOperationItem; if (fixedAssetOperation != null) { selectedFixedAssetOperationIds.Add(fixedAssetOperation.OperationId); return; }
            var payroll = value as PayrollMasterItem; if (payroll != null) { selectedPayrollMasterIds.Add(payroll.GlobalId); return; }
            var payrollOperation = value as PayrollOperationItem; if (payrollOperation != null) { selectedPayrollOperationIds.Add(payrollOperation.OperationId); return; }
            var production = value as ProductionMasterItem; if (production != null) { selectedProductionMasterIds.Add(production.GlobalId); return; }
            var productionOperation = value as ProductionOperationItem; if (productionOperation != null) { selectedProductionOperationIds.Add(productionOperation.OperationId); return; }
            var foreignPurchase = value as ForeignPurchaseMasterItem; if (foreignPurchase != null) { selectedForeignPurchaseMasterIds.Add(foreignPurchase.GlobalId); return; }
            // The last branch needs no return because the method ends here. A value of any other
            // class, or null, leaves every set unchanged.
            var foreignPurchaseOperation = value as ForeignPurchaseOperationItem; if (foreignPurchaseOperation != null) selectedForeignPurchaseOperationIds.Add(foreignPurchaseOperation.OperationId);
        }

        /// <summary>
        /// Describes what must be deleted in the destination for one selected row, or returns null
        /// when no usable target can be formed. Most classes go through T with a fixed table or a
        /// table supplied by the row. Master data passes Guid.Empty as the accounting document id,
        /// and operations pass the row's own document id.
        /// </summary>
        private DestinationCleanupTarget BuildCleanupTarget(TransferSelectionItemDefinition item, object value)
        {
            // Coding, detail group and sub-detail rows carry no accounting document, so Guid.Empty
            // fills that slot. The display text differs by class: a sub-detail with code "12" and
            // name "Cash" shows as "12 - Cash".
            var coding = value as CodingAccountItem; if (coding != null) return T("tblCoding", "GAccID", coding.GAccId, Guid.Empty, coding.AccCode);
            var detailGroup = value as DetailGroupItem; if (detailGroup != null) return T("tblDetailGroup", "GDetailID", detailGroup.GDetailId, Guid.Empty, detailGroup.DetailName);
            var subDetail = value as SubDetailItem; if (subDetail != null) return T("tblSubDetailGroup", "GSubDetailID", subDetail.GSubDetailId, Guid.Empty, subDetail.SubDetailCode + " - " + subDetail.SubDetailName);
            // A manual document is itself the accounting document, so GSanadId fills both the row
            // id and the accounting document id. Its display joins the number and the date with "
            // - ".
            var sanad = value as ManualAccountingDocumentItem; if (sanad != null) return T("tblSanad", "GSanadID", sanad.GSanadId, sanad.GSanadId, sanad.SanadNo + " - " + sanad.SanadDate);
            var inv = value as InventoryMasterItem; if (inv != null)
            {
                // Inventory master items split three ways: KalaGroup, Kala, and every other kind
                // maps to tblInv.
                return inv.Kind == InventoryMasterKind.KalaGroup ? T("KalaGroup", "GGroupID", inv.GlobalId, Guid.Empty, inv.Code)
                    : inv.Kind == InventoryMasterKind.Kala ? T("tblKala", "GKalaID", inv.GlobalId, Guid.Empty, inv.Code)
                    : T("tblInv", "GInvID", inv.GlobalId, Guid.Empty, inv.Code);
            }
            // Receipt and issue rows map to their stock tables and are keyed by their own global
            // ids. An empty id makes T return null.
            var receipt = value as InventoryReceiptItem; if (receipt != null) return T("tblReceiptStock", "GReceiptStockID", receipt.GReceiptStockId, Guid.Empty, receipt.ReceiptStockNo);
            var issue = value as InventoryIssueItem; if (issue != null) return T("tblOrderStock", "GOrderStockID", issue.GOrderStockId, Guid.Empty, issue.OrderStockNo);
            var invOperation = value as InventoryOperationItem; if (invOperation != null)
            {
                // Any inventory operation kind other than WarehouseTransfer or StockAdjustment maps to
                // KalaAssembly.
                return invOperation.Kind == InventoryOperationKind.WarehouseTransfer ? T("tblTransfer", "GTransferID", invOperation.OperationId, Guid.Empty, invOperation.OperationNo)
                    : invOperation.Kind == InventoryOperationKind.StockAdjustment ? T("StockInventoryBalancing", "GStockInventoryBalancingID", invOperation.OperationId, Guid.Empty, invOperation.OperationNo)
                    : T("KalaAssembly", "GKalaAssemblyID", invOperation.OperationId, Guid.Empty, invOperation.OperationNo);
            }
            var sales = value as SalesMasterItem; if (sales != null)
            {
                // Any sales master kind other than Service or SaleElement maps to Branches.
                return sales.Kind == SalesMasterKind.Service ? T("ServiceInfo", "GServiceID", sales.GlobalId, Guid.Empty, sales.Code)
                    : sales.Kind == SalesMasterKind.SaleElement ? T("SaleElement", "GSaleElementsID", sales.GlobalId, Guid.Empty, sales.Code)
                    : T("Branches", "GBranchId", sales.GlobalId, Guid.Empty, sales.Code);
            }
            var salesOperation = value as SalesOperationItem; if (salesOperation != null)
            {
                // Only SaleFactor maps to the sale invoice table; every other sales operation kind is
                // treated as a return.
                return salesOperation.Kind == SalesOperationKind.SaleFactor ? T("SaleFactorMaster", "GSaleFactorMasterID", salesOperation.OperationId, Guid.Empty, salesOperation.OperationNo)
                    : T("SaleReturnFactorMaster", "GSaleReturnFactorMasterID", salesOperation.OperationId, Guid.Empty, salesOperation.OperationNo);
            }
            // Treasury master rows supply their own table and id column names, so a row with a
            // blank TableName or IdColumn yields null from T.
            var treasury = value as TreasuryMasterItem; if (treasury != null) return T(treasury.TableName, treasury.IdColumn, treasury.GlobalId, Guid.Empty, treasury.Code);
            var treasuryOperation = value as TreasuryOperationItem;
            if (treasuryOperation != null)
            {
                // A standalone cash-desk row without its own master table is cleaned
                // up through its accounting document alone.
                bool direct = treasuryOperation.Kind == TreasuryOperationKind.FundsTransfer;
                // Only a FundsTransfer row with no master table or id column is removed through
                // its accounting document alone; with no document id it yields null, so nothing is
                // queued for removal.
                if (direct && (string.IsNullOrWhiteSpace(treasuryOperation.MasterTable)
                    || string.IsNullOrWhiteSpace(treasuryOperation.MasterIdColumn)))
                    return treasuryOperation.AccountingDocumentId == Guid.Empty ? null
                        : new DestinationCleanupTarget { DeleteAccountingDocumentOnly = true, AccountingDocumentId = treasuryOperation.AccountingDocumentId, DisplayText = treasuryOperation.OperationNo };
                // Every treasury kind that reaches this point becomes an ordinary root-row target
                // with the operation's accounting document id attached. That includes a
                // FundsTransfer that has both a master table and an id column.
                var target = T(treasuryOperation.MasterTable, treasuryOperation.MasterIdColumn, treasuryOperation.OperationId, treasuryOperation.AccountingDocumentId, treasuryOperation.OperationNo);
                // T returns null for a blank master table, a blank id column or an empty
                // OperationId. Returning early here keeps the ProtectedTables additions below from
                // running on a null target.
                if (target == null) return null;
                // Receipt adds tblChkd, Payment adds both tblCheckDetail and tblChkd, paid-check
                // pass and cancel add tblCheckDetail, card-reader settlement adds DefineKartKhan,
                // and the eight received-check kinds add tblChkd. Any other kind leaves
                // ProtectedTables as constructed.
                if (treasuryOperation.Kind == TreasuryOperationKind.Receipt) target.ProtectedTables.Add("tblChkd");
                if (treasuryOperation.Kind == TreasuryOperationKind.Payment)
                {
                    target.ProtectedTables.Add("tblCheckDetail");
                    target.ProtectedTables.Add("tblChkd");
                }
                // These are separate if statements, not an else chain. Because Kind holds a single
                // value, only the block for that value adds names for a given row.
                if (treasuryOperation.Kind == TreasuryOperationKind.PaidCheckPass || treasuryOperation.Kind == TreasuryOperationKind.PaidCheckCancel)
                    target.ProtectedTables.Add("tblCheckDetail");
                if (treasuryOperation.Kind == TreasuryOperationKind.CardReaderSettlement) target.ProtectedTables.Add("DefineKartKhan");
                if (treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckMove || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckCash
                    || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckToBank || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckPass
                    || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckProtestBank || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckReturnSpent
                    || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckProtestSpent
                    || treasuryOperation.Kind == TreasuryOperationKind.ReceivedCheckReturnCustomer) target.ProtectedTables.Add("tblChkd");
                // The returned target carries the protected names together with the root table, id
                // column, operation id and accounting document id set by T.
                return target;
            }
            // Fixed asset, payroll and production master rows name their own table and id column,
            // as treasury masters do, and pass Guid.Empty for the accounting document.
            var fixedAsset = value as FixedAssetMasterItem; if (fixedAsset != null) return T(fixedAsset.TableName, fixedAsset.IdColumn, fixedAsset.GlobalId, Guid.Empty, fixedAsset.Code);
            // Fixed asset operations use the master table, id column and accounting document id
            // stored on the row itself.
            var fixedAssetOperation = value as FixedAssetOperationItem; if (fixedAssetOperation != null) return T(fixedAssetOperation.MasterTable, fixedAssetOperation.MasterIdColumn, fixedAssetOperation.OperationId, fixedAssetOperation.AccountingDocumentId, fixedAssetOperation.OperationNo);
            var payroll = value as PayrollMasterItem; if (payroll != null) return T(payroll.TableName, payroll.IdColumn, payroll.GlobalId, Guid.Empty, payroll.Code);
            var payrollOperation = value as PayrollOperationItem;
            if (payrollOperation != null)
            {
                // A monthly payroll batch is deleted by financial year and month instead of by a
                // single row id. It therefore skips T: no id column or row id is set, and T's
                // checks on table and id do not apply.
                if (payrollOperation.IsMonthlyBatch) return new DestinationCleanupTarget {
                    DeleteByYearMonth = true, RootTable = payrollOperation.MasterTable,
                    FinancialYear = payrollOperation.FinancialYear, Month = payrollOperation.Month,
                    AccountingDocumentId = payrollOperation.AccountingDocumentId, DisplayText = payrollOperation.OperationNo };
                // A payroll operation that is not a monthly batch is a single row and goes through
                // T like the other operations.
                return T(payrollOperation.MasterTable, payrollOperation.MasterIdColumn, payrollOperation.OperationId, payrollOperation.AccountingDocumentId, payrollOperation.OperationNo);
            }
            var production = value as ProductionMasterItem; if (production != null) return T(production.TableName, production.IdColumn, production.GlobalId, Guid.Empty, production.Code);
            // Production operations follow the same pattern: table, id column and document id all
            // come from the row.
            var productionOperation = value as ProductionOperationItem; if (productionOperation != null) return T(productionOperation.MasterTable, productionOperation.MasterIdColumn, productionOperation.OperationId, productionOperation.AccountingDocumentId, productionOperation.OperationNo);
            // Foreign purchase operations are tested before foreign purchase master rows here. The
            // order changes the result only if one of these classes derives from the other.
            var foreignPurchaseOperation = value as ForeignPurchaseOperationItem; if (foreignPurchaseOperation != null) return T(foreignPurchaseOperation.MasterTable, foreignPurchaseOperation.MasterIdColumn, foreignPurchaseOperation.OperationId, foreignPurchaseOperation.AccountingDocumentId, foreignPurchaseOperation.OperationNo);
            var foreignPurchaseMaster = value as ForeignPurchaseMasterItem;
            // Foreign purchase settings are removed as a whole bundle of tables.
            if (foreignPurchaseMaster != null)
            {
                // The bundle target sets no root table or id column. It carries the master's
                // GlobalId as RootId, its Name as display text, and the pair of tables added
                // below. Because it does not pass through T, an empty GlobalId does not turn it
                // into null.
                var bundle = new DestinationCleanupTarget { DeleteWholeTableBundle = true, DisplayText = foreignPurchaseMaster.Name, RootId = foreignPurchaseMaster.GlobalId };
                // Each kind owns exactly two tables: Cost, PaymentMethod, and every other kind
                // falls through to the last pair.
                if (foreignPurchaseMaster.Kind == ForeignPurchaseMasterKind.Cost)
                {
                    bundle.BundleTables.Add("FOCostKind");
                    bundle.BundleTables.Add("FOCostInfo");
                }
                else if (foreignPurchaseMaster.Kind == ForeignPurchaseMasterKind.PaymentMethod)
                {
                    bundle.BundleTables.Add("NahvehPardakhtForProferma");
                    bundle.BundleTables.Add("BuyTypeForProferma");
                }
                else
                {
                    bundle.BundleTables.Add("EnterAndExitKala");
                    bundle.BundleTables.Add("HamlType");
                }
                return bundle;
            }
            // Any other class, or a null value, produces no cleanup target.
            return null;
        }

        /// <summary>
        /// Builds a plain root-row target and rejects incomplete input. A blank or whitespace
        /// table, a blank id column or an empty row id returns null. For example, T("tblCoding",
        /// "GAccID", Guid.Empty, Guid.Empty, "101") returns null, while the same call with a
        /// non-empty id returns a target. The accounting document id is stored as given, so
        /// Guid.Empty is accepted there.
        /// </summary>
        private static DestinationCleanupTarget T(string table, string idColumn, Guid id, Guid sanadId, string display)
        {
            if (string.IsNullOrWhiteSpace(table) || string.IsNullOrWhiteSpace(idColumn) || id == Guid.Empty) return null;
            // Only these five properties are set. The delete-mode flags and the protected and
            // bundle table lists keep whatever DestinationCleanupTarget gives them on
            // construction.
            return new DestinationCleanupTarget { RootTable = table, RootIdColumn = idColumn, RootId = id, AccountingDocumentId = sanadId, DisplayText = display };
        }

        /// <summary>
        /// Reports whether a transfer definition is one of the listed treasury kinds: any key
        /// starting with "TR.RC.", plus the exact keys "TR.PAYMENT", "TR.PAIDCHECKPASS" and
        /// "TR.PAIDCHECKCANCEL". All comparisons ignore case. A null item or null key returns false
        /// instead of throwing.
        /// </summary>
        private static bool IsStateSynchronizingTreasuryItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            // "tr.rc.move" matches through the case-insensitive prefix test, but "TR.PAYMENTS"
            // does not, because the payment key must match exactly.
            return item.Key != null && ((item.Key.StartsWith("TR.RC.", StringComparison.OrdinalIgnoreCase)
                || item.Key.Equals("TR.PAYMENT", StringComparison.OrdinalIgnoreCase)
                || item.Key.Equals("TR.PAIDCHECKPASS", StringComparison.OrdinalIgnoreCase))
                || item.Key.Equals("TR.PAIDCHECKCANCEL", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// When called with disposing true, releases the component container held by the form, then
        /// lets the base Form run its own disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base call runs whether or not components exists and whatever the value of
            // disposing, so the Form's own cleanup always runs.
            base.Dispose(disposing);
        }
    }
}
