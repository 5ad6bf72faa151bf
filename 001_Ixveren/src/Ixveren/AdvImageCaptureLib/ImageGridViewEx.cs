/*
 * Keeps captured images as JPEG files in a per-instance temp folder and shows them as a thumbnail
 * grid through a file collector. InitView must run first: it picks fresh folder paths, builds the
 * context menu and attaches the collector. AddImage writes a file and Refresh rescans the folder.
 * Deleting through the menu or the Delete key removes the focused file and raises
 * CapturedDocumentDeleted with its path. Clear, also called by Dispose, removes both folders.
 */
using System;
using System.Linq;
using Alletor.Crystal.Controls;
using Ixveren.iUILibrary.WindowsForms;
using ComponentFactory.Krypton.Toolkit;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ixveren.AdvImageCaptureLib
{
    class ImageGridViewEx : CrystalImageGridView
    {
        /// <summary>
        /// Raised only after the focused image's file has been deleted, with that file's full path.
        /// </summary>
        public event CapturedDocumentDeletedEventHandler CapturedDocumentDeleted;

        CrystalCollector imageCollector = null;
        KryptonContextMenu mnu = null;

        /// <summary>
        /// Both paths stay empty until InitView sets them; the folders themselves are created only
        /// by AddImage.
        /// </summary>
        string thumbRoot = String.Empty;
        string imgLocation = String.Empty;

        public ImageGridViewEx()
            : base()
        { 
        }

        public string[] ImageFiles
        {
            get
            {
                // The folder only exists after the first AddImage, so callers must handle null.
                // Sorted by name as Windows lists them; Mono lists files in directory order.
                if (Directory.Exists( this.imgLocation ))
                    return Directory.GetFiles( this.imgLocation, "*.jpg" ).OrderBy( f => f, StringComparer.OrdinalIgnoreCase ).ToArray();
                else
                    return null;
            }
        }
        /// <summary>
        /// Stops OnLayout, which runs many times, from subscribing to the form's KeyUp more than
        /// once.
        /// </summary>
        bool isKeyboardHooked = false;

        public void InitView()
        {
            if (this.DesignMode)
                return;

            this.mnu = new KryptonContextMenu();
            this.mnu.Items.Add( new KryptonContextMenuItems( new KryptonContextMenuItemBase[]{ new KryptonContextMenuItem("Delete this Image", this.mnuDeleteImage_Click) }) );

            // Each folder gets a new GUID name in "N" format (32 hex digits, no dashes), so two
            // grids never share files.
            this.thumbRoot = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString("N") );
            this.imgLocation = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );

            this.imageCollector = new CrystalFileCollector( this.thumbRoot, "*.jpg" );
            imageCollector.ImageLocation = this.imgLocation;

            // Connects the collector to this grid, which Refresh relies on for its rescans.
            this.imageCollector.SetupView( this );
        }

        protected override void OnMouseDown( System.Windows.Forms.MouseEventArgs e )
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right && this.FocusedImage != null)
            {
                this.mnu.Show( this, this.PointToScreen( e.Location ) );
            }

            base.OnMouseDown( e );
        }

        void mnuDeleteImage_Click( object sender, EventArgs e )
        {
            this.DeleteSelectedImage();
        }

        public void AddImage( Image image, string fileName )
        {
            // The folders are created on first use, which is why ImageFiles returns null until the
            // first add.
            if (!Directory.Exists( this.thumbRoot ))
                Directory.CreateDirectory( this.thumbRoot );

            if (!Directory.Exists( this.imgLocation ))
                Directory.CreateDirectory( this.imgLocation );

            string path = Path.Combine( this.imgLocation, fileName );

            // Saved as JPEG whatever extension fileName has, yet ImageFiles lists only "*.jpg"
            // files.
            image.Save( path, ImageFormat.Jpeg );

            this.Refresh();
        }

        public void DeleteSelectedImage()
        {
            if (this.FocusedImage != null)
            {
                // The file is deleted only on Yes; the grid is refreshed either way.
                if (iMessageBox.ShowQuestion( "Are you sure you want to delete this Image?", "Delete?" ) == System.Windows.Forms.DialogResult.Yes)
                {
                    string path = this.FocusedImage.ImageFullPath;

                    File.Delete( path );

                    if(this.CapturedDocumentDeleted != null)
                        this.CapturedDocumentDeleted( path );
                }
            }

            this.Refresh();
        }
        
        public override void Refresh()
        {
            // Stops any collection in progress before rescanning, so the grid reflects the
            // folder's current contents after adds and deletes. Before InitView (or in design
            // mode) there is no collector and nothing to rescan.
            if (this.imageCollector != null)
            {
                this.imageCollector.StopCollection();
                this.imageCollector.CollectImages();
            }

            base.Refresh();
        }

        public void Clear()
        {
            try
            {
                // Errors are swallowed, such as a folder that was never created, so Clear can run
                // at any time, including from Dispose.
                Directory.Delete( this.thumbRoot, true );
            }
            catch { }

            try
            {
                Directory.Delete( this.imgLocation, true );
            }
            catch { }

            this.Refresh();
        }

        protected override void OnLayout( System.Windows.Forms.LayoutEventArgs e )
        {
            if (!this.isKeyboardHooked)
            {
                var form = this.FindForm();

                // FindForm returns null until the control sits on a form, so the hook is retried
                // on later layouts.
                if (form != null)
                {
                    // KeyPreview lets the form see key presses while a child control has focus, so
                    // Delete works wherever focus is.
                    form.KeyPreview = true;
                    form.KeyUp += new System.Windows.Forms.KeyEventHandler( ParentForm_KeyUp );

                    this.isKeyboardHooked = true;
                }
            }

            base.OnLayout( e );
        }
        void ParentForm_KeyUp( object sender, System.Windows.Forms.KeyEventArgs e )
        {
            // The Visible check keeps a hidden grid from deleting on a Delete key press.
            if (this.Visible && this.FocusedImage != null && e.KeyCode == System.Windows.Forms.Keys.Delete)
                this.DeleteSelectedImage();
        }


        protected override void Dispose( bool disposing )
        {
            // Clear runs whether or not disposing is true, so the temp folders are removed either
            // way.
            this.Clear();

            base.Dispose( disposing );
        }
    }
}
