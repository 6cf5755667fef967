/*
 * Creates an empty form shell with a 1144×568 client area, Tahoma 9 font scaled by font,
 * right-to-left layout, a fixed tag and a title. No controls are added.
 */
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// بازکردن قطعه و تحویل به انبار
    /// </summary>
    public class FormMaintenancePartRemovalMain : FormBase
    {
        private System.ComponentModel.IContainer components = null;

        public FormMaintenancePartRemovalMain() { InitializeComponent(); }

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
            this.Name = "FormMaintenancePartRemovalMain";
            this.RightToLeftLayout = true;
            this.Tag = "0932";
            this.Text = "بازکردن قطعه و تحویل به انبار";
            this.ResumeLayout(false);
        }
    }
}
