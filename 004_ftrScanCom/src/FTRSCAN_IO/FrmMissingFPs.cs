using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FTRSCAN_IO
{
    /// <summary>Asks the operator why fingerprints were not captured.</summary>
    public class FrmMissingFPs : Form
    {
        protected readonly Label lblReason = new Label { Text = "Reason for the fingerprints not captured:", Location = new Point(12, 12), AutoSize = true };
        protected readonly TextBox txtReason = new TextBox { Name = "txtReason", Location = new Point(12, 36), Width = 360 };
        protected readonly Button btnOK = new Button { Name = "btnOK", Text = "OK", Location = new Point(297, 68), DialogResult = DialogResult.OK };

        public FrmMissingFPs()
        {
            Text = "Missing Fingerprints";
            ClientSize = new Size(384, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Controls.AddRange(new Control[] { lblReason, txtReason, btnOK });
            AcceptButton = btnOK;
        }

        /// <summary>The reason the operator entered.</summary>
        public string ReasonForSkippedFp => txtReason.Text.Trim();
    }

    /// <summary>
    /// Asks the operator why one finger was not captured and, on OK, writes the reason to FileName.
    /// </summary>
    public class FrmMissingFP : FrmMissingFPs
    {
        private string fingerName;

        public string FileName { get; set; }

        public string FingerName
        {
            get { return fingerName; }
            set
            {
                fingerName = value;
                lblReason.Text = "Reason for the missing " + value + ":";
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
                File.WriteAllText(FileName, ReasonForSkippedFp);
            base.OnFormClosed(e);
        }
    }
}
