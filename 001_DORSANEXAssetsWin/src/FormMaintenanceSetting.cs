/*
 * Sets up a bare form with a 1144×568 client area, Tahoma 9 font scaled by font, right-to-left
 * layout, a tag and a title. It holds no controls or handlers.
 */
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// تنظیمات نگهداری و تعمیرات
    /// </summary>
    public class FormMaintenanceSetting : FormBase
    {
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceSetting() { InitializeComponent(); }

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
            this.Name = "FormMaintenanceSetting";
            this.RightToLeftLayout = true;
            this.Tag = "0930";
            this.Text = "تنظیمات نگهداری و تعمیرات";
            this.ResumeLayout(false);
        }
    }
}
