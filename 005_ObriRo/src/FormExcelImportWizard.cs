/*
 * Runs a six-step wizard that imports rows from an Excel file into a destination table chosen from
 * synced metadata. The steps are: pick a table, save a template, load a file, map its columns to
 * fields, preview the validation, and save. Picking a table resets all later state, and loading a
 * file clears the mapping grid so it is rebuilt. Next checks the current step before moving on.
 * Leaving step 3 collects the mappings and runs validation, step 4 blocks if any row has errors,
 * and step 5 saves through the single-table or master/detail engine and returns to step 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using DataTable = System.Data.DataTable;
using GridEX = Janus.Windows.GridEX.GridEX;
using GridEXColumn = Janus.Windows.GridEX.GridEXColumn;

namespace ObriRo
{
    public class FormExcelImportWizard : FormBase
    {
        /// <summary>
        /// When non-null, validation and saving use the master/detail engine, and the target list
        /// labels each field with its role.
        /// </summary>
        private DocumentDefinition document;
        /// <summary>
        /// Kept between 0 and 5: Next wraps from 5 back to 0 and Previous only decrements above 0,
        /// so it always indexes the six titles in ShowStep.
        /// </summary>
        private int step = 0;
        private ImportTable current;
        private List<ImportField> fields = new List<ImportField>();
        private DataTable excel;
        private ValidationResult validation;
        /// <summary>
        /// Rebuilt from mappingTable by CollectMappings each time the user leaves step 3.
        /// </summary>
        private List<Mapping> maps = new List<Mapping>();
        /// <summary>
        /// Null means the mapping grid must be rebuilt; ShowStep builds it only when null, so going
        /// back to step 3 keeps the user's choices.
        /// </summary>
        private DataTable mappingTable;

        public FormExcelImportWizard()
        {
            InitializeComponent();
        }

        private void FormExcelImportWizard_Load(object sender, EventArgs e)
        {
            try
            {
                // A sync failure is caught on its own so the wizard still opens with local
                // settings; the error text is appended to the status line.
                try { Metadata.Sync(); lblStatus.Text = "تنظیمات از سرور مرکزی همگام شد"; }
                catch (Exception syncEx) { lblStatus.Text = "اتصال مرکزی برقرار نشد؛ از تنظیمات محلی استفاده می‌شود: " + syncEx.Message; }
                LoadTables(); ShowStep();
                // The delegate reads AHelper.GuCode each time it is called, not once here.
                SystemFields.CurrentUserGuidProvider = () => AHelper.GuCode;
                if (AHelper.GuCode == Guid.Empty)
                {
                    FMessageBox.Show("شناسه کاربر جاری مشخص نیست. برنامه باید پس از احراز هویت کاربر اجرا شود.", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "خطای راه‌اندازی", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void LoadTables()
        {
            // Clearing first makes the combo re-read the list even when the same list object comes
            // back.
            cmbTables.DataSource = null;
            cmbTables.DataSource = Metadata.Tables();
        }

        private void cmbTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            current = cmbTables.SelectedItem as ImportTable;
            // Audit fields are dropped here, so they never appear in the template, the mapping
            // list or the required-field check.
            fields = current == null ? new List<ImportField>() : Metadata.Fields(current.Id).Where(f => !SystemFields.IsAudit(f.Name)).ToList();
            document = current == null ? null : Metadata.Document(current.Id);
            // Mappings and validation refer to the old table's fields, so everything downstream is
            // discarded on a table change.
            excel = null; maps.Clear(); validation = null; mappingTable = null;
        }

        private void ShowStep()
        {
            // Six titles, one for each value step can take.
            string[] titles = { "انتخاب جدول مقصد", "دریافت فایل نمونه", "بارگذاری فایل اکسل", "تطبیق ستون‌های اکسل", "پیش‌نمایش و اعتبارسنجی", "ثبت نهایی اطلاعات" };
            lblStage.Text = "مرحله " + (step + 1) + " از ۶ - " + titles[step];

            // All panels and grids share the same location, so only the current step's control is
            // made visible; steps 3 and 4 show grids instead of group boxes.
            grpStep.Visible = step == 0; grpTemplate.Visible = step == 1; grpFile.Visible = step == 2; grpFinish.Visible = step == 5;
            gridMap.Visible = step == 3; gridData.Visible = step == 4;
            // On step 0 a separate first-step button pair replaces Previous/Next. The Next caption
            // changes to a confirm label on step 4 and a save label on step 5.
            btnPrevious.Enabled = step > 0; btnPrevious.Visible = step != 0; btnNext.Visible = step != 0; btnPreviousFirstStep.Visible = step == 0; btnNextFirstStep.Visible = step == 0; btnNext.Text = step == 5 ? "ثبت نهایی" : step == 4 ? "تأیید اطلاعات" : "بعدی";
            btnSync.Visible = step == 0; cmbTables.Enabled = step == 0;

            // The grid steps get a larger window; the form is set back to Normal first so the new
            // client size applies to the visible window.
            Size formSize = (step == 3 || step == 4) ? new Size(1080, 570) : new Size(700, 330);
            if (WindowState != FormWindowState.Normal) WindowState = FormWindowState.Normal;
            ClientSize = formSize;
            CenterToScreen();

            // Rebinds gridData to the raw file, because step 4 replaces its source with the
            // validation preview.
            if (step == 2 && excel != null) { gridData.DataSource = excel; gridData.RetrieveStructure(); }
            if (step == 3 && mappingTable == null) BuildMappingGrid();
            // ShowValidation throws if no validation exists; Next reaches step 4 only after
            // CollectMappings has set it.
            if (step == 4) ShowValidation();
            if (step == 5)
            {
                int rowCount = excel == null ? 0 : excel.Rows.Count;
                lblFinishSummary.Text =
                    "جدول مقصد: " + (current == null ? "" : current.Caption) + Environment.NewLine +
                    "تعداد ردیف‌های فایل: " + rowCount + Environment.NewLine +
                    "ردیف‌های خطادار: " + (validation == null ? 0 : validation.ErrorRows) + Environment.NewLine +
                    "برای انتقال اطلاعات تأییدشده، دکمه ثبت نهایی را بزنید.";
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Each guard throws before step++, so a failed check leaves the wizard on the same
                // step and the catch below shows the message.
                if (step == 0 && current == null) throw new InvalidOperationException("جدول مقصد را انتخاب کنید");
                if (step == 2 && excel == null) throw new InvalidOperationException("فایل اکسل انتخاب نشده است");
                // Throws on bad or missing mappings, which keeps the user on step 3; on success it
                // also fills validation.
                if (step == 3) CollectMappings();
                if (step == 4 && (validation == null || validation.ErrorRows > 0)) throw new InvalidOperationException("ابتدا خطاهای داده‌ها را برطرف کنید (فایل را اصلاح و مجدد بارگذاری نمایید)");
                if (step == 5)
                {
                    // Answering No returns before the step changes or the screen refreshes.
                    if (MessageBox.Show("تمام ردیف‌های معتبر در جدول مقصد درج شوند؟", "تأیید ثبت", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                    // The returned count is the number of inserted rows reported to the user.
                    int count = document == null ? ImportEngine.Save(current, excel, maps) : MasterDetailImportEngine.Save(current, document, excel, maps);
                    MessageBox.Show(count + " ردیف با موفقیت درج شد");
                    // After a save the wizard restarts at step 0 with the table list reloaded.
                    step = 0;
                    LoadTables();
                }
                else step++;
                ShowStep();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "ورود اطلاعات", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            if (step > 0)
            {
                step--;
                ShowStep();
            }
        }

        private void btnClose_Click(object sender, EventArgs e) { Close(); }

        private void btnSync_Click(object sender, EventArgs e)
        {
            try { Metadata.Sync(); LoadTables(); step = 0; ShowStep(); lblStatus.Text = "تنظیمات با موفقیت همگام شد"; }
            catch (Exception ex) { MessageBox.Show(ex.Message, "خطای همگام‌سازی", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void btnTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                if (current == null) throw new InvalidOperationException("جدولی انتخاب نشده است");
                // A blank table name falls back to "Table" so the file name is never built from an
                // empty name.
                string tableName = string.IsNullOrWhiteSpace(current.Name) ? "Table" : current.Name;
                string safeTableName = MakeSafeFileName(tableName);
                // For example, name "Sales/Items" with Id 7 gives
                // "Torrevan_Import_Sales_Items_7.xlsx".
                string defaultName = "Torrevan_Import_" + safeTableName + "_" + current.Id + ".xlsx";
                saveTemplate.FileName = defaultName;
                saveTemplate.DefaultExt = "xlsx";
                saveTemplate.AddExtension = true;
                saveTemplate.OverwritePrompt = true;
                if (saveTemplate.ShowDialog(this) != DialogResult.OK) return;
                ExcelServices.Template(saveTemplate.FileName, fields);
                lblStatus.Text = "فایل نمونه ذخیره شد: " + saveTemplate.FileName;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "ذخیره فایل نمونه", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private static string MakeSafeFileName(string name)
        {
            // Every character the OS forbids in file names becomes an underscore; then spaces and
            // trailing dots are stripped, e.g. " Orders. " becomes "Orders".
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Trim().TrimEnd('.');
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                if (openExcel.ShowDialog() != DialogResult.OK) return;
                // Clearing mappingTable forces the mapping grid to be rebuilt for the new file's
                // columns when step 3 is shown.
                excel = ExcelServices.Read(openExcel.FileName); mappingTable = null;
                txtFile.Text = openExcel.FileName; gridData.DataSource = excel; gridData.RetrieveStructure();
                lblStatus.Text = excel.Rows.Count + " ردیف و " + excel.Columns.Count + " ستون خوانده شد";
            }
            catch (Exception ex) { excel = null; MessageBox.Show(ex.Message, "خواندن اکسل", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void BuildMappingGrid()
        {
            if (excel == null) return;
            mappingTable = new DataTable();
            mappingTable.Columns.Add("ExcelColumn", typeof(string));
            mappingTable.Columns.Add("SampleValue", typeof(string));
            mappingTable.Columns.Add("TargetField", typeof(string));
            // The column position is stored so each mapping points at an Excel column by index,
            // even if header names repeat.
            mappingTable.Columns.Add("SourceColumnIndex", typeof(int));

            for (int i = 0; i < excel.Columns.Count; i++)
            {
                var col = excel.Columns[i];
                // Auto-selects the first field that matches the header after
                // ImportEngine.Normalize in any of four ways: role-prefixed name
                // ("Master."/"Detail."), bare name if no other field shares it, role-prefixed
                // caption with the Persian prefixes, or bare caption if unique. E.g. with "Code"
                // on both master and detail, header "Code" matches nothing, while "Detail.Code"
                // picks the detail field.
                var selected = fields.FirstOrDefault(f =>
                    ImportEngine.Normalize((f.TargetRole == Apps.DPI.TorrevanDesigner.Core.DocumentTableRole.Detail ? "Detail." : "Master.") + f.Name) == ImportEngine.Normalize(col.ColumnName) ||
                    (!fields.Count(x => x.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase)).Equals(1) ? false : ImportEngine.Normalize(f.Name) == ImportEngine.Normalize(col.ColumnName)) ||
                    ImportEngine.Normalize((f.TargetRole == Apps.DPI.TorrevanDesigner.Core.DocumentTableRole.Detail ? "جزئیات." : "سربرگ.") + f.Caption) == ImportEngine.Normalize(col.ColumnName) ||
                    (fields.Count(x => x.Caption.Equals(f.Caption, StringComparison.OrdinalIgnoreCase)) == 1 && ImportEngine.Normalize(f.Caption) == ImportEngine.Normalize(col.ColumnName)));
                // The sample is the first data row's value, or empty when the file has no rows; an
                // empty target means unmapped, otherwise it holds the field Id as text.
                mappingTable.Rows.Add(col.ColumnName, excel.Rows.Count == 0 ? "" : Convert.ToString(excel.Rows[0][i]), selected == null ? "" : selected.Id.ToString(), i);
            }

            gridMap.DataSource = mappingTable; gridMap.RetrieveStructure();
            var excelCol = gridMap.RootTable.Columns["ExcelColumn"];
            excelCol.Caption = "ستون فایل اکسل"; excelCol.EditType = Janus.Windows.GridEX.EditType.NoEdit; excelCol.Width = 240; excelCol.AllowSort = false;
            var sampleCol = gridMap.RootTable.Columns["SampleValue"];
            sampleCol.Caption = "مقدار نمونه"; sampleCol.EditType = Janus.Windows.GridEX.EditType.NoEdit; sampleCol.Width = 260; sampleCol.AllowSort = false;
            var targetCol = gridMap.RootTable.Columns["TargetField"];
            targetCol.Caption = "فیلد مقصد (عنوان فارسی / نام ستون)"; targetCol.Width = 380; targetCol.HasValueList = true; targetCol.EditType = Janus.Windows.GridEX.EditType.Combo; targetCol.AllowSort = false;
            // The empty key is the "not selected" entry that CollectMappings skips.
            targetCol.ValueList.Add("", "— انتخاب نشده —");
            foreach (var f in fields)
            {
                string caption = string.IsNullOrWhiteSpace(f.Caption) ? f.Name : f.Caption.Trim();
                // The role prefix is shown only for master/detail documents, where the same field
                // name can appear in both roles.
                string text = (document == null ? "" : f.TargetRole == Apps.DPI.TorrevanDesigner.Core.DocumentTableRole.Detail ? "جزئیات: " : "سربرگ: ") + caption + " (" + f.Name + ")";
                targetCol.ValueList.Add(f.Id.ToString(), text);
            }
            gridMap.RootTable.Columns["SourceColumnIndex"].Visible = false;
        }

        private void CollectMappings()
        {
            // Commits any cell still being edited so the combo choice reaches mappingTable before
            // it is read.
            gridMap.UpdateData();
            if (excel == null || mappingTable == null) throw new InvalidOperationException("فایل خوانده نشده است");
            maps.Clear();
            foreach (DataRow row in mappingTable.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                string targetValue = Convert.ToString(row["TargetField"]);
                if (string.IsNullOrWhiteSpace(targetValue)) continue;
                // Targets are matched by the Id text stored in the grid's value list.
                var field = fields.FirstOrDefault(f => f.Id.ToString() == targetValue);
                if (field == null) throw new InvalidOperationException("فیلد نامعتبر: " + targetValue);
                int index = Convert.ToInt32(row["SourceColumnIndex"]);
                // The index must still fall inside the loaded file's columns.
                if (index < 0 || index >= excel.Columns.Count) throw new InvalidOperationException("شماره ستون اکسل نامعتبر است");
                maps.Add(new Mapping { SourceIndex = index, Field = field });
            }
            if (maps.Count == 0) throw new InvalidOperationException("حداقل یک ستون مقصد انتخاب کنید");
            // Two Excel columns mapped to one field are rejected.
            if (maps.GroupBy(x => x.Field.Id).Any(g => g.Count() > 1)) throw new InvalidOperationException("هر فیلد مقصد فقط یک‌بار می‌تواند انتخاب شود");
            // A required field with no default must be mapped; one with a default may stay
            // unmapped.
            foreach (var required in fields.Where(f => f.Required && string.IsNullOrWhiteSpace(f.DefaultValue)))
                if (!maps.Any(m => m.Field.Id == required.Id)) throw new InvalidOperationException("فیلد اجباری نگاشت نشده: " + required.Caption);
            // Validation runs here, on leaving step 3, so step 4 only displays the stored result.
            validation = document == null ? ImportEngine.Validate(excel, maps) : MasterDetailImportEngine.Validate(document, excel, maps);
        }

        private void ShowValidation()
        {
            if (validation == null) throw new InvalidOperationException("نگاشت‌ها هنوز اعتبارسنجی نشده‌اند");
            gridData.DataSource = validation.Preview; gridData.RetrieveStructure();
            gridData.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            // The error-description column is found by its Persian header key and widened for long
            // messages.
            foreach (GridEXColumn c in gridData.RootTable.Columns) if (c.Key == "شرح خطا") c.Width = 330;
            lblStatus.Text = "کل ردیف‌ها: " + excel.Rows.Count + " | ردیف خطادار: " + validation.ErrorRows;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container before the base form cleanup.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpStep;
        private System.Windows.Forms.GroupBox grpTemplate;
        private System.Windows.Forms.GroupBox grpFile;
        private System.Windows.Forms.GroupBox grpFinish;
        private System.Windows.Forms.Label lblTemplateHelp;
        private System.Windows.Forms.Label lblFileHelp;
        private System.Windows.Forms.Label lblFinishSummary;
        private System.Windows.Forms.ComboBox cmbTables;
        private System.Windows.Forms.Label lblTable;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblStage;
        private System.Windows.Forms.Button btnPrevious;
        private System.Windows.Forms.Button btnPreviousFirstStep;
        private System.Windows.Forms.Button btnNextFirstStep;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnTemplate;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.TextBox txtFile;
        /// <summary>
        /// Editable grid for step 3, bound to mappingTable.
        /// </summary>
        private GridEX gridMap;
        /// <summary>
        /// Read-only grid bound to the raw file or to the validation preview.
        /// </summary>
        private GridEX gridData;
        private System.Windows.Forms.OpenFileDialog openExcel;
        private System.Windows.Forms.SaveFileDialog saveTemplate;

        /// <summary>
        /// Builds the controls. The step panels and both grids are placed at the same point and
        /// overlap, relying on ShowStep to show one at a time. The first-step buttons share the
        /// Previous/Next click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grpStep = new System.Windows.Forms.GroupBox();
            this.grpTemplate = new System.Windows.Forms.GroupBox();
            this.grpFile = new System.Windows.Forms.GroupBox();
            this.grpFinish = new System.Windows.Forms.GroupBox();
            this.lblTemplateHelp = new System.Windows.Forms.Label();
            this.lblFileHelp = new System.Windows.Forms.Label();
            this.lblFinishSummary = new System.Windows.Forms.Label();
            this.cmbTables = new System.Windows.Forms.ComboBox();
            this.lblTable = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStage = new System.Windows.Forms.Label();
            this.btnPrevious = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnPreviousFirstStep = new System.Windows.Forms.Button();
            this.btnNextFirstStep = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnTemplate = new System.Windows.Forms.Button();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnSync = new System.Windows.Forms.Button();
            this.txtFile = new System.Windows.Forms.TextBox();
            this.gridMap = new Janus.Windows.GridEX.GridEX();
            this.gridData = new Janus.Windows.GridEX.GridEX();
            this.openExcel = new System.Windows.Forms.OpenFileDialog();
            this.saveTemplate = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.gridMap)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).BeginInit();
            this.SuspendLayout();
            // General
            this.Text = "ویزارد ورود اطلاعات اکسل باتیز";
            this.ClientSize = new System.Drawing.Size(700, 330);
            this.MinimumSize = new System.Drawing.Size(650, 300);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            // Stage
            this.lblStage.Location = new System.Drawing.Point(25, 15);
            this.lblStage.Size = new System.Drawing.Size(650, 32);
            this.lblStage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblStage.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.lblStage.Text = "مرحله ۱: انتخاب جدول";
            // Step 1
            this.grpStep.Location = new System.Drawing.Point(25, 67);
            this.grpStep.Size = new System.Drawing.Size(650, 110);
            this.grpStep.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grpStep.Text = "تنظیمات ورود اطلاعات";
            this.lblTable.Location = new System.Drawing.Point(520, 42);
            this.lblTable.Size = new System.Drawing.Size(100, 23);
            this.lblTable.Text = "جدول مقصد:";
            this.cmbTables.Location = new System.Drawing.Point(125, 39);
            this.cmbTables.Size = new System.Drawing.Size(380, 27);
            this.cmbTables.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTables.SelectedIndexChanged += new System.EventHandler(this.cmbTables_SelectedIndexChanged);
            this.grpStep.Controls.Add(this.lblTable);
            this.grpStep.Controls.Add(this.cmbTables);
            // Step 2
            this.grpTemplate.Location = new System.Drawing.Point(25, 67);
            this.grpTemplate.Size = new System.Drawing.Size(650, 150);
            this.grpTemplate.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grpTemplate.Text = "دریافت فایل نمونه";
            this.lblTemplateHelp.Location = new System.Drawing.Point(50, 31);
            this.lblTemplateHelp.Size = new System.Drawing.Size(550, 25);
            this.lblTemplateHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblTemplateHelp.Text = "فایل نمونه متناسب با فیلدهای جدول انتخابی ساخته می‌شود.";
            this.btnTemplate.Location = new System.Drawing.Point(215, 73);
            this.btnTemplate.Size = new System.Drawing.Size(220, 42);
            this.btnTemplate.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnTemplate.Text = "دریافت فایل نمونه اکسل";
            this.btnTemplate.Click += new System.EventHandler(this.btnTemplate_Click);
            this.grpTemplate.Controls.Add(this.lblTemplateHelp);
            this.grpTemplate.Controls.Add(this.btnTemplate);
            // Step 3
            this.grpFile.Location = new System.Drawing.Point(25, 67);
            this.grpFile.Size = new System.Drawing.Size(650, 150);
            this.grpFile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grpFile.Text = "بارگذاری فایل اکسل";
            this.lblFileHelp.Location = new System.Drawing.Point(35, 28);
            this.lblFileHelp.Size = new System.Drawing.Size(580, 24);
            this.lblFileHelp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblFileHelp.Text = "فایل تکمیل‌شده اکسل را انتخاب کنید.";
            this.txtFile.Location = new System.Drawing.Point(175, 79);
            this.txtFile.Size = new System.Drawing.Size(425, 25);
            this.txtFile.ReadOnly = true;
            this.txtFile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.btnBrowse.Location = new System.Drawing.Point(24, 76);
            this.btnBrowse.Size = new System.Drawing.Size(140, 32);
            this.btnBrowse.Text = "انتخاب فایل اکسل";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            this.grpFile.Controls.Add(this.lblFileHelp);
            this.grpFile.Controls.Add(this.txtFile);
            this.grpFile.Controls.Add(this.btnBrowse);
            // Step 6
            this.grpFinish.Location = new System.Drawing.Point(25, 67);
            this.grpFinish.Size = new System.Drawing.Size(650, 150);
            this.grpFinish.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grpFinish.Text = "آماده ثبت نهایی";
            this.lblFinishSummary.Location = new System.Drawing.Point(35, 30);
            this.lblFinishSummary.Size = new System.Drawing.Size(580, 95);
            this.lblFinishSummary.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblFinishSummary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblFinishSummary.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblFinishSummary.Text = "برای ثبت اطلاعات در دیتابیس مقصد، دکمه ثبت نهایی را انتخاب کنید.";
            this.grpFinish.Controls.Add(this.lblFinishSummary);
            // Grids
            this.gridMap.Location = new System.Drawing.Point(25, 67);
            this.gridMap.Size = new System.Drawing.Size(650, 174);
            this.gridMap.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridMap.Name = "gridMap";
            this.gridMap.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.gridMap.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
            this.gridMap.AlternatingColors = true;
            this.gridMap.GroupByBoxVisible = false;
            this.gridMap.AllowAddNew = Janus.Windows.GridEX.InheritableBoolean.False;
            this.gridMap.AllowDelete = Janus.Windows.GridEX.InheritableBoolean.False;
            this.gridMap.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.True;
            this.gridData.Location = new System.Drawing.Point(25, 67);
            this.gridData.Size = new System.Drawing.Size(650, 174);
            this.gridData.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridData.Name = "gridData";
            this.gridData.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.gridData.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
            this.gridData.AlternatingColors = true;
            this.gridData.GroupByBoxVisible = false;
            this.gridData.AllowAddNew = Janus.Windows.GridEX.InheritableBoolean.False;
            this.gridData.AllowDelete = Janus.Windows.GridEX.InheritableBoolean.False;
            this.gridData.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            // Status/buttons
            this.lblStatus.Location = new System.Drawing.Point(25, 244);
            this.lblStatus.Size = new System.Drawing.Size(650, 25);
            this.lblStatus.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblStatus.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.btnPrevious.Location = new System.Drawing.Point(25, 285);
            this.btnPrevious.Size = new System.Drawing.Size(95, 30);
            this.btnPrevious.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnPrevious.Text = "قبلی";
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            this.btnNext.Location = new System.Drawing.Point(145, 285);
            this.btnNext.Size = new System.Drawing.Size(105, 30);
            this.btnNext.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnNext.Text = "بعدی";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            this.btnPreviousFirstStep.Name = "btnPreviousFirstStep";
            this.btnPreviousFirstStep.Location = new System.Drawing.Point(230, 285);
            this.btnPreviousFirstStep.Size = new System.Drawing.Size(95, 30);
            this.btnPreviousFirstStep.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnPreviousFirstStep.Text = "قبلی";
            this.btnPreviousFirstStep.Enabled = false;
            this.btnPreviousFirstStep.Click += new System.EventHandler(this.btnPrevious_Click);
            this.btnNextFirstStep.Name = "btnNextFirstStep";
            this.btnNextFirstStep.Location = new System.Drawing.Point(350, 285);
            this.btnNextFirstStep.Size = new System.Drawing.Size(105, 30);
            this.btnNextFirstStep.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnNextFirstStep.Text = "بعدی";
            this.btnNextFirstStep.Click += new System.EventHandler(this.btnNext_Click);
            this.btnSync.Location = new System.Drawing.Point(25, 285);
            this.btnSync.Size = new System.Drawing.Size(190, 30);
            this.btnSync.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnSync.Text = "همگام‌سازی تنظیمات";
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            this.btnClose.Location = new System.Drawing.Point(575, 285);
            this.btnClose.Size = new System.Drawing.Size(100, 30);
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnClose.Text = "خروج";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.openExcel.Filter = "Excel files|*.xlsx;*.xls";
            this.saveTemplate.Filter = "Excel files|*.xlsx";
            this.saveTemplate.FileName = "Torrevan_Import.xlsx";
            this.saveTemplate.OverwritePrompt = true;
            // Add
            this.Controls.Add(this.lblStage);
            this.Controls.Add(this.grpStep);
            this.Controls.Add(this.grpTemplate);
            this.Controls.Add(this.grpFile);
            this.Controls.Add(this.grpFinish);
            this.Controls.Add(this.gridMap);
            this.Controls.Add(this.gridData);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnPrevious);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnPreviousFirstStep);
            this.Controls.Add(this.btnNextFirstStep);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.btnClose);
            this.Load += new System.EventHandler(this.FormExcelImportWizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridMap)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridData)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
