using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Ixveren.iUILibrary.WindowsForms;
using Ixveren.iUILibrary.WindowsForms.Validation;

namespace Ixveren.AdvImageCaptureLib
{
    public partial class CaptureDocumentsControl : UserControl
    {
        IEnumerable<DocumentTypeInfo> documentTypes = null;

        /// <summary>
        /// Gets or sets the list of Document Types to be displayed for capture.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IEnumerable<DocumentTypeInfo> DocumentTypes
        {
            get
            {
                return this.documentTypes;
            }
            set
            {
                this.documentTypes = value;

                this.RefreshDocumentTypeList();
            }
        }

        bool isCapturingDocs = false;
        /// <summary>
        /// Gets whether this control is in the process of capturing documents.
        /// </summary>
        public bool IsCapturingDocs
        {
            get
            {
                return this.isCapturingDocs;
            }
        }

        /// <summary>
        /// Gets the list of documents captured (as images) so far.
        /// </summary>
        public IEnumerable<DocumentInfo> Documents
        {
            get
            {
                // Null means no page has been saved yet, since the image folder is created on the
                // first capture.
                if (igvDocumentsList.ImageFiles == null)
                    return null;

                var filteredFiles = igvDocumentsList.ImageFiles;

                Dictionary<string, string> docTypeIdMap = new Dictionary<string, string>();

                foreach (string file in filteredFiles)
                {
                    // File names are built as type~id~page, so after splitting, index 0 is the
                    // type name and index 1 is the ID; a name without '~' would throw here.
                    string[] values = Path.GetFileNameWithoutExtension( file ).Split( '~' );

                    string docTypeName = values[0];
                    string idValue = values[1];

                    // Undoes the character substitutions DocumentInfo applied when building the
                    // file name, restoring the typed type name and ID.
                    foreach (var pair in DocumentInfo.FileNameReplaceChars)
                    {
                        docTypeName = docTypeName.Replace( pair.Value, pair.Key );
                        idValue = idValue.Replace( pair.Value, pair.Key );
                    }

                    // One entry per document type; the ID from the first file listed for that type
                    // is kept.
                    if (!docTypeIdMap.ContainsKey( docTypeName ))
                        docTypeIdMap.Add( docTypeName, idValue );
                }

                List<DocumentInfo> docList = new List<DocumentInfo>( docTypeIdMap.Count );

                DocumentInfo doc;

                foreach (string docTypeName in docTypeIdMap.Keys)
                {
                    doc = new DocumentInfo( docTypeName, docTypeIdMap[docTypeName] );

                    // The type part of its file names: the escaped name and the '~' after it.
                    string typePrefix = DocumentInfo.GetImageFileName( docTypeName, String.Empty, 0 ).Split( '~' )[0] + "~";

                    foreach (string file in igvDocumentsList.ImageFiles)
                    {
                        string fname = Path.GetFileName( file );

                        // Matched on the escaped name and its separator at the start of the file
                        // name, so a type name that prefixes another does not take its pages.
                        if (fname.StartsWith( typePrefix, StringComparison.Ordinal ))
                        {
                            // Reads the bytes into memory first so the decoded Image does not keep
                            // the temp file locked, letting it be deleted later; the stream stays
                            // with the image, as GDI+ needs it open for the image's lifetime.
                            doc.Images.Add( Image.FromStream( new MemoryStream( File.ReadAllBytes( file ) ) ) );
                        }
                    }

                    docList.Add( doc );
                }

                return docList;
            }
        }

        /// <summary>
        /// Initializes a new instance of the CaptureDocumentsControl class
        /// </summary>
        public CaptureDocumentsControl()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since it sets up the temp folders and collector the
            // grid uses.
            igvDocumentsList.InitView();
        }

        /// <summary>
        /// Clears the previously captured documents.
        /// </summary>
        public void Clear()
        {
            docCapture.Clear();
            igvDocumentsList.Clear();

            // Types removed from the combo after capture come back only through
            // RefreshDocumentTypeList, so the record of captured types is emptied before the list
            // is rebuilt.
            this.capturedItems.Clear();
            this.RefreshDocumentTypeList();
            this.Invalidate( true );
        }

        private void RefreshDocumentTypeList()
        {
            this.cmbDocType.Items.Clear();

            if (this.documentTypes != null)
            {
                foreach (DocumentTypeInfo docType in this.documentTypes)
                    this.cmbDocType.Items.Add( docType );
            }
        }

        private void btnCaptureDocs_Click(object sender, EventArgs e)
        {
            if (!iValidator.IsSelected<DocumentTypeInfo>( this.cmbDocType ))
                return;

            if (iValidator.IsEmpty( this.txtIdValue ))
                return;

            DocumentTypeInfo docType = this.cmbDocType.SelectedItem as DocumentTypeInfo;

            if (!String.IsNullOrEmpty( docType.ValidationRegex ) && 
                !iValidator.IsRegexMatch( this.txtIdValue.Text, docType.ValidationRegex ))
            {
                if (!String.IsNullOrEmpty( docType.ValidationMessage ))
                    iValidator.ShowValidationMessage( this.txtIdValue, docType.ValidationMessage );
                else
                    iValidator.ShowValidationMessage( this.txtIdValue, "The value entered seems to be in incorrect format!" );

                return;
            }


            // Locks the type, page count and ID fields until every requested page is captured,
            // because file names for later pages are built from their current values.
            this.isCapturingDocs = true;
            this.pnlDocumentCaptureType.Enabled = false;

            // Page numbers restart at 1 for each document, giving names like type~id~1, type~id~2.
            this.noOfDocsCaptured = 0;

            try
            {
                this.docCapture.BeginCapture();
            }
            catch(Exception ex)
            {
                // Nothing is being captured, so the fields are unlocked for another try.
                this.isCapturingDocs = false;
                this.pnlDocumentCaptureType.Enabled = true;
                MessageBox.Show( ex.ToString() );
            }
        }
        int noOfDocsCaptured = 0;

        void docCapture_DocumentCaptured(object sender, EventArgs e)
        {
            this.noOfDocsCaptured++;

            string fileName = DocumentInfo.GetImageFileName( this.cmbDocType.SelectedItem.ToString(), this.txtIdValue.Text, this.noOfDocsCaptured );

            this.igvDocumentsList.AddImage( this.docCapture.CapturedImage, fileName );
            this.docCapture.Clear();

            // Once the requested page count (1 to 10) is reached, the type leaves the combo so it
            // cannot be captured twice.
            if (this.noOfDocsCaptured == (int)this.txtNoOfPages.Value)
            {
                DocumentTypeInfo docType = this.cmbDocType.SelectedItem as DocumentTypeInfo;
                // Keyed by type name so a deleted page can return the type to the combo; capturing
                // the same name again without a delete would throw on the duplicate key.
                capturedItems.Add( docType.Name, docType );

                this.cmbDocType.Items.Remove( docType );

                this.txtNoOfPages.Value = 1;
                this.txtIdValue.Text = String.Empty;

                this.pnlDocumentCaptureType.Enabled = true;
                this.isCapturingDocs = false;
            }
            else
            { 
                //if not move to the next document capture
                this.docCapture.BeginCapture();                
            }

        }
        Dictionary<string, DocumentTypeInfo> capturedItems = new Dictionary<string, DocumentTypeInfo>();

        void igvDocumentsList_CapturedDocumentDeleted( string fileName )
        {
            // Same type~id~page layout as Documents; deleting any one page returns the whole type
            // to the combo even though its other pages remain.
            string[] values = Path.GetFileNameWithoutExtension( fileName ).Split( '~' );

            string docTypeName = values[0];

            // The key is the typed name, so the file name's substitutions are undone as in
            // Documents.
            foreach (var pair in DocumentInfo.FileNameReplaceChars)
                docTypeName = docTypeName.Replace( pair.Value, pair.Key );

            if (this.capturedItems.ContainsKey( docTypeName ))
            {
                this.cmbDocType.Items.Add( this.capturedItems[docTypeName] );
                this.capturedItems.Remove( docTypeName );
            }
        }

        public void CaptureDocument()
        {
            this.docCapture.CaptureDocument();
        }
    }
}
