/*
 * Runs a fingerprint enrollment dialog in which ten tick boxes choose the fingers, and ten check
 * buttons in chkSetFinger each start one scan when they become checked. On load the boxes are
 * pre-ticked, from MaxFingerToCapture in mode 1 or as a single finger in mode 2. Capture then
 * checks the button of every ticked finger in turn, and chkSetFinger_CheckedButtonChanged reads
 * two base64 templates from ftrScanClass, rejects a finger that Verify matches against another
 * stored finger, and records it in _fpData. The act flag lets only Capture-driven checks scan. In
 * mode 2 the dialog hides its buttons, presses Capture three seconds after it is shown and closes
 * with OK after a successful scan. Helpers map between FingerIndex names, control names, NFIQ
 * labels and file names under fingerPrintsPath, which SetItemImages must set before the file
 * routines run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;

using ComponentFactory.Krypton.Toolkit;
using Ixveren.iUILibrary.WindowsForms;
using FTRSCAN_IO;
using Ixveren.IMFast.CMS.Entities.FingerPrint;
using Ixveren.IMFast.CMS.Entities.Dictionaries;

namespace ftrScanCom.UI
{
    public partial class FrmFPEnrollMorpho : iForm
    {
        /// <summary>
        /// Holds one entry per FingerIndex value, null until that finger is captured. The duplicate
        /// check compares a new scan against every non-null entry, and btnReset_Click replaces the
        /// whole dictionary with a fresh all-null one.
        /// </summary>
        internal Dictionary<FingerIndex, FingerPrintData> _fpData;
        string referenceNumber;
        string batchNumber;
        /// <summary>
        /// Decides both which boxes SetCheckBoxLists pre-ticks in mode 1 and the minimum number of
        /// ticked boxes that btnCaptureAll_Click demands.
        /// </summary>
        int maxFingerToCapture;
        /// <summary>
        /// Passed to SetMaxEnrollRetries on each new ftrScanClass before a scan.
        /// </summary>
        int retryCount;
        /// <summary>
        /// Must be the name of a member of Interop.DeviceType, DeviceWidth and DeviceHeight,
        /// because GetFilePath and ConvertRawToWsq pass it to Enum.Parse, which throws for any
        /// other name.
        /// </summary>
        string device;
        /// <summary>
        /// Set when a scan throws, after which btnOK_Click asks for a reason before closing.
        /// Nothing in this class clears it, Reset included.
        /// </summary>
        internal bool isSkipped;
        string _reasonForSkippedFp;

        /// <summary>
        /// Working-file paths: rawFile is cleared on each scan attempt, rsnFile is set by
        /// IsCaptured and EncryptAllFPFiles, and nfiqFile is set by SetNfiq.
        /// </summary>
        string rawFile = string.Empty;
        string rsnFile = string.Empty;
        string wsqFile = string.Empty;
        string nfiqFile = string.Empty;
        /// <summary>
        /// Gate for chkSetFinger_CheckedButtonChanged. While it is 1 (after load or reset),
        /// checking a finger button does nothing; btnCaptureAll_Click sets it to 0 so that each
        /// button it checks starts a scan.
        /// </summary>
        int act = 0;
        /// <summary>
        /// Mode 1 is the default tick-many mode. Mode 2 is the single-finger mode that hides the
        /// buttons, starts on Shown and closes itself after scanning. Any other value only hides
        /// Reset on load.
        /// </summary>
        int captureOption = 1;//(enrollOnly)
        /// <summary>
        /// Finger used in mode 2, numbered from 1 for the left thumb to 10 for the right little
        /// finger, as in SetFpCheckBoxForVerification.
        /// </summary>
        int fpIndex = 1;
        FingerPrints fingerPrints = new FingerPrints();
        /// <summary>
        /// Working folder for the file helpers. SetItemImages sets it, GetFilePath, DeleteFiles and
        /// EncryptAllFPFiles read it, and EncryptAllFPFiles repoints it to the temp folder.
        /// </summary>
        string fingerPrintsPath = string.Empty;
        /// <summary>
        /// Written as a side effect of FingerPosition(FingerIndex), with right-hand fingers
        /// numbered 1 to 5 and left-hand fingers 6 to 10.
        /// </summary>
        int fingerPosition = 0;
        bool isCaptured = true;

        public string ReferenceNumber
        {
            get { return referenceNumber; }
            set { referenceNumber = value; }
        }
        public string BatchNumber
        {
            get { return batchNumber; }
            set { batchNumber = value; }
        }
        public int MaxFingerToCapture
        {
            get { return maxFingerToCapture; }
            set { maxFingerToCapture = value; }
        }
        public int RetryCount
        {
            get { return retryCount; }
            set { retryCount = value; }
        }
        /// <summary>
        /// Assigning a non-null set puts the OK image on the check button of every finger the set
        /// contains; null is stored without touching the buttons.
        /// </summary>
        public FingerPrints FingerPrints
        {
            get { return fingerPrints; }
            set
            {
                fingerPrints = value;
                if (fingerPrints != null)
                    SetButtonImages();
            }
        }
        public string Device
        {
            get { return device; }
            set { device = value; }
        }
        internal bool IsSkipped
        {
            get { return isSkipped; }
            set { isSkipped = value; }
        }
        /// <summary>
        /// Filled by btnOK_Click from the FrmMissingFPs dialog when isSkipped is set.
        /// </summary>
        public string _ReasonForSkippedFp { get => _reasonForSkippedFp; set => _reasonForSkippedFp = value; }

        /// <summary>
        /// Raised through OnCaptureStatusMessage. btnCaptureAll_Click subscribes
        /// ShowCaptureStatusMessage so that the prompts appear in lblSelectFingerHelp.
        /// </summary>
        internal event CaptureStatusMessageHandler CaptureStatusMessage;
        /// <summary>
        /// Upper-cases the message, raises the event and then pumps the message queue. The scan
        /// runs on the UI thread, so without DoEvents the prompt would not repaint until the scan
        /// ended. With no subscribers only DoEvents runs.
        /// </summary>
        private void OnCaptureStatusMessage(string msg)
        {
            if (CaptureStatusMessage != null && CaptureStatusMessage.GetInvocationList().Length > 0)
                CaptureStatusMessage(msg.ToUpperInvariant());
            Application.DoEvents();
        }
        /// <summary>
        /// DoEvents repaints the label at once, because the caller goes on to block in a scanner
        /// call or in Thread.Sleep.
        /// </summary>
        private void ShowCaptureStatusMessage(string message)
        {
            lblSelectFingerHelp.Text = message;
            Application.DoEvents();
        }
        #region Constructor
        /// <summary>
        /// Uses mode 1 with fpIndex 1. _fpData gets one null entry per FingerIndex value, so
        /// indexing it later by any member never throws KeyNotFoundException.
        /// </summary>
        public FrmFPEnrollMorpho()
        {
            InitializeComponent();

            Array fingers = Enum.GetValues(typeof(FingerIndex));
            _fpData = new Dictionary<FingerIndex, FingerPrintData>(fingers.Length);
            foreach (FingerIndex _item in fingers)
                _fpData.Add(_item, null);
        }
        /// <summary>
        /// option becomes captureOption and fingerIndex becomes fpIndex. Both are read on Load, so
        /// they take effect from the first display.
        /// </summary>
        public FrmFPEnrollMorpho(int option, int fingerIndex)
        {
            InitializeComponent();

            Array fingers = Enum.GetValues(typeof(FingerIndex));
            _fpData = new Dictionary<FingerIndex, FingerPrintData>(fingers.Length);
            foreach (FingerIndex _item in fingers)
                _fpData.Add(_item, null);

            captureOption = option;
            fpIndex = fingerIndex;
        }
        #endregion
        private void FrmFPEnroll_Load(object sender, EventArgs e)
        {
            FormLoadBasedOnCapture();
        }

        /// <summary>
        /// Shared by Load and Reset. Both modes set act to 1, so pre-ticking boxes or a stray
        /// button check does not start a scan. Mode 1 ticks MaxFingerToCapture fingers. Mode 2
        /// hides OK, Capture and Cancel, because Shown presses Capture itself, and ticks only
        /// fpIndex.
        /// </summary>
        private void FormLoadBasedOnCapture()
        {
            btnReset.Visible = false;
            if (captureOption == 1)
            {
                act = 1;
                SetCheckBoxLists(MaxFingerToCapture);
            }
            else if (captureOption == 2)
            {
                btnOK.Visible = false;
                btnCaptureAll.Visible = false;
                btnCancel.Visible = false;
                act = 1;
                SetFpCheckBoxForVerification(fpIndex);
            }
        }

        /// <summary>
        /// Ticks a substitute for a skipped finger, using the numbering from 1 for the left thumb
        /// to 10 for the right little finger. Starting at the finger after index, it walks the
        /// remaining left fingers, then the right thumb to little, and ticks the first unticked
        /// box. Example: index 5 with the right thumb ticked and the right index unticked ticks the
        /// right index. If every later box through the right ring is ticked, the right little is
        /// ticked; index 9 always ticks the right little; index 0 or 10 and above changes nothing.
        /// </summary>
        internal void ReCheckSkippedFp(int index)
        {
            if (index == 1)
                if (chkLeftIndex.Checked)
                    if (chkLeftMiddle.Checked)
                        if (chkLeftRing.Checked)
                            if (chkLeftLittle.Checked)
                                if (chkRightThumb.Checked)
                                    if (chkRightIndex.Checked)
                                        if (chkRightMiddle.Checked)
                                            if (chkRightRing.Checked)
                                                chkRightLittle.Checked = true;
                                            else
                                                chkRightRing.Checked = true;
                                        else
                                            chkRightMiddle.Checked = true;
                                    else
                                        chkRightIndex.Checked = true;
                                else
                                    chkRightThumb.Checked = true;
                            else
                                chkLeftLittle.Checked = true;
                        else
                            chkLeftRing.Checked = true;
                    else
                        chkLeftMiddle.Checked = true;
                else
                    chkLeftIndex.Checked = true;
            else if (index == 2)
                if (chkLeftMiddle.Checked)
                    if (chkLeftRing.Checked)
                        if (chkLeftLittle.Checked)
                            if (chkRightThumb.Checked)
                                if (chkRightIndex.Checked)
                                    if (chkRightMiddle.Checked)
                                        if (chkRightRing.Checked)
                                            chkRightLittle.Checked = true;
                                        else
                                            chkRightRing.Checked = true;
                                    else
                                        chkRightMiddle.Checked = true;
                                else
                                    chkRightIndex.Checked = true;
                            else
                                chkRightThumb.Checked = true;
                        else
                            chkLeftLittle.Checked = true;
                    else
                        chkLeftRing.Checked = true;
                else
                    chkLeftMiddle.Checked = true;
            else if (index == 3)
                if (chkLeftRing.Checked)
                    if (chkLeftLittle.Checked)
                        if (chkRightThumb.Checked)
                            if (chkRightIndex.Checked)
                                if (chkRightMiddle.Checked)
                                    if (chkRightRing.Checked)
                                        chkRightLittle.Checked = true;
                                    else
                                        chkRightRing.Checked = true;
                                else
                                    chkRightMiddle.Checked = true;
                            else
                                chkRightIndex.Checked = true;
                        else
                            chkRightThumb.Checked = true;
                    else
                        chkLeftLittle.Checked = true;
                else
                    chkLeftRing.Checked = true;
            else if (index == 4)
                if (chkLeftLittle.Checked)
                    if (chkRightThumb.Checked)
                        if (chkRightIndex.Checked)
                            if (chkRightMiddle.Checked)
                                if (chkRightRing.Checked)
                                    chkRightLittle.Checked = true;
                                else
                                    chkRightRing.Checked = true;
                            else
                                chkRightMiddle.Checked = true;
                        else
                            chkRightIndex.Checked = true;
                    else
                        chkRightThumb.Checked = true;
                else
                    chkLeftLittle.Checked = true;
            else if (index == 5)
                if (chkRightThumb.Checked)
                    if (chkRightIndex.Checked)
                        if (chkRightMiddle.Checked)
                            if (chkRightRing.Checked)
                                chkRightLittle.Checked = true;
                            else
                                chkRightRing.Checked = true;
                        else
                            chkRightMiddle.Checked = true;
                    else
                        chkRightIndex.Checked = true;
                else
                    chkRightThumb.Checked = true;
            else if (index == 6)
                if (chkRightIndex.Checked)
                    if (chkRightMiddle.Checked)
                        if (chkRightRing.Checked)
                            chkRightLittle.Checked = true;
                        else
                            chkRightRing.Checked = true;
                    else
                        chkRightMiddle.Checked = true;
                else
                    chkRightIndex.Checked = true;
            else if (index == 7)
                if (chkRightMiddle.Checked)
                    if (chkRightRing.Checked)
                        chkRightLittle.Checked = true;
                    else
                        chkRightRing.Checked = true;
                else
                    chkRightMiddle.Checked = true;
            else if (index == 8)
                if (chkRightRing.Checked)
                    chkRightLittle.Checked = true;
                else
                    chkRightRing.Checked = true;
            else if (index == 9)
                chkRightLittle.Checked = true;
        }

        /// <summary>
        /// Returns half of maxFingerToCapture rounded up, plus one. For example, 5 gives 2 + 1 + 1
        /// = 4, 4 gives 2 + 0 + 1 = 3, and 0 gives 0.
        /// </summary>
        private int GetNewIndex()
        {
            if (maxFingerToCapture != 0)
            {
                int half = maxFingerToCapture / 2;
                int rem = (maxFingerToCapture % 2);
                return half + rem + 1;
            }
            else
                return 0;
        }

        /// <summary>
        /// Ticks exactly one box, numbered from 1 for the left thumb to 10 for the right little
        /// finger, the same numbering as GetCheckBoxIndex. Any other number ticks nothing, and
        /// boxes already ticked are not cleared.
        /// </summary>
        private void SetFpCheckBoxForVerification(int _fingerIndex)
        {
            if (_fingerIndex == 1)
                chkLeftThumb.Checked = true;
            else if (_fingerIndex == 2)
                chkLeftIndex.Checked = true;
            else if (_fingerIndex == 3)
                chkLeftMiddle.Checked = true;
            else if (_fingerIndex == 4)
                chkLeftRing.Checked = true;
            else if (_fingerIndex == 5)
                chkLeftLittle.Checked = true;
            else if (_fingerIndex == 6)
                chkRightThumb.Checked = true;
            else if (_fingerIndex == 7)
                chkRightIndex.Checked = true;
            else if (_fingerIndex == 8)
                chkRightMiddle.Checked = true;
            else if (_fingerIndex == 9)
                chkRightRing.Checked = true;
            else if (_fingerIndex == 10)
                chkRightLittle.Checked = true;
        }

        /// <summary>
        /// Ticks fpCount fingers, alternating between hands from the thumbs inward. 1 gives the
        /// left thumb, 2 adds the right thumb, 3 the left index, 4 the right index, and so on to
        /// 10, so for odd counts the left hand gets the extra finger. Each branch sets all ten
        /// boxes; values outside 1..10 leave the boxes as they were.
        /// </summary>
        private void SetCheckBoxLists(int fpCount)
        {
                if (fpCount == 1)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = false;
                    chkLeftMiddle.Checked = false;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = false;
                    chkRightIndex.Checked = false;
                    chkRightMiddle.Checked = false;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 2)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = false;
                    chkLeftMiddle.Checked = false;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = false;
                    chkRightMiddle.Checked = false;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 3)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = false;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = false;
                    chkRightMiddle.Checked = false;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 4)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = false;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = false;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 5)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = false;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 6)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = false;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = true;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 7)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = true;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = true;
                    chkRightRing.Checked = false;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 8)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = true;
                    chkLeftLittle.Checked = false;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = true;
                    chkRightRing.Checked = true;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 9)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = true;
                    chkLeftLittle.Checked = true;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = true;
                    chkRightRing.Checked = true;
                    chkRightLittle.Checked = false;
                }
                else if (fpCount == 10)
                {
                    //Left Thumb
                    chkLeftThumb.Checked = true;
                    chkLeftIndex.Checked = true;
                    chkLeftMiddle.Checked = true;
                    chkLeftRing.Checked = true;
                    chkLeftLittle.Checked = true;
                    //Right Thumb
                    chkRightThumb.Checked = true;
                    chkRightIndex.Checked = true;
                    chkRightMiddle.Checked = true;
                    chkRightRing.Checked = true;
                    chkRightLittle.Checked = true;
                }
           
        }

        /// <summary>
        /// ControlName turns each FingerIndex into the suffix of its chkBtn control, which a
        /// recursive Controls.Find locates. Fingers whose button is not found are skipped.
        /// </summary>
        private void SetButtonImages()
        {
            foreach (FingerIndex _item in fingerPrints)
            {
                Control[] ctls = Controls.Find("chkBtn" + ControlName(_item), true);
                if (ctls != null && ctls.Length > 0)
                {
                    iCheckButton chkBtn = ctls[0] as iCheckButton;
                    chkBtn.Values.Image = Properties.Resources.button_ok;
                }
            }
        }
        /// <summary>
        /// Picks the folder for ReferenceNumber:
        /// c:\test1\&lt;BatchNumber&gt;\&lt;ReferenceNumber&gt; when the batch folder holds any
        /// subfolder whose name starts with ReferenceNumber, else
        /// c:\test1\temp\&lt;ReferenceNumber&gt;. Each ReferenceNumber*.wsq file there puts the OK
        /// image on its finger's button and loads that finger's NFIQ label. This method sets
        /// fingerPrintsPath, so it must run before GetFilePath, DeleteFiles or EncryptAllFPFiles.
        /// </summary>
        public void SetItemImages()
        {
            fingerPrintsPath = Path.Combine("c:\\test1", BatchNumber);
            DirectoryInfo directoryInfo = new DirectoryInfo(fingerPrintsPath);
            DirectoryInfo[] chkBatchFolder = new DirectoryInfo[0];
            if (directoryInfo.Exists)
            {
                chkBatchFolder = directoryInfo.GetDirectories(ReferenceNumber + "*");
            }
            if (chkBatchFolder.Length > 0)
            {
                // A prefix match chooses this branch, but the exact name is used. If only R100x
                // exists for R100, the folder checked below does not exist and no files are read.
                fingerPrintsPath = Path.Combine(Path.Combine("c:\\test1", BatchNumber), ReferenceNumber);
            }
            else
            {
                fingerPrintsPath = Path.Combine(Path.Combine("c:\\test1", "temp"), ReferenceNumber);
            }
            directoryInfo = new DirectoryInfo(fingerPrintsPath);
            FileInfo[] wsqFiles = null;
            if (directoryInfo.Exists)
            {
                wsqFiles = directoryInfo.GetFiles(ReferenceNumber + "*.wsq");
                for (int i = 0; i < wsqFiles.Length; i++)
                {
                    // The finger comes from the suffix code in the file name, and a name with no
                    // code counts as the left thumb.
                    FingerIndex index = FingerPosition(wsqFiles[i].Name);
                    Control[] ctls = Controls.Find("chkBtn" + ControlName(index), true);
                    if (ctls != null && ctls.Length > 0)
                    {
                        iCheckButton chkBtn = ctls[0] as iCheckButton;
                        chkBtn.Values.Image = Properties.Resources.button_ok;
                        SetNfiq(index.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Builds &lt;fingerPrintsPath&gt;\&lt;ReferenceNumber&gt;_&lt;device type
        /// value&gt;&lt;suffix&gt;&lt;ext&gt;. For example, ReferenceNumber R100, a device type
        /// whose value is 3, LEFT_THUMB and ".nfiq" give R100_3_LT.nfiq. The call to FingerPosition
        /// also sets fingerPosition.
        /// </summary>
        private string GetFilePath(string ext, FingerIndex finger)
        {
            return Path.Combine(fingerPrintsPath, ReferenceNumber + "_" + ((int)Enum.Parse(typeof(Interop.DeviceType), Device)).ToString() +
                FingerPosition(finger) + ext);
        }
        /// <summary>
        /// Recovers the finger from the box name: chkLeftRing gives LeftRing, then LEFT_RING.
        /// </summary>
        private void chkbox_CheckedChanged(object sender, EventArgs e)
        {
            iCheckBox chk = (iCheckBox)sender;
            string name = chk.Name.Replace("chk", string.Empty);
            string fpName = GetFpName(name);
            FingerIndex index = (FingerIndex)Enum.Parse(typeof(FingerIndex), fpName);
        }
        private void btnCaptureAll_Click(object sender, EventArgs e)
        {
            
          
            // With fewer ticked boxes than MaxFingerToCapture, the method shows a message and
            // returns; nothing is scanned or disabled.
            if (MaxFingerToCapture > GetFpCheckedCount())
            {
                iMessageBox.ShowInfo("Atleast " + MaxFingerToCapture + " fp/s to be marked...!", "IMFAST DE");
                return;
            }


            // Reset becomes reachable only in mode 1; mode 2 keeps it hidden.
            if (captureOption == 2)
                btnReset.Visible = false;
            else
                btnReset.Visible = true;

            // Capture stays disabled until Reset enables it again, so one click scans the ticked
            // fingers once.
            btnCaptureAll.Enabled = false;
            // Static flag on FrmMainCapture, set before any scan runs.
            FrmMainCapture.isCaptureSuccess = true;
            // Sends the prompts raised during scanning to lblSelectFingerHelp. A subscription is
            // added on each click, and nothing in this class removes it.
            CaptureStatusMessage += ShowCaptureStatusMessage;
            // From here on, checking a button in chkSetFinger runs a scan in
            // chkSetFinger_CheckedButtonChanged. Each Checked = true below therefore scans that
            // finger within the assignment, and the handler's finally clears the selection so that
            // the next check is again a change. The order is left thumb to little, then right
            // thumb to little.
            act = 0;
            if (chkLeftThumb.Checked)
            {
                // RoyalBlue marks each finger this click scanned. Reset clears images and labels
                // but leaves this colour.
                chkBtnLeftThumb.BackColor = Color.RoyalBlue;
                chkBtnLeftThumb.Checked = true;
            }
            if (chkLeftIndex.Checked && isCaptured)
            {
                chkBtnLeftIndex.BackColor = Color.RoyalBlue;
                chkBtnLeftIndex.Checked = true;
            }
            if (chkLeftMiddle.Checked && isCaptured)
            {
                chkBtnLeftMiddle.BackColor = Color.RoyalBlue;
                chkBtnLeftMiddle.Checked = true;
            }
            if (chkLeftRing.Checked && isCaptured)
            {
                chkBtnLeftRing.BackColor = Color.RoyalBlue;
                chkBtnLeftRing.Checked = true;
            }
            if (chkLeftLittle.Checked && isCaptured)
            {
                chkBtnLeftLittle.BackColor = Color.RoyalBlue;
                chkBtnLeftLittle.Checked = true;
            }
            if (chkRightThumb.Checked && isCaptured)
            {
                chkBtnRightThumb.BackColor = Color.RoyalBlue;
                chkBtnRightThumb.Checked = true;
            }
            if (chkRightIndex.Checked && isCaptured)
            {
                chkBtnRightIndex.BackColor = Color.RoyalBlue;
                chkBtnRightIndex.Checked = true;
            }
            if (chkRightMiddle.Checked && isCaptured)
            {
                chkBtnRightMiddle.BackColor = Color.RoyalBlue;
                chkBtnRightMiddle.Checked = true;
            }
            if (chkRightRing.Checked && isCaptured)
            {
                chkBtnRightRing.BackColor = Color.RoyalBlue;
                chkBtnRightRing.Checked = true;
            }
            if (chkRightLittle.Checked && isCaptured)
            {
                chkBtnRightLittle.BackColor = Color.RoyalBlue;
                chkBtnRightLittle.Checked = true;
            }

        }

        /// <summary>
        /// Collects the 1..10 numbers of the ticked boxes in the order the boxes sit in the form's
        /// Controls collection, which is the order they were added, not finger order. Unused slots
        /// stay 0, and DoCaptureFp skips zeros. The array has one slot for each of the ten boxes
        /// added to the form.
        /// </summary>
        private int[] GetOrderForCheckBoxes()
        {

            int[] generateorder = new int[10];
            int i = 0;
            foreach (Control item in Controls)
            {
                if (item is iCheckBox)
                {
                    if (((iCheckBox)item).Checked)
                    {
                        int checkboxindex = GetCheckBoxIndex(item);
                        generateorder[i] = checkboxindex;
                        i++;
                    }
                }
            }
            return generateorder;
        }

        /// <summary>
        /// Numbers the boxes by name, from 1 for the left thumb to 10 for the right little finger;
        /// any other control gives 0.
        /// </summary>
        private int GetCheckBoxIndex(Control item)
        {
            if (item.Name == "chkLeftThumb")
                return 1;
            else if (item.Name == "chkLeftIndex")
                return 2;
            else if (item.Name == "chkLeftMiddle")
                return 3;
            else if (item.Name == "chkLeftRing")
                return 4;
            else if (item.Name == "chkLeftLittle")
                return 5;
            else if (item.Name == "chkRightThumb")
                return 6;
            else if (item.Name == "chkRightIndex")
                return 7;
            else if (item.Name == "chkRightMiddle")
                return 8;
            else if (item.Name == "chkRightRing")
                return 9;
            else if (item.Name == "chkRightLittle")
                return 10;

            return 0;
        }

        /// <summary>
        /// Enrolls each nonzero number, treated directly as a FingerIndex value, with a new
        /// ftrScanClass per finger. A successful scan is copied into _fpData. An NFIQ of 3 or less,
        /// other than -1, puts the OK image on the checked button when one is checked and writes
        /// the score into the finger's label. -1 puts the cancel image there, and higher scores
        /// change neither.
        /// </summary>
        private void DoCaptureFp(int[] indexes)
        {
            ftrScanClass ftrScanClass;
            try
            {
                // The loop is inside the try, so an exception ends scanning for every remaining
                // finger and shows one error.
                foreach (int i in indexes)
                {
                    if (i != 0)
                    {
                        string name = ControlName((FingerIndex)i);
                        ftrScanClass = new ftrScanClass();
                        // EnrollFP receives the form's captureOption, and GetNfiq is called even
                        // when enrollment failed.
                        bool success = ftrScanClass.EnrollFP(i, captureOption);
                        int nfiqValue = ftrScanClass.GetNfiq(i);
                        if (success)
                        {
                            _fpData[(FingerIndex)i] = ftrScanClass.fpData[(FingerIndex)i];
                        }
                        if (nfiqValue <= 3 && nfiqValue != -1)
                        {
                            if (chkSetFinger.CheckedButton != null)
                                ((KryptonCheckButton)(chkSetFinger.CheckedButton)).Values.Image = Properties.Resources.button_ok;

                            Control[] labels = Controls.Find("lbl" + name, true);
                            if (labels != null && labels.Length > 0)
                            {
                                iLabel label = labels[0] as iLabel;
                                // Tag already ends with a space, so the label reads, for example,
                                // "Index :  2".
                                label.Text = label.Tag + " " + nfiqValue;

                            }
                        }
                        else if (nfiqValue == -1)
                        {
                            ((KryptonCheckButton)(chkSetFinger.CheckedButton)).Values.Image = Properties.Resources.button_cancel;
                        }
                    }

                }
            }
            catch (Exception    ex)
            {
                iMessageBox.ShowError("Unable to capture fingerprint." + Environment.NewLine + ex.ToString(),
                    "IMFAST DE");
            }
            finally
            {
                // Clearing the selection lets the same button raise CheckedButtonChanged again the
                // next time it is checked.
                chkSetFinger.CheckedIndex = -1;
            }
        }
        /// <summary>
        /// Runs one scan for the newly checked button, but only while act is 0 and a button is
        /// checked. The CheckedIndex = -1 in the finally re-enters this method with index -1, which
        /// is ignored.
        /// </summary>
        private void chkSetFinger_CheckedButtonChanged(object sender, EventArgs e)
        {
            try
            {
                if (act == 0)
                {
                    if (chkSetFinger.CheckedIndex >= 0)
                    {
                        string fpName;
                        FingerIndex index;
                        ftrScanClass ftrScanClass;
                        bool isDuplicate;
                        // Repeats the whole scan until the new finger matches no other stored
                        // finger. A user who keeps presenting an already-captured finger stays in
                        // this loop.
                        do
                        {
                            isDuplicate = false;
                            rawFile = string.Empty;
                            // The button name gives the finger: chkBtnRightRing gives RightRing,
                            // then RIGHT_RING.
                            string name = chkSetFinger.CheckedButton.Name.Replace("chkBtn", "");
                            fpName = GetFpName(name);
                            index = (FingerIndex)Enum.Parse(typeof(FingerIndex), fpName);


                            ftrScanClass = new ftrScanClass();
                            ftrScanClass.SetMaxEnrollRetries(retryCount);
                            // Underscores become spaces, giving for example "PUT LEFT THUMB FOR
                            // CAPTURING...".
                            OnCaptureStatusMessage("PUT " + fpName.Replace('_', ' ') + " FOR CAPTURING...");
                            // Elements 0 and 1 are decoded from base64. A missing element or
                            // invalid base64 throws, which lands in the catch and marks the finger
                            // skipped.
                            string[] FpTemplates = ftrScanClass.GetFpTemplateFromMorpho();
                            ftrScanClass.fpData[index] = new FingerPrintData(null, 0, null, 
                                Convert.FromBase64String(FpTemplates[0]), null, 
                                Convert.FromBase64String(FpTemplates[1]));
                            if (_fpData != null)
                            {
                                // Every non-null entry of another finger is compared with the new
                                // capture. A probe that matches any of them counts as a repeat; this
                                // finger's own earlier capture is the one being replaced.
                                foreach (KeyValuePair<FingerIndex, FingerPrintData> _item in _fpData)
                                {
                                    FingerIndex _fingerIndex = _item.Key;
                                    FingerPrintData fingerData = _item.Value;
                                    // The probe is the new scan's ISO template taken from
                                    // ftrScanClass; the gallery is the stored one read through
                                    // GetIsoTemplate.
                                    if(fingerData!=null && _fingerIndex != index)
                                        if (Verify(Convert.FromBase64String(ftrScanClass.GetIsoTemplate(Convert.ToInt32(index))),
                                            Convert.FromBase64String(GetIsoTemplate(Convert.ToInt32(_fingerIndex)))))
                                    {
                                        MessageBox.Show("Please put another finger", "Duplicate finger");
                                        isDuplicate = true;
                                        // The search stops at the first match, and the do-while
                                        // then scans again.
                                        break;
                                    }
                                }
                            }
                        } while (isDuplicate);

                        // The finger is stored only after a scan that matches no other finger,
                        // replacing any earlier capture of the same finger.
                        if (_fpData != null)
                        {
                            _fpData[index] = ftrScanClass.fpData[index];
                            // The two one-second pauses keep the success prompt on screen while
                            // the UI thread is blocked.
                            System.Threading.Thread.Sleep(1000);
                            OnCaptureStatusMessage(fpName.Replace('_', ' ') + " CAPTURED SUCCESSFULLY");
                            System.Threading.Thread.Sleep(1000);
                            ((KryptonCheckButton)(chkSetFinger.CheckedButton)).Values.Image = Properties.Resources.button_ok;
                        }

                        // In mode 2 a successful scan closes the dialog with OK at once.
                        if (captureOption == 2)
                            btnOK_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // A finger that could not be captured is skipped: OK then asks for the reason.
                isSkipped = true;
                iMessageBox.ShowError("Unable to capture fingerprint." + Environment.NewLine + ex.ToString(),
                   "IMFAST DE");
            }
            finally
            {
                chkSetFinger.CheckedIndex = -1;
            }
        }

        /// <summary>
        /// Copies both templates into unmanaged memory for Interop.MorphoWrapper.VerifyWithUser,
        /// which fills result by reference.
        /// </summary>
        internal bool Verify(byte[] probeTemplate, byte[] galleryTemplate)
        {
            IntPtr pProbeTemplate = Marshal.AllocHGlobal(probeTemplate.Length);
            IntPtr pGalleryTemplate = Marshal.AllocHGlobal(galleryTemplate.Length);
            int probeSize = probeTemplate.Length;
            int gallerySize = galleryTemplate.Length;
            int result = -1;
            // Both buffers are allocated before the try and filled here, and the finally frees
            // them whether the native call returns or throws.
            Marshal.Copy(probeTemplate, 0, pProbeTemplate, probeTemplate.Length);
            Marshal.Copy(galleryTemplate, 0, pGalleryTemplate, galleryTemplate.Length);
            try
            {
                // Only a return of 100 with result equal to 0 counts as "no match". Any other
                // return code or result value is treated as a match, and that makes the caller
                // reject the finger as a duplicate.
                int returnCode = Interop.MorphoWrapper.VerifyWithUser(pProbeTemplate, probeSize, pGalleryTemplate,
                    gallerySize, ref result);
                if (returnCode == 100)
                {
                    if (result == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged; the finally still frees both buffers.
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(pProbeTemplate);
                Marshal.FreeHGlobal(pGalleryTemplate);
            }

        }
        /// <summary>The finger's part of its controls' names: LEFT_THUMB gives LeftThumb.</summary>
        private static string ControlName(FingerIndex finger)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(finger.ToString().ToLowerInvariant()).Replace("_", "");
        }
        /// <summary>
        /// Maps a control-name fragment to a FingerIndex member name by substring test, right hand
        /// first. Input containing none of the ten fragments gives string.Empty, and Enum.Parse in
        /// the callers then throws.
        /// </summary>
        private string GetFpName(string fingerIndexName)
        {
            string name = string.Empty;
            if (fingerIndexName.Contains("RightThumb"))
                name = "RIGHT_THUMB";
            else if (fingerIndexName.Contains("RightIndex"))
                name = "RIGHT_INDEX";
            else if (fingerIndexName.Contains("RightMiddle"))
                name = "RIGHT_MIDDLE";
            else if (fingerIndexName.Contains("RightRing"))
                name = "RIGHT_RING";
            else if (fingerIndexName.Contains("RightLittle"))
                name = "RIGHT_LITTLE";
            else if (fingerIndexName.Contains("LeftThumb"))
                name = "LEFT_THUMB";
            else if (fingerIndexName.Contains("LeftIndex"))
                name = "LEFT_INDEX";
            else if (fingerIndexName.Contains("LeftMiddle"))
                name = "LEFT_MIDDLE";
            else if (fingerIndexName.Contains("LeftRing"))
                name = "LEFT_RING";
            else if (fingerIndexName.Contains("LeftLittle"))
                name = "LEFT_LITTLE";
            return name;
        }

        /// <summary>
        /// Runs FPEnroll\cwsq.exe, a path relative to the current working directory, to turn a raw
        /// image into WSQ. Width and height come from the Interop.DeviceWidth and DeviceHeight
        /// members named by Device.
        /// </summary>
        private void ConvertRawToWsq(string rawfile)
        {

            string filePath = Path.Combine("FPEnroll", "cwsq.exe");
            string arguments = "2.25 wsq \"" + rawfile + "\" -raw_in " + 
                ((int)Enum.Parse(typeof(Interop.DeviceWidth), Device)).ToString() + "," +
                ((int)Enum.Parse(typeof(Interop.DeviceHeight), Device)).ToString() +
                ",8,500";
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // block the child process and leave this wait hanging. Standard error is redirected
            // but not read.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
        }
        /// <summary>
        /// Reads the plain-text NFIQ score from the finger's .nfiq file and shows it in the
        /// finger's label. Returns 0 when the file or the label is missing, and text that is not an
        /// integer makes Convert.ToInt32 throw. EncryptAllFPFiles leaves .nfiq files unencrypted,
        /// so they stay readable here.
        /// </summary>
        private int SetNfiq(string fingerIndexName)
        {

            FingerIndex index = (FingerIndex)Enum.Parse(typeof(FingerIndex), fingerIndexName);
            Control[] labels = Controls.Find("lbl" + ControlName(index), true);

            nfiqFile = GetFilePath(".nfiq", index);
            int nfiq = 0;
            if (File.Exists(nfiqFile))
            {
                if (labels != null && labels.Length > 0)
                {
                    nfiq = Convert.ToInt32(File.ReadAllText(nfiqFile));
                    iLabel label = labels[0] as iLabel;
                    label.Text = label.Tag + " " + nfiq;
                }
            }
            return nfiq;

        }
        /// <summary>
        /// Called by the OK button and, with null arguments, after a mode 2 scan. When a scan
        /// failed, FrmMissingFPs asks for a reason, which is kept on this form and in the static
        /// ftrScanClass.ReasonForMissingFp before the dialog closes with OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (isSkipped)
            {
                using (FrmMissingFPs frmMissingFP = new FrmMissingFPs())
                {
                    frmMissingFP.ShowDialog();
                    _ReasonForSkippedFp = frmMissingFP.ReasonForSkippedFp;
                    ftrScanClass.ReasonForMissingFp = _ReasonForSkippedFp;
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        #region
        /// <summary>
        /// Returns true when wsqFile exists. Otherwise it shows FrmMissingFP with this finger's
        /// .rsn path and returns false. The finger comes from the box name, as in
        /// chkbox_CheckedChanged.
        /// </summary>
        private bool IsCaptured(iCheckBox ctrl)
        {
            string name = ctrl.Name.Replace("chk", string.Empty);
            string fpName = GetFpName(name);
            FingerIndex index = (FingerIndex)Enum.Parse(typeof(FingerIndex), fpName);
            rsnFile = string.Empty;
            if (File.Exists(wsqFile))
            {
                rsnFile = string.Empty;
                return true;
            }
            else
            {
                rsnFile = GetFilePath(".rsn", index);
                FrmMissingFP missing = new FrmMissingFP();
                missing.FileName = rsnFile;
                missing.FingerName = name;
                missing.ShowDialog();
                missing.Dispose();
                return false;
            }

        }
        /// <summary>
        /// Working files other than .wsq, .nfiq and .rsn are deleted first. The rest are moved into
        /// the temp folder for the reference, replacing same-named files there (files already in
        /// that folder stay). Every one except .nfiq is encrypted in place. After that, the .rsn
        /// with the same base name as a capture is removed.
        /// </summary>
        private void EncryptAllFPFiles()
        {
            // DeleteFiles and GetFiles read fingerPrintsPath before it is reassigned below, so it
            // must still name the working folder that SetItemImages set.
            DeleteFiles();
            DirectoryInfo directoryInfo = new DirectoryInfo(fingerPrintsPath);
            FileInfo[] fileInfos = directoryInfo.GetFiles(ReferenceNumber + "*.*");
            fingerPrintsPath = Path.Combine(Path.Combine("c:\\test1", "temp"), ReferenceNumber);
            if (!Directory.Exists(fingerPrintsPath))
                Directory.CreateDirectory(fingerPrintsPath);
            // When the working folder already is the temp folder, files are encrypted where they
            // are. Without this flag, each file would be deleted as its own target before the
            // move.
            bool moving = new DirectoryInfo(fingerPrintsPath).FullName != directoryInfo.FullName;
            foreach (FileInfo item in fileInfos)
            {
                if (File.Exists(item.FullName))
                {
                    FileInfo newFile = new FileInfo(Path.Combine(fingerPrintsPath, item.Name));
                    if (File.Exists(newFile.FullName) && moving)
                        File.Delete(newFile.FullName);
                    if (File.Exists(item.FullName) && moving)
                        File.Move(item.FullName, newFile.FullName);
                    if (newFile.Extension != ".nfiq")
                    {
                        if (File.Exists(newFile.FullName))
                        {
                            byte[] encrypted = Encryption.BinaryEncrypt(File.ReadAllBytes(newFile.FullName));
                            File.WriteAllBytes(newFile.FullName, encrypted);
                            // String.Replace acts on the whole path, so the extension text is
                            // replaced wherever it appears in it, not only at the end. For
                            // example, R100_3_LT.wsq gives R100_3_LT.rsn.
                            rsnFile = newFile.FullName.Replace(newFile.Extension, ".rsn");
                            if (File.Exists(rsnFile) && newFile.Extension != ".rsn")
                                File.Delete(rsnFile);
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Deletes every file in fingerPrintsPath except .wsq, .nfiq and .rsn files. Extensions are
        /// compared case-sensitively, so R100_3_LT.WSQ would be deleted. A file that cannot be
        /// deleted is skipped silently, and a missing folder makes GetFiles throw.
        /// </summary>
        private void DeleteFiles()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(fingerPrintsPath);
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo item in fileInfos)
            {
                try
                {
                    if (item.Extension != ".wsq" &&
                        item.Extension != ".nfiq" && item.Extension != ".rsn")
                    {
                        item.Delete();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Maps a 1..5 rating to 120 - 20 × quality, so 1 gives 100, 3 gives 60 and 5 gives 20. Any
        /// other value gives 0.
        /// </summary>
        private int GetQualityValue(int quality)
        {
            switch (quality)
            {
                case 1:
                    return 100;
                case 2:
                    return 80;
                case 3:
                    return 60;
                case 4:
                    return 40;
                case 5:
                    return 20;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Besides returning the file suffix, this sets fingerPosition, with right-hand fingers
        /// numbered 1 to 5 and left-hand fingers 6 to 10. The comparison is against the enum's
        /// name, and UNKNOWN_FINGER returns an empty suffix.
        /// </summary>
        private string FingerPosition(FingerIndex finger)
        {
            if (finger.ToString() == "LEFT_THUMB")
            {
                fingerPosition = 6;
                return "_LT";
            }
            else if (finger.ToString() == "LEFT_INDEX")
            {
                fingerPosition = 7;
                return "_LI";
            }
            else if (finger.ToString() == "LEFT_MIDDLE")
            {
                fingerPosition = 8;
                return "_LM";
            }
            else if (finger.ToString() == "LEFT_RING")
            {
                fingerPosition = 9;
                return "_LR";
            }
            else if (finger.ToString() == "LEFT_LITTLE")
            {
                fingerPosition = 10;
                return "_LL";
            }
            else if (finger.ToString() == "RIGHT_THUMB")
            {
                fingerPosition = 1;
                return "_RT";
            }
            else if (finger.ToString() == "RIGHT_INDEX")
            {
                fingerPosition = 2;
                return "_RI";
            }
            else if (finger.ToString() == "RIGHT_MIDDLE")
            {
                fingerPosition = 3;
                return "_RM";
            }
            else if (finger.ToString() == "RIGHT_RING")
            {
                fingerPosition = 4;
                return "_RR";
            }
            else if (finger.ToString() == "RIGHT_LITTLE")
            {
                fingerPosition = 5;
                return "_RL";
            }
            return string.Empty;
        }

        /// <summary>
        /// Reverses the suffix mapping. The first code found anywhere in the file name wins,
        /// checked left hand first, so R100_3_RM.wsq gives RIGHT_MIDDLE. The whole name is
        /// searched, so a code inside ReferenceNumber would be found too, and a name with no code
        /// gives LEFT_THUMB.
        /// </summary>
        private FingerIndex FingerPosition(string file)
        {
            if (file.Contains("_LT"))
            {
                return FingerIndex.LEFT_THUMB;
            }
            else if (file.Contains("_LI"))
            {
                return FingerIndex.LEFT_INDEX;
            }
            else if (file.Contains("_LM"))
            {
                return FingerIndex.LEFT_MIDDLE;
            }
            else if (file.Contains("_LR"))
            {
                return FingerIndex.LEFT_RING;
            }
            else if (file.Contains("_LL"))
            {
                return FingerIndex.LEFT_LITTLE;
            }
            else if (file.Contains("_RT"))
            {
                return FingerIndex.RIGHT_THUMB;
            }
            else if (file.Contains("_RI"))
            {
                return FingerIndex.RIGHT_INDEX;
            }
            else if (file.Contains("_RM"))
            {
                return FingerIndex.RIGHT_MIDDLE;
            }
            else if (file.Contains("_RR"))
            {
                return FingerIndex.RIGHT_RING;
            }
            else if (file.Contains("_RL"))
            {
                return FingerIndex.RIGHT_LITTLE;
            }
            return FingerIndex.LEFT_THUMB;
        }
        #endregion

        /// <summary>
        /// Close ends the dialog. The designer also gives this button DialogResult.Cancel and makes
        /// it the form's CancelButton, so Esc has the same effect.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// In mode 2 the dialog waits three seconds on the UI thread and then presses Capture
        /// itself, because the Capture button is hidden in that mode.
        /// </summary>
        private void FrmFPEnroll_Shown(object sender, EventArgs e)
        {
            if (captureOption == 2)
            {
                System.Threading.Thread.Sleep(3000);
                btnCaptureAll_Click(null, null);
            }
        }

        /// <summary>
        /// Drops all captures, clears the button images, re-enables Capture and reruns the load
        /// logic, which re-ticks the default boxes and sets act back to 1. isSkipped and the
        /// RoyalBlue back colours are kept.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            Array fingers = Enum.GetValues(typeof(FingerIndex));
            _fpData = new Dictionary<FingerIndex, FingerPrintData>(fingers.Length);
            foreach (FingerIndex _item in fingers)
                _fpData.Add(_item, null);

            chkBtnLeftThumb.Values.Image = null;
            chkBtnLeftIndex.Values.Image = null;
            chkBtnLeftMiddle.Values.Image = null;
            chkBtnLeftRing.Values.Image = null;
            chkBtnLeftLittle.Values.Image = null;
            chkBtnRightThumb.Values.Image = null;
            chkBtnRightIndex.Values.Image = null;
            chkBtnRightMiddle.Values.Image = null;
            chkBtnRightRing.Values.Image = null;
            chkBtnRightLittle.Values.Image = null;

            // Tag holds each label's original caption, so this removes the appended NFIQ score.
            lblLeftThumb.Text = lblLeftThumb.Tag.ToString();
            lblLeftIndex.Text = lblLeftIndex.Tag.ToString();
            lblLeftMiddle.Text = lblLeftMiddle.Tag.ToString();
            lblLeftRing.Text = lblLeftRing.Tag.ToString();
            lblLeftLittle.Text = lblLeftLittle.Tag.ToString();
            lblRightThumb.Text = lblRightThumb.Tag.ToString();
            lblRightIndex.Text = lblRightIndex.Tag.ToString();
            lblRightMiddle.Text = lblRightMiddle.Tag.ToString();
            lblRightRing.Text = lblRightRing.Tag.ToString();
            lblRightLittle.Text = lblRightLittle.Tag.ToString();

            btnCaptureAll.Enabled = true;
            FormLoadBasedOnCapture();

        }
        /// <summary>
        /// Gets the finger data.
        /// </summary>
        /// <param name="fingerIndex">Index of the finger.</param>
        private FingerPrintData GetFingerData(int fingerIndex)
        {
            FingerIndex _FingerIndex = (FingerIndex)fingerIndex;
            // The constructor added every enum member, so only numbers that are not FingerIndex
            // members reach the null branch.
            if (_fpData.ContainsKey(_FingerIndex))
                return _fpData[_FingerIndex];
            else
                return null;
        }
        /// <summary>
        /// Gets the iso template.
        /// </summary>
        /// <param name="fingerIndex">Index of the finger.</param>
        private string GetIsoTemplate(int fingerIndex)
        {
            // Returns the stored IsoImage as base64, or string.Empty when the finger has no
            // capture.
            FingerPrintData fpd = GetFingerData(fingerIndex);
            return fpd == null ? string.Empty : Convert.ToBase64String(fpd.IsoImage);
        }
        /// <summary>
        /// Counts the ticked boxes, from 0 to 10, for btnCaptureAll_Click to compare with
        /// MaxFingerToCapture.
        /// </summary>
        private int GetFpCheckedCount()
        {
            int chkCount = 0;
            if (chkLeftThumb.Checked)
            {
                chkCount += 1;
            }
            if (chkLeftIndex.Checked)
            {
                chkCount += 1;
            }
            if (chkLeftMiddle.Checked)
            {
                chkCount += 1;
            }
            if (chkLeftRing.Checked)
            {
                chkCount += 1;
            }
            if (chkLeftLittle.Checked)
            {
                chkCount += 1;
            }
            if (chkRightThumb.Checked)
            {
                chkCount += 1;
            }
            if (chkRightIndex.Checked)
            {
                chkCount += 1;
            }
            if (chkRightMiddle.Checked)
            {
                chkCount += 1;
            }
            if (chkRightRing.Checked)
            {
                chkCount += 1;
            }
            if (chkRightLittle.Checked)
            {
                chkCount += 1;
            }
            return chkCount;
        }
    }
}
