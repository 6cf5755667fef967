using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace QuaraVo
{
    /// <summary>
    /// Runs the main-window command that carries a menu code.
    /// </summary>
    public delegate void MenuClickDelegate(string menuCode);

    public partial class FormMain
    {
        /// <summary>
        /// Shows a sub-menu as an MDI child of this window. Open children are matched by Name, so
        /// an open copy is brought back and the new form is dropped without being shown.
        /// </summary>
        private void ShowForm(Form childForm)
        {
            Refresh();
            foreach (Form frm in MdiChildren)
                if (frm.Name == childForm.Name)
                {
                    frm.Activate();
                    frm.WindowState = FormWindowState.Normal;
                    return;
                }
            childForm.MdiParent = this;
            childForm.WindowState = FormWindowState.Normal;
            childForm.Show();
        }

        /// <summary>
        /// Every button on the ribbon's tabs, inside their groups.
        /// </summary>
        private IEnumerable<Telerik.WinControls.UI.RadButtonElement> MenuButtons()
        {
            foreach (Telerik.WinControls.RadItem tab in radRibbonBar1.CommandTabs)
                foreach (Telerik.WinControls.UI.RadButtonElement button in MenuButtons(((Telerik.WinControls.UI.RibbonTab)tab).Items))
                    yield return button;
        }

        private static IEnumerable<Telerik.WinControls.UI.RadButtonElement> MenuButtons(Telerik.WinControls.RadItemOwnerCollection items)
        {
            foreach (Telerik.WinControls.RadItem item in items)
            {
                if (item is Telerik.WinControls.UI.RadButtonElement)
                    yield return (Telerik.WinControls.UI.RadButtonElement)item;
                else if (item is Telerik.WinControls.UI.RadRibbonBarGroup)
                    foreach (Telerik.WinControls.UI.RadButtonElement button in MenuButtons(((Telerik.WinControls.UI.RadRibbonBarGroup)item).Items))
                        yield return button;
            }
        }

        /// <summary>
        /// Hides the buttons whose menu code (their Tag) the user may not open, as the sub-menus'
        /// VisibleMenu does: at UserMenuStatus 0 every button stays, at 1 a denied button is
        /// disabled, at any other value it is collapsed. A code opens when one of the user's
        /// groups has a row for it and the licence lock allows it.
        /// </summary>
        private void BuildMenu(int userId)
        {
            if (CGolobalValue.UserMenuStatus == 0) return;
            const string qury =
                @"SELECT TUA_GroupMenuAccess.mCode, TUA_GroupMenuAccess.aType, TUA_GroupMenuAccess.gCode 
FROM TUA_Menu INNER JOIN TUA_GroupMenuAccess ON TUA_Menu.mCode = TUA_GroupMenuAccess.mCode INNER JOIN 
	TUA_GroupUser ON TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode 
WHERE TUA_GroupUser.uID = @uID";
            var da = new SqlDataAdapter(qury, new SqlConnection(CGolobalValue.sqlconectionString));
            // TUA_GroupUser keys users by their code; userId is the same user's number.
            da.SelectCommand.Parameters.AddWithValue("@uID", CGolobalValue.User_Code);
            ds = new DataSet();
            da.Fill(ds);
            dv = ds.Tables["Table"].DefaultView;
            dv.Sort = "mCode";
            foreach (Telerik.WinControls.UI.RadButtonElement button in MenuButtons())
            {
                if (button.Tag == null || button.Tag.ToString() == "") continue;
                int i = dv.Find(button.Tag.ToString());
                if (i != -1)
                {
                    BtnUserAccess = dv[i]["aType"].ToString();
                    if (CGolobalValue.LockHasAccess(button.Tag.ToString())) continue;
                }
                if (CGolobalValue.UserMenuStatus == 1)
                    button.Enabled = false;
                else
                    button.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
            }
        }

        /// <summary>
        /// Clicks the shown, enabled button that carries menuCode; a code no such button carries
        /// does nothing.
        /// </summary>
        private void RunMenuCommand(string menuCode)
        {
            foreach (Telerik.WinControls.UI.RadButtonElement button in MenuButtons())
                if (button.Tag != null && button.Tag.ToString() == menuCode
                    && button.Enabled && button.Visibility == Telerik.WinControls.ElementVisibility.Visible)
                {
                    button.PerformClick();
                    return;
                }
        }
    }
}
