using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Alletor.Crystal.Controls
{
    /// <summary> The items of a grid in display order, and their layout in the view's cells.
    /// </summary>
    internal class CrystalImageGridModel : IEnumerable<CrystalImageItem>, IDisposable
    {
        private readonly List<CrystalImageItem> _crystalList = new List<CrystalImageItem>();

        internal CrystalImageGridView View { get; set; }

        internal List<CrystalImageItem> CrystalImageList
        {
            get { return _crystalList; }
        }

        internal int Count
        {
            get { return _crystalList.Count; }
        }

        internal CrystalImageItem this[int index]
        {
            get { return _crystalList[index]; }
        }

        /// <summary> The size of all cells together, set by CalculateVirtualGrid.
        /// </summary>
        internal Size VirtualSize { get; private set; }

        /// <summary> A group is added followed by its images. Changes of the list are made under
        /// its lock, under which the thumbnail thread copies it.
        /// </summary>
        internal void AddItem(CrystalImageItem item)
        {
            lock (_crystalList)
            {
                _crystalList.Add(item);
                CrystalGroupItem group = item as CrystalGroupItem;
                if (group != null)
                    _crystalList.AddRange(group.CrystalImageList);
            }
        }

        internal void AddList(List<CrystalImageItem> itemList)
        {
            foreach (CrystalImageItem item in itemList)
                AddItem(item);
        }

        /// <summary> The thumbnail area of a cell at zoom 1: the cell less its border and text line.
        /// </summary>
        internal Size GetUnscaledImageSize()
        {
            if (View == null)
                return Size.Empty;
            int text = View.ShowText ? View.TextHeight + View.TextMargin : 0;
            return new Size(View.CellSize.Width - 2 * View.BorderWidth, View.CellSize.Height - 2 * View.BorderWidth - text);
        }

        /// <summary>
        /// Lays the items out in cells of the view's (zoomed) cell size. A horizontal grid fills
        /// the rows that fit the view's height and grows to the right; a vertical one fills the
        /// columns that fit its width and grows down. Groups get a cell only with ShowHeaders.
        /// </summary>
        internal void CalculateVirtualGrid()
        {
            if (View == null)
                return;

            float zoom = View.ZoomFactor;
            Size cell = new Size((int)(View.CellSize.Width * zoom), (int)(View.CellSize.Height * zoom));
            int border = (int)(View.BorderWidth * zoom);
            int text = View.ShowText ? (int)((View.TextHeight + View.TextMargin) * zoom) : 0;
            int pitchX = cell.Width + View.CellMargin, pitchY = cell.Height + View.CellMargin;
            bool horizontal = View.Orientation == Orientation.Horizontal;
            int across = Math.Max(1, horizontal ? (View.ClientSize.Height - View.GridMargin) / pitchY
                                                : (View.ClientSize.Width - View.GridMargin) / pitchX);

            int n = 0;
            foreach (CrystalImageItem item in _crystalList)
            {
                if (item is CrystalGroupItem && !View.ShowHeaders)
                {
                    item.CellRect = item.ImageRect = Rectangle.Empty;
                    continue;
                }
                int line = n / across, pos = n % across;
                n++;
                int x = View.GridMargin + (horizontal ? line : pos) * pitchX;
                int y = View.GridMargin + (horizontal ? pos : line) * pitchY;
                item.CellRect = new Rectangle(x, y, cell.Width, cell.Height);
                item.ImageRect = new Rectangle(x + border, y + border, cell.Width - 2 * border, cell.Height - 2 * border - text);
            }

            int lines = (n + across - 1) / across, used = Math.Min(n, across);
            VirtualSize = horizontal ? new Size(View.GridMargin + lines * pitchX, View.GridMargin + used * pitchY)
                                     : new Size(View.GridMargin + used * pitchX, View.GridMargin + lines * pitchY);
        }

        /// <summary> Finds an image by its file name, or by its full path when fullPath is set.
        /// </summary>
        internal CrystalImageItem FindImage(string imageName, bool matchCase, bool fullPath)
        {
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return _crystalList.Find(ig => !(ig is CrystalGroupItem) &&
                string.Equals(fullPath ? ig.ImageFullPath : ig.ImageName, imageName, comparison));
        }

        internal int GetImageIndex(CrystalImageItem imageItem)
        {
            return _crystalList.IndexOf(imageItem);
        }

        internal List<CrystalImageItem> GetSelectedImageList()
        {
            return _crystalList.FindAll(ig => ig.Selected && !(ig is CrystalGroupItem));
        }

        internal void ClearModel()
        {
            lock (_crystalList)
                _crystalList.Clear();
            VirtualSize = Size.Empty;
        }

        public IEnumerator<CrystalImageItem> GetEnumerator()
        {
            return new CrystalImageEnum(_crystalList);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            ClearModel();
        }
    }
}
