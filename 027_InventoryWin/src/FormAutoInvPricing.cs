/*
 * Prices the stock kardex. The user picks a fiscal year, a from and to date, a voucher kind and
 * pricing options, then AutoInvPricingBLL.CalculateInvPricing_New runs with them. The year drives
 * both date boxes: each change rewrites them to the first and last day of that Persian year. The
 * constructor clamps CGolobalValue.year into nudYear's 1300 to 1500 range before that. Each error
 * the call returns is listed as a goods code with its warehouse code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using BuyAndSale.Entity;
using DORSANEX.CommonLibrary;
using Inventory.Business;
using Inventory.Entity;

namespace InventoryWin
{
    /// <summary>
    /// (305) قيمت گذاري کاردکس: prices the kardex of the chosen year and posts its cost vouchers.
    /// </summary>
    public class FormAutoInvPricing : FormBase
    {
        private Label lblYear;
        private NumericUpDown nudYear;
        private Label lblFromDate;
        private TextBox txtFromDate;
        private Label lblToDate;
        private TextBox txtToDate;
        private Label lblSanadType;
        private ComboBox cmbSanadType;
        private CheckBox chkDeleteOldPricing;
        private CheckBox chkOrderSadere;
        private CheckBox chkSimplePricing;
        private CheckBox chkSefRad;
        private CheckBox chkOrderOK;
        private Button btnCalculate;
        private Label lblResult;
        private ListBox lstErrors;

        public FormAutoInvPricing()
        {
            InitializeComponent();
            // The clamp is needed because a NumericUpDown throws when Value is set outside
            // Minimum..Maximum. For example, a year of 1250 becomes 1300.
            nudYear.Value = Math.Max(nudYear.Minimum, Math.Min(nudYear.Maximum, CGolobalValue.year));
            // ValueChanged fires only when the value really changes. If the year is 1300, the
            // value the control already holds, no event fires, and without this call the boxes
            // would stay empty.
            SetDates();
        }

        /// <summary>
        /// The last day of the Persian year as yyyy/12/dd: 30 in a leap year, otherwise 29.
        /// </summary>
        private static string YearEndDate(int year)
        {
            // Esfand, month 12, has 30 days in a leap year and 29 otherwise. So 1399 gives
            // "1399/12/30" and 1400 gives "1400/12/29"; the year is padded to four digits.
            return year.ToString("0000") + "/12/" + new PersianCalendar().GetDaysInMonth(year, 12).ToString("00", CultureInfo.InvariantCulture);
        }

        private int Year
        {
            get { return (int)nudYear.Value; }
        }

        private void SetDates()
        {
            // Both boxes stay editable, so the user can narrow the range, but any later change of
            // year overwrites those edits.
            txtFromDate.Text = Year.ToString("0000") + "/01/01";
            txtToDate.Text = YearEndDate(Year);
        }

        private void nudYear_ValueChanged(object sender, EventArgs e)
        {
            SetDates();
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            lstErrors.Items.Clear();
            lblResult.Text = "در حال قیمت گذاری ...";
            Cursor = Cursors.WaitCursor;
            try
            {
                // The year-end date is worked out from Year again, not read from txtToDate, so
                // editing the to-date does not change it. cmbSanadType's index becomes the byte, 0
                // for the first item, which is selected at start.
                List<ErrorEntity> errors = new AutoInvPricingBLL().CalculateInvPricing_New(chkDeleteOldPricing.Checked, txtFromDate.Text, txtToDate.Text, Year, YearEndDate(Year),
                    CGolobalValue.GuCode, new SaleGlobalValue(), 0, (byte)cmbSanadType.SelectedIndex, chkOrderSadere.Checked, chkSimplePricing.Checked, chkSefRad.Checked, 1, chkOrderOK.Checked);
                foreach (ErrorEntity err in errors)
                    lstErrors.Items.Add("کالا " + err.ECode + " - انبار " + err.ECode1);
                // Pricing still counts as done when errors come back; the label then says the
                // listed goods lacked enough stock.
                lblResult.Text = errors.Count == 0
                    ? "قیمت گذاری با موفقیت انجام شد."
                    : "قیمت گذاری انجام شد. موجودی کالاهای زیر کافی نبود:";
            }
            catch (Exception ex)
            {
                // Any exception's message goes to the label, and the finally block puts the cursor
                // back in both cases.
                lblResult.Text = ex.Message;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void InitializeComponent()
        {
            lblYear = new Label();
            nudYear = new NumericUpDown();
            lblFromDate = new Label();
            txtFromDate = new TextBox();
            lblToDate = new Label();
            txtToDate = new TextBox();
            lblSanadType = new Label();
            cmbSanadType = new ComboBox();
            chkDeleteOldPricing = new CheckBox();
            chkOrderSadere = new CheckBox();
            chkSimplePricing = new CheckBox();
            chkSefRad = new CheckBox();
            chkOrderOK = new CheckBox();
            btnCalculate = new Button();
            lblResult = new Label();
            lstErrors = new ListBox();
            ((System.ComponentModel.ISupportInitialize)nudYear).BeginInit();
            SuspendLayout();

            lblYear.Location = new System.Drawing.Point(340, 15);
            lblYear.Size = new System.Drawing.Size(100, 22);
            lblYear.Text = "سال مالی";
            nudYear.Location = new System.Drawing.Point(230, 13);
            nudYear.Size = new System.Drawing.Size(100, 24);
            nudYear.Minimum = 1300;
            nudYear.Maximum = 1500;
            nudYear.Name = "nudYear";
            nudYear.ValueChanged += new EventHandler(nudYear_ValueChanged);

            lblFromDate.Location = new System.Drawing.Point(340, 45);
            lblFromDate.Size = new System.Drawing.Size(100, 22);
            lblFromDate.Text = "از تاریخ";
            txtFromDate.Location = new System.Drawing.Point(230, 43);
            txtFromDate.Size = new System.Drawing.Size(100, 24);
            txtFromDate.Name = "txtFromDate";

            lblToDate.Location = new System.Drawing.Point(120, 45);
            lblToDate.Size = new System.Drawing.Size(100, 22);
            lblToDate.Text = "تا تاریخ";
            txtToDate.Location = new System.Drawing.Point(10, 43);
            txtToDate.Size = new System.Drawing.Size(100, 24);
            txtToDate.Name = "txtToDate";

            lblSanadType.Location = new System.Drawing.Point(340, 75);
            lblSanadType.Size = new System.Drawing.Size(100, 22);
            lblSanadType.Text = "سند";
            cmbSanadType.Location = new System.Drawing.Point(230, 73);
            cmbSanadType.Size = new System.Drawing.Size(100, 24);
            cmbSanadType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSanadType.Items.AddRange(new object[] { "ماهانه", "روزانه", "سالانه" });
            cmbSanadType.SelectedIndex = 0;
            cmbSanadType.Name = "cmbSanadType";

            chkDeleteOldPricing.Location = new System.Drawing.Point(230, 105);
            chkDeleteOldPricing.Size = new System.Drawing.Size(210, 22);
            chkDeleteOldPricing.Text = "حذف قیمت گذاری قبلی";
            chkDeleteOldPricing.Checked = true;
            chkOrderSadere.Location = new System.Drawing.Point(10, 105);
            chkOrderSadere.Size = new System.Drawing.Size(210, 22);
            chkOrderSadere.Text = "حواله انتقال صادره";
            chkSimplePricing.Location = new System.Drawing.Point(230, 130);
            chkSimplePricing.Size = new System.Drawing.Size(210, 22);
            chkSimplePricing.Text = "میانگین ساده";
            chkSefRad.Location = new System.Drawing.Point(10, 130);
            chkSefRad.Size = new System.Drawing.Size(210, 22);
            chkSefRad.Text = "به تفکیک سفارش و ردیابی";
            chkOrderOK.Location = new System.Drawing.Point(230, 155);
            chkOrderOK.Size = new System.Drawing.Size(210, 22);
            chkOrderOK.Text = "تایید رسید و حواله ها";

            btnCalculate.Location = new System.Drawing.Point(10, 155);
            btnCalculate.Size = new System.Drawing.Size(100, 28);
            btnCalculate.Text = "محاسبه";
            btnCalculate.Name = "btnCalculate";
            btnCalculate.Click += new EventHandler(btnCalculate_Click);

            lblResult.Location = new System.Drawing.Point(10, 190);
            lblResult.Size = new System.Drawing.Size(430, 40);
            lblResult.Name = "lblResult";
            lstErrors.Location = new System.Drawing.Point(10, 235);
            lstErrors.Size = new System.Drawing.Size(430, 120);
            lstErrors.Name = "lstErrors";

            ClientSize = new System.Drawing.Size(450, 365);
            Controls.AddRange(new Control[] { lblYear, nudYear, lblFromDate, txtFromDate, lblToDate, txtToDate, lblSanadType, cmbSanadType,
                chkDeleteOldPricing, chkOrderSadere, chkSimplePricing, chkSefRad, chkOrderOK, btnCalculate, lblResult, lstErrors });
            Name = "FormAutoInvPricing";
            Tag = "0200";
            Text = "(305) قيمت گذاري کاردکس";
            ((System.ComponentModel.ISupportInitialize)nudYear).EndInit();
            ResumeLayout(false);
        }
    }
}
