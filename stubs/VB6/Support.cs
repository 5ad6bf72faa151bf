// Stand-in for Microsoft.VisualBasic.Compatibility.VB6.Support (the VB6 compatibility library,
// which is neither on Mono nor on NuGet): only the members part 003 calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.VisualBasic.Compatibility.VB6
{
    public static class Support
    {
        /// <summary>Formats a number with a .NET custom numeric format such as "###000".</summary>
        public static string Format(object expression, string style)
        {
            return Convert.ToDouble(expression).ToString(style);
        }

        /// <summary>The shown text of item index of a ComboBox or ListBox.</summary>
        public static string GetItemString(Control ctrl, int index)
        {
            var combo = ctrl as ComboBox;
            if (combo != null) return combo.GetItemText(combo.Items[index]);
            var list = (ListBox)ctrl;
            return list.GetItemText(list.Items[index]);
        }

        public static double TwipsPerPixelX()
        {
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp)) return 1440.0 / g.DpiX;
        }

        public static double TwipsPerPixelY()
        {
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp)) return 1440.0 / g.DpiY;
        }

        public static double PixelsToTwipsX(double x)
        {
            return x * TwipsPerPixelX();
        }

        public static double PixelsToTwipsY(double y)
        {
            return y * TwipsPerPixelY();
        }
    }
}
