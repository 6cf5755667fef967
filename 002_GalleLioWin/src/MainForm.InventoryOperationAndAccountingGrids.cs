/*
 * Fills the form's shared pair of source and destination grids for several transfer kinds:
 * inventory issues (destination side only), inventory operations (warehouse transfer, stock
 * adjustment, assembly and cut), manual accounting documents, detail groups and sub-details. The
 * same grid columns are reused for every kind. The Configure methods only relabel their headers
 * and set their fill weights, and the Fill methods add values to them by position. Source rows
 * carry a selection checkbox, whose initial state comes from a per-kind id set. Rows whose item
 * cannot be selected for transfer are locked unchecked, and every row keeps its item in Tag.
 * LoadInventoryOperationData runs the full sequence for inventory operations: validate, load the
 * comparison, reset selection and search, configure, fill and summarize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds the destination grid from destinationInventoryIssueItems, narrowed by the
        /// destination search box. Each row gets five display cells, with no selection or status
        /// value.
        /// </summary>
        private void FillDestinationInventoryIssueGrid()
        {
            // Clearing first makes each call show only the current filter result instead of
            // appending to an earlier fill.
            grdDestinationCoding.Rows.Clear();
            // Null text counts as empty and the text is trimmed, so a search box holding only
            // spaces leaves the list unfiltered.
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<InventoryIssueItem> rows = destinationInventoryIssueItems;
            // The Where filter is lazy and runs as the loop below enumerates it. Numeric fields
            // such as OrderKindCode and GOrderStockId are matched through their ToString text, so
            // typing an id finds its row.
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.OrderStockNo, search) || ContainsText(x.OrderStockDate, search)
                    || ContainsText(x.WarehouseCode, search) || ContainsText(x.WarehouseName, search)
                    || ContainsText(x.SubDetailCode, search) || ContainsText(x.SubDetailName, search)
                    || ContainsText(x.OrderKindName, search) || ContainsText(x.OrderStockDesc, search)
                    || ContainsText(x.OrderKindCode.ToString(), search) || ContainsText(x.GOrderStockId.ToString(), search));

            foreach (InventoryIssueItem item in rows)
            {
                // For example, OrderKindCode 5 with OrderKindName "X" gives "5 - X". A blank name
                // gives just "5".
                string typeText = item.OrderKindCode.ToString() + (string.IsNullOrWhiteSpace(item.OrderKindName) ? string.Empty : " - " + item.OrderKindName);
                // Continuing the example, SubDetailDisplay "S" gives "5 - X | S". A blank display
                // leaves "5 - X" unchanged.
                string subDetailText = string.IsNullOrWhiteSpace(item.SubDetailDisplay) ? typeText : typeText + " | " + item.SubDetailDisplay;
                // The text says rows, quantity and amount, with optional accounting-document and
                // serial flags. With ItemCount 1234, TotalQuantity 12.5, TotalAmount 1500000,
                // HasAccountingDocument true and a comma-grouping culture, it reads "1,234 ردیف |
                // مقدار 12.50 | مبلغ 1,500,000 | سند حسابداری". N0 and N2 follow the current
                // culture's separators.
                string summary = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                    item.ItemCount, item.TotalQuantity, item.TotalAmount,
                    item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                    item.HasSerial ? " | سریال" : string.Empty);
                // Rows.Add assigns values to columns by position, so this argument order has to
                // follow the grid's column order.
                int index = grdDestinationCoding.Rows.Add(item.OrderStockNo, item.OrderStockDate, item.WarehouseDisplay, subDetailText, summary);
                DataGridViewRow row = grdDestinationCoding.Rows[index];
                // Tag keeps the item object, so the row maps back to its data without re-reading
                // cell text.
                row.Tag = item;
                // The tooltip shows the GOrderStockId, then the description on a second line only
                // when the description is not blank.
                row.Cells[colDestinationParentName.Index].ToolTipText = item.GOrderStockId.ToString() + (string.IsNullOrWhiteSpace(item.OrderStockDesc) ? string.Empty : "\r\n" + item.OrderStockDesc);
            }
        }

        /// <summary>
        /// Writes the inventory issue counts into lblCodingSummary, the same label the other kinds
        /// overwrite with their own summaries.
        /// </summary>
        private void UpdateInventoryIssueSummary()
        {
            // ReadyToTransfer plus ExistsInDestination can be less than the total, because items with any
            // other comparison status are counted only in the total.
            int eligible = sourceInventoryIssueItems.Count(x => x.ComparisonStatus == InventoryIssueComparisonStatus.ReadyToTransfer);
            int alreadyTransferred = sourceInventoryIssueItems.Count(x => x.ComparisonStatus == InventoryIssueComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("حواله\u200Cهای غیر فروش مبدأ: {0:N0} | قابل انتقال: {1:N0} | قبلاً منتقل شده: {2:N0} | انتخاب\u200Cشده: {3:N0}",
                sourceInventoryIssueItems.Count, eligible, alreadyTransferred, selectedInventoryIssueIds.Count);
        }

        // ------------------------------------------------------------------
        // عملیات انبار؛ انتقال بین انبارها / تعدیل موجودی
        // ------------------------------------------------------------------
        private void LoadInventoryOperationData(TransferSelectionItemDefinition item)
        {
            // Loading stops with a warning unless both connections are flagged valid and
            // IsSameDatabase returns false.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده\u200Cاند.", "عملیات انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The as casts yield null when nothing is selected or the item is of another type.
            // Both years are needed before loading.
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد کامل انتخاب نشده است.", "عملیات انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is stored in the field before anything else runs, because
            // ConfigureInventoryOperationGridColumns and UpdateInventoryOperationSummary read the
            // field rather than taking a parameter.
            currentInventoryOperationKind = GetInventoryOperationKind(item);
            string operationTitle = GetInventoryOperationTitle(currentInventoryOperationKind);
            // The cursor is saved here so the finally block can restore it on both the success and
            // the error path.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Both buttons are disabled while loading. They are re-enabled not directly but
            // through UpdateWorkSelectionState and UpdateTransferButton in finally.
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + operationTitle + " مبدأ و مقصد...";
            // DoEvents pumps pending messages so the status text and wait cursor paint before the
            // synchronous load blocks the UI thread.
            Application.DoEvents();
            try
            {
                // One call reads both sides for the chosen kind and years and returns the source
                // and destination lists together.
                InventoryOperationComparisonResult result = inventoryOperationTransferService.LoadComparison(BuildSourceProfile(), BuildDestinationProfile(),
                    currentInventoryOperationKind, sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourceInventoryOperationItems = result.SourceItems;
                destinationInventoryOperationItems = result.DestinationItems;
                // The old selection is cleared before filling, because the source fill pre-checks
                // any row whose OperationId is in this set. Ids left over from an earlier load
                // would otherwise show as checked.
                selectedInventoryOperationIds.Clear();
                // The search boxes are emptied because the Fill methods read them. The fresh lists
                // therefore appear unfiltered.
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Headers are relabelled before filling, so the new kind's values land under
                // matching headers.
                ConfigureInventoryOperationGridColumns();
                FillSourceInventoryOperationGrid();
                FillDestinationInventoryOperationGrid();
                // The summary runs after the lists are assigned and the selection is cleared, so
                // it shows zero selected.
                UpdateInventoryOperationSummary();
                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                // A missing company selection leaves the title ending in "- " with no company
                // name.
                grpSourceData.Text = "مبدأ - " + operationTitle + " - " + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - " + operationTitle + " - " + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);
                // The status text tells the user that repeat-transfer detection relies only on the
                // operation's main GUID.
                lblWorkStatus.Text = operationTitle + " بارگذاری شد. تشخیص انتقال مجدد فقط بر اساس GUID اصلی عملیات انجام می\u200Cشود.";
                AppendLog(string.Format("{0} بارگذاری شد: مبدأ {1:N0} رکورد / مقصد {2:N0} رکورد.", operationTitle, sourceInventoryOperationItems.Count, destinationInventoryOperationItems.Count));
            }
            catch (Exception ex)
            {
                // On failure, currentInventoryOperationKind keeps the value set above, and the
                // error is reported in the status label, the log and a message box.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + operationTitle + " با خطا متوقف شد.";
                AppendLog("خطا در خواندن " + operationTitle + ": " + ex.Message);
                MessageBox.Show(ex.Message, operationTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // This block runs after both success and failure, so the cursor and button states
                // are always refreshed.
                Cursor.Current = oldCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Relabels the shared columns for inventory operations. The level and parent-code headers
        /// depend on currentInventoryOperationKind, so that field must be set first.
        /// </summary>
        private void ConfigureInventoryOperationGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره";
            colSourceName.HeaderText = "تاریخ";
            // Only warehouse transfers show a source → destination warehouse pair. Adjustments and
            // assembly-cut show a single warehouse.
            colSourceLevel.HeaderText = currentInventoryOperationKind == InventoryOperationKind.WarehouseTransfer ? "انبار مبدأ → مقصد" : "انبار";
            // For assembly-cut the column reads type / reference; for the other kinds it reads
            // type / item.
            colSourceParentCode.HeaderText = currentInventoryOperationKind == InventoryOperationKind.AssemblyCut ? "نوع / عطف" : "نوع / کالا";
            colSourceParentName.HeaderText = "اقلام / مقدار / وابستگی";
            // Fill weights are relative shares when the columns use Fill sizing. The seven source
            // weights sum to 661, so the status column at 72 gets about 11% of the width.
            colSourceSelect.FillWeight = 34;
            colSourceStatus.FillWeight = 72;
            colSourceCode.FillWeight = 62;
            colSourceName.FillWeight = 68;
            colSourceLevel.FillWeight = 135;
            colSourceParentCode.FillWeight = 125;
            colSourceParentName.FillWeight = 165;

            // Only five destination columns are configured, matching the five values the
            // destination fills add per row.
            colDestinationCode.HeaderText = "شماره";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = currentInventoryOperationKind == InventoryOperationKind.WarehouseTransfer ? "انبار مبدأ → مقصد" : "انبار";
            colDestinationParentCode.HeaderText = currentInventoryOperationKind == InventoryOperationKind.AssemblyCut ? "نوع / عطف" : "نوع / کالا";
            colDestinationParentName.HeaderText = "اقلام / مقدار / وابستگی";
            colDestinationCode.FillWeight = 65;
            colDestinationName.FillWeight = 70;
            colDestinationLevel.FillWeight = 140;
            colDestinationParentCode.FillWeight = 130;
            colDestinationParentName.FillWeight = 170;
        }

        /// <summary>
        /// Rebuilds the source grid for inventory operations. suppressGridEvents is raised for the
        /// whole rebuild and lowered in finally, so an exception during filling cannot leave it
        /// set.
        /// </summary>
        private void FillSourceInventoryOperationGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<InventoryOperationItem> rows = sourceInventoryOperationItems;
                // The search covers number, date, description, type, warehouse, extra text and the
                // OperationId as text.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                        || ContainsText(x.Description, search) || ContainsText(x.TypeText, search)
                        || ContainsText(x.WarehouseDisplay, search) || ContainsText(x.ExtraText, search)
                        || ContainsText(x.OperationId.ToString(), search));

                foreach (InventoryOperationItem item in rows)
                {
                    string typeText = item.TypeText;
                    // ExtraText is appended to TypeText: "A" and "B" give "A | B", a blank
                    // TypeText gives "B", and a blank ExtraText leaves TypeText as is.
                    if (!string.IsNullOrWhiteSpace(item.ExtraText)) typeText = string.IsNullOrWhiteSpace(typeText) ? item.ExtraText : typeText + " | " + item.ExtraText;
                    string summary = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                        item.ItemCount, item.TotalQuantity, item.TotalAmount,
                        item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                        item.HasSerial ? " | سریال" : string.Empty);
                    // The checkbox starts from selectedInventoryOperationIds, so checked rows stay
                    // checked when the grid is refilled after a search change.
                    int index = grdSourceCoding.Rows.Add(selectedInventoryOperationIds.Contains(item.OperationId), item.StatusText,
                        item.OperationNo, item.OperationDate, item.WarehouseDisplay, typeText, summary);
                    DataGridViewRow row = grdSourceCoding.Rows[index];
                    row.Tag = item;
                    // The tooltip sits on the summary cell and shows the OperationId, plus the
                    // description on a second line when it is not blank.
                    row.Cells[colSourceParentName.Index].ToolTipText = item.OperationId.ToString() + (string.IsNullOrWhiteSpace(item.Description) ? string.Empty : "\r\n" + item.Description);
                    // If the select cell is not a checkbox cell, the as cast gives null and the
                    // lock below is skipped.
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A row that cannot be selected for transfer is made read-only and unchecked.
                    // This happens even when its id is still in the selected set, so the grid then
                    // shows it unchecked.
                    if (checkCell != null && !item.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                }
            }
            finally { suppressGridEvents = false; }
        }

        /// <summary>
        /// Mirrors the source fill without the selection and status values, using the same search
        /// fields, type merge and summary text.
        /// </summary>
        private void FillDestinationInventoryOperationGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<InventoryOperationItem> rows = destinationInventoryOperationItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                    || ContainsText(x.Description, search) || ContainsText(x.TypeText, search)
                    || ContainsText(x.WarehouseDisplay, search) || ContainsText(x.ExtraText, search)
                    || ContainsText(x.OperationId.ToString(), search));

            foreach (InventoryOperationItem item in rows)
            {
                string typeText = item.TypeText;
                if (!string.IsNullOrWhiteSpace(item.ExtraText)) typeText = string.IsNullOrWhiteSpace(typeText) ? item.ExtraText : typeText + " | " + item.ExtraText;
                string summary = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                    item.ItemCount, item.TotalQuantity, item.TotalAmount,
                    item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                    item.HasSerial ? " | سریال" : string.Empty);
                int index = grdDestinationCoding.Rows.Add(item.OperationNo, item.OperationDate, item.WarehouseDisplay, typeText, summary);
                DataGridViewRow row = grdDestinationCoding.Rows[index];
                row.Tag = item;
                row.Cells[colDestinationParentName.Index].ToolTipText = item.OperationId.ToString() + (string.IsNullOrWhiteSpace(item.Description) ? string.Empty : "\r\n" + item.Description);
            }
        }

        /// <summary>
        /// Same layout as the inventory issue summary, prefixed with the operation title from the
        /// current kind. Only the ReadyToTransfer and ExistsInDestination statuses get their own
        /// counts.
        /// </summary>
        private void UpdateInventoryOperationSummary()
        {
            int eligible = sourceInventoryOperationItems.Count(x => x.ComparisonStatus == InventoryOperationComparisonStatus.ReadyToTransfer);
            int alreadyTransferred = sourceInventoryOperationItems.Count(x => x.ComparisonStatus == InventoryOperationComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("{0} مبدأ: {1:N0} | قابل انتقال: {2:N0} | قبلاً منتقل شده: {3:N0} | انتخاب\u200Cشده: {4:N0}",
                GetInventoryOperationTitle(currentInventoryOperationKind), sourceInventoryOperationItems.Count,
                eligible, alreadyTransferred, selectedInventoryOperationIds.Count);
        }

        /// <summary>
        /// Returns true only for the INV.TRANSFER, INV.ADJUST and INV.ASSEMBLYCUT keys, compared
        /// case-insensitively. A null item returns false.
        /// </summary>
        private static bool IsRemainingInventoryOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "INV.TRANSFER", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "INV.ADJUST", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "INV.ASSEMBLYCUT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any key other than INV.ADJUST or INV.ASSEMBLYCUT, including null, falls back to
        /// WarehouseTransfer.
        /// </summary>
        private static InventoryOperationKind GetInventoryOperationKind(TransferSelectionItemDefinition item)
        {
            // Keys compare case-insensitively, so "inv.adjust" also selects StockAdjustment.
            if (item != null && string.Equals(item.Key, "INV.ADJUST", StringComparison.OrdinalIgnoreCase)) return InventoryOperationKind.StockAdjustment;
            if (item != null && string.Equals(item.Key, "INV.ASSEMBLYCUT", StringComparison.OrdinalIgnoreCase)) return InventoryOperationKind.AssemblyCut;
            return InventoryOperationKind.WarehouseTransfer;
        }

        /// <summary>
        /// Stock adjustment and assembly-and-cut have their own titles. Every other kind value gets
        /// the warehouse transfer title.
        /// </summary>
        private static string GetInventoryOperationTitle(InventoryOperationKind kind)
        {
            if (kind == InventoryOperationKind.StockAdjustment) return "تعدیل موجودی";
            if (kind == InventoryOperationKind.AssemblyCut) return "مونتاژ و برش";
            return "انتقال بین انبارها";
        }

        /// <summary>
        /// Relabels the shared columns for manual accounting documents: number, date, serial,
        /// amount and description.
        /// </summary>
        private void ConfigureManualDocumentGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره سند";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "مسلسل";
            colSourceParentCode.HeaderText = "مبلغ سند";
            colSourceParentName.HeaderText = "شرح";
            colSourceSelect.FillWeight = 34;
            colSourceStatus.FillWeight = 78;
            colSourceCode.FillWeight = 62;
            colSourceName.FillWeight = 70;
            colSourceLevel.FillWeight = 55;
            colSourceParentCode.FillWeight = 75;
            colSourceParentName.FillWeight = 165;

            colDestinationCode.HeaderText = "شماره سند";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "مسلسل";
            colDestinationParentCode.HeaderText = "مبلغ سند";
            colDestinationParentName.HeaderText = "شرح";
            colDestinationCode.FillWeight = 65;
            colDestinationName.FillWeight = 72;
            colDestinationLevel.FillWeight = 58;
            colDestinationParentCode.FillWeight = 80;
            colDestinationParentName.FillWeight = 170;
        }

        /// <summary>
        /// Rebuilds the source grid for manual documents, with suppressGridEvents raised for the
        /// rebuild and reset in finally.
        /// </summary>
        private void FillSourceManualDocumentGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<ManualAccountingDocumentItem> rows = sourceManualDocumentItems;
                if (search.Length > 0)
                {
                    // The search matches document number, date, description and serial number as
                    // text. The amount is not searched.
                    rows = rows.Where(x =>
                        ContainsText(x.SanadNo, search) ||
                        ContainsText(x.SanadDate, search) ||
                        ContainsText(x.SanadDesc, search) ||
                        ContainsText(x.SanadMosalsal.ToString(), search));
                }

                foreach (ManualAccountingDocumentItem item in rows)
                {
                    // The amount is turned into N0 text, so 1234567.8 shows as "1,234,568" in a
                    // comma-grouping culture. The serial number is passed as its raw value.
                    int rowIndex = grdSourceCoding.Rows.Add(
                        selectedManualDocumentIds.Contains(item.GSanadId),
                        item.StatusText,
                        item.SanadNo,
                        item.SanadDate,
                        item.SanadMosalsal,
                        item.DisplayAmount.ToString("N0"),
                        item.SanadDesc);
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A document that cannot be selected for transfer is locked unchecked,
                    // whatever selectedManualDocumentIds holds.
                    if (checkCell != null && !item.CanSelectForTransfer)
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
        /// Mirrors the source manual-document fill with five display values and no selection state.
        /// </summary>
        private void FillDestinationManualDocumentGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<ManualAccountingDocumentItem> rows = destinationManualDocumentItems;
            if (search.Length > 0)
            {
                rows = rows.Where(x =>
                    ContainsText(x.SanadNo, search) ||
                    ContainsText(x.SanadDate, search) ||
                    ContainsText(x.SanadDesc, search) ||
                    ContainsText(x.SanadMosalsal.ToString(), search));
            }

            foreach (ManualAccountingDocumentItem item in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(
                    item.SanadNo,
                    item.SanadDate,
                    item.SanadMosalsal,
                    item.DisplayAmount.ToString("N0"),
                    item.SanadDesc);
                // Only the Tag is set on destination rows; no tooltip is added.
                grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }
        // ------------------------------------------------------------------
        // تنظیم ستون‌ها و ردیف‌های هر سه نوع موجودیت کدینگ
        // ------------------------------------------------------------------

        private void ConfigureCodingGridColumns()
        {
            // The headers used here are code, account name, level, parent code and parent name.
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "کد";
            colSourceName.HeaderText = "نام حساب";
            colSourceLevel.HeaderText = "سطح";
            colSourceParentCode.HeaderText = "کد والد";
            colSourceParentName.HeaderText = "نام والد";
            colSourceSelect.FillWeight = 38;
            colSourceStatus.FillWeight = 80;
            colSourceCode.FillWeight = 65;
            colSourceName.FillWeight = 125;
            colSourceLevel.FillWeight = 45;
            colSourceParentCode.FillWeight = 65;
            colSourceParentName.FillWeight = 100;

            colDestinationCode.HeaderText = "کد";
            colDestinationName.HeaderText = "نام حساب";
            colDestinationLevel.HeaderText = "سطح";
            colDestinationParentCode.HeaderText = "کد والد";
            colDestinationParentName.HeaderText = "نام والد";
            colDestinationCode.FillWeight = 70;
            colDestinationName.FillWeight = 145;
            colDestinationLevel.FillWeight = 50;
            colDestinationParentCode.FillWeight = 70;
            colDestinationParentName.FillWeight = 115;
        }

        /// <summary>
        /// For detail groups, the parent-name column is reused to display the GDetailID.
        /// </summary>
        private void ConfigureDetailGroupGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "نوع";
            colSourceName.HeaderText = "نام گروه تفصیلی";
            colSourceLevel.HeaderText = "نوع گروه";
            colSourceParentCode.HeaderText = "توضیحات";
            colSourceParentName.HeaderText = "GDetailID";
            colSourceSelect.FillWeight = 36;
            colSourceStatus.FillWeight = 72;
            colSourceCode.FillWeight = 45;
            colSourceName.FillWeight = 120;
            colSourceLevel.FillWeight = 60;
            colSourceParentCode.FillWeight = 135;
            colSourceParentName.FillWeight = 130;

            colDestinationCode.HeaderText = "نوع";
            colDestinationName.HeaderText = "نام گروه تفصیلی";
            colDestinationLevel.HeaderText = "نوع گروه";
            colDestinationParentCode.HeaderText = "توضیحات";
            colDestinationParentName.HeaderText = "GDetailID";
            colDestinationCode.FillWeight = 45;
            colDestinationName.FillWeight = 125;
            colDestinationLevel.FillWeight = 60;
            colDestinationParentCode.FillWeight = 140;
            colDestinationParentName.FillWeight = 130;
        }

        /// <summary>
        /// Relabels the shared columns for sub-details: code, name, status, related tables and
        /// related info.
        /// </summary>
        private void ConfigureSubDetailGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "کد تفصیلی";
            colSourceName.HeaderText = "نام تفصیلی";
            // The level column is also headed "status". In the source grid it shows item.Status
            // next to the comparison StatusText column.
            colSourceLevel.HeaderText = "وضعیت";
            colSourceParentCode.HeaderText = "جداول مرتبط";
            colSourceParentName.HeaderText = "اطلاعات مرتبط";
            colSourceSelect.FillWeight = 34;
            colSourceStatus.FillWeight = 70;
            colSourceCode.FillWeight = 70;
            colSourceName.FillWeight = 120;
            colSourceLevel.FillWeight = 55;
            colSourceParentCode.FillWeight = 90;
            colSourceParentName.FillWeight = 180;

            colDestinationCode.HeaderText = "کد تفصیلی";
            colDestinationName.HeaderText = "نام تفصیلی";
            colDestinationLevel.HeaderText = "وضعیت";
            colDestinationParentCode.HeaderText = "جداول مرتبط";
            colDestinationParentName.HeaderText = "اطلاعات مرتبط";
            colDestinationCode.FillWeight = 75;
            colDestinationName.FillWeight = 125;
            colDestinationLevel.FillWeight = 60;
            colDestinationParentCode.FillWeight = 90;
            colDestinationParentName.FillWeight = 180;
        }

        /// <summary>
        /// Rebuilds the source grid for detail groups, with suppressGridEvents raised and reset in
        /// finally as in the other source fills.
        /// </summary>
        private void FillSourceDetailGroupGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<DetailGroupItem> rows = sourceDetailGroupItems;
                if (search.Length > 0)
                {
                    // GroupTypeCode and GDetailId are searched through their ToString text, so a
                    // numeric id typed in the box matches.
                    rows = rows.Where(x =>
                        ContainsText(x.DetailName, search) ||
                        ContainsText(x.GroupTypeName, search) ||
                        ContainsText(x.GroupTypeCode.ToString(), search) ||
                        ContainsText(x.Description, search) ||
                        ContainsText(x.GDetailId.ToString(), search));
                }

                foreach (DetailGroupItem item in rows)
                {
                    // Selection is keyed by GDetailId. Numbers are added as strings to match the
                    // text shown in the destination grid.
                    int rowIndex = grdSourceCoding.Rows.Add(
                        selectedDetailGroupIds.Contains(item.GDetailId),
                        item.StatusText,
                        item.GroupTypeCode.ToString(),
                        item.DetailName,
                        item.GroupTypeName,
                        item.Description,
                        item.GDetailId.ToString());
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (checkCell != null && !item.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }

                    // The conflict text goes on the status cell's tooltip only when it is not
                    // blank. Rows are new after the Clear above, so other rows have no tooltip.
                    if (!string.IsNullOrWhiteSpace(item.ConflictMessage)) row.Cells[colSourceStatus.Index].ToolTipText = item.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Mirrors the source detail-group fill with five display values and no selection state.
        /// </summary>
        private void FillDestinationDetailGroupGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<DetailGroupItem> rows = destinationDetailGroupItems;
            if (search.Length > 0)
            {
                rows = rows.Where(x =>
                    ContainsText(x.DetailName, search) ||
                    ContainsText(x.GroupTypeName, search) ||
                    ContainsText(x.GroupTypeCode.ToString(), search) ||
                    ContainsText(x.Description, search) ||
                    ContainsText(x.GDetailId.ToString(), search));
            }

            foreach (DetailGroupItem item in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(
                    item.GroupTypeCode.ToString(),
                    item.DetailName,
                    item.GroupTypeName,
                    item.Description,
                    item.GDetailId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }

        /// <summary>
        /// Rebuilds the source grid for sub-details, with suppressGridEvents raised and reset in
        /// finally.
        /// </summary>
        private void FillSourceSubDetailGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<SubDetailItem> rows = sourceSubDetailItems;
                if (search.Length > 0)
                {
                    // The search covers code, name, related info and related tables only. Status
                    // and the GSubDetailId are not matched.
                    rows = rows.Where(x =>
                        ContainsText(x.SubDetailCode, search) ||
                        ContainsText(x.SubDetailName, search) ||
                        ContainsText(x.RelatedInfo, search) ||
                        ContainsText(x.RelatedTables, search));
                }

                foreach (SubDetailItem item in rows)
                {
                    // Selection is keyed by GSubDetailId. item.Status lands in the level column,
                    // which ConfigureSubDetailGridColumns heads as status.
                    int rowIndex = grdSourceCoding.Rows.Add(
                        selectedSubDetailIds.Contains(item.GSubDetailId),
                        item.StatusText,
                        item.SubDetailCode,
                        item.SubDetailName,
                        item.Status,
                        item.RelatedTables,
                        item.RelatedInfo);
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (checkCell != null && !item.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }

                    // As with detail groups, a non-blank ConflictMessage becomes the tooltip of
                    // the status cell.
                    if (!string.IsNullOrWhiteSpace(item.ConflictMessage)) row.Cells[colSourceStatus.Index].ToolTipText = item.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Mirrors the source sub-detail fill with five display values and no selection state.
        /// </summary>
        private void FillDestinationSubDetailGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<SubDetailItem> rows = destinationSubDetailItems;
            if (search.Length > 0)
            {
                rows = rows.Where(x =>
                    ContainsText(x.SubDetailCode, search) ||
                    ContainsText(x.SubDetailName, search) ||
                    ContainsText(x.RelatedInfo, search) ||
                    ContainsText(x.RelatedTables, search));
            }

            foreach (SubDetailItem item in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(
                    item.SubDetailCode,
                    item.SubDetailName,
                    item.Status,
                    item.RelatedTables,
                    item.RelatedInfo);
                grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }
    }
}
