using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Ixveren.AdvImageCaptureLib
{
    internal class DocumentCaptureControl : System.Windows.Forms.Control
    {
        /// <summary>
        /// Occurs when the document has been successfully captured from the web camera.
        /// </summary>
        public event EventHandler DocumentCaptured;

        private System.ComponentModel.IContainer components = null;

        private int camIndex = 0;
        private Capture capture = null;
        private Timer timer = null;
        private Graphics graphics = null;

        private Image<Gray, Byte> curFrame = null;
        private Image<Gray, Byte> m_CapturedImage = null;

        private Bitmap capturedImage = null;

        private bool isCapturing = false;

        public DocumentCaptureControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DocumentCaptureControl
            // 
            this.Name = "DocumentCaptureControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Capture is stopped first so the timer stops and the camera and graphics are
                // released along with the control.
                if (isCapturing)
                    EndCapture();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Specifies a camera index to capture video from.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int CamIndex
        {
            get { return camIndex; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("CamIndex cannot be less than zero.", "value");
                else
                    camIndex = value;

                // A running capture is restarted so the newly chosen camera takes effect
                // immediately.
                if (isCapturing)
                {
                    // dispose everything and prepare for another operation...
                    Clear();
                    BeginCapture();
                }
            }
        }

        /// <summary>
        /// Gets value that indicates whether the control is currently capturing images from the device.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsCapturing
        {
            get { return isCapturing; }
            private set { isCapturing = value; }
        }

        /// <summary>
        /// Starts the image capture.
        /// </summary>
        public void BeginCapture()
        {
            // start the capture...
            capture = new Emgu.CV.Capture(camIndex);
            // Live frames are drawn through this graphics object outside OnPaint, so it must exist
            // before the timer starts ticking.
            graphics = CreateGraphics();

            timer = new Timer();

            // GetNextFrame 120 times/sec (we'll actually be getting less fps because of
            // processing time...
            timer.Interval = (int)(TimeSpan.FromSeconds(1).TotalMilliseconds / 120);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            
            // The cross cursor shows that a click will capture the current frame.
            Cursor = System.Windows.Forms.Cursors.Cross;

            isCapturing = true;
        }

        /// <summary>
        /// Ends the image capture.
        /// </summary>
        public void EndCapture()
        {
            // perform the following actions in the given sequence:
            Utils.Dispose(timer, capture, graphics);
            
            Cursor = System.Windows.Forms.Cursors.Default;

            isCapturing = false;
        }

        /// <summary>
        /// Clears the currently captured image (if any), ending the operation if it's still
        /// being performed.
        /// </summary>
        public void Clear()
        {
            EndCapture();
            Utils.Dispose(m_CapturedImage);
            m_CapturedImage = null;

            this.Invalidate();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Ticks that are already queued can still arrive after EndCapture, so frames are
            // queried only while capturing.
            if (isCapturing)
                ProcessFrame();
        }

        private void ProcessFrame()
        {
            // Each tick replaces the frame, so the previous one is disposed first to avoid holding
            // every frame in memory.
            if (curFrame != null)
                curFrame.Dispose();

            curFrame = capture.QueryGrayFrame();
            // A camera that yields no frame (e.g. unplugged) gives null: nothing to draw.
            if (curFrame == null)
                return;
            // The final true keeps the aspect ratio while scaling toward the control's size, and
            // the resized copy lives only for the draw.
            using (Image<Gray, Byte> resized = curFrame.Resize(this.Width, this.Height, Emgu.CV.CvEnum.INTER.CV_INTER_CUBIC, true))
            using (System.Drawing.Bitmap bmp = resized.ToBitmap())
            {
                this.DrawBitmap(bmp, graphics);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            CaptureDocument();

            base.OnClick(e);
        }

        /// <summary>
        /// Captures the document image from the device.
        /// </summary>
        public void CaptureDocument()
        {
            // Without a frame from the camera there is nothing to capture yet.
            if (isCapturing && curFrame != null)
            {
                // The captured image keeps the most recent frame object rather than a copy, and
                // the bitmap is taken from that same frame before capture stops.
                m_CapturedImage = curFrame;
                capturedImage = curFrame.ToBitmap();

                // Capture is ended before the event is raised, so handlers see IsCapturing as
                // false and a fixed CapturedImage.
                this.EndCapture();

                this.OnDocumentCaptured();

                // Repainting lets OnPaint draw the frozen image, because it only draws when
                // capture is off.
                this.Invalidate();
            }
        }

        private void OnDocumentCaptured()
        {
            if (this.DocumentCaptured != null)
                this.DocumentCaptured(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a reference to the captured image.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Bitmap CapturedImage { get { return capturedImage; } }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            // In the designer no camera image is available, so custom drawing is skipped.
            if (DesignMode == true)
                return;

            if (!isCapturing && m_CapturedImage != null)
            {
                try
                {
                    // The frozen image is rescaled on every paint, so it follows changes to the
                    // control's size.
                    using (Image<Gray, Byte> resized = m_CapturedImage.Resize(this.Width, this.Height, Emgu.CV.CvEnum.INTER.CV_INTER_CUBIC, true))
                    using (System.Drawing.Bitmap bmp = resized.ToBitmap())
                    {
                        DrawBitmap(bmp, e.Graphics);
                    }
                }
                catch (CvException) { }
            }

            base.OnPaint(e);
        }

        private void DrawBitmap(Bitmap bmp, Graphics g)
        {
            g.DrawImage(bmp, new Rectangle(new Point(0, 0), this.Size));
        }
    }
}
