/*
 * Compares production master records and production operations between a source and a destination
 * database, shows them in two grids, and transfers the rows the user picks. A load reads both
 * sides through productionTransferService, stores the source and destination item lists in form
 * fields, clears the selection and fills both grids; the fill methods read those lists again
 * whenever the search text is applied. Checked rows are kept as id sets, not as grid state, so the
 * summaries and transfers still count rows that the search filter hides. A transfer confirms with
 * the user, sends the id set to the service and then reloads the same item. The foreign-purchase
 * helpers at the end map selection keys to kinds and kinds to display titles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        private void FillSourceProductionMasterGrid()
        {
            // The flag is raised for the whole rebuild and lowered in finally, so it cannot stay
            // set if clearing or adding a row throws.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                // A null or whitespace-only search box trims to an empty string, and then no
                // filter is applied.
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<ProductionMasterItem> rows = sourceProductionMasterItems;
                // The filter is lazy Where, so it is evaluated as the foreach below runs. A row
                // matches if the search text occurs in any of five text fields, including the
                // string form of GlobalId.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                        || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

                foreach (ProductionMasterItem row in rows)
                {
                    // The check value comes from the id set, not from the previous grid. If a row
                    // is checked, hidden by a search and then shown again when the search is
                    // cleared, it comes back checked.
                    int rowIndex = grdSourceCoding.Rows.Add(new object[]
                    {
                        selectedProductionMasterIds.Contains(row.GlobalId), row.StatusText, row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString()
                    });
                    DataGridViewRow gridRow = grdSourceCoding.Rows[rowIndex];
                    // The Tag keeps the item itself. HandleProductionGridSelection and
                    // SelectVisibleProductionRows read it back to tell master rows from operation
                    // rows.
                    gridRow.Tag = row;
                    // The as-cast gives null when the select column does not hold a checkbox cell,
                    // and then the lock step below is skipped.
                    DataGridViewCheckBoxCell checkCell = gridRow.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // Rows that cannot be selected for transfer are locked and shown unchecked,
                    // whatever the id set holds for them.
                    if (checkCell != null && !row.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                    // The conflict text goes on the status cell's tooltip only when it is not
                    // blank, so rows without a conflict get no tooltip.
                    if (!string.IsNullOrWhiteSpace(row.ConflictMessage)) gridRow.Cells[colSourceStatus.Index].ToolTipText = row.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        private void FillDestinationProductionMasterGrid()
        {
            // The destination grid is a plain listing with no selection column, so this fill does
            // not touch suppressGridEvents and does not lock any cell.
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<ProductionMasterItem> rows = destinationProductionMasterItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                    || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

            foreach (ProductionMasterItem row in rows)
            {
                // This grid has five values per row, in the same order as the source grid's
                // columns after its check and status columns.
                int rowIndex = grdDestinationCoding.Rows.Add(new object[]
                {
                    row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString()
                });
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        /// <summary>
        /// Counts are taken over the whole source list, not the filtered rows. Both ReadyToTransfer and
        /// ExistsDifferent count as transferable. For example, 10 ReadyToTransfer and 3
        /// ExistsDifferent show 13. The selected count comes from the id set, so it includes
        /// hidden rows.
        /// </summary>
        private void UpdateProductionMasterSummary()
        {
            int transferable = sourceProductionMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            int existing = sourceProductionMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            int conflict = sourceProductionMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            // The title comes from currentProductionMasterKind, so the label names the kind that
            // was set most recently, not necessarily the kind now in the lists.
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال/همگام‌سازی {2:N0} | یکسان {3:N0} | تعارض {4:N0} | انتخاب‌شده {5:N0}",
                GetProductionMasterTitle(currentProductionMasterKind), sourceProductionMasterItems.Count, transferable, existing, conflict, selectedProductionMasterIds.Count);
        }

        private void LoadProductionOperationData(TransferSelectionItemDefinition item)
        {
            // The load stops if either connection has not been validated or if both profiles point
            // at the same database.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "تولید و صنعتی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            // Both financial year combos must hold a year option. An empty or non-option selection
            // makes the as-cast return null, and the load stops.
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("سال مالی مبدأ و مقصد باید انتخاب شوند.", "تولید", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is stored before the service call, so the title and the summary use it. It
            // stays set even if the load throws.
            currentProductionOperationKind = GetProductionOperationKind(item);
            string title = GetProductionOperationTitle(currentProductionOperationKind);
            // The previous cursor is saved here so the finally block can restore it on both
            // success and failure.
            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Both buttons are disabled while the service call runs. The finally block does not
            // set Enabled directly; it only calls UpdateWorkSelectionState and
            // UpdateTransferButton.
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + "...";
            // DoEvents lets the wait cursor, the disabled buttons and the status text paint before
            // the synchronous service call blocks the UI thread.
            Application.DoEvents();
            try
            {
                // The comparison runs synchronously on the UI thread with freshly built profiles
                // for both sides and the two chosen financial years.
                ProductionOperationComparisonResult result = productionTransferService.LoadOperationComparison(
                    BuildSourceProfile(), BuildDestinationProfile(), currentProductionOperationKind,
                    sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourceProductionOperationItems = result.SourceItems;
                destinationProductionOperationItems = result.DestinationItems;
                // Ids from the previous list are dropped before the new items are shown. Both
                // search boxes are emptied so the fills below list every loaded row.
                selectedProductionOperationIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Operations reuse the grid columns set up for master data, so the headers are
                // relabelled before the rows are added.
                ConfigureProductionOperationGridColumns();
                FillSourceProductionOperationGrid();
                FillDestinationProductionOperationGrid();
                UpdateProductionOperationSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. هر عملیات با GUID اصلی و Transaction مستقل منتقل می‌شود.";
                AppendLog(string.Format("تولید / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceProductionOperationItems.Count, destinationProductionOperationItems.Count));
            }
            catch (Exception ex)
            {
                // On failure the focused data is cleared, and the error text goes to the status
                // label, the log and a message box.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در تولید / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = current;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Only the headers change, and the column order stays the same. Operation rows put the
        /// number in the code column, the date in the name column, the description and table in the
        /// level column, and the detail text in the parent-name column.
        /// </summary>
        private void ConfigureProductionOperationGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "شرح / جدول";
            colSourceParentCode.HeaderText = "اطلاعات مرتبط";
            colSourceParentName.HeaderText = "جزئیات";
            colDestinationCode.HeaderText = "شماره";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "شرح / جدول";
            colDestinationParentCode.HeaderText = "اطلاعات مرتبط";
            colDestinationParentName.HeaderText = "جزئیات";
        }

        private void FillSourceProductionOperationGrid()
        {
            // The rebuild mirrors the master fill: the flag is raised and then lowered in finally.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<ProductionOperationItem> rows = sourceProductionOperationItems;
                // The search matches number, date, description, related info, master table and the
                // string form of OperationId.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                        || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                        || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));

                foreach (ProductionOperationItem row in rows)
                {
                    // A row with 1200 details, 3 products and an accounting document shows 1,200
                    // and 3 with N0 grouping, followed by the document marker. Without a document
                    // the marker is left out.
                    string detail = string.Format("{0:N0} جزئیات | {1:N0} محصول{2}", row.DetailCount, row.ProductCount, row.HasAccountingDocument ? " | سند" : string.Empty);
                    int rowIndex = grdSourceCoding.Rows.Add(new object[]
                    {
                        selectedProductionOperationIds.Contains(row.OperationId), row.StatusText,
                        row.OperationNo, row.OperationDate,
                        string.IsNullOrWhiteSpace(row.Description) ? row.MasterTable : row.Description + " | " + row.MasterTable,
                        row.RelatedInfo, detail
                    });
                    grdSourceCoding.Rows[rowIndex].Tag = row;
                    DataGridViewCheckBoxCell checkCell = grdSourceCoding.Rows[rowIndex].Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // Operations that cannot be selected are locked and unchecked in the same way
                    // as master rows. Operation rows get no conflict tooltip.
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

        private void FillDestinationProductionOperationGrid()
        {
            // The destination side builds the same number, date, description and detail text, but
            // without the check and status columns.
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<ProductionOperationItem> rows = destinationProductionOperationItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                    || ContainsText(x.Description, search) || ContainsText(x.RelatedInfo, search)
                    || ContainsText(x.MasterTable, search) || ContainsText(x.OperationId.ToString(), search));

            foreach (ProductionOperationItem row in rows)
            {
                string detail = string.Format("{0:N0} جزئیات | {1:N0} محصول{2}", row.DetailCount, row.ProductCount, row.HasAccountingDocument ? " | سند" : string.Empty);
                int rowIndex = grdDestinationCoding.Rows.Add(new object[]
                {
                    row.OperationNo, row.OperationDate,
                    string.IsNullOrWhiteSpace(row.Description) ? row.MasterTable : row.Description + " | " + row.MasterTable,
                    row.RelatedInfo, detail
                });
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        /// <summary>
        /// Only ReadyToTransfer operations count as transferable. ExistsInDestination is shown as already
        /// transferred. Other statuses are counted only in the total.
        /// </summary>
        private void UpdateProductionOperationSummary()
        {
            int transferable = sourceProductionOperationItems.Count(x => x.ComparisonStatus == ProductionOperationComparisonStatus.ReadyToTransfer);
            int same = sourceProductionOperationItems.Count(x => x.ComparisonStatus == ProductionOperationComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | انتخاب‌شده {4:N0}",
                GetProductionOperationTitle(currentProductionOperationKind), sourceProductionOperationItems.Count, transferable, same, selectedProductionOperationIds.Count);
        }

        /// <summary>
        /// The method returns false only when the row is null or its Tag is neither production item
        /// type. A master Tag is tested first, and a Tag can be only one of the two types.
        /// </summary>
        private bool HandleProductionGridSelection(DataGridViewRow row, bool isChecked)
        {
            ProductionMasterItem masterItem = row == null ? null : row.Tag as ProductionMasterItem;
            if (masterItem != null)
            {
                // A check change on a row that cannot be selected is claimed by returning true,
                // but the id set and the summary are left unchanged.
                if (!masterItem.CanSelectForTransfer) return true;
                // Only the selection set that matches the row's item type changes, and the summary
                // and transfer button are then refreshed from that set.
                if (isChecked) selectedProductionMasterIds.Add(masterItem.GlobalId); else selectedProductionMasterIds.Remove(masterItem.GlobalId);
                UpdateProductionMasterSummary();
                UpdateTransferButton();
                return true;
            }

            ProductionOperationItem operationItem = row == null ? null : row.Tag as ProductionOperationItem;
            if (operationItem != null)
            {
                if (!operationItem.CanSelectForTransfer) return true;
                if (isChecked) selectedProductionOperationIds.Add(operationItem.OperationId); else selectedProductionOperationIds.Remove(operationItem.OperationId);
                UpdateProductionOperationSummary();
                UpdateTransferButton();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only rows now in the grid are visited, so rows hidden by the search filter are not
        /// added. This method changes only the id sets; it does not update check cells, the summary
        /// or the button.
        /// </summary>
        private void SelectVisibleProductionRows()
        {
            foreach (DataGridViewRow gridRow in grdSourceCoding.Rows)
            {
                ProductionMasterItem m = gridRow.Tag as ProductionMasterItem;
                if (m != null && m.CanSelectForTransfer) selectedProductionMasterIds.Add(m.GlobalId);
                // Each row is tested for both item types, so the same method works whichever
                // production list is shown.
                ProductionOperationItem o = gridRow.Tag as ProductionOperationItem;
                if (o != null && o.CanSelectForTransfer) selectedProductionOperationIds.Add(o.OperationId);
            }
        }

        private void ClearProductionSelections()
        {
            selectedProductionMasterIds.Clear();
            selectedProductionOperationIds.Clear();
        }

        /// <summary>
        /// All four lists are replaced with new empty lists and both selections are cleared, so any
        /// count or fill that runs afterwards sees zero items.
        /// </summary>
        private void ClearProductionData()
        {
            sourceProductionMasterItems = new List<ProductionMasterItem>();
            destinationProductionMasterItems = new List<ProductionMasterItem>();
            sourceProductionOperationItems = new List<ProductionOperationItem>();
            destinationProductionOperationItems = new List<ProductionOperationItem>();
            ClearProductionSelections();
        }

        private void TransferSelectedProductionMaster(TransferSelectionItemDefinition item)
        {
            // An empty selection returns silently, without a message.
            if (selectedProductionMasterIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption company = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            // Transfer needs a destination company as well as both years, because the service call
            // uses its CompanyId and GlobalCompanyId.
            if (sourceYear == null || destinationYear == null || company == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "تولید", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is taken from the item passed in, so the transfer and the title follow that
            // item rather than the last loaded kind.
            currentProductionMasterKind = GetProductionMasterKind(item);
            string title = GetProductionMasterTitle(currentProductionMasterKind);
            // MessageBoxDefaultButton.Button2 makes No the default, so pressing Enter on this
            // dialog cancels the transfer.
            DialogResult confirm = MessageBox.Show(string.Format("انتقال / همگام‌سازی {0}\r\n\r\nانتخاب‌شده: {1:N0}\r\n\r\nGUID حفظ می‌شود، وابستگی‌های کالا/انبار/مرکز/خدمت/ماشین کنترل می‌شوند و هیچ DELETE انجام نمی‌شود.\r\n\r\nادامه می‌دهید؟",
                title, selectedProductionMasterIds.Count), "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                // The whole id set is passed, including ids whose rows the current search hides.
                ProductionMasterTransferResult result = productionTransferService.TransferMasters(
                    BuildSourceProfile(), BuildDestinationProfile(), currentProductionMasterKind, selectedProductionMasterIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, company.CompanyId, company.GlobalCompanyId);
                // The log line records the result's inserted, updated, unchanged,
                // dependency-inserted and child-inserted counts.
                AppendLog(string.Format("تولید / {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / وابستگی {4:N0} / فرزند {5:N0}.",
                    title, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.DependencyInsertedCount, result.ChildInsertedCount));
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // After success the same item is loaded again, so the grids and summary show
                // statuses read after the transfer.
                LoadProductionMasterData(item);
            }
            catch (Exception ex)
            {
                // A failed transfer does not reload, so the old lists and the current selection
                // stay in place.
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در تولید / " + title + ": " + ex.Message);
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

        private void TransferSelectedProductionOperation(TransferSelectionItemDefinition item)
        {
            if (selectedProductionOperationIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption company = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || company == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "تولید", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentProductionOperationKind = GetProductionOperationKind(item);
            string title = GetProductionOperationTitle(currentProductionOperationKind);
            // The selected items are picked out of the source list only to total up the
            // confirmation figures. With two selected operations having 4 and 6 details, 1 and 2
            // products, and one accounting document, the dialog shows 10, 3 and 1.
            List<ProductionOperationItem> selected = sourceProductionOperationItems.Where(x => selectedProductionOperationIds.Contains(x.OperationId)).ToList();
            // Ids in the set that do not match any loaded source item add nothing to these totals.
            int detailsTotal = selected.Sum(x => x.DetailCount);
            int productsTotal = selected.Sum(x => x.ProductCount);
            int accountingCount = selected.Count(x => x.HasAccountingDocument);
            // The warning is added only when the source and destination years differ. When they
            // are the same year, placeholder {5} in the dialog is empty.
            string yearHint = sourceYear.FinancialYear == destinationYear.FinancialYear ? string.Empty : "\r\nهشدار: عملیات تولید تاریخ‌محور است؛ اگر رکورد انتخابی نیازمند سال یکسان باشد انتقال Block خواهد شد.";
            DialogResult confirm = MessageBox.Show(string.Format("انتقال کامل {0}\r\n\r\nعملیات: {1:N0}\r\nجزئیات: {2:N0}\r\nمحصول/ضایعات: {3:N0}\r\nسند حسابداری: {4:N0}\r\n\r\nGUID عملیات/جزئیات/سند حفظ می‌شود؛ شماره عملیات و سند در مقصد بدون تداخل تولید می‌شود. هر عملیات Transaction مستقل دارد.{5}\r\n\r\nادامه می‌دهید؟",
                title, selected.Count, detailsTotal, productsTotal, accountingCount, yearHint), "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (confirm != DialogResult.Yes) return;

            Cursor current = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کامل " + title + "...";
            Application.DoEvents();
            try
            {
                ProductionOperationTransferResult result = productionTransferService.TransferOperations(
                    BuildSourceProfile(), BuildDestinationProfile(), currentProductionOperationKind, selectedProductionOperationIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, company.CompanyId, company.GlobalCompanyId);
                // At most 20 new numbers are listed. With 25 numbers the first 20 are joined and
                // an ellipsis is added below; with none the text is a single dash.
                string numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                AppendLog(string.Format("تولید / {0}: جدید {1:N0} / موجود {2:N0} / جزئیات {3:N0} / سندکالا {4:N0} / سند حسابداری {5:N0} / ردیف سند {6:N0} / وابستگی {7:N0}.",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedSanadKalaRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, result.DependencyInsertedCount));
                MessageBox.Show(string.Format("انتقال {0} انجام شد.\r\n\r\nجدید: {1:N0}\r\nقبلاً موجود: {2:N0}\r\nجزئیات: {3:N0}\r\nسند کالا: {4:N0}\r\nسند حسابداری: {5:N0}\r\nردیف سند: {6:N0}\r\n\r\nشماره‌های مقصد: {7}",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedSanadKalaRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbers), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The reload runs its own checks for connections and years, and it clears the
                // operation selection before filling the grids again.
                LoadProductionOperationData(item);
            }
            catch (Exception ex)
            {
                // On failure nothing is reloaded, and the current selection is kept for another
                // attempt.
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در تولید / " + title + ": " + ex.Message);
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
        /// A key is matched against three master keys, ignoring case. A null item returns false.
        /// </summary>
        private static bool IsForeignPurchaseMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "FOREIGN.COST", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "FOREIGN.PAYMENTMETHOD", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "FOREIGN.TRANSPORT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This uses the same case-insensitive matching against the three operation keys, and a
        /// null item returns false.
        /// </summary>
        private static bool IsForeignPurchaseOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "FOREIGN.PROFORMA", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "FOREIGN.ORDER", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "FOREIGN.PAYMENT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any key other than the two checked here, including a null item, falls back to
        /// Cost. Callers should check IsForeignPurchaseMasterItem first.
        /// </summary>
        private static ForeignPurchaseMasterKind GetForeignPurchaseMasterKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "FOREIGN.PAYMENTMETHOD", StringComparison.OrdinalIgnoreCase))
                return ForeignPurchaseMasterKind.PaymentMethod;
            if (item != null && string.Equals(item.Key, "FOREIGN.TRANSPORT", StringComparison.OrdinalIgnoreCase))
                return ForeignPurchaseMasterKind.Transport;
            return ForeignPurchaseMasterKind.Cost;
        }

        /// <summary>
        /// Any key other than the two checked here, including a null item, falls back to Proforma.
        /// </summary>
        private static ForeignPurchaseOperationKind GetForeignPurchaseOperationKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "FOREIGN.ORDER", StringComparison.OrdinalIgnoreCase))
                return ForeignPurchaseOperationKind.Order;
            if (item != null && string.Equals(item.Key, "FOREIGN.PAYMENT", StringComparison.OrdinalIgnoreCase))
                return ForeignPurchaseOperationKind.Payment;
            return ForeignPurchaseOperationKind.Proforma;
        }

        /// <summary>
        /// The default branch covers Cost and any other value of the enum.
        /// </summary>
        private static string GetForeignPurchaseMasterTitle(ForeignPurchaseMasterKind kind)
        {
            switch (kind)
            {
                case ForeignPurchaseMasterKind.PaymentMethod: return "نحوه و نوع پرداخت پروفرما";
                case ForeignPurchaseMasterKind.Transport: return "اطلاعات حمل و مبدأ/مقصد";
                default: return "انواع و اطلاعات هزینه‌های خرید خارجی";
            }
        }

        /// <summary>
        /// The default branch covers Proforma and any other value of the enum.
        /// </summary>
        private static string GetForeignPurchaseOperationTitle(ForeignPurchaseOperationKind kind)
        {
            switch (kind)
            {
                case ForeignPurchaseOperationKind.Order: return "سفارش خرید خارجی";
                case ForeignPurchaseOperationKind.Payment: return "پرداخت خرید خارجی";
                default: return "پروفرما";
            }
        }
    }
}
