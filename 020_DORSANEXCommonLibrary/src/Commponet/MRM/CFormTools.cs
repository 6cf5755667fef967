using System.Windows.Forms;

namespace Commponet.MRM
{
    /// <summary>
    /// Key filters shared by entry windows.
    /// </summary>
    public static class CFormTools
    {
        /// <summary>
        /// KeyPress filter of a Persian date box (yyyy/MM/dd): lets through digits, which Persian and
        /// Arabic-Indic digits become, '/', and control keys such as Backspace; refuses every other key,
        /// a third '/', and any key that would make the text longer than ten characters.
        /// </summary>
        public static void ChekDate(ref object sender, ref KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            if (char.IsControl(c)) return;
            if (c >= '\u06F0' && c <= '\u06F9') c = (char)('0' + (c - '\u06F0'));
            else if (c >= '\u0660' && c <= '\u0669') c = (char)('0' + (c - '\u0660'));
            if ((c < '0' || c > '9') && c != '/')
            {
                e.Handled = true;
                return;
            }
            TextBoxBase box = sender as TextBoxBase;
            if (box != null)
            {
                string kept = box.Text.Remove(box.SelectionStart, box.SelectionLength);
                if (kept.Length >= 10 || (c == '/' && kept.Split('/').Length > 2))
                {
                    e.Handled = true;
                    return;
                }
            }
            e.KeyChar = c;
        }
    }
}
