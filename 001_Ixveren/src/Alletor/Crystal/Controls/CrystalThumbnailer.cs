using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Alletor.Crystal.Tools;

namespace Alletor.Crystal.Controls
{
    /// <summary> Makes thumbnails and keeps them as files under a root folder.
    /// </summary>
    internal interface ICrystalThumbnailer
    {
        string ThumbLocationRoot { get; set; }
        void AdjustThumbLocation(CrystalImageItem imageItem);
        string GetThumbFullPath(CrystalImageItem imageItem);
        string GetThumbFullPath(string imageName, string thumbLocation, Size thumbSize, ImageFormat imageFormat);
        bool Exists(string thumbFullPath, DateTime imageLastWriteTime);
        Image Generate(Image fullImage, Size thumbSize);
        void Store(string thumbFullPath, Image thumbImage, DateTime imageLastWriteTime, ImageFormat imageFormat);
        Image Load(string thumbFullPath, DateTime imageLastWriteTime);
    }

    /// <summary>
    /// Thumbnails of the images of one folder go to a folder of the root named after it; a file's
    /// name holds the image name and the thumbnail size. JPEG images get JPEG thumbnails, all
    /// others PNG. A thumbnail counts only when written after the image.
    /// </summary>
    internal class CrystalThumbnailer : ICrystalThumbnailer
    {
        public string ThumbLocationRoot { get; set; }

        public void AdjustThumbLocation(CrystalImageItem imageItem)
        {
            string folder = (imageItem.ImageLocation ?? string.Empty).Replace(':', '_').Trim('/', '\\').Replace('/', '_').Replace('\\', '_');
            imageItem.ThumbLocation = Path.Combine(ThumbLocationRoot ?? string.Empty, folder);
        }

        public string GetThumbFullPath(CrystalImageItem imageItem)
        {
            return GetThumbFullPath(imageItem.ImageName, imageItem.ThumbLocation, imageItem.ImageRect.Size, imageItem.ImageFormat);
        }

        public string GetThumbFullPath(string imageName, string thumbLocation, Size thumbSize, ImageFormat imageFormat)
        {
            string extension = ImageFormat.Jpeg.Equals(ThumbFormat(imageFormat)) ? ".jpg" : ".png";
            return Path.Combine(thumbLocation, string.Format("{0}.{1}x{2}{3}", imageName, thumbSize.Width, thumbSize.Height, extension));
        }

        public bool Exists(string thumbFullPath, DateTime imageLastWriteTime)
        {
            return File.Exists(thumbFullPath) && File.GetLastWriteTime(thumbFullPath) >= imageLastWriteTime;
        }

        public Image Generate(Image fullImage, Size thumbSize)
        {
            return CrystalTools.GenerateThumbnail(fullImage, new Rectangle(Point.Empty, thumbSize));
        }

        /// <summary> Writes a temporary file first, so a reader never finds a half-written thumbnail.
        /// </summary>
        public void Store(string thumbFullPath, Image thumbImage, DateTime imageLastWriteTime, ImageFormat imageFormat)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(thumbFullPath));
            string temp = thumbFullPath + ".tmp";
            thumbImage.Save(temp, ThumbFormat(imageFormat));
            File.Delete(thumbFullPath);
            File.Move(temp, thumbFullPath);
        }

        /// <summary> Reads the file into memory, so the thumbnail leaves the file free.
        /// </summary>
        public Image Load(string thumbFullPath, DateTime imageLastWriteTime)
        {
            if (!Exists(thumbFullPath, imageLastWriteTime))
                return null;
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(thumbFullPath)));
        }

        private static ImageFormat ThumbFormat(ImageFormat imageFormat)
        {
            return ImageFormat.Jpeg.Equals(imageFormat) ? ImageFormat.Jpeg : ImageFormat.Png;
        }
    }
}
