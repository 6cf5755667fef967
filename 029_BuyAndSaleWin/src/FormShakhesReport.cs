using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (413) گزارش شاخص عملکرد: opened from the sales menu.
    /// </summary>
    public class FormShakhesReport : frmBase
    {
        public FormShakhesReport(Aplus aplus)
        {
            Name = "FormShakhesReport";
            Text = "(413) گزارش شاخص عملکرد";
        }
    }
}
