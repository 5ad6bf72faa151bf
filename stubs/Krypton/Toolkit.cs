// Stand-in for the Krypton Toolkit (ComponentFactory.Krypton.Toolkit), which no package registry
// serves here: only the types and members its callers use, on plain Windows Forms controls.
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>Horizontal or vertical placement of content.</summary>
    public enum PaletteRelativeAlign
    {
        Inherit = -1,
        Near = 0,
        Center = 1,
        Far = 2,
    }

    /// <summary>Background style of a panel; the callers set it only by number.</summary>
    public enum PaletteBackStyle
    {
    }

    /// <summary>Text style of a label or check box; the callers set it only by number.</summary>
    public enum LabelStyle
    {
    }

    /// <summary>
    /// A button that stays pressed while checked: a check box drawn as a button.
    /// </summary>
    public class KryptonCheckButton : CheckBox
    {
        public KryptonCheckButton()
        {
            Appearance = Appearance.Button;
            ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        /// <summary>The button's text and image.</summary>
        public ButtonBase Values => this;
    }
}
