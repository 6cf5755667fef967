/*
 * Adds three UI flows to the main form: a full transfer of selected foreign-purchase operations,
 * rule-based batch selection of source rows, and rule-based deletion of already-transferred rows
 * from the destination database. Each flow reads the current information item from cmbInformation
 * and the year and company combos, asks for confirmation, then hands the real work to a service
 * object and refreshes the grids afterwards. GetCurrentSourceObjects and
 * GetCurrentDestinationObjects map the selected item to the matching loaded list, so batch
 * selection, cleanup and button enabling all work on the same in-memory rows. Long operations
 * disable the transfer controls and show a wait cursor, and restore both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        #region Complete foreign-purchase transfer

        /// <summary>
        /// Runs the transfer for the operation IDs ticked in the foreign-purchase grid. The ID set
        /// itself goes to the service, while the matching loaded rows are used only to build the
        /// counts in the confirmation prompt.
        /// </summary>
        private void TransferSelectedForeignPurchaseOperation(TransferSelectionItemDefinition item)
        {
            // Nothing is ticked, so the method returns without a prompt or any status change.
            if (selectedForeignPurchaseOperationIds.Count == 0)
            {
                return;
            }

            // All three combos must have a selection, because the service needs both financial
            // years plus the destination company's local and global IDs.
            var sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            var destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            var destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "خرید خارجی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The kind is stored in a form field as well as passed to the service, so it stays set
            // for this item after the call ends.
            currentForeignPurchaseOperationKind = GetForeignPurchaseOperationKind(item);
            string operationName = GetForeignPurchaseOperationTitle(currentForeignPurchaseOperationKind);
            var selectedOperations = sourceForeignPurchaseOperationItems
                .Where(x => selectedForeignPurchaseOperationIds.Contains(x.OperationId))
                .ToList();
            // These totals come from the loaded source rows. For example, two selected operations
            // with 3 and 5 details give a detailCount of 8 in the prompt.
            int detailCount = selectedOperations.Sum(x => x.DetailCount);
            int shipmentCount = selectedOperations.Sum(x => x.ShipmentCount);
            int accountingCount = selectedOperations.Count(x => x.HasAccountingDocument);
            // This extra line is added only for a payment transfer whose source and destination
            // financial years differ. For the same year, or for any other kind, the {5} slot stays
            // empty.
            string sameYearWarning = currentForeignPurchaseOperationKind == ForeignPurchaseOperationKind.Payment && sourceYear.FinancialYear != destinationYear.FinancialYear
                ? "\r\nهشدار: پرداخت خرید خارجی سند حسابداری دارد و بین دو سال متفاوت انتقال داده نمی\u200Cشود."
                : string.Empty;

            // The default button is Button2 (No), so pressing Enter cancels. Any answer other than
            // Yes returns before any state is changed.
            if (MessageBox.Show(
                string.Format(
                    "انتقال کامل {0}\r\n\r\n" +
                    "عملیات: {1:N0}\r\n" +
                    "جزئیات: {2:N0}\r\n" +
                    "محموله: {3:N0}\r\n" +
                    "سند حسابداری: {4:N0}\r\n\r\n" +
                    "زنجیره پروفرما، سفارش، محموله/کالا، هزینه و سند حسابداری کنترل می\u200Cشود. " +
                    "GUIDها حفظ و شماره\u200Cهای دارای تداخل در مقصد ایمن می\u200Cشوند. هر عملیات Transaction مستقل دارد.{5}\r\n\r\nادامه می\u200Cدهید؟",
                    operationName,
                    selectedOperations.Count,
                    detailCount,
                    shipmentCount,
                    accountingCount,
                    sameYearWarning),
                "تأیید انتقال " + operationName,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            // The cursor is saved here and restored in finally, so an exception from the service
            // cannot leave the wait cursor on screen.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کامل " + operationName + "...";
            // Processes pending messages so the disabled controls and the new status text are
            // painted before the synchronous service call blocks the UI thread.
            Application.DoEvents();

            try
            {
                // Profiles are rebuilt from the current connection settings on each call. The
                // service returns per-category insert counts plus the numbers given to new
                // operations in the destination.
                var result = foreignPurchaseTransferService.TransferOperations(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    currentForeignPurchaseOperationKind,
                    selectedForeignPurchaseOperationIds,
                    sourceYear.FinancialYear,
                    destinationYear.FinancialYear,
                    destinationCompany.CompanyId,
                    destinationCompany.GlobalCompanyId);

                // The list of destination numbers is capped for the dialog. Zero numbers show "-".
                // With 25 numbers, the first 20 are joined and " ..." is appended.
                string numbers = result.NewOperationNumbers.Count == 0
                    ? "-"
                    : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20)
                {
                    numbers += " ...";
                }

                AppendLog(string.Format(
                    "خرید خارجی / {0}: جدید {1:N0} / موجود {2:N0} / جزئیات {3:N0} / محموله {4:N0} / سند {5:N0} / ردیف سند {6:N0} / رسید وابسته {7:N0} / وابستگی {8:N0}.",
                    operationName,
                    result.InsertedCount,
                    result.AlreadyExistingCount,
                    result.InsertedDetailRowCount,
                    result.InsertedShipmentRowCount,
                    result.InsertedAccountingDocumentCount,
                    result.InsertedAccountingDetailRowCount,
                    result.ReceiptDependencyCount,
                    result.DependencyInsertedCount));

                MessageBox.Show(
                    string.Format(
                        "انتقال {0} انجام شد.\r\n\r\n" +
                        "جدید: {1:N0}\r\n" +
                        "قبلاً موجود: {2:N0}\r\n" +
                        "جزئیات: {3:N0}\r\n" +
                        "محموله: {4:N0}\r\n" +
                        "سند حسابداری: {5:N0}\r\n" +
                        "ردیف سند: {6:N0}\r\n" +
                        "رسید انبار وابسته: {7:N0}\r\n\r\n" +
                        "شماره\u200Cهای مقصد: {8}",
                        operationName,
                        result.InsertedCount,
                        result.AlreadyExistingCount,
                        result.InsertedDetailRowCount,
                        result.InsertedShipmentRowCount,
                        result.InsertedAccountingDocumentCount,
                        result.InsertedAccountingDetailRowCount,
                        result.ReceiptDependencyCount,
                        numbers),
                    "انتقال موفق",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // Reloads the source and destination lists for this item, so newly transferred
                // operations show up as existing and the selection state is rebuilt from fresh
                // data.
                LoadForeignPurchaseOperationData(item);
            }
            catch (Exception ex)
            {
                // The error goes to the status label, the log and a dialog. The rest of the
                // selection is left as it was, so the user can retry.
                lblWorkStatus.Text = "انتقال " + operationName + " با خطا متوقف شد.";
                AppendLog("خطا در خرید خارجی / " + operationName + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + operationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success, cancel-free failure and exceptions alike. It re-enables the
                // controls and then recomputes which buttons are valid for the current selection.
                Cursor.Current = oldCursor;
                SetTransferControlsEnabled(true);
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        #endregion

        #region Batch selection and destination cleanup UI

        /// <summary>
        /// Created in code by InitializeBatchCleanupUi rather than in the designer, so it stays
        /// null until that method runs. Callers check for null because of this.
        /// </summary>
        private Button btnCleanupDestination;

        /// <summary>
        /// Takes over the designer's "select visible" button for batch selection and adds the
        /// destination cleanup button. It must run once after the designer controls exist, because
        /// it rewires btnSelectVisible's Click handler.
        /// </summary>
        private void InitializeBatchCleanupUi()
        {
            btnSelectVisible.Text = "انتخاب گروهی...";
            // The old handler is detached first, so a click opens only the batch dialog and does
            // not also run the plain visible-row selection.
            btnSelectVisible.Click -= btnSelectVisible_Click;
            btnSelectVisible.Click += btnBatchSelection_Click;
            lblCodingSummary.Size = new Size(540, 24);

            btnCleanupDestination = new Button();
            btnCleanupDestination.Name = "btnCleanupDestination";
            btnCleanupDestination.Text = "پاک\u200Cسازی مقصد...";
            btnCleanupDestination.Location = new Point(570, 498);
            btnCleanupDestination.Size = new Size(170, 36);
            // The button starts disabled and is enabled only by UpdateBatchCleanupButtons once
            // both connections are valid and destination rows are loaded.
            btnCleanupDestination.Enabled = false;
            btnCleanupDestination.Click += btnCleanupDestination_Click;
            Controls.Add(btnCleanupDestination);
            // The button is added directly to the form's Controls at a fixed position.
            // BringToFront keeps it above any control already covering that area.
            btnCleanupDestination.BringToFront();
        }

        /// <summary>
        /// Recomputes whether the two batch buttons are usable from the connection flags and the
        /// loaded rows. Either button may still be null if this runs before
        /// InitializeBatchCleanupUi.
        /// </summary>
        private void UpdateBatchCleanupButtons()
        {
            if (btnSelectVisible != null)
            {
                // Batch selection needs at least one loaded source row for the current item,
                // besides two valid connections.
                btnSelectVisible.Enabled = sourceConnectionIsValid && destinationConnectionIsValid && GetCurrentSourceObjects().Any();
            }

            if (btnCleanupDestination != null)
            {
                // Cleanup is disabled when source and destination are the same database, so this
                // dialog cannot delete rows from the source itself. It also needs destination rows
                // loaded for the current item.
                btnCleanupDestination.Enabled = sourceConnectionIsValid && destinationConnectionIsValid
                    && !IsSameDatabase()
                    && GetCurrentDestinationObjects().Any();
            }
        }

        /// <summary>
        /// Opens the batch dialog over the loaded source rows and adds every transferable match to
        /// the current item's selection.
        /// </summary>
        private void btnBatchSelection_Click(object sender, EventArgs e)
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return;

            var sourceObjects = GetCurrentSourceObjects().ToList();
            if (sourceObjects.Count == 0)
            {
                MessageBox.Show("ابتدا «نمایش اطلاعات» را بزنید.", "انتخاب گروهی", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // These flags tell the dialog whether date or code filters make sense. If no row has a
            // non-blank date, the date filter is offered as unavailable.
            bool hasDate = sourceObjects.Any(x => !string.IsNullOrWhiteSpace(GetBatchDate(x)));
            bool hasCode = sourceObjects.Any(x => !string.IsNullOrWhiteSpace(GetBatchCode(x)));
            var selectedYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;

            // The selected source year's FromDate and ToDate are passed as the starting range, or
            // empty strings if no year is selected. The last argument is false here and true in
            // the cleanup flow.
            using (var form = new BatchSelectionForm(item.Title, sourceObjects.Count, hasDate, hasCode,
                selectedYear == null ? string.Empty : selectedYear.FromDate,
                selectedYear == null ? string.Empty : selectedYear.ToDate,
                false))
            {
                // A cancelled dialog, or one that closes without building criteria, leaves the
                // selection untouched.
                if (form.ShowDialog(this) != DialogResult.OK || form.Criteria == null) return;

                // Rows that CanSelectForTransfer rejects are dropped even when they fall inside
                // the range, so the log count is the number actually added.
                var matchedObjects = sourceObjects
                    .Where(x => CanSelectForTransfer(x) && form.Criteria.Matches(GetBatchDate(x), GetBatchCode(x)))
                    .ToList();

                if (matchedObjects.Count == 0)
                {
                    MessageBox.Show("هیچ مورد قابل انتقالی در محدوده انتخاب\u200Cشده پیدا نشد.", "انتخاب گروهی", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Without the replace option, matches are added on top of the existing selection.
                // Rows already selected are handled by AddCurrentSelection.
                if (form.Criteria.ReplaceExistingSelection)
                {
                    ClearCurrentSelection(item);
                }

                foreach (var sourceObject in matchedObjects)
                {
                    AddCurrentSelection(sourceObject);
                }

                // The grid, the summary and the transfer button read the selection state, so all
                // three are refreshed after the whole batch has been added.
                RefreshSourceGridForCurrentItem();
                UpdateCurrentSummary();
                UpdateTransferButton();

                AppendLog(string.Format("انتخاب گروهی / {0}: {1:N0} مورد انتخاب شد.", item.Title, matchedObjects.Count));
            }
        }

        /// <summary>
        /// Deletes destination rows chosen by date or code range for the current item. Each matched
        /// row becomes a cleanup target, and the targets are passed as one batch to
        /// destinationCleanupService.
        /// </summary>
        private void btnCleanupDestination_Click(object sender, EventArgs e)
        {
            var item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return;

            var destinationObjects = GetCurrentDestinationObjects().ToList();
            if (destinationObjects.Count == 0)
            {
                MessageBox.Show("برای این بخش اطلاعاتی در مقصد بارگذاری نشده است.", "پاک\u200Cسازی مقصد", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Works like batch selection but over destination rows, with the destination year's
            // dates as the default range.
            bool hasDate = destinationObjects.Any(x => !string.IsNullOrWhiteSpace(GetBatchDate(x)));
            bool hasCode = destinationObjects.Any(x => !string.IsNullOrWhiteSpace(GetBatchCode(x)));
            var selectedYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;

            // The final true puts the shared dialog in cleanup mode.
            using (var form = new BatchSelectionForm(item.Title, destinationObjects.Count, hasDate, hasCode,
                selectedYear == null ? string.Empty : selectedYear.FromDate,
                selectedYear == null ? string.Empty : selectedYear.ToDate,
                true))
            {
                if (form.ShowDialog(this) != DialogResult.OK || form.Criteria == null) return;

                // Unlike batch selection, there is no CanSelectForTransfer filter here: every
                // destination row in range is a candidate.
                var matchedObjects = destinationObjects
                    .Where(x => form.Criteria.Matches(GetBatchDate(x), GetBatchCode(x)))
                    .ToList();

                if (matchedObjects.Count == 0)
                {
                    MessageBox.Show("هیچ رکوردی در مقصد با محدوده انتخاب\u200Cشده پیدا نشد.", "پاک\u200Cسازی مقصد", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // BuildCleanupTarget returns null for rows it cannot describe. Those rows are
                // dropped silently, so the confirmed count can be lower than the matched count.
                var targets = matchedObjects
                    .Select(x => BuildCleanupTarget(item, x))
                    .Where(x => x != null)
                    .ToList();

                // Every matched row produced a null target, so this item has no cleanup pattern
                // and nothing is sent to the service.
                if (targets.Count == 0)
                {
                    MessageBox.Show("برای این نوع اطلاعات هنوز الگوی پاک\u200Cسازی امن تعریف نشده است.", "پاک\u200Cسازی مقصد", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Extra text is added only for treasury items that also synchronize cheque state.
                // It tells the user to transfer the same range again after cleanup.
                string chequeStateWarning = IsStateSynchronizingTreasuryItem(item)
                    ? "\r\n\r\nتوجه: این عملیات وضعیت چک را نیز همگام می\u200Cکند. پس از پاک\u200Cسازی، همان محدوده را دوباره منتقل کنید تا وضعیت رکوردهای مرجع نیز مجدداً همگام شود."
                    : string.Empty;

                // The flags on the targets decide which notes go into the prompt: whole-table
                // deletion for master bundles, and year/month deletion for monthly payroll
                // operations.
                string masterDeleteWarning = targets.Any(x => x.DeleteWholeTableBundle)
                    ? "\r\n\r\nبرای این اطلاعات پایه، پاک\u200Cسازی به معنی حذف کل ردیف\u200Cهای جدول\u200Cهای همین بسته است."
                    : string.Empty;

                string yearMonthWarning = targets.Any(x => x.DeleteByYearMonth)
                    ? "\r\n\r\nعملیات ماهانه حقوق بر اساس سال/ماه مقصد پاک می\u200Cشود. اگر عملیات بعدی به آن وابسته باشد، پاک\u200Cسازی برای جلوگیری از اطلاعات یتیم متوقف و Rollback می\u200Cشود."
                    : string.Empty;

                // A non-empty ProtectedTables list on any target adds a note that shared reference
                // rows stay in place and only the operation's own rows are removed.
                string protectedWarning = targets.Any(x => x.ProtectedTables != null && x.ProtectedTables.Count > 0)
                    ? "\r\n\r\nرکوردهای مرجع مشترک (مثل اصل چک/دسته\u200Cچک) حذف نمی\u200Cشوند؛ فقط رکوردهای متعلق به عملیات پاک می\u200Cشوند. این کار برای اجرای مجدد انتقال امن\u200Cتر است."
                    : string.Empty;

                // The count shown is targets.Count, not matchedObjects.Count. The database name
                // comes from a freshly built destination profile, so it matches what the service
                // will receive.
                string warning = string.Format(
                    "اطلاعات زیر از دیتابیس مقصد حذف می\u200Cشود:\r\n\r\nبخش: {0}\r\nتعداد انتخاب\u200Cشده: {1:N0}\r\nدیتابیس مقصد: {2}\r\n\r\n" +
                    "حذف داخل یک Transaction انجام می\u200Cشود و اگر وابستگی خارج از محدوده تشخیص داده شود Rollback خواهد شد. " +
                    "پس از حذف می\u200Cتوانید همان اطلاعات را دوباره منتقل کنید.{3}{4}\r\n\r\nادامه می\u200Cدهید؟",
                    item.Title,
                    targets.Count,
                    BuildDestinationProfile().DatabaseName,
                    masterDeleteWarning + yearMonthWarning + protectedWarning,
                    chequeStateWarning);

                // No (Button2) is the default button, so pressing Enter cancels the deletion.
                if (MessageBox.Show(warning, "تأیید پاک\u200Cسازی مقصد", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }

                Cursor oldCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                SetTransferControlsEnabled(false);
                // The cleanup button is disabled separately because SetTransferControlsEnabled is
                // not shown to cover it.
                if (btnCleanupDestination != null) btnCleanupDestination.Enabled = false;
                lblWorkStatus.Text = "در حال پاک\u200Cسازی کنترل\u200Cشده اطلاعات مقصد...";
                Application.DoEvents();

                try
                {
                    // The item is passed along with the targets, together with the destination
                    // profile, as a single call. The result reports deleted root, related,
                    // accounting document and accounting detail row counts.
                    var result = destinationCleanupService.Cleanup(BuildDestinationProfile(), item, targets);
                    AppendLog(string.Format("پاک\u200Cسازی مقصد / {0}: Master {1:N0}، ردیف وابسته {2:N0}، سند حسابداری {3:N0}، ردیف سند {4:N0}.",
                        item.Title,
                        result.DeletedRootCount,
                        result.DeletedRelatedRowCount,
                        result.DeletedAccountingDocumentCount,
                        result.DeletedAccountingDetailRowCount));

                    MessageBox.Show(string.Format("پاک\u200Cسازی مقصد با موفقیت انجام شد.\r\n\r\n" +
                        "Master حذف\u200Cشده: {0:N0}\r\n" +
                        "ردیف وابسته حذف\u200Cشده: {1:N0}\r\n" +
                        "سند حسابداری حذف\u200Cشده: {2:N0}\r\n" +
                        "ردیف سند حذف\u200Cشده: {3:N0}\r\n\r\n" +
                        "اکنون می\u200Cتوانید اطلاعات را دوباره انتخاب و منتقل کنید.",
                        result.DeletedRootCount,
                        result.DeletedRelatedRowCount,
                        result.DeletedAccountingDocumentCount,
                        result.DeletedAccountingDetailRowCount),
                        "پاک\u200Cسازی موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Reuses the refresh button's handler to reload source and destination data,
                    // so the deleted rows disappear from the grids and can be selected for
                    // transfer again.
                    btnRefreshData_Click(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    // The status text states that changes were rolled back. It depends on the
                    // cleanup service undoing its work when it throws.
                    AppendLog("خطا در پاک\u200Cسازی مقصد / " + item.Title + ": " + ex.Message);
                    lblWorkStatus.Text = "پاک\u200Cسازی مقصد متوقف شد؛ تغییرات Rollback شد.";
                    MessageBox.Show(ex.Message, "خطا در پاک\u200Cسازی مقصد", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Restores the cursor and controls whether cleanup succeeded or failed, then
                    // recomputes button states from the refreshed or unchanged data.
                    Cursor.Current = oldCursor;
                    SetTransferControlsEnabled(true);
                    UpdateWorkSelectionState();
                    UpdateTransferButton();
                }
            }
        }

        /// <summary>
        /// Returns the loaded source list that belongs to the selected information item, typed as
        /// object so the batch code can treat every list the same way. The result is a lazy Cast
        /// over the live list, so callers call ToList to take a fixed snapshot.
        /// </summary>
        private IEnumerable<object> GetCurrentSourceObjects()
        {
            var item = cmbInformation == null ? null : cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return Enumerable.Empty<object>();
            // Exact keys are checked before the category predicates, and the first match wins. The
            // order matters wherever a predicate such as IsRemainingInventoryOperationItem could
            // also match one of the keys above it.
            if (item.Key.Equals("FIN.CODING", StringComparison.OrdinalIgnoreCase)) return sourceCodingItems.Cast<object>();
            if (item.Key.Equals("FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) return sourceDetailGroupItems.Cast<object>();
            if (item.Key.Equals("FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) return sourceSubDetailItems.Cast<object>();
            if (item.Key.Equals("FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) return sourceManualDocumentItems.Cast<object>();
            if (item.Key.Equals("INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) return sourceInventoryReceiptItems.Cast<object>();
            if (item.Key.Equals("INV.ISSUE", StringComparison.OrdinalIgnoreCase)) return sourceInventoryIssueItems.Cast<object>();
            // The same predicate chain is repeated in GetCurrentDestinationObjects. Both must stay
            // in step, or batch selection and cleanup would see different kinds of rows for the
            // same item.
            if (IsRemainingInventoryOperationItem(item)) return sourceInventoryOperationItems.Cast<object>();
            if (IsInventoryMasterItem(item)) return sourceInventoryItems.Cast<object>();
            if (IsSalesOperationItem(item)) return sourceSalesOperationItems.Cast<object>();
            if (IsSalesMasterItem(item)) return sourceSalesMasterItems.Cast<object>();
            if (IsTreasuryOperationItem(item)) return sourceTreasuryOperationItems.Cast<object>();
            if (IsTreasuryMasterItem(item)) return sourceTreasuryMasterItems.Cast<object>();
            if (IsFixedAssetOperationItem(item)) return sourceFixedAssetOperationItems.Cast<object>();
            if (IsFixedAssetMasterItem(item)) return sourceFixedAssetMasterItems.Cast<object>();
            if (IsPayrollOperationItem(item)) return sourcePayrollOperationItems.Cast<object>();
            if (IsPayrollMasterItem(item)) return sourcePayrollMasterItems.Cast<object>();
            if (IsProductionOperationItem(item)) return sourceProductionOperationItems.Cast<object>();
            if (IsProductionMasterItem(item)) return sourceProductionMasterItems.Cast<object>();
            if (IsForeignPurchaseOperationItem(item)) return sourceForeignPurchaseOperationItems.Cast<object>();
            if (IsForeignPurchaseMasterItem(item)) return sourceForeignPurchaseMasterItems.Cast<object>();
            // An unrecognised item yields an empty sequence, which disables batch selection and
            // makes the click handler show its "load data first" message.
            return Enumerable.Empty<object>();
        }

        /// <summary>
        /// Mirrors GetCurrentSourceObjects against the destination lists with the same key order.
        /// Cleanup uses it to find the rows to delete, and button enabling uses it to check that
        /// destination data is loaded.
        /// </summary>
        private IEnumerable<object> GetCurrentDestinationObjects()
        {
            var item = cmbInformation == null ? null : cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (item == null) return Enumerable.Empty<object>();
            if (item.Key.Equals("FIN.CODING", StringComparison.OrdinalIgnoreCase)) return destinationCodingItems.Cast<object>();
            if (item.Key.Equals("FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) return destinationDetailGroupItems.Cast<object>();
            if (item.Key.Equals("FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) return destinationSubDetailItems.Cast<object>();
            if (item.Key.Equals("FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) return destinationManualDocumentItems.Cast<object>();
            if (item.Key.Equals("INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) return destinationInventoryReceiptItems.Cast<object>();
            if (item.Key.Equals("INV.ISSUE", StringComparison.OrdinalIgnoreCase)) return destinationInventoryIssueItems.Cast<object>();
            if (IsRemainingInventoryOperationItem(item)) return destinationInventoryOperationItems.Cast<object>();
            if (IsInventoryMasterItem(item)) return destinationInventoryItems.Cast<object>();
            if (IsSalesOperationItem(item)) return destinationSalesOperationItems.Cast<object>();
            if (IsSalesMasterItem(item)) return destinationSalesMasterItems.Cast<object>();
            if (IsTreasuryOperationItem(item)) return destinationTreasuryOperationItems.Cast<object>();
            if (IsTreasuryMasterItem(item)) return destinationTreasuryMasterItems.Cast<object>();
            if (IsFixedAssetOperationItem(item)) return destinationFixedAssetOperationItems.Cast<object>();
            if (IsFixedAssetMasterItem(item)) return destinationFixedAssetMasterItems.Cast<object>();
            if (IsPayrollOperationItem(item)) return destinationPayrollOperationItems.Cast<object>();
            if (IsPayrollMasterItem(item)) return destinationPayrollMasterItems.Cast<object>();
            if (IsProductionOperationItem(item)) return destinationProductionOperationItems.Cast<object>();
            if (IsProductionMasterItem(item)) return destinationProductionMasterItems.Cast<object>();
            if (IsForeignPurchaseOperationItem(item)) return destinationForeignPurchaseOperationItems.Cast<object>();
            if (IsForeignPurchaseMasterItem(item)) return destinationForeignPurchaseMasterItems.Cast<object>();
            return Enumerable.Empty<object>();
        }

        #endregion
    }
}
