/*
 * Shows the agents available for one user code in a searchable grid, lets the operator tick them,
 * and passes the ticked agent codes to the repository. The full list is loaded into _allItems.
 * Every search change and toolbar action rebinds the grid to a filtered copy, but first copies the
 * visible checkboxes into _selectedCodes so that ticks survive filtering. _selectedCodes is the
 * real record of the selection, and each item's Selected flag is rewritten from it on every
 * rebind. Save sends that set and closes with OK only if the repository call does not throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Win.Forms
{
    public sealed class frmUserAgentPicker : frmAgentBase
    {
        private readonly IAgentUserAssignmentRepository _repository;
        private readonly Guid _guCode;
        private readonly TextBox _txtSearch;
        private readonly GridEX _grid;
        /// <summary>
        /// The comparer is case-insensitive, so codes that differ only in letter case count as one
        /// agent.
        /// </summary>
        private readonly HashSet<string> _selectedCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filtered views hold the same item objects, so ticking a grid row also changes the
        /// matching item here.
        /// </summary>
        private List<AgentUserAssignmentItem> _allItems = new List<AgentUserAssignmentItem>();

        public frmUserAgentPicker(IAgentUserAssignmentRepository repository, Guid guCode)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _guCode = guCode;
            Text = "انتخاب گروهی ایجنت برای کاربر";
            Width = 1120;
            Height = 690;
            btnNew.Text = "انتخاب همه";
            btnEdit.Text = "پاک کردن انتخاب";
            btnDelete.Visible = false;
            btnSave.Text = "افزودن انتخاب شده ها";
            var top = new Panel { Dock = DockStyle.Top, Height = 42, Padding = new Padding(6), RightToLeft = RightToLeft.Yes };
            var label = new Label { Dock = DockStyle.Right, Width = 65, Text = "جستجو:", TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            _txtSearch = new TextBox { Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes };
            _txtSearch.TextChanged += (s, e) => ApplyFilter();
            top.Controls.Add(_txtSearch);
            top.Controls.Add(label);
            _grid = new GridEX { Dock = DockStyle.Fill, AllowEdit = Janus.Windows.GridEX.InheritableBoolean.True, GroupByBoxVisible = false, RowHeaders = Janus.Windows.GridEX.InheritableBoolean.False, VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2010, SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection, HideSelection = Janus.Windows.GridEX.HideSelection.Highlight, AlternatingColors = true, FilterMode = Janus.Windows.GridEX.FilterMode.Manual, DefaultFilterRowComparison = Janus.Windows.GridEX.FilterConditionOperator.Contains, RecordNavigator = true };

            // Double-click updates the item flag and the set together and repaints without
            // rebinding.
            _grid.DoubleClick += (s,e)=>ToggleCurrent();
            // The Top panel is added after the Fill grid, so it claims its strip first and the
            // grid fills only the space left.
            pnlBody.Controls.Add(_grid);
            pnlBody.Controls.Add(top);
            Load += (s, e) => LoadItems();
        }

        protected override void OnNewClick(object sender, EventArgs e)
        {
            // Select-all ticks only the rows the current filter shows. Hidden rows keep their
            // previous state.
            CaptureSelections();
            var rows = _grid.DataSource as System.ComponentModel.BindingList<AgentUserAssignmentItem>;
            if (rows != null)
            {
                foreach (var item in rows)
                { item.Selected = true; _selectedCodes.Add(item.AgentCode); }
            }
            ApplyFilter();
        }

        protected override void OnEditClick(object sender, EventArgs e)
        {
            // Clears the flag on every loaded item, including rows the filter hides, and not just
            // the visible rows.
            _selectedCodes.Clear();
            foreach(var item in _allItems) item.Selected=false;
            ApplyFilter();
        }

        protected override void OnSaveClick(object sender, EventArgs e) => AssignSelected();
        protected override void OnRefreshClick(object sender, EventArgs e) => LoadItems();

        private void LoadItems()
        {
            try
            {
                // The empty search argument fetches everything. Text filtering is then done
                // locally in ApplyFilter.
                var items = _repository.GetAvailableAgents(_guCode, string.Empty).ToList();
                foreach (var item in _allItems) item.Selected = false;
                _allItems = items;
                // A reload discards the whole selection. Old items are unticked and the set is
                // emptied, so the new rows all bind unticked.
                _selectedCodes.Clear();
                ApplyFilter();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "پارسان سیستم", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CaptureSelections()
        {
            // Nothing is captured before the first binding, or if the data source is not the
            // expected binding list.
            if (_grid.DataSource == null) return;
            var rows = _grid.DataSource as System.ComponentModel.BindingList<AgentUserAssignmentItem>;
            if (rows == null) return;
            foreach (var item in rows)
            {
                // Only the rows currently bound are read. Codes hidden by the filter stay in the
                // set untouched.
                if (item.Selected) _selectedCodes.Add(item.AgentCode);
                else _selectedCodes.Remove(item.AgentCode);
            }
        }

        private void ApplyFilter()
        {
            // This capture must come before rebinding. Otherwise any checkbox clicks made since
            // the last rebind would be lost.
            CaptureSelections();
            var search = (_txtSearch.Text ?? string.Empty).Trim();
            IEnumerable<AgentUserAssignmentItem> query = _allItems;
            if (search.Length > 0)
            {
                // For example, the search "inv" matches an item whose code is "INV01" because the
                // comparison ignores case. Null or empty fields never match.
                query = query.Where(x => Contains(x.AgentCode, search) || Contains(x.AgentName, search) || Contains(x.AgentDescription, search) || Contains(x.CategoryName, search));
            }
            var list = query.ToList();
            // Restores each row's tick from the set, so an agent selected under another filter
            // shows as ticked again.
            foreach (var item in list) item.Selected = _selectedCodes.Contains(item.AgentCode);
            _grid.SetDataBinding(new System.ComponentModel.BindingList<AgentUserAssignmentItem>(list), string.Empty);
            // This rebuilds the columns from the bound type each time, so ConfigureGrid must run
            // after it.
            _grid.RetrieveStructure();
            ConfigureGrid();
            _grid.Refresh();
            // The two counts can differ. For example, 3 rows may be shown while 10 agents are
            // selected across earlier filters.
            SetStatus(string.Format("{0} ایجنت قابل انتخاب - {1} مورد انتخاب شده", list.Count, _selectedCodes.Count));
        }

        private static bool Contains(string source, string value) => !string.IsNullOrEmpty(source) && source.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;

        private void ConfigureGrid()
        {
            if (_grid.RootTable == null) return;
            // Every column is hidden and made read-only first. Then only the checkbox and the four
            // named columns are shown, and any missing key is skipped.
            foreach (GridEXColumn column in _grid.RootTable.Columns)
            {
                column.Visible = false;
                column.EditType = EditType.NoEdit;
            }
            var selected = _grid.RootTable.Columns["Selected"];
            if (selected != null)
            {
                selected.Visible = true;
                selected.Caption = "انتخاب";
                selected.Width = 55;
                selected.ColumnType = ColumnType.CheckBox;
                selected.EditType = EditType.CheckBox;
            }
            ShowColumn("AgentCode", "کد ایجنت", 215);
            ShowColumn("AgentName", "نام ایجنت", 235);
            ShowColumn("CategoryName", "زیرسیستم", 145);
            ShowColumn("AgentDescription", "شرح", 380);
        }

        private void ShowColumn(string key, string caption, int width)
        {
            var column = _grid.RootTable.Columns[key];
            if (column == null) return;
            column.Visible = true;
            column.Caption = caption;
            column.Width = width;
            column.EditType = EditType.NoEdit;
        }

        /// <summary>
        /// This is null when there is no current row or when its data row is not an assignment
        /// item.
        /// </summary>
        private AgentUserAssignmentItem CurrentItem => _grid.CurrentRow == null ? (AgentUserAssignmentItem)null : _grid.CurrentRow.DataRow as AgentUserAssignmentItem;

        private void ToggleCurrent()
        {
            var item = CurrentItem;
            if (item == null) return;
            item.Selected = !item.Selected;
            if (item.Selected) _selectedCodes.Add(item.AgentCode); else _selectedCodes.Remove(item.AgentCode);
            _grid.Refresh();
            SetStatus(string.Format("{0} مورد انتخاب شده", _selectedCodes.Count));
        }

        private void AssignSelected()
        {
            // This picks up ticks made directly in the grid's checkbox column since the last
            // rebind.
            CaptureSelections();
            if (_selectedCodes.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("حداقل یک ایجنت را انتخاب کنید.", "پارسان سیستم", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // If the call throws, the dialog stays open with the selection intact so the operator
            // can retry.
            try { _repository.AssignAgents(_guCode, _selectedCodes.ToArray()); DialogResult = DialogResult.OK; Close(); }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message, "پارسان سیستم", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }
    }
}
