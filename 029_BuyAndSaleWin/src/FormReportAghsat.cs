using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (405) اقساط سر رسید گذشته: opened from the sales menu.
    /// </summary>
    public class FormReportAghsat : frmBase
    {
        public FormReportAghsat(Aplus aplus)
        {
            Name = "FormReportAghsat";
            Text = "(405) اقساط سر رسید گذشته";
        }
    }
}
