/*
 * Drives the fingerprint enrolment form and the scanner class through their public members and,
 * where needed, reflection on private ones. The scanner's finger queue is set through the
 * MORPHO_FINGER_IMAGES environment variable that Scanner writes. FingerImage draws synthetic PGM
 * fingers, and Template turns one into the template the scanner reports for it, so captures can be
 * compared byte for byte. Form tests run on a fresh STA thread through OnUiThread, while a
 * DialogAnswerer records the titles of the dialogs the form opens and answers them. The
 * environment variables and ftrScanClass.ReasonForMissingFp are process-wide, so each test sets
 * the queue itself, and the tests that check the reason clear it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ftrScanCom;
using ftrScanCom.UI;
using Ixveren.IMFast.CMS.Entities.Dictionaries;
using Ixveren.IMFast.CMS.Entities.FingerPrint;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Job F1: the fingerprint enrolment dialog with the Morpho scanner stand-in, whose finger is
    /// the next image of MORPHO_FINGER_IMAGES.
    /// </summary>
    public class FingerprintEnrolmentTests
    {
        /// <summary>
        /// One shared folder: every call of FingerImage with the same name overwrites the earlier
        /// file, so "a" is the same image in every test.
        /// </summary>
        private static readonly string Images = Path.Combine(Path.GetTempPath(), "fingerprint-tests");

        [Fact]
        public void EnrolmentCapturesFingersRejectsADuplicateAndAsksTheReasonForTheMissingOne()
        {
            // Left thumb, left index and right thumb are marked. The second finger put on the
            // scanner is the first again, and no finger comes for the third.
            string a = FingerImage("a", 128, 150), b = FingerImage("b", 40, 380);
            // The queue gives the left thumb a, then a again for the left index, then b for it
            // once the repeat is refused. After b there is only Scanner's trailing Guid, which
            // names no image, so the right thumb gets no finger.
            Scanner(a, a, b);
            // The reason is static, so an earlier test's value would otherwise satisfy the check
            // after the UI thread ends.
            ftrScanClass.ReasonForMissingFp = null;
            OnUiThread(() =>
            {
                using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho { MaxFingerToCapture = 3, Device = "Morpho" })
                using (DialogAnswerer dialogs = new DialogAnswerer(form, "Amputated"))
                {
                    form.Show();
                    Control<Button>(form, "btnCaptureAll").PerformClick();
                    Control<Button>(form, "btnOK").PerformClick();

                    // Titles in the order the dialogs appeared: the refusal of the repeated
                    // finger, the "IMFAST DE" dialog, then the missing-fingers dialog on OK, where
                    // DialogAnswerer types "Amputated" and confirms.
                    Assert.Equal(new[] { "Duplicate finger", "IMFAST DE", "Missing Fingerprints" }, dialogs.Seen);
                    // The captures are kept in a private dictionary, read here through reflection.
                    var captured = (Dictionary<FingerIndex, FingerPrintData>)typeof(FrmFPEnrollMorpho)
                        .GetField("_fpData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    // Template is only called once the form is done, because it replaces the queue
                    // variable.
                    Assert.Equal(Template(a), captured[FingerIndex.LEFT_THUMB].IsoImage);
                    Assert.Equal(Template(b), captured[FingerIndex.LEFT_INDEX].IsoImage);
                    // The right thumb's key is present with a null value, because the dictionary
                    // indexer would throw KeyNotFoundException for a missing key.
                    Assert.Null(captured[FingerIndex.RIGHT_THUMB]);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    Assert.Equal("Amputated", form._ReasonForSkippedFp);
                }
            });
            // Checked after the thread has finished: the reason typed into the dialog has reached
            // the static field.
            Assert.Equal("Amputated", ftrScanClass.ReasonForMissingFp);
        }

        [Fact]
        public void DuplicateCheckMatchesTheSameFingerOnlyAndTakesAnUnreadableTemplateForADuplicate()
        {
            string a = FingerImage("a", 128, 150), b = FingerImage("b", 40, 380);
            // Each GetFpTemplateFromMorpho call takes the next queued image, so first is a, other
            // is b and again is a. Element 0 of each answer is the base64 template.
            Scanner(a, b, a);
            ftrScanClass scanner = new ftrScanClass();
            byte[] first = Convert.FromBase64String(scanner.GetFpTemplateFromMorpho()[0]);
            byte[] other = Convert.FromBase64String(scanner.GetFpTemplateFromMorpho()[0]);
            byte[] again = Convert.FromBase64String(scanner.GetFpTemplateFromMorpho()[0]);
            OnUiThread(() =>
            {
                using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho())
                {
                    MethodInfo verify = typeof(FrmFPEnrollMorpho).GetMethod("Verify", BindingFlags.Instance | BindingFlags.NonPublic);
                    // Verify answers true for a match: again against first is the same finger,
                    // other against first is a different one.
                    Assert.True((bool)verify.Invoke(form, new object[] { again, first }));
                    Assert.False((bool)verify.Invoke(form, new object[] { other, first }));
                    // Three bytes that are no template still come back as a match, so an
                    // unreadable capture is refused as a duplicate.
                    Assert.True((bool)verify.Invoke(form, new object[] { new byte[] { 1, 2, 3 }, first }));
                }
            });
        }

        [Fact]
        public void EnrolmentKeepsAFingerOfGoodQualityWithItsTemplatesAndRejectsAPoorOne()
        {
            Scanner(FingerImage("a", 128, 150), FingerImage("noise", 0, 0, noise: true));
            ftrScanClass scanner = new ftrScanClass();

            // The first queued image, a, enrols with an NFIQ score of 1 or 2.
            Assert.True(scanner.EnrollFP((int)FingerIndex.RIGHT_INDEX, 1));
            Assert.InRange(scanner.GetNfiq((int)FingerIndex.RIGHT_INDEX), 1, 2);
            // Each decoded byte becomes one char, so the check reads the template's first three
            // bytes as the text "FMR".
            Assert.StartsWith("FMR", Convert.FromBase64String(scanner.GetIsoTemplate((int)FingerIndex.RIGHT_INDEX)).Select(c => (char)c).Aggregate("", (s, c) => s + c));
            byte[] wsq = scanner.fpData[FingerIndex.RIGHT_INDEX].WsqImage;
            // A WSQ image starts with the bytes FF A0.
            Assert.Equal(new byte[] { 0xFF, 0xA0 }, wsq.Take(2));

            // The noise image is refused: the finger has no score (-1) and no template (empty
            // string).
            Assert.False(scanner.EnrollFP((int)FingerIndex.LEFT_INDEX, 1));
            Assert.Equal(-1, scanner.GetNfiq((int)FingerIndex.LEFT_INDEX));
            Assert.Equal(string.Empty, scanner.GetIsoTemplate((int)FingerIndex.LEFT_INDEX));
        }

        [Fact]
        public void RecapturingAFingerReplacesItsCaptureWithoutTakingItForADuplicate()
        {
            string a = FingerImage("a", 128, 150);
            // Taken before Scanner(a, a), because Template replaces the queue with a single a.
            byte[] template = Template(a);
            Scanner(a, a);
            OnUiThread(() =>
            {
                using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho { MaxFingerToCapture = 1, Device = "Morpho" })
                using (DialogAnswerer dialogs = new DialogAnswerer(form, "Amputated"))
                {
                    form.Show();
                    Control<Button>(form, "btnCaptureAll").PerformClick();
                    // Ticking the left thumb's button recaptures it with the second a. No dialog
                    // appears, so the new capture wasn't compared as a duplicate against the
                    // finger's own earlier one.
                    Control<CheckBox>(form, "chkBtnLeftThumb").Checked = true;

                    Assert.Empty(dialogs.Seen);
                    var captured = (Dictionary<FingerIndex, FingerPrintData>)typeof(FrmFPEnrollMorpho)
                        .GetField("_fpData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    Assert.Equal(template, captured[FingerIndex.LEFT_THUMB].IsoImage);
                }
            });
        }

        [Theory]
        [InlineData(1)] // Futronic
        [InlineData(4)] // Morpho
        public void TheCapturedFingersImageIsGrey(int deviceType)
        {
            // The finger lies on white: the image's corner is white.
            string a = FingerImage("a", 128, 150);
            Scanner(a);
            // FINGER_IMAGE is set to the same image as the queue, and it stays set after the test.
            Environment.SetEnvironmentVariable("FINGER_IMAGE", a);
            ftrScanClass scanner = new ftrScanClass();
            scanner.SetFpDeviceType(deviceType);

            Assert.True(scanner.EnrollFP((int)FingerIndex.RIGHT_INDEX, 1));
            // Worked example: at pixel (0,0), ex = -128/110 ≈ -1.16 and ey = -200/180 ≈ -1.11. The
            // sum of their squares is about 2.59, which is more than 1, so FingerImage made the
            // pixel 255 (white). ARGB values are compared, because Color equality also compares
            // names.
            Assert.Equal(Color.White.ToArgb(), ((Bitmap)scanner.fpData[FingerIndex.RIGHT_INDEX].Image).GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void CaptureNeedsTheFingersToCaptureMarkedAndOkAsksNoReasonWhenNoneIsMissing()
        {
            Scanner(FingerImage("a", 128, 150));
            ftrScanClass.ReasonForMissingFp = null;
            OnUiThread(() =>
            {
                using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho { MaxFingerToCapture = 1, Device = "Morpho" })
                using (DialogAnswerer dialogs = new DialogAnswerer(form, "Amputated"))
                {
                    form.Show();
                    // The left thumb is unmarked, so no finger is marked for capture.
                    Control<CheckBox>(form, "chkLeftThumb").Checked = false;
                    Control<Button>(form, "btnCaptureAll").PerformClick();
                    // Capture all opens only the "IMFAST DE" dialog and leaves the thumb's button
                    // without an image.
                    Assert.Equal(new[] { "IMFAST DE" }, dialogs.Seen);
                    Assert.Null(Control<CheckBox>(form, "chkBtnLeftThumb").Image);

                    Control<Button>(form, "btnOK").PerformClick();
                    // OK opens no further dialog, because no marked finger is missing.
                    Assert.Equal(new[] { "IMFAST DE" }, dialogs.Seen);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }
            });
            // No reason was asked, so the cleared static is still null.
            Assert.Null(ftrScanClass.ReasonForMissingFp);
        }

        [Fact]
        public void ReopeningAReferenceTicksItsFingersAndShowsTheScoreFromItsFiles()
        {
            // SetItemImages reads the batch folder's reference folder: one .wsq and .nfiq a finger.
            // Under MONO_IOMAP some calls turn the form's "c:\\test1" into "c:/test1" and some do
            // not: the link makes both one folder.
            string batch = "c:/test1/B" + Guid.NewGuid().ToString("N"), folder = Path.Combine(batch, "R7");
            Directory.CreateDirectory(folder);
            // The link named "c:\test1" (the backslash is part of the name) points at that folder.
            // It is made only once and is left in place, so the encryption test's "c:\test1"
            // folder also goes through it.
            if (!Directory.Exists("c:\\test1"))
                Process.Start("ln", "-s c:/test1 'c:\\test1'").WaitForExit();
            // Files for the right index only: an empty .wsq and a .nfiq holding 2.
            File.WriteAllText(Path.Combine(folder, "R7_4_RI.wsq"), "");
            File.WriteAllText(Path.Combine(folder, "R7_4_RI.nfiq"), "2");
            try
            {
                OnUiThread(() =>
                {
                    using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho { ReferenceNumber = "R7", BatchNumber = Path.GetFileName(batch), Device = "Morpho" })
                    {
                        // Only the left middle finger is in the form's finger list; the right
                        // index is known only from the files.
                        form.FingerPrints = new FingerPrints { FingerIndex.LEFT_MIDDLE };
                        form.SetItemImages();
                        Assert.NotNull(Control<CheckBox>(form, "chkBtnLeftMiddle").Image);
                        Assert.NotNull(Control<CheckBox>(form, "chkBtnRightIndex").Image);
                        Assert.Null(Control<CheckBox>(form, "chkBtnLeftIndex").Image);
                        // The right index's label shows the 2 from its .nfiq file, while the left
                        // index, with no files, has no score.
                        Assert.Equal("Index :  2", Control<Label>(form, "lblRightIndex").Text);
                        Assert.Equal("Index : ", Control<Label>(form, "lblLeftIndex").Text);
                    }
                });
            }
            finally
            {
                // Only the batch folder is removed; the link and "c:/test1" stay.
                Directory.Delete(batch, true);
            }
        }

        [Fact]
        public void EncryptingTheFilesOfAReferenceAlreadyInItsTempFolderKeepsTheCaptureAndTheReason()
        {
            // On Linux, Path.Combine joins with '/', giving "c:\test1/temp/R8", which goes through
            // the link when it exists.
            string folder = Path.Combine(Path.Combine("c:\\test1", "temp"), "R8"), capture = Path.Combine(folder, "R8_4_LT.wsq"), reason = Path.Combine(folder, "R8_4_RT.rsn");
            Directory.CreateDirectory(folder);
            File.WriteAllText(capture, "capture");
            File.WriteAllText(reason, "Amputated");
            try
            {
                OnUiThread(() =>
                {
                    using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho { ReferenceNumber = "R8", Device = "Morpho" })
                    {
                        // The private path field is set so that EncryptAllFPFiles works on this
                        // folder.
                        typeof(FrmFPEnrollMorpho).GetField("fingerPrintsPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, folder);
                        typeof(FrmFPEnrollMorpho).GetMethod("EncryptAllFPFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                    }
                });
                // ReadAllText throws when a file is gone, so these checks also prove that both
                // files remain, with changed content.
                Assert.NotEqual("capture", File.ReadAllText(capture));
                Assert.NotEqual("Amputated", File.ReadAllText(reason));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Puts these images on the scanner, one a capture.</summary>
        private static void Scanner(params string[] images)
        {
            // The list ends with a fresh Guid, which names no image file, so the value also
            // differs between calls with the same images.
            Environment.SetEnvironmentVariable("MORPHO_FINGER_IMAGES", string.Join(":", images) + ":" + Guid.NewGuid());
        }

        /// <summary>The template the Morpho stand-in makes of the image, captured on its own.</summary>
        private static byte[] Template(string image)
        {
            Scanner(image);
            // Element 0 is the base64 template of the single queued image.
            return Convert.FromBase64String(new ftrScanClass().GetFpTemplateFromMorpho()[0]);
        }

        /// <summary>
        /// A finger as a 256 x 400 PGM image: ridges 9 pixels apart in rings around the core, or
        /// noise, inside an ellipse on white.
        /// </summary>
        internal static string FingerImage(string name, int coreX, int coreY, bool noise = false)
        {
            Directory.CreateDirectory(Images);
            byte[] header = System.Text.Encoding.ASCII.GetBytes("P5 256 400 255\n"), pixels = new byte[256 * 400];
            // Fixed seed 1, so every noise image has the same pixels.
            Random random = new Random(1);
            for (int y = 0; y < 400; y++)
                for (int x = 0; x < 256; x++)
                {
                    // ex and ey place the pixel against an ellipse centred at (128, 200) with
                    // half-axes 110 and 180. The ellipse holds the pixel when ex² + ey² ≤ 1.
                    double ex = (x - 128) / 110.0, ey = (y - 200) / 180.0;
                    // The grey level follows a sine of the distance from the core, with period 9
                    // pixels, so it ranges from 28 to 228. For example, a pixel 4.5 pixels from
                    // the core gets 128 + 100·sin(π) = 128. Image b's core (40, 380) lies outside
                    // the ellipse (0.64 + 1 > 1), so only arcs of its rings show.
                    double ridge = 128 + 100 * Math.Sin(2 * Math.PI * Math.Sqrt((x - coreX) * (x - coreX) + (y - coreY) * (y - coreY)) / 9);
                    pixels[y * 256 + x] = (byte)(ex * ex + ey * ey > 1 ? 255 : noise ? random.Next(256) : (int)ridge);
                }
            string path = Path.Combine(Images, name + ".pgm");
            File.WriteAllBytes(path, header.Concat(pixels).ToArray());
            return path;
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Searches child controls at every depth. Single throws unless exactly one control has
            // the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Runs the action on a thread of its own, as a program's UI thread.</summary>
        private static void OnUiThread(Action action)
        {
            // Written on the worker thread, and read only after Join has returned.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            // WinForms forms need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A dialog left open keeps the thread alive, so the wait is bounded at three minutes.
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the dialog did not finish");
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Plays the operator at the dialogs the form opens: notes each one's title, enters the
        /// reason in the missing-fingers dialog and closes the others.
        /// </summary>
        private sealed class DialogAnswerer : IDisposable
        {
            /// <summary>
            /// A WinForms timer: its Tick runs on the thread that created it, and only while that
            /// thread pumps messages, such as inside a modal dialog's loop.
            /// </summary>
            private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            /// <summary>
            /// A dialog that is still closing stays in OpenForms, so it is remembered here to keep
            /// it from being counted again on the next tick.
            /// </summary>
            private readonly List<Form> answered = new List<Form>();

            public DialogAnswerer(Form main, string reason)
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the matches first, because closing a dialog changes
                    // Application.OpenForms during the loop.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != main && f.Visible && !answered.Contains(f)).ToList())
                    {
                        answered.Add(dialog);
                        Seen.Add(dialog.Text);
                        if (dialog is FTRSCAN_IO.FrmMissingFPs)
                        {
                            dialog.Controls["txtReason"].Text = reason;
                            ((Button)dialog.Controls["btnOK"]).PerformClick();
                        }
                        else
                            dialog.Close();
                    }
                };
                timer.Start();
            }

            public List<string> Seen { get; } = new List<string>();

            public void Dispose()
            {
                // Disposing the timer stops it. The inner using disposes it before the form.
                timer.Dispose();
            }
        }
    }
}
