/*
 * Holds include/exclude marker strings and a helper that sets a control's Enabled state and
 * repaints it at once.
 */
using System.Windows.Forms;

namespace sp40_mlt_completo
{
    internal static class modControls
    {
        public const string EXCLUDE_CONTROL = "EXCLUDE";
        public const string INCLUDE_CONTROL = "";

        public static void EnableControl(ref Control ctrl, ref bool flag)
        {
            ctrl.Enabled = flag;
            ctrl.Refresh();
        }
    }
}
