/*
 * Builds the inventory comparison screens for three kinds of data: inventory master records
 * (goods, warehouses or goods groups), warehouse receipts, and non-sale warehouse issues. Each
 * Load method checks that both connections are valid and point at different databases, then calls
 * its transfer service's LoadComparison with source and destination profiles. It stores the
 * returned lists in form fields, clears that kind's selection set and both search boxes, and
 * relabels the shared grid columns. It then fills the source grid (with selection checkboxes) and
 * the destination grid, and refreshes the summary. All three kinds share grdSourceCoding,
 * grdDestinationCoding, one set of column objects and the suppressGridEvents flag, so only one
 * kind is shown at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Loads and shows one inventory master kind chosen from the transfer item.
        /// currentInventoryKind is set before the try block, so it keeps the new kind even if
        /// loading fails. Cursor, buttons and state labels are always restored in the finally
        /// block.
        /// </summary>
        private void LoadInventoryData(TransferSelectionItemDefinition item)
        {
            // Checked before any UI state is touched, so an early return leaves the cursor and
            // buttons as they were.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "نمایش اطلاعات", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentInventoryKind = GetInventoryKind(item);
            string title = GetInventoryTitle(currentInventoryKind);

            // The previous cursor is saved so the finally block can put it back whether the load
            // succeeds or throws.
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " مبدأ و مقصد و کنترل وابستگی‌ها...";
            // The load runs on the UI thread and blocks it, so pumping messages here lets the
            // disabled buttons and the new status text paint before the wait.
            Application.DoEvents();

            try
            {
                // One service call reads both databases and returns matched lists, and each source
                // item carries its own ComparisonStatus, StatusText and CanSelectForTransfer.
                InventoryMasterComparisonResult comparison = inventoryMasterDataService.LoadComparison(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    currentInventoryKind);

                sourceInventoryItems = comparison.SourceItems;
                destinationInventoryItems = comparison.DestinationItems;
                // Selections from an earlier load refer to other records, so they are dropped
                // before the grids read the set. The search boxes are emptied first so the fill
                // methods show every row.
                selectedInventoryIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                // Headers must be set before filling, because the shared columns keep whatever
                // labels the last loaded kind gave them.
                ConfigureInventoryGridColumns(currentInventoryKind);
                FillSourceInventoryGrid();
                FillDestinationInventoryGrid();
                UpdateInventorySummary();

                // If no company is selected, the group box caption ends with an empty company part
                // rather than failing.
                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - " + title + " (" + GetInventoryTableTitle(currentInventoryKind) + ") - " + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - " + title + " (" + GetInventoryTableTitle(currentInventoryKind) + ") - " + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);

                lblWorkStatus.Text = title + " بارگذاری شد. فقط ردیف‌های «قابل انتقال» و «موجود با اختلاف» قابل انتخاب هستند.";
                AppendLog(string.Format("{0} بارگذاری شد: مبدأ {1:N0} رکورد / مقصد {2:N0} رکورد.", title, sourceInventoryItems.Count, destinationInventoryItems.Count));
            }
            catch (Exception ex)
            {
                // On failure the focused data is cleared, so the grids do not show half-loaded
                // lists. The same title from before the try is reused in the status, log and
                // message box.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در خواندن " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                // Runs on success, on error and after the cursor is restored, so the button state
                // is worked out again from the final form state.
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Relabels the shared columns for the chosen kind. Warehouse and Kala get their own code
        /// and name captions, and any other kind falls back to the goods group captions. Headers
        /// describe position, not meaning. The fill methods put the parent text in the Level
        /// column, RelatedInfo in ParentCode and the GUID in ParentName.
        /// </summary>
        private void ConfigureInventoryGridColumns(InventoryMasterKind kind)
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = kind == InventoryMasterKind.Kala ? "کد کالا" : kind == InventoryMasterKind.Warehouse ? "کد انبار" : "کد گروه";
            colSourceName.HeaderText = kind == InventoryMasterKind.Kala ? "نام کالا" : kind == InventoryMasterKind.Warehouse ? "نام انبار" : "نام گروه کالا";
            colSourceLevel.HeaderText = kind == InventoryMasterKind.Warehouse ? "گروه انبار" : "گروه/والد";
            colSourceParentCode.HeaderText = "اطلاعات وابسته";
            colSourceParentName.HeaderText = "GUID";

            // FillWeight values are relative shares of the grid width under fill sizing. For
            // example, the name column at 125 gets about 125/696 of the source grid's width.
            colSourceSelect.FillWeight = 34f;
            colSourceStatus.FillWeight = 72f;
            colSourceCode.FillWeight = 70f;
            colSourceName.FillWeight = 125f;
            colSourceLevel.FillWeight = 100f;
            colSourceParentCode.FillWeight = 165f;
            colSourceParentName.FillWeight = 130f;

            // The destination grid has no select or status columns, so only its five data columns
            // are relabelled, copying the source captions to keep both sides the same.
            colDestinationCode.HeaderText = colSourceCode.HeaderText;
            colDestinationName.HeaderText = colSourceName.HeaderText;
            colDestinationLevel.HeaderText = colSourceLevel.HeaderText;
            colDestinationParentCode.HeaderText = "اطلاعات وابسته";
            colDestinationParentName.HeaderText = "GUID";
            colDestinationCode.FillWeight = 75f;
            colDestinationName.FillWeight = 130f;
            colDestinationLevel.FillWeight = 100f;
            colDestinationParentCode.FillWeight = 170f;
            colDestinationParentName.FillWeight = 130f;
        }

        /// <summary>
        /// Rebuilds the source grid from sourceInventoryItems, filtered by the trimmed search text
        /// across code, name, parent code, parent name, related info and GUID. A row's checkbox
        /// starts checked when its GlobalId is in selectedInventoryIds. This keeps checks across
        /// search changes, because filtering only hides rows and never changes the set.
        /// </summary>
        private void FillSourceInventoryGrid()
        {
            // Raised while rows are cleared, added and their cells forced, so events that watch
            // this flag can ignore changes the code makes. The finally block lowers it even if an
            // add throws, so it cannot stay stuck true.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<InventoryMasterItem> items = sourceInventoryItems;
                // Filtering is skipped for blank or whitespace-only text. Where is lazy, so the
                // predicate runs while the loop below enumerates.
                if (search.Length > 0)
                    items = items.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search) || ContainsText(x.ParentCode, search) || ContainsText(x.ParentName, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));

                foreach (InventoryMasterItem item in items)
                {
                    // With ParentCode "12" and ParentName "Tools" this gives "12 - Tools". With a
                    // blank ParentCode it is just "Tools", so no dangling separator shows.
                    string parent = string.IsNullOrWhiteSpace(item.ParentCode) ? item.ParentName : item.ParentCode + " - " + item.ParentName;
                    // The values match the column order: select, status, code, name, parent,
                    // related info, GUID. Add returns the new row's index, which is used to reach
                    // the row.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedInventoryIds.Contains(item.GlobalId), item.StatusText, item.Code, item.Name, parent, item.RelatedInfo, item.GlobalId.ToString());
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    // The row Tag holds the item itself, so other code can get the record back
                    // from a row without parsing cell text.
                    row.Tag = item;
                    DataGridViewCheckBoxCell cell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // Rows the comparison marked as not transferable are locked and unchecked,
                    // even if their id is still in the selection set from the same load.
                    if (cell != null && !item.CanSelectForTransfer)
                    {
                        cell.ReadOnly = true;
                        cell.Value = false;
                    }
                    // The conflict text goes on the status cell as a tooltip only when there is
                    // one, so rows without a conflict get no empty tooltip.
                    if (!string.IsNullOrWhiteSpace(item.ConflictMessage))
                        row.Cells[colSourceStatus.Index].ToolTipText = item.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Builds the destination grid the same way, with the same six-field search, but with five
        /// values and no checkbox or status cells. It does not touch suppressGridEvents.
        /// </summary>
        private void FillDestinationInventoryGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<InventoryMasterItem> items = destinationInventoryItems;
            if (search.Length > 0)
                items = items.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search) || ContainsText(x.ParentCode, search) || ContainsText(x.ParentName, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));

            foreach (InventoryMasterItem item in items)
            {
                string parent = string.IsNullOrWhiteSpace(item.ParentCode) ? item.ParentName : item.ParentCode + " - " + item.ParentName;
                int rowIndex = grdDestinationCoding.Rows.Add(item.Code, item.Name, parent, item.RelatedInfo, item.GlobalId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }

        /// <summary>
        /// Hands the shared summary routine four counts by status from the source list, plus the
        /// selection count. Source items in a status outside these four are not counted in any of
        /// the four figures.
        /// </summary>
        private void UpdateInventorySummary()
        {
            string title = GetInventoryTitle(currentInventoryKind);
            UpdateMasterDataSummary(
                title,
                sourceInventoryItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer),
                sourceInventoryItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame),
                sourceInventoryItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict),
                sourceInventoryItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination),
                selectedInventoryIds.Count);
        }

        /// <summary>
        /// Same load flow as LoadInventoryData, but for warehouse receipts. It also needs a
        /// financial year picked on both sides, because the service compares receipts within those
        /// years.
        /// </summary>
        private void LoadInventoryReceiptData()
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "رسید انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            // A missing year on either side stops the load before the cursor or buttons change, so
            // nothing needs restoring.
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد کامل انتخاب نشده است.", "رسید انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن رسیدهای انبار مبدأ و مقصد...";
            Application.DoEvents();

            try
            {
                // The source and destination years are passed separately, so the two sides may use
                // different financial years.
                InventoryReceiptComparisonResult comparison = inventoryReceiptTransferService.LoadComparison(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    sourceYear.FinancialYear,
                    destinationYear.FinancialYear);

                sourceInventoryReceiptItems = comparison.SourceItems;
                destinationInventoryReceiptItems = comparison.DestinationItems;
                selectedInventoryReceiptIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                // Receipt headers replace whatever master-data or issue captions the shared
                // columns had before the grids are filled.
                ConfigureInventoryReceiptGridColumns();
                FillSourceInventoryReceiptGrid();
                FillDestinationInventoryReceiptGrid();
                UpdateInventoryReceiptSummary();

                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - رسید انبار - " + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - رسید انبار - " + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);
                // The status text tells the user that transferability is decided by whether a
                // receipt's global id already exists in the destination.
                lblWorkStatus.Text = "رسیدهای انبار بارگذاری شدند. رسیدهایی که GReceiptStockID آن‌ها در مقصد وجود ندارد قابل انتقال هستند.";
                AppendLog(string.Format("رسید انبار بارگذاری شد: مبدأ {0:N0} رکورد / مقصد {1:N0} رکورد.", sourceInventoryReceiptItems.Count, destinationInventoryReceiptItems.Count));
            }
            catch (Exception ex)
            {
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن رسید انبار با خطا متوقف شد.";
                AppendLog("خطا در خواندن رسید انبار: " + ex.Message);
                MessageBox.Show(ex.Message, "رسید انبار", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Relabels the shared columns for receipts. The code column holds the receipt number, name
        /// holds the date, level holds the warehouse, parent code holds counterparty and receive
        /// kind, and parent name holds the counts and amounts summary.
        /// </summary>
        private void ConfigureInventoryReceiptGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره رسید";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "انبار";
            colSourceParentCode.HeaderText = "طرف حساب / نوع رسید";
            colSourceParentName.HeaderText = "اقلام / مبلغ / وابستگی";

            colSourceSelect.FillWeight = 34f;
            colSourceStatus.FillWeight = 72f;
            colSourceCode.FillWeight = 62f;
            colSourceName.FillWeight = 64f;
            colSourceLevel.FillWeight = 105f;
            colSourceParentCode.FillWeight = 145f;
            colSourceParentName.FillWeight = 155f;

            colDestinationCode.HeaderText = "شماره رسید";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "انبار";
            colDestinationParentCode.HeaderText = "طرف حساب / نوع رسید";
            colDestinationParentName.HeaderText = "اقلام / مبلغ / وابستگی";
            colDestinationCode.FillWeight = 65f;
            colDestinationName.FillWeight = 68f;
            colDestinationLevel.FillWeight = 110f;
            colDestinationParentCode.FillWeight = 150f;
            colDestinationParentName.FillWeight = 160f;
        }

        /// <summary>
        /// Rebuilds the source receipt grid with the same checkbox and suppression pattern as the
        /// master grid. The search covers number, date, warehouse and customer codes and names,
        /// receive kind, description and the global id.
        /// </summary>
        private void FillSourceInventoryReceiptGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<InventoryReceiptItem> items = sourceInventoryReceiptItems;
                if (search.Length > 0)
                    items = items.Where(x => ContainsText(x.ReceiptStockNo, search) || ContainsText(x.ReceiptStockDate, search) || ContainsText(x.WarehouseCode, search) || ContainsText(x.WarehouseName, search) || ContainsText(x.CustomerCode, search) || ContainsText(x.CustomerName, search) || ContainsText(x.ReceiveKindName, search) || ContainsText(x.ReceiptStockDesc, search) || ContainsText(x.GReceiptStockId.ToString(), search));

                foreach (InventoryReceiptItem item in items)
                {
                    // With CustomerDisplay "C1" and ReceiveKindName "Purchase" the cell reads "C1
                    // | Purchase". A blank customer gives just "Purchase", and a blank kind leaves
                    // the customer text as it is.
                    string customer = item.CustomerDisplay;
                    if (!string.IsNullOrWhiteSpace(item.ReceiveKindName))
                        customer = string.IsNullOrWhiteSpace(customer) ? item.ReceiveKindName : customer + " | " + item.ReceiveKindName;
                    // Counts use N0 and quantity N2 under the current culture. For example, 3
                    // rows, 12.5 and 1500000 come out as "3", "12.50" and "1,500,000" in an en-US
                    // culture. The suffixes for an accounting document or a serial are appended
                    // only when those flags are set.
                    string details = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                        item.ItemCount,
                        item.TotalQuantity,
                        item.TotalAmount,
                        item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                        item.HasSerial ? " | سریال" : string.Empty);

                    int rowIndex = grdSourceCoding.Rows.Add(selectedInventoryReceiptIds.Contains(item.GReceiptStockId), item.StatusText, item.ReceiptStockNo, item.ReceiptStockDate, item.WarehouseDisplay, customer, details);
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    // The global id, plus the description on a new line when there is one, is
                    // shown only as a tooltip on the details cell, because no column holds it.
                    row.Cells[colSourceParentName.Index].ToolTipText = item.GReceiptStockId.ToString() + (string.IsNullOrWhiteSpace(item.ReceiptStockDesc) ? string.Empty : "\r\n" + item.ReceiptStockDesc);

                    // Receipts that cannot be selected get a read-only, unchecked box, the same
                    // rule used in the master grid.
                    DataGridViewCheckBoxCell cell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (cell != null && !item.CanSelectForTransfer)
                    {
                        cell.ReadOnly = true;
                        cell.Value = false;
                    }
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        /// <summary>
        /// Destination receipts use the same search and cell text as the source, without checkbox
        /// or status. The id and description tooltip goes on the destination's last column.
        /// </summary>
        private void FillDestinationInventoryReceiptGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<InventoryReceiptItem> items = destinationInventoryReceiptItems;
            if (search.Length > 0)
                items = items.Where(x => ContainsText(x.ReceiptStockNo, search) || ContainsText(x.ReceiptStockDate, search) || ContainsText(x.WarehouseCode, search) || ContainsText(x.WarehouseName, search) || ContainsText(x.CustomerCode, search) || ContainsText(x.CustomerName, search) || ContainsText(x.ReceiveKindName, search) || ContainsText(x.ReceiptStockDesc, search) || ContainsText(x.GReceiptStockId.ToString(), search));

            foreach (InventoryReceiptItem item in items)
            {
                string customer = item.CustomerDisplay;
                if (!string.IsNullOrWhiteSpace(item.ReceiveKindName))
                    customer = string.IsNullOrWhiteSpace(customer) ? item.ReceiveKindName : customer + " | " + item.ReceiveKindName;
                string details = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                    item.ItemCount,
                    item.TotalQuantity,
                    item.TotalAmount,
                    item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                    item.HasSerial ? " | سریال" : string.Empty);
                int rowIndex = grdDestinationCoding.Rows.Add(item.ReceiptStockNo, item.ReceiptStockDate, item.WarehouseDisplay, customer, details);
                DataGridViewRow row = grdDestinationCoding.Rows[rowIndex];
                row.Tag = item;
                row.Cells[colDestinationParentName.Index].ToolTipText = item.GReceiptStockId.ToString() + (string.IsNullOrWhiteSpace(item.ReceiptStockDesc) ? string.Empty : "\r\n" + item.ReceiptStockDesc);
            }
        }

        /// <summary>
        /// Writes the receipt summary directly into lblCodingSummary, not through
        /// UpdateMasterDataSummary. With 10 receipts, 6 ready and 3 already present, the remaining
        /// 1 is in some other status.
        /// </summary>
        private void UpdateInventoryReceiptSummary()
        {
            lblCodingSummary.Text = string.Format(
                "رسیدهای مبدأ: {0:N0} | قابل انتقال: {1:N0} | قبلاً منتقل شده: {2:N0} | انتخاب‌شده: {3:N0}",
                sourceInventoryReceiptItems.Count,
                sourceInventoryReceiptItems.Count(x => x.ComparisonStatus == InventoryReceiptComparisonStatus.ReadyToTransfer),
                sourceInventoryReceiptItems.Count(x => x.ComparisonStatus == InventoryReceiptComparisonStatus.ExistsInDestination),
                selectedInventoryReceiptIds.Count);
        }

        /// <summary>
        /// Non-sale issue version of the receipt load. It has the same connection and
        /// financial-year checks, and its own item lists and selection set keyed by GOrderStockId.
        /// </summary>
        private void LoadInventoryIssueData()
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد کامل انتخاب نشده است.", "حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن حواله‌های انبار غیر فروش مبدأ و مقصد...";
            Application.DoEvents();

            try
            {
                InventoryIssueComparisonResult comparison = inventoryIssueTransferService.LoadComparison(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    sourceYear.FinancialYear,
                    destinationYear.FinancialYear);

                sourceInventoryIssueItems = comparison.SourceItems;
                destinationInventoryIssueItems = comparison.DestinationItems;
                selectedInventoryIssueIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                ConfigureInventoryIssueGridColumns();
                FillSourceInventoryIssueGrid();
                FillDestinationInventoryIssueGrid();
                UpdateInventoryIssueSummary();

                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - حواله انبار غیر فروش - " + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - حواله انبار غیر فروش - " + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);
                // The status text tells the user that sale issues are left out. The filtering
                // itself happens inside the issue service, not in this form.
                lblWorkStatus.Text = "فقط حواله‌های OrderKindCode <> 1 بارگذاری شدند. حواله فروش در این بخش عمداً نمایش داده نمی‌شود.";
                AppendLog(string.Format("حواله انبار غیر فروش بارگذاری شد: مبدأ {0:N0} رکورد / مقصد {1:N0} رکورد.", sourceInventoryIssueItems.Count, destinationInventoryIssueItems.Count));
            }
            catch (Exception ex)
            {
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن حواله انبار با خطا متوقف شد.";
                AppendLog("خطا در خواندن حواله انبار: " + ex.Message);
                MessageBox.Show(ex.Message, "حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Issue headers mirror the receipt layout. Only the fourth column changes, to issue kind
        /// and sub-detail, with slightly different weights.
        /// </summary>
        private void ConfigureInventoryIssueGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره حواله";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "انبار";
            colSourceParentCode.HeaderText = "نوع حواله / تفصیل";
            colSourceParentName.HeaderText = "اقلام / مبلغ / وابستگی";

            colSourceSelect.FillWeight = 34f;
            colSourceStatus.FillWeight = 72f;
            colSourceCode.FillWeight = 62f;
            colSourceName.FillWeight = 64f;
            colSourceLevel.FillWeight = 105f;
            colSourceParentCode.FillWeight = 150f;
            colSourceParentName.FillWeight = 155f;

            colDestinationCode.HeaderText = "شماره حواله";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "انبار";
            colDestinationParentCode.HeaderText = "نوع حواله / تفصیل";
            colDestinationParentName.HeaderText = "اقلام / مبلغ / وابستگی";
            colDestinationCode.FillWeight = 65f;
            colDestinationName.FillWeight = 68f;
            colDestinationLevel.FillWeight = 110f;
            colDestinationParentCode.FillWeight = 155f;
            colDestinationParentName.FillWeight = 160f;
        }

        /// <summary>
        /// Rebuilds the source issue grid. The search also matches the numeric OrderKindCode as
        /// text, so typing a kind code finds every issue of that kind.
        /// </summary>
        private void FillSourceInventoryIssueGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<InventoryIssueItem> items = sourceInventoryIssueItems;
                if (search.Length > 0)
                    items = items.Where(x => ContainsText(x.OrderStockNo, search) || ContainsText(x.OrderStockDate, search) || ContainsText(x.WarehouseCode, search) || ContainsText(x.WarehouseName, search) || ContainsText(x.SubDetailCode, search) || ContainsText(x.SubDetailName, search) || ContainsText(x.OrderKindName, search) || ContainsText(x.OrderStockDesc, search) || ContainsText(x.OrderKindCode.ToString(), search) || ContainsText(x.GOrderStockId.ToString(), search));

                foreach (InventoryIssueItem item in items)
                {
                    // The kind code is always shown. OrderKindCode 2 with name "Transfer" gives "2
                    // - Transfer", and a blank name leaves just "2". A non-blank SubDetailDisplay
                    // is then appended after " | ".
                    string orderKind = item.OrderKindCode.ToString() + (string.IsNullOrWhiteSpace(item.OrderKindName) ? string.Empty : " - " + item.OrderKindName);
                    string subDetail = string.IsNullOrWhiteSpace(item.SubDetailDisplay) ? orderKind : orderKind + " | " + item.SubDetailDisplay;
                    string details = string.Format("{0:N0} ردیف | مقدار {1:N2} | مبلغ {2:N0}{3}{4}",
                        item.ItemCount,
                        item.TotalQuantity,
                        item.TotalAmount,
                        item.HasAccountingDocument ? " | سند حسابداری" : string.Empty,
                        item.HasSerial ? " | سریال" : string.Empty);

                    // The values match the shared column order. The checkbox reflects
                    // selectedInventoryIssueIds, so a re-filter keeps the user's earlier checks.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedInventoryIssueIds.Contains(item.GOrderStockId), item.StatusText, item.OrderStockNo, item.OrderStockDate, item.WarehouseDisplay, subDetail, details);
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    row.Cells[colSourceParentName.Index].ToolTipText = item.GOrderStockId.ToString() + (string.IsNullOrWhiteSpace(item.OrderStockDesc) ? string.Empty : "\r\n" + item.OrderStockDesc);

                    // Non-transferable issues are locked and unchecked inside the suppressed
                    // block, so this forced value is set while the flag is still raised.
                    DataGridViewCheckBoxCell cell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (cell != null && !item.CanSelectForTransfer)
                    {
                        cell.ReadOnly = true;
                        cell.Value = false;
                    }
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }
    }
}
