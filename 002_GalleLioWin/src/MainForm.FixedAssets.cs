/*
 * Compares and copies fixed-asset data between a source and a destination database, for both
 * master records and operations. A selection item's key picks a master or operation kind. A load
 * asks fixedAssetTransferService for a comparison, stores the source and destination lists, and
 * fills the two grids through the search box. Checked rows collect IDs in
 * selectedFixedAssetMasterIds or selectedFixedAssetOperationIds. A transfer sends those IDs with
 * the destination company and then reloads, which clears the selection. A load must therefore come
 * before a transfer, since the IDs come only from loaded rows.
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
        /// Matches the key against three master keys, ignoring case. A null item, or a null Key,
        /// which string.Equals treats as unequal, gives false.
        /// </summary>
        private static bool IsFixedAssetMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "ASSET.KIND", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.DIVISION", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.CHATTELS", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Nine operation keys are compared as whole strings, so "ASSET.SURPLUS" and
        /// "ASSET.SURPLUS.DECLARE" never match each other.
        /// </summary>
        private static bool IsFixedAssetOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "ASSET.RECEIPT", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.EXIT", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.TRANSFER", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.REVALUATION", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.BASICREPAIR", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.SURPLUS.DECLARE", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.SURPLUS", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.SCRAP", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "ASSET.DEMOLITION", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unmatched keys and a null item fall back to ChattelsKind.
        /// </summary>
        private static FixedAssetMasterKind GetFixedAssetMasterKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "ASSET.DIVISION", StringComparison.OrdinalIgnoreCase)) return FixedAssetMasterKind.AssetsDivision;
            if (item != null && string.Equals(item.Key, "ASSET.CHATTELS", StringComparison.OrdinalIgnoreCase)) return FixedAssetMasterKind.ChattelsInfo;
            // "ASSET.KIND" has no test of its own and reaches ChattelsKind through this fallback.
            return FixedAssetMasterKind.ChattelsKind;
        }

        /// <summary>
        /// Unmatched keys and a null item fall back to Receipt.
        /// </summary>
        private static FixedAssetOperationKind GetFixedAssetOperationKind(TransferSelectionItemDefinition item)
        {
            // A null item or a null Key becomes an empty string, which matches nothing and yields
            // Receipt. "ASSET.RECEIPT" also lands on Receipt only through the final fallback.
            string key = item == null ? string.Empty : item.Key ?? string.Empty;
            if (key.Equals("ASSET.EXIT", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.ExitFromOrganization;
            if (key.Equals("ASSET.TRANSFER", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.Transfer;
            if (key.Equals("ASSET.REVALUATION", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.Revaluation;
            if (key.Equals("ASSET.BASICREPAIR", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.BasicRepair;
            if (key.Equals("ASSET.SURPLUS.DECLARE", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.SurplusDeclare;
            if (key.Equals("ASSET.SURPLUS", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.SurplusUse;
            if (key.Equals("ASSET.SCRAP", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.Scrap;
            if (key.Equals("ASSET.DEMOLITION", StringComparison.OrdinalIgnoreCase)) return FixedAssetOperationKind.Demolition;
            return FixedAssetOperationKind.Receipt;
        }

        private static string GetFixedAssetMasterTitle(FixedAssetMasterKind kind)
        {
            // The default branch covers ChattelsKind and any other value, so a kind added without
            // its own case is shown under this general title.
            switch (kind)
            {
                case FixedAssetMasterKind.AssetsDivision: return "تقسیم‌بندی اموال";
                case FixedAssetMasterKind.ChattelsInfo: return "اطلاعات اموال";
                default: return "انواع و تنظیمات اموال";
            }
        }

        private static string GetFixedAssetOperationTitle(FixedAssetOperationKind kind)
        {
            // Receipt has no case of its own and takes the default title, as does any unlisted
            // value.
            switch (kind)
            {
                case FixedAssetOperationKind.ExitFromOrganization: return "خروج اموال از سازمان";
                case FixedAssetOperationKind.Transfer: return "جابجایی اموال";
                case FixedAssetOperationKind.Revaluation: return "تجدید ارزیابی اموال";
                case FixedAssetOperationKind.BasicRepair: return "تعمیر اساسی اموال";
                case FixedAssetOperationKind.SurplusDeclare: return "اعلام مازاد اموال";
                case FixedAssetOperationKind.SurplusUse: return "تحویل / استفاده از مازاد اموال";
                case FixedAssetOperationKind.Scrap: return "اسقاط اموال";
                case FixedAssetOperationKind.Demolition: return "استهلاک اموال";
                default: return "رسید اموال";
            }
        }

        /// <summary>
        /// Runs a master comparison load for the kind named by the item. The try block either
        /// replaces the lists and redraws, or clears the shown data on failure. The finally block
        /// always restores the cursor and hands the load and transfer buttons, disabled below, to
        /// UpdateWorkSelectionState and UpdateTransferButton.
        /// </summary>
        private void LoadFixedAssetMasterData(TransferSelectionItemDefinition item)
        {
            // Both connections must be valid and must point to different databases. Otherwise
            // nothing is read, and the current kind and lists are left as they were.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "اموال", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is stored before the service call, so even after a failed read the summary
            // and later transfers use the newly chosen kind.
            currentFixedAssetMasterKind = GetFixedAssetMasterKind(item);
            string title = GetFixedAssetMasterTitle(currentFixedAssetMasterKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و کنترل GUID/تعارض...";
            // Lets the wait cursor, the disabled buttons and the status text paint before the
            // blocking service call.
            Application.DoEvents();

            try
            {
                FixedAssetMasterComparisonResult result = fixedAssetTransferService.LoadMasterComparison(BuildSourceProfile(), BuildDestinationProfile(), currentFixedAssetMasterKind);
                sourceFixedAssetMasterItems = result.SourceItems;
                destinationFixedAssetMasterItems = result.DestinationItems;
                // IDs from a previous load may not exist in the new lists, so the selection starts
                // empty. The search boxes are emptied so the grids show every row.
                selectedFixedAssetMasterIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Column headers are set before filling, because the same grid columns are
                // relabeled for operations.
                ConfigureProductionMasterGridColumns();
                FillSourceFixedAssetMasterGrid();
                FillDestinationFixedAssetMasterGrid();
                UpdateFixedAssetMasterSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. GUID حفظ می‌شود؛ تعارض قابل انتقال نیست.";
                // N0 formats the counts with group separators and no decimals.
                AppendLog(string.Format("اموال / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceFixedAssetMasterItems.Count, destinationFixedAssetMasterItems.Count));
            }
            catch (Exception ex)
            {
                // On failure, only ClearFocusedData runs here. Selection state is not touched in
                // this branch.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در اموال / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Refills the source grid from sourceFixedAssetMasterItems, filtered by the search text.
        /// The suppressGridEvents flag is held for the whole fill and reset in the finally block,
        /// even if adding a row throws.
        /// </summary>
        private void FillSourceFixedAssetMasterGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                // A null search text counts as empty. An empty or all-space text skips the filter
                // and shows every row.
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<FixedAssetMasterItem> rows = sourceFixedAssetMasterItems;
                // ContainsText is applied to code, name, related info, table name and the GUID
                // text, so typing part of a GUID finds its row.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                        || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

                foreach (FixedAssetMasterItem row in rows)
                {
                    // Values are given in grid column order: select, status, code, name, table,
                    // related info, GUID. The checkbox starts from the selection, so a checked row
                    // stays checked after the search changes.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedFixedAssetMasterIds.Contains(row.GlobalId), row.StatusText, row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString());
                    DataGridViewRow gridRow = grdSourceCoding.Rows[rowIndex];
                    // The Tag keeps the item so HandleFixedAssetGridSelection and
                    // SelectVisibleFixedAssetRows can read it back from the row.
                    gridRow.Tag = row;
                    DataGridViewCheckBoxCell checkCell = gridRow.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A row that cannot be transferred is shown unchecked, and its box is locked
                    // so the user cannot tick it.
                    if (checkCell != null && !row.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                    // The conflict text becomes a tooltip on the status cell. Rows without a
                    // message get none.
                    if (!string.IsNullOrWhiteSpace(row.ConflictMessage)) gridRow.Cells[colSourceStatus.Index].ToolTipText = row.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Fills the destination grid the same way, but with no checkbox, status column or event
        /// suppression. Its columns start at code.
        /// </summary>
        private void FillDestinationFixedAssetMasterGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<FixedAssetMasterItem> rows = destinationFixedAssetMasterItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                    || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

            foreach (FixedAssetMasterItem row in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        /// <summary>
        /// ExistsDifferent counts as transferable because it can still be synchronized, and
        /// ParentMissingInDestination counts as a conflict. Other statuses fall into none of the
        /// three counts. For example, 4 Ready, 2 ExistsDifferent, 3 ExistsSame and 1 Conflict give
        /// 6 transferable, 3 same and 1 conflict. The selected count covers every selected ID, not
        /// only the filtered rows.
        /// </summary>
        private void UpdateFixedAssetMasterSummary()
        {
            int transferable = sourceFixedAssetMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            int existing = sourceFixedAssetMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            int conflict = sourceFixedAssetMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict || x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination);
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال/همگام‌سازی {2:N0} | یکسان {3:N0} | تعارض {4:N0} | انتخاب‌شده {5:N0}",
                GetFixedAssetMasterTitle(currentFixedAssetMasterKind), sourceFixedAssetMasterItems.Count, transferable, existing, conflict, selectedFixedAssetMasterIds.Count);
        }

        /// <summary>
        /// Works like the master load, but also needs a source and a destination financial year,
        /// which are passed to the service with the operation kind.
        /// </summary>
        private void LoadFixedAssetOperationData(TransferSelectionItemDefinition item)
        {
            // The `as` cast yields null when nothing is selected or the item has another type, and
            // the guard below then stops the load.
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("مبدأ، مقصد و سال مالی باید کامل و متفاوت باشند.", "اموال", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentFixedAssetOperationKind = GetFixedAssetOperationKind(item);
            string title = GetFixedAssetOperationTitle(currentFixedAssetOperationKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و وابستگی‌ها...";
            Application.DoEvents();

            try
            {
                FixedAssetOperationComparisonResult result = fixedAssetTransferService.LoadOperationComparison(
                    BuildSourceProfile(), BuildDestinationProfile(), currentFixedAssetOperationKind, sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourceFixedAssetOperationItems = result.SourceItems;
                destinationFixedAssetOperationItems = result.DestinationItems;
                selectedFixedAssetOperationIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Relabels the shared grid columns for operations before filling them.
                ConfigureFixedAssetOperationGridColumns();
                FillSourceFixedAssetOperationGrid();
                FillDestinationFixedAssetOperationGrid();
                UpdateFixedAssetOperationSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                // Only the status text is set here. The transaction handling it mentions belongs
                // to the transfer service.
                lblWorkStatus.Text = title + " بارگذاری شد. Master، جزئیات، دارایی‌های وابسته و سند حسابداری با Transaction مستقل منتقل می‌شوند.";
                AppendLog(string.Format("اموال / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceFixedAssetOperationItems.Count, destinationFixedAssetOperationItems.Count));
            }
            catch (Exception ex)
            {
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در اموال / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// The coding grid columns are reused for operations, with new headers: Code shows the
        /// number, Name the date, Level the description/table, ParentCode the related info and
        /// ParentName the summary. Master loads call ConfigureProductionMasterGridColumns to set
        /// them back.
        /// </summary>
        private void ConfigureFixedAssetOperationGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "شرح / جدول";
            colSourceParentCode.HeaderText = "اطلاعات مرتبط";
            colSourceParentName.HeaderText = "خلاصه";
            colDestinationCode.HeaderText = "شماره";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "شرح / جدول";
            colDestinationParentCode.HeaderText = "اطلاعات مرتبط";
            colDestinationParentName.HeaderText = "خلاصه";
        }

        private static string GetFixedAssetOperationSummary(FixedAssetOperationItem item)
        {
            // For example, DetailCount 3, AssetCount 12 and an accounting document give "3 جزئیات
            // | 12 دارایی | سند". Without a document, the last part is left out.
            return string.Format("{0:N0} جزئیات | {1:N0} دارایی{2}", item.DetailCount, item.AssetCount, item.HasAccountingDocument ? " | سند" : string.Empty);
        }

        /// <summary>
        /// Works like the master source fill, but adds no conflict tooltip. The search also covers
        /// operation number, date, description and the operation ID text.
        /// </summary>
        private void FillSourceFixedAssetOperationGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<FixedAssetOperationItem> rows = sourceFixedAssetOperationItems;
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                        || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                        || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));

                foreach (FixedAssetOperationItem row in rows)
                {
                    // The description column joins the description and the master table with " |
                    // ", or shows the table alone when the description is blank.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedFixedAssetOperationIds.Contains(row.OperationId), row.StatusText,
                        row.OperationNo, row.OperationDate,
                        string.IsNullOrWhiteSpace(row.Description) ? row.MasterTable : row.Description + " | " + row.MasterTable,
                        row.RelatedInfo, GetFixedAssetOperationSummary(row));
                    grdSourceCoding.Rows[rowIndex].Tag = row;
                    DataGridViewCheckBoxCell checkCell = grdSourceCoding.Rows[rowIndex].Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (checkCell != null && !row.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Fills the destination operation grid with the same filter and text, but with no
        /// checkbox, status or event suppression.
        /// </summary>
        private void FillDestinationFixedAssetOperationGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<FixedAssetOperationItem> rows = destinationFixedAssetOperationItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                    || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                    || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));

            foreach (FixedAssetOperationItem row in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(row.OperationNo, row.OperationDate,
                    string.IsNullOrWhiteSpace(row.Description) ? row.MasterTable : row.Description + " | " + row.MasterTable,
                    row.RelatedInfo, GetFixedAssetOperationSummary(row));
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        /// <summary>
        /// Only ReadyToTransfer and ExistsInDestination are counted. Rows in any other status
        /// appear only in the total.
        /// </summary>
        private void UpdateFixedAssetOperationSummary()
        {
            int transferable = sourceFixedAssetOperationItems.Count(x => x.ComparisonStatus == FixedAssetOperationComparisonStatus.ReadyToTransfer);
            int existing = sourceFixedAssetOperationItems.Count(x => x.ComparisonStatus == FixedAssetOperationComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | انتخاب‌شده {4:N0}",
                GetFixedAssetOperationTitle(currentFixedAssetOperationKind), sourceFixedAssetOperationItems.Count, transferable, existing, selectedFixedAssetOperationIds.Count);
        }

        /// <summary>
        /// Returns true for any fixed-asset row, selectable or not, so the caller stops there;
        /// false for a null row or another item type.
        /// </summary>
        private bool HandleFixedAssetGridSelection(DataGridViewRow row, bool isChecked)
        {
            // The master tag is tested first. A row whose item cannot be transferred still returns
            // true, so the caller treats it as handled, but the selection stays as it was.
            FixedAssetMasterItem masterItem = row == null ? null : row.Tag as FixedAssetMasterItem;
            if (masterItem != null)
            {
                if (!masterItem.CanSelectForTransfer) return true;
                // Checking adds the ID and unchecking removes it. The summary and transfer button
                // are then refreshed to match.
                if (isChecked) selectedFixedAssetMasterIds.Add(masterItem.GlobalId); else selectedFixedAssetMasterIds.Remove(masterItem.GlobalId);
                UpdateFixedAssetMasterSummary();
                UpdateTransferButton();
                return true;
            }
            FixedAssetOperationItem operationItem = row == null ? null : row.Tag as FixedAssetOperationItem;
            if (operationItem != null)
            {
                if (!operationItem.CanSelectForTransfer) return true;
                if (isChecked) selectedFixedAssetOperationIds.Add(operationItem.OperationId); else selectedFixedAssetOperationIds.Remove(operationItem.OperationId);
                UpdateFixedAssetOperationSummary();
                UpdateTransferButton();
                return true;
            }
            // A null row, or a row whose Tag is neither item type, is left to the caller.
            return false;
        }

        /// <summary>
        /// Walks only the rows the grid currently shows, so a search narrows what gets selected. It
        /// updates neither the summary, the button nor the checkbox cells; the caller has to
        /// refresh them.
        /// </summary>
        private void SelectVisibleFixedAssetRows()
        {
            foreach (DataGridViewRow row in grdSourceCoding.Rows)
            {
                FixedAssetMasterItem masterItem = row.Tag as FixedAssetMasterItem;
                if (masterItem != null && masterItem.CanSelectForTransfer) selectedFixedAssetMasterIds.Add(masterItem.GlobalId);
                FixedAssetOperationItem operationItem = row.Tag as FixedAssetOperationItem;
                if (operationItem != null && operationItem.CanSelectForTransfer) selectedFixedAssetOperationIds.Add(operationItem.OperationId);
            }
        }

        private void ClearFixedAssetSelections()
        {
            selectedFixedAssetMasterIds.Clear();
            selectedFixedAssetOperationIds.Clear();
        }

        /// <summary>
        /// Replaces the lists with new empty ones rather than null, so Count and LINQ calls on them
        /// keep working. It also drops both selections.
        /// </summary>
        private void ClearFixedAssetData()
        {
            sourceFixedAssetMasterItems = new List<FixedAssetMasterItem>();
            destinationFixedAssetMasterItems = new List<FixedAssetMasterItem>();
            sourceFixedAssetOperationItems = new List<FixedAssetOperationItem>();
            destinationFixedAssetOperationItems = new List<FixedAssetOperationItem>();
            ClearFixedAssetSelections();
        }

        /// <summary>
        /// Transfers the selected masters to the destination company after a confirmation. With
        /// nothing selected it returns without a message. A failure keeps the selection and lists
        /// as they were.
        /// </summary>
        private void TransferSelectedFixedAssetMaster(TransferSelectionItemDefinition item)
        {
            if (selectedFixedAssetMasterIds.Count == 0) return;
            TorrevanCompanyOption company = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (company == null)
            {
                MessageBox.Show("شرکت مقصد انتخاب نشده است.", "اموال", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is recomputed from the item, so the transfer uses the item's kind even if
            // currentFixedAssetMasterKind was left from another load.
            currentFixedAssetMasterKind = GetFixedAssetMasterKind(item);
            string title = GetFixedAssetMasterTitle(currentFixedAssetMasterKind);
            // The second button, No, is the default, so pressing Enter does not start the
            // transfer.
            DialogResult confirm = MessageBox.Show(string.Format("انتقال / همگام‌سازی {0}\r\n\r\nانتخاب‌شده: {1:N0}\r\n\r\nGUID حفظ می‌شود، وابستگی‌های حساب/تفصیل/کالا کنترل می‌شوند و هیچ DELETE انجام نمی‌شود.\r\n\r\nادامه می‌دهید؟",
                title, selectedFixedAssetMasterIds.Count), "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Controls are disabled for the whole transfer and the reload that follows, and are
            // turned back on in the finally block.
            SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                FixedAssetMasterTransferResult result = fixedAssetTransferService.TransferMasters(
                    BuildSourceProfile(), BuildDestinationProfile(), currentFixedAssetMasterKind, selectedFixedAssetMasterIds, company.CompanyId, company.GlobalCompanyId);
                AppendLog(string.Format("اموال / {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / وابستگی {4:N0} / فرزند {5:N0}.",
                    title, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.DependencyInsertedCount, result.ChildInsertedCount));
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The reload clears the selection and shows the new destination state. It catches
                // its own errors, so a failed reload after a successful transfer shows a load
                // error, not a transfer error.
                LoadFixedAssetMasterData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در اموال / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = current;
                SetTransferControlsEnabled(true);
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Transfers the selected operations for the chosen source and destination years to the
        /// destination company. It needs both years and the company, and with nothing selected it
        /// returns silently.
        /// </summary>
        private void TransferSelectedFixedAssetOperation(TransferSelectionItemDefinition item)
        {
            if (selectedFixedAssetOperationIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption company = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || company == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "اموال", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentFixedAssetOperationKind = GetFixedAssetOperationKind(item);
            string title = GetFixedAssetOperationTitle(currentFixedAssetOperationKind);
            // Only selected IDs present in the loaded source list enter the confirmation totals.
            // For example, operations with 3 and 5 details, 2 and 4 assets and one document show 2
            // operations, 8 details, 6 assets and 1 document.
            List<FixedAssetOperationItem> selected = sourceFixedAssetOperationItems.Where(x => selectedFixedAssetOperationIds.Contains(x.OperationId)).ToList();
            DialogResult confirm = MessageBox.Show(string.Format("انتقال کامل {0}\r\n\r\nعملیات: {1:N0}\r\nجزئیات: {2:N0}\r\nدارایی: {3:N0}\r\nسند حسابداری: {4:N0}\r\n\r\nGUID عملیات/جزئیات/سند حفظ می‌شود؛ شماره عملیات و سند در مقصد بدون تداخل تولید می‌شود. هر عملیات Transaction مستقل دارد.\r\n\r\nادامه می‌دهید؟",
                title, selected.Count, selected.Sum(x => x.DetailCount), selected.Sum(x => x.AssetCount), selected.Count(x => x.HasAccountingDocument)),
                "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کامل " + title + "...";
            Application.DoEvents();
            try
            {
                FixedAssetOperationTransferResult result = fixedAssetTransferService.TransferOperations(
                    BuildSourceProfile(), BuildDestinationProfile(), currentFixedAssetOperationKind, selectedFixedAssetOperationIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, company.CompanyId, company.GlobalCompanyId);
                // At most 20 new numbers are listed, joined with the Persian comma, and " ..." is
                // added past 20. For example, 25 numbers show the first 20 followed by " ...", and
                // none shows "-".
                string numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                AppendLog(string.Format("اموال / {0}: جدید {1:N0} / موجود {2:N0} / جزئیات {3:N0} / دارایی {4:N0} / سند {5:N0} / ردیف سند {6:N0} / وابستگی {7:N0}.",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedAssetRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, result.DependencyInsertedCount));
                MessageBox.Show(string.Format("انتقال {0} انجام شد.\r\n\r\nجدید: {1:N0}\r\nقبلاً موجود: {2:N0}\r\nجزئیات: {3:N0}\r\nدارایی: {4:N0}\r\nسند: {5:N0}\r\nردیف سند: {6:N0}\r\n\r\nشماره‌های مقصد: {7}",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedAssetRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbers), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reloads the operation lists for the same item, which clears the selection and
                // shows which operations now exist in the destination.
                LoadFixedAssetOperationData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در اموال / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = current;
                SetTransferControlsEnabled(true);
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }
    }
}
