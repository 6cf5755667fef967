/*
 * Runs the confirm-then-transfer flow for each kind of selected data: accounting coding, detail
 * groups, sub-details, manual vouchers, treasury operations, inventory master data and inventory
 * operations. Each handler reads its selected-id set and the combo-box choices, then asks for
 * confirmation using counts taken from the loaded source item lists. It then locks the controls,
 * calls the matching service with the source and destination profiles and the destination company
 * ids, logs the result counts and, on success, reloads its list. A finally block restores the
 * cursor, re-enables the controls and recomputes the selection and button states, whether the
 * transfer succeeded or failed.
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
        /// True only when both sides have a year chosen and the two year databases are the same
        /// database on the same server. With a year missing on either side there is nothing to
        /// compare, so the answer is false.
        /// </summary>
        private bool IsSameDatabase()
        {
            // Each combo box is null-checked before its selection is read, so a missing control
            // yields false instead of an exception.
            TorrevanFinancialYearOption sourceYear = cmbSourceYear == null ? null : cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear == null ? null : cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (sourceYear == null || destinationYear == null) return false;
            // Each side's server profile is combined with that side's year database name, and the
            // two resulting profiles are compared with each other.
            return BuildSourceServerProfile().ForDatabase(sourceYear.DatabaseName)
                .PointsToSameDatabase(BuildDestinationServerProfile().ForDatabase(destinationYear.DatabaseName));
        }

        /// <summary>
        /// Locks or unlocks the controls that could start another load, selection or transfer
        /// while one is running. The callers recompute the button states afterwards.
        /// </summary>
        private void SetTransferControlsEnabled(bool enabled)
        {
            // Disabling a group box also disables every child control inside it, so one line
            // covers all of that box's inputs.
            grpSource.Enabled = enabled;
            grpDestination.Enabled = enabled;
            grpWorkSelection.Enabled = enabled;
            grpSourceData.Enabled = enabled;
            btnRefreshData.Enabled = enabled;
            btnTransferSelected.Enabled = enabled;
        }

        /// <summary>
        /// Returns silently on an empty selection and warns when no destination company is chosen.
        /// The prompt's insert and update counts include only selected items whose status is
        /// ReadyToTransfer or ExistsDifferent. For example, 10 selected items with 6 ready and 3
        /// different show 10, 6 and 3. The remaining item is in the total but in neither count.
        /// </summary>
        private void TransferSelectedCoding()
        {
            if (selectedCodingIds.Count == 0) return;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (destinationCompany == null) { MessageBox.Show("شرکت مقصد انتخاب نشده است.", "کدینگ حسابداری", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            int insertCount = sourceCodingItems.Count(x => selectedCodingIds.Contains(x.GAccId) && x.ComparisonStatus == CodingComparisonStatus.ReadyToTransfer);
            int updateCount = sourceCodingItems.Count(x => selectedCodingIds.Contains(x.GAccId) && x.ComparisonStatus == CodingComparisonStatus.ExistsDifferent);
            // Button2 makes No the default answer, so pressing Enter cancels instead of starting
            // the transfer.
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال / همگام‌سازی کدینگ حسابداری\r\n\r\nانتخاب‌شده: {0:N0}\r\nدرج: {1:N0}\r\nبه‌روزرسانی: {2:N0}\r\n\r\nکدهای والد موردنیاز به‌صورت خودکار همراه می‌شوند، GUID حفظ می‌شود و هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟",
                    selectedCodingIds.Count, insertCount, updateCount),
                "تأیید انتقال کدینگ", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            // The current cursor is saved before the wait cursor is set, so the finally block can
            // put it back. The controls are locked before any work starts.
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کدینگ حسابداری...";
            // DoEvents lets the status label repaint before the service call blocks the UI thread.
            // The controls are already disabled, so queued clicks on them cannot start a second
            // transfer.
            Application.DoEvents();
            try
            {
                // The whole selected-id set goes to the service, together with both the local and
                // the global id of the destination company.
                CodingTransferResult result = codingTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), selectedCodingIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // The log records requested, automatic parent, inserted, updated and unchanged
                // counts. The message box below shows only inserted, updated and automatic parent
                // counts.
                AppendLog(string.Format("کدینگ حسابداری: درخواست {0:N0} / والد خودکار {1:N0} / درج {2:N0} / بروزرسانی {3:N0} / یکسان {4:N0}.",
                    result.RequestedCount, result.AutomaticParentCount, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount));
                MessageBox.Show(string.Format("انتقال کدینگ با موفقیت انجام شد.\r\n\r\nدرج: {0:N0}\r\nبه‌روزرسانی: {1:N0}\r\nوالد خودکار: {2:N0}",
                    result.InsertedCount, result.UpdatedCount, result.AutomaticParentCount), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The list is reloaded only on success. After a failure, the list keeps the
                // statuses it had before the attempt.
                LoadCodingData();
            }
            catch (Exception ex)
            {
                // The exception is reported in the status label, in the log and in a message box,
                // and is not rethrown. The finally block still restores the cursor and the
                // controls.
                lblWorkStatus.Text = "انتقال کدینگ با خطا متوقف شد.";
                AppendLog("خطا در انتقال کدینگ: " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال کدینگ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Follows the coding flow, but the prompt shows only the selected count because no
        /// comparison statuses are counted for detail groups.
        /// </summary>
        private void TransferSelectedDetailGroups()
        {
            if (selectedDetailGroupIds.Count == 0) return;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (destinationCompany == null) { MessageBox.Show("شرکت مقصد انتخاب نشده است.", "گروه‌های تفصیلی", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال / همگام‌سازی گروه‌های تفصیلی\r\n\r\nانتخاب‌شده: {0:N0}\r\n\r\nGUID حفظ می‌شود و هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟", selectedDetailGroupIds.Count),
                "تأیید انتقال گروه‌های تفصیلی", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال گروه‌های تفصیلی...";
            Application.DoEvents();
            try
            {
                // The service returns inserted, updated and unchanged counts, and all three are
                // logged.
                AccountingMasterTransferResult result = accountingMasterDataService.TransferDetailGroups(BuildSourceProfile(), BuildDestinationProfile(), selectedDetailGroupIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                AppendLog(string.Format("گروه‌های تفصیلی: درج {0:N0} / بروزرسانی {1:N0} / یکسان {2:N0}.", result.InsertedCount, result.UpdatedCount, result.ExistingSameCount));
                MessageBox.Show("انتقال گروه‌های تفصیلی با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The detail-group list is reloaded only after a successful transfer.
                LoadDetailGroupData();
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال گروه‌های تفصیلی با خطا متوقف شد.";
                AppendLog("خطا در انتقال گروه‌های تفصیلی: " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال گروه‌های تفصیلی", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Sub-details move one detail group at a time, the group chosen in the selector.
        /// </summary>
        private void TransferSelectedSubDetails()
        {
            // Both a detail group in the selector and a destination company are required. If
            // either is missing, the method warns and returns before any prompt.
            if (selectedSubDetailIds.Count == 0) return;
            DetailGroupItem group = cmbDetailGroup.SelectedItem as DetailGroupItem;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (group == null || destinationCompany == null) { MessageBox.Show("گروه تفصیلی و شرکت مقصد باید انتخاب شوند.", "تفصیلی‌ها", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال / همگام‌سازی تفصیلی‌های گروه «{0}»\r\n\r\nانتخاب‌شده: {1:N0}\r\n\r\nاطلاعات مرتبط گروه نیز منتقل می‌شود، GUID حفظ می‌شود و هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟", group.DetailName, selectedSubDetailIds.Count),
                "تأیید انتقال تفصیلی‌ها", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال تفصیلی‌های گروه «" + group.DetailName + "»...";
            Application.DoEvents();
            try
            {
                // The group's GDetailId is passed with the selected sub-detail ids, so the service
                // works within that single group.
                AccountingMasterTransferResult result = accountingMasterDataService.TransferSubDetails(BuildSourceProfile(), BuildDestinationProfile(), group.GDetailId, selectedSubDetailIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // RelatedTableName may be null, and is then logged as "-". The related insert and
                // update counts are logged next to the main counts.
                AppendLog(string.Format("تفصیلی‌های گروه {0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / مرتبط ({4}) درج {5:N0} / بروزرسانی {6:N0}.",
                    group.DetailName, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.RelatedTableName ?? "-", result.RelatedInsertedCount, result.RelatedUpdatedCount));
                MessageBox.Show("انتقال تفصیلی‌ها با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The sub-detail list is reloaded only after a successful transfer.
                LoadSubDetailData();
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال تفصیلی‌ها با خطا متوقف شد.";
                AppendLog("خطا در انتقال تفصیلی‌ها: " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال تفصیلی‌ها", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Accounts and sub-details the selected vouchers use but the destination lacks are listed
        /// first. Once the user accepts them they are moved (detail groups, accounts, then
        /// sub-details per group), and only after that the vouchers themselves.
        /// </summary>
        private void TransferSelectedManualDocuments()
        {
            if (selectedManualDocumentIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            // Both years and the destination company are required. The dependency check uses the
            // source year, and the voucher transfer uses both years.
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "اسناد حسابداری دستی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The controls are locked before the dependency check, because building the plan
            // already calls the service and can take time.
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال کنترل اطلاعات پایه موردنیاز اسناد...";
            Application.DoEvents();
            try
            {
                // The plan is built from the selected voucher ids and the source year only. The
                // destination year is not used until the voucher transfer itself.
                ManualDocumentDependencyPlan plan = manualDocumentService.PrepareDependencies(BuildSourceProfile(), BuildDestinationProfile(), selectedManualDocumentIds, sourceYear.FinancialYear);
                // The normal cursor is restored before any dialog can open, so the dependency
                // dialog and the prompts do not show a wait cursor.
                Cursor.Current = previousCursor;
                if (plan.HasMissingDependencies)
                {
                    // The dialog is disposed by the using block, and only a Yes result continues.
                    // A return inside the try block still runs the finally block, which restores
                    // the cursor and re-enables the controls.
                    using (DocumentDependenciesForm dependenciesForm = new DocumentDependenciesForm(plan.MissingItems))
                    {
                        if (dependenciesForm.ShowDialog(this) != DialogResult.Yes) { lblWorkStatus.Text = "انتقال اسناد دستی لغو شد."; return; }
                    }
                }
                // Conflicts are checked after the missing items were accepted, and any conflict
                // stops the flow before anything is transferred. Only the first ten messages are
                // shown, so 15 conflicts display 10 lines.
                if (plan.ConflictMessages.Count > 0)
                {
                    MessageBox.Show(string.Join("\r\n", plan.ConflictMessages.Take(10)), "تعارض اطلاعات پایه اسناد", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    lblWorkStatus.Text = "انتقال اسناد دستی به دلیل تعارض اطلاعات پایه انجام نشد.";
                    return;
                }
                // The count prompt appears only when nothing was missing. When missing
                // dependencies existed, accepting them in the dialog is the only confirmation
                // before the transfer.
                if (!plan.HasMissingDependencies)
                {
                    // Sums RowCount over the loaded source vouchers whose GSanadId is selected. A
                    // selected id that is absent from the loaded list adds nothing to the total.
                    int lineCount = sourceManualDocumentItems.Where(x => selectedManualDocumentIds.Contains(x.GSanadId)).Sum(x => x.RowCount);
                    DialogResult answer = MessageBox.Show(
                        string.Format("انتقال اسناد حسابداری دستی\r\n\r\nسند انتخاب‌شده: {0:N0}\r\nردیف سند: {1:N0}\r\n\r\nGUID سند حفظ می‌شود و شماره سند در مقصد از نو تولید می‌شود. هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟",
                            selectedManualDocumentIds.Count, lineCount),
                        "تأیید انتقال اسناد دستی", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (answer != DialogResult.Yes) return;
                }

                // The wait cursor returns here because every dialog is now closed and only service
                // calls remain.
                Cursor.Current = Cursors.WaitCursor;
                if (plan.HasMissingDependencies)
                {
                    lblWorkStatus.Text = "در حال انتقال اطلاعات پایه موردنیاز اسناد...";
                    Application.DoEvents();
                    // Detail groups are transferred first, then accounts, then sub-details grouped
                    // by detail group, and only after all of these the vouchers.
                    if (plan.RequiredDetailGroupIds.Count > 0)
                    {
                        AccountingMasterTransferResult groups = accountingMasterDataService.TransferDetailGroups(BuildSourceProfile(), BuildDestinationProfile(), plan.RequiredDetailGroupIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                        AppendLog(string.Format("اسناد دستی / گروه تفصیلی وابسته: درج {0:N0}.", groups.InsertedCount));
                    }
                    List<Guid> codingIds = plan.MissingCodingIds;
                    // Accounting codes go through the same coding service as a manual coding
                    // transfer, so the log can report automatic parent codes as well.
                    if (codingIds.Count > 0)
                    {
                        CodingTransferResult coding = codingTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), codingIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                        AppendLog(string.Format("اسناد دستی / کد حسابداری وابسته: درج {0:N0} / والد خودکار {1:N0}.", coding.InsertedCount, coding.AutomaticParentCount));
                    }
                    List<Guid> subDetailIds = plan.MissingSubDetailIds;
                    // Missing items are filtered to those whose EntityId is in
                    // MissingSubDetailIds, then grouped by GroupId. Each group makes one call with
                    // its distinct ids. For example, items A, B and A again in g1 plus C in g2
                    // give two calls: g1 with A and B, and g2 with C.
                    foreach (IGrouping<Guid, ManualDocumentDependencyItem> group in plan.MissingItems
                        .Where(x => subDetailIds.Contains(x.EntityId))
                        .GroupBy(x => x.GroupId))
                    {
                        AccountingMasterTransferResult subDetails = accountingMasterDataService.TransferSubDetails(BuildSourceProfile(), BuildDestinationProfile(), group.Key, group.Select(x => x.EntityId).Distinct().ToList(), destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                        // The log names each group by the GroupName of its first item, since every
                        // item in the group shares the same GroupId.
                        AppendLog(string.Format("اسناد دستی / تفصیلی وابسته ({0}): درج {1:N0}.", group.First().GroupName, subDetails.InsertedCount));
                    }
                }

                // If any dependency transfer above throws, control jumps to the catch block and
                // this voucher transfer does not run.
                lblWorkStatus.Text = "در حال انتقال اسناد حسابداری دستی...";
                Application.DoEvents();
                // Both the source and destination financial years are passed, with the destination
                // company ids.
                ManualDocumentTransferResult result = manualDocumentService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), selectedManualDocumentIds, sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // At most 20 new document numbers are shown, joined by an Arabic comma, and "-" is
                // shown when there are none. With 25 numbers, the first 20 are shown followed by "
                // ...".
                string numbers = result.NewDocumentNumbers.Count == 0 ? "-" : string.Join("، ", result.NewDocumentNumbers.Take(20));
                if (result.NewDocumentNumbers.Count > 20) numbers += " ...";
                AppendLog(string.Format("اسناد دستی: جدید {0:N0} / قبلاً موجود {1:N0} / ردیف سند {2:N0}.", result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount));
                MessageBox.Show(string.Format("انتقال اسناد دستی با موفقیت انجام شد.\r\n\r\nسند جدید: {0:N0}\r\nقبلاً موجود: {1:N0}\r\nردیف سند: {2:N0}\r\n\r\nشماره‌های جدید مقصد: {3}",
                    result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, numbers), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The manual voucher list is reloaded only after a successful transfer.
                LoadManualDocumentData();
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال اسناد دستی با خطا متوقف شد.";
                AppendLog("خطا در انتقال اسناد دستی: " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال اسناد دستی", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        private void TransferSelectedTreasuryOperation(TransferSelectionItemDefinition item)
        {
            if (selectedTreasuryOperationIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            // Both years and the destination company are required before the kind is resolved or
            // any count is made.
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "خزانه‌داری", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The operation kind is taken from the menu item and stored in a field before the
            // prompt, so the field holds the new kind even if the user then cancels.
            currentTreasuryOperationKind = GetTreasuryOperationKind(item);
            string title = GetTreasuryOperationTitle(currentTreasuryOperationKind);
            // The prompt's counts come from the loaded source items matching the selected ids.
            // DetailCount and RelatedCheckCount are summed, and items with an accounting document
            // are counted.
            List<TreasuryOperationItem> selectedItems = sourceTreasuryOperationItems.Where(x => selectedTreasuryOperationIds.Contains(x.OperationId)).ToList();
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال کامل {0}\r\n\r\nعملیات: {1:N0}\r\nجزئیات: {2:N0}\r\nچک مرتبط: {3:N0}\r\nسند حسابداری: {4:N0}\r\n\r\nGUID عملیات/چک/سند حفظ می‌شود؛ شماره عملیات و سند در مقصد بدون تداخل تولید می‌شود. هر عملیات Transaction مستقل دارد.\r\n\r\nادامه می‌دهید؟",
                    title, selectedItems.Count, selectedItems.Sum(x => x.DetailCount), selectedItems.Sum(x => x.RelatedCheckCount), selectedItems.Count(x => x.HasAccountingDocument)),
                "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال کامل " + title + "...";
            Application.DoEvents();
            try
            {
                // The kind stored in currentTreasuryOperationKind selects what the service
                // transfers, together with the selected ids and both years.
                TreasuryOperationTransferResult result = treasuryOperationTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentTreasuryOperationKind, selectedTreasuryOperationIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // Same shortening as for vouchers: up to 20 numbers, then " ...", or "-" when the
                // list is empty.
                string numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                // Each diagnostic line from the service is logged with the title as a prefix,
                // before the summary line.
                foreach (string diagnostic in result.Diagnostics) AppendLog(title + " - " + diagnostic);
                AppendLog(string.Format("خزانه‌داری / {0}: جدید {1:N0} / موجود {2:N0} / جزئیات {3:N0} / چک درج {4:N0} / چک بروزرسانی {5:N0} / سابقه {6:N0} / سند {7:N0} / ردیف سند {8:N0} / وابستگی {9:N0}.",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedCheckRowCount, result.UpdatedCheckRowCount,
                    result.InsertedHistoryRowCount, result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, result.DependencyInsertedCount));
                // The message box combines inserted and updated check rows into one figure, so 3
                // inserted and 2 updated checks show as 5. The log above keeps them separate.
                MessageBox.Show(string.Format("انتقال {0} انجام شد.\r\n\r\nجدید: {1:N0}\r\nقبلاً موجود: {2:N0}\r\nجزئیات: {3:N0}\r\nچک: {4:N0}\r\nسند حسابداری: {5:N0}\r\nردیف سند: {6:N0}\r\n\r\nشماره‌های مقصد: {7}",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedCheckRowCount + result.UpdatedCheckRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbers), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The same item is passed back so that the reload uses the same operation kind.
                LoadTreasuryOperationData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در انتقال " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Only the destination company is required here, because no financial year is passed to
        /// the inventory master-data service.
        /// </summary>
        private void TransferSelectedInventory(TransferSelectionItemDefinition item)
        {
            if (selectedInventoryIds.Count == 0) return;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (destinationCompany == null) { MessageBox.Show("شرکت مقصد انتخاب نشده است.", "انبارداری", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            currentInventoryKind = GetInventoryKind(item);
            string title = GetInventoryTitle(currentInventoryKind);
            // Items are matched on GlobalId and counted by MasterDataComparisonStatus, as in the
            // coding prompt. Selected items with other statuses appear only in the selected total.
            int insertCount = sourceInventoryItems.Count(x => selectedInventoryIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer);
            int updateCount = sourceInventoryItems.Count(x => selectedInventoryIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال / همگام‌سازی {0}\r\n\r\nانتخاب‌شده: {1:N0}\r\nدرج: {2:N0}\r\nبه‌روزرسانی: {3:N0}\r\n\r\nGUID حفظ می‌شود، وابستگی‌های گروه/واحد/حساب/تفصیل کنترل می‌شوند و هیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟",
                    title, selectedInventoryIds.Count, insertCount, updateCount),
                "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                // The kind stored in currentInventoryKind tells the service which inventory master
                // data to transfer.
                InventoryMasterTransferResult result = inventoryMasterDataService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentInventoryKind, selectedInventoryIds, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // Dependency insert and update counts are logged separately from the counts for
                // the selected items.
                AppendLog(string.Format("{0}: درج {1:N0} / بروزرسانی {2:N0} / یکسان {3:N0} / وابستگی درج {4:N0} / وابستگی بروزرسانی {5:N0}.",
                    title, result.InsertedCount, result.UpdatedCount, result.ExistingSameCount, result.DependencyInsertedCount, result.DependencyUpdatedCount));
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The list for the same item is reloaded only after a successful transfer.
                LoadInventoryData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در انتقال " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        private void TransferSelectedInventoryOperation(TransferSelectionItemDefinition item)
        {
            if (selectedInventoryOperationIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "عملیات انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // As with treasury operations, the kind field is set before the prompt and keeps that
            // value even if the user cancels.
            currentInventoryOperationKind = GetInventoryOperationKind(item);
            string title = GetInventoryOperationTitle(currentInventoryOperationKind);
            // The prompt counts the matching loaded operations, sums their ItemCount and counts
            // those that have an accounting document.
            List<InventoryOperationItem> selectedItems = sourceInventoryOperationItems.Where(x => selectedInventoryOperationIds.Contains(x.OperationId)).ToList();
            DialogResult answer = MessageBox.Show(
                string.Format("انتقال {0}\r\n\r\nعملیات: {1:N0}\r\nردیف کالا: {2:N0}\r\nسند حسابداری: {3:N0}\r\n\r\nGUID عملیات حفظ می‌شود ولی شماره در مقصد از نو تولید می‌شود. کالا، انبار، حساب و تفصیل لازم کنترل و در صورت امکان منتقل می‌شوند. هیچ DELETE انجام نمی‌شود.\r\n\r\nادامه می‌دهید؟",
                    title, selectedItems.Count, selectedItems.Sum(x => x.ItemCount), selectedItems.Count(x => x.HasAccountingDocument)),
                "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (answer != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            lblWorkStatus.Text = "در حال کنترل وابستگی‌ها و انتقال " + title + "...";
            Application.DoEvents();
            try
            {
                // Both years and the destination company ids are passed with the kind stored in
                // currentInventoryOperationKind.
                InventoryOperationTransferResult result = inventoryOperationTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentInventoryOperationKind, selectedInventoryOperationIds,
                    sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // Up to 20 new operation numbers are shown, followed by " ..." when there are
                // more, or "-" when there are none.
                string numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20));
                if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                // The log pairs the first and second detail row counts, and the serial dependency
                // and serial row counts, with "+". It ends with the four dependency counts.
                AppendLog(string.Format("{0}: جدید {1:N0} / موجود {2:N0} / ردیف {3:N0}+{4:N0} / SanadKala {5:N0} / سریال {6:N0}+{7:N0} / سند حسابداری {8:N0} / وابستگی کد {9:N0} تفصیل {10:N0} کالا {11:N0} انبار {12:N0}.",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount, result.InsertedSecondDetailRowCount, result.InsertedSanadKalaRowCount,
                    result.InsertedKalaSerialDependencyCount, result.InsertedSerialRowCount, result.InsertedAccountingDocumentCount,
                    result.DependencyCodingCount, result.DependencySubDetailCount, result.DependencyKalaCount, result.DependencyWarehouseCount));
                // The message box adds the two detail row counts into one figure, so 4 and 2 show
                // as 6.
                MessageBox.Show(string.Format("انتقال {0} انجام شد.\r\n\r\nجدید: {1:N0}\r\nقبلاً موجود: {2:N0}\r\nردیف: {3:N0}\r\nکاردکس SanadKala: {4:N0}\r\nسند حسابداری: {5:N0}\r\nردیف سند: {6:N0}\r\n\r\nشماره‌های جدید مقصد: {7}",
                    title, result.InsertedCount, result.AlreadyExistingCount, result.InsertedDetailRowCount + result.InsertedSecondDetailRowCount, result.InsertedSanadKalaRowCount,
                    result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbers), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The operation list for the same item is reloaded only after a successful
                // transfer.
                LoadInventoryOperationData(item);
            }
            catch (Exception ex)
            {
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در انتقال " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }
    }
}
