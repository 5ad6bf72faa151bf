using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Alletor.Crystal.Controls
{
    public enum CrystalSortType
    {
        ImageName,
        ImageType,
        CreationTime,
        LastWriteTime,
        DisplayName
    }

    public enum CrystalFilterType
    {
        AllImages
    }

    /// <summary> How a cell's border is drawn: a rounded frame, filled while the cell is selected.
    /// </summary>
    public enum CrystalBorderState
    {
        CrystalRoundedRectFilledBorder
    }

    /// <summary> One image of the grid: its file, its images, and the cell the model lays it out in.
    /// </summary>
    public class CrystalImageItem
    {
        public string ImageName { get; set; }
        public string DisplayName { get; set; }

        /// <summary> The display name in lower case, so sorting by it ignores case.
        /// </summary>
        public string DisplayNameLower
        {
            get { return (DisplayName ?? string.Empty).ToLower(); }
        }

        /// <summary> The folder of the image file.
        /// </summary>
        public string ImageLocation { get; set; }

        /// <summary> Built from the folder and the current ImageName, so it follows a rename.
        /// </summary>
        public string ImageFullPath
        {
            get { return Path.Combine(ImageLocation ?? string.Empty, ImageName ?? string.Empty); }
        }

        public string ToolTipText { get; set; }
        public string ThumbLocation { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime LastWriteTime { get; set; }
        public ImageFormat ImageFormat { get; set; }
        public string ImageFormatString { get; set; }
        public string ImageSize { get; set; }
        public string ImageDimension { get; set; }

        public Image FullImage { get; set; }
        public Image ThumbnailImage { get; set; }
        /// <summary> The thumbnail scaled to fit ImageRect, as drawn.
        /// </summary>
        public Image OptThumbnailImage { get; set; }
        public bool ImageCorrupted { get; set; }

        public bool Selected { get; set; }
        public Color BorderColor { get; set; }

        /// <summary> The whole cell in grid coordinates, empty when the item has no cell.
        /// </summary>
        public Rectangle CellRect { get; set; }
        /// <summary> The part of the cell the thumbnail is drawn in.
        /// </summary>
        public Rectangle ImageRect { get; set; }

        public CrystalGroupItem Parent { get; set; }

        /// <summary> Sets the folder and the file name (shown without its extension) from a full path.
        /// </summary>
        public void SplitImagePath(string imageFullPath)
        {
            ImageLocation = Path.GetDirectoryName(imageFullPath);
            ImageName = Path.GetFileName(imageFullPath);
            DisplayName = Path.GetFileNameWithoutExtension(imageFullPath);
        }
    }

    /// <summary> A group of images from one location; the model lists the group followed by its images.
    /// </summary>
    public class CrystalGroupItem : CrystalImageItem
    {
        private readonly List<CrystalImageItem> _crystalImageList = new List<CrystalImageItem>();

        public List<CrystalImageItem> CrystalImageList
        {
            get { return _crystalImageList; }
        }
    }

    public class CrystalImageUpdateEventArgs : EventArgs
    {
        public readonly CrystalImageItem CrystalImage;
        public int imageIndex;
        public int imageCount;

        public CrystalImageUpdateEventArgs(CrystalImageItem crystalImage)
        {
            CrystalImage = crystalImage;
        }
    }
}
