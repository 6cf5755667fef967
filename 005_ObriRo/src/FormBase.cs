/*
 * A fixed-size, centred, right-to-left base form with a pale blue background. A timer starts in
 * the constructor and raises Opacity on each tick until the form is fully opaque. Key events are
 * routed to the form itself.
 */
using System;
using System.Windows.Forms;

namespace ObriRo
{
    public class FormBase : Form
    {
        private Timer time1;
        private System.ComponentModel.IContainer components;

        public FormBase()
        {
            components = new System.ComponentModel.Container();
            // Passing the container adds the timer to it, so both share one lifetime.
            time1 = new Timer(components);
            // Layout is suspended while many properties change, then resumed without forcing an
            // immediate layout pass.
            SuspendLayout();
            
            //
            // time1
            //
            time1.Enabled = true;
            time1.Tick += new System.EventHandler(this.time1_Tick);
            // 
            // frmBase
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(221, 236, 250);
            ClientSize = new System.Drawing.Size(464, 254);
            Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // Lets the form's key handlers see keystrokes before the focused child control does.
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmBase";
            Padding = new System.Windows.Forms.Padding(5);
            RightToLeft = RightToLeft.Yes;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Tag = "9999";
            this.Load += new System.EventHandler(this.FormBase_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmBase_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.frmBase_KeyPress);
            ResumeLayout(false);
        }

        /// <summary>
        /// Each tick adds 0.2 to Opacity, so a form starting near 0 becomes opaque after about five
        /// ticks. The timer is then switched off.
        /// </summary>
        private void time1_Tick(object sender, EventArgs e)
        {
            this.Opacity += 0.2;
            if (this.Opacity >= 1) time1.Enabled = false;
        }

        private void FormBase_Load(object sender, EventArgs e)
        {
        }

        private void frmBase_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.F3)
            { 
            }
        }

        private void frmBase_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (ModifierKeys == Keys.Shift)
            {
            }
        }
    }
}
