using System;
using System.Windows.Forms;
using ftrScanCom;
using ftrScanCom.UI;

namespace FPEnrollExample
{
    /// <summary>
    /// Opens ftrScanCom's fingerprint enrolment dialog (Morpho scanner) as the programs that use it
    /// do, then prints how it closed and the operator's reason for the fingers not captured.
    /// Argument: how many fingers to capture (default 2).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            using (FrmFPEnrollMorpho form = new FrmFPEnrollMorpho())
            {
                form.MaxFingerToCapture = args.Length > 0 ? int.Parse(args[0]) : 2;
                form.Device = "Morpho";
                DialogResult result = form.ShowDialog();
                Console.WriteLine("Enrolment closed: " + result);
                Console.WriteLine("Reason for the fingers not captured: " + ftrScanClass.ReasonForMissingFp);
                return result == DialogResult.OK ? 0 : 1;
            }
        }
    }
}
