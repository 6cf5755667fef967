/*
 * Loads, displays and summarizes source-versus-destination comparisons for sales masters, sales
 * operations and payroll masters in the form's shared source and destination grids. A selection
 * item's Key is tested by the Is... predicates and mapped to a kind enum, and the kind picks a
 * title and is passed to a comparison service. Each Load method stores the returned source and
 * destination lists in form fields, clears the matching selection set and both search boxes,
 * relabels columns, fills both grids and writes a summary. The Fill methods read those fields, the
 * search boxes and the selection sets, so they can be rerun to filter without reloading, and ticks
 * still in a set come back on each rerun.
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
        /// True for the three sales master keys, compared case-insensitively, and false for a null
        /// item; GetSalesMasterKind maps the same three keys, so the two lists have to change
        /// together.
        /// </summary>
        private static bool IsSalesMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "SALE.SERVICE", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "SALE.ELEMENT", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "SALE.BRANCH", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only for the factor and return keys, compared case-insensitively; a null item gives
        /// false.
        /// </summary>
        private static bool IsSalesOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "SALE.FACTOR", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "SALE.RETURN", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unmatched keys and a null item fall back to Service.
        /// </summary>
        private static SalesMasterKind GetSalesMasterKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "SALE.ELEMENT", StringComparison.OrdinalIgnoreCase)) return SalesMasterKind.SaleElement;
            if (item != null && string.Equals(item.Key, "SALE.BRANCH", StringComparison.OrdinalIgnoreCase)) return SalesMasterKind.Branch;
            return SalesMasterKind.Service;
        }

        /// <summary>
        /// Only a SALE.RETURN key gives SaleReturn; every other key and a null item give
        /// SaleFactor, so an item that is not a sales operation is treated as a factor unless
        /// IsSalesOperationItem is checked first.
        /// </summary>
        private static SalesOperationKind GetSalesOperationKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "SALE.RETURN", StringComparison.OrdinalIgnoreCase)) return SalesOperationKind.SaleReturn;
            return SalesOperationKind.SaleFactor;
        }

        /// <summary>
        /// The default branch covers Service, so an enum member without its own case also gets this
        /// title.
        /// </summary>
        private static string GetSalesMasterTitle(SalesMasterKind kind)
        {
            switch (kind)
            {
                case SalesMasterKind.SaleElement: return "عوامل فروش";
                case SalesMasterKind.Branch: return "شعب فروش";
                default: return "خدمات";
            }
        }

        private static string GetSalesOperationTitle(SalesOperationKind kind)
        {
            return kind == SalesOperationKind.SaleReturn ? "برگشت از فروش" : "فاکتور فروش";
        }

        /// <summary>
        /// Validation runs before any UI change, so an early return leaves the buttons, cursor and
        /// current kind untouched. currentSalesMasterKind is set before the try and keeps the new
        /// kind even if loading fails.
        /// </summary>
        private void LoadSalesMasterData(TransferSelectionItemDefinition item)
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show("مبدأ و مقصد معتبر و متفاوت انتخاب نشده‌اند.", "فروش", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentSalesMasterKind = GetSalesMasterKind(item);
            string title = GetSalesMasterTitle(currentSalesMasterKind);
            // The previous cursor is saved so the finally block can restore it on every path.
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و کنترل GUID/تعارض...";
            // Pumps pending messages so the wait cursor, disabled buttons and status text are
            // painted before the blocking service call; the two buttons are disabled first so they
            // cannot be clicked during this pump.
            Application.DoEvents();

            try
            {
                // Profiles are built from the current connection settings, and the result's two
                // lists replace the previous ones entirely.
                SalesMasterComparisonResult result = salesMasterDataService.LoadComparison(BuildSourceProfile(), BuildDestinationProfile(), currentSalesMasterKind);
                sourceSalesMasterItems = result.SourceItems;
                destinationSalesMasterItems = result.DestinationItems;
                // Ticks from an earlier load are dropped because they refer to the old lists, and
                // the search boxes are emptied before filling so the new grids start unfiltered.
                selectedSalesMasterIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Headers are reset for the master layout because the same grid columns are
                // relabelled by the operation and payroll loads.
                ConfigureSalesMasterGridColumns();
                FillSourceSalesMasterGrid();
                FillDestinationSalesMasterGrid();
                UpdateSalesMasterSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. فقط ردیف‌های «قابل انتقال» و «موجود با اختلاف» قابل انتخاب هستند.";
                // The logged counts cover the full lists, not the rows left by a search filter.
                AppendLog(string.Format("فروش / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceSalesMasterItems.Count, destinationSalesMasterItems.Count));
            }
            catch (Exception ex)
            {
                // If LoadComparison throws, the list fields keep what they held before this call;
                // the error is logged with the title and shown in a dialog.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در فروش / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success and failure alike; the buttons disabled above are not
                // re-enabled directly, so their state after the load comes from
                // UpdateWorkSelectionState and UpdateTransferButton.
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// In the master layout the Level column carries ParentInfo, ParentCode carries RelatedInfo
        /// and ParentName carries the GUID, matching the value order used by the Fill methods.
        /// </summary>
        private void ConfigureSalesMasterGridColumns()
        {
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "کد";
            colSourceName.HeaderText = "نام";
            colSourceLevel.HeaderText = "گروه/والد";
            colSourceParentCode.HeaderText = "اطلاعات وابسته";
            colSourceParentName.HeaderText = "GUID";
            colDestinationCode.HeaderText = "کد";
            colDestinationName.HeaderText = "نام";
            colDestinationLevel.HeaderText = "گروه/والد";
            colDestinationParentCode.HeaderText = "اطلاعات وابسته";
            colDestinationParentName.HeaderText = "GUID";
        }

        private void FillSourceSalesMasterGrid()
        {
            // suppressGridEvents stays true while rows are added and is reset in finally, so an
            // exception mid-fill cannot leave it set; code that checks the flag can ignore the
            // cell changes made here.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                // Null text counts as empty and whitespace is trimmed, so "  ab " filters on "ab"
                // and a blank box shows every row.
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<SalesMasterItem> rows = sourceSalesMasterItems;
                // A row matches when ContainsText finds the term in any of the listed fields or in
                // the GUID's string form, so a pasted GUID finds its row.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                        || ContainsText(x.ParentInfo, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));

                foreach (SalesMasterItem row in rows)
                {
                    // Values follow the column order; the tick is taken from
                    // selectedSalesMasterIds by GlobalId, so rows stay ticked across search
                    // changes.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedSalesMasterIds.Contains(row.GlobalId), row.StatusText, row.Code, row.Name, row.ParentInfo, row.RelatedInfo, row.GlobalId.ToString());
                    DataGridViewRow gridRow = grdSourceCoding.Rows[rowIndex];
                    // Tag holds the SalesMasterItem, so code that reads a grid row can get back to
                    // its model object.
                    gridRow.Tag = row;
                    DataGridViewCheckBoxCell checkCell = gridRow.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A row that cannot be transferred gets a read-only, unticked box even when
                    // its GUID is in the selection set; a cell of any other type is left as it is.
                    if (checkCell != null && !row.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                    // The conflict text becomes a tooltip on the status cell only when it is not
                    // blank.
                    if (!string.IsNullOrWhiteSpace(row.ConflictMessage)) gridRow.Cells[colSourceStatus.Index].ToolTipText = row.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        private void FillDestinationSalesMasterGrid()
        {
            // Uses the same filter as the source grid but has no selection or status column and
            // does not set suppressGridEvents; values start at the Code column.
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<SalesMasterItem> rows = destinationSalesMasterItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                    || ContainsText(x.ParentInfo, search) || ContainsText(x.RelatedInfo, search) || ContainsText(x.GlobalId.ToString(), search));

            foreach (SalesMasterItem row in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(row.Code, row.Name, row.ParentInfo, row.RelatedInfo, row.GlobalId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        private void UpdateSalesMasterSummary()
        {
            // Passes the title, then the counts of ready, same and different rows, then conflicts
            // combined with parent-missing rows, then the selection size. For example, statuses
            // Ready, Ready, ExistsSame, Conflict and ParentMissingInDestination give 2, 1, 0 and
            // 2. Counts are taken over the full source list, not the filtered grid.
            UpdateMasterDataSummary(
                GetSalesMasterTitle(currentSalesMasterKind),
                sourceSalesMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer),
                sourceSalesMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame),
                sourceSalesMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent),
                sourceSalesMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict || x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination),
                selectedSalesMasterIds.Count);
        }

        private void LoadSalesOperationData(TransferSelectionItemDefinition item)
        {
            // Both financial-year combos must hold a TorrevanFinancialYearOption; a blank
            // selection, or one of another type, becomes null through the as cast and stops the
            // load with a warning.
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("مبدأ، مقصد و سال مالی باید کامل و متفاوت باشند.", "فروش", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentSalesOperationKind = GetSalesOperationKind(item);
            string title = GetSalesOperationTitle(currentSalesOperationKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " مبدأ و مقصد...";
            Application.DoEvents();

            try
            {
                // Each side's FinancialYear is passed separately, so source and destination can be
                // read for different years.
                SalesOperationComparisonResult result = salesOperationTransferService.LoadComparison(BuildSourceProfile(), BuildDestinationProfile(), currentSalesOperationKind, sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourceSalesOperationItems = result.SourceItems;
                destinationSalesOperationItems = result.DestinationItems;
                // This selection set is keyed by OperationId rather than a GUID.
                selectedSalesOperationIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Columns are relabelled for the operation layout before the grids are filled.
                ConfigureSalesOperationGridColumns();
                FillSourceSalesOperationGrid();
                FillDestinationSalesOperationGrid();
                UpdateSalesOperationSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                lblWorkStatus.Text = title + " بارگذاری شد. تشخیص انتقال مجدد بر اساس GUID اصلی عملیات انجام می‌شود.";
                AppendLog(string.Format("فروش / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourceSalesOperationItems.Count, destinationSalesOperationItems.Count));
            }
            catch (Exception ex)
            {
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن " + title + " با خطا متوقف شد.";
                AppendLog("خطا در فروش / " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        private void ConfigureSalesOperationGridColumns()
        {
            // In the operation layout Code holds the number, Name the date, Level the customer,
            // ParentCode the branch and ParentName the text built by GetSalesOperationSummary.
            colSourceSelect.HeaderText = "انتخاب";
            colSourceStatus.HeaderText = "وضعیت";
            colSourceCode.HeaderText = "شماره";
            colSourceName.HeaderText = "تاریخ";
            colSourceLevel.HeaderText = "مشتری";
            colSourceParentCode.HeaderText = "شعبه";
            colSourceParentName.HeaderText = "اقلام / مبلغ / وابستگی";
            colDestinationCode.HeaderText = "شماره";
            colDestinationName.HeaderText = "تاریخ";
            colDestinationLevel.HeaderText = "مشتری";
            colDestinationParentCode.HeaderText = "شعبه";
            colDestinationParentName.HeaderText = "اقلام / مبلغ / وابستگی";
        }

        private static string GetSalesOperationSummary(SalesOperationItem item)
        {
            // N0 rounds away fractions and groups digits by the current culture. For example, 3
            // items, amount 1250000 and 2 visitors show as 3, 1,250,000 and 2 under a culture with
            // comma grouping, and the serial suffix is added only when HasSaleSerial is true.
            return string.Format("{0:N0} ردیف | مبلغ {1:N0} | {2:N0} ویزیتور{3}",
                item.ItemCount, item.TotalAmount, item.VisitorCount, item.HasSaleSerial ? " | سریال" : string.Empty);
        }

        private void FillSourceSalesOperationGrid()
        {
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<SalesOperationItem> rows = sourceSalesOperationItems;
                // Search covers number, date, customer, branch and the operation id; the summary
                // text is not searched.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                        || ContainsText(x.CustomerDisplay, search) || ContainsText(x.BranchDisplay, search) || ContainsText(x.OperationId.ToString(), search));

                foreach (SalesOperationItem row in rows)
                {
                    // The tick is restored from selectedSalesOperationIds by OperationId.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedSalesOperationIds.Contains(row.OperationId), row.StatusText, row.OperationNo, row.OperationDate, row.CustomerDisplay, row.BranchDisplay, GetSalesOperationSummary(row));
                    DataGridViewRow gridRow = grdSourceCoding.Rows[rowIndex];
                    gridRow.Tag = row;
                    // The id goes in a tooltip on the summary cell because no column of this
                    // layout shows it.
                    gridRow.Cells[colSourceParentName.Index].ToolTipText = row.OperationId.ToString();
                    DataGridViewCheckBoxCell checkCell = gridRow.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // Rows that cannot be transferred get a read-only, unticked box even if their
                    // id is in the selection set.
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

        private void FillDestinationSalesOperationGrid()
        {
            // The destination filter matches the source filter, and there is no selection column,
            // status column or suppressGridEvents here.
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<SalesOperationItem> rows = destinationSalesOperationItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.OperationNo, search) || ContainsText(x.OperationDate, search)
                    || ContainsText(x.CustomerDisplay, search) || ContainsText(x.BranchDisplay, search) || ContainsText(x.OperationId.ToString(), search));

            foreach (SalesOperationItem row in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(row.OperationNo, row.OperationDate, row.CustomerDisplay, row.BranchDisplay, GetSalesOperationSummary(row));
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        private void UpdateSalesOperationSummary()
        {
            // Only ReadyToTransfer and ExistsInDestination get their own counts; other statuses
            // appear only in the total. For example, 5 rows with 3 ready and 1 existing show 5, 3
            // and 1, and the remaining row is in neither bucket.
            int transferable = sourceSalesOperationItems.Count(x => x.ComparisonStatus == SalesOperationComparisonStatus.ReadyToTransfer);
            int existing = sourceSalesOperationItems.Count(x => x.ComparisonStatus == SalesOperationComparisonStatus.ExistsInDestination);
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال {2:N0} | قبلاً منتقل شده {3:N0} | انتخاب‌شده {4:N0}",
                GetSalesOperationTitle(currentSalesOperationKind), sourceSalesOperationItems.Count, transferable, existing, selectedSalesOperationIds.Count);
        }

        private static bool IsPayrollMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            // True for the five payroll master keys, compared case-insensitively; a null item
            // gives false.
            return string.Equals(item.Key, "PAY.EMPLOYEE", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.PARAM", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.FORMULA", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.CODING", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.ITEMS", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPayrollOperationItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            // True for the seven payroll operation keys, compared case-insensitively; a null item
            // gives false.
            return string.Equals(item.Key, "PAY.FUNCTION", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.SALARY", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.EID", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.SANAVAT", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.PAYMENT", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.ADVANCE", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(item.Key, "PAY.LOAN", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Unmatched keys and a null item fall back to Employee.
        /// </summary>
        private static PayrollMasterKind GetPayrollMasterKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "PAY.PARAM", StringComparison.OrdinalIgnoreCase)) return PayrollMasterKind.Parameter;
            if (item != null && string.Equals(item.Key, "PAY.FORMULA", StringComparison.OrdinalIgnoreCase)) return PayrollMasterKind.Formula;
            if (item != null && string.Equals(item.Key, "PAY.CODING", StringComparison.OrdinalIgnoreCase)) return PayrollMasterKind.Coding;
            if (item != null && string.Equals(item.Key, "PAY.ITEMS", StringComparison.OrdinalIgnoreCase)) return PayrollMasterKind.PayrollItems;
            return PayrollMasterKind.Employee;
        }

        /// <summary>
        /// Unmatched keys and a null item fall back to MonthlyFunction.
        /// </summary>
        private static PayrollOperationKind GetPayrollOperationKind(TransferSelectionItemDefinition item)
        {
            // Each key is compared case-insensitively, so a key of "pay.loan" maps to Loan.
            if (item != null && string.Equals(item.Key, "PAY.SALARY", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.SalaryCalculation;
            if (item != null && string.Equals(item.Key, "PAY.EID", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.Eid;
            if (item != null && string.Equals(item.Key, "PAY.SANAVAT", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.Sanavat;
            if (item != null && string.Equals(item.Key, "PAY.PAYMENT", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.Payment;
            if (item != null && string.Equals(item.Key, "PAY.ADVANCE", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.Advance;
            if (item != null && string.Equals(item.Key, "PAY.LOAN", StringComparison.OrdinalIgnoreCase)) return PayrollOperationKind.Loan;
            return PayrollOperationKind.MonthlyFunction;
        }

        private static string GetPayrollMasterTitle(PayrollMasterKind kind)
        {
            // The default branch covers Employee along with any unlisted kind.
            switch (kind)
            {
                case PayrollMasterKind.Parameter: return "پارامترهای حقوق";
                case PayrollMasterKind.Formula: return "فرمول‌های حقوق";
                case PayrollMasterKind.Coding: return "کدینگ حقوق";
                case PayrollMasterKind.PayrollItems: return "گروه آیتم‌های حقوق";
                default: return "پرسنل";
            }
        }

        private static string GetPayrollOperationTitle(PayrollOperationKind kind)
        {
            // The default branch covers MonthlyFunction along with any unlisted kind.
            switch (kind)
            {
                case PayrollOperationKind.SalaryCalculation: return "محاسبه حقوق";
                case PayrollOperationKind.Eid: return "عیدی";
                case PayrollOperationKind.Sanavat: return "سنوات";
                case PayrollOperationKind.Payment: return "پرداخت حقوق";
                case PayrollOperationKind.Advance: return "مساعده";
                case PayrollOperationKind.Loan: return "وام پرسنلی";
                default: return "کارکرد ماهانه";
            }
        }

        /// <summary>
        /// Payroll masters are read per financial year, so both years must be chosen.
        /// </summary>
        private void LoadPayrollMasterData(TransferSelectionItemDefinition item)
        {
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            // A missing or mistyped year on either side stops the load before any UI change, with
            // a warning captioned for payroll.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceYear == null || destinationYear == null)
            {
                MessageBox.Show("مبدأ، مقصد و سال مالی باید کامل و متفاوت باشند.", "حقوق و دستمزد", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentPayrollMasterKind = GetPayrollMasterKind(item);
            string title = GetPayrollMasterTitle(currentPayrollMasterKind);
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال خواندن " + title + " و کنترل GUID/تعارض...";
            Application.DoEvents();

            try
            {
                // The payroll service takes the kind and both years, so the years chosen at load
                // time decide which rows are compared.
                PayrollMasterComparisonResult result = payrollTransferService.LoadMasterComparison(
                    BuildSourceProfile(), BuildDestinationProfile(), currentPayrollMasterKind, sourceYear.FinancialYear, destinationYear.FinancialYear);
                sourcePayrollMasterItems = result.SourceItems;
                destinationPayrollMasterItems = result.DestinationItems;
                selectedPayrollMasterIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;
                // Headers come from ConfigureProductionMasterGridColumns; the values added below
                // put TableName in the Level column and RelatedInfo in ParentCode.
                ConfigureProductionMasterGridColumns();
                FillSourcePayrollMasterGrid();
                FillDestinationPayrollMasterGrid();
                UpdatePayrollMasterSummary();
                grpSourceData.Text = "مبدأ - " + title;
                grpDestinationData.Text = "مقصد - " + title;
                // The status line is set only after both grids and the summary have been filled
                // without error.
                lblWorkStatus.Text = title + " بارگذاری شد. GUID حفظ می‌شود؛ تعارض قابل انتقال نیست.";
                AppendLog(string.Format("حقوق / {0}: مبدأ {1:N0} / مقصد {2:N0}.", title, sourcePayrollMasterItems.Count, destinationPayrollMasterItems.Count));
            }
            catch (Exception ex)
            {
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

        private void FillSourcePayrollMasterGrid()
        {
            // Same guard as the sales fill: the flag is reset in finally even if adding a row
            // throws.
            suppressGridEvents = true;
            try
            {
                grdSourceCoding.Rows.Clear();
                string search = (txtSourceSearch.Text ?? string.Empty).Trim();
                IEnumerable<PayrollMasterItem> rows = sourcePayrollMasterItems;
                // Search fields differ from sales: TableName is searched instead of ParentInfo,
                // along with code, name, related info and GUID.
                if (search.Length > 0)
                    rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                        || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

                foreach (PayrollMasterItem row in rows)
                {
                    // The tick comes from selectedPayrollMasterIds by GlobalId, and the values
                    // follow the column order of the master layout.
                    int rowIndex = grdSourceCoding.Rows.Add(selectedPayrollMasterIds.Contains(row.GlobalId), row.StatusText, row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString());
                    DataGridViewRow gridRow = grdSourceCoding.Rows[rowIndex];
                    gridRow.Tag = row;
                    DataGridViewCheckBoxCell checkCell = gridRow.Cells[colSourceSelect.Index] as DataGridViewCheckBoxCell;
                    // A row that cannot be transferred gets a read-only, unticked box regardless
                    // of the selection set.
                    if (checkCell != null && !row.CanSelectForTransfer)
                    {
                        checkCell.ReadOnly = true;
                        checkCell.Value = false;
                    }
                    // A non-blank conflict message becomes the tooltip of the status cell.
                    if (!string.IsNullOrWhiteSpace(row.ConflictMessage)) gridRow.Cells[colSourceStatus.Index].ToolTipText = row.ConflictMessage;
                }
            }
            finally
            {
                suppressGridEvents = false;
            }
        }

        private void FillDestinationPayrollMasterGrid()
        {
            // The destination grid is rebuilt with the same filter, without a selection column or
            // suppressGridEvents.
            grdDestinationCoding.Rows.Clear();
            string search = (txtDestinationSearch.Text ?? string.Empty).Trim();
            IEnumerable<PayrollMasterItem> rows = destinationPayrollMasterItems;
            if (search.Length > 0)
                rows = rows.Where(x => ContainsText(x.Code, search) || ContainsText(x.Name, search)
                    || ContainsText(x.RelatedInfo, search) || ContainsText(x.TableName, search) || ContainsText(x.GlobalId.ToString(), search));

            foreach (PayrollMasterItem row in rows)
            {
                int rowIndex = grdDestinationCoding.Rows.Add(row.Code, row.Name, row.TableName, row.RelatedInfo, row.GlobalId.ToString());
                grdDestinationCoding.Rows[rowIndex].Tag = row;
            }
        }

        private void UpdatePayrollMasterSummary()
        {
            // Unlike the sales master summary, ExistsDifferent rows are counted with
            // ReadyToTransfer as transferable or syncable. For example, statuses Ready,
            // ExistsDifferent, ExistsSame, Conflict and ParentMissingInDestination give 2
            // transferable, 1 same and 2 in conflict out of 5.
            int transferable = sourcePayrollMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            int existing = sourcePayrollMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            int conflict = sourcePayrollMasterItems.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict || x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination);
            // Counts cover the whole source list, while the selection count is the size of
            // selectedPayrollMasterIds.
            lblCodingSummary.Text = string.Format("{0}: مبدأ {1:N0} | قابل انتقال/همگام‌سازی {2:N0} | یکسان {3:N0} | تعارض {4:N0} | انتخاب‌شده {5:N0}",
                GetPayrollMasterTitle(currentPayrollMasterKind), sourcePayrollMasterItems.Count, transferable, existing, conflict, selectedPayrollMasterIds.Count);
        }
    }
}
