/*
 * Decides which transfer item on the main form can be loaded, and loads source and destination
 * data side by side for the four accounting items. UpdateWorkSelectionState works out from the
 * connection flags and the selected item key which combos and the load button are enabled, and
 * what status prompt to show. btnLoadData_Click sends the selected key to a matching loader. Each
 * loader here follows one pattern: check preconditions, set a wait cursor and disable the buttons,
 * call a service with both profiles, and store both lists. It then resets selection and search,
 * rebuilds the grids, and re-runs UpdateWorkSelectionState and UpdateTransferButton in its finally
 * block.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Recomputes control enablement and the status prompt from current state. The loaders call
        /// it in their finally blocks, so the disabled buttons are turned back on only if the state
        /// still allows it.
        /// </summary>
        private void UpdateWorkSelectionState()
        {
            // Work is possible only when both connections are valid and do not point at the same
            // database. If any of these fails, every later control stays disabled.
            bool ready = sourceConnectionIsValid && destinationConnectionIsValid && !IsSameDatabase();
            // A selected entry of any other type, or no selection, gives null here. Every flag
            // below then treats null as not active.
            TransferSelectionItemDefinition item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            // Accounting keys are matched by name, and the match ignores case, so "fin.coding"
            // counts as well. FIN.SUBDETAIL is one of these four, but it also needs a detail
            // group; see subRequiresGroup.
            bool implementedItem = item != null
                && (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase));
            // All eight inventory keys are listed here. Loading them is split in btnLoadData_Click
            // between dedicated receipt and issue loaders and the general operation and master
            // loaders.
            bool inventoryActive = item != null
                && (string.Equals(item.Key, "INV.GROUP", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.KALA", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.WAREHOUSE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.TRANSFER", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.ADJUST", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "INV.ASSEMBLYCUT", StringComparison.OrdinalIgnoreCase));
            // Sales keys cover three master entries (SERVICE, ELEMENT, BRANCH) and two document
            // entries (FACTOR, RETURN). In btnLoadData_Click they are loaded through
            // IsSalesOperationItem and IsSalesMasterItem.
            bool salesActive = item != null
                && (string.Equals(item.Key, "SALE.SERVICE", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "SALE.ELEMENT", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "SALE.BRANCH", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "SALE.FACTOR", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(item.Key, "SALE.RETURN", StringComparison.OrdinalIgnoreCase));
            // The remaining modules are recognised through paired master and operation predicates.
            // A key counts as active if either one of the pair accepts it.
            bool treasuryActive = IsTreasuryMasterItem(item) || IsTreasuryOperationItem(item);
            bool fixedAssetActive = IsFixedAssetMasterItem(item) || IsFixedAssetOperationItem(item);
            bool payrollActive = IsPayrollMasterItem(item) || IsPayrollOperationItem(item);
            bool productionActive = IsProductionMasterItem(item) || IsProductionOperationItem(item);
            bool foreignPurchaseActive = IsForeignPurchaseMasterItem(item) || IsForeignPurchaseOperationItem(item);
            // An item outside every group above leaves the load button disabled and gets the
            // not-yet-enabled message further down.
            bool active = implementedItem || inventoryActive || salesActive || treasuryActive || fixedAssetActive || payrollActive || productionActive || foreignPurchaseActive;
            // Only FIN.SUBDETAIL needs a second choice. Its load is scoped to one detail group, so
            // a DetailGroupItem must be selected in cmbDetailGroup.
            bool subRequiresGroup = item != null && string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase);
            bool groupReady = !subRequiresGroup || cmbDetailGroup.SelectedItem is DetailGroupItem;

            // The information combo also needs a chosen subsystem and at least one entry. An empty
            // item list keeps it disabled even when both connections are ready.
            cmbSubsystem.Enabled = ready;
            cmbInformation.Enabled = ready && cmbSubsystem.SelectedItem != null && cmbInformation.Items.Count > 0;
            // Example: both connections valid, FIN.SUBDETAIL selected, no detail group selected.
            // Then ready and active are true but groupReady is false, so the button stays
            // disabled.
            btnLoadData.Enabled = ready && active && groupReady;

            // The first failing precondition decides the prompt. After that, each module's
            // operation item is tested before its master item. Every active key except
            // FIN.MANUALSANAD is matched by some branch below, so the final else is reached only
            // for the manual document item.
            if (!ready)
                lblWorkStatus.Text = "ابتدا مبدأ و مقصد را کامل انتخاب کنید.";
            else if (cmbSubsystem.SelectedItem == null)
                lblWorkStatus.Text = "یک زیرسیستم انتخاب کنید.";
            else if (item == null)
                lblWorkStatus.Text = "نوع اطلاعات را انتخاب کنید.";
            else if (!active)
                lblWorkStatus.Text = "این مورد هنوز فعال نشده است. حسابداری مالی، خزانه\u200Cداری، انبارداری، فروش، اموال، حقوق، تولید و صنعتی و خرید خارجی عملیاتی شده\u200Cاند.";
            else if (subRequiresGroup && !groupReady)
                lblWorkStatus.Text = "گروه تفصیلی موردنظر را انتخاب کنید.";
            else if (IsForeignPurchaseOperationItem(item))
                lblWorkStatus.Text = "عملیات خرید خارجی همراه پروفرما، سفارش، محموله/کالا و سند حسابداری در صورت وجود کنترل می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsForeignPurchaseMasterItem(item))
                lblWorkStatus.Text = "اطلاعات پایه خرید خارجی با ساختار واقعی هزینه، روش پرداخت و حمل مقایسه می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsProductionOperationItem(item))
                lblWorkStatus.Text = "عملیات تولید همراه مواد/محصول/ضایعات، سند کالا و سند حسابداری کنترل می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsProductionMasterItem(item))
                lblWorkStatus.Text = "اطلاعات پایه تولید با GUID و وابستگی\u200Cهای واقعی کالا/انبار/مرکز/خدمت مقایسه می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsPayrollOperationItem(item))
                lblWorkStatus.Text = "عملیات حقوق همراه پرسنل، جزئیات و سند حسابداری کنترل می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsPayrollMasterItem(item))
                lblWorkStatus.Text = "اطلاعات پایه حقوق با GUID و وابستگی\u200Cهای واقعی مقایسه می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsFixedAssetOperationItem(item))
                lblWorkStatus.Text = "عملیات اموال همراه Detail، دارایی\u200Cهای وابسته و سند حسابداری کنترل می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (IsFixedAssetMasterItem(item))
                lblWorkStatus.Text = "اطلاعات پایه اموال با GUID و وابستگی\u200Cهای واقعی مقایسه می\u200Cشود. «نمایش اطلاعات» را بزنید.";
            else if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "برای مشاهده tblCoding مبدأ و مقصد، «نمایش اطلاعات» را بزنید.";
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "برای مشاهده tblDetailGroup مبدأ و مقصد، «نمایش اطلاعات» را بزنید.";
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "گروه تفصیلی را انتخاب کنید و برای مشاهده tblSubDetailGroup و اطلاعات مرتبط، «نمایش اطلاعات» را بزنید.";
            else if (string.Equals(item.Key, "INV.GROUP", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "گروه کالاها همراه تنظیمات و خصوصیات متصل به گروه مقایسه می\u200Cشوند. «نمایش اطلاعات» را بزنید.";
            else if (string.Equals(item.Key, "INV.KALA", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "کالاها همراه گروه، واحدهای فرعی، بارکد، خصوصیات و اطلاعات برند/مدل/کشور/تنوع کنترل می\u200Cشوند.";
            else if (string.Equals(item.Key, "INV.WAREHOUSE", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "انبارها همراه گروه انبار و ارجاعات حساب/تفصیل/پیمانکار کنترل می\u200Cشوند.";
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "رسیدهای انبار مبدأ نمایش داده می\u200Cشوند. هویت با GReceiptStockID کنترل می\u200Cشود و شماره رسید در مقصد از نو تولید خواهد شد.";
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "فقط حواله\u200Cهای غیر فروش نمایش داده می\u200Cشوند (OrderKindCode <> 1). هویت با GOrderStockID کنترل و شماره حواله در مقصد از نو تولید می\u200Cشود.";
            else if (string.Equals(item.Key, "INV.TRANSFER", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "انتقال بین انبارها با GTransferID کنترل می\u200Cشود؛ GTransferRequestID در مقصد عمداً NULL خواهد شد.";
            else if (string.Equals(item.Key, "INV.ADJUST", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "تعدیل موجودی افزایشی/کاهشی با GStockInventoryBalancingID و OperKind=136 منتقل می\u200Cشود.";
            else if (string.Equals(item.Key, "INV.ASSEMBLYCUT", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "مونتاژ و برش با KalaAssembly و ردیف\u200Cهای مصرف/محصول، SanadKala با OperKind=140 و وابستگی\u200Cها منتقل می\u200Cشود.";
            else if (string.Equals(item.Key, "SALE.SERVICE", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "خدمات همراه گروه خدمت، زنجیره والد و وابستگی\u200Cهای حساب/تفصیل کنترل و منتقل می\u200Cشوند.";
            else if (string.Equals(item.Key, "SALE.ELEMENT", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "عوامل فروش با GSaleElementsID و وابستگی\u200Cهای حسابداری مقایسه و همگام می\u200Cشوند.";
            else if (string.Equals(item.Key, "SALE.BRANCH", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "شعب فروش با GBranchId و تفصیل وابسته مقایسه و همگام می\u200Cشوند.";
            else if (string.Equals(item.Key, "SALE.FACTOR", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "فاکتور فروش بدون سند حسابداری و حواله مبدأ منتقل می\u200Cشود؛ شماره مقصد جدید و وضعیت یادداشت ثبت می\u200Cشود تا در باتیز مقصد باز و Save شود.";
            else if (string.Equals(item.Key, "SALE.RETURN", StringComparison.OrdinalIgnoreCase))
                lblWorkStatus.Text = "برگشت از فروش بدون سند حسابداری و رسید انبار مبدأ منتقل می\u200Cشود؛ سریال\u200Cها و وابستگی\u200Cهای پایه حفظ می\u200Cشوند و عملیات مقصد با Save ساخته می\u200Cشود.";
            else if (IsTreasuryMasterItem(item))
                lblWorkStatus.Text = "اطلاعات پایه خزانه\u200Cداری با GUID اصلی و وابستگی\u200Cهای حساب/تفصیل کنترل و منتقل می\u200Cشوند.";
            else if (IsTreasuryOperationItem(item))
                lblWorkStatus.Text = "عملیات خزانه\u200Cداری منتخب کامل منتقل می\u200Cشود: Master، جزئیات، چک\u200Cهای مرتبط و سند حسابداری در صورت وجود.";
            else
                lblWorkStatus.Text = "فقط اسناد حسابداری دستی با OperKind = 110 نمایش داده می\u200Cشوند. برای مشاهده اسناد «نمایش اطلاعات» را بزنید.";
        }

        /// <summary>
        /// Sends the selected item to its loader. Nothing happens when no item is selected or when
        /// the key matches no branch.
        /// </summary>
        private void btnLoadData_Click(object sender, EventArgs e)
        {
            TransferSelectionItemDefinition item = cmbInformation.SelectedItem as TransferSelectionItemDefinition;

            // A null item can reach this point, for example if the combo is cleared after the
            // button state was last computed.
            if (item == null)
                return;

            // Order matters where predicates could overlap. Operation checks come before master
            // checks in each module, and INV.RECEIPT and INV.ISSUE get their own loaders before
            // the remaining inventory operations are tested.
            if (string.Equals(item.Key, "FIN.CODING", StringComparison.OrdinalIgnoreCase))
                LoadCodingData();
            else if (string.Equals(item.Key, "FIN.DETAILGROUP", StringComparison.OrdinalIgnoreCase))
                LoadDetailGroupData();
            else if (string.Equals(item.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase))
                LoadSubDetailData();
            else if (string.Equals(item.Key, "FIN.MANUALSANAD", StringComparison.OrdinalIgnoreCase))
                LoadManualDocumentData();
            else if (IsTreasuryOperationItem(item))
                LoadTreasuryOperationData(item);
            else if (IsTreasuryMasterItem(item))
                LoadTreasuryMasterData(item);
            else if (IsFixedAssetOperationItem(item))
                LoadFixedAssetOperationData(item);
            else if (IsFixedAssetMasterItem(item))
                LoadFixedAssetMasterData(item);
            else if (IsForeignPurchaseOperationItem(item))
                LoadForeignPurchaseOperationData(item);
            else if (IsForeignPurchaseMasterItem(item))
                LoadForeignPurchaseMasterData(item);
            else if (IsProductionOperationItem(item))
                LoadProductionOperationData(item);
            else if (IsProductionMasterItem(item))
                LoadProductionMasterData(item);
            else if (IsPayrollOperationItem(item))
                LoadPayrollOperationData(item);
            else if (IsPayrollMasterItem(item))
                LoadPayrollMasterData(item);
            else if (string.Equals(item.Key, "INV.RECEIPT", StringComparison.OrdinalIgnoreCase))
                LoadInventoryReceiptData();
            else if (string.Equals(item.Key, "INV.ISSUE", StringComparison.OrdinalIgnoreCase))
                LoadInventoryIssueData();
            else if (IsRemainingInventoryOperationItem(item))
                LoadInventoryOperationData(item);
            else if (IsInventoryMasterItem(item))
                LoadInventoryData(item);
            else if (IsSalesOperationItem(item))
                LoadSalesOperationData(item);
            else if (IsSalesMasterItem(item))
                LoadSalesMasterData(item);
        }

        /// <summary>
        /// Loads the accounting coding of both databases for comparison and replaces whatever the
        /// grids showed before.
        /// </summary>
        private void LoadCodingData()
        {
            // The same checks as in UpdateWorkSelectionState are repeated here, because state can
            // change between enabling the button and clicking it.
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show(
                    "مبدأ و مقصد معتبر و متفاوت انتخاب نشده\u200Cاند.",
                    "نمایش اطلاعات",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // This early return skips the finally block below. The buttons were never disabled
                // on this path, so nothing needs restoring.
                return;
            }

            // The cursor in place before the load is kept so the finally block can put it back on
            // both success and failure.
            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Both action buttons are disabled while the load runs. Only the calls in the finally
            // block turn them back on, based on the new state.
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;

            lblWorkStatus.Text = "در حال خواندن کدینگ حسابداری مبدأ و مقصد...";
            // Lets the form repaint the status text and cursor before the blocking service call,
            // which runs on the UI thread.
            Application.DoEvents();

            try
            {
                // Both profiles are built from the current selections at call time, so the
                // comparison reflects whatever source and destination are chosen now.
                CodingComparisonResult result = codingTransferService.LoadComparison(
                    BuildSourceProfile(),
                    BuildDestinationProfile());

                // The lists are stored in fields before the grids are filled. The fill and summary
                // calls below take no arguments and run after this assignment.
                sourceCodingItems = result.SourceItems;
                destinationCodingItems = result.DestinationItems;
                // Ids checked in an earlier load are dropped, and both search boxes are emptied,
                // so no stale selection or filter is applied to the new rows.
                selectedCodingIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                // Columns are configured before rows are filled, because the same two grids are
                // shared by every item type.
                ConfigureCodingGridColumns();
                FillSourceCodingGrid();
                FillDestinationCodingGrid();
                UpdateCodingSummary();

                // With no company selected, the group titles still get the fixed prefix followed
                // by an empty string.
                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - کدینگ حسابداری - "
                    + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - کدینگ حسابداری - "
                    + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);

                lblWorkStatus.Text = "کدینگ مبدأ و مقصد بارگذاری شد. کدهای موردنظر را در جدول مبدأ تیک بزنید.";
                // The record counts use the N0 format. For example, 1234 source rows and 56
                // destination rows log as 1,234 and 56.
                AppendLog(string.Format(
                    "کدینگ حسابداری بارگذاری شد: مبدأ {0:N0} رکورد / مقصد {1:N0} رکورد.",
                    sourceCodingItems.Count,
                    destinationCodingItems.Count));
            }
            catch (Exception ex)
            {
                // On failure, the focused data is cleared instead of being left partly updated.
                // The error message is written to the log and shown in a dialog.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن کدینگ با خطا متوقف شد.";
                AppendLog("خطا در خواندن کدینگ: " + ex.Message);
                MessageBox.Show(
                    ex.Message,
                    "کدینگ حسابداری",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after both success and failure. It restores the cursor and then recomputes
                // the button states that were forced off above.
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Loads the detail groups of both databases in the same steps as the coding load, but
        /// through the accounting master data service and the detail group grid helpers.
        /// </summary>
        private void LoadDetailGroupData()
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show(
                    "مبدأ و مقصد معتبر و متفاوت انتخاب نشده\u200Cاند.",
                    "نمایش اطلاعات",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;

            lblWorkStatus.Text = "در حال خواندن گروه\u200Cهای تفصیلی مبدأ و مقصد...";
            Application.DoEvents();

            try
            {
                DetailGroupComparisonResult result = accountingMasterDataService.LoadDetailGroups(
                    BuildSourceProfile(),
                    BuildDestinationProfile());

                // The fields are set first for the parameterless fill and summary calls. Old
                // checked ids are cleared so they do not carry over into the new list.
                sourceDetailGroupItems = result.SourceItems;
                destinationDetailGroupItems = result.DestinationItems;
                selectedDetailGroupIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                ConfigureDetailGroupGridColumns();
                FillSourceDetailGroupGrid();
                FillDestinationDetailGroupGrid();
                UpdateDetailGroupSummary();

                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - گروه\u200Cهای تفصیلی (tblDetailGroup) - "
                    + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - گروه\u200Cهای تفصیلی (tblDetailGroup) - "
                    + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);

                lblWorkStatus.Text = "گروه\u200Cهای تفصیلی بارگذاری شدند. گروه\u200Cهای قابل انتقال را می\u200Cتوانید در جدول مبدأ انتخاب کنید.";
                AppendLog(string.Format(
                    "گروه\u200Cهای تفصیلی بارگذاری شد: مبدأ {0:N0} رکورد / مقصد {1:N0} رکورد.",
                    sourceDetailGroupItems.Count,
                    destinationDetailGroupItems.Count));
            }
            catch (Exception ex)
            {
                // The failure path matches the coding load: clear the focused data, set the
                // status, log, and show the error.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن گروه\u200Cهای تفصیلی با خطا متوقف شد.";
                AppendLog("خطا در خواندن گروه\u200Cهای تفصیلی: " + ex.Message);
                MessageBox.Show(
                    ex.Message,
                    "گروه\u200Cهای تفصیلی",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Recomputes the button states from scratch so the buttons disabled at the start
                // are enabled again when allowed.
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Loads the members of one detail group in both databases. The scope comes from the
        /// GDetailId of the group selected in cmbDetailGroup.
        /// </summary>
        private void LoadSubDetailData()
        {
            // Here the precondition is only the group selection. The connection check at the top
            // of the other loaders is not repeated.
            DetailGroupItem selectedGroup = cmbDetailGroup.SelectedItem as DetailGroupItem;

            if (selectedGroup == null)
            {
                MessageBox.Show(
                    "گروه تفصیلی موردنظر را انتخاب کنید.",
                    "نمایش اطلاعات",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // This return happens before the buttons are disabled, so no finally block is
                // needed to restore them.
                return;
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;

            lblWorkStatus.Text = "در حال خواندن تفصیلی\u200Cهای گروه «"
                + selectedGroup.DetailName + "» و اطلاعات مرتبط...";
            Application.DoEvents();

            try
            {
                // The group's GDetailId is passed as the filter, so only members of that group are
                // read on both sides.
                SubDetailComparisonResult result = accountingMasterDataService.LoadSubDetails(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    selectedGroup.GDetailId);

                // Both member lists are stored, and previously checked member ids are dropped,
                // before the grids are rebuilt.
                sourceSubDetailItems = result.SourceItems;
                destinationSubDetailItems = result.DestinationItems;
                selectedSubDetailIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                ConfigureSubDetailGridColumns();
                FillSourceSubDetailGrid();
                FillDestinationSubDetailGrid();
                UpdateSubDetailSummary();

                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                // The titles name the selected group, so the grids show which group they belong
                // to.
                grpSourceData.Text = "مبدأ - " + selectedGroup.DetailName
                    + " (tblSubDetailGroup + مرتبط) - "
                    + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - " + selectedGroup.DetailName
                    + " (tblSubDetailGroup + مرتبط) - "
                    + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);

                // When the destination has no group with the same GDetailID, the source members
                // are still shown. The status explains that transfer is blocked until the group
                // exists in the destination.
                if (result.DestinationGroup == null)
                    lblWorkStatus.Text = "این گروه تفصیلی در مقصد با همان GDetailID وجود ندارد؛ اعضای مبدأ نمایش داده شده\u200Cاند ولی انتقال تا ایجاد/انتقال گروه مجاز نیست.";
                else
                    lblWorkStatus.Text = "تفصیلی\u200Cهای گروه «" + selectedGroup.DetailName + "» بارگذاری شدند؛ اطلاعات مرتبط بر اساس نوع گروه نیز در ستون\u200Cهای انتهایی نمایش داده می\u200Cشود.";

                AppendLog(string.Format(
                    "تفصیلی\u200Cهای گروه {0} بارگذاری شد: مبدأ {1:N0} رکورد / مقصد {2:N0} رکورد.",
                    selectedGroup.DetailName,
                    sourceSubDetailItems.Count,
                    destinationSubDetailItems.Count));
            }
            catch (Exception ex)
            {
                // The failure path matches the other loaders: clear the focused data, set the
                // status, log, and show the error.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن تفصیلی\u200Cهای گروه با خطا متوقف شد.";
                AppendLog("خطا در خواندن تفصیلی\u200Cها: " + ex.Message);
                MessageBox.Show(
                    ex.Message,
                    "تفصیلی\u200Cهای گروه",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Restores the cursor and recomputes the button states after both success and
                // failure.
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Loads the manual accounting documents of both databases for the chosen financial years.
        /// The status texts describe these as documents with OperKind 110.
        /// </summary>
        private void LoadManualDocumentData()
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase())
            {
                MessageBox.Show(
                    "مبدأ و مقصد معتبر و متفاوت انتخاب نشده\u200Cاند.",
                    "نمایش اطلاعات",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            // Each side has its own financial year, so the two sides can compare different years.
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;

            // Both years must be selected. This second check also returns before anything is
            // disabled.
            if (sourceYear == null || destinationYear == null)
            {
                MessageBox.Show(
                    "سال مالی مبدأ و مقصد را انتخاب کنید.",
                    "نمایش اطلاعات",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                return;
            }

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnLoadData.Enabled = false;
            btnTransferSelected.Enabled = false;

            lblWorkStatus.Text = "در حال خواندن اسناد حسابداری دستی (OperKind = 110)...";
            Application.DoEvents();

            try
            {
                // Each year's FinancialYear value is passed next to its own profile: the source
                // year with the source side, the destination year with the destination side.
                ManualDocumentComparisonResult result = manualDocumentService.LoadComparison(
                    BuildSourceProfile(),
                    BuildDestinationProfile(),
                    sourceYear.FinancialYear,
                    destinationYear.FinancialYear);

                // The lists are stored and the old document selection is cleared before the grids
                // and summary are rebuilt from these fields.
                sourceManualDocumentItems = result.SourceItems;
                destinationManualDocumentItems = result.DestinationItems;
                selectedManualDocumentIds.Clear();
                txtSourceSearch.Text = string.Empty;
                txtDestinationSearch.Text = string.Empty;

                ConfigureManualDocumentGridColumns();
                FillSourceManualDocumentGrid();
                FillDestinationManualDocumentGrid();
                UpdateManualDocumentSummary();

                TorrevanCompanyOption sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
                TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
                grpSourceData.Text = "مبدأ - اسناد دستی (OperKind=110) - "
                    + (sourceCompany == null ? string.Empty : sourceCompany.DisplayText);
                grpDestinationData.Text = "مقصد - اسناد دستی (OperKind=110) - "
                    + (destinationCompany == null ? string.Empty : destinationCompany.DisplayText);

                lblWorkStatus.Text = "اسناد دستی بارگذاری شدند. سندهایی که GUID آن\u200Cها در مقصد نیست قابل انتخاب و انتقال هستند.";
                AppendLog(string.Format(
                    "اسناد دستی بارگذاری شد: مبدأ {0:N0} سند / مقصد {1:N0} سند.",
                    sourceManualDocumentItems.Count,
                    destinationManualDocumentItems.Count));
            }
            catch (Exception ex)
            {
                // The failure path matches the other loaders: clear the focused data, set the
                // status, log, and show the error.
                ClearFocusedData();
                lblWorkStatus.Text = "خواندن اسناد دستی با خطا متوقف شد.";
                AppendLog("خطا در خواندن اسناد دستی: " + ex.Message);
                MessageBox.Show(
                    ex.Message,
                    "اسناد حسابداری دستی",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                // Restores the cursor and recomputes the button states after both success and
                // failure.
                Cursor.Current = previousCursor;
                UpdateWorkSelectionState();
                UpdateTransferButton();
            }
        }

        /// <summary>
        /// Accepts only the three inventory master keys, ignoring case. A null item returns false,
        /// which lets btnLoadData_Click go on to the sales checks.
        /// </summary>
        private static bool IsInventoryMasterItem(TransferSelectionItemDefinition item)
        {
            if (item == null)
                return false;

            return string.Equals(item.Key, "INV.GROUP", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "INV.KALA", StringComparison.OrdinalIgnoreCase)
                || string.Equals(item.Key, "INV.WAREHOUSE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a key to its inventory master kind. INV.GROUP, a null item, and any other key, such
        /// as INV.RECEIPT, all fall through to KalaGroup.
        /// </summary>
        private static InventoryMasterKind GetInventoryKind(TransferSelectionItemDefinition item)
        {
            if (item != null && string.Equals(item.Key, "INV.KALA", StringComparison.OrdinalIgnoreCase))
                return InventoryMasterKind.Kala;

            if (item != null && string.Equals(item.Key, "INV.WAREHOUSE", StringComparison.OrdinalIgnoreCase))
                return InventoryMasterKind.Warehouse;

            // KalaGroup is the default, so callers should pass only keys accepted by
            // IsInventoryMasterItem if they want a meaningful kind.
            return InventoryMasterKind.KalaGroup;
        }

        /// <summary>
        /// Returns the display title for a kind. Any kind other than Kala or Warehouse gets the
        /// group title.
        /// </summary>
        private static string GetInventoryTitle(InventoryMasterKind kind)
        {
            if (kind == InventoryMasterKind.Kala)
                return "کالاها";

            if (kind == InventoryMasterKind.Warehouse)
                return "انبارها";

            return "گروه کالاها";
        }

        /// <summary>
        /// Returns the table name shown for a kind. Kala gives tblKala, Warehouse gives tblInv, and
        /// every other kind gives KalaGroup.
        /// </summary>
        private static string GetInventoryTableTitle(InventoryMasterKind kind)
        {
            if (kind == InventoryMasterKind.Kala)
                return "tblKala";

            if (kind == InventoryMasterKind.Warehouse)
                return "tblInv";

            return "KalaGroup";
        }

    }
}
