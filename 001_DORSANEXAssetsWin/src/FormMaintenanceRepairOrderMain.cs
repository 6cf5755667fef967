/*
 * Builds an empty form shell: a 1144×568 client area, Tahoma 9 font with font-based scaling,
 * right-to-left layout, a fixed tag and a title. It adds no controls.
 */
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// ثبت خرابی و درخواست تعمیر
    /// </summary>
    public class FormMaintenanceRepairOrderMain : FormBase
    {
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceRepairOrderMain() { InitializeComponent(); }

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
            this.Name = "FormMaintenanceRepairOrderMain";
            this.RightToLeftLayout = true;
            this.Tag = "0931";
            this.Text = "ثبت خرابی و درخواست تعمیر";
            this.ResumeLayout(false);
        }
    }
}
