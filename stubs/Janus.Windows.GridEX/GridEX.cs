// Stands in for Janus GridEX (Janus.Windows.GridEX.GridEX): a grid that shows the rows of a bound
// list, built on a Windows Forms DataGridView. It adds a filter box above the rows (FilterMode) and
// a record counter below them (RecordNavigator). Columns come from DesignTimeLayout (see
// GridEXLayout.cs for the layout string) or from RetrieveStructure.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Janus.Data;

namespace Janus.Windows.GridEX
{
    public class GridEX : UserControl, ISupportInitialize
    {
        private readonly DataGridView grid;
        private readonly Panel filterBar;
        private readonly Label filterLabel;
        private readonly TextBox filterBox;
        private readonly Label navigator;
        private object dataSource;
        private string dataMember = string.Empty;
        private GridEXLayout designTimeLayout;
        private bool initializing;
        private InheritableBoolean allowEdit = InheritableBoolean.True;
        private InheritableBoolean allowAddNew = InheritableBoolean.False;
        private InheritableBoolean allowDelete = InheritableBoolean.False;
        private InheritableBoolean rowHeaders = InheritableBoolean.False;
        private SelectionMode selectionMode = SelectionMode.SingleSelection;
        private FilterMode filterMode = FilterMode.None;
        private bool recordNavigator;
        private bool alternatingColors;
        private bool autoEdit;
        private string recordNavigatorText = "Record {0} of {1}";

        public GridEX()
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                BackgroundColor = SystemColors.Window,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2
            };
            grid.SelectionChanged += (s, e) => OnSelectionChanged(e);
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) OnDoubleClick(e); };
            grid.CellFormatting += Grid_CellFormatting;
            grid.RowPostPaint += Grid_RowPostPaint;
            grid.CurrentCellChanged += (s, e) => UpdateNavigator();
            grid.RowsAdded += (s, e) => UpdateNavigator();
            grid.RowsRemoved += (s, e) => UpdateNavigator();
            grid.DataBindingComplete += (s, e) => { if (filterBox.Text.Length > 0) ApplyFilter(); UpdateNavigator(); };
            grid.DataError += (s, e) => e.ThrowException = false;
            grid.CurrentCellDirtyStateChanged += (s, e) => { if (grid.CurrentCell is DataGridViewCheckBoxCell) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };

            filterLabel = new Label { Text = "Filter:", Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
            filterBox = new TextBox { Dock = DockStyle.Fill };
            filterBox.TextChanged += (s, e) => { if (filterMode == FilterMode.Automatic) ApplyFilter(); };
            filterBox.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { ApplyFilter(); e.SuppressKeyPress = true; } };
            // This stub's filter is a single text box above the grid that matches its text against
            // every visible non-checkbox column at once. Janus GridEX's filter row instead has a
            // cell under each column.
            filterBar = new Panel { Dock = DockStyle.Top, Height = 24, Visible = false };
            filterBar.Controls.Add(filterBox);
            filterBar.Controls.Add(filterLabel);

            // This stub's record navigator is only a label showing the counter text. It has none
            // of the buttons for moving between records that Janus GridEX's navigator has.
            navigator = new Label { Dock = DockStyle.Bottom, Height = 20, Visible = false, TextAlign = ContentAlignment.MiddleCenter };

            Controls.Add(grid);
            Controls.Add(filterBar);
            Controls.Add(navigator);

            HeaderFormatStyle = new GridEXFormatStyle();
            RowFormatStyle = new GridEXFormatStyle();
            TableHeaderFormatStyle = new GridEXFormatStyle();
            VisualStyleAreas = new GridEXVisualStyleAreas();
            HeaderFormatStyle.Changed += (s, e) => ApplyStyles();
            RowFormatStyle.Changed += (s, e) => ApplyStyles();
            ApplyStyles();
        }

        /// <summary>Raised when a row is painted, so its colour can be set through e.Row.RowStyle.</summary>
        public event RowLoadEventHandler FormattingRow;

        public event EventHandler SelectionChanged;

        /// <summary>Null until a layout is given or RetrieveStructure runs.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GridEXTable RootTable { get; private set; }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Bind(); }
        }

        public GridEXLayout DesignTimeLayout
        {
            get { return designTimeLayout; }
            set
            {
                designTimeLayout = value;
                RootTable = value == null ? null : value.CreateTable(this);
                Bind();
            }
        }

        public InheritableBoolean AllowEdit { get { return allowEdit; } set { allowEdit = value; ApplyGrid(); } }
        public InheritableBoolean AllowAddNew { get { return allowAddNew; } set { allowAddNew = value; ApplyGrid(); } }
        public InheritableBoolean AllowDelete { get { return allowDelete; } set { allowDelete = value; ApplyGrid(); } }
        public InheritableBoolean RowHeaders { get { return rowHeaders; } set { rowHeaders = value; ApplyGrid(); } }
        public InheritableBoolean TableHeaders { get; set; } = InheritableBoolean.False;
        public SelectionMode SelectionMode { get { return selectionMode; } set { selectionMode = value; ApplyGrid(); } }
        public FilterMode FilterMode { get { return filterMode; } set { filterMode = value; filterBar.Visible = value != FilterMode.None; ApplyFilter(); } }
        public FilterConditionOperator DefaultFilterRowComparison { get; set; }
        public bool RecordNavigator { get { return recordNavigator; } set { recordNavigator = value; navigator.Visible = value; UpdateNavigator(); } }
        public bool AlternatingColors { get { return alternatingColors; } set { alternatingColors = value; ApplyStyles(); } }
        public bool AutoEdit { get { return autoEdit; } set { autoEdit = value; ApplyGrid(); } }
        /// <summary>
        /// GroupByBoxVisible, HideSelection, RowHeaderContent and VisualStyle, like TableHeaders
        /// above, are only stored in this stub and change nothing on screen. In Janus GridEX, these
        /// settings change what the grid shows, for example the group-by box above the rows.
        /// </summary>
        public bool GroupByBoxVisible { get; set; }
        public HideSelection HideSelection { get; set; }
        public RowHeaderContent RowHeaderContent { get; set; }
        public VisualStyle VisualStyle { get; set; }

        /// <summary>
        /// In this stub, VisualStyleAreas and TableHeaderFormatStyle are never read. Of
        /// HeaderFormatStyle only TextAlignment is used, and of RowFormatStyle only BackColor is
        /// used. Janus GridEX applies all of these styles when drawing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridEXVisualStyleAreas VisualStyleAreas { get; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridEXFormatStyle HeaderFormatStyle { get; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridEXFormatStyle RowFormatStyle { get; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridEXFormatStyle TableHeaderFormatStyle { get; }

        /// <summary>Text of the record counter: {0} is the current row's position, {1} the row count.</summary>
        public string RecordNavigatorText { get { return recordNavigatorText; } set { recordNavigatorText = value; UpdateNavigator(); } }

        /// <summary>Caption of the filter box.</summary>
        public string FilterRowText { get { return filterLabel.Text; } set { filterLabel.Text = value; } }

        /// <summary>The current record row, or null when the grid has none.</summary>
        [Browsable(false)]
        public GridEXRow CurrentRow
        {
            get
            {
                DataGridViewRow row = grid.CurrentRow;
                if (row == null || row.Index < 0 || row.IsNewRow) return null;
                return new GridEXRow(row.DataBoundItem);
            }
        }

        public void SetDataBinding(object dataSource, string dataMember)
        {
            this.dataSource = dataSource;
            this.dataMember = dataMember ?? string.Empty;
            Bind();
        }

        /// <summary>Builds the columns from the bound list's properties, dropping earlier column settings.</summary>
        public void RetrieveStructure()
        {
            GridEXTable table = new GridEXTable(this);
            if (dataSource != null)
            {
                foreach (PropertyDescriptor p in ItemProperties())
                {
                    if (!p.IsBrowsable) continue;
                    GridEXColumn column = new GridEXColumn(p.Name, p.Name);
                    column.Caption = p.DisplayName;
                    Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    if (type == typeof(bool))
                    {
                        column.ColumnType = ColumnType.CheckBox;
                        column.EditType = EditType.CheckBox;
                    }
                    if (p.IsReadOnly) column.EditType = EditType.NoEdit;
                    table.Columns.Add(column);
                }
            }
            RootTable = table;
            Bind();
        }

        private PropertyDescriptorCollection ItemProperties()
        {
            object list = dataMember.Length == 0 ? dataSource : ListBindingHelper.GetList(dataSource, dataMember);
            IListSource source = list as IListSource;
            if (source != null) list = source.GetList();
            ITypedList typed = list as ITypedList;
            if (typed != null) return typed.GetItemProperties(null);
            foreach (Type type in list.GetType().GetInterfaces())
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return TypeDescriptor.GetProperties(type.GetGenericArguments()[0]);
            IList items = list as IList;
            return items != null && items.Count > 0 ? TypeDescriptor.GetProperties(items[0]) : PropertyDescriptorCollection.Empty;
        }

        /// <summary>Reads the rows again from the data source.</summary>
        public void Refetch()
        {
            BindingSource source = dataSource as BindingSource;
            if (source != null) source.ResetBindings(false);
            else if (grid.DataSource != null && grid.BindingContext != null)
                ((CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember]).Refresh();
            ApplyFilter();
        }

        /// <summary>Writes a pending cell edit into the bound item.</summary>
        public void UpdateData()
        {
            if (grid.IsCurrentCellInEditMode)
            {
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                grid.EndEdit();
            }
            if (grid.DataSource != null && grid.BindingContext != null)
                grid.BindingContext[grid.DataSource, grid.DataMember].EndCurrentEdit();
        }

        /// <summary>The record rows the filter lets through, in display order.</summary>
        public GridEXRow[] GetRows()
        {
            List<GridEXRow> rows = new List<GridEXRow>();
            foreach (DataGridViewRow row in grid.Rows)
                if (!row.IsNewRow && row.Visible) rows.Add(new GridEXRow(row.DataBoundItem));
            return rows.ToArray();
        }

        public void BeginInit()
        {
            initializing = true;
        }

        public void EndInit()
        {
            initializing = false;
            Bind();
        }

        private void Bind()
        {
            if (initializing) return;
            if (RootTable == null && dataSource != null)
            {
                RetrieveStructure();
                return;
            }
            grid.DataSource = null;
            grid.Columns.Clear();
            if (RootTable != null)
            {
                foreach (GridEXColumn column in RootTable.Columns)
                {
                    column.View = CreateView(column);
                    grid.Columns.Add(column.View);
                }
            }
            grid.DataMember = dataMember;
            grid.DataSource = dataSource;
            ApplyGrid();
            UpdateNavigator();
        }

        internal void ApplyColumn(GridEXColumn column)
        {
            DataGridViewColumn view = column.View;
            if (view == null || view.DataGridView != grid) return;
            if (view.GetType() != ViewType(column))
            {
                int index = view.Index;
                grid.Columns.RemoveAt(index);
                column.View = CreateView(column);
                grid.Columns.Insert(index, column.View);
                return;
            }
            Configure(view, column);
        }

        private void Configure(DataGridViewColumn view, GridEXColumn column)
        {
            view.HeaderText = column.Caption;
            view.Width = Math.Max(column.Width, view.MinimumWidth);
            view.Visible = column.Visible;
            view.DefaultCellStyle.Format = column.FormatString;
            view.SortMode = column.AllowSort && view is DataGridViewTextBoxColumn ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
            bool readOnly = column.EditType == EditType.NoEdit;
            if (readOnly || !grid.ReadOnly) view.ReadOnly = readOnly;
            DataGridViewComboBoxColumn combo = view as DataGridViewComboBoxColumn;
            if (combo != null) combo.DisplayStyle = readOnly ? DataGridViewComboBoxDisplayStyle.Nothing : DataGridViewComboBoxDisplayStyle.DropDownButton;
        }

        private static Type ViewType(GridEXColumn column)
        {
            if (column.HasValueList || column.EditType == EditType.Combo) return typeof(DataGridViewComboBoxColumn);
            if (column.ColumnType == ColumnType.CheckBox || column.EditType == EditType.CheckBox) return typeof(DataGridViewCheckBoxColumn);
            return typeof(DataGridViewTextBoxColumn);
        }

        private DataGridViewColumn CreateView(GridEXColumn column)
        {
            DataGridViewColumn view = (DataGridViewColumn)Activator.CreateInstance(ViewType(column));
            DataGridViewComboBoxColumn combo = view as DataGridViewComboBoxColumn;
            if (combo != null)
            {
                combo.ValueMember = "Value";
                combo.DisplayMember = "Text";
                combo.DataSource = column.ValueList.Items;
            }
            view.Name = column.Key;
            view.Tag = column;
            view.DataPropertyName = column.DataMember;
            Configure(view, column);
            return view;
        }

        private void ApplyGrid()
        {
            grid.ReadOnly = allowEdit == InheritableBoolean.False;
            grid.AllowUserToAddRows = allowAddNew == InheritableBoolean.True;
            grid.AllowUserToDeleteRows = allowDelete == InheritableBoolean.True;
            grid.RowHeadersVisible = rowHeaders == InheritableBoolean.True;
            grid.MultiSelect = selectionMode == SelectionMode.MultipleSelection;
            grid.EditMode = autoEdit ? DataGridViewEditMode.EditOnEnter : DataGridViewEditMode.EditOnKeystrokeOrF2;
            if (RootTable != null)
                foreach (GridEXColumn column in RootTable.Columns) ApplyColumn(column);
        }

        private void ApplyStyles()
        {
            grid.DefaultCellStyle.BackColor = RowFormatStyle.BackColor.IsEmpty ? SystemColors.Window : RowFormatStyle.BackColor;
            grid.AlternatingRowsDefaultCellStyle.BackColor = alternatingColors ? Color.FromArgb(240, 244, 250) : Color.Empty;
            grid.ColumnHeadersDefaultCellStyle.Alignment = HeaderFormatStyle.TextAlignment == TextAlignment.Center
                ? DataGridViewContentAlignment.MiddleCenter : DataGridViewContentAlignment.MiddleLeft;
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= grid.Rows.Count) return;
            GridEXColumn column = grid.Columns[e.ColumnIndex].Tag as GridEXColumn;
            if (column != null && column.HasValueList)
            {
                foreach (GridEXValueListItem item in column.ValueList.Items)
                {
                    if (!string.Equals(Convert.ToString(item.Value), Convert.ToString(e.Value), StringComparison.Ordinal)) continue;
                    e.Value = item.Text;
                    e.FormattingApplied = true;
                    break;
                }
            }
            // This stub raises FormattingRow from CellFormatting, so a handler runs once for every
            // cell of a row and again on each repaint. Janus GridEX raises it once when a row is
            // formatted. Here, also, only RowStyle.BackColor is taken from the handler.
            if (FormattingRow == null) return;
            DataGridViewRow row = grid.Rows[e.RowIndex];
            if (row.IsNewRow) return;
            GridEXRow gridRow = new GridEXRow(row.DataBoundItem);
            FormattingRow(this, new RowLoadEventArgs(gridRow));
            if (!gridRow.RowStyle.BackColor.IsEmpty) e.CellStyle.BackColor = gridRow.RowStyle.BackColor;
        }

        private void Grid_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (!grid.RowHeadersVisible || grid.Rows[e.RowIndex].IsNewRow) return;
            int width = grid.RowHeadersWidth;
            Rectangle header = RightToLeft == RightToLeft.Yes
                ? new Rectangle(e.RowBounds.Right - width, e.RowBounds.Top, width, e.RowBounds.Height)
                : new Rectangle(e.RowBounds.Left, e.RowBounds.Top, width, e.RowBounds.Height);
            TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), grid.RowHeadersDefaultCellStyle.Font ?? Font, header,
                grid.RowHeadersDefaultCellStyle.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        /// <summary>Shows only the rows with a visible text cell that meets DefaultFilterRowComparison for the filter text.</summary>
        private void ApplyFilter()
        {
            string text = filterMode == FilterMode.None ? string.Empty : filterBox.Text.Trim();
            CurrencyManager manager = grid.DataSource != null && grid.BindingContext != null
                ? (CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember] : null;
            if (manager != null) manager.SuspendBinding();
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow) continue;
                bool match = text.Length == 0;
                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (match) break;
                    if (!cell.OwningColumn.Visible || cell is DataGridViewCheckBoxCell) continue;
                    object shown = cell.FormattedValue;
                    match = ConditionEvaluator.Evaluate(shown == null ? null : shown.ToString(), DefaultFilterRowComparison, text);
                }
                row.Visible = match;
            }
            if (manager != null) manager.ResumeBinding();
            UpdateNavigator();
        }

        private void UpdateNavigator()
        {
            if (!recordNavigator) return;
            int count = 0;
            foreach (DataGridViewRow row in grid.Rows)
                if (!row.IsNewRow && row.Visible) count++;
            int position = grid.CurrentRow == null || grid.CurrentRow.IsNewRow ? 0 : grid.CurrentRow.Index + 1;
            navigator.Text = string.Format(recordNavigatorText, position, count);
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }
}
