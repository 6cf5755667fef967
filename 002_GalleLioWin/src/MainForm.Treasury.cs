/*
 * Runs the treasury screens of the main form. It compares a source and a destination database for
 * treasury master records and for treasury operations, shows both sides in shared grids, tracks
 * what the user selects, and transfers selected master records. Each load method checks the
 * connections and asks a service for a comparison. It then resets the selection and search,
 * relabels the reused grid columns, fills both grids and refreshes the summary. Selections are
 * kept in ID sets keyed by GlobalId or OperationId rather than by grid row, and each row's Tag
 * carries its item back to the selection helpers.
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
        private void LoadTreasuryMasterData(TransferSelectionItemDefinition item)
        {
            // Both connections must be valid and must point at different databases, because
            // comparing a database with itself would yield nothing to transfer.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "خزانه‌داری", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is stored in a field before the try, so the title exists for the catch
            // block and the summary methods can read the same kind later.
            currentTreasuryMasterKind = GetTreasuryMasterKind(item);
            String title = GetTreasuryMasterTitle(currentTreasuryMasterKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و کنترل GUID/تعارض...";
            // DoEvents lets the wait cursor, disabled buttons and status text repaint before the
            // comparison call blocks the UI thread.
            Application.DoEvents();

            try
            {
                TreasuryMasterComparisonResult result = treasuryMasterDataService.LoadComparison(BuildSourceProfile(), BuildDestinationProfile(), currentTreasuryMasterKind);
                sourceTreasuryMasterItems = result.SourceItems;
                destinationTreasuryMasterItems = result.DestinationItems;
                // The selection and both search boxes are reset before the grids are filled, so
                // the new data appears unfiltered with nothing checked and no IDs left over from
                // the previous kind.
                selectedTreasuryMasterIds.Clear();
                txtSourceSearch.Text = String.Empty;
                txtDestinationSearch.Text = String.Empty;
                ConfigureTreasuryMasterGridColumns();
                FillSourceTreasuryMasterGrid();
                FillDestinationTreasuryMasterGrid();
                UpdateTreasuryMasterSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. هویت با GUID کنترل می‌شود؛ رکورد تعارضی قابل انتخاب نیست.";
                AppendLog(String.Format("خزانه‌داری / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceTreasuryMasterItems.Count, destinationTreasuryMasterItems.Count));
            }
            catch (Exception exception)
            {
                // On failure the previously loaded data is cleared, so the grids never show a mix
                // of old and new comparison results.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در " + title + ": " + exception.Message);
                MessageBox.Show(exception.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                // The buttons disabled above are not re-enabled directly; the finally block hands
                // control state back to these two methods whether the load succeeded or failed.
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// The same physical grid columns serve both master and operation data, so their headers
        /// are relabeled on each load. The Level and Parent columns here hold the table name, the
        /// related info and the GUID.
        /// </summary>
        private void ConfigureTreasuryMasterGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب"; colSourceStatus.HeaderText = "وضعیت"; colSourceCode.HeaderText = "کد / شماره"; colSourceName.HeaderText = "نام"; colSourceLevel.HeaderText = "جدول"; colSourceParentCode.HeaderText = "اطلاعات مرتبط"; colSourceParentName.HeaderText = "GUID";
            colDestinationCode.HeaderText = "کد / شماره"; colDestinationName.HeaderText = "نام"; colDestinationLevel.HeaderText = "جدول"; colDestinationParentCode.HeaderText = "اطلاعات مرتبط"; colDestinationParentName.HeaderText = "GUID";
        }

        private void FillSourceTreasuryMasterGrid()
        {
            // The flag stays set for the whole rebuild and is reset in finally even if adding a
            // row throws.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                String search = (txtSourceSearch.Text ?? String.Empty).Trim();
                IEnumerable<TreasuryMasterItem> items = sourceTreasuryMasterItems;
                // A row is kept when the search text is found in any of five fields. GlobalId is
                // matched in its ToString form.
                if (search.Length > 0) items = items.Where(delegate(TreasuryMasterItem x) { return ContainsText(x.Code, search) || ContainsText(x.Name, search) || ContainsText(x.TableName, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search); });
                foreach (var masterItem in items)
                {
                    // The check value comes from the selection set, so a record checked before a
                    // search change is still checked after the grid is refilled.
                    Int32 rowIndex = grdSourceCoding.Rows.Add(selectedTreasuryMasterIds.Contains(masterItem.GlobalId), masterItem.StatusText, masterItem.Code, masterItem.Name, masterItem.TableName, masterItem.RelatedInfo, masterItem.GlobalId.ToString());
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = masterItem;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A non-selectable row is forced unchecked and read-only even if its ID is in
                    // the selection set, so the user cannot tick a conflicting record.
                    if (checkCell != null && !masterItem.CanSelectForTransfer) { checkCell.ReadOnly = true; checkCell.Value = false; }
                    if (!String.IsNullOrWhiteSpace(masterItem.ConflictMessage)) row.Cells[colSourceStatus.Index].ToolTipText = masterItem.ConflictMessage;
                }
            }
            finally { suppressGridEvents = false; }
        }

        private void FillDestinationTreasuryMasterGrid()
        {
            // The destination grid has no select or status column, so only five values are added
            // per row and no event suppression is used.
            grdDestinationCoding.Rows.Clear();
            String search = (txtDestinationSearch.Text ?? String.Empty).Trim();
            IEnumerable<TreasuryMasterItem> items = destinationTreasuryMasterItems;
            if (search.Length > 0) items = items.Where(delegate(TreasuryMasterItem x) { return ContainsText(x.Code, search) || ContainsText(x.Name, search) || ContainsText(x.TableName, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search); });
            foreach (var masterItem in items)
            {
                Int32 rowIndex = grdDestinationCoding.Rows.Add(masterItem.Code, masterItem.Name, masterItem.TableName, masterItem.RelatedInfo, masterItem.GlobalId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = masterItem;
            }
        }

        private void UpdateTreasuryMasterSummary()
        {
            // All four counts cover every source item regardless of the search filter. Items with
            // any other status fall into none of them.
            Int32 insertCount = sourceTreasuryMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer);
            Int32 sameCount = sourceTreasuryMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            Int32 updateCount = sourceTreasuryMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            Int32 conflictCount = sourceTreasuryMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            lblCodingSummary.Text = String.Format("{0}: قابل انتقال {1:N0} | یکسان {2:N0} | با اختلاف {3:N0} | تعارض {4:N0} | انتخاب‌شده {5:N0}", GetTreasuryMasterTitle(currentTreasuryMasterKind), insertCount, sameCount, updateCount, conflictCount, selectedTreasuryMasterIds.Count);
        }

        private void LoadTreasuryOperationData(TransferSelectionItemDefinition item)
        {
            TorrevanFinancialYearOption sourceYearOption = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYearOption = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            // Operations also need a financial year on each side, because the comparison is run
            // per source and destination year.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceYearOption == null || destinationYearOption == null)
            {
                MessageBox.Show("مبدأ، مقصد و سال مالی باید کامل و متفاوت باشند.", "خزانه‌داری", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentTreasuryOperationKind = GetTreasuryOperationKind(item);
            String title = GetTreasuryOperationTitle(currentTreasuryOperationKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و سند/وابستگی‌ها...";
            Application.DoEvents();

            try
            {
                TreasuryOperationComparisonResult result = treasuryOperationTransferService.LoadComparison(BuildSourceProfile(), BuildDestinationProfile(), currentTreasuryOperationKind, sourceYearOption.FinancialYear, destinationYearOption.FinancialYear);
                sourceTreasuryOperationItems = result.SourceItems;
                destinationTreasuryOperationItems = result.DestinationItems;
                selectedTreasuryOperationIds.Clear();
                txtSourceSearch.Text = String.Empty;
                txtDestinationSearch.Text = String.Empty;
                ConfigureTreasuryOperationGridColumns();
                FillSourceTreasuryOperationGrid();
                FillDestinationTreasuryOperationGrid();
                UpdateTreasuryOperationSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                // The alternative message is chosen when at least one source item is blocked and
                // carries a diagnostic. For example, one such item among 50 is enough to show the
                // warning variant.
                lblWorkStatus.Text = sourceTreasuryOperationItems.Any(x => !x.CanSelectForTransfer && !String.IsNullOrWhiteSpace(x.Diagnostic))
                    ? title + " بارگذاری شد؛ بعضی رکوردها به دلیل کشف‌نشدن یکتای جدول عملیاتی قابل انتقال نیستند."
                    : title + " بارگذاری شد. عملیات، جزئیات، چک‌ها و سند حسابداری مرتبط با GUID اصلی منتقل می‌شوند.";
                // The service's overall diagnostic is logged only when it is non-blank.
                if (!String.IsNullOrWhiteSpace(result.Diagnostic)) AppendLog(title + " - " + result.Diagnostic);
                AppendLog(String.Format("خزانه‌داری / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceTreasuryOperationItems.Count, destinationTreasuryOperationItems.Count));
            }
            catch (Exception exception)
            {
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در " + title + ": " + exception.Message);
                MessageBox.Show(exception.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        private void ConfigureTreasuryOperationGridColumns()
        {
            // For operations, the Name column shows the date and the last column shows a composed
            // summary instead of a GUID.
            colSourceSelect.HeaderText = "انتخاب"; colSourceStatus.HeaderText = "وضعیت"; colSourceCode.HeaderText = "شماره"; colSourceName.HeaderText = "تاریخ"; colSourceLevel.HeaderText = "طرف / شرح"; colSourceParentCode.HeaderText = "حساب / جدول"; colSourceParentName.HeaderText = "خلاصه";
            colDestinationCode.HeaderText = "شماره"; colDestinationName.HeaderText = "تاریخ"; colDestinationLevel.HeaderText = "طرف / شرح"; colDestinationParentCode.HeaderText = "حساب / جدول"; colDestinationParentName.HeaderText = "خلاصه";
        }

        private void FillSourceTreasuryOperationGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                String search = (txtSourceSearch.Text ?? String.Empty).Trim();
                IEnumerable<TreasuryOperationItem> items = sourceTreasuryOperationItems;
                // The source search also matches the master table name, which the destination
                // search further down does not include.
                if (search.Length > 0) items = items.Where(delegate(TreasuryOperationItem x) { return ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search) || ContainsText(x.PartyInfo, search) || ContainsText(x.AccountInfo, search) || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search); });
                foreach (var operationItem in items)
                {
                    // For 3 details, 2 related checks, an accounting document and a blank master
                    // table, the summary shows the detail count, the check count, the document
                    // marker and the undiscovered label, in that order. Without a document, the
                    // marker is omitted entirely.
                    String summary = String.Format("{0:N0} جزئیات | {1:N0} چک{2} | {3}", operationItem.DetailCount, operationItem.RelatedCheckCount, operationItem.HasAccountingDocument ? " | سند" : String.Empty, String.IsNullOrWhiteSpace(operationItem.MasterTable) ? "کشف‌نشده" : operationItem.MasterTable);
                    Int32 rowIndex = grdSourceCoding.Rows.Add(selectedTreasuryOperationIds.Contains(operationItem.OperationId), operationItem.StatusText, operationItem.OperationNo, operationItem.OperationDate, operationItem.PartyInfo, operationItem.AccountInfo, summary);
                    DataGridViewRow row = grdSourceCoding.Rows[rowIndex];
                    row.Tag = operationItem;
                    DataGridViewCheckBoxCell checkCell = row.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    if (checkCell != null && !operationItem.CanSelectForTransfer) { checkCell.ReadOnly = true; checkCell.Value = false; }
                    if (!String.IsNullOrWhiteSpace(operationItem.Diagnostic)) row.Cells[colSourceStatus.Index].ToolTipText = operationItem.Diagnostic;
                }
            }
            finally { suppressGridEvents = false; }
        }

        private void FillDestinationTreasuryOperationGrid()
        {
            grdDestinationCoding.Rows.Clear();
            String search = (txtDestinationSearch.Text ?? String.Empty).Trim();
            IEnumerable<TreasuryOperationItem> items = destinationTreasuryOperationItems;
            if (search.Length > 0) items = items.Where(delegate(TreasuryOperationItem x) { return ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search) || ContainsText(x.PartyInfo, search) || ContainsText(x.AccountInfo, search) || ContainsText(x.OperationId.ToString(), search); });
            foreach (var operationItem in items)
            {
                // The destination summary omits the master table segment.
                String summary = String.Format("{0:N0} جزئیات | {1:N0} چک{2}", operationItem.DetailCount, operationItem.RelatedCheckCount, operationItem.HasAccountingDocument ? " | سند" : String.Empty);
                Int32 rowIndex = grdDestinationCoding.Rows.Add(operationItem.OperationNo, operationItem.OperationDate, operationItem.PartyInfo, operationItem.AccountInfo, summary);
                grdDestinationCoding.Rows[rowIndex].Tag = operationItem;
            }
        }

        private void UpdateTreasuryOperationSummary()
        {
            // Insertable counts only selectable ReadyToTransfer rows, and blocked counts the
            // non-selectable ones. Together they equal all ReadyToTransfer rows. For example, 10
            // ReadyToTransfer rows with 2 blocked gives 8 and 2.
            Int32 insertCount = sourceTreasuryOperationItems.Count(x => x.ComparisonStatus == TreasuryOperationComparisonStatus.ReadyToTransfer && x.CanSelectForTransfer);
            Int32 sameCount = sourceTreasuryOperationItems.Count(x => x.ComparisonStatus == TreasuryOperationComparisonStatus.ExistsInDestination);
            Int32 blockedCount = sourceTreasuryOperationItems.Count(x => !x.CanSelectForTransfer && x.ComparisonStatus == TreasuryOperationComparisonStatus.ReadyToTransfer);
            lblCodingSummary.Text = String.Format("{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | نیازمند بررسی {4:N0} | انتخاب‌شده {5:N0}", GetTreasuryOperationTitle(currentTreasuryOperationKind), sourceTreasuryOperationItems.Count, insertCount, sameCount, blockedCount, selectedTreasuryOperationIds.Count);
        }

        /// <summary>
        /// Returns true when the row's Tag is a treasury master or operation item, even when that
        /// item cannot be selected, meaning the click is treated as handled. It returns false for a
        /// null row or for any other Tag, so the caller can pass those on. Master items are tried
        /// first.
        /// </summary>
        private Boolean HandleTreasuryGridSelection(DataGridViewRow row, Boolean isChecked)
        {
            TreasuryMasterItem masterItem = row == null ? null : row.Tag as TreasuryMasterItem;
            if (masterItem != null)
            {
                // A non-selectable item is reported as handled without changing the selection set.
                if (!masterItem.CanSelectForTransfer) return true;
                if (isChecked) selectedTreasuryMasterIds.Add(masterItem.GlobalId); else selectedTreasuryMasterIds.Remove(masterItem.GlobalId);
                UpdateTreasuryMasterSummary();
                UpdateTransferButton();
                return true;
            }
            TreasuryOperationItem operationItem = row == null ? null : row.Tag as TreasuryOperationItem;
            if (operationItem != null)
            {
                if (!operationItem.CanSelectForTransfer) return true;
                if (isChecked) selectedTreasuryOperationIds.Add(operationItem.OperationId); else selectedTreasuryOperationIds.Remove(operationItem.OperationId);
                UpdateTreasuryOperationSummary();
                UpdateTransferButton();
                return true;
            }
            return false;
        }

        private void SelectVisibleTreasuryRows()
        {
            // Only rows currently in the grid are visited, so records hidden by the search filter
            // are not added. The checkbox cells and the summary are not updated here.
            foreach (DataGridViewRow row in grdSourceCoding.Rows)
            {
                TreasuryMasterItem masterItem = row.Tag as TreasuryMasterItem;
                if (masterItem != null && masterItem.CanSelectForTransfer) selectedTreasuryMasterIds.Add(masterItem.GlobalId);
                TreasuryOperationItem operationItem = row.Tag as TreasuryOperationItem;
                if (operationItem != null && operationItem.CanSelectForTransfer) selectedTreasuryOperationIds.Add(operationItem.OperationId);
            }
        }

        private void ClearTreasurySelections()
        {
            // Only the ID sets are cleared; the grid cells and the summary label are left as they
            // are.
            selectedTreasuryMasterIds.Clear();
            selectedTreasuryOperationIds.Clear();
        }

        private void TransferSelectedTreasuryMaster(TransferSelectionItemDefinition item)
        {
            // Returns silently with nothing selected, with no message shown.
            if (selectedTreasuryMasterIds.Count == 0) return;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (destinationCompany == null) { MessageBox.Show("شرکت مقصد انتخاب نشده است.", "خزانه‌داری", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // The kind is taken again from the item rather than reusing the stored field, so the
            // transfer follows the item passed in.
            currentTreasuryMasterKind = GetTreasuryMasterKind(item);
            String title = GetTreasuryMasterTitle(currentTreasuryMasterKind);
            // Only ReadyToTransfer and ExistsDifferent rows are counted, so selected rows with other
            // statuses appear in the total but in neither count. For example, 5 selected, of which
            // 3 are ReadyToTransfer, 1 is ExistsDifferent and 1 is ExistsSame, shows 5 / 3 / 1.
            Int32 insertableCount = sourceTreasuryMasterItems.Count(x => selectedTreasuryMasterIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer);
            Int32 updateCount = sourceTreasuryMasterItems.Count(x => selectedTreasuryMasterIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            // Button2 makes No the default, so pressing Enter cancels the transfer.
            DialogResult result = MessageBox.Show(String.Format("انتقال / همگام‌سازی {0}\r\n\r\nانتخاب‌شده: {1:N0}\r\nدرج: {2:N0}\r\nبه‌روزرسانی: {3:N0}\r\n\r\nGUID اصلی حفظ می‌شود و وابستگی‌های حساب/تفصیل/بانک کنترل می‌شوند. هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟", title, selectedTreasuryMasterIds.Count, insertableCount, updateCount), "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false); lblWorkStatus.Text = "در حال انتقال " + title + "..."; Application.DoEvents();
            try
            {
                // The selected IDs are passed together with both the destination company's numeric
                // ID and its global ID.
                TreasuryMasterTransferResult transferResult = treasuryMasterDataService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentTreasuryMasterKind, selectedTreasuryMasterIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                AppendLog(String.Format("خزانه‌داری / {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / ردیف وابسته {4:N0}.", title, transferResult.InsertedCount, transferResult.UpdatedCount, transferResult.ExistingSameCount, transferResult.ChildInsertedCount));
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reloading after success clears the selection and search and recomputes every
                // status from both databases. Rows just sent then show as same or different rather
                // than ReadyToTransfer. The reload restores the wait cursor it captured, and the
                // outer finally then restores the original cursor.
                LoadTreasuryMasterData(item);
            }
            catch (Exception exception)
            {
                // No reload happens on failure, so the selection and search stay as they were and
                // the transfer can be retried.
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد."; AppendLog("خطا در انتقال " + title + ": " + exception.Message); MessageBox.Show(exception.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }
    }
}
