/*
 * A collector with no real data source, for use at design time. CollectImages fills the model with
 * a fixed set of named placeholder items that show the default thumbnail and image. The loading
 * members only report whether an item already holds an image. The group, purge, stop and thumbnail
 * members do nothing.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    [ToolboxItem(false)]
    internal class CrystalDesignCollector : CrystalCollector
    {
        /// <summary>
        /// The number of placeholder items CollectImages creates.
        /// </summary>
        private const int _designCount = 30;

        #region CrystalCollector Implementation
        internal override Image LoadImage(string ImageFullPath)
        {
            return null;
        }

        /// <summary>
        /// Nothing is read from disk; the method reports whether the full image is already on the
        /// item.
        /// </summary>
        internal override bool LoadImage(ref CrystalImageItem imageItem)
        {
            return (imageItem.FullImage != null);
        }

        internal override bool LoadThumbnailImage(ref CrystalImageItem imageItem)
        {
            return (imageItem.ThumbnailImage != null);
        }

        /// <summary>
        /// A non-null GridView implies that _gridModel exists, which is why the field is used
        /// directly below. The items are named "Crystal Image 0" to "Crystal Image 29", and the
        /// even-numbered ones (15 of the 30) start out selected.
        /// </summary>
        internal override bool CollectImages()
        {
            if (this.GridView == null)
                return false;

            List<CrystalImageItem> collectList = new List<CrystalImageItem>();
            for (int i = 0; i < _designCount; i++)
            {
                CrystalImageItem iig = this.CreateCrystalImage();
                iig.ImageName = "Crystal Image ";
                iig.ImageName += i.ToString();
                if (i % 2 == 0)
                    iig.Selected = true;

                if(this.GridView != null)
                    iig.BorderColor = this.GridView.CellBorderColor;

                collectList.Add(iig);
            }

            // Prepare the grid model
            this._gridModel.AddList(collectList);
            // The layout must be calculated first, because each default thumbnail is sized from
            // the item's ImageRect.
            this._gridModel.CalculateVirtualGrid();

            foreach (CrystalImageItem si in this._gridModel)
            {
                si.ThumbnailImage = CrystalTools.GetDefaultThumbnail(Assembly.GetAssembly(typeof(CrystalDesignCollector)), si.ImageRect);
                si.FullImage = CrystalTools.DefaultImage;
            }

            // If the view is available
            if (GridView != null)
                GridView.DrawGrid();

            return true;
        }

        /// <summary>
        /// Groups are not supported here, so collection by group always reports failure.
        /// </summary>
        internal override bool CollectImages(CrystalGroupItem groupItem)
        {
            return false;
        }

        internal override void PurgeImages()
        {
        }

        internal override void StopCollection()
        {
        }

        internal override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting)
        {
            return false;
        }

     #endregion
    }
}
