/*
 * Edits one user's assignment to one agent, identified by the guCode key and the assignment's
 * AgentCode. The constructor clamps stored values into the ranges of its controls. Saving sends
 * all four edited values in one UpdateAssignment call and closes with OK. The relabelled New
 * button calls AssignAgent without closing. Both actions show repository errors in a message box
 * and leave the form open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Win.Forms
{
    /// <summary>
    /// Edits one user's assignment to one agent: whether its alerts reach the user, their priority,
    /// the lowest severity delivered and a note. Closes with OK once saved.
    /// </summary>
    public sealed class frmUserAgentSettings : frmAgentBase
    {
        private readonly IAgentUserAssignmentRepository _repository;
        private readonly Guid _guCode;
        private readonly AgentUserAssignmentItem _assignment;
        private readonly CheckBox _chkEnabled;
        private readonly NumericUpDown _numPriority;
        private readonly ComboBox _cboSeverity;
        private readonly TextBox _txtNotes;

        public frmUserAgentSettings(IAgentUserAssignmentRepository repository, Guid guCode, AgentUserAssignmentItem assignment)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _assignment = assignment ?? throw new ArgumentNullException(nameof(assignment));
            _guCode = guCode;
            Text = "تنظیمات ایجنت کاربر - " + assignment.AgentName;
            Width = 640;
            Height = 440;
            // The base form's New button is reused for the re-send action handled in OnNewClick.
            btnNew.Text = "ارسال مجدد هشدارهای فعال";
            btnEdit.Visible = false;
            btnDelete.Visible = false;
            btnRefresh.Visible = false;

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 7, Padding = new Padding(8), RightToLeft = RightToLeft.Yes };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(layout, "کد ایجنت:", new Label { AutoSize = true, Text = assignment.AgentCode ?? string.Empty, Margin = new Padding(3, 6, 3, 6) });
            AddRow(layout, "نام ایجنت:", new Label { AutoSize = true, Text = assignment.AgentName ?? string.Empty, Margin = new Padding(3, 6, 3, 6) });
            AddRow(layout, "زیرسیستم:", new Label { AutoSize = true, Text = assignment.CategoryName ?? string.Empty, Margin = new Padding(3, 6, 3, 6) });
            _chkEnabled = new CheckBox { Text = "ارسال هشدارهای این ایجنت به کاربر", AutoSize = true, Checked = assignment.IsEnabled };
            AddRow(layout, "فعال:", _chkEnabled);
            // The repository keeps priority in 1..100 and severity in 1..3; the controls offer the
            // same ranges.
            _numPriority = new NumericUpDown { Minimum = 1, Maximum = 100, Width = 90, Value = Math.Min((short)100, Math.Max((short)1, assignment.Priority)) };
            AddRow(layout, "اولویت:", _numPriority);
            _cboSeverity = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            _cboSeverity.Items.AddRange(new object[] { "اطلاع و بالاتر", "هشدار و بحرانی", "فقط بحرانی" });
            // The item index is the severity minus one: severity 2 selects the second item. Any
            // value outside 1..3 selects the first item, which saves as 1.
            _cboSeverity.SelectedIndex = assignment.MinimumSeverity >= 1 && assignment.MinimumSeverity <= 3 ? assignment.MinimumSeverity - 1 : 0;
            AddRow(layout, "حداقل اهمیت:", _cboSeverity);
            // MaxLength caps typed text at 500 characters; a stored note longer than that is still
            // shown in full.
            _txtNotes = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 80, MaxLength = 500, RightToLeft = RightToLeft.Yes, Text = assignment.Notes ?? string.Empty };
            AddRow(layout, "یادداشت:", _txtNotes);
            pnlBody.Controls.Add(layout);
            // Built from the stored titles and not updated as the controls change.
            SetStatus(assignment.StatusTitle + " - " + assignment.MinimumSeverityTitle);
        }

        protected override void OnSaveClick(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex + 1 turns the item back into a severity of 1..3. The index is
                // never -1, because the list is DropDownList and the constructor always sets a
                // selection.
                _repository.UpdateAssignment(_guCode, _assignment.AgentCode, _chkEnabled.Checked, (short)_numPriority.Value, (byte)(_cboSeverity.SelectedIndex + 1), _txtNotes.Text);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message, "پارسان سیستم", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Assigning again switches the assignment on and queues every active alert of the agent
        /// for this user, whatever its severity; priority, severity and notes stay as stored.
        /// </summary>
        protected override void OnNewClick(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("ایجنت فعال شود و همه هشدارهای فعال آن دوباره برای کاربر ارسال شود؟", "پارسان سیستم", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            try
            {
                // The form stays open after the call. Only the check box is ticked to match, and
                // the other controls keep any unsaved edits until Save.
                _repository.AssignAgent(_guCode, _assignment.AgentCode);
                _chkEnabled.Checked = true;
                SetStatus("هشدارهای فعال ایجنت دوباره در صف ارسال قرار گرفت.");
            }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message, "پارسان سیستم", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// One call adds one caption and one control, which is one row of the two-column table.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string caption, Control control)
        {
            layout.Controls.Add(new Label { AutoSize = false, Dock = DockStyle.Fill, Text = caption, TextAlign = ContentAlignment.MiddleRight });
            layout.Controls.Add(control);
        }
    }
}
