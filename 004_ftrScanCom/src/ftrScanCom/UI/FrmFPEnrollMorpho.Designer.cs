namespace ftrScanCom.UI
{
    partial class FrmFPEnrollMorpho
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlButton = new Ixveren.iUILibrary.WindowsForms.iPanel();
            this.btnReset = new Ixveren.iUILibrary.WindowsForms.iButton();
            this.btnCancel = new Ixveren.iUILibrary.WindowsForms.iButton();
            this.btnCaptureAll = new Ixveren.iUILibrary.WindowsForms.iButton();
            this.lblStatus = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.btnOK = new Ixveren.iUILibrary.WindowsForms.iButton();
            this.lblRightThumb = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblRightLittle = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblRightRing = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblRightMiddle = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblRightIndex = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblLeftThumb = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblLeftLittle = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblLeftRing = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblLeftMiddle = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblLeftIndex = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.lblSelectFingerHelp = new Ixveren.iUILibrary.WindowsForms.iLabel();
            this.chkBtnLeftMiddle = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnLeftIndex = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnLeftThumb = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnRightMiddle = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnRightRing = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnRightThumb = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnRightLittle = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnRightIndex = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnLeftRing = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkBtnLeftLittle = new Ixveren.iUILibrary.WindowsForms.iCheckButton();
            this.chkSetFinger = new Ixveren.iUILibrary.WindowsForms.iCheckSet();
            this.chkLeftLittle = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkLeftRing = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkLeftMiddle = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkLeftIndex = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkLeftThumb = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkRightThumb = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkRightIndex = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkRightMiddle = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkRightRing = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.chkRightLittle = new Ixveren.iUILibrary.WindowsForms.iCheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pnlButton)).BeginInit();
            this.pnlButton.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkSetFinger)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _progressBar1
            // 
            this._progressBar1.Location = new System.Drawing.Point(630, 193);
            this._progressBar1.Name = "_progressBar1";
            this._progressBar1.Size = new System.Drawing.Size(240, 23);
            this._progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._progressBar1.TabIndex = 21;
            // 
            // pnlButton
            // 
            this.pnlButton.Controls.Add(this.btnReset);
            this.pnlButton.Controls.Add(this.btnCancel);
            this.pnlButton.Controls.Add(this.btnCaptureAll);
            this.pnlButton.Controls.Add(this.lblStatus);
            this.pnlButton.Controls.Add(this.btnOK);
            this.pnlButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButton.Location = new System.Drawing.Point(0, 583);
            this.pnlButton.Name = "pnlButton";
            this.pnlButton.PanelBackStyle = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)53;
            this.pnlButton.Size = new System.Drawing.Size(920, 38);
            this.pnlButton.TabIndex = 24;
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(540, 6);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(90, 25);
            this.btnReset.TabIndex = 16;
            this.btnReset.ToolTipText = "";
            this.btnReset.Values.Text = "Reset";
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(825, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.ToolTipText = "";
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnCaptureAll
            // 
            this.btnCaptureAll.Location = new System.Drawing.Point(635, 6);
            this.btnCaptureAll.Name = "btnCaptureAll";
            this.btnCaptureAll.Size = new System.Drawing.Size(90, 25);
            this.btnCaptureAll.TabIndex = 0;
            this.btnCaptureAll.ToolTipText = "";
            this.btnCaptureAll.Values.Text = "Capture";
            this.btnCaptureAll.Click += new System.EventHandler(this.btnCaptureAll_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(253, 23);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(6, 2);
            this.lblStatus.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblStatus.TabIndex = 14;
            this.lblStatus.Values.Text = "";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(730, 6);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 25);
            this.btnOK.TabIndex = 1;
            this.btnOK.ToolTipText = "";
            this.btnOK.Values.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblRightThumb
            // 
            this.lblRightThumb.Location = new System.Drawing.Point(529, 40);
            this.lblRightThumb.Name = "lblRightThumb";
            this.lblRightThumb.Size = new System.Drawing.Size(55, 20);
            this.lblRightThumb.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblRightThumb.TabIndex = 9;
            this.lblRightThumb.TabStop = false;
            this.lblRightThumb.Tag = "Thumb : ";
            this.lblRightThumb.Values.Text = "Thumb : ";
            // 
            // lblRightLittle
            // 
            this.lblRightLittle.Location = new System.Drawing.Point(855, 40);
            this.lblRightLittle.Name = "lblRightLittle";
            this.lblRightLittle.Size = new System.Drawing.Size(43, 20);
            this.lblRightLittle.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblRightLittle.TabIndex = 8;
            this.lblRightLittle.TabStop = false;
            this.lblRightLittle.Tag = "Little : ";
            this.lblRightLittle.Values.Text = "Little : ";
            // 
            // lblRightRing
            // 
            this.lblRightRing.Location = new System.Drawing.Point(780, 40);
            this.lblRightRing.Name = "lblRightRing";
            this.lblRightRing.Size = new System.Drawing.Size(41, 20);
            this.lblRightRing.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblRightRing.TabIndex = 7;
            this.lblRightRing.TabStop = false;
            this.lblRightRing.Tag = "Ring : ";
            this.lblRightRing.Values.Text = "Ring : ";
            // 
            // lblRightMiddle
            // 
            this.lblRightMiddle.Location = new System.Drawing.Point(695, 40);
            this.lblRightMiddle.Name = "lblRightMiddle";
            this.lblRightMiddle.Size = new System.Drawing.Size(55, 20);
            this.lblRightMiddle.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblRightMiddle.TabIndex = 6;
            this.lblRightMiddle.TabStop = false;
            this.lblRightMiddle.Tag = "Middle : ";
            this.lblRightMiddle.Values.Text = "Middle : ";
            // 
            // lblRightIndex
            // 
            this.lblRightIndex.Location = new System.Drawing.Point(616, 40);
            this.lblRightIndex.Name = "lblRightIndex";
            this.lblRightIndex.Size = new System.Drawing.Size(46, 20);
            this.lblRightIndex.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblRightIndex.TabIndex = 5;
            this.lblRightIndex.TabStop = false;
            this.lblRightIndex.Tag = "Index : ";
            this.lblRightIndex.Values.Text = "Index : ";
            // 
            // lblLeftThumb
            // 
            this.lblLeftThumb.Location = new System.Drawing.Point(321, 40);
            this.lblLeftThumb.Name = "lblLeftThumb";
            this.lblLeftThumb.Size = new System.Drawing.Size(55, 20);
            this.lblLeftThumb.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblLeftThumb.TabIndex = 19;
            this.lblLeftThumb.TabStop = false;
            this.lblLeftThumb.Tag = "Thumb : ";
            this.lblLeftThumb.Values.Text = "Thumb : ";
            // 
            // lblLeftLittle
            // 
            this.lblLeftLittle.Location = new System.Drawing.Point(11, 40);
            this.lblLeftLittle.Name = "lblLeftLittle";
            this.lblLeftLittle.Size = new System.Drawing.Size(43, 20);
            this.lblLeftLittle.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblLeftLittle.TabIndex = 18;
            this.lblLeftLittle.TabStop = false;
            this.lblLeftLittle.Tag = "Little : ";
            this.lblLeftLittle.Values.Text = "Little : ";
            // 
            // lblLeftRing
            // 
            this.lblLeftRing.Location = new System.Drawing.Point(85, 40);
            this.lblLeftRing.Name = "lblLeftRing";
            this.lblLeftRing.Size = new System.Drawing.Size(41, 20);
            this.lblLeftRing.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblLeftRing.TabIndex = 17;
            this.lblLeftRing.TabStop = false;
            this.lblLeftRing.Tag = "Ring : ";
            this.lblLeftRing.Values.Text = "Ring : ";
            // 
            // lblLeftMiddle
            // 
            this.lblLeftMiddle.Location = new System.Drawing.Point(159, 40);
            this.lblLeftMiddle.Name = "lblLeftMiddle";
            this.lblLeftMiddle.Size = new System.Drawing.Size(55, 20);
            this.lblLeftMiddle.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblLeftMiddle.TabIndex = 16;
            this.lblLeftMiddle.TabStop = false;
            this.lblLeftMiddle.Tag = "Middle : ";
            this.lblLeftMiddle.Values.Text = "Middle : ";
            // 
            // lblLeftIndex
            // 
            this.lblLeftIndex.Location = new System.Drawing.Point(243, 40);
            this.lblLeftIndex.Name = "lblLeftIndex";
            this.lblLeftIndex.Size = new System.Drawing.Size(46, 20);
            this.lblLeftIndex.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblLeftIndex.TabIndex = 15;
            this.lblLeftIndex.TabStop = false;
            this.lblLeftIndex.Tag = "Index : ";
            this.lblLeftIndex.Values.Text = "Index : ";
            // 
            // lblSelectFingerHelp
            // 
            this.lblSelectFingerHelp.Location = new System.Drawing.Point(266, 6);
            this.lblSelectFingerHelp.Name = "lblSelectFingerHelp";
            this.lblSelectFingerHelp.Size = new System.Drawing.Size(6, 2);
            this.lblSelectFingerHelp.StateCommon.ShortText.Color1 = System.Drawing.Color.Green;
            this.lblSelectFingerHelp.StateCommon.ShortText.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSelectFingerHelp.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this.lblSelectFingerHelp.TabIndex = 28;
            this.lblSelectFingerHelp.TabStop = false;
            this.lblSelectFingerHelp.Values.Text = "";
            // 
            // chkBtnLeftMiddle
            // 
            this.chkBtnLeftMiddle.Location = new System.Drawing.Point(167, 57);
            this.chkBtnLeftMiddle.Name = "chkBtnLeftMiddle";
            this.chkBtnLeftMiddle.Size = new System.Drawing.Size(50, 41);
            this.chkBtnLeftMiddle.TabIndex = 38;
            this.chkBtnLeftMiddle.TabStop = false;
            this.chkBtnLeftMiddle.Values.Text = "";
            // 
            // chkBtnLeftIndex
            // 
            this.chkBtnLeftIndex.Location = new System.Drawing.Point(246, 57);
            this.chkBtnLeftIndex.Name = "chkBtnLeftIndex";
            this.chkBtnLeftIndex.Size = new System.Drawing.Size(50, 41);
            this.chkBtnLeftIndex.TabIndex = 37;
            this.chkBtnLeftIndex.TabStop = false;
            this.chkBtnLeftIndex.Values.Text = "";
            // 
            // chkBtnLeftThumb
            // 
            this.chkBtnLeftThumb.Location = new System.Drawing.Point(325, 57);
            this.chkBtnLeftThumb.Name = "chkBtnLeftThumb";
            this.chkBtnLeftThumb.Size = new System.Drawing.Size(50, 41);
            this.chkBtnLeftThumb.TabIndex = 36;
            this.chkBtnLeftThumb.TabStop = false;
            this.chkBtnLeftThumb.Values.Text = "";
            // 
            // chkBtnRightMiddle
            // 
            this.chkBtnRightMiddle.Location = new System.Drawing.Point(697, 57);
            this.chkBtnRightMiddle.Name = "chkBtnRightMiddle";
            this.chkBtnRightMiddle.Size = new System.Drawing.Size(50, 41);
            this.chkBtnRightMiddle.TabIndex = 35;
            this.chkBtnRightMiddle.TabStop = false;
            this.chkBtnRightMiddle.Values.Text = "";
            // 
            // chkBtnRightRing
            // 
            this.chkBtnRightRing.Location = new System.Drawing.Point(778, 57);
            this.chkBtnRightRing.Name = "chkBtnRightRing";
            this.chkBtnRightRing.Size = new System.Drawing.Size(50, 41);
            this.chkBtnRightRing.TabIndex = 34;
            this.chkBtnRightRing.TabStop = false;
            this.chkBtnRightRing.Values.Text = "";
            // 
            // chkBtnRightThumb
            // 
            this.chkBtnRightThumb.Location = new System.Drawing.Point(535, 57);
            this.chkBtnRightThumb.Name = "chkBtnRightThumb";
            this.chkBtnRightThumb.Size = new System.Drawing.Size(50, 41);
            this.chkBtnRightThumb.TabIndex = 33;
            this.chkBtnRightThumb.TabStop = false;
            this.chkBtnRightThumb.Values.Text = "";
            // 
            // chkBtnRightLittle
            // 
            this.chkBtnRightLittle.Location = new System.Drawing.Point(859, 57);
            this.chkBtnRightLittle.Name = "chkBtnRightLittle";
            this.chkBtnRightLittle.Size = new System.Drawing.Size(50, 41);
            this.chkBtnRightLittle.TabIndex = 32;
            this.chkBtnRightLittle.TabStop = false;
            this.chkBtnRightLittle.Values.Text = "";
            // 
            // chkBtnRightIndex
            // 
            this.chkBtnRightIndex.Location = new System.Drawing.Point(616, 57);
            this.chkBtnRightIndex.Name = "chkBtnRightIndex";
            this.chkBtnRightIndex.Size = new System.Drawing.Size(50, 41);
            this.chkBtnRightIndex.TabIndex = 31;
            this.chkBtnRightIndex.TabStop = false;
            this.chkBtnRightIndex.Values.Text = "";
            // 
            // chkBtnLeftRing
            // 
            this.chkBtnLeftRing.Location = new System.Drawing.Point(88, 57);
            this.chkBtnLeftRing.Name = "chkBtnLeftRing";
            this.chkBtnLeftRing.Size = new System.Drawing.Size(50, 41);
            this.chkBtnLeftRing.TabIndex = 30;
            this.chkBtnLeftRing.TabStop = false;
            this.chkBtnLeftRing.Values.Text = "";
            // 
            // chkBtnLeftLittle
            // 
            this.chkBtnLeftLittle.Location = new System.Drawing.Point(9, 57);
            this.chkBtnLeftLittle.Name = "chkBtnLeftLittle";
            this.chkBtnLeftLittle.Size = new System.Drawing.Size(50, 41);
            this.chkBtnLeftLittle.TabIndex = 29;
            this.chkBtnLeftLittle.TabStop = false;
            this.chkBtnLeftLittle.Values.Text = "";
            // 
            // chkSetFinger
            // 
            this.chkSetFinger.CheckButtons.Add(this.chkBtnLeftLittle);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnLeftRing);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnRightIndex);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnRightLittle);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnRightThumb);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnRightRing);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnRightMiddle);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnLeftThumb);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnLeftIndex);
            this.chkSetFinger.CheckButtons.Add(this.chkBtnLeftMiddle);
            this.chkSetFinger.CheckedButtonChanged += new System.EventHandler(this.chkSetFinger_CheckedButtonChanged);
            // 
            // chkLeftLittle
            // 
            this.chkLeftLittle.AutoSize = false;
            this.chkLeftLittle.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkLeftLittle.Location = new System.Drawing.Point(23, 100);
            this.chkLeftLittle.Name = "chkLeftLittle";
            this.chkLeftLittle.Size = new System.Drawing.Size(15, 13);
            this.chkLeftLittle.TabIndex = 4;
            this.chkLeftLittle.Values.Text = "";
            this.chkLeftLittle.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkLeftRing
            // 
            this.chkLeftRing.AutoSize = false;
            this.chkLeftRing.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkLeftRing.Location = new System.Drawing.Point(104, 100);
            this.chkLeftRing.Name = "chkLeftRing";
            this.chkLeftRing.Size = new System.Drawing.Size(15, 13);
            this.chkLeftRing.TabIndex = 3;
            this.chkLeftRing.Values.Text = "";
            this.chkLeftRing.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkLeftMiddle
            // 
            this.chkLeftMiddle.AutoSize = false;
            this.chkLeftMiddle.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkLeftMiddle.Location = new System.Drawing.Point(183, 100);
            this.chkLeftMiddle.Name = "chkLeftMiddle";
            this.chkLeftMiddle.Size = new System.Drawing.Size(15, 13);
            this.chkLeftMiddle.TabIndex = 2;
            this.chkLeftMiddle.Values.Text = "";
            this.chkLeftMiddle.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkLeftIndex
            // 
            this.chkLeftIndex.AutoSize = false;
            this.chkLeftIndex.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkLeftIndex.Location = new System.Drawing.Point(262, 100);
            this.chkLeftIndex.Name = "chkLeftIndex";
            this.chkLeftIndex.Size = new System.Drawing.Size(15, 13);
            this.chkLeftIndex.TabIndex = 1;
            this.chkLeftIndex.Values.Text = "";
            this.chkLeftIndex.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkLeftThumb
            // 
            this.chkLeftThumb.AutoSize = false;
            this.chkLeftThumb.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkLeftThumb.Location = new System.Drawing.Point(341, 100);
            this.chkLeftThumb.Name = "chkLeftThumb";
            this.chkLeftThumb.Size = new System.Drawing.Size(15, 13);
            this.chkLeftThumb.TabIndex = 0;
            this.chkLeftThumb.Values.Text = "";
            this.chkLeftThumb.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkRightThumb
            // 
            this.chkRightThumb.AutoSize = false;
            this.chkRightThumb.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkRightThumb.Location = new System.Drawing.Point(557, 100);
            this.chkRightThumb.Name = "chkRightThumb";
            this.chkRightThumb.Size = new System.Drawing.Size(15, 13);
            this.chkRightThumb.TabIndex = 5;
            this.chkRightThumb.Values.Text = "";
            this.chkRightThumb.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkRightIndex
            // 
            this.chkRightIndex.AutoSize = false;
            this.chkRightIndex.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkRightIndex.Location = new System.Drawing.Point(636, 100);
            this.chkRightIndex.Name = "chkRightIndex";
            this.chkRightIndex.Size = new System.Drawing.Size(15, 13);
            this.chkRightIndex.TabIndex = 6;
            this.chkRightIndex.Values.Text = "";
            this.chkRightIndex.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkRightMiddle
            // 
            this.chkRightMiddle.AutoSize = false;
            this.chkRightMiddle.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkRightMiddle.Location = new System.Drawing.Point(719, 100);
            this.chkRightMiddle.Name = "chkRightMiddle";
            this.chkRightMiddle.Size = new System.Drawing.Size(15, 13);
            this.chkRightMiddle.TabIndex = 7;
            this.chkRightMiddle.Values.Text = "";
            this.chkRightMiddle.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkRightRing
            // 
            this.chkRightRing.AutoSize = false;
            this.chkRightRing.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkRightRing.Location = new System.Drawing.Point(801, 100);
            this.chkRightRing.Name = "chkRightRing";
            this.chkRightRing.Size = new System.Drawing.Size(15, 13);
            this.chkRightRing.TabIndex = 8;
            this.chkRightRing.Values.Text = "";
            this.chkRightRing.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // chkRightLittle
            // 
            this.chkRightLittle.AutoSize = false;
            this.chkRightLittle.LabelStyle = (ComponentFactory.Krypton.Toolkit.LabelStyle)0;
            this.chkRightLittle.Location = new System.Drawing.Point(880, 100);
            this.chkRightLittle.Name = "chkRightLittle";
            this.chkRightLittle.Size = new System.Drawing.Size(15, 13);
            this.chkRightLittle.TabIndex = 9;
            this.chkRightLittle.Values.Text = "";
            this.chkRightLittle.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ftrScanCom.Properties.Resources.Hands;
            this.pictureBox1.Location = new System.Drawing.Point(0, 117);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(920, 336);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 27;
            this.pictureBox1.TabStop = false;
            // 
            // FrmFPEnrollMorpho
            // 
            this.AcceptButton = this.btnCaptureAll;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(206)))), ((int)(((byte)(230)))));
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(920, 621);
            this.ControlBox = false;
            this.Controls.Add(this.chkRightLittle);
            this.Controls.Add(this.chkRightRing);
            this.Controls.Add(this.chkRightMiddle);
            this.Controls.Add(this.chkRightIndex);
            this.Controls.Add(this.chkRightThumb);
            this.Controls.Add(this.chkLeftThumb);
            this.Controls.Add(this.chkLeftIndex);
            this.Controls.Add(this.chkLeftMiddle);
            this.Controls.Add(this.chkLeftRing);
            this.Controls.Add(this.chkLeftLittle);
            this.Controls.Add(this.chkBtnLeftMiddle);
            this.Controls.Add(this.chkBtnLeftIndex);
            this.Controls.Add(this.chkBtnLeftThumb);
            this.Controls.Add(this.chkBtnRightMiddle);
            this.Controls.Add(this.chkBtnRightRing);
            this.Controls.Add(this.chkBtnRightThumb);
            this.Controls.Add(this.chkBtnRightLittle);
            this.Controls.Add(this.chkBtnRightIndex);
            this.Controls.Add(this.chkBtnLeftRing);
            this.Controls.Add(this.chkBtnLeftLittle);
            this.Controls.Add(this.lblSelectFingerHelp);
            this.Controls.Add(this.lblLeftThumb);
            this.Controls.Add(this.lblRightThumb);
            this.Controls.Add(this.lblLeftLittle);
            this.Controls.Add(this.lblLeftRing);
            this.Controls.Add(this.lblRightLittle);
            this.Controls.Add(this.lblLeftMiddle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblLeftIndex);
            this.Controls.Add(this.lblRightRing);
            this.Controls.Add(this.lblRightMiddle);
            this.Controls.Add(this.pnlButton);
            this.Controls.Add(this.lblRightIndex);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximumSize = new System.Drawing.Size(930, 657);
            this.MinimumSize = new System.Drawing.Size(930, 500);
            this.Name = "FrmFPEnrollMorpho";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Capture Finger Prints";
            this.Load += new System.EventHandler(this.FrmFPEnroll_Load);
            this.Shown += new System.EventHandler(this.FrmFPEnroll_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pnlButton)).EndInit();
            this.pnlButton.ResumeLayout(false);
            this.pnlButton.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkSetFinger)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ProgressBar _progressBar1;
        private Ixveren.iUILibrary.WindowsForms.iPanel pnlButton;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblRightThumb;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblRightLittle;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblRightRing;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblRightMiddle;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblRightIndex;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblLeftThumb;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblLeftLittle;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblLeftRing;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblLeftMiddle;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblLeftIndex;
        private Ixveren.iUILibrary.WindowsForms.iButton btnOK;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblSelectFingerHelp;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnLeftMiddle;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnLeftIndex;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnLeftThumb;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnRightMiddle;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnRightRing;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnRightThumb;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnRightLittle;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnRightIndex;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnLeftRing;
        private Ixveren.iUILibrary.WindowsForms.iCheckButton chkBtnLeftLittle;
        private Ixveren.iUILibrary.WindowsForms.iCheckSet chkSetFinger;
        private Ixveren.iUILibrary.WindowsForms.iLabel lblStatus;
        private Ixveren.iUILibrary.WindowsForms.iButton btnCaptureAll;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkLeftLittle;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkLeftRing;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkLeftMiddle;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkLeftIndex;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkLeftThumb;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkRightThumb;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkRightIndex;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkRightMiddle;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkRightRing;
        private Ixveren.iUILibrary.WindowsForms.iCheckBox chkRightLittle;
        private Ixveren.iUILibrary.WindowsForms.iButton btnCancel;
        private Ixveren.iUILibrary.WindowsForms.iButton btnReset;
    }
}
