/*
 * Builds the summary label, the filtered source and destination grids and the check-box selection
 * state for the transfer screen, driven by the key of the item chosen in cmbInformation. Each
 * refresh, summary and reload method checks that key in a fixed order and calls the matching
 * method for that kind of data, doing nothing when no branch matches. Check-box edits go through
 * grdSourceCoding_CellValueChanged, which keeps one id set per kind, then refreshes the summary
 * and the transfer button. The fill methods rebuild each check box from those sets, so selections
 * outlive search filtering and refills. suppressGridEvents keeps refills from being read as user
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Every summary shares lblCodingSummary, so the last one written replaces the previous
        /// text. Callers compute the counts themselves. The N0 format adds group separators and no
        /// decimals, as set by the current culture. In a culture that groups with commas, 1234
        /// shows as "1,234".
        /// </summary>
        private void UpdateMasterDataSummary(string title, int ready, int same, int different, int problem, int selected)
        {
            // The placeholders run title, ready, same, different, problem, selected, so the
            // arguments must stay in the order of the parameters.
            lblCodingSummary.Text = string.Format("{0}: قابل انتقال {1:N0} | موجود و یکسان {2:N0} | موجود با اختلاف {3:N0} | تعارض/وابستگی {4:N0} | انتخاب‌شده {5:N0}",
                title, ready, same, different, problem, selected);
        }

        /// <summary>
        /// Ready counts ReadyToTransfer items. The problem count takes only Conflict,
        /// because detail groups have no parent group to be missing.
        /// </summary>
        private void UpdateDetailGroupSummary()
        {
            // Each status takes its own full pass over sourceDetailGroupItems, so the counts cover
            // every source item and ignore the search box. The selected figure is the size of the
            // id set, not a count of checked rows on screen.
            UpdateMasterDataSummary("گروه تفصیلی",
                sourceDetailGroupItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer),
                sourceDetailGroupItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame),
                sourceDetailGroupItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent),
                sourceDetailGroupItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict),
                selectedDetailGroupIds.Count);
        }

        /// <summary>
        /// Works like the detail group summary, except that the problem count here adds two
        /// statuses together.
        /// </summary>
        private void UpdateSubDetailSummary()
        {
            // Problem joins Conflict and ParentMissingInDestination. With 3 conflicts and 2 items
            // whose parent is absent in the destination, the label shows 5 for that part.
            UpdateMasterDataSummary("تفصیلی",
                sourceSubDetailItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer),
                sourceSubDetailItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame),
                sourceSubDetailItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent),
                sourceSubDetailItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict || x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination),
                selectedSubDetailIds.Count);
        }
        /// <summary>
        /// Rebuilds grdSourceCoding from sourceCodingItems, filtered by the source search text.
        /// Each check box takes its state from selectedCodingIds, not from the old rows, because
        /// Rows.Clear discards the previous cells.
        /// </summary>
        private void FillSourceCodingGrid()
        {
            // Adding rows and forcing check values would otherwise raise CellValueChanged and add
            // or remove ids as if the user had clicked. The finally block resets the flag even if
            // filling throws.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                // A null Text counts as empty. Trimming means a box that holds only spaces shows
                // every row.
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<CodingAccountItem> rows = sourceCodingItems;
                if (search.Length > 0)
                {
                    // A row matches when any of the code, name, parent code or parent name holds
                    // the search text, ignoring case. For example, "cash" matches an AccName of
                    // "Petty Cash". Where is deferred, so the filter runs during the foreach
                    // below.
                    rows = rows.Where(x => ContainsText(x.AccCode, search)
                        || ContainsText(x.AccName, search)
                        || ContainsText(x.ParentCode, search)
                        || ContainsText(x.ParentName, search));
                }
                foreach (var item in rows)
                {
                    // The values follow the grid's column order: select, status, code, name,
                    // level, parent code, parent name. Reordering the grid columns requires
                    // reordering these arguments.
                    int index = grdSourceCoding.Rows.Add(selectedCodingIds.Contains(item.GAccId), item.StatusText, item.AccCode, item.AccName, item.AccLevel, item.ParentCode, item.ParentName);
                    DataGridViewRow row = grdSourceCoding.Rows[index];
                    // The Tag is how the selection handler and btnSelectVisible_Click map a row
                    // back to its item and id.
                    row.Tag = item;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // An item that cannot be transferred gets a read-only box forced to false.
                    // This holds even when its id is in selectedCodingIds, although the set itself
                    // is left unchanged.
                    if (checkCell != null && !item.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                    // The tooltip is set only when there is a message, so rows without conflicts
                    // keep an empty tooltip.
                    if (!string.IsNullOrWhiteSpace(item.ConflictMessage)) row.Cells[colSourceStatus.Index].ToolTipText = item.ConflictMessage;
                }
            }
            finally { suppressGridEvents = false; }
        }

        /// <summary>
        /// Applies the same four-field filter to destinationCodingItems. It has no check column, so
        /// nothing here touches selection state and the method needs no suppressGridEvents guard.
        /// </summary>
        private void FillDestinationCodingGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<CodingAccountItem> rows = destinationCodingItems;
            if (search.Length > 0)
            {
                rows = rows.Where(x => ContainsText(x.AccCode, search)
                    || ContainsText(x.AccName, search)
                    || ContainsText(x.ParentCode, search)
                    || ContainsText(x.ParentName, search));
            }
            foreach (var item in rows)
            {
                int index = grdDestinationCoding.Rows.Add(item.AccCode, item.AccName, item.AccLevel, item.ParentCode, item.ParentName);
                grdDestinationCoding.Rows[index].Tag = item;
            }
        }

        /// <summary>
        /// A null or empty value never matches. The match uses the current culture and ignores
        /// case. With an empty search, IndexOf returns 0, so any non-empty value would match; the
        /// callers skip filtering in that case anyway.
        /// </summary>
        private static bool ContainsText(string value, string search)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Every change to the text rebuilds the source grid for the current item, which reapplies
        /// the filter on each keystroke.
        /// </summary>
        private void txtSourceSearch_TextChanged(object sender, EventArgs e)
        {
            RefreshSourceGridForCurrentItem();
        }

        /// <summary>
        /// Only the destination grid is rebuilt. The source grid and its selections stay as they
        /// are.
        /// </summary>
        private void txtDestinationSearch_TextChanged(object sender, EventArgs e)
        {
            RefreshDestinationGridForCurrentItem();
        }

        /// <summary>
        /// Exact keys are compared first, ignoring case, and then the category predicates in a
        /// fixed order. The first match wins, so receipt and issue keys are handled before
        /// IsRemainingInventoryOperationItem is asked. A key that matches no branch leaves the grid
        /// untouched.
        /// </summary>
        private void RefreshSourceGridForCurrentItem()
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            // With nothing selected, or an item that is not a TransferSelectionItemDefinition, the
            // grid is left as it is.
            if (item == null) return;
            if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)) FillSourceCodingGrid();
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) FillSourceDetailGroupGrid();
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) FillSourceSubDetailGrid();
            else if (string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) FillSourceManualDocumentGrid();
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) FillSourceInventoryReceiptGrid();
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)) FillSourceInventoryIssueGrid();
            else if (IsRemainingInventoryOperationItem(item)) FillSourceInventoryOperationGrid();
            else if (IsInventoryMasterItem(item)) FillSourceInventoryGrid();
            else if (IsSalesOperationItem(item)) FillSourceSalesOperationGrid();
            else if (IsSalesMasterItem(item)) FillSourceSalesMasterGrid();
            else if (IsTreasuryOperationItem(item)) FillSourceTreasuryOperationGrid();
            else if (IsTreasuryMasterItem(item)) FillSourceTreasuryMasterGrid();
            else if (IsFixedAssetOperationItem(item)) FillSourceFixedAssetOperationGrid();
            else if (IsFixedAssetMasterItem(item)) FillSourceFixedAssetMasterGrid();
            else if (IsForeignPurchaseOperationItem(item)) FillSourceForeignPurchaseOperationGrid();
            else if (IsForeignPurchaseMasterItem(item)) FillSourceForeignPurchaseMasterGrid();
            else if (IsProductionOperationItem(item)) FillSourceProductionOperationGrid();
            else if (IsProductionMasterItem(item)) FillSourceProductionMasterGrid();
            else if (IsPayrollOperationItem(item)) FillSourcePayrollOperationGrid();
            else if (IsPayrollMasterItem(item)) FillSourcePayrollMasterGrid();
        }

        /// <summary>
        /// Uses the same branch order as the source refresh, so both grids always show the same
        /// kind of data.
        /// </summary>
        private void RefreshDestinationGridForCurrentItem()
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return;
            if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)) FillDestinationCodingGrid();
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) FillDestinationDetailGroupGrid();
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) FillDestinationSubDetailGrid();
            else if (string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) FillDestinationManualDocumentGrid();
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) FillDestinationInventoryReceiptGrid();
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)) FillDestinationInventoryIssueGrid();
            else if (IsRemainingInventoryOperationItem(item)) FillDestinationInventoryOperationGrid();
            else if (IsInventoryMasterItem(item)) FillDestinationInventoryGrid();
            else if (IsSalesOperationItem(item)) FillDestinationSalesOperationGrid();
            else if (IsSalesMasterItem(item)) FillDestinationSalesMasterGrid();
            else if (IsTreasuryOperationItem(item)) FillDestinationTreasuryOperationGrid();
            else if (IsTreasuryMasterItem(item)) FillDestinationTreasuryMasterGrid();
            else if (IsFixedAssetOperationItem(item)) FillDestinationFixedAssetOperationGrid();
            else if (IsFixedAssetMasterItem(item)) FillDestinationFixedAssetMasterGrid();
            else if (IsForeignPurchaseOperationItem(item)) FillDestinationForeignPurchaseOperationGrid();
            else if (IsForeignPurchaseMasterItem(item)) FillDestinationForeignPurchaseMasterGrid();
            else if (IsProductionOperationItem(item)) FillDestinationProductionOperationGrid();
            else if (IsProductionMasterItem(item)) FillDestinationProductionMasterGrid();
            else if (IsPayrollOperationItem(item)) FillDestinationPayrollOperationGrid();
            else if (IsPayrollMasterItem(item)) FillDestinationPayrollMasterGrid();
        }

        /// <summary>
        /// A check-box cell stays dirty until the edit is committed, which normally happens only
        /// when focus leaves the cell. Committing here makes CellValueChanged fire as soon as the
        /// box is clicked.
        /// </summary>
        private void grdSourceCoding_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (grdSourceCoding.IsCurrentCellDirty && grdSourceCoding.CurrentCell is DataGridViewCheckBoxCell)
                grdSourceCoding.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Programmatic refills, the header row (index -1) and any column other than the select
        /// column are ignored.
        /// </summary>
        private void grdSourceCoding_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (suppressGridEvents || e.RowIndex < 0 || e.ColumnIndex != colSourceSelect.Index) return;
            DataGridViewRow row = grdSourceCoding.Rows[e.RowIndex];
            // A null cell value counts as unchecked.
            bool selected = Convert.ToBoolean(row.Cells[colSourceSelect.Index].Value ?? false);
            // The five module handlers get the row first. A true return means one of them dealt
            // with it and ends processing here.
            if (HandleFixedAssetGridSelection(row, selected)) return;
            if (HandleForeignPurchaseGridSelection(row, selected)) return;
            if (HandleProductionGridSelection(row, selected)) return;
            if (HandlePayrollGridSelection(row, selected)) return;
            if (HandleTreasuryGridSelection(row, selected)) return;
            // The remaining kinds are found by the runtime type of row.Tag, tried one after
            // another. Each branch updates its own id set, then its summary, then the transfer
            // button.
            var account = row.Tag as CodingAccountItem;
            if (account != null)
            {
                // A box for an unselectable item is read-only after a fill, and this check keeps
                // such ids out of the set even if the value changes anyway.
                if (!account.CanSelectForTransfer) return;
                if (selected) selectedCodingIds.Add(account.GAccId); else selectedCodingIds.Remove(account.GAccId);
                UpdateCodingSummary();
                UpdateTransferButton();
                return;
            }
            // Same pattern as accounts, keyed by GDetailId in selectedDetailGroupIds.
            var detailGroup = row.Tag as DetailGroupItem;
            if (detailGroup != null)
            {
                if (!detailGroup.CanSelectForTransfer) return;
                if (selected) selectedDetailGroupIds.Add(detailGroup.GDetailId); else selectedDetailGroupIds.Remove(detailGroup.GDetailId);
                UpdateDetailGroupSummary();
                UpdateTransferButton();
                return;
            }
            // Same pattern, keyed by GSubDetailId in selectedSubDetailIds.
            var subDetail = row.Tag as SubDetailItem;
            if (subDetail != null)
            {
                if (!subDetail.CanSelectForTransfer) return;
                if (selected) selectedSubDetailIds.Add(subDetail.GSubDetailId); else selectedSubDetailIds.Remove(subDetail.GSubDetailId);
                UpdateSubDetailSummary();
                UpdateTransferButton();
                return;
            }
            // Inventory master items are keyed by GlobalId in selectedInventoryIds.
            var inventoryItem = row.Tag as InventoryMasterItem;
            if (inventoryItem != null)
            {
                if (!inventoryItem.CanSelectForTransfer) return;
                if (selected) selectedInventoryIds.Add(inventoryItem.GlobalId); else selectedInventoryIds.Remove(inventoryItem.GlobalId);
                UpdateInventorySummary();
                UpdateTransferButton();
                return;
            }
            // Receipts are keyed by GReceiptStockId.
            var receiptItem = row.Tag as InventoryReceiptItem;
            if (receiptItem != null)
            {
                if (!receiptItem.CanSelectForTransfer) return;
                if (selected) selectedInventoryReceiptIds.Add(receiptItem.GReceiptStockId); else selectedInventoryReceiptIds.Remove(receiptItem.GReceiptStockId);
                UpdateInventoryReceiptSummary();
                UpdateTransferButton();
                return;
            }
            // Issues are keyed by GOrderStockId.
            var issueItem = row.Tag as InventoryIssueItem;
            if (issueItem != null)
            {
                if (!issueItem.CanSelectForTransfer) return;
                if (selected) selectedInventoryIssueIds.Add(issueItem.GOrderStockId); else selectedInventoryIssueIds.Remove(issueItem.GOrderStockId);
                UpdateInventoryIssueSummary();
                UpdateTransferButton();
                return;
            }
            // Other inventory operations are keyed by OperationId in
            // selectedInventoryOperationIds.
            var operationItem = row.Tag as InventoryOperationItem;
            if (operationItem != null)
            {
                if (!operationItem.CanSelectForTransfer) return;
                if (selected) selectedInventoryOperationIds.Add(operationItem.OperationId); else selectedInventoryOperationIds.Remove(operationItem.OperationId);
                UpdateInventoryOperationSummary();
                UpdateTransferButton();
                return;
            }
            // Sales master items are keyed by GlobalId in their own set, separate from
            // selectedInventoryIds.
            var salesMasterItem = row.Tag as SalesMasterItem;
            if (salesMasterItem != null)
            {
                if (!salesMasterItem.CanSelectForTransfer) return;
                if (selected) selectedSalesMasterIds.Add(salesMasterItem.GlobalId); else selectedSalesMasterIds.Remove(salesMasterItem.GlobalId);
                UpdateSalesMasterSummary();
                UpdateTransferButton();
                return;
            }
            // Sales operations are keyed by OperationId in selectedSalesOperationIds.
            var salesOperationItem = row.Tag as SalesOperationItem;
            if (salesOperationItem != null)
            {
                if (!salesOperationItem.CanSelectForTransfer) return;
                if (selected) selectedSalesOperationIds.Add(salesOperationItem.OperationId); else selectedSalesOperationIds.Remove(salesOperationItem.OperationId);
                UpdateSalesOperationSummary();
                UpdateTransferButton();
                return;
            }
            // The manual accounting document is the last case tried. A Tag of any other type, or
            // no Tag, leaves every set unchanged.
            var document = row.Tag as ManualAccountingDocumentItem;
            if (document == null) return;
            if (!document.CanSelectForTransfer) return;
            if (selected) selectedManualDocumentIds.Add(document.GSanadId); else selectedManualDocumentIds.Remove(document.GSanadId);
            UpdateManualDocumentSummary();
            UpdateTransferButton();
        }

        /// <summary>
        /// Walks only the rows now in the grid, so with a search active only the matching rows are
        /// selected. Each Tag is tested against every type, and unselectable items are skipped.
        /// </summary>
        private void btnSelectVisible_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in grdSourceCoding.Rows)
            {
                var account = row.Tag as CodingAccountItem;
                if (account != null && account.CanSelectForTransfer) selectedCodingIds.Add(account.GAccId);
                var detailGroup = row.Tag as DetailGroupItem;
                if (detailGroup != null && detailGroup.CanSelectForTransfer) selectedDetailGroupIds.Add(detailGroup.GDetailId);
                var subDetail = row.Tag as SubDetailItem;
                if (subDetail != null && subDetail.CanSelectForTransfer) selectedSubDetailIds.Add(subDetail.GSubDetailId);
                var document = row.Tag as ManualAccountingDocumentItem;
                if (document != null && document.CanSelectForTransfer) selectedManualDocumentIds.Add(document.GSanadId);
                var inventoryItem = row.Tag as InventoryMasterItem;
                if (inventoryItem != null && inventoryItem.CanSelectForTransfer) selectedInventoryIds.Add(inventoryItem.GlobalId);
                var receiptItem = row.Tag as InventoryReceiptItem;
                if (receiptItem != null && receiptItem.CanSelectForTransfer) selectedInventoryReceiptIds.Add(receiptItem.GReceiptStockId);
                var issueItem = row.Tag as InventoryIssueItem;
                if (issueItem != null && issueItem.CanSelectForTransfer) selectedInventoryIssueIds.Add(issueItem.GOrderStockId);
                var operationItem = row.Tag as InventoryOperationItem;
                if (operationItem != null && operationItem.CanSelectForTransfer) selectedInventoryOperationIds.Add(operationItem.OperationId);
                var salesMasterItem = row.Tag as SalesMasterItem;
                if (salesMasterItem != null && salesMasterItem.CanSelectForTransfer) selectedSalesMasterIds.Add(salesMasterItem.GlobalId);
                var salesOperationItem = row.Tag as SalesOperationItem;
                if (salesOperationItem != null && salesOperationItem.CanSelectForTransfer) selectedSalesOperationIds.Add(salesOperationItem.OperationId);
            }
            // The module helpers add their own visible rows after this loop.
            SelectVisibleFixedAssetRows();
            SelectVisibleForeignPurchaseRows();
            SelectVisibleProductionRows();
            SelectVisiblePayrollRows();
            SelectVisibleTreasuryRows();
            // The sets were changed without touching the cells, so the grid is rebuilt to redraw
            // the check boxes from the sets. After that, the summary and the transfer button are
            // updated.
            RefreshSourceGridForCurrentItem();
            UpdateCurrentSummary();
            UpdateTransferButton();
        }

        /// <summary>
        /// Clears the selection for every kind of data, not only the one shown, and then redraws
        /// the current grid and summary.
        /// </summary>
        private void btnClearCodingSelection_Click(object sender, EventArgs e)
        {
            selectedCodingIds.Clear();
            selectedDetailGroupIds.Clear();
            selectedSubDetailIds.Clear();
            selectedManualDocumentIds.Clear();
            selectedInventoryIds.Clear();
            selectedInventoryReceiptIds.Clear();
            selectedInventoryIssueIds.Clear();
            selectedInventoryOperationIds.Clear();
            selectedSalesMasterIds.Clear();
            selectedSalesOperationIds.Clear();
            ClearFixedAssetSelections();
            ClearForeignPurchaseSelections();
            ClearProductionSelections();
            ClearPayrollSelections();
            ClearTreasurySelections();
            RefreshSourceGridForCurrentItem();
            UpdateCurrentSummary();
            UpdateTransferButton();
        }

        /// <summary>
        /// Reloads the data for the current item. The branch order differs from the grid refresh:
        /// the treasury, fixed asset, foreign purchase, production and payroll predicates are
        /// tested before the receipt, issue and inventory keys. Since the first match wins, moving
        /// a branch can change which loader runs.
        /// </summary>
        private void btnRefreshData_Click(object sender, EventArgs e)
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return;
            if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)) LoadCodingData();
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) LoadDetailGroupData();
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) LoadSubDetailData();
            else if (string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) LoadManualDocumentData();
            else if (IsTreasuryOperationItem(item)) LoadTreasuryOperationData(item);
            else if (IsTreasuryMasterItem(item)) LoadTreasuryMasterData(item);
            else if (IsFixedAssetOperationItem(item)) LoadFixedAssetOperationData(item);
            else if (IsFixedAssetMasterItem(item)) LoadFixedAssetMasterData(item);
            else if (IsForeignPurchaseOperationItem(item)) LoadForeignPurchaseOperationData(item);
            else if (IsForeignPurchaseMasterItem(item)) LoadForeignPurchaseMasterData(item);
            else if (IsProductionOperationItem(item)) LoadProductionOperationData(item);
            else if (IsProductionMasterItem(item)) LoadProductionMasterData(item);
            else if (IsPayrollOperationItem(item)) LoadPayrollOperationData(item);
            else if (IsPayrollMasterItem(item)) LoadPayrollMasterData(item);
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) LoadInventoryReceiptData();
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)) LoadInventoryIssueData();
            else if (IsRemainingInventoryOperationItem(item)) LoadInventoryOperationData(item);
            else if (IsInventoryMasterItem(item)) LoadInventoryData(item);
            else if (IsSalesOperationItem(item)) LoadSalesOperationData(item);
            else if (IsSalesMasterItem(item)) LoadSalesMasterData(item);
        }
        /// <summary>
        /// The counts cover the whole source list, not just rows shown by the search filter. For
        /// example, with 120 source accounts of which 80 are ReadyToTransfer, 30 ExistsSame, 6
        /// ExistsDifferent and 4 Conflict, the label reads 120, 80, 30, 6, 4 whatever is typed
        /// in the search box.
        /// </summary>
        private void UpdateCodingSummary()
        {
            // Items whose status is not one of these four appear only in the total taken from
            // sourceCodingItems.Count.
            int ready = sourceCodingItems.Count(x => x.ComparisonStatus == CodingComparisonStatus.ReadyToTransfer);
            int same = sourceCodingItems.Count(x => x.ComparisonStatus == CodingComparisonStatus.ExistsSame);
            int different = sourceCodingItems.Count(x => x.ComparisonStatus == CodingComparisonStatus.ExistsDifferent);
            int conflict = sourceCodingItems.Count(x => x.ComparisonStatus == CodingComparisonStatus.Conflict);
            // Six placeholders: total, ready, same, different, conflict, selected.
            lblCodingSummary.Text = string.Format("مبدأ: {0:N0} | قابل انتقال: {1:N0} | موجود و یکسان: {2:N0} | موجود با اختلاف: {3:N0} | تعارض: {4:N0} | انتخاب‌شده: {5:N0}",
                sourceCodingItems.Count, ready, same, different, conflict, selectedCodingIds.Count);
        }
        /// <summary>
        /// Only two statuses are counted. With 50 source documents, 45 ready and 5 already in the
        /// destination, the label shows 50, 45, 5 and the size of selectedManualDocumentIds.
        /// </summary>
        private void UpdateManualDocumentSummary()
        {
            int ready = sourceManualDocumentItems.Count(x => x.ComparisonStatus == ManualDocumentComparisonStatus.ReadyToTransfer);
            int exists = sourceManualDocumentItems.Count(x => x.ComparisonStatus == ManualDocumentComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("اسناد دستی مبدأ: {0:N0} | قابل انتقال: {1:N0} | قبلاً منتقل شده: {2:N0} | انتخاب‌شده: {3:N0}",
                sourceManualDocumentItems.Count, ready, exists, selectedManualDocumentIds.Count);
        }

        /// <summary>
        /// Picks the summary for the current key, in the same branch order as
        /// RefreshSourceGridForCurrentItem. The selection handlers then refresh the label for
        /// whichever kind is on screen.
        /// </summary>
        private void UpdateCurrentSummary()
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return;
            if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)) UpdateCodingSummary();
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) UpdateDetailGroupSummary();
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) UpdateSubDetailSummary();
            else if (string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) UpdateManualDocumentSummary();
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) UpdateInventoryReceiptSummary();
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)) UpdateInventoryIssueSummary();
            else if (IsRemainingInventoryOperationItem(item)) UpdateInventoryOperationSummary();
            else if (IsInventoryMasterItem(item)) UpdateInventorySummary();
            else if (IsSalesOperationItem(item)) UpdateSalesOperationSummary();
            else if (IsSalesMasterItem(item)) UpdateSalesMasterSummary();
            else if (IsTreasuryOperationItem(item)) UpdateTreasuryOperationSummary();
            else if (IsTreasuryMasterItem(item)) UpdateTreasuryMasterSummary();
            else if (IsFixedAssetOperationItem(item)) UpdateFixedAssetOperationSummary();
            else if (IsFixedAssetMasterItem(item)) UpdateFixedAssetMasterSummary();
            else if (IsForeignPurchaseOperationItem(item)) UpdateForeignPurchaseOperationSummary();
            else if (IsForeignPurchaseMasterItem(item)) UpdateForeignPurchaseMasterSummary();
            else if (IsProductionOperationItem(item)) UpdateProductionOperationSummary();
            else if (IsProductionMasterItem(item)) UpdateProductionMasterSummary();
            else if (IsPayrollOperationItem(item)) UpdatePayrollOperationSummary();
            else if (IsPayrollMasterItem(item)) UpdatePayrollMasterSummary();
        }
    }
}
