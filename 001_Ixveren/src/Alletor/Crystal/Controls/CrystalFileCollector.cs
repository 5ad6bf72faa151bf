using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using Alletor.Crystal.Tools;
using ShellLib;

namespace Alletor.Crystal.Controls {
    /// <summary> Collects image files from the file system.
    /// </summary>
    [ToolboxItem(false)]
    internal class CrystalFileCollector : CrystalCollector {
        /// <summary>
        /// The background thread that builds thumbnails; at most one runs, because a new one is
        /// started only after the previous one is aborted.
        /// </summary>
        protected Thread _collectThread = null;

        /// <summary>Initializes <see cref="Alletor.Crystal.Controls.CrystalFileCollector"/>.
        /// </summary>
        internal CrystalFileCollector() {
            this.ImageLocation = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            // The filter is a comma separated list of wildcard patterns, passed to
            // CrystalTools.GetFileList.
            this.ImageFilter = "*.bmp,*.jpg,*.jpeg,*.gif,*.png,*.exif,*.tiff";

            // We use default extension for thumbnail
            this.Thumbnailer = new CrystalThumbnailer();
            // use user app data path for default thumb location root
            this.Thumbnailer.ThumbLocationRoot = Application.UserAppDataPath;
        }

        /// <summary>Initializes <see cref="Alletor.Crystal.Controls.CrystalFileCollector"/>.
        /// </summary>
        /// <param name="ThumbnailRoot">Root path for thumbnails.  This path is appended with thumbnail images.</param>
        /// <param name="imageFilter">Each file extension must be seperated by a comma - ex: "*.jpg, *.gif"</param>
        internal CrystalFileCollector(string ThumbnailRoot, string imageFilter) {
            this.ImageLocation = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            this.ImageFilter = imageFilter;

            this.Thumbnailer = new CrystalThumbnailer();
            this.Thumbnailer.ThumbLocationRoot = ThumbnailRoot;
        }

        /// <summary>Destructor
        /// </summary>
        ~CrystalFileCollector() {
            // The finalizer aborts the thumbnail thread so it does not keep working on a collector
            // that is being collected.
            this.KillCollectionThread();
        }

        /// <summary> Loads a full image from the file system.
        /// </summary>
        /// <param name="ImageFullPath">Full path to the image to load</param>
        /// <returns>Returns an Image, which is or is not retained by the CrystalImageItem and could affect memory usage.</returns>
        internal override Image LoadImage(string ImageFullPath) {
            // GDI+ needs the stream kept open for the image's lifetime, so the image gets a
            // stream of the file's bytes, which leaves the file free. A missing, unreadable or
            // corrupt file gives null.
            try {
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(ImageFullPath)));
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary> Loads a full image from the crystal model.  This also sets it the 'FullImage' property of CrystalImageItem
        /// </summary>
        /// <param name="imageItem">A CrystalImageItem from the grid model.</param>
        /// <returns>Returns true if the full image was loaded.</returns>
        internal override bool LoadImage(ref CrystalImageItem imageItem) {
            if (imageItem == null)
                return false;

            imageItem.FullImage = LoadImage(imageItem.ImageFullPath);

            return (imageItem.FullImage != null);
        }

        /// <summary> Loads a thumbnail an image from the crystal model.  This also sets it the 'ThumbnailImage' property of CrystalImageItem
        /// </summary>
        /// <param name="imageItem">A CrystalImageItem from the grid model.</param>
        /// <returns>Returns true if the thumbnail image was loaded.</returns>
        internal override bool LoadThumbnailImage(ref CrystalImageItem imageItem) {
            if (imageItem == null)
                return false;

            // The thumbnail path depends on the unscaled cell size and format, so a change of
            // either looks in a different cache file.
            string thumbPath = this.Thumbnailer.GetThumbFullPath(imageItem.ImageName, imageItem.ThumbLocation, this.GridModel.GetUnscaledImageSize(), imageItem.ImageFormat);
            // Load receives the source's last write time, so a cached thumbnail older than the
            // image is presumably not returned.
            Image img = this.Thumbnailer.Load(thumbPath, imageItem.LastWriteTime);
            if (img != null) {
                imageItem.ThumbnailImage = img;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same steps as the base version, and also sets the tooltip, dates and format, and sizes
        /// the thumbnail by the unscaled cell size instead of ImageRect.
        /// </summary>
        internal override bool AddNewModelImage(string imageFileName) {
            if (string.IsNullOrEmpty(imageFileName))
                return false;

            if (File.Exists(imageFileName)) {
                FileInfo fileInfo = new FileInfo(imageFileName);

                CrystalImageItem imageItem = CreateCrystalImage();
                imageItem.SplitImagePath(fileInfo.FullName);
                this.SetToolTipText(ref imageItem, fileInfo);
                this.SetImageAttributes(ref imageItem, fileInfo);
                if (this.GridView != null)
                    imageItem.BorderColor = this.GridView.CellBorderColor;
                this.Thumbnailer.AdjustThumbLocation(imageItem);
                this.AddImageItem(imageItem);

                // Recalculate the grid just like our real thumbnail image is loaded
                this.GridModel.CalculateVirtualGrid();

                Image fullImage = null;
                if (this.LoadImage(ref imageItem)) {
                    fullImage = imageItem.FullImage;

                }
                else
                    return false;

                // Runs after loading because dimensions and RawFormat come from the decoded image;
                // the format string there replaces the one guessed from the extension.
                this.AppendImageInfoToolTipText(ref imageItem, fullImage);

                // Generate or store the thumbnail
                string thumbFullPath = this.Thumbnailer.GetThumbFullPath(imageItem.ImageName, imageItem.ThumbLocation, this.GridModel.GetUnscaledImageSize(), imageItem.ImageFormat);
                bool thumbExists = this.Thumbnailer.Exists(thumbFullPath, imageItem.LastWriteTime);
                if (!thumbExists) {
                    Image tempThumbImage = this.Thumbnailer.Generate(fullImage, this.GridModel.GetUnscaledImageSize());
                    if (tempThumbImage != null) {
                        if (this.PersistThumbnails) {
                            this.Thumbnailer.Store(thumbFullPath, tempThumbImage, imageItem.LastWriteTime, fullImage.RawFormat);
                        }
                    }
                }

                // This base class does not store full images in memory.  The thumbnail is stored in memory
                // and is replaced by an optimized image when drawing
                if (fullImage != null) {
                    imageItem.FullImage = null;
                    fullImage.Dispose();
                }

                this.UpdateResizeVirtualGrid();

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds one group from a folder, adds it to the model, then starts the thumbnail thread.
        /// Items are sorted by display name before the group is added.
        /// </summary>
        protected virtual bool CollectModelImages(CrystalGroupItem groupItem) {
            if (groupItem == null) {
                return false;
            }

            // where source is a path to the folder
            FileInfo[] fArray = CrystalTools.GetFileList(groupItem.ImageLocation, this.ImageFilter);
            if (fArray != null) {
                // create grid items and add them to an item list
                foreach (FileInfo fi in fArray) {
                    // skip hidden system files
                    if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        continue;

                    CrystalImageItem iig = this.CreateCrystalImage();
                    iig.SplitImagePath(fi.FullName);
                    this.SetToolTipText(ref iig, fi);
                    this.SetImageAttributes(ref iig, fi);
                    if (this.GridView != null)
                        iig.BorderColor = this.GridView.CellBorderColor;
                    this.Thumbnailer.AdjustThumbLocation(iig);
                    iig.Parent = groupItem;
                    groupItem.CrystalImageList.Add(iig);
                }

                this.SortCrystalList(CrystalSortType.DisplayName, true, groupItem.CrystalImageList);

                // Add the group to the model
                GridModel.AddItem(groupItem);
            }
            else
                return false;

            // Finally, recalculate the grid
            GridModel.CalculateVirtualGrid();

            // Kill the existing collect thread from last use
            this.KillCollectionThread();
            // Create a new thread and start collecting the thumbnails
            _collectThread = new Thread(this.CollectThumbnailImages);
            // The thread works on a copy of the model's list, taken under the list's lock.
            _collectThread.Start();

            // Drawing of the grid is from the thread until collection is complete
            this.UpdateResizeVirtualGrid();

            return true;
        }

    #region IImageGridModel Implementation
        /// <summary> Collect images using file collection algorithm.
        /// </summary>
        /// <returns></returns>
        internal override bool CollectImages() {
            // Purging before the model check clears any old images and thread even when collection
            // then fails for lack of a location.
            if (this.GridView == null)
                return false;

            // Clear out the existing collection, if any
            this.PurgeImages();

            // If there is no grid model, fail
            if (this.GridModel == null)
                return false;

            // Note: Source location must be a directory with optional filter
            if (this.ImageLocation == null || this.ImageLocation.Length < 1)
                return false;

            CrystalGroupItem groupItem = this.CreateGroupItem();
            groupItem.ImageLocation = this.ImageLocation;

            return this.CollectModelImages(groupItem);
        }


        /// <summary> Collect images for a specific group using the file collection algorithm.
        /// </summary>
        /// <returns></returns>
        internal override bool CollectImages(CrystalGroupItem groupItem) {
            // If there is no grid model or no view, return false for failed collection.
            if (this.GridView == null || GridModel == null)
                return false;

            return this.CollectModelImages(groupItem);
        }

        /// <summary> Purges all images from the model, including grids, parents and tiles.
        /// </summary>
        internal override void PurgeImages() {
            // The thread is stopped before the model is cleared, so it cannot be iterating the
            // list while it is emptied.
            KillCollectionThread();
            this.ClearModel();
            GC.Collect();
        }

        internal override void StopCollection() {
            KillCollectionThread();
        }

        /// <summary> Appends image attributes to the tip string.
        /// </summary>
        /// <param name="theImage">The image being added.</param>
        /// <param name="fullImage">The full image from the file system.</param>
        protected virtual void AppendImageInfoToolTipText(ref CrystalImageItem theImage, Image fullImage) {
            // Records the decoded format and a dimension string such as "640 x 480", and appends
            // the dimension to the tooltip.
            if (theImage == null || fullImage == null)
                return;

            theImage.ImageFormat = fullImage.RawFormat;

            StringBuilder sb = new StringBuilder(theImage.ToolTipText);

            sb.Append("\nDimensions: ");
            StringBuilder sbDim = new StringBuilder();
            sbDim.Append(fullImage.Width.ToString());
            sbDim.Append(" x ");
            sbDim.Append(fullImage.Height.ToString());
            theImage.ImageDimension = sbDim.ToString();
            sb.Append(sbDim);

            theImage.ToolTipText = sb.ToString();
        }

        /// <summary>
        /// Builds the tooltip from the file: name, last write date, upper-cased extension such as
        /// "JPG Image", and formatted size.
        /// </summary>
        protected virtual void SetToolTipText(ref CrystalImageItem theImage, FileInfo imageFileInfo) {
            StringBuilder sb = new StringBuilder();
            // image text
            sb.Append(theImage.ImageName);
            sb.Append("\n");
            sb.Append(imageFileInfo.LastWriteTime.ToShortDateString());
            sb.Append("\nType: ");

            // Drops the leading dot; a file with no extension makes Remove(0, 1) throw.
            string imageType = imageFileInfo.Extension.Remove(0, 1);
            theImage.ImageFormatString = imageType.ToUpper();
            sb.Append(theImage.ImageFormatString);
            sb.Append(" Image");
            sb.Append("\nSize: ");
            theImage.ImageSize = CrystalTools.FormatFileSizeString(imageFileInfo.Length);
            sb.Append(theImage.ImageSize);

            theImage.ToolTipText = sb.ToString();
        }

        /// <summary>
        /// Sets the format only for the four extensions listed; any other leaves ImageFormat
        /// unchanged until the image is decoded.
        /// </summary>
        protected virtual void SetImageFormat(ref CrystalImageItem theImage, string fileExt) {
            if (fileExt == null || fileExt == string.Empty)
                return;

            if (fileExt.IndexOf('.') > -1)
                fileExt = fileExt.Remove(0, 1);
            fileExt = fileExt.ToLower();

            if (fileExt == "jpg" || fileExt == "jpeg")
                theImage.ImageFormat = ImageFormat.Jpeg;
            else if (fileExt == "png")
                theImage.ImageFormat = ImageFormat.Png;
            else if (fileExt == "bmp")
                theImage.ImageFormat = ImageFormat.Bmp;
            else if (fileExt == "gif")
                theImage.ImageFormat = ImageFormat.Gif;
        }

        protected virtual void SetImageAttributes(ref CrystalImageItem theImage, FileInfo imageFileInfo) {
            theImage.CreationTime = imageFileInfo.CreationTime;
            theImage.LastWriteTime = imageFileInfo.LastWriteTime;
            SetImageFormat(ref theImage, imageFileInfo.Extension);
        }


        /// <summary>
        /// The item's name is changed before the shell rename and restored when the rename fails
        /// or bRenameFileNow is false; the method returns true only after a successful file
        /// rename.
        /// </summary>
        internal override bool RenameImage(int index, string imageName, bool bRenameFileNow, IntPtr ownerWindow) {
            if (_gridModel != null) {
                if (index >= 0 && index < _gridModel.Count) {
                    CrystalImageItem ig = _gridModel[index];
                    if (ig == null)
                        return false;

                    bool didCrystalRenamed = false;
                    string originalImageName = ig.ImageName;
                    string originalFullPath = ig.ImageFullPath;
                    if (!File.Exists(originalFullPath))
                        return false;
                    ig.ImageName = imageName;
                    ig.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
                    if (bRenameFileNow) {
                        ShellFileOperation op = new ShellFileOperation();
                        op.Operation = ShellFileOperation.FileOperations.FO_RENAME;
                        op.OwnerWindow = ownerWindow;

                        string[] sources = new string[1];
                        string[] destinations = new string[1];
                        sources[0] = originalFullPath;
                        // ImageFullPath is read after ImageName changes, so it is taken to give
                        // the new path.
                        destinations[0] = ig.ImageFullPath;

                        op.SourceFiles = sources;
                        op.DestFiles = destinations;

                        didCrystalRenamed = op.DoOperation();
                    }

                    if (didCrystalRenamed) {
                        string tip = ig.ToolTipText;
                        ig.ToolTipText = tip.Replace(originalImageName, imageName);

                        this.UpdateSubscribers(ig, index);
                        return true;
                    }
                    ig.ImageName = originalImageName;
                    ig.DisplayName = System.IO.Path.GetFileNameWithoutExtension(originalImageName);
                    return false;
                }
            }
            return false;
        }

        /// <summary> Performs file operations to do the following:
        /// 1. Move, Copy or Delete the physical files from the file system
        /// </summary>
        /// <param name="crystalImageList"></param>
        /// <param name="folderDestination"></param>
        /// <param name="fileOp"></param>
        /// <returns></returns>
        internal virtual bool FileOperateImages(List<CrystalImageItem> crystalImageList, string folderDestination, ShellFileOperation.FileOperations fileOp, IntPtr ownerWindow) {
            // Copy, move or delete run as a single shell operation; after a move or delete
            // succeeds the items leave the grid, while a copy leaves the grid as is.
            if (GridModel == null)
                return false;

            if (!string.IsNullOrEmpty(folderDestination)) {
                // if the path doesn't exist, create it
                if (!Directory.Exists(folderDestination))
                    Directory.CreateDirectory(folderDestination);

                // if the folder destination doesn't have a trailing backslash, add one, to avoid? saved file not found error
                if (!(folderDestination[folderDestination.Length - 1] == '\\'))
                    folderDestination = folderDestination + '\\';
            }

            // Use the shellFileOperation to move files to a new destination folder
            int i = 0;
            // Arrays are sized by list count with one entry per item; destinations stay null for
            // deletes and are not passed to the shell.
            string[] sources = new string[crystalImageList.Count];
            string[] destinations = new string[crystalImageList.Count];
            foreach (CrystalImageItem ig in crystalImageList) {
                string destFile = folderDestination + ig.ImageName;

                switch (fileOp) {
                    case ShellFileOperation.FileOperations.FO_COPY:
                        sources[i] = ig.ImageFullPath;
                        destinations[i] = destFile;
                        break;
                    case ShellFileOperation.FileOperations.FO_DELETE:
                        sources[i] = ig.ImageFullPath;
                        break;
                    case ShellFileOperation.FileOperations.FO_MOVE:
                        sources[i] = ig.ImageFullPath;
                        destinations[i] = destFile;
                        break;
                }
                i++;
            }

            ShellFileOperation shellFileOP = new ShellFileOperation();
            shellFileOP.Operation = fileOp;
            shellFileOP.OwnerWindow = ownerWindow;
            shellFileOP.SourceFiles = sources;
            if (fileOp != ShellFileOperation.FileOperations.FO_DELETE)
                shellFileOP.DestFiles = destinations;
            bool didPass = shellFileOP.DoOperation();

            if (fileOp != ShellFileOperation.FileOperations.FO_COPY && didPass)
                this.RemoveImages(crystalImageList);

            return didPass;
        }

        /// <summary>
        /// Here removing deletes the files through the shell, unlike the base class, which only
        /// drops the items from the grid.
        /// </summary>
        internal override bool RemoveSelectedImages(IntPtr ownerWindow) {
            if (GridModel == null)
                return false;
            return this.FileOperateImages(GridModel.GetSelectedImageList(), string.Empty, ShellFileOperation.FileOperations.FO_DELETE, ownerWindow);
        }

        internal virtual bool MoveSelectedImages(string folderDestination, IntPtr ownerWindow) {
            if (GridModel == null)
                return false;
            return this.FileOperateImages(GridModel.GetSelectedImageList(), folderDestination, ShellFileOperation.FileOperations.FO_MOVE, ownerWindow);
        }

        internal virtual bool CopySelectedImages(string folderDestination, IntPtr ownerWindow) {
            if (GridModel == null)
                return false;
            return this.FileOperateImages(GridModel.GetSelectedImageList(), folderDestination, ShellFileOperation.FileOperations.FO_COPY, ownerWindow);
        }

    #endregion // IImageGridModel Implementation

        /// <summary> Kills the existing collect thread if there is one.
        /// </summary>
        protected virtual void KillCollectionThread() {
            if (_collectThread != null) {
                // Thread.Abort raises ThreadAbortException wherever the thread is; the finally in
                // CollectThumbnailImages still clears the running flag.
                _collectThread.Abort();
                _collectThread = null;
            }
        }

        /// <summary>
        /// Throws on a null item. Returns false when the image fails to load, marking it corrupted,
        /// or when a cached thumbnail exists and overwriteExisting is false.
        /// </summary>
        internal override bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting) {
            if (crystalImage == null) {
                throw new ArgumentNullException("crystalImage", "CrystalImageItem argument is null");
            }

            Image fullImage = null;
            // Load the full image from the collect model
            bool fullImageLoaded = this.LoadImage(ref crystalImage);
            if (fullImageLoaded) {
                fullImage = crystalImage.FullImage;
                crystalImage.FullImage = null;
            }
            else {

                // set flag so GridView can draw red 'X', or draw invalid image by the crystal model,
                // and use single thread algorith to asynchronously update the item
                crystalImage.ImageCorrupted = true;
                return false;
            }

            string thumbFullPath = this.Thumbnailer.GetThumbFullPath(crystalImage.ImageName, crystalImage.ThumbLocation, this.GridModel.GetUnscaledImageSize(), crystalImage.ImageFormat);
            bool exists = this.Thumbnailer.Exists(thumbFullPath, crystalImage.LastWriteTime);

            if (fullImage == null) {
                return false;
            }

            // if it exists, but we don't want to overwrite it
            if (exists && !overwriteExisting) {
                return false;
            }

            Image image = this.Thumbnailer.Generate(fullImage, this.GridModel.GetUnscaledImageSize());
            if (image != null) {
                if (this.PersistThumbnails) {
                    this.Thumbnailer.Store(thumbFullPath, image, crystalImage.LastWriteTime, fullImage.RawFormat);
                }
                crystalImage.ThumbnailImage = image;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on the collection thread. Subscribers get a 1-based count of image items, skipping
        /// groups, and ThumbnailComplete fires once the whole list is walked.
        /// </summary>
        protected virtual void CollectThumbnailImages() {
            try {
                _thumbnailThreadRunning = true;

                // A copy of the model's list, taken under its lock, since the UI thread may add,
                // move or remove images while the thumbnails are made.
                List<CrystalImageItem> imageList;
                lock (_gridModel.CrystalImageList)
                    imageList = new List<CrystalImageItem>(_gridModel.CrystalImageList);

                // Counter required to update the subscribers with the paint index
                int count = 0;
                foreach (CrystalImageItem loadItem in imageList) {
                    // Skip groups
                    if (loadItem is CrystalGroupItem)
                        continue;

                    // The count goes up before loading, so corrupted items still use up a number.
                    count++;
                    Image fullImage = null;
                    CrystalImageItem imageItem = loadItem;

                    // Load the full image from the collect model
                    bool fullImageLoaded = LoadImage(ref imageItem);
                    if (fullImageLoaded) {
                        fullImage = imageItem.FullImage;
                        imageItem.FullImage = null;

                    }
                    else {
                        // set flag so GridView can draw red 'X', or draw invalid image by the crystal model,
                        // and use single thread algorith to asynchronously update the item
                        imageItem.ImageCorrupted = true;
                        continue;
                    }

                    this.AppendImageInfoToolTipText(ref imageItem, fullImage);

                    string thumbFullPath = this.Thumbnailer.GetThumbFullPath(loadItem.ImageName, loadItem.ThumbLocation, GridModel.GetUnscaledImageSize(), loadItem.ImageFormat);
                    bool exists = this.Thumbnailer.Exists(thumbFullPath, loadItem.LastWriteTime);

                    // With a cached thumbnail nothing is generated; subscribers are told and load
                    // it from disk when they draw.
                    if (fullImage == null || exists) {
                        // fire event directly as we are loaded now
                        this.UpdateSubscribers(loadItem, count);
                    }
                    else {
                        // no cache and no preview set in the dir, so we have to regenerate the thumb
                        Image thumbImage = this.Thumbnailer.Generate(fullImage, GridModel.GetUnscaledImageSize());
                        if (thumbImage != null) {
                            if (this.PersistThumbnails) {
                                this.Thumbnailer.Store(thumbFullPath, thumbImage, loadItem.LastWriteTime, fullImage.RawFormat);
                            }
                            // The item does not keep it (drawing loads the stored file).
                            thumbImage.Dispose();

                            this.UpdateSubscribers(loadItem, count);
                        }
                    }
                    // The full image only serves the thumbnail and its details.
                    if (fullImage != null)
                        fullImage.Dispose();
                }
                this.UpdateThumbnailComplete();
            }
            finally {
                // Runs even when the thread is aborted, so ThumbnailThreadRunning never stays
                // true.
                _thumbnailThreadRunning = false;
            }
        }

        #region IDisposable
        /// <summary> Calls overriden Dispose() in base class.
        /// </summary>
        public override void Dispose() {
            // Terminate our collect thread
            KillCollectionThread();

            // call the parent overriden dispose
            base.Dispose();
        }
        #endregion // IDisposable
   }
}
