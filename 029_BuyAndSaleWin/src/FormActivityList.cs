namespace BuyAndSale
{
    /// <summary>
    /// (412) گزارش فعالیت ها: opened from the sales menu.
    /// </summary>
    public class FormActivityList : frmBase
    {
        public FormActivityList()
        {
            Name = "FormActivityList";
            Text = "(412) گزارش فعالیت ها";
        }
    }
}
