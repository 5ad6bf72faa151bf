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

        /// <summary>Runs the action, answering the message box of that caption it shows.</summary>
        private void Answering(string caption, DialogResult answer, Action action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Text == caption);
                if (box != null)
                    box.DialogResult = answer;
            };
            timer.Start();
            action();
            timer.Dispose();
        }

        /// <summary>
        /// Clicks the grid's cell of a page (the grid lists the pages by file name), opens the menu
        /// on it and deletes the page, answering Yes to "Are you sure you want to delete this Image?".
        /// </summary>
        private void DeletePage(int cell)
        {
            Pump();
            Control grid = docs.Controls.Find("igvDocumentsList", true).Single();
            MethodInfo mouseDown = grid.GetType().GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            Point at = new Point(5 + cell * (128 + 5) + 60, 5 + 40);
            mouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
            mouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, at.X, at.Y, 0) });
            object menu = grid.GetType().GetField("mnu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
            var strip = (ContextMenuStrip)menu.GetType().GetField("strip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            Assert.True(strip.Visible);
            Answering("Delete?", DialogResult.Yes, () => strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Delete this Image").PerformClick());
        }

        [Fact]
        public void C4_DeletesAPageFromTheGridsMenuAndItsTypeComesBack()
        {
            Capture(passport, "K1234567", 220, 40);
            Capture(panCard, "ABCDE1234F", 130);

            // PAN Card~..., Passport~...~1, Passport~...~2: the third is Passport's second page.
            DeletePage(2);

            Assert.Equal(new object[] { passport }, DocTypes.Items.Cast<object>());
            var documents = docs.Documents.ToList();
            Assert.Equal(new[] { "PAN Card", "Passport" }, documents.Select(d => d.DocumentType));
            Assert.InRange(Grey(documents[1].Images.Single()), 210, 230);
        }

        [Fact]
        public void C3_C4_ATypeNameWithSubstitutedCharactersOrPrefixingAnotherKeepsItsOwnPages()
        {
            var pan = new DocumentTypeInfo("PAN");
            var proof = new DocumentTypeInfo("Address/Proof");
            docs.DocumentTypes = new[] { pan, panCard, proof };
            Capture(panCard, "ABCDE1234F", 130);
            Capture(pan, "X1", 60);
            Capture(proof, "A:1", 200);

            var documents = docs.Documents.ToList();
            Assert.Equal(new[] { "Address/Proof", "PAN Card", "PAN" }, documents.Select(d => d.DocumentType));
            Assert.Equal(new[] { 1, 1, 1 }, documents.Select(d => d.Images.Count));
            Assert.InRange(Grey(documents[0].Images[0]), 190, 210);
            Assert.InRange(Grey(documents[2].Images[0]), 50, 70);

            DeletePage(0);   // Address/Proof's page
            Assert.Equal(new object[] { proof }, DocTypes.Items.Cast<object>());
        }

        [Fact]
        public void C3_WithoutACameraOrAFrameTakesNoPageAndLeavesTheFieldsUsable()
        {
            DocTypes.SelectedItem = panCard;
            Find<TextBox>("txtIdValue").Text = "ABCDE1234F";

            // No camera: the error is shown and the fields stay open for another try.
            File.Delete(frame);
            Answering("", DialogResult.OK, () => Find<Button>("btnCaptureDocs").PerformClick());
            Assert.False(docs.IsCapturingDocs);
            Assert.True(Find<Control>("pnlDocumentCaptureType").Enabled);

            // The camera gives no frame (unplugged), then frames again.
            NextPage(130);
            Find<Button>("btnCaptureDocs").PerformClick();
            File.Delete(frame);
            Pump();
            docs.CaptureDocument();
            Assert.True(docs.IsCapturingDocs);
            NextPage(130);
            Pump();
            docs.CaptureDocument();
            Assert.False(docs.IsCapturingDocs);
        }
    }
}
