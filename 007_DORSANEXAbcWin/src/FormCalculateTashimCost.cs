/*
 * Lists DoreMali records in a read-only upper grid and, for the selected one, its
 * CalculateTashimDetail rows in an editable lower grid. Moving the position of DoreMaliBS reloads
 * the detail rows and enables them and the calculate button only when the record's IsJari is true.
 * Calculate checks the ticked rows and their OrderNo values, saves every detail row, then calls
 * RebuildByDoreMali for each ticked row of type "1", in OrderNo order.
 */
using System;
using System.Data;
using System.Drawing;
using Dorsanex.Win;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.UI.Dock;
using Janus.Windows.GridEX;
using DORSANEX.CommonLibrary;
using System.Data.SqlClient;

namespace DORSANEX.AbcWin
{
    public class FormCalculateTashimCost : Dorsanex.Win.FormBase
    {
        private Janus.Windows.GridEX.GridEX GrdDoreMali;
        private ToolStrip toolStrip1;
        private ToolStripButton bbtnCancel;
        private ToolStripButton btnCalculate;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButton1;
        private Janus.Windows.GridEX.GridEX GrdCalculateTashim;
        private BindingSource DoreMaliBS;
        private BindingSource CalculateTashimCostBS;
        private ToolStripButton btnVakeshi;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton toolStripButton3;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton toolStripButton4;
        private System.ComponentModel.IContainer components = null;
        public FormCalculateTashimCost()
        {
            InitializeComponent();

            // LoadData uses DoreMaliBS and GrdDoreMali, which exist only after
            // InitializeComponent.
            LoadData();
        }

        private void bbtnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void gridEX1_FormattingRow(object sender, RowLoadEventArgs e)
        {

        }

        private void btnVakeshi_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            DoreMaliBS.DataSource = ABCDoreMaliDAL.SelectAll();
            GrdDoreMali.Refetch();
        }

        private void DoreMaliBS_PositionChanged(object sender, EventArgs e)
        {
            // With no records it returns early, so the detail grid and the calculate button keep
            // their previous state.
            if (DoreMaliBS.Count == 0)
                return;

            ABCDoreMaliModel model = (ABCDoreMaliModel)DoreMaliBS.Current;

            // For a record whose IsJari is false, both the button and the detail grid are
            // disabled, so calculation can run only for records where it is true.
            btnCalculate.Enabled = model.IsJari;
            GrdCalculateTashim.Enabled = model.IsJari;

            // Detail rows are fetched by the selected GDoreMaliID together with AHelper.GuCode.
            CalculateTashimCostBS.DataSource = CalculateTashimDetailDAL.SelectByGDoreMaliID(model.GDoreMaliID, AHelper.GuCode);
            GrdCalculateTashim.Refetch();
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            // Focus leaves the detail grid before its rows are read.
            GrdDoreMali.Focus();

            List<CalculateTashimDetailModel> ListTrue = new List<CalculateTashimDetailModel>();
            List<CalculateTashimDetailModel> ListFalse = new List<CalculateTashimDetailModel>();

            foreach (GridEXRow item in GrdCalculateTashim.GetRows())
            {
                CalculateTashimDetailModel model = (CalculateTashimDetailModel)item.DataRow;
                // A ticked row must have a nonzero OrderNo, and an unticked row must have OrderNo
                // 0. The first violation shows an error and stops before anything is saved.
                if (model.CheckBox == true)
                {
                    if (model.OrderNo == 0)
                    {
                        FMessageBox.Show("ترتيب در رکورد انتخاب شده نميتواند برابر با 0 يا خالي باشد", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    ListTrue.Add(model);
                }
                else
                {
                    if (model.OrderNo != 0)
                    {
                        FMessageBox.Show("براي تغيير ترتيب رکورد بايد چک باکس تيک خورده باشد", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    ListFalse.Add(model);
                }
            }

            // Collects OrderNo values shared by more than one ticked row. For example, orders 1,
            // 2, 2 give the list [2] and the click is rejected.
            List<int> ListTedad = ListTrue.GroupBy(x => x.OrderNo).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (ListTedad.Any())
            {
                FMessageBox.Show("ترتيب رکورد هاي انتخاب شده نميتوانند برابر باشند", "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Every check has passed by this point, so a rejected click writes nothing. Ticked
            // rows are saved before unticked ones.
            foreach (CalculateTashimDetailModel item in ListTrue)
            {
                item.LastUpdatedBy = AHelper.GuCode;
                CalculateTashimDetailDAL.Update(item);
            }

            foreach (CalculateTashimDetailModel item in ListFalse)
            {
                item.LastUpdatedBy = AHelper.GuCode;
                CalculateTashimDetailDAL.Update(item);
            }

            ABCDoreMaliModel dorMali = (ABCDoreMaliModel)DoreMaliBS.Current;
            // Ticked rows are handled in ascending OrderNo. Only CalculateTypeCode "1" triggers a
            // rebuild.
            foreach (CalculateTashimDetailModel item in ListTrue.OrderBy(x => x.OrderNo))
            {
                if (item.CalculateTypeCode == "1")
                {
                    // The model carries only the current GDoreMaliID. Each qualifying row
                    // therefore makes the same call for the selected record.
                    TashimCostSanadradModel tashimModel = new TashimCostSanadradModel();
                    tashimModel.GDoreMaliID = dorMali.GDoreMaliID;
                    CalculateTashimDetailDAL.RebuildByDoreMali(tashimModel);
                }
            }


            // Shown after the saves whether or not any rebuild ran.
            FMessageBox.Show("محاسبه با موفقیت انجام شد", "تایید", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns the two binding sources created in InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout GrdDoreMali_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCalculateTashimCost));
            Janus.Windows.GridEX.GridEXLayout GrdCalculateTashim_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            this.GrdDoreMali = new Janus.Windows.GridEX.GridEX();
            this.DoreMaliBS = new System.Windows.Forms.BindingSource(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnCalculate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnVakeshi = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bbtnCancel = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.GrdCalculateTashim = new Janus.Windows.GridEX.GridEX();
            this.CalculateTashimCostBS = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.GrdDoreMali)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DoreMaliBS)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdCalculateTashim)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CalculateTashimCostBS)).BeginInit();
            this.SuspendLayout();
            // 
            // GrdDoreMali
            // 
            this.GrdDoreMali.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.GrdDoreMali.DataSource = this.DoreMaliBS;
            this.GrdDoreMali.DefaultFilterRowComparison = Janus.Windows.GridEX.FilterConditionOperator.Contains;
            GrdDoreMali_DesignTimeLayout.LayoutString = resources.GetString("GrdDoreMali_DesignTimeLayout.LayoutString");
            this.GrdDoreMali.DesignTimeLayout = GrdDoreMali_DesignTimeLayout;
            this.GrdDoreMali.Dock = System.Windows.Forms.DockStyle.Top;
            this.GrdDoreMali.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.GrdDoreMali.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.GrdDoreMali.GroupByBoxVisible = false;
            this.GrdDoreMali.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.GrdDoreMali.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
            this.GrdDoreMali.Location = new System.Drawing.Point(0, 39);
            this.GrdDoreMali.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.GrdDoreMali.Name = "GrdDoreMali";
            this.GrdDoreMali.RecordNavigator = true;
            this.GrdDoreMali.RowFormatStyle.BackColor = System.Drawing.SystemColors.Menu;
            this.GrdDoreMali.RowFormatStyle.BackColorGradient = System.Drawing.Color.White;
            this.GrdDoreMali.RowHeaderContent = Janus.Windows.GridEX.RowHeaderContent.Position;
            this.GrdDoreMali.RowHeaders = Janus.Windows.GridEX.InheritableBoolean.True;
            this.GrdDoreMali.Size = new System.Drawing.Size(1027, 190);
            this.GrdDoreMali.TabIndex = 22;
            this.GrdDoreMali.TableHeaderFormatStyle.BackColor = System.Drawing.Color.White;
            this.GrdDoreMali.TableHeaderFormatStyle.BackColorGradient = System.Drawing.Color.White;
            this.GrdDoreMali.TableHeaders = Janus.Windows.GridEX.InheritableBoolean.False;
            this.GrdDoreMali.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.GrdDoreMali.VisualStyleAreas.HeadersStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.GrdDoreMali.VisualStyleAreas.ScrollBarsStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            // 
            // DoreMaliBS
            // 
            this.DoreMaliBS.DataSource = typeof(DORSANEX.AbcModel.ABCDoreMaliModel);
            this.DoreMaliBS.PositionChanged += new System.EventHandler(this.DoreMaliBS_PositionChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCalculate,
            this.toolStripSeparator2,
            this.btnVakeshi,
            this.toolStripSeparator1,
            this.bbtnCancel});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1027, 39);
            this.toolStrip1.TabIndex = 23;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnCalculate
            // 
            this.btnCalculate.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnCalculate.Image = global::DORSANEX.AbcWin.Properties.Resources.Bime;
            this.btnCalculate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new System.Drawing.Size(96, 36);
            this.btnCalculate.Text = "محاسبات";
            this.btnCalculate.ToolTipText = "F6";
            this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
            // 
            // btnVakeshi
            // 
            this.btnVakeshi.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnVakeshi.Image = ((System.Drawing.Image)(resources.GetObject("btnVakeshi.Image")));
            this.btnVakeshi.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnVakeshi.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVakeshi.Name = "btnVakeshi";
            this.btnVakeshi.Size = new System.Drawing.Size(116, 36);
            this.btnVakeshi.Text = "به روز رسانی";
            this.btnVakeshi.Click += new System.EventHandler(this.btnVakeshi_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // bbtnCancel
            // 
            this.bbtnCancel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.bbtnCancel.Image = ((System.Drawing.Image)(resources.GetObject("bbtnCancel.Image")));
            this.bbtnCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bbtnCancel.Name = "bbtnCancel";
            this.bbtnCancel.Size = new System.Drawing.Size(70, 36);
            this.bbtnCancel.Text = "خروج";
            this.bbtnCancel.ToolTipText = "Esc";
            this.bbtnCancel.Click += new System.EventHandler(this.bbtnCancel_Click);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripSeparator6,
            this.toolStripButton3,
            this.toolStripSeparator5,
            this.toolStripButton4});
            this.toolStrip2.Location = new System.Drawing.Point(0, 229);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1027, 39);
            this.toolStrip2.TabIndex = 24;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton1.Image = global::DORSANEX.AbcWin.Properties.Resources.address_f2;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(102, 36);
            this.toolStripButton1.Text = "نمایش فرم";
            this.toolStripButton1.ToolTipText = "F6";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 39);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(70, 36);
            this.toolStripButton3.Text = "حذف";
            this.toolStripButton3.ToolTipText = "F8";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 39);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
            this.toolStripButton4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(116, 36);
            this.toolStripButton4.Text = "به روز رسانی";
            // 
            // GrdCalculateTashim
            // 
            this.GrdCalculateTashim.AutoEdit = true;
            this.GrdCalculateTashim.DataSource = this.CalculateTashimCostBS;
            this.GrdCalculateTashim.DefaultFilterRowComparison = Janus.Windows.GridEX.FilterConditionOperator.Contains;
            GrdCalculateTashim_DesignTimeLayout.LayoutString = resources.GetString("GrdCalculateTashim_DesignTimeLayout.LayoutString");
            this.GrdCalculateTashim.DesignTimeLayout = GrdCalculateTashim_DesignTimeLayout;
            this.GrdCalculateTashim.Dock = System.Windows.Forms.DockStyle.Top;
            this.GrdCalculateTashim.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.GrdCalculateTashim.GroupByBoxVisible = false;
            this.GrdCalculateTashim.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.GrdCalculateTashim.HideSelection = Janus.Windows.GridEX.HideSelection.Highlight;
            this.GrdCalculateTashim.Location = new System.Drawing.Point(0, 268);
            this.GrdCalculateTashim.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.GrdCalculateTashim.Name = "GrdCalculateTashim";
            this.GrdCalculateTashim.RecordNavigator = true;
            this.GrdCalculateTashim.RowFormatStyle.BackColor = System.Drawing.SystemColors.Menu;
            this.GrdCalculateTashim.RowFormatStyle.BackColorGradient = System.Drawing.Color.White;
            this.GrdCalculateTashim.RowHeaderContent = Janus.Windows.GridEX.RowHeaderContent.Position;
            this.GrdCalculateTashim.RowHeaders = Janus.Windows.GridEX.InheritableBoolean.True;
            this.GrdCalculateTashim.Size = new System.Drawing.Size(1027, 190);
            this.GrdCalculateTashim.TabIndex = 25;
            this.GrdCalculateTashim.TableHeaderFormatStyle.BackColor = System.Drawing.Color.White;
            this.GrdCalculateTashim.TableHeaderFormatStyle.BackColorGradient = System.Drawing.Color.White;
            this.GrdCalculateTashim.TableHeaders = Janus.Windows.GridEX.InheritableBoolean.False;
            this.GrdCalculateTashim.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.GrdCalculateTashim.VisualStyleAreas.HeadersStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.GrdCalculateTashim.VisualStyleAreas.ScrollBarsStyle = Janus.Windows.GridEX.VisualStyle.Office2007;
            this.GrdCalculateTashim.FormattingRow += new Janus.Windows.GridEX.RowLoadEventHandler(this.gridEX1_FormattingRow);
            // 
            // CalculateTashimCostBS
            // 
            this.CalculateTashimCostBS.DataSource = typeof(DORSANEX.AbcModel.CalculateTashimDetailModel);
            // 
            // FormCalculateTashimCost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1027, 465);
            this.Controls.Add(this.GrdCalculateTashim);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.GrdDoreMali);
            this.Controls.Add(this.toolStrip1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormCalculateTashimCost";
            this.Text = "محاسبه هزینه تسهیم";
            ((System.ComponentModel.ISupportInitialize)(this.GrdDoreMali)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DoreMaliBS)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GrdCalculateTashim)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CalculateTashimCostBS)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
