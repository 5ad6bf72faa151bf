using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Ixveren.iUILibrary.WindowsForms;
using Alletor.Crystal.Controls;
namespace Ixveren.AdvImageCaptureLib
{
    partial class CaptureDocumentsControl : UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Clear();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Alletor.Crystal.Controls.CrystalDesignCollector crystalDesignCollector1 = new Alletor.Crystal.Controls.CrystalDesignCollector();
            this.pnlDocumentCaptureType = new iPanel();
            this.txtIdValue = new iTextBox();
            this.lblIdValue = new iLabel();
            this.btnCaptureDocs = new iButton();
            this.txtNoOfPages = new iNumericUpDown();
            this.lblDocNoOfPages = new iLabel();
            this.cmbDocType = new iComboBox();
            this.lblDocType = new iLabel();
            this.pnlCaptureContainer = new iPanel();
            this.docCapture = new DocumentCaptureControl();
            this.igvDocumentsList = new ImageGridViewEx();
            ((System.ComponentModel.ISupportInitialize)(this.pnlDocumentCaptureType)).BeginInit();
            this.pnlDocumentCaptureType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCaptureContainer)).BeginInit();
            this.pnlCaptureContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDocumentCaptureType
            // 
            this.pnlDocumentCaptureType.Controls.Add(this.txtIdValue);
            this.pnlDocumentCaptureType.Controls.Add(this.lblIdValue);
            this.pnlDocumentCaptureType.Controls.Add(this.btnCaptureDocs);
            this.pnlDocumentCaptureType.Controls.Add(this.txtNoOfPages);
            this.pnlDocumentCaptureType.Controls.Add(this.lblDocNoOfPages);
            this.pnlDocumentCaptureType.Controls.Add(this.cmbDocType);
            this.pnlDocumentCaptureType.Controls.Add(this.lblDocType);
            this.pnlDocumentCaptureType.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDocumentCaptureType.Location = new System.Drawing.Point(0, 0);
            this.pnlDocumentCaptureType.Name = "pnlDocumentCaptureType";
            this.pnlDocumentCaptureType.Size = new System.Drawing.Size( 735, 37 );
            this.pnlDocumentCaptureType.TabIndex = 1;
            // 
            // txtIdValue
            // 
            this.txtIdValue.Location = new System.Drawing.Point( 381, 8 );
            this.txtIdValue.MaxLength = 30;
            this.txtIdValue.Name = "txtIdValue";
            this.txtIdValue.Size = new System.Drawing.Size( 189, 20 );
            this.txtIdValue.TabIndex = 6;
            // 
            // lblIdValue
            // 
            this.lblIdValue.Location = new System.Drawing.Point( 345, 8 );
            this.lblIdValue.Name = "lblIdValue";
            this.lblIdValue.Size = new System.Drawing.Size( 39, 20 );
            this.lblIdValue.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblIdValue.TabIndex = 5;
            this.lblIdValue.Values.Text = "ID # :";
            // 
            // btnCaptureDocs
            // 
            this.btnCaptureDocs.Location = new System.Drawing.Point( 582, 6 );
            this.btnCaptureDocs.Name = "btnCaptureDocs";
            this.btnCaptureDocs.Size = new System.Drawing.Size( 139, 25 );
            this.btnCaptureDocs.TabIndex = 4;
            this.btnCaptureDocs.ToolTipText = "";
            this.btnCaptureDocs.Values.Text = "Capture Document";
            this.btnCaptureDocs.Click += new System.EventHandler( this.btnCaptureDocs_Click );
            // 
            // txtNoOfPages
            // 
            this.txtNoOfPages.Location = new System.Drawing.Point( 303, 7 );
            this.txtNoOfPages.Maximum = new decimal( new int[] {
            10,
            0,
            0,
            0} );
            this.txtNoOfPages.Minimum = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            this.txtNoOfPages.Name = "txtNoOfPages";
            this.txtNoOfPages.Size = new System.Drawing.Size( 36, 22 );
            this.txtNoOfPages.TabIndex = 3;
            this.txtNoOfPages.Value = new decimal( new int[] {
            1,
            0,
            0,
            0} );
            // 
            // lblDocNoOfPages
            // 
            this.lblDocNoOfPages.Location = new System.Drawing.Point( 222, 8 );
            this.lblDocNoOfPages.Name = "lblDocNoOfPages";
            this.lblDocNoOfPages.Size = new System.Drawing.Size( 83, 20 );
            this.lblDocNoOfPages.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblDocNoOfPages.TabIndex = 2;
            this.lblDocNoOfPages.Values.Text = "No of Pages :";
            // 
            // cmbDocType
            // 
            this.cmbDocType.AutoComplete = false;
            this.cmbDocType.DropDownWidth = 105;
            this.cmbDocType.LimitToList = true;
            this.cmbDocType.Location = new System.Drawing.Point(112, 8);
            this.cmbDocType.Name = "cmbDocType";
            this.cmbDocType.Size = new System.Drawing.Size(105, 21);
            this.cmbDocType.TabIndex = 1;
            // 
            // lblDocType
            // 
            this.lblDocType.Location = new System.Drawing.Point(13, 8);
            this.lblDocType.Name = "lblDocType";
            this.lblDocType.Size = new System.Drawing.Size(103, 20);
            this.lblDocType.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblDocType.TabIndex = 0;
            this.lblDocType.Values.Text = "Document Type :";
            // 
            // pnlCaptureContainer
            // 
            this.pnlCaptureContainer.Controls.Add(this.docCapture);
            this.pnlCaptureContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlCaptureContainer.Location = new System.Drawing.Point(0, 37);
            this.pnlCaptureContainer.Name = "pnlCaptureContainer";
            this.pnlCaptureContainer.Size = new System.Drawing.Size( 735, 375 );
            this.pnlCaptureContainer.TabIndex = 2;
            // 
            // docCapture
            // 
            this.docCapture.BackColor = System.Drawing.SystemColors.Window;
            this.docCapture.CamIndex = 0;
            this.docCapture.Location = new System.Drawing.Point( 127, 7 );
            this.docCapture.Name = "docCapture";
            this.docCapture.Size = new System.Drawing.Size( 480, 360 );
            this.docCapture.TabIndex = 0;
            this.docCapture.Text = "documentCaptureControl1";
            this.docCapture.DocumentCaptured += new System.EventHandler( this.docCapture_DocumentCaptured );
            // 
            // igvDocumentsList
            // 
            this.igvDocumentsList.AlphaBlendValue = 150;
            this.igvDocumentsList.AutoScroll = true;
            this.igvDocumentsList.AutoScrollMinSize = new System.Drawing.Size(3995, 96);
            this.igvDocumentsList.BorderSplitMode = false;
            this.igvDocumentsList.BorderState = Alletor.Crystal.Controls.CrystalBorderState.CrystalRoundedRectFilledBorder;
            this.igvDocumentsList.BorderWidth = 6;
            this.igvDocumentsList.CellBorderColor = System.Drawing.Color.DarkBlue;
            this.igvDocumentsList.CellMargin = 5;
            this.igvDocumentsList.CellSelectedTextColor = System.Drawing.Color.White;
            this.igvDocumentsList.CellSize = new System.Drawing.Size(128, 96);
            this.igvDocumentsList.CellSplitColor = System.Drawing.Color.Black;
            this.igvDocumentsList.CellTextColor = System.Drawing.Color.Black;
            this.igvDocumentsList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.igvDocumentsList.FocusedImage = null;
            this.igvDocumentsList.GridController = crystalDesignCollector1;
            this.igvDocumentsList.GridImages = 3;
            this.igvDocumentsList.GridMargin = 5;
            this.igvDocumentsList.ImageItemFilter = Alletor.Crystal.Controls.CrystalFilterType.AllImages;
            this.igvDocumentsList.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            this.igvDocumentsList.Location = new System.Drawing.Point(0, 412);
            this.igvDocumentsList.Name = "igvDocumentsList";
            this.igvDocumentsList.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.igvDocumentsList.RightMouseButtonClick = false;
            this.igvDocumentsList.ShowHeaders = false;
            this.igvDocumentsList.ShowText = true;
            this.igvDocumentsList.ShowThumbnails = true;
            this.igvDocumentsList.Size = new System.Drawing.Size(735, 118);
            this.igvDocumentsList.TabIndex = 3;
            this.igvDocumentsList.Text = "Captured Documents";
            this.igvDocumentsList.TextHeight = 18;
            this.igvDocumentsList.TextMargin = 2;
            this.igvDocumentsList.UseAlphaBlending = false;
            this.igvDocumentsList.ZoomFactor = 1F;
            this.igvDocumentsList.CapturedDocumentDeleted += new CapturedDocumentDeletedEventHandler( this.igvDocumentsList_CapturedDocumentDeleted );
            // 
            // CaptureDocumentsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.pnlCaptureContainer);
            this.Controls.Add(this.igvDocumentsList);
            this.Controls.Add(this.pnlDocumentCaptureType);
            this.Name = "CaptureDocumentsControl";
            this.Size = new System.Drawing.Size( 735, 530 );
            ((System.ComponentModel.ISupportInitialize)(this.pnlDocumentCaptureType)).EndInit();
            this.pnlDocumentCaptureType.ResumeLayout(false);
            this.pnlDocumentCaptureType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pnlCaptureContainer)).EndInit();
            this.pnlCaptureContainer.ResumeLayout(false);
            this.ResumeLayout( false );

        }

        #endregion

        private iPanel pnlDocumentCaptureType;
        private iButton btnCaptureDocs;
        private iNumericUpDown txtNoOfPages;
        private iLabel lblDocNoOfPages;
        private iComboBox cmbDocType;
        private iLabel lblDocType;
        private iPanel pnlCaptureContainer;
        private iLabel lblIdValue;
        private iTextBox txtIdValue;
        private ImageGridViewEx igvDocumentsList;
        private DocumentCaptureControl docCapture;
    }
}
