// Example of AdvImageCaptureLib. Photo tab: PhotoCaptureControl, live frames from the camera (the
// image files of CAMERA_FRAMES). Move the pointer to put the crop box on a face and click: the
// photo is taken only when a face is in the box (else the box says "Face not found"), then
// PhotoInfo scores it; the result is shown under the photo and printed. Documents tab:
// CaptureDocumentsControl (see AddDocumentCapture), its pages taken from the same camera.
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
            Form form = new Form { Text = "Photo and document capture", ClientSize = new Size(880, 690) };
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            TabPage photoPage = new TabPage("Photo"), documentsPage = new TabPage("Documents");
            tabs.TabPages.AddRange(new[] { photoPage, documentsPage });
            form.Controls.Add(tabs);
            PhotoCaptureControl camera = new PhotoCaptureControl();
            Label result = new Label { Top = 484, Width = 640, Height = 46, Text = "Move the box onto a face and click." };
            photoPage.Controls.Add(camera);
            photoPage.Controls.Add(result);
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
            AddDocumentCapture(documentsPage);
            // Only the photo tab's camera runs while that tab is shown.
            tabs.SelectedIndexChanged += (s, e) => { if (tabs.SelectedTab == photoPage) camera.BeginCapture(); else camera.EndCapture(); };
            form.Shown += (s, e) => camera.BeginCapture();
            Application.Run(form);
        }

        // CaptureDocumentsControl: pick a document type, its number of pages and its ID, click
        // Capture Document, then click the camera picture once a page. The pages show in the grid
        // below (click one, then right-click it to delete it); Show Documents prints Documents.
        static void AddDocumentCapture(Control page)
        {
            CaptureDocumentsControl documents = new CaptureDocumentsControl
            {
                DocumentTypes = new[]
                {
                    new DocumentTypeInfo("Passport", "^[A-Z][0-9]{7}$", "A passport number is a letter and 7 digits."),
                    new DocumentTypeInfo("PAN Card", "^[A-Z]{5}[0-9]{4}[A-Z]$", null),
                    new DocumentTypeInfo("Address Proof"),
                }
            };
            documents.Dock = DockStyle.Fill;
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            Button show = new Button { Top = 4, Left = 4, Width = 130, Text = "Show Documents" };
            Label list = new Label { Top = 8, Left = 140, Width = 730, Height = 26 };
            bar.Controls.AddRange(new Control[] { show, list });
            show.Click += (s, e) =>
            {
                var docs = documents.Documents;
                list.Text = docs == null ? "No documents captured." : string.Join("; ", docs.Select(d => string.Format("{0} {1}: {2}",
                    d.DocumentType, d.IdValue, string.Join(", ", d.Images.Select(i => i.Width + "x" + i.Height)))));
                Console.WriteLine(list.Text);
            };
            page.Controls.AddRange(new Control[] { documents, bar });
        }
    }
}
