/*
 * Builds an empty form shell: a 1144×568 client area, Tahoma 9 font with font-based scaling,
 * right-to-left layout, a fixed tag and a title. It adds no controls.
 */
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// بررسی فنی و تعیین تکلیف
    /// </summary>
    public class FormMaintenanceTechnicalInspectionMain : FormBase
    {
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceTechnicalInspectionMain() { InitializeComponent(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1144, 568);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.Name = "FormMaintenanceTechnicalInspectionMain";
            this.RightToLeftLayout = true;
            this.Tag = "0933";
            this.Text = "بررسی فنی و تعیین تکلیف";
            this.ResumeLayout(false);
        }
    }
}
