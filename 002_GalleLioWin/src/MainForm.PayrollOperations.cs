/*
 * Runs the payroll and production pages of the transfer form. Each load checks the source and
 * destination connections and the financial years chosen in the combo boxes, then asks
 * payrollTransferService or productionTransferService for a comparison of source and destination
 * records. The returned lists fill two shared grids whose column headers are rewritten on every
 * load. Ticks on source rows go through HandlePayrollGridSelection into the selected-ID
 * collections. The transfer methods ask the user to confirm, pass those IDs to the service, log
 * the returned counts and reload the same page. Cursor and button changes are undone in finally
 * blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Loads the payroll operation comparison for the page that item selects and rebuilds both
        /// grids from it. If any check in the guard fails, it shows a warning and returns before
        /// any field changes, including currentPayrollOperationKind.
        /// </summary>
        private void LoadPayrollOperationData(TransferSelectionItemDefinition item)
        {
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            // The load needs both connections valid, two different databases as judged by
            // IsSameDatabase, and a year selected on each side.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("مبدأ، مقصد و سال مالی باید کامل و متفاوت باشند.", "حقوق و دستمزد", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is kept in a field because UpdatePayrollOperationSummary reads it later to
            // build the label title.
            currentPayrollOperationKind = GetPayrollOperationKind(item);
            string title = GetPayrollOperationTitle(currentPayrollOperationKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Both buttons stay disabled during the read. The finally block does not set them back
            // here; it calls UpdateWorkSelectionState and UpdateTransferButton instead.
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و وابستگی‌ها...";
            // DoEvents lets the form paint the wait cursor and the status text before the service
            // call blocks the UI thread.
            Application.DoEvents();

            try
            {
                // Both profiles are rebuilt from the current form state, and the source and
                // destination financial years are passed separately.
                PayrollOperationComparisonResult result = payrollTransferService.LoadOperationComparison(
                    BuildSourceProfile(), BuildDestinationProfile(), currentPayrollOperationKind, sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourcePayrollOperationItems = result.SourceItems;
                destinationPayrollOperationItems = result.DestinationItems;
                // Old selections are dropped so the new lists start with no ticks and a selected
                // count of zero. The searches are emptied before filling so the fill methods below
                // list every item.
                selectedPayrollOperationIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Headers are set before filling because the same columns hold other fields on
                // other pages.
                ConfigurePayrollOperationGridColumns();
                FillSourcePayrollOperationGrid();
                FillDestinationPayrollOperationGrid();
                UpdatePayrollOperationSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. Master، جزئیات، پرسنل و سند حسابداری با Transaction مستقل منتقل می‌شوند.";
                AppendLog(string.Format("حقوق / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourcePayrollOperationItems.Count, destinationPayrollOperationItems.Count));
            }
            catch (Exception ex)
            {
                // The item lists are replaced only on success. On failure ClearFocusedData runs,
                // and the status, log and message box report the error under this page's title.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در حقوق / " + title + ": " + ex.Message);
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
        /// Maps PayrollOperationItem onto the shared columns: code shows OperationNo, name shows
        /// the date, level shows Description, parent code shows RelatedInfo and parent name shows
        /// the built summary. The header order matches the value order in the Rows.Add calls of
        /// both fill methods.
        /// </summary>
        private void ConfigurePayrollOperationGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "شرح";
            colSourceParentCode.HeaderText = "اطلاعات مرتبط";
            colSourceParentName.HeaderText = "خلاصه";
            colDestinationCode.HeaderText = "شماره";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "شرح";
            colDestinationParentCode.HeaderText = "اطلاعات مرتبط";
            colDestinationParentName.HeaderText = "خلاصه";
        }
        /// <summary>
        /// Rebuilds the source grid from sourcePayrollOperationItems in list order, filtered by the
        /// search box. suppressGridEvents stays true for the whole rebuild and is reset in finally
        /// even if adding a row throws.
        /// </summary>
        private void FillSourcePayrollOperationGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                // A null Text is treated as empty, and the text is trimmed. For example, "  45 "
                // becomes "45", and an all-space search lists every item.
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<PayrollOperationItem> filtered = sourcePayrollOperationItems;
                // An item matches if ContainsText finds the search in its number, date,
                // description, related info, or its OperationId rendered as text.
                if (search.Length > 0)
                    filtered = filtered.Where(x =>
                        ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search) ||
                        ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search) ||
                        ContainsText(x.OperationId.ToString(), search));
                foreach (PayrollOperationItem item in filtered)
                {
                    // Example: DetailCount 1500, EmployeeCount 12 and an accounting document give
                    // both counts with N0 group separators from the current culture, followed by
                    // the document marker. Without a document the marker is left off.
                    string summary = string.Format("{0:N0} جزئیات | {1:N0} پرسنل{2}",
                        item.DetailCount, item.EmployeeCount, item.HasAccountingDocument ? " | سند" : string.Empty);
                    // The checkbox value is read from selectedPayrollOperationIds, so a row
                    // re-created by a later fill keeps its tick.
                    int index = grdSourceCoding.Rows.Add(
                        selectedPayrollOperationIds.Contains(item.OperationId),
                        item.StatusText, item.OperationNo, item.OperationDate,
                        item.Description, item.RelatedInfo, summary);
                    // The Tag holds the item itself. HandlePayrollGridSelection and
                    // SelectVisiblePayrollRows read it back to tell operation rows from master
                    // rows.
                    grdSourceCoding.Rows[index].Tag = item;
                    DataGridViewCheckBoxCell checkCell = grdSourceCoding.Rows[index].Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A non-transferable item gets a read-only box forced to false, which
                    // overrides any selection value added for it above. The as-cast and null check
                    // skip rows whose select cell is not a checkbox cell.
                    if (checkCell != null && !item.CanSelectForTransfer) { checkCell.ReadOnly = true; checkCell.Value = false; }
                }
            }
            finally { suppressGridEvents = false; }
        }
        /// <summary>
        /// Uses the same filter and summary as the source grid. The destination grid has no select
        /// or status column, so only five values are added, nothing is made read-only and
        /// suppressGridEvents is not touched.
        /// </summary>
        private void FillDestinationPayrollOperationGrid()
        {
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<PayrollOperationItem> filtered = destinationPayrollOperationItems;
            if (search.Length > 0)
                filtered = filtered.Where(x =>
                    ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search) ||
                    ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search) ||
                    ContainsText(x.OperationId.ToString(), search));
            foreach (PayrollOperationItem item in filtered)
            {
                string summary = string.Format("{0:N0} جزئیات | {1:N0} پرسنل{2}",
                    item.DetailCount, item.EmployeeCount, item.HasAccountingDocument ? " | سند" : string.Empty);
                int index = grdDestinationCoding.Rows.Add(item.OperationNo, item.OperationDate, item.Description, item.RelatedInfo, summary);
                grdDestinationCoding.Rows[index].Tag = item;
            }
        }
        /// <summary>
        /// Counts come from the full source list, not from the filtered grid rows, so typing a
        /// search does not change them. The selected figure is the size of
        /// selectedPayrollOperationIds.
        /// </summary>
        private void UpdatePayrollOperationSummary()
        {
            // ReadyToTransfer counts as transferable and ExistsInDestination counts as previously moved. Items with
            // any other status appear only in the total source count.
            int newCount = sourcePayrollOperationItems.Count(x => x.ComparisonStatus == PayrollOperationComparisonStatus.ReadyToTransfer);
            int existingCount = sourcePayrollOperationItems.Count(x => x.ComparisonStatus == PayrollOperationComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format(
                "{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | انتخاب‌شده {4:N0}",
                GetPayrollOperationTitle(currentPayrollOperationKind),
                sourcePayrollOperationItems.Count, newCount, existingCount, selectedPayrollOperationIds.Count);
        }
        /// <summary>
        /// Returns true when the row's Tag is a PayrollMasterItem or a PayrollOperationItem, even
        /// if that item cannot be selected. Returns false for a null row or any other Tag. Master
        /// rows are tracked by GlobalId and operation rows by OperationId.
        /// </summary>
        private bool HandlePayrollGridSelection(DataGridViewRow row, bool isChecked)
        {
            PayrollMasterItem masterItem = row == null ? null : row.Tag as PayrollMasterItem;
            if (masterItem != null)
            {
                // A non-transferable master row counts as handled, but its ID is neither added nor
                // removed and the summary is not refreshed.
                if (!masterItem.CanSelectForTransfer) return true;
                if (isChecked) selectedPayrollMasterIds.Add(masterItem.GlobalId); else selectedPayrollMasterIds.Remove(masterItem.GlobalId);
                UpdatePayrollMasterSummary(); UpdateTransferButton(); return true;
            }
            PayrollOperationItem operationItem = row == null ? null : row.Tag as PayrollOperationItem;
            if (operationItem != null)
            {
                if (!operationItem.CanSelectForTransfer) return true;
                // Checking adds the ID and unchecking removes it. The matching summary and the
                // transfer button are refreshed after each change.
                if (isChecked) selectedPayrollOperationIds.Add(operationItem.OperationId); else selectedPayrollOperationIds.Remove(operationItem.OperationId);
                UpdatePayrollOperationSummary(); UpdateTransferButton(); return true;
            }
            return false;
        }
        /// <summary>
        /// Adds every transferable row currently in the source grid. After a search the grid holds
        /// only matching items, so rows hidden by the search are not selected. The method only adds
        /// IDs: it does not redraw checkboxes, refresh a summary or update the transfer button.
        /// </summary>
        private void SelectVisiblePayrollRows()
        {
            foreach (DataGridViewRow row in grdSourceCoding.Rows)
            {
                PayrollMasterItem masterItem = row.Tag as PayrollMasterItem;
                if (masterItem != null && masterItem.CanSelectForTransfer) selectedPayrollMasterIds.Add(masterItem.GlobalId);
                PayrollOperationItem operationItem = row.Tag as PayrollOperationItem;
                if (operationItem != null && operationItem.CanSelectForTransfer) selectedPayrollOperationIds.Add(operationItem.OperationId);
            }
        }
        private void ClearPayrollSelections()
        {
            selectedPayrollMasterIds.Clear();
            selectedPayrollOperationIds.Clear();
        }
        /// <summary>
        /// Replaces the four lists with new empty lists instead of clearing them, then drops both
        /// selection collections. The grids and summary labels are not redrawn here.
        /// </summary>
        private void ClearPayrollData()
        {
            sourcePayrollMasterItems = new List<PayrollMasterItem>();
            destinationPayrollMasterItems = new List<PayrollMasterItem>();
            sourcePayrollOperationItems = new List<PayrollOperationItem>();
            destinationPayrollOperationItems = new List<PayrollOperationItem>();
            ClearPayrollSelections();
        }
        /// <summary>
        /// Transfers the selected payroll master records after a Yes/No confirmation. Unlike a
        /// load, it also needs a destination company, because the service receives both its
        /// CompanyId and its GlobalCompanyId. On success it reloads the master page with the same
        /// item.
        /// </summary>
        private void TransferSelectedPayrollMaster(TransferSelectionItemDefinition item)
        {
            // With no selection the method returns silently, before any check or message.
            if (selectedPayrollMasterIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی مبدأ/مقصد و شرکت مقصد باید انتخاب شوند.", "حقوق و دستمزد", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The kind is taken from item again and stored before the confirmation. It is
            // therefore set even if the user answers No.
            currentPayrollMasterKind = GetPayrollMasterKind(item);
            string title = GetPayrollMasterTitle(currentPayrollMasterKind);
            // Button2 makes No the default button, so pressing Enter cancels the transfer.
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال / همگام‌سازی {0}\r\n\r\nانتخاب‌شده: {1:N0}\r\n\r\nGUID حفظ می‌شود، وابستگی‌های واقعی حقوق کنترل می‌شوند و هیچ DELETE انجام نمی‌شود.\r\nبرای رکوردهای حقوق، GUID و وابستگی‌های واقعی حفظ می‌شوند و هیچ DELETE روی مقصد انجام نمی‌شود.\r\n\r\nادامه می‌دهید؟",
                    title, selectedPayrollMasterIds.Count), "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;
            // SetTransferControlsEnabled(false) locks the controls during the transfer. The
            // finally block turns them back on whether the transfer succeeded or threw.
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                PayrollMasterTransferResult result = payrollTransferService.TransferMasters(
                    BuildSourceProfile(), BuildDestinationProfile(), currentPayrollMasterKind, selectedPayrollMasterIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // The log lists the result's inserted, updated, already-identical,
                // dependency-inserted and child-inserted counts.
                AppendLog(string.Format("حقوق / {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / وابستگی {4:N0} / فرزند {5:N0}.",
                    title, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.DependencyInsertedCount, result.ChildInsertedCount));
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The reload runs inside the try, so an exception thrown by the reload is reported
                // as a transfer error.
                LoadPayrollMasterData(item);
            }
            catch (Exception ex)
            {
                // Selections and loaded lists are kept after a failure, so the same selection can
                // be sent again.
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در حقوق / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }
        /// <summary>
        /// Follows the master transfer flow, but the confirmation first totals the selected
        /// operations found in sourcePayrollOperationItems. An ID in selectedPayrollOperationIds
        /// with no matching item in that list adds nothing to the totals, yet the whole ID
        /// collection is still passed to the service.
        /// </summary>
        private void TransferSelectedPayrollOperation(TransferSelectionItemDefinition item)
        {
            if (selectedPayrollOperationIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "حقوق", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            currentPayrollOperationKind = GetPayrollOperationKind(item);
            string title = GetPayrollOperationTitle(currentPayrollOperationKind);
            List<PayrollOperationItem> selectedItems = sourcePayrollOperationItems.Where(x => selectedPayrollOperationIds.Contains(x.OperationId)).ToList();
            // Example: two selected operations with DetailCount 10 and 5, EmployeeCount 3 and 4,
            // and one accounting document give 15 details, 7 employees and 1 document in the
            // dialog.
            int detailCount = selectedItems.Sum(x => x.DetailCount);
            int employeeCount = selectedItems.Sum(x => x.EmployeeCount);
            int accountingCount = selectedItems.Count(x => x.HasAccountingDocument);
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال کامل {0}\r\n\r\nعملیات: {1:N0}\r\nجزئیات: {2:N0}\r\nحقوق مرتبط: {3:N0}\r\nسند حسابداری: {4:N0}\r\n\r\nGUID عملیات/پرسنل/سند حفظ می‌شود؛ شماره عملیات و سند برای مقصد امن تولید می‌شود. هر عملیات Transaction مستقل دارد و در خطا کامل Rollback می‌شود.\r\n\r\nادامه می‌دهید؟",
                    title, selectedItems.Count, detailCount, employeeCount, accountingCount), "تأیید انتقال " + title,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کامل " + title + "...";
            Application.DoEvents();
            try
            {
                PayrollOperationTransferResult result = payrollTransferService.TransferOperations(
                    BuildSourceProfile(), BuildDestinationProfile(), currentPayrollOperationKind, selectedPayrollOperationIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // Up to 20 new destination numbers are joined with a comma. With 25 numbers, the
                // first 20 are shown followed by " ...". An empty list shows "-".
                string numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                AppendLog(string.Format("حقوق / {0}: جدید {1:N0} / موجود {2:N0} / جزئیات {3:N0} / پرسنل {4:N0} / سند {5:N0} / ردیف سند {6:N0} / وابستگی {7:N0}.",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedEmployeeRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, result.DependencyInsertedCount));
                MessageBox.Show(string.Format(
                    "انتقال {0} انجام شد.\r\n\r\nجدید: {1:N0}\r\nقبلاً موجود: {2:N0}\r\nجزئیات: {3:N0}\r\nحقوق: {4:N0}\r\nسند: {5:N0}\r\nردیف سند: {6:N0}\r\n\r\nشماره‌های مقصد: {7}",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedEmployeeRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbers), "انتقال موفق",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Reloading rebuilds the lists and clears the selection, so operations just
                // transferred are not still ticked. A failure during the reload lands in the catch
                // below.
                LoadPayrollOperationData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در حقوق / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }
        /// <summary>
        /// Case-insensitive match of item.Key against the five production master keys; a null item
        /// gives false. These keys must stay in step with the checks in GetProductionMasterKind.
        /// </summary>
        private static bool IsProductionMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "PROD.WORKSTATION", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.FORMULA", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.QC", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.LINE", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.ABSORPTION", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Case-insensitive match against the five production operation keys; a null item gives
        /// false. PROD.ORDER is listed here but has no check in GetProductionOperationKind, which
        /// maps it through its fallback.
        /// </summary>
        private static bool IsProductionOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "PROD.ORDER", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.PRODUCTION", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.AGGREGATE", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.PINP", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PROD.PRE", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Any key not matched here, including a null item, maps to WorkStation. Callers
        /// must check IsProductionMasterItem first, or an unrelated key is treated as workstations.
        /// </summary>
        private static ProductionMasterKind GetProductionMasterKind(TransferSelectionItemDefinition item)
        {
            // Each check repeats the null test. Because case is ignored, a key such as
            // prod.formula also selects Formula.
            if (item != null && string.Equals(item.Key, "PROD.FORMULA", StringComparison.OrdinalIgnoreCase)) return ProductionMasterKind.Formula;
            if (item != null && string.Equals(item.Key, "PROD.QC", StringComparison.OrdinalIgnoreCase)) return ProductionMasterKind.QualityControl;
            if (item != null && string.Equals(item.Key, "PROD.LINE", StringComparison.OrdinalIgnoreCase)) return ProductionMasterKind.ProductionLine;
            if (item != null && string.Equals(item.Key, "PROD.ABSORPTION", StringComparison.OrdinalIgnoreCase)) return ProductionMasterKind.AbsorptionRate;
            // PROD.WORKSTATION has no check of its own and reaches this line.
            return ProductionMasterKind.WorkStation;
        }
        /// <summary>
        /// Same fallback rule: unmatched keys and null become OrderPlanning.
        /// </summary>
        private static ProductionOperationKind GetProductionOperationKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "PROD.PRODUCTION", StringComparison.OrdinalIgnoreCase)) return ProductionOperationKind.Production;
            if (item != null && string.Equals(item.Key, "PROD.AGGREGATE", StringComparison.OrdinalIgnoreCase)) return ProductionOperationKind.AggregateProduction;
            if (item != null && string.Equals(item.Key, "PROD.PINP", StringComparison.OrdinalIgnoreCase)) return ProductionOperationKind.PinpProduct;
            if (item != null && string.Equals(item.Key, "PROD.PRE", StringComparison.OrdinalIgnoreCase)) return ProductionOperationKind.PreProduction;
            // PROD.ORDER reaches this line because it has no check of its own.
            return ProductionOperationKind.OrderPlanning;
        }
        /// <summary>
        /// The default title covers WorkStation and any unlisted kind.
        /// </summary>
        private static string GetProductionMasterTitle(ProductionMasterKind kind)
        {
            switch (kind)
            {
                case ProductionMasterKind.Formula: return "فرمول تولید";
                case ProductionMasterKind.QualityControl: return "اطلاعات کنترل کیفیت";
                case ProductionMasterKind.ProductionLine: return "خط تولید";
                case ProductionMasterKind.AbsorptionRate: return "نرخ جذب";
                default: return "ایستگاه کاری و خدمات استاندارد";
            }
        }
        /// <summary>
        /// The default title covers OrderPlanning and any kind not listed.
        /// </summary>
        private static string GetProductionOperationTitle(ProductionOperationKind kind)
        {
            switch (kind)
            {
                case ProductionOperationKind.Production: return "ثبت تولید";
                case ProductionOperationKind.AggregateProduction: return "تولید تجمیعی";
                case ProductionOperationKind.PinpProduct: return "تکمیل محصول";
                case ProductionOperationKind.PreProduction: return "پیش‌تولید";
                default: return "سفارش، اولویت و برنامه‌ریزی تولید";
            }
        }
        /// <summary>
        /// Production counterpart of the payroll operation load. It checks the connections before
        /// the years and shows a separate warning for each. It then asks productionTransferService
        /// for a master comparison and fills the grids with the production fill methods.
        /// </summary>
        private void LoadProductionMasterData(TransferSelectionItemDefinition item)
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "تولید و صنعتی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد باید انتخاب شوند.", "تولید و صنعتی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The kind is stored only after both checks pass, so a rejected load leaves the
            // previous kind in place.
            currentProductionMasterKind = GetProductionMasterKind(item);
            string title = GetProductionMasterTitle(currentProductionMasterKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و کنترل GUID/تعارض...";
            Application.DoEvents();
            try
            {
                ProductionMasterComparisonResult result = productionTransferService.LoadMasterComparison(
                    BuildSourceProfile(), BuildDestinationProfile(), currentProductionMasterKind,
                    sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourceProductionMasterItems = result.SourceItems;
                destinationProductionMasterItems = result.DestinationItems;
                // As in the payroll load, selections and searches are reset before the production
                // headers and grids are rebuilt.
                selectedProductionMasterIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                ConfigureProductionMasterGridColumns();
                FillSourceProductionMasterGrid();
                FillDestinationProductionMasterGrid();
                UpdateProductionMasterSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. GUID حفظ می‌شود؛ تعارض قابل انتقال نیست.";
                AppendLog(string.Format("تولید / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title,
                    sourceProductionMasterItems.Count, destinationProductionMasterItems.Count));
            }
            catch (Exception ex)
            {
                // The lists are replaced only on success. A failure clears the focused data and
                // reports the error under this page's title.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در تولید / " + title + ": " + ex.Message);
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
        /// On production master pages the shared columns show code, name, table, related info and
        /// GUID. The parent-name column that shows the summary on payroll operation pages shows a
        /// GUID here.
        /// </summary>
        private void ConfigureProductionMasterGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "کد / شماره";
            colSourceName.HeaderText = "نام";
            colSourceLevel.HeaderText = "جدول";
            colSourceParentCode.HeaderText = "اطلاعات مرتبط";
            colSourceParentName.HeaderText = "GUID";
            colDestinationCode.HeaderText = "کد / شماره";
            colDestinationName.HeaderText = "نام";
            colDestinationLevel.HeaderText = "جدول";
            colDestinationParentCode.HeaderText = "اطلاعات مرتبط";
            colDestinationParentName.HeaderText = "GUID";
        }
    }
}
