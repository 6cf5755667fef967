/*
 * Builds the application's main window. The constructor fills the status-bar labels from the
 * shared CGolobalValue settings, derives a demo or real tools code, and loads the current user's
 * main-page rows. It then trims ribbon tabs and groups and sets the window title to match the
 * edition string it receives. For one edition, InitializeTorrevanAgentIntegration adds three
 * ribbon groups at runtime; each is made by CreateAgentRibbonGroup and wired to an Open method
 * that calls TorrevanAgentRuntimeBridge and sends any exception to
 * ShowTorrevanAgentIntegrationError. Module buttons open child forms through ShowForm, passing
 * "real" or "demo" taken from the first character of ToolsID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using SecretariatModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using Janus.Windows.GridEX;
using InventoryWin;
using JalnovoAccWin;
using BuyAndSale;
using SecretariatWin;
using JalnovoAccModel;
using AsterNET.Manager;
using System.Net.NetworkInformation;
using DORSANEX.CommonLibrary;

namespace QuaraVo
{
    public partial class FormMain : frmBase
    {
        /// <summary>
        /// The constructor runs in a fixed order: labels, tools code, main-page rows,
        /// edition-specific ribbon and title changes, the agent integration, and finally the menu
        /// handler and BuildMenu. systemType must not be null, because every edition check calls
        /// ToLower on it before any null-tolerant code is reached.
        /// </summary>
        public FormMain(string systemType)
        {
            // The lines that follow dereference the label and ribbon fields, which start out null,
            // so this call has to come first.
            InitializeComponent();

            // The edition string is stored in the shared static value, but the edition checks in
            // this constructor test the parameter itself.
            JalnovoAccWin.CGolobalValue.SystemType = systemType;
            // Each label joins a fixed caption with a value read from the shared CGolobalValue
            // class, so these values must already be set when the form is built.
            this.lblCustomer.Text = " نام مشتري :" + CGolobalValue.CustomerName;
            this.lblUser.Text = " نام کاربر :" + CGolobalValue.User_Code;
            this.lblCompany.Text = " نام شرکت :" + CGolobalValue.CompName;
            lblSalMali.Text = " سال مالی :" + CGolobalValue.year.ToString();
            lblVersionInfo.Text = "ورژن برنامه: " + CGolobalValue.SystemVersion;
            // The demo flag picks between two five-character codes. The button handlers only read
            // the first character: '1' means "real" and anything else means "demo".
            if (JalnovoAccWin.CGolobalValue.SystemDemo == true)
                CGolobalValue.ToolsID = "00000";
            else
                CGolobalValue.ToolsID = "11111";

            #region MainPage
            // Loads the main-page rows for the current secretariat user, with the three filter
            // arguments left empty.
            m_MainPageList = SecretariatDAL.MainPageDAL.SelectAll(Secretariat.CGlobalValue.User.GUserID,
                null, null, "");
            this.Invalidate();
            #endregion

            // Each edition check is a separate if rather than an else-if chain. They compare the
            // lowered string against different literals, so at most one branch runs. Because of
            // the lowering, an edition passed as "Sahra" or "SAHRA" matches the same way.
            if (systemType.ToLower() == "sahra")
            {
                // This edition drops whole command tabs first and then single groups from tabs 10
                // and 16, which stay on the ribbon.
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab1);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab11);

                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab2);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab3);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab4);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab12);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab13);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab14);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab15);
                this.ribbonTab10.Items.Remove(radRibbonBarGroup2);
                this.ribbonTab10.Items.Remove(radRibbonBarGroup3);
                this.ribbonTab16.Items.Remove(radRibbonBarGroup28);
                this.ribbonTab16.Items.Remove(radRibbonBarGroup29);
                this.ribbonTab16.Items.Remove(radRibbonBarGroup33);

                // The title set here is fixed text, while the later branches build their titles
                // from the year and company name.
                this.Text = "سیستم حسابداری رایگان ارگس";
            }


            #region ShafalCond
            if (systemType.ToLower() == "shafal")
            {
                // The title is made as year, then " - ", then the company name, then " - " and a
                // fixed suffix. The torrevan, aplus, mana and agahan branches use the same
                // pattern.
                this.Text = CGolobalValue.year.ToString() + " - " + CGolobalValue.CompName + " - نیک‌پور، نرم افزار مالی اداری نیک‌پور فایننس";
                this.lblCopyright.Text = "کلیه حقوق این برنامه متعلق به آقای کامران نیک‌پور می باشد.";
                radRibbonBarGroup15.Text = "تماس با نیک‌پور";
            }

            #endregion

            if (systemType.ToLower() == "torrevan")
            {
                this.Text = CGolobalValue.year.ToString() + " - " + CGolobalValue.CompName + " - باتیز، نرم افزار مالی اداری داده پردازان ارگس";
            }

            if (systemType.ToLower() == "aplus")
            {
                this.Text = CGolobalValue.year.ToString() + " - " + CGolobalValue.CompName + " - إ پلاس، نرم افزار مالی اداری داده پردازان ارگس";
            }


            if (systemType.ToLower() == "mana")
            {
                this.Text = CGolobalValue.year.ToString() + " - " + CGolobalValue.CompName + " - مانا سیستم";
                this.lblCopyright.Text = String.Format(@"کلیه حقوق این برنامه متعلق به شرکت {0} می باشد.", CGolobalValue.CompName); ;
                // For this edition the fiscal-year label, set near the top of the constructor, is
                // hidden.
                this.lblSalMali.Visible = false;
            }
            if (systemType.ToLower() == "agahan")
            {
                this.Text = CGolobalValue.year.ToString() + " - " + CGolobalValue.CompName + " - نرم افزار آگاهان سیستم";
                // ribbonTab6 is renamed here. It is also the tab that receives the agent groups,
                // but that only happens for the torrevan edition, not this one.
                this.ribbonTab6.Text = "آگاهان من";
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab5);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab2);
                this.radRibbonBar1.CommandTabs.Remove(this.ribbonTab12);
            }
            if (systemType.ToLower() == "taxes")
            {
                this.lblCopyright.Text = String.Format(@"کلیه حقوق این برنامه متعلق به شرکت {0} می باشد.", CGolobalValue.CompName);
                this.lblSalMali.Visible = false;
            }

            // Called after all ribbon removals. It adds to ribbonTab6, which none of the branches
            // above remove, and does nothing for other editions.
            InitializeTorrevanAgentIntegration(systemType);

            #region MainPage
            // Loads the main-page rows again with the same arguments; the result replaces the
            // earlier list instead of adding to it.
            m_MainPageList = SecretariatDAL.MainPageDAL.SelectAll(Secretariat.CGlobalValue.User.GUserID,
                null, null, "");
            this.Invalidate();
            #endregion

            // MenuClickHandle is static, so each new FormMain repoints it at its own
            // RunMenuCommand, and the most recently constructed form wins. It is set just before
            // BuildMenu runs.
            MenuClickHandle = new MenuClickDelegate(RunMenuCommand);
            BuildMenu(CGolobalValue.User_ID);
        }

        #region Variable
        /// <summary>
        /// These static fields belong to the type, not to a form instance, so every FormMain shares
        /// them and they keep their values after a form closes.
        /// </summary>
        public static string UserID = ""; // در فرم ورود تغییر داده می شود
        public static string UserName = "";
        public static string UserTitle = ""; // نام کاربری فعال   
        public static string uCode = ""; // کد دسترسی کاربر فعال
        public static string TableName = ""; // TableName تغییر داده می شود در اسپلش فرم
        public static string TableMenu = ""; // TableMenu تغییر داده می شود در اسپلش فرم
        public static string RecordIndex; // Stand for record index in table menu
        /// <summary>
        /// Assigned in the constructor to this instance's RunMenuCommand.
        /// </summary>
        public static MenuClickDelegate MenuClickHandle;
        /// <summary>
        /// Holds the rows returned by MainPageDAL.SelectAll for the current user; each load
        /// replaces the list.
        /// </summary>
        List<SecretariatModel.MainPageModel> m_MainPageList;
        /// <summary>
        /// Guards InitializeTorrevanAgentIntegration so that calling it again on the same form adds
        /// no duplicate groups.
        /// </summary>
        bool _torrevanAgentUiInitialized;
        /// <summary>
        /// The three groups and three buttons below stay null unless the agent integration ran,
        /// which is why RefreshTorrevanAgentNotificationBadge checks for null first.
        /// </summary>
        Telerik.WinControls.UI.RadRibbonBarGroup _torrevanAiGroup;
        Telerik.WinControls.UI.RadRibbonBarGroup _torrevanNotificationGroup;
        Telerik.WinControls.UI.RadRibbonBarGroup _torrevanAgentCenterGroup;
        Telerik.WinControls.UI.RadButtonElement _btnTorrevanAi;
        Telerik.WinControls.UI.RadButtonElement _btnTorrevanNotifications;
        Telerik.WinControls.UI.RadButtonElement _btnTorrevanAgentCenter;
        System.Data.DataSet ds;
        System.Data.DataView dv;
        FormAlarm frmRmnd;
        int Counter_Caller;
        System.Threading.Thread progressThread;
        System.Threading.ThreadStart StartMethod;
        System.Threading.ThreadStart StartMethodExt;
        /// <summary>
        /// Static, so one manager connection is shared by every FormMain instance.
        /// </summary>
        static AsterNET.Manager.ManagerConnection manager;
        const int ORIGINATE_TIMEOUT = 15000;
        /// <summary>
        /// These connection and extension settings are static and so shared across all forms.
        /// </summary>
        static string EXT1;
        static string EXT2;
        static string EXT3;
        static string ORIGINATE_EXTRA_CHANNEL;
        static string vPortNo;
        static string vServerIP;
        static string vUserName;
        static string vPassword;
        #endregion




        /// <summary>
        /// Adds the smart-assistant, notification and agent-center groups at most once per form, and only when
        /// the edition is "torrevan". string.Equals also accepts a null systemType and simply returns.
        /// </summary>
        private void InitializeTorrevanAgentIntegration(string systemType)
        {
            // The flag is checked before the edition test, so a second call returns at once
            // whatever the edition.
            if (_torrevanAgentUiInitialized)
                return;

            if (!string.Equals(systemType, "torrevan", StringComparison.OrdinalIgnoreCase))
                return;

            // The flag is set before any group is built. If a build step throws, the flag stays
            // true and a later call will not try again.
            _torrevanAgentUiInitialized = true;

            // The out argument stores the created button in its field. The anonymous handler calls
            // the matching Open method, which handles its own exceptions.
            _torrevanAiGroup = CreateAgentRibbonGroup(
                "دستیار هوشمند",
                "btnTorrevanAiAssistant",
                QuaraVo.Properties.Resources.Agn,
                new EventHandler(delegate(object s, EventArgs e)
                {
                    OpenTorrevanAiAssistant();
                }),
                out _btnTorrevanAi);

            _torrevanNotificationGroup = CreateAgentRibbonGroup(
                "هشدارهای هوشمند",
                "btnTorrevanNotifications",
                QuaraVo.Properties.Resources.AlarmBorder,
                new EventHandler(delegate(object s, EventArgs e)
                {
                    OpenTorrevanAgentNotifications();
                }),
                out _btnTorrevanNotifications);

            _torrevanAgentCenterGroup = CreateAgentRibbonGroup(
                "مرکز ایجنت‌ها",
                "btnTorrevanAgentCenter",
                QuaraVo.Properties.Resources.dashboard,
                new EventHandler(delegate(object s, EventArgs e)
                {
                    OpenTorrevanAgentCenter();
                }),
                out _btnTorrevanAgentCenter);

            // The groups are appended to the end of ribbonTab6 in this order: assistant,
            // notifications, agent center.
            ribbonTab6.Items.AddRange(new Telerik.WinControls.RadItem[]
            {
                _torrevanAiGroup,
                _torrevanNotificationGroup,
                _torrevanAgentCenterGroup
            });

            // The agent-center group is shown only if the bridge reports an admin user. Any
            // exception from that check hides the group instead of stopping form construction.
            try
            {
                _torrevanAgentCenterGroup.Visibility =
                    TorrevanAgentRuntimeBridge.IsCurrentUserAdmin()
                        ? Telerik.WinControls.ElementVisibility.Visible
                        : Telerik.WinControls.ElementVisibility.Collapsed;
            }
            catch
            {
                _torrevanAgentCenterGroup.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds one fixed-size ribbon group that holds a single image-only button. The button is
        /// returned through the out parameter so the caller can keep a reference; the title goes
        /// into the group caption and both controls' accessible name and description.
        /// </summary>
        static Telerik.WinControls.UI.RadRibbonBarGroup CreateAgentRibbonGroup(
            string title,
            string buttonName,
            System.Drawing.Image image,
            EventHandler click,
            out Telerik.WinControls.UI.RadButtonElement button)
        {
            Telerik.WinControls.UI.RadRibbonBarGroup group = new Telerik.WinControls.UI.RadRibbonBarGroup();
            group.AccessibleDescription = title;
            group.AccessibleName = title;
            // AutoSize is turned off so that the fixed 92 by 60 bounds on the next line are kept,
            // rather than recalculated from content.
            group.AutoSize = false;
            group.Bounds = new System.Drawing.Rectangle(0, 0, 92, 60);
            group.Font = new System.Drawing.Font("Tahoma", 9F);
            // The "grp" prefix keeps the group name apart from the button name, so
            // "btnTorrevanAgentCenter" gives a group named "grpbtnTorrevanAgentCenter".
            group.Name = "grp" + buttonName;
            group.Text = title;
            group.Visibility = Telerik.WinControls.ElementVisibility.Visible;

            // Created after the group, and added to it only at the end, once every property and
            // the click handler are set.
            button = new Telerik.WinControls.UI.RadButtonElement();
            button.AccessibleDescription = title;
            button.AccessibleName = title;
            button.AutoSize = false;
            // The 86 by 35 button fits inside the 92 by 60 group, which leaves room for the group
            // caption.
            button.Bounds = new System.Drawing.Rectangle(0, 0, 86, 35);
            button.Class = "ButtonElement";
            button.Image = image;
            button.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            button.Name = buttonName;
            // The button carries no text of its own. Only the image shows, and the title appears
            // as the group caption.
            button.Text = string.Empty;
            button.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // The supplied handler is attached directly; a null click simply leaves the button
            // with no handler.
            button.Click += click;

            group.Items.Add(button);
            return group;
        }

        /// <summary>
        /// Opens the assistant through the bridge, showing any exception in an error box instead of
        /// letting it reach the ribbon's click event.
        /// </summary>
        void OpenTorrevanAiAssistant()
        {
            try
            {
                TorrevanAgentRuntimeBridge.ShowAiAssistant(this);
            }
            catch (Exception exception)
            {
                ShowTorrevanAgentIntegrationError(exception);
            }
        }

        /// <summary>
        /// The badge is refreshed only after ShowNotifications returns without throwing, so the
        /// count reflects whatever state the notification view left behind.
        /// </summary>
        void OpenTorrevanAgentNotifications()
        {
            try
            {
                TorrevanAgentRuntimeBridge.ShowNotifications(this);
                RefreshTorrevanAgentNotificationBadge();
            }
            catch (Exception exception)
            {
                ShowTorrevanAgentIntegrationError(exception);
            }
        }

        /// <summary>
        /// Rechecks admin rights at click time, because the group's visibility was decided earlier
        /// and may no longer match the current user.
        /// </summary>
        void OpenTorrevanAgentCenter()
        {
            try
            {
                if (!TorrevanAgentRuntimeBridge.IsCurrentUserAdmin())
                {
                    // A non-admin gets an information box and the method returns before
                    // ShowAgentCenter is called.
                    MessageBox.Show(
                        "مرکز ایجنت‌ها فقط برای مدیر سیستم قابل دسترسی است.",
                        "باتیز",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                TorrevanAgentRuntimeBridge.ShowAgentCenter(this);
            }
            catch (Exception exception)
            {
                ShowTorrevanAgentIntegrationError(exception);
            }
        }

        /// <summary>
        /// Writes the unread count into the notification group caption and re-evaluates whether the
        /// agent-center group is visible.
        /// </summary>
        void RefreshTorrevanAgentNotificationBadge()
        {
            // The group is null when the integration never ran, for example in another edition, so
            // there is nothing to update.
            if (_torrevanNotificationGroup == null)
                return;

            try
            {
                int unread = TorrevanAgentRuntimeBridge.GetUnreadNotificationCount();
                // Example: an unread count of 3 gives the caption followed by " (3)". A count of
                // 0, or any negative value, leaves the plain caption.
                _torrevanNotificationGroup.Text = unread > 0
                    ? "هشدارهای هوشمند (" + unread.ToString() + ")"
                    : "هشدارهای هوشمند";

                // Visibility is updated only after the count succeeds. If either bridge call
                // throws, the catch below resets only the caption and leaves visibility as it was.
                if (_torrevanAgentCenterGroup != null)
                {
                    _torrevanAgentCenterGroup.Visibility =
                        TorrevanAgentRuntimeBridge.IsCurrentUserAdmin()
                            ? Telerik.WinControls.ElementVisibility.Visible
                            : Telerik.WinControls.ElementVisibility.Collapsed;
                }
            }
            catch
            {
                // On failure the caption goes back to its plain form, so a stale count is not left
                // showing.
                _torrevanNotificationGroup.Text = "هشدارهای هوشمند";
            }
        }

        /// <summary>
        /// Shows a single error box for any failure from the agent bridge, unwrapping a
        /// TargetInvocationException so that the inner exception's message is shown.
        /// </summary>
        static void ShowTorrevanAgentIntegrationError(Exception ex)
        {
            Exception actual = ex;
            // 'as' yields null for any other exception type, and in that case the original
            // exception is shown unchanged.
            System.Reflection.TargetInvocationException ti =
                ex as System.Reflection.TargetInvocationException;
            // Only one level is unwrapped. An inner exception that is itself a
            // TargetInvocationException is shown as it is.
            if (ti != null && ti.InnerException != null)
                actual = ti.InnerException;

            // The message has three parts separated by blank lines (\r\n\r\n): a fixed heading,
            // the exception message, and a hint about the required files and the running service.
            MessageBox.Show(
                "امکان باز کردن قابلیت هوشمند باتیز وجود ندارد.\r\n\r\n" +
                actual.Message +
                "\r\n\r\nاطمینان حاصل کنید Torrevan.Agent.Win.dll و وابستگی‌های آن کنار TotalSystem.exe قرار گرفته‌اند و Torrevan.Agent.Service اجرا است.",
                "هوش مصنوعی و ایجنت‌های باتیز",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        #region AlarmType
        /// <summary>
        /// Starts as null, so any code that reads it must allow for a list that was never loaded.
        /// </summary>
        List<UserAccessModel.AlarmTypeModel> lstAlarmType = null;
        #endregion

        #region BtnUserAccess
        string BtnUserAccess = "00000000"; // 8 zero for all Control
        #endregion

        private void btnAssets_Click(object sender, EventArgs e)
        {
            // The constructor always sets ToolsID to five characters, so Substring(0, 1) always
            // has a character to read. Example: a non-demo run sets "11111", so the first
            // character is "1" and the form opens in "real" mode; a demo run sets "00000" and
            // gives "demo".
            FormAssets frm = new FormAssets(CGolobalValue.ToolsID.Substring(0, 1) == "1" ? "real" : "demo");
            this.ShowForm(frm);
        }

        private void btnSale_Click(object sender, EventArgs e)
        {
            // Uses the same real-or-demo choice as btnAssets_Click, taken from the first character
            // of ToolsID.
            ZalmeRia.FormBuyAndSale frm = new ZalmeRia.FormBuyAndSale(CGolobalValue.ToolsID.Substring(0, 1) == "1" ? "real" : "demo");
            this.ShowForm(frm);
        }

        private void btnInvAccounting_Click(object sender, EventArgs e)
        {
            // Uses the same real-or-demo choice as btnAssets_Click.
            ZalmeRia.FormInvAccounting frm = new ZalmeRia.FormInvAccounting(CGolobalValue.ToolsID.Substring(0, 1) == "1" ? "real" : "demo");
            this.ShowForm(frm);
        }

        private void btnTreasury_Click(object sender, EventArgs e)
        {
            // Uses the same real-or-demo choice as btnAssets_Click.
            ZalmeRia.FormTreasury frm = new ZalmeRia.FormTreasury(CGolobalValue.ToolsID.Substring(0, 1) == "1" ? "real" : "demo");
            this.ShowForm(frm);
        }

        private void btnTasshim_Click(object sender, EventArgs e)
        {
            // Unlike the module buttons above, this form and the two that follow are opened with
            // no real-or-demo argument.
            this.ShowForm(new DORSANEX.AbcWin.FormCalculateTashimCost());
        }

        private void BtnABC_Click(object sender, EventArgs e)
        {
            this.ShowForm(new DORSANEX.AbcWin.FormABCDoreMaliList());
        }

        private void btnABCProjectGroup_Click(object sender, EventArgs e)
        {
            this.ShowForm(new DORSANEX.AbcWin.FormABCProjectGroupList());
        }

        /// <summary>
        /// Starts false when the form is created.
        /// </summary>
        bool isLoad = false;

        #region Controls
        /// <summary>
        /// Container for designer-created components, left null until it is assigned.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblCopyright;
        private System.Windows.Forms.ToolStripStatusLabel lblUser;
        private System.Windows.Forms.ToolStripStatusLabel lblCustomer;
        private System.Windows.Forms.ToolStripStatusLabel lblCompany;
        private System.Windows.Forms.Timer timerChkpAlarm;
        private System.Windows.Forms.ToolStripStatusLabel lblChkpAlarm;
        private System.Diagnostics.Process process1;
        private Janus.Windows.UI.Dock.UIPanelManager uiPanelManager1;
        private Telerik.WinControls.UI.RadRibbonBar radRibbonBar1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab10;
        private Telerik.WinControls.UI.TabOffice12Shape tabOffice12Shape1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab11;
        private Telerik.WinControls.UI.RibbonTab ribbonTab12;
        private Telerik.WinControls.UI.RibbonTab ribbonTab13;
        private Telerik.WinControls.UI.RibbonTab ribbonTab14;
        private Telerik.WinControls.UI.RibbonTab ribbonTab15;
        private Telerik.WinControls.UI.OfficeShape officeShape1;
        private Telerik.WinControls.UI.TrackBarDThumbShape trackBarDThumbShape1;
        private Telerik.WinControls.UI.TrackBarLThumbShape trackBarLThumbShape1;
        private Telerik.WinControls.UI.TrackBarRThumbShape trackBarRThumbShape1;
        private Telerik.WinControls.UI.TrackBarUThumbShape trackBarUThumbShape1;
        private Telerik.WinControls.OldShapeEditor.CustomShape customShape1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab16;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup1;
        private Telerik.WinControls.UI.RadButtonElement btnAccounting;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup2;
        private Telerik.WinControls.UI.RadButtonElement btnTreasury;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup3;
        private Telerik.WinControls.UI.RadButtonElement btnJalnovoAssets;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup4;
        private Telerik.WinControls.UI.RadButtonElement btnInventory;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup5;
        private Telerik.WinControls.UI.RadButtonElement btnInvAccounting;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup6;
        private Telerik.WinControls.UI.RadButtonElement btnSefareshat;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup7;
        private Telerik.WinControls.UI.RadButtonElement btnBuy;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup8;
        private Telerik.WinControls.UI.RadButtonElement btnSale;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup9;
        private Telerik.WinControls.UI.RadButtonElement btnCRM;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup10;
        private Telerik.WinControls.UI.RadButtonElement btnSalary;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup11;
        private Telerik.WinControls.UI.RadButtonElement btnSecreteriat;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup12;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup13;
        private Telerik.WinControls.UI.RadButtonElement btnDatabaseTools;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup14;
        private Telerik.WinControls.UI.RadButtonElement btnEndYearSalMali;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup15;
        private Telerik.WinControls.UI.RadButtonElement btnAboutJalnovo;
        private Telerik.WinControls.UI.RadButtonElement btnAboutTorrevan;
        private Telerik.WinControls.UI.RibbonTab ribbonTab1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab2;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup16;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement1;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnControlTolid;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup17;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnIndAcc;
        private Telerik.WinControls.UI.RibbonTab ribbonTab3;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup18;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnNet;
        private Telerik.WinControls.UI.RibbonTab ribbonTab4;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup19;
        private Telerik.WinControls.UI.RadButtonElement btnMRPButton;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement3;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup20;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement4;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup23;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement9;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement2;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement5;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup22;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement6;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup21;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement7;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement8;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup26;
        private Telerik.WinControls.UI.RadButtonElement btnTajmi;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup24;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement10;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup25;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement11;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement12;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup27;
        private Telerik.WinControls.UI.RadButtonElement btnPersonal;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup28;
        private Telerik.WinControls.UI.RadButtonElement btnReportGenerator;
        private System.Windows.Forms.ToolStripStatusLabel lblVersionInfo;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup29;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup31;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup941;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement14;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup32;
        private Telerik.WinControls.UI.RadButtonElement btnSMS;
        private Telerik.WinControls.UI.RadButtonElement btnSetAlarm;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup33;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement15;
        private System.Windows.Forms.Timer timer1;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup34;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement16;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup30;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement13;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup40;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement23;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup35;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement17;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup36;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement18;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup37;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement19;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup38;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement20;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup39;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement21;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement22;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup41;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement24;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement25;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement26;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup42;
        private Telerik.WinControls.UI.RadButtonElement btnTozii;
        private Telerik.WinControls.UI.RadButtonElement btnJalnovoBank;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup43;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement27;
        private Telerik.WinControls.UI.RadButtonElement btnKhadamat;
        private Telerik.WinControls.UI.RadButtonElement btnSaleInternet;
        private System.Windows.Forms.ContextMenuStrip Cms;
        private System.Windows.Forms.ToolStripMenuItem btnSaless;
        private System.Windows.Forms.ToolStripMenuItem btnBuys;
        private System.Windows.Forms.ToolStripMenuItem btnRetSale;
        private System.Windows.Forms.ToolStripMenuItem btnRetBuy;
        private System.Windows.Forms.ToolStripMenuItem btnSnd;
        private System.Windows.Forms.ToolStripMenuItem btnCust;
        private System.Windows.Forms.ToolStripMenuItem btnKalaHa;
        private System.Windows.Forms.ToolStripMenuItem btnSoratH;
        private System.Windows.Forms.ToolStripMenuItem btnPhones;
        private System.Windows.Forms.ToolStripMenuItem btnFastMnu;
        private System.Windows.Forms.ToolStripStatusLabel lblReminder;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.ToolStripStatusLabel lblRmndTime;
        private System.Windows.Forms.Timer timer3;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup45;
        private Telerik.WinControls.UI.RadButtonElement btnSaleShop;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup44;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement28;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement29;
        private Telerik.WinControls.UI.RadButtonElement btnUserAcces;
        private System.Windows.Forms.ToolStripMenuItem btnNote;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup47;
        private Telerik.WinControls.UI.RadButtonElement btnBroker;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup46;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement30;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement31;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup48;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnTasshim;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement gridGroupHeaderItemButtonElement1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab5;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup49;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup50;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup51;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup52;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup53;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement BtnABC;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement BtnService;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnProject;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnContract;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnIndAccc;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup54;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnBoronSepari;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement gridGroupHeaderItemButtonElement2;
        private System.Windows.Forms.ToolStripStatusLabel lblDate;
        /// <summary>
        /// The tab that receives the runtime agent groups; the agahan branch in the constructor
        /// renames it.
        /// </summary>
        private Telerik.WinControls.UI.RibbonTab ribbonTab6;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup55;
        private Telerik.WinControls.UI.RadButtonElement btnCartable;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup58;
        private Telerik.WinControls.UI.RadButtonElement btnWelcome;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup56;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement32;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup57;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement33;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup59;
        private Telerik.WinControls.UI.RadButtonElement btnAddMenu;
        private System.Windows.Forms.ToolStripStatusLabel btnCallCenter;
        private System.Windows.Forms.Timer VoipTime1;
        private System.Windows.Forms.Timer VoipTime2;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup60;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement35;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement34;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup62;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement37;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup61;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement36;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup63;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement38;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup64;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement39;
        private System.Windows.Forms.ToolStripSplitButton lblSalMali;
        private System.Windows.Forms.ToolStripMenuItem btnSalMali;
        private System.Windows.Forms.ToolStripMenuItem btnRunQuery;
        private System.Windows.Forms.ToolStripMenuItem btnRaasss;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup65;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement41;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement40;
        private System.Windows.Forms.ToolStripMenuItem btnWanted;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup66;
        private Telerik.WinControls.UI.RadButtonElement btnChatGPT;
        private Telerik.WinControls.UI.RadButtonElement radButtonElement42;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup600;
        private Telerik.WinControls.UI.GridGroupHeaderItemButtonElement btnAssets;
        #endregion
    }
}
