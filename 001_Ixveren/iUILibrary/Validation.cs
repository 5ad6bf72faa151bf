using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Ixveren.iUILibrary.WindowsForms.Validation
{
    /// <summary>
    /// Checks of the values of input controls. A failed check shows its message at the control
    /// (an error mark whose tip is the message) and focuses it; a passed one clears the mark.
    /// </summary>
    public static class iValidator
    {
        private static readonly ErrorProvider errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

        /// <summary>Whether the combo box has an entry of type T selected.</summary>
        public static bool IsSelected<T>(ComboBox comboBox)
        {
            return Check(comboBox, comboBox.SelectedItem is T, "Please select a value from the list.");
        }

        /// <summary>Whether the control's text is empty or blank.</summary>
        public static bool IsEmpty(Control control)
        {
            return !Check(control, control.Text.Trim().Length > 0, "This value is required.");
        }

        public static bool IsRegexMatch(string text, string pattern)
        {
            return Regex.IsMatch(text, pattern);
        }

        public static void ShowValidationMessage(Control control, string message)
        {
            errorProvider.SetError(control, message);
            control.Focus();
        }

        private static bool Check(Control control, bool valid, string message)
        {
            if (valid)
                errorProvider.SetError(control, string.Empty);
            else
                ShowValidationMessage(control, message);
            return valid;
        }
    }
}
