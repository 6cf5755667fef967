using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (204) ثبت هزینه های تنخواه: opened from the treasury menu.
    /// </summary>
    public class FormTankhahCostMain : frmBase
    {
        public FormTankhahCostMain(SoftwareType softwareType, UserLevel userLevel, bool option)
        {
            Name = "FormTankhahCostMain";
            Text = "(204) ثبت هزینه های تنخواه";
        }
    }
}
