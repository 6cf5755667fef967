using System.Windows.Forms;

namespace SecretariatWin
{
    /// <summary>
    /// The reminder window of the secretariat.
    /// </summary>
    public class FormAlarm : Form
    {
        public FormAlarm()
        {
            Name = "FormAlarm";
            Text = "یادآوری";
        }
    }
}
