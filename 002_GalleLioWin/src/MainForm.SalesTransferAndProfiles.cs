/*
 * Runs the sales transfer flows and the connection-profile handling for the main form. Both
 * transfer methods follow the same steps. They read the selection sets and combo boxes, ask for
 * confirmation with No as the default, and disable the transfer controls under a wait cursor. They
 * then call a service with the source and destination profiles, log the counts and reload the
 * data. In finally they restore the cursor and re-enable the controls. Saved profiles are loaded
 * into loadedProfiles, applied to the server controls and written back on closing. Static helpers
 * map keys starting with TR. to treasury kinds and titles.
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
        /// Confirms and transfers the selected sales master records for the kind taken from the
        /// item. currentSalesMasterKind is set before the title and the service call, so the title,
        /// the dependency note and the transfer all use that kind. The destination company supplies
        /// both its CompanyId and its GlobalCompanyId.
        /// </summary>
        private void TransferSelectedSalesMaster(TransferSelectionItemDefinition item)
        {
            // With no selection the method returns before any dialog or service call.
            if (selectedSalesMasterIds.Count == 0) return;
            // A missing destination company is reported with a warning. No kind is set and nothing
            // else happens.
            var destination = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (destination == null) { MessageBox.Show("شرکت مقصد انتخاب نشده است.", "فروش", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
            currentSalesMasterKind = GetSalesMasterKind(item);
            var title = GetSalesMasterTitle(currentSalesMasterKind);
            // The insert and update counts in the confirmation come only from the loaded
            // comparison status. Selected records marked as anything other than ReadyToTransfer or
            // ExistsDifferent count toward the selected total but toward neither of these. For example,
            // 10 selected records with 4 ReadyToTransfer and 3 ExistsDifferent show 10 / 4 / 3.
            var inserted = sourceSalesMasterItems.Count(x => selectedSalesMasterIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer);
            var updated = sourceSalesMasterItems.Count(x => selectedSalesMasterIds.Contains(x.GlobalId) && x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent);
            // The dependency note depends on the kind: Service and SaleElement each have their own
            // text, and every other kind shares the third.
            var dependencies = currentSalesMasterKind == SalesMasterKind.Service ? "گروه خدمت و زنجیره والد آن، حساب‌ها و تفصیل‌های وابسته نیز کنترل می‌شوند." : currentSalesMasterKind == SalesMasterKind.SaleElement ? "حساب و تفصیل‌های عامل فروش نیز کنترل می‌شوند." : "تفصیل متصل به شعبه نیز کنترل می‌شود.";
            // Button2 makes No the default, so pressing Enter cancels. Any answer other than Yes
            // returns before the cursor or the controls change.
            if (MessageBox.Show($"انتقال / همگام‌سازی {title}\r\n\r\nانتخاب‌شده: {selectedSalesMasterIds.Count:N0}\r\nدرج: {inserted:N0}\r\nبه‌روزرسانی: {updated:N0}\r\n\r\n{dependencies}\r\nهیچ DELETE انجام نمی‌شود. ادامه می‌دهید؟", "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // The old cursor is kept so that finally can restore it. Transfer controls stay
            // disabled while the blocking call runs.
            var oldCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false);
            // DoEvents lets the new status text paint before the service call blocks the UI
            // thread.
            lblWorkStatus.Text = "در حال انتقال " + title + "..."; Application.DoEvents();
            try
            {
                var result = salesMasterDataService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentSalesMasterKind, selectedSalesMasterIds, destination.CompanyId, destination.GlobalCompanyId);
                // Five counters from the result go to the log. The success dialog that follows
                // shows no counts.
                AppendLog($"{title}: درج {result.InsertedCount:N0} / بروزرسانی {result.UpdatedCount:N0} / یکسان {result.ExistingSameCount:N0} / وابستگی درج {result.DependencyInsertedCount:N0} / وابستگی بروزرسانی {result.DependencyUpdatedCount:N0}.");
                MessageBox.Show("انتقال " + title + " با موفقیت انجام شد.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The same item's data is reloaded only after success. After a failure the grids
                // keep what they showed before.
                LoadSalesMasterData(item);
            }
            catch (Exception ex)
            {
                // Any exception from the service or the reload ends here. The status label, the
                // log and the error dialog all show only ex.Message.
                lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد.";
                AppendLog("خطا در انتقال " + title + ": " + ex.Message);
                MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { Cursor.Current = oldCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// Confirms and transfers selected sales operations. This needs the source year, the
        /// destination year and the destination company, and it warns if any of the three is
        /// missing.
        /// </summary>
        private void TransferSelectedSalesOperation(TransferSelectionItemDefinition item)
        {
            if (selectedSalesOperationIds.Count == 0) return;
            var sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption; var destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption; var destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            if (sourceYear == null || destinationYear == null || destinationCompany == null) { MessageBox.Show("سال مالی و شرکت مقصد کامل انتخاب نشده است.", "فروش", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
            currentSalesOperationKind = GetSalesOperationKind(item); var title = GetSalesOperationTitle(currentSalesOperationKind);
            // The confirmation figures come only from loaded source items whose OperationId is
            // selected. The full selectedSalesOperationIds set is still what goes to the service.
            var selected = sourceSalesOperationItems.Where(x => selectedSalesOperationIds.Contains(x.OperationId)).ToList();
            // If any selected operation has a sale serial, the serial sentence drops its
            // conditional phrase. Otherwise the phrase is appended.
            var hasSaleSerial = selected.Any(x => x.HasSaleSerial);
            // SaleFactor gets one warehouse note and every other operation kind gets the other.
            var warehouseImpact = currentSalesOperationKind == SalesOperationKind.SaleFactor ? "حواله انبار، کاردکس و سند حسابداری مبدأ منتقل نمی‌شوند." : "رسید انبار، کاردکس و سند حسابداری مبدأ منتقل نمی‌شوند.";
            // The row figure is the sum of ItemCount over the selected operations. For example,
            // three operations with 2, 5 and 1 items show 3 selected and 8 rows.
            var message = $"انتقال {title}\r\n\r\nانتخاب‌شده: {selected.Count:N0}\r\nردیف کالا/خدمت: {selected.Sum(x => x.ItemCount):N0}\r\n\r\nGUID عملیات و ردیف‌ها حفظ می‌شود و شماره جدید مقصد تولید می‌شود.\r\n{warehouseImpact}\r\nرکورد در مقصد با وضعیت «یادداشت» ثبت می‌شود تا در خود باتیز مقصد باز، اصلاح و Save شود؛ خروجی‌های عملیاتی با تنظیمات مقصد ساخته می‌شوند.\r\nSaleSerial و وابستگی KalaSerial{(hasSaleSerial ? "" : " در صورت وجود")} و اطلاعات پایه لازم (مشتری، کالا/خدمت، انبار، شعبه، عوامل، ویزیتور، نحوه فروش/دریافت/تحویل و...) کنترل می‌شوند.\r\n\r\nادامه می‌دهید؟";
            if (MessageBox.Show(message, "تأیید انتقال " + title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            var oldCursor = Cursor.Current; Cursor.Current = Cursors.WaitCursor; SetTransferControlsEnabled(false); lblWorkStatus.Text = "در حال کنترل وابستگی‌ها و انتقال " + title + "..."; Application.DoEvents();
            try
            {
                var result = salesOperationTransferService.TransferSelected(BuildSourceProfile(), BuildDestinationProfile(), currentSalesOperationKind, selectedSalesOperationIds, sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId);
                // At most 20 new destination numbers are joined for display, and " ..." is added
                // when there are more. For example, 25 numbers show the first 20 followed by "
                // ...". With none, "-" is shown.
                var numbers = result.NewOperationNumbers.Count == 0 ? "-" : string.Join("، ", result.NewOperationNumbers.Take(20)); if (result.NewOperationNumbers.Count > 20) numbers += " ...";
                // The log gets every counter in the result, while the dialog below shows only a
                // subset plus the new numbers.
                AppendLog($"{title}: جدید {result.InsertedCount:N0} / موجود {result.AlreadyExistingCount:N0} / ردیف {result.InsertedDetailRowCount:N0} / عامل کل {result.InsertedFactorElementRowCount:N0} / عامل ردیف {result.InsertedDetailElementRowCount:N0} / ویزیتور {result.InsertedVisitorRowCount:N0} / SaleSerial {result.InsertedSaleSerialRowCount:N0} / KalaSerial {result.InsertedKalaSerialDependencyCount:N0} / وابستگی {result.DependencyCount:N0}.");
                MessageBox.Show($"انتقال {title} انجام شد.\r\n\r\nجدید: {result.InsertedCount:N0}\r\nقبلاً موجود: {result.AlreadyExistingCount:N0}\r\nردیف‌ها: {result.InsertedDetailRowCount:N0}\r\nویزیتور: {result.InsertedVisitorRowCount:N0}\r\nSaleSerial: {result.InsertedSaleSerialRowCount:N0}\r\n\r\nشماره‌های جدید مقصد: {numbers}\r\n\r\nاکنون این فاکتورها را در باتیز مقصد باز و Save کنید.", "انتقال موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
                LoadSalesOperationData(item);
            }
            catch (Exception ex) { lblWorkStatus.Text = "انتقال " + title + " با خطا متوقف شد."; AppendLog("خطا در انتقال " + title + ": " + ex.Message); MessageBox.Show(ex.Message, "خطا در انتقال " + title, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            finally { Cursor.Current = oldCursor; SetTransferControlsEnabled(true); UpdateWorkSelectionState(); UpdateTransferButton(); }
        }

        /// <summary>
        /// The same-database check comes first, so matching databases are reported even when a
        /// connection is not valid. Selection state and the transfer button are refreshed in every
        /// branch.
        /// </summary>
        private void UpdateReadyState()
        {
            var sameDatabase = IsSameDatabase();
            if (sameDatabase) lblReadyStatus.Text = "مبدأ و مقصد به یک دیتابیس اشاره می‌کنند؛ انتخاب دیگری انجام دهید.";
            else if (!sourceConnectionIsValid || !destinationConnectionIsValid) lblReadyStatus.Text = "ابتدا از «تنظیمات» اتصال را تأیید کنید و سپس شرکت و سال مالی مبدأ و مقصد را انتخاب کنید.";
            else lblReadyStatus.Text = "مبدأ و مقصد آماده‌اند. یک زیرسیستم و سپس یک نوع اطلاعات را انتخاب کنید.";
            UpdateWorkSelectionState(); UpdateTransferButton();
        }

        /// <summary>
        /// Replaces every loaded source and destination list with a new empty list rather than
        /// null, so later reads see empty collections. It then clears every selection set and
        /// resets the grids, search boxes, captions and buttons. Each control is null-checked, so a
        /// control that does not exist is skipped.
        /// </summary>
        private void ClearFocusedData()
        {
            sourceCodingItems = new List<CodingAccountItem>(); destinationCodingItems = new List<CodingAccountItem>();
            sourceDetailGroupItems = new List<DetailGroupItem>(); destinationDetailGroupItems = new List<DetailGroupItem>();
            sourceSubDetailItems = new List<SubDetailItem>(); destinationSubDetailItems = new List<SubDetailItem>();
            sourceManualDocumentItems = new List<ManualAccountingDocumentItem>(); destinationManualDocumentItems = new List<ManualAccountingDocumentItem>();
            sourceInventoryItems = new List<InventoryMasterItem>(); destinationInventoryItems = new List<InventoryMasterItem>();
            sourceInventoryReceiptItems = new List<InventoryReceiptItem>(); destinationInventoryReceiptItems = new List<InventoryReceiptItem>();
            sourceInventoryIssueItems = new List<InventoryIssueItem>(); destinationInventoryIssueItems = new List<InventoryIssueItem>();
            sourceInventoryOperationItems = new List<InventoryOperationItem>(); destinationInventoryOperationItems = new List<InventoryOperationItem>();
            sourceSalesMasterItems = new List<SalesMasterItem>(); destinationSalesMasterItems = new List<SalesMasterItem>();
            sourceSalesOperationItems = new List<SalesOperationItem>(); destinationSalesOperationItems = new List<SalesOperationItem>();

            // Fixed asset, foreign purchase, production and payroll data are reset by their own
            // helpers. Treasury selections are cleared by ClearTreasurySelections on the next
            // lines.
            ClearFixedAssetData();
            ClearForeignPurchaseData();
            ClearProductionData();
            ClearPayrollData();
            sourceTreasuryMasterItems = new List<TreasuryMasterItem>(); destinationTreasuryMasterItems = new List<TreasuryMasterItem>();
            sourceTreasuryOperationItems = new List<TreasuryOperationItem>(); destinationTreasuryOperationItems = new List<TreasuryOperationItem>();
            selectedCodingIds.Clear(); selectedDetailGroupIds.Clear(); selectedSubDetailIds.Clear(); selectedManualDocumentIds.Clear(); selectedInventoryIds.Clear(); selectedInventoryReceiptIds.Clear(); selectedInventoryIssueIds.Clear(); selectedInventoryOperationIds.Clear(); selectedSalesMasterIds.Clear(); selectedSalesOperationIds.Clear(); ClearTreasurySelections();
            if (grdSourceCoding != null) grdSourceCoding.Rows.Clear();
            if (grdDestinationCoding != null) grdDestinationCoding.Rows.Clear();
            if (txtSourceSearch != null) txtSourceSearch.Text = string.Empty; if (txtDestinationSearch != null) txtDestinationSearch.Text = string.Empty;
            if (grpSourceData != null) grpSourceData.Text = "اطلاعات مبدأ"; if (grpDestinationData != null) grpDestinationData.Text = "اطلاعات مقصد";
            // After a clear, both the transfer button and the cleanup button are disabled, and the
            // transfer caption is put back to its default text.
            if (lblCodingSummary != null) lblCodingSummary.Text = "هنوز اطلاعاتی بارگذاری نشده است."; if (btnTransferSelected != null) { btnTransferSelected.Enabled = false; btnTransferSelected.Text = "انتقال موارد انتخاب‌شده به مقصد"; } if (btnCleanupDestination != null) btnCleanupDestination.Enabled = false;
        }

        /// <summary>
        /// Loads stored profiles and uses an empty SavedConnectionProfiles when Load returns null.
        /// On any exception loadedProfiles is still set to an empty object, so later reads of
        /// loadedProfiles.Source or loadedProfiles.Destination never dereference a null container.
        /// </summary>
        private void LoadSavedConnectionProfiles()
        {
            try
            {
                loadedProfiles = profileStore.Load() ?? new SavedConnectionProfiles();
                ApplyProfile(loadedProfiles.Source, txtSourceServer, cmbSourceAuth, txtSourceUser, txtSourcePassword);
                ApplyProfile(loadedProfiles.Destination, txtDestinationServer, cmbDestinationAuth, txtDestinationUser, txtDestinationPassword);
                // The hint is logged only when at least one side had a stored profile.
                if (loadedProfiles.Source != null || loadedProfiles.Destination != null) AppendLog("تنظیمات SQL Server ذخیره‌شده بارگذاری شد. برای دریافت شرکت‌ها دکمه «تنظیمات» مبدأ/مقصد را بزنید.");
            }
            catch (Exception ex) { loadedProfiles = new SavedConnectionProfiles(); AppendLog("هشدار: بارگذاری اطلاعات اتصال ذخیره‌شده انجام نشد - " + ex.Message); }
        }

        /// <summary>
        /// A null profile leaves the controls unchanged. SqlServer mode selects index 1 and any
        /// other mode selects index 0. Null strings become empty text.
        /// </summary>
        private static void ApplyProfile(ConnectionProfile profile, TextBox server, ComboBox authentication, TextBox user, TextBox password)
        {
            if (profile == null) return;
            server.Text = profile.ServerName ?? string.Empty; authentication.SelectedIndex = profile.AuthenticationMode == SqlAuthenticationMode.SqlServer ? 1 : 0; user.Text = profile.UserName ?? string.Empty; password.Text = profile.Password ?? string.Empty;
        }

        /// <summary>
        /// The database name comes from the selected source year. With no year selected it falls
        /// back to the stored source profile's database, or to empty when there is no stored
        /// profile.
        /// </summary>
        private ConnectionProfile BuildStoredSourceProfile()
        {
            var profile = BuildSourceServerProfile(); var selectedYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            profile.DatabaseName = selectedYear != null ? selectedYear.DatabaseName : loadedProfiles.Source == null ? string.Empty : loadedProfiles.Source.DatabaseName; return profile;
        }

        /// <summary>
        /// Uses the same fallback as the source version, with the destination year and the stored
        /// destination profile.
        /// </summary>
        private ConnectionProfile BuildStoredDestinationProfile()
        {
            var profile = BuildDestinationServerProfile(); var selectedYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            profile.DatabaseName = selectedYear != null ? selectedYear.DatabaseName : loadedProfiles.Destination == null ? string.Empty : loadedProfiles.Destination.DatabaseName; return profile;
        }

        /// <summary>
        /// Does nothing while initializingConnections is set or when neither side is marked for
        /// persistence. A side that is not marked reuses its stored profile, so saving one side
        /// keeps the other. loadedProfiles is updated only after Save returns; a failure is logged,
        /// not rethrown.
        /// </summary>
        private void SaveConnectionProfilesSafe()
        {
            if (initializingConnections || (!persistSourceProfile && !persistDestinationProfile)) return;
            try
            {
                var source = persistSourceProfile ? BuildStoredSourceProfile() : loadedProfiles.Source;
                var destination = persistDestinationProfile ? BuildStoredDestinationProfile() : loadedProfiles.Destination;
                profileStore.Save(source, destination); loadedProfiles.Source = source; loadedProfiles.Destination = destination;
            }
            catch (Exception ex) { AppendLog("هشدار: ذخیره اطلاعات اتصال انجام نشد - " + ex.Message); }
        }

        /// <summary>
        /// Closing the form triggers the same guarded save, so a failure there does not stop the
        /// form from closing.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) { SaveConnectionProfilesSafe(); }

        /// <summary>
        /// Each entry is prefixed with a 24-hour HH:mm:ss timestamp. Nothing is written while
        /// txtLog is null.
        /// </summary>
        private void AppendLog(string message)
        {
            if (txtLog != null) txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + message + Environment.NewLine);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True only for the five master keys, compared case-insensitively. A null item gives
        /// false.
        /// </summary>
        private static bool IsTreasuryMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null) return false;
            return string.Equals(item.Key, "TR.CASH", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(item.Key, "TR.ACCOUNT", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(item.Key, "TR.CHECKBOOK", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(item.Key, "TR.TANKHAH", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(item.Key, "TR.CARDREADER", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any key that is not matched, and a null item, falls back to Cash. So TR.CASH and an
        /// unknown key give the same kind.
        /// </summary>
        private static TreasuryMasterKind GetTreasuryMasterKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "TR.ACCOUNT", StringComparison.OrdinalIgnoreCase)) return TreasuryMasterKind.CurrentAccount;
            if (item != null && string.Equals(item.Key, "TR.CHECKBOOK", StringComparison.OrdinalIgnoreCase)) return TreasuryMasterKind.CheckBook;
            if (item != null && string.Equals(item.Key, "TR.TANKHAH", StringComparison.OrdinalIgnoreCase)) return TreasuryMasterKind.Tankhah;
            if (item != null && string.Equals(item.Key, "TR.CARDREADER", StringComparison.OrdinalIgnoreCase)) return TreasuryMasterKind.CardReader;
            return TreasuryMasterKind.Cash;
        }

        /// <summary>
        /// Cash and any kind not listed share the last title.
        /// </summary>
        private static string GetTreasuryMasterTitle(TreasuryMasterKind kind)
        {
            if (kind == TreasuryMasterKind.CurrentAccount) return "حسابهای جاری"; if (kind == TreasuryMasterKind.CheckBook) return "دسته چک"; if (kind == TreasuryMasterKind.Tankhah) return "تنخواه دار"; if (kind == TreasuryMasterKind.CardReader) return "کارتخوان"; return "صندوق";
        }

        /// <summary>
        /// Any key that starts with TR. and is not one of the master keys counts as an operation.
        /// For example, TR.PAYMENT is an operation and TR.CASH is not.
        /// </summary>
        private static bool IsTreasuryOperationItem(TransferSelectionItemDefinition item)
        {
            return item != null && item.Key != null && item.Key.StartsWith("TR.", StringComparison.OrdinalIgnoreCase) && !IsTreasuryMasterItem(item);
        }

        /// <summary>
        /// A null item or null key becomes empty, which matches none of the keys and yields
        /// Receipt. Any unlisted TR. key also yields Receipt.
        /// </summary>
        private static TreasuryOperationKind GetTreasuryOperationKind(TransferSelectionItemDefinition item)
        {
            var key = item != null ? item.Key ?? string.Empty : string.Empty;
            if (key.Equals("TR.PAYMENT", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.Payment;
            if (key.Equals("TR.TANKHAHCOST", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.TankhahCost;
            if (key.Equals("TR.CARDSETTLEMENT", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.CardReaderSettlement;
            if (key.Equals("TR.PAIDCHECKPASS", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.PaidCheckPass;
            if (key.Equals("TR.PAIDCHECKCANCEL", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.PaidCheckCancel;
            if (key.Equals("TR.BANKTOCASH", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.BankToCash;
            if (key.Equals("TR.FUNDSTRANSFER", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.FundsTransfer;
            if (key.Equals("TR.RC.MOVE", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckMove;
            if (key.Equals("TR.RC.CASH", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckCash;
            if (key.Equals("TR.RC.TOBANK", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckToBank;
            if (key.Equals("TR.RC.PASS", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckPass;
            if (key.Equals("TR.RC.PROTESTBANK", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckProtestBank;
            if (key.Equals("TR.RC.RETURNSPENT", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckReturnSpent;
            if (key.Equals("TR.RC.PROTESTSPENT", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckProtestSpent;
            if (key.Equals("TR.RC.RETURNCUSTOMER", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.ReceivedCheckReturnCustomer;
            if (key.Equals("TR.RC.OPENING", StringComparison.OrdinalIgnoreCase)) return TreasuryOperationKind.OpeningReceivedCheck;
            return TreasuryOperationKind.Receipt;
        }

        /// <summary>
        /// Receipt and any other kind without its own case use the default title.
        /// </summary>
        private static string GetTreasuryOperationTitle(TreasuryOperationKind kind)
        {
            switch (kind)
            {
                case TreasuryOperationKind.Payment: return "برگ پرداخت وجه";
                case TreasuryOperationKind.TankhahCost: return "ثبت سند هزینه های تنخواه";
                case TreasuryOperationKind.CardReaderSettlement: return "تسویه کارتخوان";
                case TreasuryOperationKind.PaidCheckPass: return "وصول چکهای پرداختنی";
                case TreasuryOperationKind.PaidCheckCancel: return "ابطال چکهای پرداختنی";
                case TreasuryOperationKind.BankToCash: return "انتقال وجه از بانک به صندوق";
                case TreasuryOperationKind.FundsTransfer: return "انتقال وجوه";
                case TreasuryOperationKind.ReceivedCheckMove: return "جابجایی اسناد دریافتی";
                case TreasuryOperationKind.ReceivedCheckCash: return "نقد کردن چک دریافتی";
                case TreasuryOperationKind.ReceivedCheckToBank: return "واگذاری چک به بانک";
                case TreasuryOperationKind.ReceivedCheckPass: return "وصول چک در جریان";
                case TreasuryOperationKind.ReceivedCheckProtestBank: return "واخواست چک در جریان";
                case TreasuryOperationKind.ReceivedCheckReturnSpent: return "عودت چک خرج شده";
                case TreasuryOperationKind.ReceivedCheckProtestSpent: return "واخواست چک خرج شده";
                case TreasuryOperationKind.ReceivedCheckReturnCustomer: return "برگشت چک به مشتری";
                case TreasuryOperationKind.OpeningReceivedCheck: return "چکهای دریافتی اول دوره";
                default: return "دریافت وجه";
            }
        }
    }
}
