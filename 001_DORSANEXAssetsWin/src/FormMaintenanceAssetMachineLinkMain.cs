/*
 * Builds an empty form shell: a 1144×568 client area, Tahoma 9 font with font-based scaling,
 * right-to-left layout, a fixed tag and a title. It adds no controls.
 */
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// ارتباط ماشین‌آلات با دارایی ثابت
    /// </summary>
    public class FormMaintenanceAssetMachineLinkMain : FormBase
    {
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceAssetMachineLinkMain() { InitializeComponent(); }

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
            this.Name = "FormMaintenanceAssetMachineLinkMain";
            this.RightToLeftLayout = true;
            this.Tag = "0929";
            this.Text = "ارتباط ماشین\u200Cآلات با دارایی ثابت";
            this.ResumeLayout(false);
        }
    }
}
