using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace Ixveren.AdvImageCaptureLib
{
    /// <summary>
    /// Double-clicking the control in the designer wires up PhotoCaptured.
    /// </summary>
    [DefaultEvent("PhotoCaptured")]
    public class PhotoCaptureControl : Control
    {
        #region Constants

        private const string FACE_NOT_FOUND = "Face not found";

        #endregion //Constants

        #region Fields

        private IContainer components = null;

        // Index of the camera we open for capture (usually 0). CamIndex refuses a negative index.
        private int camIndex = 0;

        private bool enableFaceDetection = true;

        private bool isCapturing;

        private Capture capture = null;
        private FaceDetector faceDetector = null;
        private Timer timer = null;
        private Graphics graphics = null;

        private Size cropSize = new Size(100, 120);
        private Rectangle cropRect = Rectangle.Empty;
        private Size cropRectSize;
        private Point mousePos = Point.Empty;

        private Image<Bgr, byte> curFrame = null;

        Bgr BgrFaceFound = new Bgr(Color.GreenYellow);
        Bgr BgrFaceNotFound = new Bgr(Color.Red);

        #endregion //Fields

        #region Event

        public event EventHandler PhotoCaptured;
        #endregion //Event

        #region Properties
        [
        EditorBrowsable(EditorBrowsableState.Never)
        ]
        public int CamIndex
        {
            get { return camIndex; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("CamIndex cannot be less than zero.", "value");
                camIndex = value;
                if (DesignMode)
                    return;
                if (isCapturing)
                {
                    Clear();
                    BeginCapture();
                }
            }
        }

        [
        EditorBrowsable(EditorBrowsableState.Never)
        ]
        public bool IsCapturing
        {
            get { return isCapturing; }
            private set { isCapturing = value; }
        }

        public bool EnableFaceDetection
        {
            get { return enableFaceDetection; }
            set { enableFaceDetection = value; }
        }

        private Image capturedImage = null;

        #endregion //Properties

        #region Constructor

        public PhotoCaptureControl()
        {
            InitializeComponent();
        }

        #endregion //Constructor

        #region Methods

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.MaximumSize = new System.Drawing.Size(640, 480);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "Ixveren.AdvImageCaptureLibControl";
            Size = new Size(640, 480);
            ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear stops the timer and releases the camera and detector only when capture is
                // running.
                if (isCapturing)
                    Clear();

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Call this method to initialize camera and start capturing. Throws exception if camIndex passed is invalid.
        /// </summary>
        public void BeginCapture()
        {
            if (DesignMode)
                return;

            capture = new Capture(camIndex);  //create Emgu Capture

            // Live frames are drawn straight onto this Graphics from the timer, not through
            // OnPaint.
            graphics = CreateGraphics();

            faceDetector = new FaceDetector();

            timer = new Timer();
            // Integer division gives 1000 / 120 = 8 ms between ticks. That is faster than most
            // cameras deliver frames, so each tick reads whatever frame QueryFrame returns next.
            timer.Interval = Convert.ToInt32(TimeSpan.FromSeconds(1).TotalMilliseconds) / 120;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

            // A rectangle set before capture keeps its size. Otherwise the box starts at CropSize,
            // which is 100x120 by default.
            if (cropRect == Rectangle.Empty)
                cropRectSize = cropSize;    // crop rectangle is to be drawn around the cursor with size equalt to cropSize
            else
                cropRectSize = cropRect.Size;   // crop rectangle is drawn at the location given with size given by cropSize

            Cursor = Cursors.Cross;
            isCapturing = true;
        }

        /// <summary>
        /// You can call this method to stop the camera capture.
        /// </summary>
        public void EndCapture()
        {
            Utils.Dispose(timer, capture, faceDetector, graphics);
            Cursor = Cursors.Default;
            isCapturing = false;
        }

        /// <summary>
        /// Call this method to clear the image captured, if any
        /// </summary>
        public void Clear()
        {
            // Capture is ended first so the timer stops before the stored image is released.
            if (isCapturing)
                EndCapture();
            Utils.Dispose(CapturedImage);

            CapturedImage = null;
            Invalidate();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (isCapturing)
                ProcessFrame();
        }

        /// <summary>
        /// Get or set the size for cropping out the focus rectangle
        /// </summary>
        public Size CropSize
        {
            get { return cropSize; }
            set { cropSize = value; }
        }

        /// <summary>
        /// Get or set the rectangle to be cropped out from the live camera. If not set the rectangle is drawn about the cursor.
        /// </summary>
        public Rectangle CropRectangle
        {
            get { return cropRect; }
            set { cropRect = value; }
        }

        #region Event overrides

        /// <summary>
        /// Override of OnMouseMove event
        /// Determines the crop rectangle area depending on the mouse position
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (DesignMode)
                return;
            mousePos = e.Location;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// This method is called when the mouse is hovered over the capturing control. It give is a cue to set focus to the control. This is required to grap the mouse wheel events
        /// required to increase or decrease the crop rectangle.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseHover(EventArgs e)
        {
            if (DesignMode)
                return;
            Focus();
            base.OnMouseHover(e);
        }

        /// <summary>
        /// This override is responisible for growing shrinking the crop rectangle.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (DesignMode)
                return;
            ResizeCropRect(e.Delta > 0);
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// This methods determines whethe to grow or shrink the crop rectangle
        /// </summary>
        /// <param name="increaseSize">If true accelerate to grow the rectangle size</param>
        public void ResizeCropRect(bool increaseSize)
        {
            // Each wheel notch changes both sides by 10 pixels, so the aspect ratio drifts from
            // cropSize. No limit is applied here. The drawn rectangle is held in range only when
            // ProcessFrame passes it through EnsureCropRectBounds.
            int delta = 10;
            if (!increaseSize)
                delta = -(delta);
            cropRectSize.Height += delta;
            cropRectSize.Width += delta;
        }

        /// <summary>
        /// The method that processes the captured frame from camera to render the output on screen. Also determines the cropping rectangle.
        /// </summary>
        private void ProcessFrame()
        {
            if (DesignMode)
                return;

            // The crop rectangle follows the pointer only after the first mouse move. Until then,
            // any rectangle set through CropRectangle stays where it was placed. A pointer at
            // exactly (0,0) equals Point.Empty and is treated as no move.
            if (mousePos != Point.Empty)
            {
                // The rectangle is centred on the pointer. For example, a pointer at (10,10) with
                // a 100x120 size gives (-40,-50), which EnsureCropRectBounds then moves to (5,5).
                Point point = new Point(mousePos.X -
                    cropRectSize.Width / 2, mousePos.Y - cropRectSize.Height / 2);
                cropRect = new Rectangle(point, cropRectSize);
                EnsureCropRectBounds();
            }
            // Each tick frees the previous frame before querying the next one. curFrame therefore
            // always holds only the latest frame, which CapturePhoto copies from.
            if (curFrame != null)
                curFrame.Dispose();
            curFrame = capture.QueryFrame();
            // A camera that yields no frame (e.g. unplugged) gives null: nothing to draw.
            if (curFrame == null)
                return;

            if (cropRect != Rectangle.Empty)
            {
                // The focus box and its label are drawn on a copy. This keeps curFrame unmarked,
                // so CapturePhoto crops the clean camera image.
                using (Image<Bgr, byte> tmpImg = curFrame.Copy())
                {
                    using (Image<Bgr, byte> croppedImg = tmpImg.Copy(cropRect))
                    {
                        DrawFocusRectangle(tmpImg);
                    }
                    using (Bitmap bmp = tmpImg.ToBitmap())
                        graphics.DrawImage(bmp, new Point(0, 0));
                }
            }
            else
            {
                using (Bitmap bmp = curFrame.ToBitmap())
                    graphics.DrawImage(bmp, new Point(0, 0));
            }
        }

        /// <summary>
        /// Method draws a rectangle around the cropped image while identifying if a face has been found in the cropping rectangle. If the visual cue says 
        /// No face found, the image in the cropping rectangle is not recognized as a valid Face by the FaceDetection utility.
        /// </summary>
        /// <param name="image"></param>
        private void DrawFocusRectangle(Image<Bgr, byte> image)
        {
            if (DesignMode)
                return;
            using (Image<Bgr, byte> croppedImage = image.Copy(cropRect))
            {
                croppedImage.Resize(CropSize.Width, CropSize.Height, Emgu.CV.CvEnum.INTER.CV_INTER_CUBIC, true).Dispose();
                if (!enableFaceDetection)
                {
                    image.Draw(cropRect, BgrFaceFound, 2);
                    return;
                }
                if (faceDetector.HasFace(croppedImage))
                {
                    image.Draw(cropRect, BgrFaceFound, 2);
                }
                else
                {
                    image.Draw(cropRect, BgrFaceNotFound, 2);

                    MCvFont font = new MCvFont(Emgu.CV.CvEnum.FONT.CV_FONT_HERSHEY_PLAIN, 1.0, 1.0);
                    // Half the text width is subtracted so the label sits horizontally centred in
                    // the box. Its baseline is at the box's vertical middle.
                    int dx = font.GetTextSize(FACE_NOT_FOUND, 0).Width / 2;

                    image.Draw(FACE_NOT_FOUND, ref font,
                        new Point(cropRect.X + cropRect.Width / 2 - dx,
                        cropRect.Y + cropRect.Height / 2), BgrFaceNotFound);
                }
            }
        }

        /// <summary>
        /// Internal method to ensure the cropping retangle is always within the capturing region.
        /// </summary>
        private void EnsureCropRectBounds()
        {
            if (DesignMode)
                return;
            // The limits come from the fixed 640x480 client area, shrunk by 5 pixels on each side
            // to (5,5,630,470). Width is kept between 5 and 630 and height between 5 and 470. The
            // size is clamped before the position, so the position correction can always fit the
            // box inside.
            Rectangle rect = ClientRectangle;
            rect.Inflate(-5, -5);

            if (cropRect.Width < 5)
                cropRect.Width = 5;

            if (cropRect.Height < 5)
                cropRect.Height = 5;

            if (cropRect.Height > rect.Height)
                cropRect.Height = rect.Height;

            if (cropRect.Width > rect.Width)
                cropRect.Width = rect.Width;

            if (cropRect.X < rect.X)
                cropRect.X = rect.X;

            if (cropRect.Y < rect.Y)
                cropRect.Y = rect.Y;

            if (cropRect.X + cropRect.Width > rect.Right)
                cropRect.X = rect.Right - cropRect.Width;

            if (cropRect.Y + cropRect.Height > rect.Bottom)
                cropRect.Y = rect.Bottom - cropRect.Height;
        }

        /// <summary>
        /// Override on Mouse click event. Captures Photo.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            if (DesignMode)
                return;
            CapturePhoto();
            base.OnClick(e);
        }

        /// <summary>
        /// Call this method to capture the photo
        /// </summary>
        public void CapturePhoto()
        {
            // Without a frame from the camera there is nothing to capture yet.
            if (isCapturing && curFrame != null)
            {
                using (Image<Bgr, byte> croppedFrame = curFrame.Copy(cropRect))
                {
                    // When face detection is on and no face is found in the crop, the click does
                    // nothing and capture keeps running.
                    if (!enableFaceDetection || faceDetector.HasFace(croppedFrame))
                        CaptureFrame();
                }
            }
        }

        /// <summary>
        /// Internal method to copy the image in the cropping rectangle to the capturedImage field
        /// </summary>
        private void CaptureFrame()
        {
            if (DesignMode)
                return;
            // The stored photo is always scaled to CropSize, whatever size the box was resized to
            // with the wheel.
            using (Image<Bgr, byte> croppedFrame = curFrame.Copy(cropRect))
            {
                using (Image<Bgr, byte> resized = croppedFrame.Resize(CropSize.Width, CropSize.Height, Emgu.CV.CvEnum.INTER.CV_INTER_CUBIC, true))
                {
                    CapturedImage = resized.ToBitmap();
                }
            }

            // Capture is stopped before PhotoCaptured is raised, so handlers see IsCapturing false
            // and a populated CapturedImage. The Invalidate then lets OnPaint draw the photo
            // instead of live video.
            EndCapture();
            OnPhotoCaptured();
            Invalidate();
        }

        private void OnPhotoCaptured()
        {
            if (PhotoCaptured != null)
                PhotoCaptured(this, EventArgs.Empty);
        }



        /// <summary>
        /// The property contains the bitmap captured.
        /// </summary>
        public Image CapturedImage
        {
            get { return capturedImage; }
            private set { capturedImage = value; }
        }


        /// <summary>
        /// Method overridden to draw the captured image
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
                return;
            // While capturing, OnPaint draws nothing of its own, because the timer paints every
            // frame.
            if (!isCapturing && CapturedImage != null)
                DrawCapturedImage(e.Graphics);
            base.OnPaint(e);
        }

        private void DrawCapturedImage(Graphics g)
        {
            if (DesignMode)
                return;
            // The photo is centred in the control. For example, a 100x120 image gives (270,180) in
            // the 640x480 control.
            int x = (Width - CapturedImage.Width) / 2;
            int y = (Height - CapturedImage.Height) / 2;
            g.DrawImage(CapturedImage, new Point(x, y));
        }

        #endregion //event Overrides

        #endregion //Methods
    }
}
