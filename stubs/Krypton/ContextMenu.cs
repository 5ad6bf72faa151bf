// Stand-in for the Krypton Toolkit's context menu (see Toolkit.cs): shown as a Windows Forms
// ContextMenuStrip built from its items.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public abstract class KryptonContextMenuItemBase
    {
        internal abstract IEnumerable<ToolStripItem> CreateItems();
    }

    /// <summary>A menu entry: its text, and the handler its click runs.</summary>
    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public KryptonContextMenuItem(string initialText, EventHandler clickHandler)
        {
            Text = initialText;
            Click += clickHandler;
        }

        public string Text { get; set; }

        public event EventHandler Click;

        internal override IEnumerable<ToolStripItem> CreateItems()
        {
            yield return new ToolStripMenuItem(Text, null, (s, e) => Click?.Invoke(this, e));
        }
    }

    /// <summary>A block of menu entries.</summary>
    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public KryptonContextMenuItems(KryptonContextMenuItemBase[] children)
        {
            Items = new List<KryptonContextMenuItemBase>(children);
        }

        public List<KryptonContextMenuItemBase> Items { get; }

        internal override IEnumerable<ToolStripItem> CreateItems()
        {
            foreach (KryptonContextMenuItemBase item in Items)
                foreach (ToolStripItem stripItem in item.CreateItems())
                    yield return stripItem;
        }
    }

    public class KryptonContextMenu : Component
    {
        private ContextMenuStrip strip;

        public List<KryptonContextMenuItemBase> Items { get; } = new List<KryptonContextMenuItemBase>();

        /// <summary>Shows the menu at the point on the screen; the caller is the control it is for.</summary>
        public bool Show(object caller, Point screenPt)
        {
            if (strip != null)
                strip.Dispose();
            strip = new ContextMenuStrip();
            foreach (KryptonContextMenuItemBase item in Items)
                strip.Items.AddRange(new List<ToolStripItem>(item.CreateItems()).ToArray());
            strip.Show(screenPt);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && strip != null)
                strip.Dispose();
            base.Dispose(disposing);
        }
    }
}
