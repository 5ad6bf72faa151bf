using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixveren.AdvImageCaptureLib;
using Ixveren.iUILibrary.WindowsForms.Validation;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 001's CaptureDocumentsControl in a form: pages captured from the camera (its frames are the
    /// file of CAMERA_FRAMES, made here with a grey level per page) into the image grid, read back
    /// as Documents, and deleted from the grid's menu.
    /// </summary>
    public sealed class DocumentCaptureTests : IDisposable
    {
        private readonly string frame = Path.GetTempFileName();
        private readonly Form form = new Form { ClientSize = new Size(735, 530) };
        private readonly CaptureDocumentsControl docs = new CaptureDocumentsControl();
        private readonly DocumentTypeInfo passport = new DocumentTypeInfo("Passport", "^[A-Z][0-9]{7}$", "A letter and 7 digits");
        private readonly DocumentTypeInfo panCard = new DocumentTypeInfo("PAN Card");

        public DocumentCaptureTests()
        {
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", frame);
            docs.DocumentTypes = new[] { passport, panCard };
            form.Controls.Add(docs);
            form.Show();
            Pump(3);
        }

        public void Dispose()
        {
            Pump();   // the grid's thumbnail thread ends before the control removes its folders
            form.Dispose();
            File.Delete(frame);
        }

        private T Find<T>(string name) where T : Control
        {
            return (T)docs.Controls.Find(name, true).Single();
        }

        private ComboBox DocTypes => Find<ComboBox>("cmbDocType");

        /// <summary>Lets the form show a few camera frames.</summary>
        private static void Pump(int times = 3)
        {
            for (int i = 0; i < times; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>The camera's next frames: a page of one grey level.</summary>
        private void NextPage(int grey)
        {
            using (var bmp = new Bitmap(320, 240))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.Clear(Color.FromArgb(grey, grey, grey));
                bmp.Save(frame);
            }
        }

        /// <summary>
        /// Picks the type, pages and ID and clicks Capture Document, then takes each page
        /// (CaptureDocument, as a click on the camera picture does); a page's frames are read when
        /// its capture starts, so the next page goes into the frame file before the one before it
        /// is taken.
        /// </summary>
        private void Capture(DocumentTypeInfo type, string id, params int[] pageGreys)
        {
            DocTypes.SelectedItem = type;
            Find<NumericUpDown>("txtNoOfPages").Value = pageGreys.Length;
            Find<TextBox>("txtIdValue").Text = id;
            NextPage(pageGreys[0]);
            Find<Button>("btnCaptureDocs").PerformClick();
            foreach (int grey in pageGreys.Skip(1).Concat(new[] { 0 }))
            {
                Assert.True(docs.IsCapturingDocs);
                NextPage(grey);
                Pump();
                docs.CaptureDocument();
            }
            Assert.False(docs.IsCapturingDocs);
        }

        private static int Grey(Image page)
        {
            return ((Bitmap)page).GetPixel(page.Width / 2, page.Height / 2).R;
        }

        [Fact]
        public void C3_CapturesPagesByTypeAndIdAndReadsThemBackAsDocuments()
        {
            Capture(passport, "K1234567", 220, 40);
            Capture(panCard, "ABCDE1234F", 130);

            var documents = docs.Documents.ToList();
            Assert.Equal(new[] { "PAN Card", "Passport" }, documents.Select(d => d.DocumentType));
            Assert.Equal(new[] { "ABCDE1234F", "K1234567" }, documents.Select(d => d.IdValue));
            Assert.InRange(Grey(documents[0].Images.Single()), 120, 140);
            Assert.Equal(2, documents[1].Images.Count);
            Assert.InRange(Grey(documents[1].Images[0]), 210, 230);
            Assert.InRange(Grey(documents[1].Images[1]), 30, 50);
            Assert.Empty(DocTypes.Items);   // each captured type leaves the list
        }

        [Fact]
        public void C3_ShowsTheValidationMessageOnAnEmptyOrMalformedId()
        {
            var messages = (ErrorProvider)typeof(iValidator).GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var id = Find<TextBox>("txtIdValue");
            DocTypes.SelectedItem = passport;
            NextPage(200);

            Find<Button>("btnCaptureDocs").PerformClick();
            Assert.False(docs.IsCapturingDocs);
            Assert.Equal("This value is required.", messages.GetError(id));

            id.Text = "K12";
            Find<Button>("btnCaptureDocs").PerformClick();
            Assert.False(docs.IsCapturingDocs);
            Assert.Equal("A letter and 7 digits", messages.GetError(id));

            id.Text = "K1234567";
            Find<Button>("btnCaptureDocs").PerformClick();
            Assert.True(docs.IsCapturingDocs);
        }

        [Fact]
        public void C4_DeletesAPageFromTheGridsMenuAndItsTypeComesBack()
        {
            Capture(passport, "K1234567", 220, 40);
            Capture(panCard, "ABCDE1234F", 130);
            Pump();
            Control grid = docs.Controls.Find("igvDocumentsList", true).Single();
            MethodInfo mouseDown = grid.GetType().GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);

            // The grid lists the pages by file name: PAN Card~..., Passport~...~1, Passport~...~2.
            // Click the third cell, then open the menu on it.
            Point third = new Point(5 + 2 * (128 + 5) + 60, 5 + 40);
            mouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, third.X, third.Y, 0) });
            mouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, third.X, third.Y, 0) });
            object menu = grid.GetType().GetField("mnu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
            var strip = (ContextMenuStrip)menu.GetType().GetField("strip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            Assert.True(strip.Visible);

            // Answers Yes to "Are you sure you want to delete this Image?".
            var answer = new System.Windows.Forms.Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Delete?");
                if (question != null)
                    question.DialogResult = DialogResult.Yes;
            };
            answer.Start();
            strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Delete this Image").PerformClick();
            answer.Dispose();

            Assert.Equal(new object[] { passport }, DocTypes.Items.Cast<object>());
            var documents = docs.Documents.ToList();
            Assert.Equal(new[] { "PAN Card", "Passport" }, documents.Select(d => d.DocumentType));
            Assert.InRange(Grey(documents[1].Images.Single()), 210, 230);
        }
    }
}
