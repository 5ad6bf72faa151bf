// Example of AdvImageCaptureLib: PhotoCaptureControl in a form, live frames from the camera (the
// image files of CAMERA_FRAMES). Move the pointer to put the crop box on a face and click: the
// photo is taken only when a face is in the box (else the box says "Face not found"), then
// PhotoInfo scores it; the result is shown under the photo and printed.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ixveren.AdvImageCaptureLib;

namespace PhotoCaptureExample
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "Photo capture", ClientSize = new Size(640, 530) };
            PhotoCaptureControl camera = new PhotoCaptureControl();
            Label result = new Label { Top = 484, Width = 640, Height = 46, Text = "Move the box onto a face and click." };
            form.Controls.Add(camera);
            form.Controls.Add(result);
            camera.PhotoCaptured += (s, e) =>
            {
                using (PhotoInfo info = new PhotoInfo((Bitmap)camera.CapturedImage))
                {
                    var found = new[] { info.Face, info.LeftEye, info.RightEye, info.Nose, info.Mouth }.Where(f => f.IsFound);
                    result.Text = string.Format("Photo {0}x{1}, score {2}: {3}", info.Width, info.Height, info.Score,
                        string.Join(", ", found.Select(f => f.Caption + " " + f.ClipRegion)));
                }
                Console.WriteLine(result.Text);
            };
            form.Shown += (s, e) => camera.BeginCapture();
            Application.Run(form);
        }
    }
}
