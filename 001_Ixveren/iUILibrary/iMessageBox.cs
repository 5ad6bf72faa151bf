using System.Windows.Forms;

namespace Ixveren.iUILibrary.WindowsForms
{
    /// <summary>The library's message boxes, one per kind of message.</summary>
    public static class iMessageBox
    {
        public static DialogResult ShowInfo(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowError(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult ShowQuestion(string text, string caption)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
