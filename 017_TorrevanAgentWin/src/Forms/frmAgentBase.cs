/*
 * Provides a right-to-left base window that later screens derive from: a top toolbar of text-only
 * command buttons, a bottom status bar and a fill panel for content. The constructor wires each
 * standard button to an empty virtual handler, so a derived form overrides only the actions it
 * supports and adds its own controls to the body panel. SetStatus is the shared way to write to
 * the status bar, and CreateButton lets subclasses build buttons that match the built-in ones.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrevan.Agent.Win.Forms
{
    /// <summary>
    /// Base form for Torrevan agent screens.
    /// </summary>
    public class frmAgentBase : Form
    {
        /// <summary>
        /// These fields are readonly and assigned only in the constructor, so derived constructors
        /// can hide the controls or insert items around them but cannot replace them.
        /// </summary>
        protected readonly ToolStrip MainToolStrip;
        protected readonly ToolStripButton btnNew;
        protected readonly ToolStripButton btnEdit;
        protected readonly ToolStripButton btnSave;
        protected readonly ToolStripButton btnDelete;
        protected readonly ToolStripButton btnRefresh;
        protected readonly ToolStripButton btnClose;
        protected readonly ToolStripSeparator sepEdit;
        protected readonly ToolStripSeparator sepClose;
        protected readonly Panel pnlBody;
        protected readonly StatusStrip MainStatusStrip;
        protected readonly ToolStripStatusLabel lblStatus;

        public frmAgentBase()
        {
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterScreen;
            // KeyPreview lets the form receive key events before the focused control does.
            KeyPreview = true;
            MinimizeBox = false;
            ShowIcon = false;

            MainToolStrip = new ToolStrip
            {
                Dock = DockStyle.Top,
                GripStyle = ToolStripGripStyle.Hidden,
                RightToLeft = RightToLeft.Yes,
                ImageScalingSize = new Size(20, 20),
                Padding = new Padding(4, 2, 4, 2)
            };

            btnNew = CreateButton("جدید", OnNewClick);
            btnEdit = CreateButton("ویرایش", OnEditClick);
            btnSave = CreateButton("ذخیره", OnSaveClick);
            btnDelete = CreateButton("حذف", OnDeleteClick);
            sepEdit = new ToolStripSeparator();
            btnRefresh = CreateButton("بازخوانی", OnRefreshClick);
            sepClose = new ToolStripSeparator();
            // Close is the only standard button bound directly instead of through a virtual hook,
            // so derived forms cannot change it by overriding.
            btnClose = CreateButton("خروج", (s, e) => Close());

            MainToolStrip.Items.AddRange(new ToolStripItem[]
            {
                btnNew, btnEdit, btnSave, btnDelete, sepEdit,
                btnRefresh, sepClose, btnClose
            });

            pnlBody = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(6),
                BackColor = SystemColors.Control
            };

            MainStatusStrip = new StatusStrip
            {
                Dock = DockStyle.Bottom,
                RightToLeft = RightToLeft.Yes,
                SizingGrip = false
            };
            lblStatus = new ToolStripStatusLabel
            {
                Spring = true,
                TextAlign = ContentAlignment.MiddleRight
            };
            MainStatusStrip.Items.Add(lblStatus);

            // Docking is applied from the last-added control back to the first, so adding the Fill
            // panel first lets the toolbar and status bar claim their edges before the panel takes
            // the space left between them.
            Controls.Add(pnlBody);
            Controls.Add(MainStatusStrip);
            Controls.Add(MainToolStrip);

            Width = 1100;
            Height = 700;
        }

        /// <summary>
        /// Builds a text-only, auto-sized button; a null handler leaves the button with no Click
        /// subscriber.
        /// </summary>
        protected ToolStripButton CreateButton(string text, EventHandler handler)
        {
            var btn = new ToolStripButton(text)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                AutoSize = true
            };
            if (handler != null) btn.Click += handler;
            return btn;
        }

        protected void SetStatus(string message)
        {
            // A null message clears the label instead of leaving the earlier text in place.
            lblStatus.Text = message ?? string.Empty;
        }

        /// <summary>
        /// These empty hooks are wired to the toolbar buttons in the constructor, so overriding one
        /// is enough to give its button behaviour.
        /// </summary>
        protected virtual void OnNewClick(object sender, EventArgs e) { }
        protected virtual void OnEditClick(object sender, EventArgs e) { }
        protected virtual void OnSaveClick(object sender, EventArgs e) { }
        protected virtual void OnDeleteClick(object sender, EventArgs e) { }
        protected virtual void OnRefreshClick(object sender, EventArgs e) { }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }
    }
}
