/*
 * Decides which kind of transfer the item chosen in the information list stands for, enables and
 * labels the transfer button to match, and sends a click to the matching transfer routine. The two
 * inventory routines here, for receipts and for non-sales issues, share one flow. They check the
 * year and company choices, sum the selected source rows into a confirmation prompt, and call a
 * transfer service on the UI thread. Then they log and show the result counts and reload the list.
 * Shared state is the per-category sets of selected ids, the loaded source item lists and the
 * current kind fields that UpdateTransferButton stores. A finally block re-runs
 * UpdateTransferButton after each transfer, whether it succeeds or fails, so the button follows
 * the new state.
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
        /// Recomputes the button state from the current list item and the selection sets. As a side
        /// effect it stores the operation or master kind for each category that matches, and the
        /// label text later reads those fields.
        /// </summary>
        private void UpdateTransferButton()
        {
            // The as cast gives null when nothing is chosen or the item is some other type; every
            // flag below is then false, so the button is disabled and gets the generic label.
            TransferSelectionItemDefinition selectedItem = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            bool isCoding = selectedItem != null && string.Equals(selectedItem.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase);
            bool isDetailGroup = selectedItem != null && string.Equals(selectedItem.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase);
            bool isSubDetail = selectedItem != null && string.Equals(selectedItem.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase);
            bool isManualDocument = selectedItem != null && string.Equals(selectedItem.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase);
            bool isInventoryReceipt = selectedItem != null && string.Equals(selectedItem.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase);
            bool isInventoryIssue = selectedItem != null && string.Equals(selectedItem.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase);
            bool isRemainingInventoryOperation = IsRemainingInventoryOperationItem(selectedItem);
            // Each kind field is written only when its own category matches, so a stale value from
            // an earlier choice can stay in the field. It is harmless because the label only reads
            // the field inside that category's branch.
            if (isRemainingInventoryOperation) currentInventoryOperationKind = GetInventoryOperationKind(selectedItem);
            bool isInventoryMaster = IsInventoryMasterItem(selectedItem);
            bool isSalesOperation = IsSalesOperationItem(selectedItem);
            if (isSalesOperation) currentSalesOperationKind = GetSalesOperationKind(selectedItem);
            bool isSalesMaster = IsSalesMasterItem(selectedItem);
            if (isSalesMaster) currentSalesMasterKind = GetSalesMasterKind(selectedItem);

            bool isTreasuryOperation = IsTreasuryOperationItem(selectedItem);
            if (isTreasuryOperation) currentTreasuryOperationKind = GetTreasuryOperationKind(selectedItem);
            bool isTreasuryMaster = IsTreasuryMasterItem(selectedItem);
            if (isTreasuryMaster) currentTreasuryMasterKind = GetTreasuryMasterKind(selectedItem);

            bool isFixedAssetOperation = IsFixedAssetOperationItem(selectedItem);
            if (isFixedAssetOperation) currentFixedAssetOperationKind = GetFixedAssetOperationKind(selectedItem);
            bool isFixedAssetMaster = IsFixedAssetMasterItem(selectedItem);
            if (isFixedAssetMaster) currentFixedAssetMasterKind = GetFixedAssetMasterKind(selectedItem);

            bool isPayrollOperation = IsPayrollOperationItem(selectedItem);
            if (isPayrollOperation) currentPayrollOperationKind = GetPayrollOperationKind(selectedItem);
            bool isPayrollMaster = IsPayrollMasterItem(selectedItem);
            if (isPayrollMaster) currentPayrollMasterKind = GetPayrollMasterKind(selectedItem);

            bool isProductionOperation = IsProductionOperationItem(selectedItem);
            if (isProductionOperation) currentProductionOperationKind = GetProductionOperationKind(selectedItem);
            bool isProductionMaster = IsProductionMasterItem(selectedItem);
            if (isProductionMaster) currentProductionMasterKind = GetProductionMasterKind(selectedItem);

            bool isForeignPurchaseOperation = IsForeignPurchaseOperationItem(selectedItem);
            if (isForeignPurchaseOperation) currentForeignPurchaseOperationKind = GetForeignPurchaseOperationKind(selectedItem);
            bool isForeignPurchaseMaster = IsForeignPurchaseMasterItem(selectedItem);
            if (isForeignPurchaseMaster) currentForeignPurchaseMasterKind = GetForeignPurchaseMasterKind(selectedItem);
            // A category counts only if the chosen item belongs to it and that category's own id
            // set is non-empty. For example, INV.RECEIPT with three receipt ids selected and no
            // issue ids gives true. Ids selected under any other category never enable the button.
            bool hasSelection =
                (isCoding && selectedCodingIds.Count > 0) ||
                (isDetailGroup && selectedDetailGroupIds.Count > 0) ||
                (isSubDetail && selectedSubDetailIds.Count > 0) ||
                (isManualDocument && selectedManualDocumentIds.Count > 0) ||
                (isInventoryReceipt && selectedInventoryReceiptIds.Count > 0) ||
                (isInventoryIssue && selectedInventoryIssueIds.Count > 0) ||
                (isRemainingInventoryOperation && selectedInventoryOperationIds.Count > 0) ||
                (isInventoryMaster && selectedInventoryIds.Count > 0) ||
                (isSalesOperation && selectedSalesOperationIds.Count > 0) ||
                (isSalesMaster && selectedSalesMasterIds.Count > 0) ||
                (isTreasuryOperation && selectedTreasuryOperationIds.Count > 0) ||
                (isTreasuryMaster && selectedTreasuryMasterIds.Count > 0) ||
                (isFixedAssetOperation && selectedFixedAssetOperationIds.Count > 0) ||
                (isFixedAssetMaster && selectedFixedAssetMasterIds.Count > 0) ||
                (isPayrollOperation && selectedPayrollOperationIds.Count > 0) ||
                (isPayrollMaster && selectedPayrollMasterIds.Count > 0) ||
                (isProductionOperation && selectedProductionOperationIds.Count > 0) ||
                (isProductionMaster && selectedProductionMasterIds.Count > 0) ||
                (isForeignPurchaseOperation && selectedForeignPurchaseOperationIds.Count > 0) ||
                (isForeignPurchaseMaster && selectedForeignPurchaseMasterIds.Count > 0);
            // Enabling needs both connections marked valid, the source and destination not to be
            // the same database, and a selection. If any one of these is false, the button stays
            // off.
            btnTransferSelected.Enabled = sourceConnectionIsValid && destinationConnectionIsValid && !IsSameDatabase() && hasSelection;
            // The first true flag in this chain picks the label. Production comes after foreign
            // purchase here, whereas the flags above are computed with production first; only the
            // chain order decides the text.
            if (isCoding) btnTransferSelected.Text = "انتقال / همگام‌سازی کدهای انتخاب‌شده";
            else if (isDetailGroup) btnTransferSelected.Text = "انتقال / همگام‌سازی گروه‌های انتخاب‌شده";
            else if (isSubDetail) btnTransferSelected.Text = "انتقال / همگام‌سازی تفصیلی‌های انتخاب‌شده";
            else if (isManualDocument) btnTransferSelected.Text = "انتقال اسناد دستی انتخاب‌شده";
            else if (isInventoryReceipt) btnTransferSelected.Text = "انتقال رسیدهای انبار انتخاب‌شده";
            else if (isInventoryIssue) btnTransferSelected.Text = "انتقال حواله‌های غیر فروش انتخاب‌شده";
            else if (isRemainingInventoryOperation) btnTransferSelected.Text = "انتقال " + GetInventoryOperationTitle(currentInventoryOperationKind) + " انتخاب‌شده";
            else if (isInventoryMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی اطلاعات پایه انبار انتخاب‌شده";
            else if (isSalesOperation) btnTransferSelected.Text = "انتقال " + GetSalesOperationTitle(currentSalesOperationKind) + " انتخاب‌شده";
            else if (isSalesMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetSalesMasterTitle(currentSalesMasterKind) + " انتخاب‌شده";
            else if (isTreasuryOperation) btnTransferSelected.Text = "انتقال کامل " + GetTreasuryOperationTitle(currentTreasuryOperationKind) + " انتخاب‌شده";
            else if (isTreasuryMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetTreasuryMasterTitle(currentTreasuryMasterKind) + " انتخاب‌شده";
            else if (isFixedAssetOperation) btnTransferSelected.Text = "انتقال کامل " + GetFixedAssetOperationTitle(currentFixedAssetOperationKind) + " انتخاب‌شده";
            else if (isFixedAssetMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetFixedAssetMasterTitle(currentFixedAssetMasterKind) + " انتخاب‌شده";
            else if (isPayrollOperation) btnTransferSelected.Text = "انتقال کامل " + GetPayrollOperationTitle(currentPayrollOperationKind) + " انتخاب‌شده";
            else if (isPayrollMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetPayrollMasterTitle(currentPayrollMasterKind) + " انتخاب‌شده";
            else if (isForeignPurchaseOperation) btnTransferSelected.Text = "انتقال کامل " + GetForeignPurchaseOperationTitle(currentForeignPurchaseOperationKind) + " انتخاب‌شده";
            else if (isForeignPurchaseMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetForeignPurchaseMasterTitle(currentForeignPurchaseMasterKind) + " انتخاب‌شده";
            else if (isProductionOperation) btnTransferSelected.Text = "انتقال کامل " + GetProductionOperationTitle(currentProductionOperationKind) + " انتخاب‌شده";
            else if (isProductionMaster) btnTransferSelected.Text = "انتقال / همگام‌سازی " + GetProductionMasterTitle(currentProductionMasterKind) + " انتخاب‌شده";
            else btnTransferSelected.Text = "انتقال موارد انتخاب‌شده به مقصد";
            // Batch cleanup buttons are refreshed on every recompute, so they follow the same
            // selection changes as the transfer button.
            UpdateBatchCleanupButtons();
        }

        /// <summary>
        /// Sends the click to one transfer routine, based on the chosen item. The first matching
        /// test wins, and this order differs from UpdateTransferButton: treasury through payroll
        /// are tested before the inventory keys. An item that matches no test does nothing.
        /// </summary>
        private void btnTransferSelected_Click(object sender, EventArgs e)
        {
            TransferSelectionItemDefinition selectedItem = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            if (selectedItem == null) return;
            if (string.Equals(selectedItem.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)) TransferSelectedCoding();
            else if (string.Equals(selectedItem.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)) TransferSelectedDetailGroups();
            else if (string.Equals(selectedItem.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)) TransferSelectedSubDetails();
            else if (string.Equals(selectedItem.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase)) TransferSelectedManualDocuments();
            else if (IsTreasuryOperationItem(selectedItem)) TransferSelectedTreasuryOperation(selectedItem);
            else if (IsTreasuryMasterItem(selectedItem)) TransferSelectedTreasuryMaster(selectedItem);
            else if (IsFixedAssetOperationItem(selectedItem)) TransferSelectedFixedAssetOperation(selectedItem);
            else if (IsFixedAssetMasterItem(selectedItem)) TransferSelectedFixedAssetMaster(selectedItem);
            else if (IsForeignPurchaseOperationItem(selectedItem)) TransferSelectedForeignPurchaseOperation(selectedItem);
            else if (IsForeignPurchaseMasterItem(selectedItem)) TransferSelectedForeignPurchaseMaster(selectedItem);
            else if (IsProductionOperationItem(selectedItem)) TransferSelectedProductionOperation(selectedItem);
            else if (IsProductionMasterItem(selectedItem)) TransferSelectedProductionMaster(selectedItem);
            else if (IsPayrollOperationItem(selectedItem)) TransferSelectedPayrollOperation(selectedItem);
            else if (IsPayrollMasterItem(selectedItem)) TransferSelectedPayrollMaster(selectedItem);
            else if (string.Equals(selectedItem.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)) TransferSelectedInventoryReceipts();
            else if (string.Equals(selectedItem.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)) TransferSelectedInventoryIssues();
            else if (IsRemainingInventoryOperationItem(selectedItem)) TransferSelectedInventoryOperation(selectedItem);
            else if (IsInventoryMasterItem(selectedItem)) TransferSelectedInventory(selectedItem);
            else if (IsSalesOperationItem(selectedItem)) TransferSelectedSalesOperation(selectedItem);
            else if (IsSalesMasterItem(selectedItem)) TransferSelectedSalesMaster(selectedItem);
        }

        /// <summary>
        /// Transfers the selected inventory receipts after the user confirms a summary. The steps
        /// are to check the year and company choices, build the prompt, run the service, report the
        /// counts and reload the receipt list.
        /// </summary>
        private void TransferSelectedInventoryReceipts()
        {
            // Returns quietly with no prompt when nothing is selected. UpdateTransferButton
            // normally keeps the button disabled in this case anyway.
            if (selectedInventoryReceiptIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYearOption = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYearOption = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompanyOption = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            // The source year, destination year and destination company must all be chosen; a
            // source company is not read here. If any is missing, a warning is shown and nothing
            // is changed.
            if (sourceYearOption == null || destinationYearOption == null || destinationCompanyOption == null)
            { MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "انتقال رسید انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }

            // Sums ItemCount over the loaded receipts whose GReceiptStockId is in the selection.
            // For example, two selected receipts with 4 and 7 rows give 11. A selected id that has
            // no loaded entry adds nothing to this count.
            int selectedRowCount = sourceInventoryReceiptItems.Where(x => selectedInventoryReceiptIds.Contains(x.GReceiptStockId)).Sum(x => x.ItemCount);
            // These two flags only decide whether the optional accounting and serial lines appear
            // in the prompt. They are not passed to the service.
            bool hasAccounting = sourceInventoryReceiptItems.Any(x => selectedInventoryReceiptIds.Contains(x.GReceiptStockId) && x.HasAccountingDocument);
            bool hasSerial = sourceInventoryReceiptItems.Any(x => selectedInventoryReceiptIds.Contains(x.GReceiptStockId) && x.HasSerial);
            // Placeholders {2} and {3} become empty strings when their flag is false, so the
            // prompt simply leaves out those lines.
            string message = string.Format(
                "انتقال رسید انبار\r\n\r\nرسید انتخاب‌شده: {0:N0}\r\nردیف کالا: {1:N0}\r\n\r\n" +
                "GReceiptStockID حفظ می‌شود ولی شماره رسید در مقصد از نو تولید می‌شود.{2}{3}\r\n" +
                "اطلاعات پایه لازم (کالا، انبار، حساب و تفصیل) کنترل و در صورت امکان خودکار منتقل می‌شوند.\r\n" +
                "هیچ DELETE انجام نمی‌شود و هر رسید به‌همراه وابستگی‌های عملیاتی خود در تراکنش مقصد ثبت می‌شود.\r\n\r\nادامه می‌دهید؟",
                selectedInventoryReceiptIds.Count, selectedRowCount,
                hasAccounting ? "\r\nسند حسابداری وابسته نیز با همان GUID و شماره جدید مقصد منتقل می‌شود." : string.Empty,
                hasSerial ? "\r\nاطلاعات سریال وابسته نیز منتقل می‌شود." : string.Empty);
            // Button2, No, is the default, so pressing Enter cancels. Any answer other than Yes
            // returns before the cursor or any control is touched.
            if (MessageBox.Show(message, "تأیید انتقال رسید انبار", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // The current cursor is saved for the finally block. The transfer controls and the
            // button are disabled so no second transfer can start while the service runs.
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false); btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال کنترل اطلاعات پایه و انتقال رسیدهای انبار...";
            // DoEvents lets the new status text and wait cursor paint before the service call,
            // which runs synchronously on the UI thread.
            Application.DoEvents();
            // Any exception from the service or the reporting is caught below. It is written to
            // the status label and the log and shown in an error box, and then the finally block
            // restores the cursor and controls.
            try
            {
                // The live selection set is passed whole, together with both connection profiles,
                // the source and destination financial years, and both destination company ids.
                // The result carries per-table insert counts and the new receipt numbers.
                InventoryReceiptTransferResult result = inventoryReceiptTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), selectedInventoryReceiptIds, sourceYearOption.FinancialYear, destinationYearOption.FinancialYear, destinationCompanyOption.CompanyId, destinationCompanyOption.GlobalCompanyId);
                // Shows "-" when there are no new numbers, otherwise the first 20 joined. " ..."
                // is appended when there are more, so 25 numbers show as 20 followed by " ...".
                string numbersText = result.NewReceiptNumbers.Count == 0 ? "-" : string.Join("، ", result.NewReceiptNumbers.Take(20)); if (result.NewReceiptNumbers.Count > 20) numbersText += " ...";
                AppendLog(string.Format("انتقال رسید انبار موفق: جدید {0:N0} / قبلاً موجود {1:N0} / ردیف {2:N0} / SanadKala {3:N0} / هزینه جانبی {4:N0} / تکمیلی {5:N0} / سریال {6:N0}+{7:N0} / سند حسابداری {8:N0}.", result.InsertedCount, result.AlreadyExistingCount, result.InsertedItemRowCount, result.InsertedSanadKalaRowCount, result.InsertedOtherCostRowCount, result.InsertedTakmilRowCount, result.InsertedKalaSerialRowCount, result.InsertedSerialRowCount, result.InsertedAccountingDocumentCount));
                MessageBox.Show(string.Format("انتقال رسید انبار با موفقیت انجام شد.\r\n\r\nرسید جدید: {0:N0}\r\nقبلاً موجود: {1:N0}\r\nردیف کالا: {2:N0}\r\nکاردکس SanadKala: {3:N0}\r\nهزینه جانبی: {4:N0}\r\nاطلاعات تکمیلی: {5:N0}\r\nKalaSerial: {6:N0}\r\nSerial: {7:N0}\r\nسند حسابداری: {8:N0}\r\nردیف سند حسابداری: {9:N0}\r\n\r\nشماره‌های جدید مقصد: {10}", result.InsertedCount, result.AlreadyExistingCount, result.InsertedItemRowCount, result.InsertedSanadKalaRowCount, result.InsertedOtherCostRowCount, result.InsertedTakmilRowCount, result.InsertedKalaSerialRowCount, result.InsertedSerialRowCount, result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbersText), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The receipt list is reloaded only after a successful transfer. On failure the
                // list that was already loaded stays as it was.
                LoadInventoryReceiptData();
            }
            catch (Exception ex) { lblWorkStatus.Text = "انتقال رسید انبار با خطا متوقف شد."; AppendLog("خطا در انتقال رسید انبار: " + ex.Message); MessageBox.Show(ex.Message, "خطا در انتقال رسید انبار", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Transfers the selected non-sales inventory issues with the same flow as receipts. It
        /// differs in two ways: it first builds the list of matching loaded issues, and it refuses
        /// the whole batch if any of them is a sales issue.
        /// </summary>
        private void TransferSelectedInventoryIssues()
        {
            if (selectedInventoryIssueIds.Count == 0) return;
            TorrevanFinancialYearOption sourceYearOption = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYearOption = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompanyOption = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYearOption == null || destinationYearOption == null || destinationCompanyOption == null)
            { MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "انتقال حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // Only loaded issues whose GOrderStockId is selected are kept. The prompt counts this
            // list, so a selected id with no loaded entry is left out of the count shown, although
            // the full id set still goes to the service.
            List<InventoryIssueItem> selectedSourceItems = sourceInventoryIssueItems.Where(x => selectedInventoryIssueIds.Contains(x.GOrderStockId)).ToList();
            // A single issue with OrderKindCode 1 blocks the whole batch before any prompt is
            // shown. Nothing is transferred and the selection is left unchanged.
            if (selectedSourceItems.Any(x => x.OrderKindCode == 1)) { MessageBox.Show("حواله فروش (OrderKindCode = 1) در این مسیر قابل انتقال نیست.", "انتقال حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            int selectedRowCount = selectedSourceItems.Sum(x => x.ItemCount);
            bool hasAccounting = selectedSourceItems.Any(x => x.HasAccountingDocument);
            bool hasSerial = selectedSourceItems.Any(x => x.HasSerial);
            // Collects the order kind names for the prompt. Blank names are skipped and duplicates
            // are removed, and at most 8 are kept. An empty result is shown as "-" in the format
            // call below.
            string orderTypes = string.Join("، ", selectedSourceItems.Select(x => x.OrderKindName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().Take(8));
            string message = string.Format(
                "انتقال حواله انبار غیر فروش\r\n\r\nحواله انتخاب‌شده: {0:N0}\r\nردیف کالا: {1:N0}\r\nنوع‌ها: {2}\r\n\r\n" +
                "حواله فروش (OrderKindCode = 1) در این عملیات وارد نمی‌شود.\r\nGOrderStockID حفظ می‌شود ولی شماره حواله در مقصد از نو تولید می‌شود.{3}{4}\r\n" +
                "اطلاعات پایه لازم (کالا، انبار، حساب و تفصیل) کنترل و در صورت امکان خودکار منتقل می‌شوند.\r\nTakmilDetail سطح حواله و ردیف نیز حفظ می‌شود.\r\n" +
                "هیچ DELETE انجام نمی‌شود و هر حواله همراه وابستگی‌های عملیاتی خود در تراکنش مقصد ثبت می‌شود.\r\n\r\nادامه می‌دهید؟",
                selectedSourceItems.Count, selectedRowCount, string.IsNullOrWhiteSpace(orderTypes) ? "-" : orderTypes,
                hasAccounting ? "\r\nسند حسابداری وابسته نیز با همان GUID و شماره جدید مقصد منتقل می‌شود." : string.Empty,
                hasSerial ? "\r\nگردش Serial و KalaSerial موردنیاز نیز کنترل/منتقل می‌شود." : string.Empty);
            // As with receipts, No is the default and anything but Yes cancels before any control
            // is changed.
            if (MessageBox.Show(message, "تأیید انتقال حواله انبار", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            Cursor previousCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false); btnTransferSelected.Enabled = false;
            lblWorkStatus.Text = "در حال کنترل وابستگی‌ها و انتقال حواله‌های انبار غیر فروش...";
            // DoEvents lets the status text paint before the synchronous service call blocks the
            // UI thread.
            Application.DoEvents();
            // Failures are handled as in the receipt path: a status text, a log entry and an error
            // box. The finally block then restores the cursor and recomputes the selection and
            // button state.
            try
            {
                // The unfiltered selection set is passed rather than the filtered list, together
                // with both profiles, both years and the destination company ids.
                InventoryIssueTransferResult result = inventoryIssueTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), selectedInventoryIssueIds, sourceYearOption.FinancialYear, destinationYearOption.FinancialYear, destinationCompanyOption.CompanyId, destinationCompanyOption.GlobalCompanyId);
                // Truncated as for receipts: "-" when empty, otherwise the first 20 new issue
                // numbers, with " ..." appended when there are more.
                string numbersText = result.NewOrderNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOrderNumbers.Take(20)); if (result.NewOrderNumbers.Count > 20) numbersText += " ...";
                AppendLog(string.Format("انتقال حواله غیر فروش موفق: جدید {0:N0} / قبلاً موجود {1:N0} / ردیف {2:N0} / SanadKala {3:N0} / تکمیلی Master {4:N0} / Detail {5:N0} / KalaSerial وابسته {6:N0} / Serial {7:N0} / سند حسابداری {8:N0}.", result.InsertedCount, result.AlreadyExistingCount, result.InsertedItemRowCount, result.InsertedSanadKalaRowCount, result.InsertedTakmilHeaderRowCount, result.InsertedTakmilDetailRowCount, result.InsertedKalaSerialDependencyCount, result.InsertedSerialRowCount, result.InsertedAccountingDocumentCount));
                MessageBox.Show(string.Format("انتقال حواله انبار با موفقیت انجام شد.\r\n\r\nحواله جدید: {0:N0}\r\nقبلاً موجود: {1:N0}\r\nردیف کالا: {2:N0}\r\nکاردکس SanadKala: {3:N0}\r\nTakmilDetail سطح حواله: {4:N0}\r\nTakmilDetail سطح ردیف: {5:N0}\r\nKalaSerial وابسته: {6:N0}\r\nSerial: {7:N0}\r\nسند حسابداری: {8:N0}\r\nردیف سند حسابداری: {9:N0}\r\n\r\nشماره‌های جدید مقصد: {10}", result.InsertedCount, result.AlreadyExistingCount, result.InsertedItemRowCount, result.InsertedSanadKalaRowCount, result.InsertedTakmilHeaderRowCount, result.InsertedTakmilDetailRowCount, result.InsertedKalaSerialDependencyCount, result.InsertedSerialRowCount, result.InsertedAccountingDocumentCount, result.InsertedAccountingDetailRowCount, numbersText), "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The issue list is reloaded only after success, so the next selection and the
                // button state are built from the refreshed data.
                LoadInventoryIssueData();
            }
            catch (Exception ex) { lblWorkStatus.Text = "انتقال حواله انبار با خطا متوقف شد."; AppendLog("خطا در انتقال حواله انبار: " + ex.Message); MessageBox.Show(ex.Message, "خطا در انتقال حواله انبار", MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { Cursor.Current = previousCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }
    }
}
