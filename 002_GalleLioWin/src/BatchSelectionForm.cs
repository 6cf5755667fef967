/*
 * Shows a modal dialog that asks the user for a batch scope (everything, a date range, or a code
 * range) and returns it as a BatchSelectionCriteria in Criteria. The constructor builds every
 * control in code, and the supportsDate, supportsCode and cleanupMode flags decide which options
 * are enabled, visible and preselected. UpdateInputs keeps the range text boxes in step with the
 * radio buttons. btnOk_Click checks date input, and only when the input passes does it set
 * Criteria and close with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleLio.Win
{
    /// <summary>
    /// The scope the user picked. btnOk_Click derives it from whichever radio button is checked and
    /// falls back to All.
    /// </summary>
    internal enum BatchSelectionMode
    {
        All,
        DateRange,
        CodeRange
    }

    /// <summary>
    /// The caller reads Criteria after ShowDialog returns OK. On cancel Criteria is never assigned
    /// and stays null.
    /// </summary>
    internal sealed class BatchSelectionForm : Form
    {
        private readonly RadioButton rbAll;
        private readonly RadioButton rbDate;
        private readonly RadioButton rbCode;
        private readonly TextBox txtFromDate;
        private readonly TextBox txtToDate;
        private readonly TextBox txtFromCode;
        private readonly TextBox txtToCode;
        private readonly CheckBox chkReplace;
        /// <summary>
        /// These three flags are fixed at construction. UpdateInputs reads the first two to gate
        /// the text boxes, and btnOk_Click reads cleanupMode to force replacement.
        /// </summary>
        private readonly bool supportsDate;
        private readonly bool supportsCode;
        private readonly bool cleanupMode;

        public BatchSelectionCriteria Criteria { get; private set; }

        public BatchSelectionForm(string itemTitle, int totalCount, bool supportsDate, bool supportsCode, string defaultFromDate, string defaultToDate, bool cleanupMode)
        {
            this.supportsDate = supportsDate;
            this.supportsCode = supportsCode;
            this.cleanupMode = cleanupMode;
            Text = cleanupMode ? "انتخاب گروهی برای پاک‌سازی مقصد" : "انتخاب گروهی برای انتقال";
            Font = new Font("Tahoma", 9F);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            // The cleanup layout is 28 pixels shorter because the replace checkbox is hidden
            // there. The buttons move up from 300 to 273 to match.
            ClientSize = new Size(545, cleanupMode ? 322 : 350);

            Label lblInfo = new Label
            {
                AutoSize = false,
                Location = new Point(20, 15),
                Size = new Size(505, 42),
                TextAlign = ContentAlignment.MiddleRight,
                Text = string.Format("{0}\r\nتعداد رکورد بارگذاری‌شده: {1:N0}", itemTitle, totalCount)
            };
            Controls.Add(lblInfo);

            GroupBox gb = new GroupBox
            {
                Text = "محدوده",
                Location = new Point(20, 62),
                Size = new Size(505, 190)
            };
            Controls.Add(gb);

            // Only one option starts checked. That is the date option when dates are supported,
            // otherwise All. The code option is never preselected.
            rbAll = new RadioButton { Text = cleanupMode ? "همه رکوردهای این بخش در مقصد" : "همه موارد قابل انتقال", Location = new Point(270, 28), Size = new Size(215, 24), Checked = !supportsDate };
            rbDate = new RadioButton { Text = "بازه تاریخ", Location = new Point(380, 67), Size = new Size(105, 24), Enabled = supportsDate, Checked = supportsDate };
            rbCode = new RadioButton { Text = "بازه شماره / کد / ماه", Location = new Point(330, 108), Size = new Size(155, 24), Enabled = supportsCode };
            gb.Controls.Add(rbAll);
            gb.Controls.Add(rbDate);
            gb.Controls.Add(rbCode);

            Label lblFromDate = new Label { Text = "از تاریخ:", AutoSize = true, Location = new Point(300, 71) };
            txtFromDate = new TextBox { Location = new Point(180, 67), Size = new Size(112, 22), Text = defaultFromDate ?? string.Empty, RightToLeft = RightToLeft.No };
            Label lblToDate = new Label { Text = "تا تاریخ:", AutoSize = true, Location = new Point(118, 71) };
            txtToDate = new TextBox { Location = new Point(12, 67), Size = new Size(100, 22), Text = defaultToDate ?? string.Empty, RightToLeft = RightToLeft.No };
            gb.Controls.Add(lblFromDate);
            gb.Controls.Add(txtFromDate);
            gb.Controls.Add(lblToDate);
            gb.Controls.Add(txtToDate);

            Label lblFromCode = new Label { Text = "از:", AutoSize = true, Location = new Point(300, 112) };
            txtFromCode = new TextBox { Location = new Point(180, 108), Size = new Size(112, 22), RightToLeft = RightToLeft.No };
            Label lblToCode = new Label { Text = "تا:", AutoSize = true, Location = new Point(118, 112) };
            txtToCode = new TextBox { Location = new Point(12, 108), Size = new Size(100, 22), RightToLeft = RightToLeft.No };
            gb.Controls.Add(lblFromCode);
            gb.Controls.Add(txtFromCode);
            gb.Controls.Add(lblToCode);
            gb.Controls.Add(txtToCode);

            Label lblHint = new Label
            {
                AutoSize = false,
                Location = new Point(12, 143),
                Size = new Size(473, 38),
                Text = "تاریخ را به شکل 1405/01/01 وارد کنید. ارقام فارسی و انگلیسی هر دو پذیرفته می‌شوند. خالی گذاشتن یکی از ابتدا/انتها یعنی بدون محدودیت از همان سمت."
            };
            gb.Controls.Add(lblHint);

            // Hidden in cleanup mode, where btnOk_Click forces replacement on whatever this box
            // holds.
            chkReplace = new CheckBox { Text = "انتخاب‌های قبلی همین بخش پاک شود و این انتخاب جایگزین شود", Location = new Point(35, 261), Size = new Size(475, 24), Checked = true, Visible = !cleanupMode };
            Controls.Add(chkReplace);

            // DialogResult is None so a click does not close the form by itself. btnOk_Click can
            // then return early on bad input and keep the dialog open.
            Button btnOk = new Button { Text = cleanupMode ? "ادامه پاک‌سازی" : "اعمال انتخاب", DialogResult = DialogResult.None, Location = new Point(330, cleanupMode ? 273 : 300), Size = new Size(120, 32) };
            Button btnCancel = new Button { Text = "انصراف", DialogResult = DialogResult.Cancel, Location = new Point(200, cleanupMode ? 273 : 300), Size = new Size(120, 32) };
            btnOk.Click += btnOk_Click;
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // The initial Checked values were set before these handlers were attached, so their
            // change events were missed. The explicit UpdateInputs call below applies the starting
            // enabled state.
            rbAll.CheckedChanged += delegate { UpdateInputs(); };
            rbDate.CheckedChanged += delegate { UpdateInputs(); };
            rbCode.CheckedChanged += delegate { UpdateInputs(); };
            UpdateInputs();
        }

        private void UpdateInputs()
        {
            // Each range pair is editable only if its radio is checked and the feature is
            // supported. A disabled radio therefore never unlocks its text boxes.
            bool dateChecked = rbDate.Checked && supportsDate;
            bool codeChecked = rbCode.Checked && supportsCode;
            txtFromDate.Enabled = dateChecked;
            txtToDate.Enabled = dateChecked;
            txtFromCode.Enabled = codeChecked;
            txtToCode.Enabled = codeChecked;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The date option is tested before the code option. Any other state yields All.
            BatchSelectionMode mode = rbDate.Checked ? BatchSelectionMode.DateRange : (rbCode.Checked ? BatchSelectionMode.CodeRange : BatchSelectionMode.All);
            if (mode == BatchSelectionMode.DateRange)
            {
                string from = BatchSelectionCriteria.NormalizeDate(txtFromDate.Text);
                string to = BatchSelectionCriteria.NormalizeDate(txtToDate.Text);
                // After normalization, each side must be empty or exactly eight characters long.
                // An empty side means that end has no limit, so "" to "14050301" passes.
                if ((from.Length > 0 && from.Length != 8) || (to.Length > 0 && to.Length != 8))
                {
                    MessageBox.Show("تاریخ باید به شکل 1405/01/01 وارد شود.", "بازه تاریخ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // This is an ordinal character comparison, which matches date order only for
                // equal-length digit strings. For example, 14050215 versus 14050101 returns
                // positive and is rejected. The check runs only when both sides are filled.
                if (from.Length > 0 && to.Length > 0 && string.CompareOrdinal(from, to) > 0)
                {
                    MessageBox.Show("تاریخ شروع نباید بعد از تاریخ پایان باشد.", "بازه تاریخ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // The stored dates are the raw text box contents, not the normalized values checked
            // above. Code range text is not checked here and is passed as typed.
            Criteria = new BatchSelectionCriteria
            {
                Mode = mode,
                FromDate = txtFromDate.Text,
                ToDate = txtToDate.Text,
                FromCode = txtFromCode.Text,
                ToCode = txtToCode.Text,
                ReplaceExistingSelection = cleanupMode || chkReplace.Checked
            };
            // Setting DialogResult to OK is what makes ShowDialog report success to the caller.
            // Close then ends the modal loop.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
