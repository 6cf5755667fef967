// Stand-in for Progress Telerik UI for WinForms (Telerik.WinControls: RadItem, ElementVisibility):
// the element model of the ribbon that TotalSystem's main window builds. Only the members the
// program calls are here; RadRibbonBar draws the elements with Windows Forms controls.
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Telerik.WinControls
{
    /// <summary>
    /// Whether an element is shown; Hidden keeps its place, Collapsed takes none.
    /// </summary>
    public enum ElementVisibility
    {
        Visible,
        Hidden,
        Collapsed
    }

    /// <summary>
    /// An element of a Telerik control: a ribbon tab, a group or a button.
    /// </summary>
    public class RadItem
    {
        string text = string.Empty;
        ElementVisibility visibility = ElementVisibility.Visible;
        bool enabled = true;
        internal RadItem Parent;
        internal Action Changed;

        public string Name { get; set; }
        public object Tag { get; set; }
        public bool AutoSize { get; set; } = true;
        public Rectangle Bounds { get; set; }
        public Font Font { get; set; }
        public string AccessibleName { get; set; }
        public string AccessibleDescription { get; set; }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; NotifyChanged(); }
        }

        public ElementVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; NotifyChanged(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; NotifyChanged(); }
        }

        public event EventHandler Click;

        /// <summary>
        /// Raises Click as a mouse click on the element does.
        /// </summary>
        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
            EventHandler handler = Click;
            if (handler != null)
                handler(this, e);
        }

        internal void NotifyChanged()
        {
            for (RadItem item = this; item != null; item = item.Parent)
                if (item.Changed != null)
                {
                    item.Changed();
                    return;
                }
        }
    }

    /// <summary>
    /// The child elements of an element; adding or removing one redraws the owning control.
    /// </summary>
    public class RadItemOwnerCollection : Collection<RadItem>
    {
        readonly RadItem owner;

        public RadItemOwnerCollection(RadItem owner)
        {
            this.owner = owner;
        }

        public void AddRange(params RadItem[] items)
        {
            foreach (RadItem item in items)
                Add(item);
        }

        protected override void InsertItem(int index, RadItem item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
            owner.NotifyChanged();
        }

        protected override void SetItem(int index, RadItem item)
        {
            this[index].Parent = null;
            item.Parent = owner;
            base.SetItem(index, item);
            owner.NotifyChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            owner.NotifyChanged();
        }

        protected override void ClearItems()
        {
            foreach (RadItem item in this)
                item.Parent = null;
            base.ClearItems();
            owner.NotifyChanged();
        }
    }
}
