/*
 * Turns one selected value into a description of destination rows to remove, or null when there is
 * nothing to target. It finds the value's runtime type through a chain of `as` casts and returns
 * at the first match, so the order of the checks decides which branch wins. Most branches pass a
 * root table, id column, id, accounting-document id and display text to `T`, which drops any
 * target missing the table, the column or the id. Treasury, payroll and foreign-purchase master
 * values can instead get a document-only target, a year-and-month target or a bundle of tables.
 * Callers must treat null as "nothing to clean up", because unmatched types and incomplete data
 * both produce it.
 */
using System;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    internal static class BatchDestinationTargets
    {
        /// <summary>
        /// Returns a new target for each call. The result is null when `value` is null, when its
        /// type matches no branch, or when `T` rejects the data. A value is handled by the first
        /// branch whose cast succeeds, so a type that derives from an earlier-checked type never
        /// reaches its own branch.
        /// </summary>
        internal static DestinationCleanupTarget BuildCleanupTarget(
            TransferSelectionItemDefinition item,
            object value)
        {
            var account = value as CodingAccountItem;
            // Master-data items such as this one have no accounting document, so they pass
            // `Guid.Empty` as the document id.
            if (account != null) return T("tblCoding", "GAccID", account.GAccId, Guid.Empty, account.AccCode);

            var group = value as DetailGroupItem;
            if (group != null) return T("tblDetailGroup", "GDetailID", group.GDetailId, Guid.Empty, group.DetailName);

            var subDetail = value as SubDetailItem;
            if (subDetail != null) return T("tblSubDetailGroup", "GSubDetailID", subDetail.GSubDetailId, Guid.Empty,
                subDetail.SubDetailCode + " - " + subDetail.SubDetailName);

            var document = value as ManualAccountingDocumentItem;
            // The document's own id is passed both as the root id and as the accounting-document
            // id, so the target points at the same row twice.
            if (document != null) return T("tblSanad", "GSanadID", document.GSanadId, document.GSanadId,
                document.SanadNo + " - " + document.SanadDate);

            var inventory = value as InventoryMasterItem;
            if (inventory != null)
            {
                // Any kind other than KalaGroup or Kala falls through to tblInv.
                if (inventory.Kind == InventoryMasterKind.KalaGroup) return T("KalaGroup", "GGroupID", inventory.GlobalId,
                    Guid.Empty, inventory.Code);
                if (inventory.Kind == InventoryMasterKind.Kala) return T("tblKala", "GKalaID", inventory.GlobalId,
                    Guid.Empty, inventory.Code);
                return T("tblInv", "GInvID", inventory.GlobalId, Guid.Empty, inventory.Code);
            }

            var receipt = value as InventoryReceiptItem;
            if (receipt != null) return T("tblReceiptStock", "GReceiptStockID", receipt.GReceiptStockId,
                Guid.Empty, receipt.ReceiptStockNo);

            var issue = value as InventoryIssueItem;
            if (issue != null) return T("tblOrderStock", "GOrderStockID", issue.GOrderStockId, Guid.Empty,
                issue.OrderStockNo);

            var operation = value as InventoryOperationItem;
            if (operation != null)
            {
                // Any kind other than WarehouseTransfer or StockAdjustment falls through to KalaAssembly.
                if (operation.Kind == InventoryOperationKind.WarehouseTransfer) return T("tblTransfer", "GTransferID",
                    operation.OperationId, Guid.Empty, operation.OperationNo);
                if (operation.Kind == InventoryOperationKind.StockAdjustment) return T("StockInventoryBalancing",
                    "GStockInventoryBalancingID", operation.OperationId, Guid.Empty, operation.OperationNo);
                return T("KalaAssembly", "GKalaAssemblyID", operation.OperationId, Guid.Empty, operation.OperationNo);
            }

            var salesMaster = value as SalesMasterItem;
            if (salesMaster != null)
            {
                // Any kind other than Service or SaleElement falls through to Branches.
                if (salesMaster.Kind == SalesMasterKind.Service) return T("ServiceInfo", "GServiceID",
                    salesMaster.GlobalId, Guid.Empty, salesMaster.Code);
                if (salesMaster.Kind == SalesMasterKind.SaleElement) return T("SaleElement", "GSaleElementsID",
                    salesMaster.GlobalId, Guid.Empty, salesMaster.Code);
                return T("Branches", "GBranchId", salesMaster.GlobalId, Guid.Empty, salesMaster.Code);
            }

            var salesOperation = value as SalesOperationItem;
            if (salesOperation != null)
            {
                // Every kind other than SaleFactor is treated as a sale return.
                return salesOperation.Kind == SalesOperationKind.SaleFactor
                    ? T("SaleFactorMaster", "GSaleFactorMasterID", salesOperation.OperationId, Guid.Empty,
                        salesOperation.OperationNo)
                    : T("SaleReturnFactorMaster", "GSaleReturnFactorMasterID", salesOperation.OperationId,
                        Guid.Empty, salesOperation.OperationNo);
            }

            // The table and id column come from the item itself rather than from constants. If
            // either is blank, `T` returns null.
            var treasuryMaster = value as TreasuryMasterItem;
            if (treasuryMaster != null)
                return T(treasuryMaster.TableName, treasuryMaster.IdColumn, treasuryMaster.GlobalId,
                    Guid.Empty, treasuryMaster.Code);

            var treasury = value as TreasuryOperationItem;
            if (treasury != null)
            {
                // Only a funds transfer with a missing table or column takes this path. Any other
                // treasury kind with the same gap reaches `T` below and gets null. For example, a
                // Receipt with an empty `MasterTable` yields null, while a FundsTransfer with an
                // empty `MasterTable` and a non-empty document id yields a document-only target.
                if (treasury.Kind == TreasuryOperationKind.FundsTransfer
                    && (string.IsNullOrWhiteSpace(treasury.MasterTable)
                        || string.IsNullOrWhiteSpace(treasury.MasterIdColumn)))
                {
                    // A funds-transfer operation with no master table or id column still has its
                    // voucher removed on its own; without a voucher id there is nothing to delete,
                    // so it yields null.
                    return treasury.AccountingDocumentId == Guid.Empty
                        ? null
                        : new DestinationCleanupTarget
                        {
                            DeleteAccountingDocumentOnly = true,
                            AccountingDocumentId = treasury.AccountingDocumentId,
                            DisplayText = treasury.OperationNo
                        };
                }
                // The operation's accounting-document id is passed along, so the target covers
                // both the operation row and its voucher.
                var target = T(treasury.MasterTable, treasury.MasterIdColumn, treasury.OperationId,
                    treasury.AccountingDocumentId, treasury.OperationNo);
                // This check must come before the `ProtectedTables` additions, because `T` returns
                // null for a blank table, column or id.
                if (target == null) return null;
                // Each `if` below is checked separately rather than with `else if`. Any protected
                // table added by a kind is recorded on the target. Payment is the one kind that
                // adds two tables.
                if (treasury.Kind == TreasuryOperationKind.Receipt) target.ProtectedTables.Add("tblChkd");
                if (treasury.Kind == TreasuryOperationKind.Payment)
                {
                    target.ProtectedTables.Add("tblCheckDetail");
                    target.ProtectedTables.Add("tblChkd");
                }
                if (treasury.Kind == TreasuryOperationKind.PaidCheckPass
                    || treasury.Kind == TreasuryOperationKind.PaidCheckCancel) target.ProtectedTables.Add("tblCheckDetail");
                if (treasury.Kind == TreasuryOperationKind.CardReaderSettlement) target.ProtectedTables.Add("DefineKartKhan");
                // All eight received-check kinds protect the same single table that Receipt
                // protects.
                if (treasury.Kind == TreasuryOperationKind.ReceivedCheckMove
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckCash
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckToBank
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckPass
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckProtestBank
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckReturnSpent
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckProtestSpent
                    || treasury.Kind == TreasuryOperationKind.ReceivedCheckReturnCustomer) target.ProtectedTables.Add("tblChkd");
                return target;
            }

            var fixedAssetMaster = value as FixedAssetMasterItem;
            if (fixedAssetMaster != null) return T(fixedAssetMaster.TableName, fixedAssetMaster.IdColumn,
                fixedAssetMaster.GlobalId, Guid.Empty, fixedAssetMaster.Code);

            var fixedAsset = value as FixedAssetOperationItem;
            if (fixedAsset != null) return T(fixedAsset.MasterTable, fixedAsset.MasterIdColumn, fixedAsset.OperationId,
                fixedAsset.AccountingDocumentId, fixedAsset.OperationNo);

            var payrollMaster = value as PayrollMasterItem;
            if (payrollMaster != null) return T(payrollMaster.TableName, payrollMaster.IdColumn,
                payrollMaster.GlobalId, Guid.Empty, payrollMaster.Code);

            var payroll = value as PayrollOperationItem;
            if (payroll != null)
            {
                // A monthly batch is selected by `FinancialYear` and `Month` rather than by a row
                // id. `MasterIdColumn` and `OperationId` are ignored here, and this branch does
                // not go through `T`'s blank checks.
                if (payroll.IsMonthlyBatch)
                {
                    return new DestinationCleanupTarget
                    {
                        DeleteByYearMonth = true,
                        RootTable = payroll.MasterTable,
                        FinancialYear = payroll.FinancialYear,
                        Month = payroll.Month,
                        AccountingDocumentId = payroll.AccountingDocumentId,
                        DisplayText = payroll.OperationNo
                    };
                }
                // A non-batch payroll operation is handled like the other operation types, keyed
                // by its own id and carrying its accounting-document id.
                return T(payroll.MasterTable, payroll.MasterIdColumn, payroll.OperationId,
                    payroll.AccountingDocumentId, payroll.OperationNo);
            }

            var productionMaster = value as ProductionMasterItem;
            if (productionMaster != null) return T(productionMaster.TableName, productionMaster.IdColumn,
                productionMaster.GlobalId, Guid.Empty, productionMaster.Code);

            var production = value as ProductionOperationItem;
            if (production != null) return T(production.MasterTable, production.MasterIdColumn, production.OperationId,
                production.AccountingDocumentId, production.OperationNo);

            // Foreign-purchase operations are checked before foreign-purchase masters. The two are
            // separate types, so the order between them only matters if one derives from the
            // other.
            var foreignOperation = value as ForeignPurchaseOperationItem;
            if (foreignOperation != null) return T(foreignOperation.MasterTable, foreignOperation.MasterIdColumn,
                foreignOperation.OperationId, foreignOperation.AccountingDocumentId, foreignOperation.OperationNo);

            var foreignMaster = value as ForeignPurchaseMasterItem;
            if (foreignMaster != null)
            {
                // A bundle target names whole tables to clear instead of a root table and column.
                // `RootId` is copied even when it is `Guid.Empty`, because this path skips `T`'s
                // checks.
                var target = new DestinationCleanupTarget { DeleteWholeTableBundle = true,
                    DisplayText = foreignMaster.Name, RootId = foreignMaster.GlobalId };
                // Each master kind adds exactly two table names to the bundle, in the order
                // written.
                if (foreignMaster.Kind == ForeignPurchaseMasterKind.Cost)
                {
                    target.BundleTables.Add("FOCostKind");
                    target.BundleTables.Add("FOCostInfo");
                }
                else if (foreignMaster.Kind == ForeignPurchaseMasterKind.PaymentMethod)
                {
                    target.BundleTables.Add("NahvehPardakhtForProferma");
                    target.BundleTables.Add("BuyTypeForProferma");
                }
                else
                {
                    // Any kind other than Cost or PaymentMethod uses this pair.
                    target.BundleTables.Add("EnterAndExitKala");
                    target.BundleTables.Add("HamlType");
                }
                return target;
            }
            // Reached when `value` is null or its type matches none of the branches above.
            return null;
        }

        /// <summary>
        /// Returns null when `table` or `idColumn` is null, empty or whitespace, or when `id` is
        /// `Guid.Empty`. For example, `T("tblCoding", "GAccID", Guid.Empty, Guid.Empty, "x")`
        /// yields null. `sanadId` is stored without any check, and `Guid.Empty` is used there to
        /// mean there is no accounting document.
        /// </summary>
        private static DestinationCleanupTarget T(string table, string idColumn, Guid id, Guid sanadId, string display)
        {
            return string.IsNullOrWhiteSpace(table) || string.IsNullOrWhiteSpace(idColumn) || id == Guid.Empty
                ? null
                : new DestinationCleanupTarget { RootTable = table, RootIdColumn = idColumn, RootId = id,
                    AccountingDocumentId = sanadId, DisplayText = display };
        }
    }

}
