/*
 * Loads, shows and transfers foreign-purchase records between a source and a destination database
 * in the main form's shared source and destination grids. Two kinds of record are handled: master
 * items keyed by GlobalId and operation items keyed by OperationId, each with its own source and
 * destination lists and its own set of selected ids. A load method checks the connections and
 * financial years, asks foreignPurchaseTransferService for a comparison, stores both lists, resets
 * the selection and the search boxes, renames the shared columns, then fills both grids and the
 * summary label. Checkbox clicks and select-visible add to or remove from the selected-id sets.
 * The master transfer sends that set to the service and then reloads, so the statuses and the
 * selection shown afterwards come from a fresh comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;

namespace GalleLio.Win
{
    public partial class MainForm
    {
        /// <summary>
        /// Loads master data for the kind chosen by item. A failed check returns before any field
        /// changes. The selection and both search boxes are cleared before the grids are filled, so
        /// the fill methods show every item, and GlobalIds left over from an earlier kind or year
        /// cannot reach TransferSelectedForeignPurchaseMaster.
        /// </summary>
        private void LoadForeignPurchaseMasterData(TransferSelectionItemDefinition item)
        {
            // Both connections must already be marked valid and must not point to the same
            // database, or the load stops with a warning.
            if (!this.sourceConnectionIsValid || !this.destinationConnectionIsValid || this.IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "خرید خارجی",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The as-casts yield null when no year is selected or when the item has another type,
            // and either case stops the load.
            TorrevanFinancialYearOption source = this.cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destination = this.cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (source == null || destination == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد باید انتخاب شوند.", "خرید خارجی",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is kept in a field because UpdateForeignPurchaseMasterSummary reads it
            // later to build its title.
            this.currentForeignPurchaseMasterKind = GetForeignPurchaseMasterKind(item);
            string title = GetForeignPurchaseMasterTitle(this.currentForeignPurchaseMasterKind);
            Cursor oldCursor = Cursor.Current;
            // The service call runs on the UI thread, so DoEvents lets the wait cursor, the
            // disabled buttons and the status text repaint before the form blocks.
            Cursor.Current = Cursors.WaitCursor;
            this.btnLoadData.Enabled = false;
            this.btnTransferSelected.Enabled = false;
            this.lblWorkStatus.Text = "در حال خواندن " + title + " و مقایسه ساختار واقعی خرید خارجی...";
            Application.DoEvents();

            try
            {
                // Any failure in the comparison or in the grid filling below is caught, and the
                // finally block still restores the cursor and recomputes the button states.
                ForeignPurchaseMasterComparisonResult result = this.foreignPurchaseTransferService.LoadMasterComparison(
                    this.BuildSourceProfile(), this.BuildDestinationProfile(),
                    this.currentForeignPurchaseMasterKind, source.FinancialYear, destination.FinancialYear);
                this.sourceForeignPurchaseMasterItems = result.SourceItems;
                this.destinationForeignPurchaseMasterItems = result.DestinationItems;
                this.selectedForeignPurchaseMasterIds.Clear();
                this.txtSourceSearch.Text = string.Empty;
                this.txtDestinationSearch.Text = string.Empty;
                // The grid columns are shared with other views, so their headers are renamed
                // before the rows are added.
                this.ConfigureForeignPurchaseMasterGridColumns();
                this.FillSourceForeignPurchaseMasterGrid();
                this.FillDestinationForeignPurchaseMasterGrid();
                this.UpdateForeignPurchaseMasterSummary();
                this.grpSourceData.Text = "مبدأ - " + title;
                this.grpDestinationData.Text = "مقصد - " + title;
                this.lblWorkStatus.Text = title + " بارگذاری شد. اطلاعات پایه به‌صورت Bundle و بدون DELETE همگام می‌شوند.";
                this.AppendLog(string.Format("خرید خارجی / {0}: مبدأ {1:N0} / مقصد {2:N0}.",
                    title, this.sourceForeignPurchaseMasterItems.Count, this.destinationForeignPurchaseMasterItems.Count));
            }
            catch (Exception ex)
            {
                // No buttons are re-enabled here. Button state is left to UpdateWorkSelectionState
                // and UpdateTransferButton in the finally block.
                this.ClearFocusedData();
                this.lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                this.AppendLog("خطا در خرید خارجی / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = oldCursor;
                this.UpdateWorkSelectionState();
                this.UpdateTransferButton();
            }
        }

        /// <summary>
        /// Renames the shared columns for master items. Level shows the kind title, ParentCode
        /// shows related info and ParentName shows the GUID, matching the order of values in the
        /// fill methods.
        /// </summary>
        private void ConfigureForeignPurchaseMasterGridColumns()
        {
            this.colSourceSelect.HeaderText = "انتخاب";
            this.colSourceStatus.HeaderText = "وضعیت";
            this.colSourceCode.HeaderText = "کد";
            this.colSourceName.HeaderText = "عنوان";
            this.colSourceLevel.HeaderText = "نوع";
            this.colSourceParentCode.HeaderText = "جداول / اطلاعات مرتبط";
            this.colSourceParentName.HeaderText = "GUID بسته";
            this.colDestinationCode.HeaderText = "کد";
            this.colDestinationName.HeaderText = "عنوان";
            this.colDestinationLevel.HeaderText = "نوع";
            this.colDestinationParentCode.HeaderText = "جداول / اطلاعات مرتبط";
            this.colDestinationParentName.HeaderText = "GUID بسته";
        }

        /// <summary>
        /// Rebuilds the source grid from sourceForeignPurchaseMasterItems. suppressGridEvents stays
        /// raised during the rebuild and is lowered in finally, so an exception from Rows.Add
        /// cannot leave it set.
        /// </summary>
        private void FillSourceForeignPurchaseMasterGrid()
        {
            this.suppressGridEvents = true;
            try
            {
                this.grdSourceCoding.Rows.Clear();
                // The null-coalescing and Trim make a blank or whitespace-only box show every
                // item. Otherwise an item is kept when ContainsText matches its code, name,
                // related info or GUID text.
                string search = (this.txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<ForeignPurchaseMasterItem> items = this.sourceForeignPurchaseMasterItems;
                if (search.Length > 0)
                    items = items.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                        || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));
                foreach (ForeignPurchaseMasterItem item in items)
                {
                    // The values follow the column order: select, status, code, name, kind title,
                    // related info, GUID. The check value comes from the selection set, so a row
                    // created again by a later fill keeps its checked state.
                    int rowIndex = this.grdSourceCoding.Rows.Add(new object[]
                    {
                        this.selectedForeignPurchaseMasterIds.Contains(item.GlobalId),
                        item.StatusText, item.Code, item.Name,
                        GetForeignPurchaseMasterTitle(item.Kind), item.RelatedInfo,
                        item.GlobalId.ToString()
                    });
                    DataGridViewRow row = this.grdSourceCoding.Rows[rowIndex];
                    // The item is stored in Tag so HandleForeignPurchaseGridSelection and
                    // SelectVisibleForeignPurchaseRows can get it back from the row.
                    row.Tag = item;
                    DataGridViewCheckBoxCell check = row.Cells[this.colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // An item that cannot be transferred gets a read-only, unchecked box.
                    // HandleForeignPurchaseGridSelection ignores such items as well.
                    if (check != null && !item.CanSelectForTransfer) { check.ReadOnly = true; check.Value = false; }
                    // The conflict explanation is attached as a tooltip on the status cell only
                    // when it is not blank.
                    if (!string.IsNullOrWhiteSpace(item.ConflictMessage))
                        row.Cells[this.colSourceStatus.Index].ToolTipText = item.ConflictMessage;
                }
            }
            finally { this.suppressGridEvents = false; }
        }

        /// <summary>
        /// The destination grid is for display only. It has no select or status cells, so each row
        /// takes five values, and it does not raise suppressGridEvents.
        /// </summary>
        private void FillDestinationForeignPurchaseMasterGrid()
        {
            this.grdDestinationCoding.Rows.Clear();
            string search = (this.txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<ForeignPurchaseMasterItem> items = this.destinationForeignPurchaseMasterItems;
            if (search.Length > 0)
                items = items.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                    || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));
            foreach (ForeignPurchaseMasterItem item in items)
            {
                int rowIndex = this.grdDestinationCoding.Rows.Add(new object[]
                {
                    item.Code, item.Name, GetForeignPurchaseMasterTitle(item.Kind), item.RelatedInfo,
                    item.GlobalId.ToString()
                });
                this.grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }

        /// <summary>
        /// Counts come from the full source list, not the filtered rows. For example, 6
        /// ReadyToTransfer, 3 ExistsSame, 1 ExistsDifferent and 2 selected ids give "6 | 3 | 1 |
        /// 2". Items with any other status are not counted, so the three counts can add up to less
        /// than the list size.
        /// </summary>
        private void UpdateForeignPurchaseMasterSummary()
        {
            int missing = this.sourceForeignPurchaseMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer);
            int same = this.sourceForeignPurchaseMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            int changed = this.sourceForeignPurchaseMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            this.lblCodingSummary.Text = string.Format("{0}: قابل انتقال {1:N0} | یکسان {2:N0} | دارای اختلاف {3:N0} | انتخاب‌شده {4:N0}",
                GetForeignPurchaseMasterTitle(this.currentForeignPurchaseMasterKind), missing, same, changed, this.selectedForeignPurchaseMasterIds.Count);
        }

        /// <summary>
        /// Same flow as LoadForeignPurchaseMasterData, but for operations. It uses the operation
        /// kind, the operation lists and selectedForeignPurchaseOperationIds.
        /// </summary>
        private void LoadForeignPurchaseOperationData(TransferSelectionItemDefinition item)
        {
            if (!this.sourceConnectionIsValid || !this.destinationConnectionIsValid || this.IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "خرید خارجی",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TorrevanFinancialYearOption source = this.cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destination = this.cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (source == null || destination == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد باید انتخاب شوند.", "خرید خارجی",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Stored for UpdateForeignPurchaseOperationSummary, which builds its title from this
            // field.
            this.currentForeignPurchaseOperationKind = GetForeignPurchaseOperationKind(item);
            string title = GetForeignPurchaseOperationTitle(this.currentForeignPurchaseOperationKind);
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            this.btnLoadData.Enabled = false;
            this.btnTransferSelected.Enabled = false;
            this.lblWorkStatus.Text = "در حال خواندن " + title + " و زنجیره وابستگی‌های خرید خارجی...";
            Application.DoEvents();

            try
            {
                ForeignPurchaseOperationComparisonResult result = this.foreignPurchaseTransferService.LoadOperationComparison(
                    this.BuildSourceProfile(), this.BuildDestinationProfile(),
                    this.currentForeignPurchaseOperationKind, source.FinancialYear, destination.FinancialYear);
                this.sourceForeignPurchaseOperationItems = result.SourceItems;
                this.destinationForeignPurchaseOperationItems = result.DestinationItems;
                // Selected OperationIds from a previous load are dropped, so the new grid starts
                // with nothing checked.
                this.selectedForeignPurchaseOperationIds.Clear();
                this.txtSourceSearch.Text = string.Empty;
                this.txtDestinationSearch.Text = string.Empty;
                this.ConfigureForeignPurchaseOperationGridColumns();
                this.FillSourceForeignPurchaseOperationGrid();
                this.FillDestinationForeignPurchaseOperationGrid();
                this.UpdateForeignPurchaseOperationSummary();
                this.grpSourceData.Text = "مبدأ - " + title;
                this.grpDestinationData.Text = "مقصد - " + title;
                this.lblWorkStatus.Text = title + " بارگذاری شد. GUIDها حفظ و هر عملیات در Transaction مستقل منتقل می‌شود.";
                this.AppendLog(string.Format("خرید خارجی / {0}: مبدأ {1:N0} / مقصد {2:N0}.",
                    title, this.sourceForeignPurchaseOperationItems.Count, this.destinationForeignPurchaseOperationItems.Count));
            }
            catch (Exception ex)
            {
                this.ClearFocusedData();
                this.lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                this.AppendLog("خطا در خرید خارجی / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = oldCursor;
                this.UpdateWorkSelectionState();
                this.UpdateTransferButton();
            }
        }

        /// <summary>
        /// Renames the same shared columns for operations: Code shows the number, Name the date,
        /// Level the description or table, ParentCode the related info, and ParentName the details
        /// text.
        /// </summary>
        private void ConfigureForeignPurchaseOperationGridColumns()
        {
            this.colSourceSelect.HeaderText = "انتخاب";
            this.colSourceStatus.HeaderText = "وضعیت";
            this.colSourceCode.HeaderText = "شماره";
            this.colSourceName.HeaderText = "تاریخ";
            this.colSourceLevel.HeaderText = "شرح / جدول";
            this.colSourceParentCode.HeaderText = "اطلاعات مرتبط";
            this.colSourceParentName.HeaderText = "جزئیات";
            this.colDestinationCode.HeaderText = "شماره";
            this.colDestinationName.HeaderText = "تاریخ";
            this.colDestinationLevel.HeaderText = "شرح / جدول";
            this.colDestinationParentCode.HeaderText = "اطلاعات مرتبط";
            this.colDestinationParentName.HeaderText = "جزئیات";
        }

        /// <summary>
        /// Rebuilds the source grid from the operation list. The search matches number, date,
        /// description, related info, master table or operation id.
        /// </summary>
        private void FillSourceForeignPurchaseOperationGrid()
        {
            this.suppressGridEvents = true;
            try
            {
                this.grdSourceCoding.Rows.Clear();
                string search = (this.txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<ForeignPurchaseOperationItem> items = this.sourceForeignPurchaseOperationItems;
                if (search.Length > 0)
                    items = items.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                        || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                        || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));
                foreach (ForeignPurchaseOperationItem item in items)
                {
                    // Builds the details cell. For example, DetailCount 1200, ShipmentCount 3 and
                    // an accounting document give "1,200 جزئیات | 3 محموله | سند" under a culture
                    // that uses comma grouping.
                    string detail = string.Format("{0:N0} جزئیات | {1:N0} محموله{2}", item.DetailCount, item.ShipmentCount,
                        item.HasAccountingDocument ? " | سند" : string.Empty);
                    int rowIndex = this.grdSourceCoding.Rows.Add(new object[]
                    {
                        this.selectedForeignPurchaseOperationIds.Contains(item.OperationId),
                        item.StatusText, item.OperationNo, item.OperationDate,
                        string.IsNullOrWhiteSpace(item.Description) ? item.MasterTable : item.Description + " | " + item.MasterTable,
                        item.RelatedInfo, detail
                    });
                    DataGridViewRow row = this.grdSourceCoding.Rows[rowIndex];
                    row.Tag = item;
                    DataGridViewCheckBoxCell check = row.Cells[this.colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // Unlike master rows, operation rows get no conflict tooltip.
                    if (check != null && !item.CanSelectForTransfer) { check.ReadOnly = true; check.Value = false; }
                }
            }
            finally { this.suppressGridEvents = false; }
        }

        /// <summary>
        /// Display-only counterpart for the destination operations, with the same filter and cell
        /// text as the source grid but without the select and status columns.
        /// </summary>
        private void FillDestinationForeignPurchaseOperationGrid()
        {
            this.grdDestinationCoding.Rows.Clear();
            string search = (this.txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<ForeignPurchaseOperationItem> items = this.destinationForeignPurchaseOperationItems;
            if (search.Length > 0)
                items = items.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                    || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                    || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));
            foreach (ForeignPurchaseOperationItem item in items)
            {
                string detail = string.Format("{0:N0} جزئیات | {1:N0} محموله{2}", item.DetailCount, item.ShipmentCount,
                    item.HasAccountingDocument ? " | سند" : string.Empty);
                int rowIndex = this.grdDestinationCoding.Rows.Add(new object[]
                {
                    item.OperationNo, item.OperationDate,
                    string.IsNullOrWhiteSpace(item.Description) ? item.MasterTable : item.Description + " | " + item.MasterTable,
                    item.RelatedInfo, detail
                });
                this.grdDestinationCoding.Rows[rowIndex].Tag = item;
            }
        }

        /// <summary>
        /// Counts all source operations, those ReadyToTransfer, those ExistsInDestination, and the
        /// selected ids. Other statuses appear only in the total.
        /// </summary>
        private void UpdateForeignPurchaseOperationSummary()
        {
            int transferable = this.sourceForeignPurchaseOperationItems.Count(x =>
                x.ComparisonStatus == ForeignPurchaseOperationComparisonStatus.ReadyToTransfer);
            int existing = this.sourceForeignPurchaseOperationItems.Count(x =>
                x.ComparisonStatus == ForeignPurchaseOperationComparisonStatus.ExistsInDestination);
            this.lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | انتخاب‌شده {4:N0}",
                GetForeignPurchaseOperationTitle(this.currentForeignPurchaseOperationKind),
                this.sourceForeignPurchaseOperationItems.Count, transferable, existing, this.selectedForeignPurchaseOperationIds.Count);
        }

        /// <summary>
        /// Returns true whenever the row's Tag is a master or operation item, even when nothing
        /// changes. It returns false for a null row or any other Tag. Master is tested first, so
        /// only one set is touched per call.
        /// </summary>
        private bool HandleForeignPurchaseGridSelection(DataGridViewRow row, bool isChecked)
        {
            ForeignPurchaseMasterItem master = row == null ? null : row.Tag as ForeignPurchaseMasterItem;
            if (master != null)
            {
                // A row that cannot be selected still counts as handled, but the selection and the
                // summary stay as they are.
                if (!master.CanSelectForTransfer) return true;
                if (isChecked) this.selectedForeignPurchaseMasterIds.Add(master.GlobalId);
                else this.selectedForeignPurchaseMasterIds.Remove(master.GlobalId);
                this.UpdateForeignPurchaseMasterSummary();
                this.UpdateTransferButton();
                return true;
            }
            ForeignPurchaseOperationItem operation = row == null ? null : row.Tag as ForeignPurchaseOperationItem;
            if (operation != null)
            {
                if (!operation.CanSelectForTransfer) return true;
                if (isChecked) this.selectedForeignPurchaseOperationIds.Add(operation.OperationId);
                else this.selectedForeignPurchaseOperationIds.Remove(operation.OperationId);
                this.UpdateForeignPurchaseOperationSummary();
                this.UpdateTransferButton();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only rows now in the source grid are added, which means only items that passed the
        /// current search. Check boxes, summary and button are not refreshed here. Each row is
        /// tested against both item types.
        /// </summary>
        private void SelectVisibleForeignPurchaseRows()
        {
            foreach (DataGridViewRow row in this.grdSourceCoding.Rows)
            {
                ForeignPurchaseMasterItem master = row.Tag as ForeignPurchaseMasterItem;
                if (master != null && master.CanSelectForTransfer) this.selectedForeignPurchaseMasterIds.Add(master.GlobalId);
                ForeignPurchaseOperationItem operation = row.Tag as ForeignPurchaseOperationItem;
                if (operation != null && operation.CanSelectForTransfer) this.selectedForeignPurchaseOperationIds.Add(operation.OperationId);
            }
        }

        /// <summary>
        /// Clears both sets regardless of which kind is showing.
        /// </summary>
        private void ClearForeignPurchaseSelections()
        {
            this.selectedForeignPurchaseMasterIds.Clear();
            this.selectedForeignPurchaseOperationIds.Clear();
        }

        /// <summary>
        /// The lists are replaced with empty ones rather than null, so the Count and LINQ calls in
        /// the fill and summary methods keep working after a reset.
        /// </summary>
        private void ClearForeignPurchaseData()
        {
            this.sourceForeignPurchaseMasterItems = new List<ForeignPurchaseMasterItem>();
            this.destinationForeignPurchaseMasterItems = new List<ForeignPurchaseMasterItem>();
            this.sourceForeignPurchaseOperationItems = new List<ForeignPurchaseOperationItem>();
            this.destinationForeignPurchaseOperationItems = new List<ForeignPurchaseOperationItem>();
            this.ClearForeignPurchaseSelections();
        }

        /// <summary>
        /// Transfers the selected master items. It returns silently when nothing is selected.
        /// Besides both years it needs the destination company, whose CompanyId and GlobalCompanyId
        /// go to the service. Unlike the loaders, it does not check the connections here.
        /// </summary>
        private void TransferSelectedForeignPurchaseMaster(TransferSelectionItemDefinition item)
        {
            if (this.selectedForeignPurchaseMasterIds.Count == 0) return;
            TorrevanFinancialYearOption source = this.cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destination = this.cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = this.cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (source == null || destination == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "خرید خارجی",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The kind is re-derived from item, so the kind passed to the service and the kind
            // used by the later reload both follow this item.
            this.currentForeignPurchaseMasterKind = GetForeignPurchaseMasterKind(item);
            string title = GetForeignPurchaseMasterTitle(this.currentForeignPurchaseMasterKind);
            // Button2 (No) is the default, so pressing Enter in the dialog does not start the
            // transfer. Any answer other than Yes returns before any control is disabled.
            DialogResult answer = MessageBox.Show(string.Format(
                "انتقال / همگام‌سازی {0}\r\n\r\nبسته انتخاب‌شده: {1:N0}\r\n\r\n" +
                "جداول واقعی این بخش با حفظ GUID و کلیدهای ثابت همگام می‌شوند. حساب‌ها/تفصیل‌ها و وابستگی‌های واقعی قبل از درج کنترل می‌شوند و DELETE انجام نمی‌شود.\r\n\r\nادامه می‌دهید؟",
                title, this.selectedForeignPurchaseMasterIds.Count), "تأیید انتقال " + title,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Transfer controls are turned off for the duration of the call and turned back on in
            // finally, whether the transfer succeeds or fails.
            this.SetTransferControlsEnabled(false);
            this.lblWorkStatus.Text = "در حال انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                ForeignPurchaseMasterTransferResult result = this.foreignPurchaseTransferService.TransferMasters(
                    this.BuildSourceProfile(), this.BuildDestinationProfile(),
                    this.currentForeignPurchaseMasterKind, this.selectedForeignPurchaseMasterIds,
                    source.FinancialYear, destination.FinancialYear,
                    destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // The log records inserted, updated, unchanged, row and dependency counts. The
                // message box repeats only the row and dependency counts.
                this.AppendLog(string.Format("خرید خارجی / {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / ردیف {4:N0} / وابستگی {5:N0}.",
                    title, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.RowTransferredCount, result.DependencyInsertedCount));
                MessageBox.Show(string.Format("انتقال {0} انجام شد.\r\n\r\nردیف‌های همگام‌شده: {1:N0}\r\nوابستگی‌های اضافه‌شده: {2:N0}",
                    title, result.RowTransferredCount, result.DependencyInsertedCount), "انتقال موفق",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reloading refreshes the comparison statuses and clears the selection.
                // LoadForeignPurchaseMasterData catches its own exceptions, so a failed reload is
                // reported there and never reaches the catch below.
                this.LoadForeignPurchaseMasterData(item);
            }
            catch (Exception ex)
            {
                // After a failed transfer the selection and grids are left as they were, so the
                // same set can be sent again.
                this.lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                this.AppendLog("خطا در خرید خارجی / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = oldCursor;
                this.SetTransferControlsEnabled(true);
                this.UpdateWorkSelectionState();
                this.UpdateTransferButton();
            }
        }
    }
}
