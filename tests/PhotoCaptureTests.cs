/*
 * Drives the photo capture control on a shown form, with camera frames read from the files named
 * in CAMERA_FRAMES. It also scores facial features in still pictures with PhotoInfo and asks the
 * running service for the QR code in its camera frames. NoFace draws a scene with no face, which
 * all three tests use as the negative case. ShowFrames pumps the window message loop so the
 * control can take frames between BeginCapture and CapturePhoto. Each test writes its own
 * temporary picture files and deletes them at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Ixveren.AdvImageCaptureLib;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Tests
{
    /// <summary>
    /// 001's photo capture and scoring on the face photo the build takes from node-opencv
    /// (bin/mona.png) and on a picture made here, and the service's QR code scan; the camera's
    /// frames are the files of CAMERA_FRAMES.
    /// </summary>
    public class PhotoCaptureTests
    {
        /// <summary>
        /// The face photo that C1 uses as the camera's frames and C2 uses as a still picture.
        /// </summary>
        private static readonly string Mona = Path.Combine(ServiceProcess.Bin, "mona.png");

        public PhotoCaptureTests()
        {
            Environment.CurrentDirectory = ServiceProcess.Bin;   // FaceDetector opens HaarCascades/ there
        }

        /// <summary>
        /// Paints a sky-blue background, an orange ellipse over the middle half of each side and a
        /// dark green band over the bottom quarter, a picture in which the tests expect no face.
        /// The caller owns and disposes the bitmap.
        /// </summary>
        private static Bitmap NoFace(int width, int height)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.SkyBlue);
                g.FillEllipse(Brushes.Orange, width / 4, height / 4, width / 2, height / 2);
                g.FillRectangle(Brushes.DarkGreen, 0, height * 3 / 4, width, height / 4);
            }
            return bmp;
        }

        /// <summary>
        /// Runs 20 rounds of DoEvents with 20 ms pauses, about 400 ms, so the shown control can
        /// handle its queued messages and frames before the test acts on it.
        /// </summary>
        private static void ShowFrames()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void C1_TakesThePhotoOnlyWithAFaceInTheCropBox()
        {
            // A 640x480 picture with no face, the size of the camera frame, saved to a temporary
            // file.
            string noFace = Path.GetTempFileName();
            using (var bmp = NoFace(640, 480)) bmp.Save(noFace);
            using (var form = new Form { ClientSize = new Size(640, 480), StartPosition = FormStartPosition.Manual, Location = Point.Empty })
            {
                // The pointer away from the control, else the crop box follows it.
                Cursor.Position = new Point(form.Width + 100, form.Height + 100);
                // The crop box over the face of the photo as the camera frames it (640x480).
                var camera = new PhotoCaptureControl { CropRectangle = new Rectangle(256, 59, 100, 120) };
                // A negative camera index is refused with ArgumentException before any capture
                // starts.
                Assert.Throws<ArgumentException>(() => camera.CamIndex = -1);
                camera.CamIndex = 0;
                // Counts PhotoCaptured events, so the final check of 1 also proves that the
                // faceless attempt raised none.
                int captured = 0;
                camera.PhotoCaptured += (s, e) => captured++;
                form.Controls.Add(camera);
                form.Show();

                // CAMERA_FRAMES is set before each BeginCapture, with EndCapture between the two
                // runs, so each run starts on its own frames.
                Environment.SetEnvironmentVariable("CAMERA_FRAMES", noFace);
                camera.BeginCapture();
                ShowFrames();
                camera.CapturePhoto();
                // With no face in the crop box, CapturePhoto leaves the capture running and takes
                // no image.
                Assert.True(camera.IsCapturing, "Face not found: no photo is taken");
                Assert.Null(camera.CapturedImage);
                camera.EndCapture();

                Environment.SetEnvironmentVariable("CAMERA_FRAMES", Mona);
                camera.BeginCapture();
                ShowFrames();
                camera.CapturePhoto();
                // With the face in the box, the photo is taken once, capturing stops, and the
                // image is cut to the crop box size.
                Assert.Equal(1, captured);
                Assert.False(camera.IsCapturing);
                Assert.Equal(new Size(100, 120), camera.CapturedImage.Size);
            }
            File.Delete(noFace);
        }

        [Fact]
        public void C2_ScoresTheFacialFeaturesOfAFaceAndNoneOfAnotherPicture()
        {
            // The photo is scaled to 317x480 and the same 100x120 box is cut from it. That box
            // sits 161 pixels left of C1's crop box (256 - 95), which is about the margin (640 -
            // 317) / 2 of such a picture centred in a 640-wide frame.
            using (var photo = Image.FromFile(Mona))
            using (var mona = new Bitmap(photo, 317, 480))
            using (var face = mona.Clone(new Rectangle(95, 59, 100, 120), mona.PixelFormat))
            using (var info = new PhotoInfo(face))
            {
                // A score of 5, with the features in face order: left eye above the mouth, nose
                // above the mouth, nose inside the face.
                Assert.Equal(5, info.Score);
                Assert.True(info.LeftEye.ClipRegion.Bottom < info.Mouth.ClipRegion.Y);
                Assert.True(info.Nose.ClipRegion.Y < info.Mouth.ClipRegion.Y);
                Assert.True(info.Face.ClipRegion.Contains(info.Nose.ClipRegion));
            }
            using (var other = NoFace(320, 240))
            using (var info = new PhotoInfo(other))
            {
                // For the faceless scene the face is not found and the score is 0.
                Assert.False(info.Face.IsFound);
                Assert.Equal(0, info.Score);
            }
        }

        [Fact]
        public void V17_GetScanQrCodeDataReturnsTheQRCodeInTheCameraFrames()
        {
            // The first frame file holds no code and the second holds a 300x300 QR code of the
            // expected text.
            string empty = Path.GetTempFileName(), code = Path.GetTempFileName();
            using (var bmp = NoFace(640, 480)) bmp.Save(empty);
            var writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 300, Height = 300 } };
            using (var qr = writer.Write("ACC 001234567890|IFSC TEST0000123")) qr.Save(code);

            // CAMERA_FRAMES lists both files joined by ':', the empty frame first, and
            // BLUETOOTH_LOOPBACK_PORT gets a free port.
            using (var service = new ServiceProcess("velsaTor.exe", ("BLUETOOTH_LOOPBACK_PORT", ServiceProcess.FreePort().ToString()),
                ("CAMERA_FRAMES", empty + ":" + code)))
            using (var http = ServiceProcess.Https())
            {
                service.WaitForPort(ServiceProcess.HttpsPort);
                // The route answers the decoded text as a JSON string, hence the quotes.
                Assert.Equal("\"ACC 001234567890|IFSC TEST0000123\"", http.GetStringAsync("Service/GetScanQrCodeData").Result);
            }
            File.Delete(empty);
            File.Delete(code);
        }
    }
}
