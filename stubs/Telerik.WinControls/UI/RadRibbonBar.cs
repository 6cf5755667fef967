// Stand-in for Progress Telerik UI for WinForms (Telerik.WinControls.UI: RadRibbonBar, RibbonTab,
// RadRibbonBarGroup, RadButtonElement, GridGroupHeaderItemButtonElement and the shapes that
// TotalSystem's main window declares). The ribbon is drawn as a tab control: one page per visible
// tab, one group box per visible group, one button per visible button element, and a click on a
// button raises the element's Click. A group takes the width of the buttons it holds.
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// An Office-style ribbon: command tabs holding groups of buttons.
    /// </summary>
    public class RadRibbonBar : Control
    {
        readonly RadItem root = new RadItem();
        readonly TabControl tabs = new TabControl();

        public RadRibbonBar()
        {
            CommandTabs = new RadItemOwnerCollection(root);
            root.Changed = Rebuild;
            tabs.Dock = DockStyle.Fill;
            tabs.Name = "tabs";
            Controls.Add(tabs);
            Dock = DockStyle.Top;
            Height = 160;
        }

        public RadItemOwnerCollection CommandTabs { get; private set; }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            Rebuild();
        }

        void Rebuild()
        {
            if (!IsHandleCreated)
                return;
            string selected = tabs.SelectedTab == null ? null : tabs.SelectedTab.Name;
            tabs.SuspendLayout();
            foreach (TabPage old in tabs.TabPages)
                old.Dispose();
            tabs.TabPages.Clear();
            foreach (RadItem tab in CommandTabs)
            {
                if (tab.Visibility == ElementVisibility.Collapsed)
                    continue;
                TabPage page = new TabPage(tab.Text);
                page.Name = tab.Name;
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.Dock = DockStyle.Fill;
                panel.WrapContents = false;
                foreach (RadItem item in ((RibbonTab)tab).Items)
                    AddItem(panel.Controls, item);
                page.Controls.Add(panel);
                tabs.TabPages.Add(page);
                if (page.Name == selected)
                    tabs.SelectedTab = page;
            }
            tabs.ResumeLayout();
        }

        static void AddItem(Control.ControlCollection target, RadItem item)
        {
            if (item.Visibility == ElementVisibility.Collapsed)
                return;
            RadRibbonBarGroup group = item as RadRibbonBarGroup;
            if (group != null)
            {
                GroupBox box = new GroupBox();
                box.Name = group.Name;
                box.Text = group.Text;
                box.AutoSize = true;
                box.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                box.MinimumSize = new Size(TextRenderer.MeasureText(box.Text, box.Font).Width + 16, 0);
                FlowLayoutPanel panel = new FlowLayoutPanel();
                panel.Location = box.DisplayRectangle.Location;
                panel.AutoSize = true;
                panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                panel.WrapContents = false;
                foreach (RadItem child in group.Items)
                    AddItem(panel.Controls, child);
                box.Controls.Add(panel);
                box.Visible = group.Visibility == ElementVisibility.Visible;
                target.Add(box);
                return;
            }
            RadButtonElement element = item as RadButtonElement;
            if (element == null)
                return;
            Button button = new Button();
            button.Name = element.Name;
            button.Text = element.Text;
            button.Image = element.Image;
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.AutoSize = true;
            button.MinimumSize = new Size(60, 60);
            button.Tag = element;
            button.Visible = element.Visibility == ElementVisibility.Visible;
            button.Enabled = element.Enabled;
            button.Click += delegate { element.PerformClick(); };
            target.Add(button);
        }
    }

    /// <summary>
    /// A command tab of the ribbon; its Items are its groups.
    /// </summary>
    public class RibbonTab : RadItem
    {
        public RibbonTab()
        {
            Items = new RadItemOwnerCollection(this);
        }

        public RadItemOwnerCollection Items { get; private set; }
    }

    /// <summary>
    /// A captioned group of buttons on a ribbon tab.
    /// </summary>
    public class RadRibbonBarGroup : RadItem
    {
        public RadRibbonBarGroup()
        {
            Items = new RadItemOwnerCollection(this);
        }

        public RadItemOwnerCollection Items { get; private set; }
    }

    /// <summary>
    /// A push button element.
    /// </summary>
    public class RadButtonElement : RadItem
    {
        public string Class { get; set; }
        public Image Image { get; set; }
        public ContentAlignment ImageAlignment { get; set; }
    }

    /// <summary>
    /// A button element of a grid group header, used on the ribbon as a button.
    /// </summary>
    public class GridGroupHeaderItemButtonElement : RadButtonElement
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class TabOffice12Shape
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class OfficeShape
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class TrackBarDThumbShape
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class TrackBarLThumbShape
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class TrackBarRThumbShape
    {
    }

    /// <summary>Declared by the main window's designer and not used.</summary>
    public class TrackBarUThumbShape
    {
    }
}

namespace Telerik.WinControls.OldShapeEditor
{
    /// <summary>Declared by the main window's designer and not used.</summary>
    public class CustomShape
    {
    }
}
