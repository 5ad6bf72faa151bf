/*
 * Keeps a CrystalImageGridModel of CrystalImageItem entries in step with a CrystalImageGridView
 * and reports changes through three events. Subclasses do the loading and collecting. The base
 * adds, sorts, selects, removes and renames items, and builds display-sized thumbnails when they
 * are needed. The model is created on first read of GridModel. GridView stays null until that
 * model exists and has a view, and SetupView links the two in both directions. Whenever the image
 * list changes, CalculateVirtualGrid runs before VirtualGridUpdated is raised, so subscribers see
 * the new layout. Dispose disposes the model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Phydeaux.Utilities;
using Alletor.Crystal.Tools;
using Alletor.Tools;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Alletor.Crystal.Controls
{
    [ToolboxItem(false)]
    internal abstract class CrystalCollector : IDisposable
    {
        #region ---------- Event Declarations ----------

        /// <summary>
        /// Backing delegates for the three events below; the UpdateSubscribers,
        /// UpdateThumbnailComplete and UpdateResizeVirtualGrid methods read them to decide whether
        /// to raise anything.
        /// </summary>
        private EventHandler imageUpdateEvent;
        private EventHandler thumbnailCompleteEvent;
        private EventHandler virtualGridUpdateEvent;

        // Occurs when the image being collected will be updated with the thumbnail and full image

        internal event EventHandler ImageUpdated
        {
            // Synchronized add and remove accessors lock the instance, so subscriptions made at
            // the same moment from the UI thread and a collection thread are applied one after
            // another and none is lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { imageUpdateEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { imageUpdateEvent -= value; }
        }

        // Occurs when image collector has finished collecting thumbnails

        internal event EventHandler ThumbnailComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { thumbnailCompleteEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { thumbnailCompleteEvent -= value; }
        }

        internal event EventHandler VirtualGridUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { virtualGridUpdateEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { virtualGridUpdateEvent -= value; }
        }

        #endregion // Event Declarations

        /// <summary> An ImageGridModel for the GridModel property to inherite from.
        /// </summary>
        protected CrystalImageGridModel _gridModel = null;
        /// <summary>
        /// The base getter creates the model on first read and so never returns null; reading it,
        /// even in a null check, has that side effect.
        /// </summary>
        internal virtual CrystalImageGridModel GridModel
        {
            get
            {
                if (_gridModel == null) { _gridModel = new CrystalImageGridModel(); }
                return _gridModel;
            }
        }

        /// <summary>
        /// Reads the field rather than GridModel, so asking for the view never creates a model; it
        /// gives null until a model exists.
        /// </summary>
        internal CrystalImageGridView GridView
        {
            get
            {
                if (_gridModel == null)
                    return null;
                else
                    return _gridModel.View;
            }
        }
        
        // a source container such as path to a file directory or database

        private string _imageLocation;
        internal string ImageLocation
        {
            get { return _imageLocation; }
            set { _imageLocation = value; }
        }

        // imageFilter can be a semicolon seperated list of extentions or a SQL WHERE clause

        private string _imageFilter;
        internal string ImageFilter
        {
            get { return _imageFilter; }
            set { _imageFilter = value; }
        }

        private bool _persistThumbs = true;
        internal bool PersistThumbnails
        {
            get { return _persistThumbs; }
            set { _persistThumbs = value; }
        }

        private ICrystalThumbnailer _thumbnailer = null;
        internal ICrystalThumbnailer Thumbnailer
        {
            get { return _thumbnailer; }
            set { _thumbnailer = value; }
        }

        /// <summary>
        /// Protected so that subclasses running a thumbnail thread can set it; the base class only
        /// reports it.
        /// </summary>
        protected bool _thumbnailThreadRunning = false;
        internal bool ThumbnailThreadRunning { get { return _thumbnailThreadRunning; } }

        /// <summary>
        /// Callers in this class treat a true result as meaning that imageItem.FullImage now holds
        /// the loaded image, and after LoadThumbnailImage they read imageItem.ThumbnailImage.
        /// </summary>
        internal abstract bool LoadImage(ref CrystalImageItem imageItem);
        internal abstract Image LoadImage(string ImageFullPath);
        internal abstract bool LoadThumbnailImage(ref CrystalImageItem imageItem);
        internal abstract bool CollectThumbnailImage(ref CrystalImageItem crystalImage, bool overwriteExisting);
        internal abstract bool CollectImages();
        internal abstract bool CollectImages(CrystalGroupItem groupItem);
        internal abstract void StopCollection();
        internal abstract void PurgeImages();

        internal virtual CrystalImageItem CreateCrystalImage()
        {
            return new CrystalImageItem();
        }

        internal virtual CrystalGroupItem CreateGroupItem()
        {
            return new CrystalGroupItem();
        }

        /// <summary>
        /// The event args are built only when there is at least one subscriber; delivery is left to
        /// EventNotifier.
        /// </summary>
        protected virtual void UpdateSubscribers(CrystalImageItem crystalImage)
        {
            if (imageUpdateEvent != null)
            {
                CrystalImageUpdateEventArgs a = new CrystalImageUpdateEventArgs(crystalImage);
                EventNotifier.UpdateSubscribers(imageUpdateEvent, a, this);
            }
        }

        /// <summary>
        /// The index is passed on unchanged. imageCount is the model's current Count, which lets a
        /// subscriber show progress such as image 3 of 40.
        /// </summary>
        protected virtual void UpdateSubscribers(CrystalImageItem crystalImage, int imageIndex)
        {
            if (imageUpdateEvent != null)
            {
                CrystalImageUpdateEventArgs a = new CrystalImageUpdateEventArgs(crystalImage);
                a.imageIndex = imageIndex;
                if (this.GridModel != null)
                    a.imageCount = this.GridModel.Count;
                EventNotifier.UpdateSubscribers(imageUpdateEvent, a, this);
            }
        }

        protected virtual void UpdateThumbnailComplete()
        {
            if (thumbnailCompleteEvent != null)
            {
                EventArgs a = new EventArgs();
                EventNotifier.UpdateSubscribers(thumbnailCompleteEvent, a, this);
            }
        }

        protected virtual void UpdateResizeVirtualGrid()
        {
            if (virtualGridUpdateEvent != null)
            {
                EventArgs a = new EventArgs();
                EventNotifier.UpdateSubscribers(virtualGridUpdateEvent, a, this);
            }
        }

        /// <summary>
        /// Wires the model to the view and the view back to this collector, creating the model
        /// first if needed; the view must not be null.
        /// </summary>
        internal virtual void SetupView(CrystalImageGridView imageGridView)
        {
            this.GridModel.View = imageGridView;
            imageGridView.GridController = this;
        }

        internal virtual void ApplyBorderColor(Color borderColor)
        {
            if (GridModel == null)
                return;

            foreach (CrystalImageItem ig in this.GridModel)
            {
                ig.BorderColor = borderColor;
            }
        }

        /// <summary>
        /// Returns null without adding anything when either image is missing. DisplayName drops the
        /// extension, so "beach.jpg" shows as "beach" while the tooltip keeps "beach.jpg".
        /// </summary>
        internal virtual CrystalImageItem AddImage(Image fullImage, Image thumbImage, string imageName)
        {
            if (fullImage == null || thumbImage == null)
                return null;

            CrystalImageItem imageItem = CreateCrystalImage();
            imageItem.FullImage = fullImage;
            imageItem.ThumbnailImage = thumbImage;
            imageItem.ImageName = imageName;
            imageItem.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
            imageItem.ToolTipText = imageName;
            this.AddImageItem(imageItem);

            return imageItem;
        }

        /// <summary>
        /// The check reads GridModel, which already creates the model, so the field is never null
        /// by the time AddItem runs.
        /// </summary>
        internal virtual void AddImageItem(CrystalImageItem imageItem)
        {
            if (this.GridModel == null)
                _gridModel = new CrystalImageGridModel();
            _gridModel.AddItem(imageItem);
        }

        /// <summary>
        /// Without a view the layout is not recalculated either, so a model without a view keeps
        /// its old virtual grid until it is drawn again.
        /// </summary>
        internal void UpdateGrid()
        {
            if (this.GridModel != null && this.GridModel.View != null)
            {
                _gridModel.CalculateVirtualGrid();
                UpdateResizeVirtualGrid();
            }
        }

        /// <summary>
        /// A null argument is ignored. The new model's own View decides whether UpdateGrid
        /// recalculates, because this method does not attach the current view to it.
        /// </summary>
        internal void ReplaceGrid(CrystalImageGridModel newGridModel)
        {
            if (newGridModel != null)
            {
                _gridModel = newGridModel;
                UpdateGrid();
            }
        }

        /// <summary>
        /// The item is added and the grid laid out before the full image loads, so that ImageRect
        /// has its size when the thumbnail is made. If loading fails the method returns false with
        /// the item still in the model.
        /// </summary>
        internal virtual bool AddNewModelImage(string imageFileName)
        {
            if (string.IsNullOrEmpty(imageFileName))
                return false;

            if (File.Exists(imageFileName))
            {
                FileInfo fileInfo = new FileInfo(imageFileName);
                
                CrystalImageItem imageItem = CreateCrystalImage();
                imageItem.SplitImagePath(fileInfo.FullName);
                if(this.GridView != null)
                    imageItem.BorderColor = this.GridView.CellBorderColor;
                // Thumbnailer is used without a null check, so it must be set before images are
                // added.
                this.Thumbnailer.AdjustThumbLocation(imageItem);
                this.AddImageItem(imageItem);

                // Recalculate the grid just like our real thumbnail image is loaded
                this.GridModel.CalculateVirtualGrid();

                Image fullImage = null;
                if (this.LoadImage(ref imageItem))
                {
                    fullImage = imageItem.FullImage;

                }
                else
                    return false;

                // Generate or store the thumbnail
                string thumbFullPath = this.Thumbnailer.GetThumbFullPath(imageItem);
                // The stored thumbnail is checked together with the item's LastWriteTime. A new
                // one is generated at ImageRect's size only when that check fails, and it is
                // written to disk only when PersistThumbnails is true.
                bool thumbExists = this.Thumbnailer.Exists(thumbFullPath, imageItem.LastWriteTime);
                if(!thumbExists)
                {
                    Image tempThumbImage = this.Thumbnailer.Generate(fullImage, imageItem.ImageRect.Size);
                    if(tempThumbImage != null)
                    {
                        if(this.PersistThumbnails)
                        {
                            this.Thumbnailer.Store(thumbFullPath, tempThumbImage, imageItem.LastWriteTime, fullImage.RawFormat);
                        }
                    }
                }

                // This base class does not store full images in memory.  The thumbnail is stored in memory
                // and is replaced by an optimized image when drawing
                if (fullImage != null)
                {
                    // FullImage is cleared before the image is disposed, so the item never keeps a
                    // reference to a disposed image.
                    imageItem.FullImage = null;
                    fullImage.Dispose();
                }

                UpdateResizeVirtualGrid();
                
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The direction is appended to the property name, so "ImageName" with ascending true
        /// becomes "ImageName ASC". Nothing is sorted when there is no model, even if a list is
        /// given. Sorting under the list's lock keeps it from running at the same time as
        /// RemoveImages, which locks the same list.
        /// </summary>
        protected virtual void SortCrystalList(string orderBy, bool ascendingOrder, List<CrystalImageItem> crystalList)
        {
            if (_gridModel == null || crystalList == null)
                return;

            if (ascendingOrder)
                orderBy += " ASC";
            else
                orderBy += " DESC";

            DynamicComparer<CrystalImageItem> myComparer = new DynamicComparer<CrystalImageItem>(orderBy);
            lock (crystalList)
                crystalList.Sort(myComparer.Compare);
        }

        /// <summary>
        /// Maps each sort type to the name of the CrystalImageItem property the comparer reads;
        /// DisplayName sorts on DisplayNameLower. Any other value leaves the name empty.
        /// </summary>
        protected virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, List<CrystalImageItem> crystalList)
        {
            string orderBy = string.Empty;
            switch (sortType)
            {
                case CrystalSortType.ImageName:
                    orderBy = "ImageName";
                    break;
                case CrystalSortType.ImageType:
                    orderBy = "ImageFormatString";
                    break;
                case CrystalSortType.CreationTime:
                    orderBy = "CreationTime";
                    break;
                case CrystalSortType.LastWriteTime:
                    orderBy = "LastWriteTime";
                    break;
                case CrystalSortType.DisplayName:
                    orderBy = "DisplayNameLower";
                    break;
            }

            SortCrystalList(orderBy, ascendingOrder, crystalList);
        }

        /// <summary>
        /// Sorts the model's own list and always recalculates the layout. The redraw event is
        /// raised only when reDrawGrid is true, which lets a caller sort several times and redraw
        /// once.
        /// </summary>
        internal virtual void SortCrystalList(CrystalSortType sortType, bool ascendingOrder, bool reDrawGrid)
        {
            if (_gridModel == null)
                return;

            SortCrystalList(sortType, ascendingOrder, _gridModel.CrystalImageList);
            _gridModel.CalculateVirtualGrid();

            if(reDrawGrid)
                UpdateResizeVirtualGrid();
        }

        /// <summary>
        /// Only the upper bound is clamped: with 5 images, index 9 selects index 4. Nothing happens
        /// when the model is empty or there is no view.
        /// </summary>
        internal virtual void SelectImage(int imageIndex)
        {
            if (GridModel.Count > 0)
            {
                int maxIndex = GridModel.Count - 1;
                if (maxIndex < imageIndex)
                    imageIndex = maxIndex;

                CrystalImageItem ig = GridModel[imageIndex];
                if (ig != null && this.GridView != null)
                    this.GridView.SelectImage(ig);
            }
        }

        /// <summary>
        /// Returns true only when the name is found and a view exists to select it in.
        /// </summary>
        internal virtual bool SelectImage(string imageName)
        {
            if (GridModel == null)
                return false;

            CrystalImageItem ig = GridModel.FindImage(imageName, false, false);
            if (ig != null && this.GridView != null)
            {
                this.GridView.SelectImage(ig);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The first listed item's index is saved before anything is removed, and after removal it
        /// becomes the new selection through the clamping in SelectImage. For example, removing
        /// items 3 and 4 from five images selects index 2. Every non-null entry is counted, whether
        /// or not Remove found it. Each removal takes the list's lock.
        /// </summary>
        internal virtual int RemoveImages(List<CrystalImageItem> crystalImageList)
        {
            int itemsRemoved = 0;

            if (GridModel == null || crystalImageList == null || crystalImageList.Count == 0)
                return itemsRemoved;

            // Save the image index from the list so we remember where to set selection after removal
            int lastIndex = GridModel.GetImageIndex(crystalImageList[0]);

            for (int i = crystalImageList.Count - 1; i >= 0; i--)
            {
                CrystalImageItem ig = crystalImageList[i];
                if (ig != null)
                {
                    lock (GridModel.CrystalImageList)
                        GridModel.CrystalImageList.Remove(ig);
                    itemsRemoved++;
                }
            }

            _gridModel.CalculateVirtualGrid();
            if (this.GridView != null)
            {
                this.UpdateResizeVirtualGrid();
                this.SelectImage(lastIndex);
            }

            return itemsRemoved;
        }

        /// <summary>
        /// Only takes the selected items out of the model; ownerWindow is not used here, and no
        /// files are touched.
        /// </summary>
        internal virtual bool RemoveSelectedImages(IntPtr ownerWindow)
        {
            if (GridModel == null)
                return false;
            return (this.RemoveImages(GridModel.GetSelectedImageList()) > 0);
        }

        /// <summary>
        /// Changes only the in-memory item; bRenameFileNow and ownerWindow are not used here. The
        /// tooltip is updated by replacing the old name text, so "a.jpg" in the tip becomes
        /// "b.jpg". Subscribers then get the item and its index.
        /// </summary>
        internal virtual bool RenameImage(int index, string imageName, bool bRenameFileNow, IntPtr ownerWindow)
        {
            if (_gridModel != null)
            {
                if (index >= 0 && index < _gridModel.Count)
                {
                    CrystalImageItem ig = _gridModel[index];
                    if (ig == null)
                        return false;

                    string originalImageName = ig.ImageName;
                    

                    ig.ImageName = imageName;
                    ig.DisplayName = System.IO.Path.GetFileNameWithoutExtension(imageName);
                    string tip = ig.ToolTipText;
                    ig.ToolTipText = tip.Replace(originalImageName, imageName);

                    this.UpdateSubscribers(ig, index);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The loaded full image stays on the item after it is copied. Clipboard.SetDataObject
        /// needs an STA thread, so this is for the UI thread.
        /// </summary>
        internal virtual void CopyToClipboard(CrystalImageItem crystalImage)
        {
            if (crystalImage == null)
                return;

            if (this.LoadImage(ref crystalImage))
                Clipboard.SetDataObject(crystalImage.FullImage);
        }

        /// <summary>
        /// Sets the filter on the view, not the collector's ImageFilter, and then collects again;
        /// nothing happens without a view.
        /// </summary>
        internal virtual void ApplyImageFilter(CrystalFilterType crystalImageFilter, CrystalImageGridView imageGridView)
        {
            if (imageGridView != null)
            {
                imageGridView.ImageItemFilter = crystalImageFilter;
                this.CollectImages();
            }
        }

        /// <summary>
        /// Clearing both images makes the next GetOptimizedThumbnailImage call LoadThumbnailImage
        /// again.
        /// </summary>
        internal virtual void ClearThumbnailImages()
        {
            if (GridModel == null)
                return;

            foreach (CrystalImageItem ig in _gridModel)
            {
                // Clear the thumbnail image for all items, which will force reload
                ig.ThumbnailImage = null;
                ig.OptThumbnailImage = null;
            }
        }

        /// <summary>
        /// The unscaled thumbnail is kept, so the next GetOptimizedThumbnailImage only scales it
        /// again to the current ImageRect.
        /// </summary>
        internal virtual void ClearOptimizedThumbnailImages()
        {
            if (GridModel == null)
                return;

            foreach (CrystalImageItem ig in _gridModel)
            {
                // Clear the optimized thumbnail image for all, which will force re-optomization
                //  Should be called when the size of the thumbnail rectangle changes.

                // Optimized thumbnail should not be disposed before painting
                ig.OptThumbnailImage = null;
            }
        }


        /// <summary>
        /// Returns the cached optimized image if there is one. Otherwise it loads the thumbnail if
        /// needed and scales it down only when it is larger than ImageRect in either dimension. A
        /// 160x120 thumbnail in a 100x100 rectangle is regenerated, while an 80x60 one is cached as
        /// the same object. It returns null when no thumbnail can be loaded.
        /// </summary>
        internal virtual Image GetOptimizedThumbnailImage(ref CrystalImageItem imageItem)
        {
            if (imageItem == null)
                return null;

            if (imageItem.OptThumbnailImage != null)
            {
                return imageItem.OptThumbnailImage;
            }
            else
            {
                if (imageItem.ThumbnailImage == null)
                {
                    this.LoadThumbnailImage(ref imageItem);
                }

                if (imageItem.ThumbnailImage != null)
                {
                    Image image = imageItem.ThumbnailImage;

                    // Optimize or optimize again if the scale has changed
                    if (image.Width > imageItem.ImageRect.Width ||
                        image.Height > imageItem.ImageRect.Height)
                    {
                        image = CrystalTools.GenerateThumbnail(image, imageItem.ImageRect);
                    }

                    imageItem.OptThumbnailImage = image;
                    return imageItem.OptThumbnailImage;
                }
                return null;
            }
        }

        /// <summary>
        /// Control.Invoke blocks the calling thread, such as a thumbnail thread, until the UI
        /// thread has run the invalidation. The lambda reads GridView when it runs rather than when
        /// it is created.
        /// </summary>
        internal virtual void InvalidateImageGridViews()
        {
            {
                // We don't want this call from a thread other than the UI main thread,
                // so we prepare a MethodInvoker that points to our call to Invalidate
                MethodInvoker mi = new MethodInvoker(() => { GridView.Invalidate(); });

                // Only if the GridView is not NULL
                if (this.GridView != null)
                {
                    // And if we are not in the main UI thread - somewhere else in the call stack - ex: thumb thread
                    if (GridView.InvokeRequired)
                    {
                        // Invoke it on the main UI thread
                        GridView.Invoke(mi, null);
                    }
                    else
                    {
                        // We are in the UI thread, so just call it
                        GridView.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the existing model and keeps the model object itself; nothing happens when no
        /// model was ever created.
        /// </summary>
        internal virtual void ClearModel()
        {
            if(this._gridModel != null)
            {
                this._gridModel.ClearModel();
            }
        }

        /// <summary> For 'using' statement implementation.
        /// </summary>
        public virtual void Dispose()
        {
            // The model is disposed but the field still refers to it. SuppressFinalize stops a
            // derived finalizer, such as CrystalFileCollector's, which stops its thread, from
            // running after Dispose.
            if(this._gridModel != null)
                this._gridModel.Dispose();

            GC.SuppressFinalize(this);
        }
        
    }
}
