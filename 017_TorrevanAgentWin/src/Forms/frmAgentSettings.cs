/*
 * Builds an edit window for one agent instance from an AgentAdminItem. Read-only labels show the
 * name, code, group, description and central state, and editable controls hold the local switch,
 * the priority and the configuration JSON. Saving first checks the central lock, then sends the
 * edited values with the agent and context ids to SaveInstance in one AgentInstanceUpdate and
 * closes with OK. On failure the form stays open with its edits. The status bar shows the last run
 * time and result from the same item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Win.Forms
{
    /// <summary>
    /// Edits one agent's instance in a company/fiscal-year context: the local enable switch, the
    /// priority and the configuration JSON. Closes with OK once the instance is saved.
    /// </summary>
    public sealed class frmAgentSettings : frmAgentBase
    {
        private readonly IAgentAdminRepository _repository;
        private readonly Guid _contextId;
        private readonly AgentAdminItem _agent;
        private readonly CheckBox chkLocalEnabled;
        private readonly NumericUpDown numPriority;
        private readonly TextBox txtConfigJson;

        public frmAgentSettings(IAgentAdminRepository repository, Guid contextId, AgentAdminItem agent)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
            _contextId = contextId;
            Text = "تنظیمات دستیار - " + agent.AgentName;
            Width = 720;
            Height = 560;
            btnNew.Visible = false;
            btnEdit.Visible = false;
            btnDelete.Visible = false;
            btnRefresh.Visible = false;
            sepEdit.Visible = false;

            // AutoSize lets the Top-docked table grow to fit its rows, leaving the rest of the
            // body to the JSON box.
            var layout = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                ColumnCount = 2,
                RowCount = 7,
                AutoSize = true,
                Padding = new Padding(8),
                RightToLeft = RightToLeft.Yes
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Each AddRow call adds a caption and then a control; with two columns the table fills
            // row by row, so each call makes one row and the call order is the order on screen.
            AddRow(layout, "نام دستیار:", CreateValueLabel(agent.AgentName));
            AddRow(layout, "کد انگلیسی:", CreateValueLabel(agent.AgentCode));
            AddRow(layout, "گروه:", CreateValueLabel(agent.CategoryName));
            AddRow(layout, "شرح:", CreateValueLabel(agent.AgentDescription));
            // IsForceDisabled is tested first, so a locked agent shows as locked whatever
            // RemoteEnabled holds.
            AddRow(layout, "وضعیت مرکزی:", CreateValueLabel(agent.IsForceDisabled
                ? "قفل شده توسط مرکز dalroro"
                : (agent.RemoteEnabled ? "مجاز" : "غیرفعال از مرکز dalroro")));
            chkLocalEnabled = new CheckBox { Text = "فعال محلی", Checked = agent.LocalEnabled, AutoSize = true };
            AddRow(layout, "فعال:", chkLocalEnabled);
            // Priority is stored as a smallint; the range keeps the value inside it.
            numPriority = new NumericUpDown
            {
                Minimum = 0,
                Maximum = short.MaxValue,
                Value = Math.Max((short)0, agent.Priority),
                Width = 100
            };
            AddRow(layout, "اولویت:", numPriority);

            var lblConfig = new Label
            {
                Dock = DockStyle.Top,
                Height = 24,
                Text = "تنظیمات (JSON):",
                TextAlign = ContentAlignment.MiddleRight,
                Padding = new Padding(8, 0, 8, 0)
            };
            // Fixed-width font, no wrapping and left-to-right keep JSON readable. The text is not
            // parsed here, so any text is saved as it stands apart from trimming.
            txtConfigJson = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                RightToLeft = RightToLeft.No,
                Font = new Font("Consolas", 9F),
                Text = agent.ConfigJson ?? string.Empty
            };

            // The layout is added last and so docks first at the top, the label docks under it,
            // and the Fill text box takes the remaining space.
            pnlBody.Controls.Add(txtConfigJson);
            pnlBody.Controls.Add(lblConfig);
            pnlBody.Controls.Add(layout);
            // A null LastRunDate shows a dash. The format string uses the current culture, which
            // decides the calendar and digits of the date shown.
            SetStatus($"آخرین اجرا: {agent.LastRunDate?.ToString("yyyy/MM/dd HH:mm") ?? "-"} | نتیجه آخر: {agent.LastExecutionStatusTitle}");
        }

        /// <summary>
        /// The lock check blocks only a switch from off to on. A locked agent that is already
        /// locally enabled can still be saved enabled, and switching it off is always allowed.
        /// </summary>
        protected override void OnSaveClick(object sender, EventArgs e)
        {
            // Same rule as the agent center: a centrally locked agent cannot be switched on
            // locally.
            if (_agent.IsForceDisabled && chkLocalEnabled.Checked && !_agent.LocalEnabled)
            {
                MessageBox.Show(
                    "این دستیار توسط مرکز dalroro غیرفعال شده و امکان فعال‌سازی محلی ندارد.",
                    "talvonia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }
            try
            {
                // A blank box is stored as no configuration.
                var config = txtConfigJson.Text.Trim();
                _repository.SaveInstance(new AgentInstanceUpdate
                {
                    AgentId = _agent.AgentId,
                    ContextId = _contextId,
                    LocalEnabled = chkLocalEnabled.Checked,
                    Priority = (short)numPriority.Value,
                    ConfigJson = config.Length == 0 ? null : config
                });
                // Setting DialogResult before Close lets a caller of ShowDialog see OK; the catch
                // leaves it unset, so a failed save keeps the form open.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    ex.Message,
                    "خطا در دستیارهای talvonia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// A width cap of 520 with height 0 makes long text, such as the description, wrap onto
        /// more lines instead of widening the table.
        /// </summary>
        private static Label CreateValueLabel(string text)
        {
            return new Label
            {
                AutoSize = true,
                MaximumSize = new Size(520, 0),
                Text = text ?? string.Empty,
                Margin = new Padding(3, 6, 3, 6)
            };
        }

        /// <summary>
        /// The caption fills its cell and is aligned to the right, next to the control in the
        /// second column.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string caption, Control control)
        {
            var label = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                Text = caption,
                TextAlign = ContentAlignment.MiddleRight
            };
            layout.Controls.Add(label);
            layout.Controls.Add(control);
        }
    }
}
