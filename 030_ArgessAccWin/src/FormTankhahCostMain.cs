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
            Text = userLevel == UserLevel.Accounter ? "(204) ثبت سندهای تنخواه" : "(204) ثبت هزینه های تنخواه";
        }
    }
}
