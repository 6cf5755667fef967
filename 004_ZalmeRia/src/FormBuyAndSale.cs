/*
 * Builds the sales menu window: four columns of toolstrip buttons, each carrying a menu code in
 * its Tag, under a header strip of four large captions. The constructor reads, once, every menu
 * code that the current user's groups grant, and keeps the rows in a DataSet exposed through a
 * DataView. Each click handler passes its button's Tag to hasAccess, which looks the code up in
 * that view and then asks CGolobalValue.LockHasAccess. Only when both checks pass is the target
 * form built and handed to ShowForm, which either brings forward an open MDI child of the same
 * Name or shows the new form under this form's MDI parent. Otherwise a warning box with a hand
 * icon is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using BuyAndSale;
using DORSANEX.CommonLibrary;
using ZalmeRia.Properties;

namespace ZalmeRia
{
    /// <summary>
    /// Menu form built on frmBase. It must itself sit inside an MDI parent, because ShowForm reads
    /// MdiParent to host every window it opens.
    /// </summary>
    public class FormBuyAndSale : frmBase
    {
        /// <summary>
        /// Holds the access rows read in the constructor. Fill puts them in a table named Table,
        /// and the binding lookup that builds dv depends on that name.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// View over the access table, taken from this form's BindingContext. hasAccess sorts and
        /// searches it, so it must be set before any click handler runs.
        /// </summary>
        private DataView dv;
        /// <summary>
        /// Designer-created controls. InitializeComponent wires the ToolStripButtons among them to
        /// the click handlers below, and each button's Tag string is the menu code that hasAccess
        /// checks.
        /// </summary>
        private GroupBox groupBox3;
        private ToolStrip toolStrip5;
        private ToolStripButton btnSaleReport;
        private ToolStripButton btnSaleReportByKala;
        private ToolStripButton btnSaleReportByPerson;
        private GroupBox groupBox2;
        private ToolStrip toolStrip4;
        private ToolStripButton btnSelFact;
        private ToolStripButton btnPreFactor;
        private ToolStripButton btnRequestFactor;
        private ToolStripButton btnRetSale;
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton3;
        private ToolStripButton toolStripButton5;
        private Button buttonClose;
        private GroupBox groupBox1;
        private ToolStrip toolStrip1;
        private ToolStripButton btnSaleBranch;
        private ToolStripButton btnSalesConfig;
        private ToolStripButton toolStripButton6;
        private ToolStripButton btnCustomerGroup;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnBazaryab;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btnTasviyeh;
        private Button btnRun;
        private TextBox txtMenuCode;
        private Label label1;
        private ToolStripButton btnService;
        private ToolStripButton btnCustomer;
        private ToolStripButton btnSaleFactorList;
        private GroupBox groupBox4;
        private ToolStrip toolStrip3;
        private ToolStripButton btnPersonHistory;
        private ToolStripButton btnGlobalValue;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnPorsantReport;
        private ToolStripButton btnReturnSale;
        private ToolStripButton mnuSaleProfitByKala;
        private ToolStripButton mnuSaleProfitByCustomer;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton btnSaleDiffer;
        private ToolStripButton btnSaleAghsat;
        private ToolStripButton toolStripButton4;
        private ToolStripButton btnReportSoratHesab;
        private ToolStripButton btnPricing;
        private ToolStripButton btnSaleFactorCount;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton toolStripButton7;
        private ToolStripButton btnSaleElementReport;
        private ToolStripButton btnSalefact;
        private ToolStripButton toolStripButton8;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripButton toolStripButton9;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton toolStripButton10;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton toolStripButton11;
        private ToolStripButton toolStripButton12;
        private ToolStripButton toolStripButton13;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripButton toolStripButton14;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripButton btnCustomers;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripButton toolStripButton15;
        private ToolStripButton toolStripButton16;
        private ToolStripButton toolStripButton17;
        private ToolStripButton toolStripButton18;
        private ToolStripButton btnOtherVisitor;
        private ToolStripButton toolStripButton19;
        private ToolStripButton toolStripButton20;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripButton toolStripButton21;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripButton toolStripButton22;
        private ToolStripButton toolStripButton23;
        private ToolStripButton toolStripButton24;
        private ToolStripButton toolStripButton25;
        private ToolStripButton toolStripButton26;
        private ToolStripButton toolStripButton27;
        private ToolStripButton toolStripButton28;
        private ToolStripButton btnPerfectFactor;
        /// <summary>
        /// hasAccess overwrites this with the aType value of the code it found. A later failed
        /// lookup does not reset it, so it always holds the result of the most recent successful
        /// lookup, or the initial string if no lookup has succeeded yet.
        /// </summary>
        private string BtnUserAccess = "00000000";
        /// <summary>
        /// Container for designer components, released in Dispose.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Builds the controls first. Only for mode "real" or "demo" does it go on to load the
        /// access list. For any other mode it returns with ds and dv left null, and because
        /// hasAccess reads dv, every click handler depends on the form having been created in one
        /// of those two modes.
        /// </summary>
        public FormBuyAndSale(string mode)
        {
            InitializeComponent();
            if (mode != "real" && mode != "demo")
                return;
            // The three pieces join TUA_GroupMenuAccess to TUA_GroupUser on gCode and keep only
            // the groups of one user. A menu code therefore appears once for each group that
            // grants it, and each row carries mCode, aType and gCode.
            string selectCommandText1 = "Select TUA_GroupMenuAccess.mCode, TUA_GroupMenuAccess.aType, TUA_GroupMenuAccess.gCode From TUA_GroupMenuAccess Inner Join TUA_GroupUser ";
            string str1 = selectCommandText1 + "On TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode ";
            string selectCommandText2 = str1 + "Where TUA_GroupUser.uID = @uID";
            SqlConnection connection = new SqlConnection(CGolobalValue.sqlconectionString);
            SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(selectCommandText2, connection);
            // The user id is sent as the @uID parameter rather than being pasted into the text.
            // AddWithValue infers the SQL type from the runtime type of CGolobalValue.User_Code.
            sqlDataAdapter.SelectCommand.Parameters.AddWithValue("@uID", (object)CGolobalValue.User_Code);
            ds = new DataSet();
            // Fill opens the closed connection, runs the query and closes the connection again.
            // The rows land in a new table named Table; if no groups match, that table is simply
            // empty.
            sqlDataAdapter.Fill(ds);
            // The CurrencyManager for ds and the member Table exposes its list as a DataView.
            // hasAccess keeps using this same view, so any sort it sets stays in place between
            // calls.
            dv = (DataView)((CurrencyManager)BindingContext[ds, "Table"]).List;
        }

        /// <summary>
        /// Returns true only when p is among the user's granted menu codes and
        /// CGolobalValue.LockHasAccess(p) also returns true. A code missing from the view returns
        /// false without calling LockHasAccess. Example: a button with Tag "0126" passes only if
        /// some row has mCode "0126" and the lock check then accepts "0126".
        /// </summary>
        private bool hasAccess(string p)
        {
            // DataView.Find searches on the current sort key, so the view is ordered by mCode
            // before every lookup. Setting the same sort again leaves the order as it is.
            dv.Sort = "mCode";
            // If the user belongs to several groups that grant p, several rows match and Find
            // returns the index of just one of them, so only that row's aType is read. It returns
            // -1 when nothing matches, including when the table is empty.
            int index = dv.Find((object)p);
            if (index != -1)
            {
                // The query names the column aType. Column lookup by name falls back to a
                // case-insensitive match, so "atype" resolves to that column.
                BtnUserAccess = dv[index]["atype"].ToString();
                // Finding a row is not enough on its own: the final answer is whatever
                // LockHasAccess returns for the same code.
                return CGolobalValue.LockHasAccess(p);
            }
            return false;
        }

        /// <summary>
        /// Opens FormSaleFactorMain with AHelper.SystemType, the فاکتور_فروش type, the button's Tag
        /// and false. Like every handler here, it casts sender to ToolStripButton and calls
        /// ToString on its Tag, so the wired button must carry a Tag. btnSalefact and
        /// btnPerfectFactor carry the same Tag, "0122", so one access grant governs all three
        /// buttons.
        /// </summary>
        private void btnSelFact_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                // The Tag is forwarded as well as checked, so the opened form receives the same
                // menu code that granted access.
                FormSaleFactorMain MyChild = new FormSaleFactorMain(AHelper.SystemType, FactureType.فاکتور_فروش, ((ToolStripButton)sender).Tag.ToString(), false);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnCustomer (Tag "0116"). It opens FormSaleElementSama for the current system
        /// type.
        /// </summary>
        private void btnCustomer_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleElementSama MyChild = new FormSaleElementSama(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Shows childForm inside this form's MDI parent and allows only one open window per form
        /// Name. It walks the parent's MdiChildren; the first child with an equal Name is activated
        /// and restored, and childForm is then dropped without ever being shown. Only when nothing
        /// matches is childForm attached to the parent and shown. MdiParent must be non-null.
        /// </summary>
        private void ShowForm(Form childForm)
        {
            // Forces an immediate repaint of this form and of the MDI parent before the search
            // begins.
            Refresh();
            MdiParent.Refresh();
            foreach (Form mdiChild in MdiParent.MdiChildren)
            {
                // Only Names are compared, not constructor arguments. A window opened earlier with
                // different arguments still counts as a match whenever its Name equals the new
                // form's Name.
                if (mdiChild.Name == childForm.Name)
                {
                    mdiChild.Activate();
                    // Setting Normal brings a minimized or maximized match back to its normal size
                    // after it is activated.
                    mdiChild.WindowState = FormWindowState.Normal;
                    return;
                }
            }
            // Assigning MdiParent before Show makes the window open inside the parent's client
            // area instead of as a separate top-level window.
            childForm.MdiParent = MdiParent;
            childForm.WindowState = FormWindowState.Normal;
            childForm.Show();
        }

        /// <summary>
        /// Closes only this menu form. Windows it opened have the MDI parent as their parent, so
        /// they stay open.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnCashier_Click(object sender, EventArgs e)
        {
        }

        private void btnGhorfeh_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wired to btnSaleBranch (Tag "0117"). It opens FormBranchesMain, which takes no
        /// arguments.
        /// </summary>
        private void btnSaleBranch_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormBranchesMain MyChild = new FormBranchesMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnSoratVazeyat_Click(object sender, EventArgs e)
        {
        }

        private void btnOperation_Click(object sender, EventArgs e)
        {
        }

        private void btnProject_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wired to btnCustomerGroup (Tag "0112"). It opens FormCustomerGroupMain.
        /// </summary>
        private void btnCustomerGroup_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCustomerGroupMain MyChild = new FormCustomerGroupMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnBazaryab (Tag "0501"). It opens FormEshterakTypeMain, despite the handler's
        /// name.
        /// </summary>
        private void btnBazaryab_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormEshterakTypeMain MyChild = new FormEshterakTypeMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnPreFactor (Tag "0121"). It opens FormPreFactorMain with the current system
        /// type and the فاکتور_فروش type.
        /// </summary>
        private void btnPreFactor_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPreFactorMain MyChild = new FormPreFactorMain(AHelper.SystemType, FactureType.فاکتور_فروش);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnPricing (Tag "0123"). It opens FormStatementPriceMain for the current system
        /// type with its flag set to false.
        /// </summary>
        private void btnPricing_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormStatementPriceMain MyChild = new FormStatementPriceMain(AHelper.SystemType, false);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnRequestFactor (Tag "0120"). It opens FormSaleRequestMaster for the current
        /// system type.
        /// </summary>
        private void btnRequestFactor_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleRequestMaster MyChild = new FormSaleRequestMaster(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnService (Tag "0113"). It opens FormServiceInfoMain.
        /// </summary>
        private void btnService_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormServiceInfoMain MyChild = new FormServiceInfoMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnSaleElement_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                frmSaleElementMain MyChild = new frmSaleElementMain(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnPorsantDore_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                return;
            FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSalesConfig (Tag "0908"). It opens FormVizitorSetting.
        /// </summary>
        private void btnSalesConfig_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormVizitorSetting MyChild = new FormVizitorSetting();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Wired to btnSaleReport (Tag "0126"). It opens FormSaleReport for the current system
        /// type.
        /// </summary>
        private void btnSaleReport_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReport MyChild = new FormSaleReport(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleFactorList (Tag "0281"). It opens FormSaleFactorList for the current
        /// system type.
        /// </summary>
        private void btnSaleFactorList_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleFactorList MyChild = new FormSaleFactorList(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleReportByKala (Tag "0127"). It opens FormSaleReportByKala for the current
        /// system type.
        /// </summary>
        private void btnSaleReportByKala_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReportByKala MyChild = new FormSaleReportByKala(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleReportByPerson (Tag "0130"). It opens FormSaleReportByCustomer for the
        /// current system type.
        /// </summary>
        private void btnSaleReportByPerson_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReportByCustomer MyChild = new FormSaleReportByCustomer(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnSaleHistory_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReportHistory MyChild = new FormSaleReportHistory();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnTasviyeh (Tag "0124"). It opens FormTasviyehSaleFactor for the current
        /// system type.
        /// </summary>
        private void btnTasviyeh_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormTasviyehSaleFactor MyChild = new FormTasviyehSaleFactor(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnGlobalValue (Tag "0279"). It opens FormGlobalValue for the current system
        /// type.
        /// </summary>
        private void btnGlobalValue_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormGlobalValue MyChild = new FormGlobalValue(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnPorsantReport (Tag "0284"). It opens FormPorsantReport for the current
        /// system type.
        /// </summary>
        private void btnPorsantReport_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPorsantReport MyChild = new FormPorsantReport(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnPersonHistory (Tag "0285"). It opens FormReportCustomer.
        /// </summary>
        private void btnPersonHistory_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReportCustomer MyChild = new FormReportCustomer();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnReturnSale (Tag "0280"). It opens FormSaleReturnFactorMain for the current
        /// system type.
        /// </summary>
        private void btnReturnSale_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReturnFactorMain MyChild = new FormSaleReturnFactorMain(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to the mnuSaleProfitByKala button (Tag "0282"). It opens
        /// FormSaleProfitReportByKala with no arguments.
        /// </summary>
        private void mnuSaleProfitByKala_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleProfitReportByKala MyChild = new FormSaleProfitReportByKala();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to the mnuSaleProfitByCustomer button (Tag "0283"). It opens
        /// FormSaleProfitReportByCustomer with no arguments.
        /// </summary>
        private void mnuSaleProfitByCustomer_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleProfitReportByCustomer MyChild = new FormSaleProfitReportByCustomer();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnRetSale (Tag "0138"). It opens FormPreFactorReport, whatever the handler's
        /// name suggests.
        /// </summary>
        private void btnRetSale_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPreFactorReport MyChild = new FormPreFactorReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void btnCustBedehkar_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCustomerBedehkar MyChild = new FormCustomerBedehkar();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton1 (Tag "0384"). It opens FormSaleFactorAghsatMain for the
        /// current system type.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleFactorAghsatMain MyChild = new FormSaleFactorAghsatMain(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleDiffer (Tag "0558"). It opens FormDifferUnitPrice for the current system
        /// type.
        /// </summary>
        private void btnSaleDiffer_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormDifferUnitPrice MyChild = new FormDifferUnitPrice(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleAghsat (Tag "0108"). toolStripButton4 shares that Tag, so a single grant
        /// opens both FormSaleFactorAghsatForTasvie and FormReportAghsat.
        /// </summary>
        private void btnSaleAghsat_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleFactorAghsatForTasvie MyChild = new FormSaleFactorAghsatForTasvie(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton4 (Tag "0108", shared with btnSaleAghsat). It opens
        /// FormReportAghsat for the current system type.
        /// </summary>
        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReportAghsat MyChild = new FormReportAghsat(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnReportSoratHesab (Tag "0320"). It opens FormReportSoratHesab for the current
        /// system type.
        /// </summary>
        private void btnReportSoratHesab_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReportSoratHesab MyChild = new FormReportSoratHesab(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleFactorCount (Tag "0474"). It opens FormSaleCountReport.
        /// </summary>
        private void btnSaleFactorCount_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleCountReport MyChild = new FormSaleCountReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton7 (Tag "0413"). It opens FormSaleReturnReport.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReturnReport MyChild = new FormSaleReturnReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnSaleElementReport (Tag "0479"). It opens FormSaleElementReport.
        /// </summary>
        private void btnSaleElementReport_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleElementReport MyChild = new FormSaleElementReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Opens the same FormSaleFactorMain class as btnSelFact, but with Aplus.Store in place of
        /// AHelper.SystemType and the پیش_فاکتوردر_فروشگاه type. Both buttons pass through
        /// ShowForm, so if a window with the same Name is already open, that window is brought
        /// forward whichever arguments this click built.
        /// </summary>
        private void btnSalefact_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleFactorMain MyChild = new FormSaleFactorMain(Aplus.Store, FactureType.پیش_فاکتوردر_فروشگاه, ((ToolStripButton)sender).Tag.ToString(), false);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton8 (Tag "0500"). It opens FormPreFactorList for the current
        /// system type.
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPreFactorList MyChild = new FormPreFactorList(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton9 (Tag "0516"). It opens FormSaleVisitorList for the current
        /// system type.
        /// </summary>
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleVisitorList MyChild = new FormSaleVisitorList(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton10 (Tag "0517"). It opens FormPoorsantTemplateMain.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPoorsantTemplateMain MyChild = new FormPoorsantTemplateMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton11 (Tag "0430"). It opens FormAreaGeographyMain.
        /// </summary>
        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormAreaGeographyMain MyChild = new FormAreaGeographyMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton12 (Tag "0431"). It opens FormRouteMain.
        /// </summary>
        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormRouteMain MyChild = new FormRouteMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton13 (Tag "0427"). It opens FormPaymentModeMain.
        /// </summary>
        private void toolStripButton13_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPaymentModeMain MyChild = new FormPaymentModeMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton14 (Tag "0527"). It opens FormCalcPoorsant.
        /// </summary>
        private void toolStripButton14_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCalcPoorsant MyChild = new FormCalcPoorsant();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnCustomers (Tag "0528"). It opens FormCustomerReport.
        /// </summary>
        private void btnCustomers_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCustomerReport MyChild = new FormCustomerReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton15 (Tag "0532"). It opens FormReportBranches.
        /// </summary>
        private void toolStripButton15_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReportBranches MyChild = new FormReportBranches();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton16 (Tag "0543"). It opens FormCarsMain.
        /// </summary>
        private void toolStripButton16_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCarsMain MyChild = new FormCarsMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton17 (Tag "0544"). It opens FormSaleGroupMain.
        /// </summary>
        private void toolStripButton17_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleGroupMain MyChild = new FormSaleGroupMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton18 (Tag "0545"). It opens FormSaleReportBySeason.
        /// </summary>
        private void toolStripButton18_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReportBySeason MyChild = new FormSaleReportBySeason();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to btnOtherVisitor (Tag "0513"). It opens FormPersonToVisitors.
        /// </summary>
        private void btnOtherVisitor_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPersonToVisitors MyChild = new FormPersonToVisitors();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton19 (Tag "0585"). It opens FormCustomerBuyAwardMain.
        /// </summary>
        private void toolStripButton19_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCustomerBuyAwardMain MyChild = new FormCustomerBuyAwardMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton20 (Tag "0586"). It opens FormCustomerBuyAwardReport.
        /// </summary>
        private void toolStripButton20_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCustomerBuyAwardReport MyChild = new FormCustomerBuyAwardReport();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton22 (Tag "0597"). It opens FormActivityList.
        /// </summary>
        private void toolStripButton22_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormActivityList MyChild = new FormActivityList();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton21 (Tag "0250"). It opens FormCRMActivityMain.
        /// </summary>
        private void toolStripButton21_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCRMActivityMain MyChild = new FormCRMActivityMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton24 (Tag "0662"). It opens FormSaleFullReport for the current
        /// system type with its flag set to false.
        /// </summary>
        private void toolStripButton24_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleFullReport MyChild = new FormSaleFullReport(AHelper.SystemType, false);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton25 (Tag "0668"). It opens FormShakhesReport for the current
        /// system type.
        /// </summary>
        private void toolStripButton25_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormShakhesReport MyChild = new FormShakhesReport(AHelper.SystemType);
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton23 (Tag "0641"). It opens FormSaleReportDaily.
        /// </summary>
        private void toolStripButton23_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleReportDaily MyChild = new FormSaleReportDaily();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton26 (Tag "0877"). It opens FormSaleRetReasonMain.
        /// </summary>
        private void toolStripButton26_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormSaleRetReasonMain MyChild = new FormSaleRetReasonMain();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Wired to toolStripButton27 (Tag "0910"). It opens FormCompareSanadWithSale.
        /// </summary>
        private void toolStripButton27_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCompareSanadWithSale MyChild = new FormCompareSanadWithSale();
                ShowForm((Form)MyChild);
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Unlike the other handlers, this one builds a FormSaleFactor in FormMode.Add over a new
        /// SaleFactorMasterModel and shows it with ShowDialog instead of passing it to ShowForm.
        /// The dialog is therefore not an MDI child and is not matched by Name, and the handler
        /// does not return until the dialog closes. It shares Tag "0122" with btnSelFact and
        /// btnSalefact.
        /// </summary>
        private void btnPerfectFactor_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                new FormSaleFactor(FormMode.Add, new BuyAndSale.Entity.SaleFactorMasterModel()).ShowDialog();
            }
            else
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Disposes the designer components only on an explicit dispose (disposing true), then lets
        /// the base class release the form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout for a 1004x604 borderless form. It places a header strip of four
        /// 70-pixel-high captions and four 240-wide group boxes anchored top-right at x 750, 504,
        /// 258 and 12. Each box holds a vertical ToolStrip whose buttons get a fixed size, a Tahoma
        /// font, an image, a Tag menu code and a Click handler. Layout is suspended on every
        /// container while items are added and resumed at the end, so positions are computed once.
        /// The header buttons, txtMenuCode (limited to three characters) and label1 get no handlers
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBuyAndSale));
            groupBox3 = new GroupBox();
            toolStrip5 = new ToolStrip();
            btnSaleReport = new ToolStripButton();
            btnSaleFactorList = new ToolStripButton();
            btnSaleReportByKala = new ToolStripButton();
            btnSaleReportByPerson = new ToolStripButton();
            mnuSaleProfitByKala = new ToolStripButton();
            mnuSaleProfitByCustomer = new ToolStripButton();
            btnRetSale = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            btnPorsantReport = new ToolStripButton();
            toolStripButton18 = new ToolStripButton();
            toolStripSeparator7 = new ToolStripSeparator();
            btnSaleDiffer = new ToolStripButton();
            toolStripSeparator13 = new ToolStripSeparator();
            btnCustomers = new ToolStripButton();
            toolStripButton23 = new ToolStripButton();
            toolStripButton24 = new ToolStripButton();
            groupBox2 = new GroupBox();
            toolStrip4 = new ToolStrip();
            btnRequestFactor = new ToolStripButton();
            btnPreFactor = new ToolStripButton();
            toolStripSeparator14 = new ToolStripSeparator();
            btnSalefact = new ToolStripButton();
            btnSelFact = new ToolStripButton();
            btnPricing = new ToolStripButton();
            btnTasviyeh = new ToolStripButton();
            toolStripSeparator6 = new ToolStripSeparator();
            btnReturnSale = new ToolStripButton();
            toolStripSeparator5 = new ToolStripSeparator();
            toolStripButton1 = new ToolStripButton();
            toolStripSeparator11 = new ToolStripSeparator();
            toolStripButton14 = new ToolStripButton();
            toolStripButton17 = new ToolStripButton();
            toolStripSeparator15 = new ToolStripSeparator();
            toolStripButton21 = new ToolStripButton();
            toolStrip2 = new ToolStrip();
            toolStripButton6 = new ToolStripButton();
            toolStripButton2 = new ToolStripButton();
            toolStripButton3 = new ToolStripButton();
            toolStripButton5 = new ToolStripButton();
            buttonClose = new Button();
            groupBox1 = new GroupBox();
            toolStrip1 = new ToolStrip();
            btnCustomer = new ToolStripButton();
            btnCustomerGroup = new ToolStripButton();
            btnService = new ToolStripButton();
            toolStripSeparator3 = new ToolStripSeparator();
            btnBazaryab = new ToolStripButton();
            toolStripSeparator2 = new ToolStripSeparator();
            btnSaleBranch = new ToolStripButton();
            btnSalesConfig = new ToolStripButton();
            btnGlobalValue = new ToolStripButton();
            toolStripSeparator9 = new ToolStripSeparator();
            toolStripButton10 = new ToolStripButton();
            toolStripSeparator10 = new ToolStripSeparator();
            toolStripButton11 = new ToolStripButton();
            toolStripButton12 = new ToolStripButton();
            toolStripButton13 = new ToolStripButton();
            toolStripButton16 = new ToolStripButton();
            btnOtherVisitor = new ToolStripButton();
            toolStripButton19 = new ToolStripButton();
            toolStripButton26 = new ToolStripButton();
            toolStripButton28 = new ToolStripButton();
            btnRun = new Button();
            txtMenuCode = new TextBox();
            label1 = new Label();
            groupBox4 = new GroupBox();
            toolStrip3 = new ToolStrip();
            btnPersonHistory = new ToolStripButton();
            btnReportSoratHesab = new ToolStripButton();
            btnSaleFactorCount = new ToolStripButton();
            toolStripSeparator4 = new ToolStripSeparator();
            btnSaleAghsat = new ToolStripButton();
            toolStripButton4 = new ToolStripButton();
            toolStripSeparator8 = new ToolStripSeparator();
            toolStripButton7 = new ToolStripButton();
            btnSaleElementReport = new ToolStripButton();
            toolStripButton8 = new ToolStripButton();
            toolStripSeparator12 = new ToolStripSeparator();
            toolStripButton9 = new ToolStripButton();
            toolStripButton15 = new ToolStripButton();
            toolStripButton20 = new ToolStripButton();
            toolStripSeparator16 = new ToolStripSeparator();
            toolStripButton22 = new ToolStripButton();
            toolStripButton25 = new ToolStripButton();
            toolStripButton27 = new ToolStripButton();
            btnPerfectFactor = new ToolStripButton();
            groupBox3.SuspendLayout();
            toolStrip5.SuspendLayout();
            groupBox2.SuspendLayout();
            toolStrip4.SuspendLayout();
            toolStrip2.SuspendLayout();
            groupBox1.SuspendLayout();
            toolStrip1.SuspendLayout();
            groupBox4.SuspendLayout();
            toolStrip3.SuspendLayout();
            SuspendLayout();
            groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            groupBox3.Controls.Add(toolStrip5);
            groupBox3.Location = new Point(258, 77);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(240, 485);
            groupBox3.TabIndex = 12;
            groupBox3.TabStop = false;
            groupBox3.Text = "گزارشات فروش";
            toolStrip5.Items.AddRange(new ToolStripItem[]
            {
                btnSaleReport,
                btnSaleFactorList,
                btnSaleReportByKala,
                btnSaleReportByPerson,
                mnuSaleProfitByKala,
                mnuSaleProfitByCustomer,
                btnRetSale,
                toolStripSeparator1,
                btnPorsantReport,
                toolStripButton18,
                toolStripSeparator7,
                btnSaleDiffer,
                toolStripSeparator13,
                btnCustomers,
                toolStripButton23,
                toolStripButton24
            });
            toolStrip5.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip5.Location = new Point(3, 19);
            toolStrip5.Name = "toolStrip5";
            toolStrip5.RenderMode = ToolStripRenderMode.Professional;
            toolStrip5.Size = new Size(234, 419);
            toolStrip5.TabIndex = 4;
            toolStrip5.Text = "toolStrip5";
            btnSaleReport.AutoSize = false;
            btnSaleReport.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleReport.Image = Resources.print;
            btnSaleReport.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleReport.ImageTransparentColor = Color.Black;
            btnSaleReport.Name = "btnSaleReport";
            btnSaleReport.Size = new Size(230, 27);
            btnSaleReport.Tag = "0126";
            btnSaleReport.Text = "گزارش فروش كالا";
            btnSaleReport.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleReport.Click += new EventHandler(btnSaleReport_Click);
            btnSaleFactorList.AutoSize = false;
            btnSaleFactorList.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleFactorList.Image = Resources.Bime;
            btnSaleFactorList.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleFactorList.ImageTransparentColor = Color.Black;
            btnSaleFactorList.Name = "btnSaleFactorList";
            btnSaleFactorList.Size = new Size(230, 27);
            btnSaleFactorList.Tag = "0281";
            btnSaleFactorList.Text = "لیست خلاصه فاکتورهای فروش";
            btnSaleFactorList.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleFactorList.Click += new EventHandler(btnSaleFactorList_Click);
            btnSaleReportByKala.AutoSize = false;
            btnSaleReportByKala.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleReportByKala.Image = Resources.month_f2;
            btnSaleReportByKala.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleReportByKala.ImageTransparentColor = Color.Black;
            btnSaleReportByKala.Name = "btnSaleReportByKala";
            btnSaleReportByKala.Size = new Size(230, 27);
            btnSaleReportByKala.Tag = "0127";
            btnSaleReportByKala.Text = "فروش به تفكيك كالا";
            btnSaleReportByKala.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleReportByKala.Click += new EventHandler(btnSaleReportByKala_Click);
            btnSaleReportByPerson.AutoSize = false;
            btnSaleReportByPerson.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleReportByPerson.Image = Resources.Search;
            btnSaleReportByPerson.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleReportByPerson.ImageTransparentColor = Color.Black;
            btnSaleReportByPerson.Name = "btnSaleReportByPerson";
            btnSaleReportByPerson.Size = new Size(230, 27);
            btnSaleReportByPerson.Tag = "0130";
            btnSaleReportByPerson.Text = "فروش به تفكيك مشتري";
            btnSaleReportByPerson.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleReportByPerson.Click += new EventHandler(btnSaleReportByPerson_Click);
            mnuSaleProfitByKala.AutoSize = false;
            mnuSaleProfitByKala.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            mnuSaleProfitByKala.Image = Resources.month_f2;
            mnuSaleProfitByKala.ImageAlign = ContentAlignment.MiddleLeft;
            mnuSaleProfitByKala.ImageTransparentColor = Color.Black;
            mnuSaleProfitByKala.Name = "mnuSaleProfitByKala";
            mnuSaleProfitByKala.Size = new Size(230, 27);
            mnuSaleProfitByKala.Tag = "0282";
            mnuSaleProfitByKala.Text = "فروش و سود آماری به تفكيك كالا";
            mnuSaleProfitByKala.TextAlign = ContentAlignment.MiddleLeft;
            mnuSaleProfitByKala.Click += new EventHandler(mnuSaleProfitByKala_Click);
            mnuSaleProfitByCustomer.AutoSize = false;
            mnuSaleProfitByCustomer.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            mnuSaleProfitByCustomer.Image = Resources.month_f2;
            mnuSaleProfitByCustomer.ImageAlign = ContentAlignment.MiddleLeft;
            mnuSaleProfitByCustomer.ImageTransparentColor = Color.Black;
            mnuSaleProfitByCustomer.Name = "mnuSaleProfitByCustomer";
            mnuSaleProfitByCustomer.Size = new Size(230, 27);
            mnuSaleProfitByCustomer.Tag = "0283";
            mnuSaleProfitByCustomer.Text = "فروش و سود آماری به تفكيك مشتری";
            mnuSaleProfitByCustomer.TextAlign = ContentAlignment.MiddleLeft;
            mnuSaleProfitByCustomer.Click += new EventHandler(mnuSaleProfitByCustomer_Click);
            btnRetSale.AutoSize = false;
            btnRetSale.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnRetSale.Image = Resources.Macros;
            btnRetSale.ImageAlign = ContentAlignment.MiddleLeft;
            btnRetSale.ImageTransparentColor = Color.Magenta;
            btnRetSale.Name = "btnRetSale";
            btnRetSale.Size = new Size(230, 27);
            btnRetSale.Tag = "0138";
            btnRetSale.Text = "گزارش پیش فاکتورها";
            btnRetSale.TextAlign = ContentAlignment.MiddleLeft;
            btnRetSale.Click += new EventHandler(btnRetSale_Click);
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(232, 6);
            btnPorsantReport.AutoSize = false;
            btnPorsantReport.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnPorsantReport.Image = Resources.Bime;
            btnPorsantReport.ImageAlign = ContentAlignment.MiddleLeft;
            btnPorsantReport.ImageTransparentColor = Color.Magenta;
            btnPorsantReport.Name = "btnPorsantReport";
            btnPorsantReport.Size = new Size(230, 27);
            btnPorsantReport.Tag = "0284";
            btnPorsantReport.Text = "گزارش پورسانت بازاریابها";
            btnPorsantReport.TextAlign = ContentAlignment.MiddleLeft;
            btnPorsantReport.Click += new EventHandler(btnPorsantReport_Click);
            toolStripButton18.AutoSize = false;
            toolStripButton18.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton18.Image = Resources.Bime;
            toolStripButton18.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton18.ImageTransparentColor = Color.Magenta;
            toolStripButton18.Name = "toolStripButton18";
            toolStripButton18.Size = new Size(230, 27);
            toolStripButton18.Tag = "0545";
            toolStripButton18.Text = "فروش ماهیانه/فصلی بازاریاب";
            toolStripButton18.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton18.Click += new EventHandler(toolStripButton18_Click);
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new Size(232, 6);
            btnSaleDiffer.AutoSize = false;
            btnSaleDiffer.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleDiffer.Image = Resources.Bime;
            btnSaleDiffer.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleDiffer.ImageTransparentColor = Color.Magenta;
            btnSaleDiffer.Name = "btnSaleDiffer";
            btnSaleDiffer.Size = new Size(230, 27);
            btnSaleDiffer.Tag = "0558";
            btnSaleDiffer.Text = "گزارش اختلاف اعلامیه قیمت و فروش";
            btnSaleDiffer.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleDiffer.Click += new EventHandler(btnSaleDiffer_Click);
            toolStripSeparator13.Name = "toolStripSeparator13";
            toolStripSeparator13.Size = new Size(232, 6);
            btnCustomers.AutoSize = false;
            btnCustomers.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnCustomers.Image = Resources.Bime;
            btnCustomers.ImageAlign = ContentAlignment.MiddleLeft;
            btnCustomers.ImageTransparentColor = Color.Magenta;
            btnCustomers.Name = "btnCustomers";
            btnCustomers.Size = new Size(230, 27);
            btnCustomers.Tag = "0528";
            btnCustomers.Text = "گزارش مشتریان";
            btnCustomers.TextAlign = ContentAlignment.MiddleLeft;
            btnCustomers.Click += new EventHandler(btnCustomers_Click);
            toolStripButton23.AutoSize = false;
            toolStripButton23.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton23.Image = Resources.Bime;
            toolStripButton23.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton23.ImageTransparentColor = Color.Magenta;
            toolStripButton23.Name = "toolStripButton23";
            toolStripButton23.Size = new Size(230, 27);
            toolStripButton23.Tag = "0641";
            toolStripButton23.Text = "گزارش روزانه خالص فروش";
            toolStripButton23.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton23.Click += new EventHandler(toolStripButton23_Click);
            toolStripButton24.AutoSize = false;
            toolStripButton24.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton24.Image = Resources.Bime;
            toolStripButton24.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton24.ImageTransparentColor = Color.Magenta;
            toolStripButton24.Name = "toolStripButton24";
            toolStripButton24.Size = new Size(230, 27);
            toolStripButton24.Tag = "0662";
            toolStripButton24.Text = "گزارش جامع فروش";
            toolStripButton24.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton24.Click += new EventHandler(toolStripButton24_Click);
            groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            groupBox2.Controls.Add(toolStrip4);
            groupBox2.Location = new Point(504, 78);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(240, 484);
            groupBox2.TabIndex = 11;
            groupBox2.TabStop = false;
            groupBox2.Text = "اطلاعات عملکردی و ارتباط با مشتری";
            toolStrip4.Items.AddRange(new ToolStripItem[]
            {
                btnRequestFactor,
                btnPreFactor,
                toolStripSeparator14,
                btnSalefact,
                btnSelFact,
                btnPerfectFactor,
                btnPricing,
                btnTasviyeh,
                toolStripSeparator6,
                btnReturnSale,
                toolStripSeparator5,
                toolStripButton1,
                toolStripSeparator11,
                toolStripButton14,
                toolStripButton17,
                toolStripSeparator15,
                toolStripButton21
            });
            toolStrip4.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip4.Location = new Point(3, 19);
            toolStrip4.Name = "toolStrip4";
            toolStrip4.RenderMode = ToolStripRenderMode.Professional;
            toolStrip4.Size = new Size(234, 413);
            toolStrip4.TabIndex = 4;
            toolStrip4.Text = "toolStrip4";
            btnRequestFactor.AutoSize = false;
            btnRequestFactor.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnRequestFactor.Image = Resources.Bime;
            btnRequestFactor.ImageAlign = ContentAlignment.MiddleLeft;
            btnRequestFactor.ImageTransparentColor = Color.Black;
            btnRequestFactor.Name = "btnRequestFactor";
            btnRequestFactor.Size = new Size(230, 27);
            btnRequestFactor.Tag = "0120";
            btnRequestFactor.Text = "(201) درخواست فروش/سفارش کالا";
            btnRequestFactor.TextAlign = ContentAlignment.MiddleLeft;
            btnRequestFactor.Click += new EventHandler(btnRequestFactor_Click);
            btnPreFactor.AutoSize = false;
            btnPreFactor.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnPreFactor.Image = Resources.generic;
            btnPreFactor.ImageAlign = ContentAlignment.MiddleLeft;
            btnPreFactor.ImageTransparentColor = Color.Black;
            btnPreFactor.Name = "btnPreFactor";
            btnPreFactor.Size = new Size(230, 27);
            btnPreFactor.Tag = "0121";
            btnPreFactor.Text = "(202) پیش فاکتور فروش";
            btnPreFactor.TextAlign = ContentAlignment.MiddleLeft;
            btnPreFactor.Click += new EventHandler(btnPreFactor_Click);
            toolStripSeparator14.Name = "toolStripSeparator14";
            toolStripSeparator14.Size = new Size(232, 6);
            btnSalefact.AutoSize = false;
            btnSalefact.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSalefact.Image = Resources.edit;
            btnSalefact.ImageAlign = ContentAlignment.MiddleLeft;
            btnSalefact.ImageTransparentColor = Color.Black;
            btnSalefact.Name = "btnSalefact";
            btnSalefact.Size = new Size(230, 27);
            btnSalefact.Tag = "0122";
            btnSalefact.Text = "(203) فاكتور فروش فروشگاهی";
            btnSalefact.TextAlign = ContentAlignment.MiddleLeft;
            btnSalefact.Click += new EventHandler(btnSalefact_Click);
            btnSelFact.AutoSize = false;
            btnSelFact.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSelFact.Image = Resources.edit;
            btnSelFact.ImageAlign = ContentAlignment.MiddleLeft;
            btnSelFact.ImageTransparentColor = Color.Black;
            btnSelFact.Name = "btnSelFact";
            btnSelFact.Size = new Size(230, 27);
            btnSelFact.Tag = "0122";
            btnSelFact.Text = "(204) فاكتور فروش معمولی";
            btnSelFact.TextAlign = ContentAlignment.MiddleLeft;
            btnSelFact.Click += new EventHandler(btnSelFact_Click);
            btnPricing.AutoSize = false;
            btnPricing.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnPricing.Image = Resources.addedit;
            btnPricing.ImageAlign = ContentAlignment.MiddleLeft;
            btnPricing.ImageTransparentColor = Color.White;
            btnPricing.Name = "btnPricing";
            btnPricing.Size = new Size(230, 27);
            btnPricing.Tag = "0123";
            btnPricing.Text = "(205) صدور اعلامیه قیمت";
            btnPricing.TextAlign = ContentAlignment.MiddleLeft;
            btnPricing.Click += new EventHandler(btnPricing_Click);
            btnTasviyeh.AutoSize = false;
            btnTasviyeh.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnTasviyeh.Image = Resources.Search;
            btnTasviyeh.ImageAlign = ContentAlignment.MiddleLeft;
            btnTasviyeh.ImageTransparentColor = Color.White;
            btnTasviyeh.Name = "btnTasviyeh";
            btnTasviyeh.Size = new Size(230, 27);
            btnTasviyeh.Tag = "0124";
            btnTasviyeh.Text = "(206) تسویه فاکتور فروش";
            btnTasviyeh.TextAlign = ContentAlignment.MiddleLeft;
            btnTasviyeh.Click += new EventHandler(btnTasviyeh_Click);
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new Size(232, 6);
            btnReturnSale.AutoSize = false;
            btnReturnSale.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnReturnSale.Image = Resources.edit;
            btnReturnSale.ImageAlign = ContentAlignment.MiddleLeft;
            btnReturnSale.ImageTransparentColor = Color.Black;
            btnReturnSale.Name = "btnReturnSale";
            btnReturnSale.Size = new Size(230, 27);
            btnReturnSale.Tag = "0280";
            btnReturnSale.Text = "(207) فاكتور برگشت از فروش";
            btnReturnSale.TextAlign = ContentAlignment.MiddleLeft;
            btnReturnSale.Click += new EventHandler(btnReturnSale_Click);
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new Size(232, 6);
            toolStripButton1.AutoSize = false;
            toolStripButton1.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton1.Image = Resources.edit;
            toolStripButton1.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton1.ImageTransparentColor = Color.Black;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Size = new Size(230, 27);
            toolStripButton1.Tag = "0384";
            toolStripButton1.Text = "(208) تعیین نحوه تسویه فروش";
            toolStripButton1.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton1.Click += new EventHandler(toolStripButton1_Click);
            toolStripSeparator11.Name = "toolStripSeparator11";
            toolStripSeparator11.Size = new Size(232, 6);
            toolStripButton14.AutoSize = false;
            toolStripButton14.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton14.Image = Resources.edit;
            toolStripButton14.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton14.ImageTransparentColor = Color.Black;
            toolStripButton14.Name = "toolStripButton14";
            toolStripButton14.Size = new Size(230, 27);
            toolStripButton14.Tag = "0527";
            toolStripButton14.Text = "(209) محاسبه پورسانت بازاریاب ها";
            toolStripButton14.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton14.Click += new EventHandler(toolStripButton14_Click);
            toolStripButton17.AutoSize = false;
            toolStripButton17.Font = new Font("Tahoma", 9F);
            toolStripButton17.Image = Resources.address_f2;
            toolStripButton17.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton17.ImageTransparentColor = Color.Black;
            toolStripButton17.Name = "toolStripButton17";
            toolStripButton17.Size = new Size(230, 27);
            toolStripButton17.Tag = "0544";
            toolStripButton17.Text = "(210) ارسال کالا به مشتری";
            toolStripButton17.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton17.Click += new EventHandler(toolStripButton17_Click);
            toolStripSeparator15.Name = "toolStripSeparator15";
            toolStripSeparator15.Size = new Size(232, 6);
            toolStripButton21.AutoSize = false;
            toolStripButton21.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton21.Image = Resources.edit;
            toolStripButton21.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton21.ImageTransparentColor = Color.Black;
            toolStripButton21.Name = "toolStripButton21";
            toolStripButton21.Size = new Size(230, 27);
            toolStripButton21.Tag = "0250";
            toolStripButton21.Text = "(211) کارتابل فعالیت ها";
            toolStripButton21.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton21.Click += new EventHandler(toolStripButton21_Click);
            toolStrip2.AutoSize = false;
            toolStrip2.Items.AddRange(new ToolStripItem[]
            {
                toolStripButton6,
                toolStripButton2,
                toolStripButton3,
                toolStripButton5
            });
            toolStrip2.Location = new Point(0, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.RenderMode = ToolStripRenderMode.Professional;
            toolStrip2.Size = new Size(1004, 75);
            toolStrip2.TabIndex = 17;
            toolStrip2.Text = "toolStrip2";
            toolStripButton6.AutoSize = false;
            toolStripButton6.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton6.Image = Resources.inbox;
            toolStripButton6.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButton6.ImageTransparentColor = Color.Black;
            toolStripButton6.Name = "toolStripButton6";
            toolStripButton6.Size = new Size(245, 70);
            toolStripButton6.Text = "اطلاعات پايه ";
            toolStripButton6.TextImageRelation = TextImageRelation.ImageAboveText;
            toolStripButton2.AutoSize = false;
            toolStripButton2.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton2.Image = Resources.categories;
            toolStripButton2.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButton2.ImageTransparentColor = Color.Black;
            toolStripButton2.Name = "toolStripButton2";
            toolStripButton2.Size = new Size(245, 70);
            toolStripButton2.Text = "فروش و CRM";
            toolStripButton2.TextImageRelation = TextImageRelation.ImageAboveText;
            toolStripButton3.AutoSize = false;
            toolStripButton3.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton3.Image = Resources.addusers;
            toolStripButton3.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButton3.ImageTransparentColor = Color.Magenta;
            toolStripButton3.Name = "toolStripButton3";
            toolStripButton3.Size = new Size(245, 70);
            toolStripButton3.Text = "گزارشات فروش";
            toolStripButton3.TextImageRelation = TextImageRelation.ImageAboveText;
            toolStripButton5.AutoSize = false;
            toolStripButton5.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton5.Image = Resources.config;
            toolStripButton5.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButton5.ImageTransparentColor = Color.Black;
            toolStripButton5.Name = "toolStripButton5";
            toolStripButton5.Size = new Size(240, 70);
            toolStripButton5.Text = "گزارش های تکمیلی و CRM";
            toolStripButton5.TextImageRelation = TextImageRelation.ImageAboveText;
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonClose.Location = new Point(12, 564);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(60, 29);
            buttonClose.TabIndex = 18;
            buttonClose.Text = "خروج";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(buttonClose_Click);
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            groupBox1.Controls.Add(toolStrip1);
            groupBox1.Location = new Point(750, 78);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(240, 484);
            groupBox1.TabIndex = 19;
            groupBox1.TabStop = false;
            groupBox1.Text = "اطلاعات پايه";
            toolStrip1.Items.AddRange(new ToolStripItem[]
            {
                btnCustomer,
                btnCustomerGroup,
                btnService,
                toolStripSeparator3,
                btnBazaryab,
                toolStripSeparator2,
                btnSaleBranch,
                btnSalesConfig,
                btnGlobalValue,
                toolStripSeparator9,
                toolStripButton10,
                toolStripSeparator10,
                toolStripButton11,
                toolStripButton12,
                toolStripButton13,
                toolStripButton16,
                btnOtherVisitor,
                toolStripButton19,
                toolStripButton26,
                toolStripButton28
            });
            toolStrip1.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip1.Location = new Point(3, 19);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = ToolStripRenderMode.Professional;
            toolStrip1.Size = new Size(234, 467);
            toolStrip1.TabIndex = 4;
            toolStrip1.Text = "toolStrip1";
            btnCustomer.AutoSize = false;
            btnCustomer.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnCustomer.Image = Resources.addusers;
            btnCustomer.ImageAlign = ContentAlignment.MiddleLeft;
            btnCustomer.ImageTransparentColor = Color.Magenta;
            btnCustomer.Name = "btnCustomer";
            btnCustomer.Size = new Size(230, 24);
            btnCustomer.Tag = "0116";
            btnCustomer.Text = "(101) عوامل فروش";
            btnCustomer.TextAlign = ContentAlignment.MiddleLeft;
            btnCustomer.Click += new EventHandler(btnCustomer_Click);
            btnCustomerGroup.AutoSize = false;
            btnCustomerGroup.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnCustomerGroup.Image = Resources.addusers;
            btnCustomerGroup.ImageAlign = ContentAlignment.MiddleLeft;
            btnCustomerGroup.ImageTransparentColor = Color.Magenta;
            btnCustomerGroup.Name = "btnCustomerGroup";
            btnCustomerGroup.Size = new Size(230, 24);
            btnCustomerGroup.Tag = "0112";
            btnCustomerGroup.Text = "(102) گروه بندی مشتري";
            btnCustomerGroup.TextAlign = ContentAlignment.MiddleLeft;
            btnCustomerGroup.Click += new EventHandler(btnCustomerGroup_Click);
            btnService.AutoSize = false;
            btnService.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnService.Image = Resources.addusers;
            btnService.ImageAlign = ContentAlignment.MiddleLeft;
            btnService.ImageTransparentColor = Color.Magenta;
            btnService.Name = "btnService";
            btnService.Size = new Size(230, 24);
            btnService.Tag = "0113";
            btnService.Text = "(103) تعریف خدمات";
            btnService.TextAlign = ContentAlignment.MiddleLeft;
            btnService.Click += new EventHandler(btnService_Click);
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new Size(232, 6);
            btnBazaryab.AutoSize = false;
            btnBazaryab.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnBazaryab.Image = Resources.Tarikhche;
            btnBazaryab.ImageAlign = ContentAlignment.MiddleLeft;
            btnBazaryab.ImageTransparentColor = Color.Magenta;
            btnBazaryab.Name = "btnBazaryab";
            btnBazaryab.Size = new Size(230, 24);
            btnBazaryab.Tag = "0501";
            btnBazaryab.Text = "(104) تعریف نوع اشتراک";
            btnBazaryab.TextAlign = ContentAlignment.MiddleLeft;
            btnBazaryab.Click += new EventHandler(btnBazaryab_Click);
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(232, 6);
            btnSaleBranch.AutoSize = false;
            btnSaleBranch.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleBranch.Image = Resources.month_f2;
            btnSaleBranch.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleBranch.ImageTransparentColor = Color.Black;
            btnSaleBranch.Name = "btnSaleBranch";
            btnSaleBranch.Size = new Size(230, 24);
            btnSaleBranch.Tag = "0117";
            btnSaleBranch.Text = "(105) شعب  فروش";
            btnSaleBranch.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleBranch.Click += new EventHandler(btnSaleBranch_Click);
            btnSalesConfig.AutoSize = false;
            btnSalesConfig.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSalesConfig.Image = Resources.config;
            btnSalesConfig.ImageAlign = ContentAlignment.MiddleLeft;
            btnSalesConfig.ImageTransparentColor = Color.Magenta;
            btnSalesConfig.Name = "btnSalesConfig";
            btnSalesConfig.Size = new Size(230, 24);
            btnSalesConfig.Tag = "0908";
            btnSalesConfig.Text = "(106) تنظيمات بازاریاب";
            btnSalesConfig.TextAlign = ContentAlignment.MiddleLeft;
            btnSalesConfig.Click += new EventHandler(btnSalesConfig_Click);
            btnGlobalValue.AutoSize = false;
            btnGlobalValue.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnGlobalValue.Image = Resources.Bime;
            btnGlobalValue.ImageAlign = ContentAlignment.MiddleLeft;
            btnGlobalValue.ImageTransparentColor = Color.Magenta;
            btnGlobalValue.Name = "btnGlobalValue";
            btnGlobalValue.Size = new Size(230, 24);
            btnGlobalValue.Tag = "0279";
            btnGlobalValue.Text = "(107) تنظيمات سند فروش";
            btnGlobalValue.TextAlign = ContentAlignment.MiddleLeft;
            btnGlobalValue.Click += new EventHandler(btnGlobalValue_Click);
            toolStripSeparator9.Name = "toolStripSeparator9";
            toolStripSeparator9.Size = new Size(232, 6);
            toolStripButton10.AutoSize = false;
            toolStripButton10.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton10.Image = Resources.month_f2;
            toolStripButton10.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton10.ImageTransparentColor = Color.Black;
            toolStripButton10.Name = "toolStripButton10";
            toolStripButton10.Size = new Size(230, 24);
            toolStripButton10.Tag = "0517";
            toolStripButton10.Text = "(108) الگوی پورسانت";
            toolStripButton10.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton10.Click += new EventHandler(toolStripButton10_Click);
            toolStripSeparator10.Name = "toolStripSeparator10";
            toolStripSeparator10.Size = new Size(232, 6);
            toolStripButton11.AutoSize = false;
            toolStripButton11.Font = new Font("Tahoma", 9F);
            toolStripButton11.Image = (Image)resources.GetObject("toolStripButton11.Image");
            toolStripButton11.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton11.ImageTransparentColor = Color.Black;
            toolStripButton11.Name = "toolStripButton11";
            toolStripButton11.Size = new Size(230, 24);
            toolStripButton11.Tag = "0430";
            toolStripButton11.Text = "(106) تعریف مناطق";
            toolStripButton11.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton11.Click += new EventHandler(toolStripButton11_Click);
            toolStripButton12.AutoSize = false;
            toolStripButton12.Font = new Font("Tahoma", 9F);
            toolStripButton12.Image = (Image)resources.GetObject("toolStripButton12.Image");
            toolStripButton12.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton12.ImageTransparentColor = Color.Black;
            toolStripButton12.Name = "toolStripButton12";
            toolStripButton12.Size = new Size(230, 24);
            toolStripButton12.Tag = "0431";
            toolStripButton12.Text = "(107) تعریف مسیر ها";
            toolStripButton12.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton12.Click += new EventHandler(toolStripButton12_Click);
            toolStripButton13.AutoSize = false;
            toolStripButton13.Font = new Font("Tahoma", 9F);
            toolStripButton13.Image = (Image)resources.GetObject("toolStripButton13.Image");
            toolStripButton13.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton13.ImageTransparentColor = Color.Black;
            toolStripButton13.Name = "toolStripButton13";
            toolStripButton13.Size = new Size(230, 24);
            toolStripButton13.Tag = "0427";
            toolStripButton13.Text = "(108) نحوه دریافت وجه";
            toolStripButton13.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton13.Click += new EventHandler(toolStripButton13_Click);
            toolStripButton16.AutoSize = false;
            toolStripButton16.Font = new Font("Tahoma", 9F);
            toolStripButton16.Image = (Image)resources.GetObject("toolStripButton16.Image");
            toolStripButton16.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton16.ImageTransparentColor = Color.Black;
            toolStripButton16.Name = "toolStripButton16";
            toolStripButton16.Size = new Size(230, 24);
            toolStripButton16.Tag = "0543";
            toolStripButton16.Text = "(109) تعریف وسایل نقلیه";
            toolStripButton16.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton16.Click += new EventHandler(toolStripButton16_Click);
            btnOtherVisitor.AutoSize = false;
            btnOtherVisitor.Font = new Font("Tahoma", 9F);
            btnOtherVisitor.Image = Resources.address_f2;
            btnOtherVisitor.ImageAlign = ContentAlignment.MiddleLeft;
            btnOtherVisitor.ImageTransparentColor = Color.Black;
            btnOtherVisitor.Name = "btnOtherVisitor";
            btnOtherVisitor.Size = new Size(230, 24);
            btnOtherVisitor.Tag = "0513";
            btnOtherVisitor.Text = "(110) تعیین بازاریابهای شاغل";
            btnOtherVisitor.TextAlign = ContentAlignment.MiddleLeft;
            btnOtherVisitor.Click += new EventHandler(btnOtherVisitor_Click);
            toolStripButton19.AutoSize = false;
            toolStripButton19.Font = new Font("Tahoma", 9F);
            toolStripButton19.Image = Resources.address_f2;
            toolStripButton19.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton19.ImageTransparentColor = Color.Black;
            toolStripButton19.Name = "toolStripButton19";
            toolStripButton19.Size = new Size(230, 24);
            toolStripButton19.Tag = "0585";
            toolStripButton19.Text = "(111) تعیین جوایز خرید مشتریان";
            toolStripButton19.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton19.Click += new EventHandler(toolStripButton19_Click);
            toolStripButton26.AutoSize = false;
            toolStripButton26.Font = new Font("Tahoma", 9F);
            toolStripButton26.Image = Resources.address_f2;
            toolStripButton26.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton26.ImageTransparentColor = Color.Black;
            toolStripButton26.Name = "toolStripButton26";
            toolStripButton26.Size = new Size(230, 24);
            toolStripButton26.Tag = "0877";
            toolStripButton26.Text = "(112) دلایل برگشت از فروش";
            toolStripButton26.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton26.Click += new EventHandler(toolStripButton26_Click);
            toolStripButton28.AutoSize = false;
            toolStripButton28.Font = new Font("Tahoma", 9F);
            toolStripButton28.Image = Resources.address_f2;
            toolStripButton28.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton28.ImageTransparentColor = Color.Black;
            toolStripButton28.Name = "toolStripButton28";
            toolStripButton28.Size = new Size(230, 24);
            toolStripButton28.Tag = "0919";
            toolStripButton28.Text = "(113) دلایل ابطال فاکتور فروش";
            toolStripButton28.TextAlign = ContentAlignment.MiddleLeft;
            btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRun.Location = new Point(78, 566);
            btnRun.Name = "btnRun";
            btnRun.Size = new Size(40, 24);
            btnRun.TabIndex = 29;
            btnRun.Text = "اجرا";
            btnRun.UseVisualStyleBackColor = true;
            btnRun.Click += new EventHandler(btnRun_Click);
            txtMenuCode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            txtMenuCode.Location = new Point(121, 566);
            txtMenuCode.MaxLength = 3;
            txtMenuCode.Name = "txtMenuCode";
            txtMenuCode.Size = new Size(53, 23);
            txtMenuCode.TabIndex = 28;
            label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new Point(180, 569);
            label1.Name = "label1";
            label1.Size = new Size(73, 16);
            label1.TabIndex = 30;
            label1.Text = "F2 = کد منو";
            groupBox4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            groupBox4.Controls.Add(toolStrip3);
            groupBox4.Location = new Point(12, 78);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(240, 484);
            groupBox4.TabIndex = 31;
            groupBox4.TabStop = false;
            groupBox4.Text = "گزارشات مشتریان و ارتباط با مشتری";
            toolStrip3.Items.AddRange(new ToolStripItem[]
            {
                btnPersonHistory,
                btnReportSoratHesab,
                btnSaleFactorCount,
                toolStripSeparator4,
                btnSaleAghsat,
                toolStripButton4,
                toolStripSeparator8,
                toolStripButton7,
                btnSaleElementReport,
                toolStripButton8,
                toolStripSeparator12,
                toolStripButton9,
                toolStripButton15,
                toolStripButton20,
                toolStripSeparator16,
                toolStripButton22,
                toolStripButton25,
                toolStripButton27
            });
            toolStrip3.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip3.Location = new Point(3, 19);
            toolStrip3.Name = "toolStrip3";
            toolStrip3.RenderMode = ToolStripRenderMode.Professional;
            toolStrip3.Size = new Size(234, 455);
            toolStrip3.TabIndex = 4;
            toolStrip3.Text = "toolStrip3";
            btnPersonHistory.AutoSize = false;
            btnPersonHistory.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnPersonHistory.Image = Resources.config;
            btnPersonHistory.ImageAlign = ContentAlignment.MiddleLeft;
            btnPersonHistory.ImageTransparentColor = Color.Magenta;
            btnPersonHistory.Name = "btnPersonHistory";
            btnPersonHistory.Size = new Size(230, 27);
            btnPersonHistory.Tag = "0285";
            btnPersonHistory.Text = "(401) گزارش وضعیت مشتری";
            btnPersonHistory.TextAlign = ContentAlignment.MiddleLeft;
            btnPersonHistory.Click += new EventHandler(btnPersonHistory_Click);
            btnReportSoratHesab.AutoSize = false;
            btnReportSoratHesab.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnReportSoratHesab.Image = Resources.task_f2;
            btnReportSoratHesab.ImageAlign = ContentAlignment.MiddleLeft;
            btnReportSoratHesab.ImageTransparentColor = Color.Black;
            btnReportSoratHesab.Name = "btnReportSoratHesab";
            btnReportSoratHesab.Size = new Size(230, 27);
            btnReportSoratHesab.Tag = "0320";
            btnReportSoratHesab.Text = "(402) گزارش صورتحساب مشتری";
            btnReportSoratHesab.TextAlign = ContentAlignment.MiddleLeft;
            btnReportSoratHesab.Click += new EventHandler(btnReportSoratHesab_Click);
            btnSaleFactorCount.AutoSize = false;
            btnSaleFactorCount.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleFactorCount.Image = Resources.address_f2;
            btnSaleFactorCount.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleFactorCount.ImageTransparentColor = Color.Black;
            btnSaleFactorCount.Name = "btnSaleFactorCount";
            btnSaleFactorCount.Size = new Size(230, 27);
            btnSaleFactorCount.Tag = "0474";
            btnSaleFactorCount.Text = "(404) گزارش ارزیابی خرید مشتری";
            btnSaleFactorCount.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleFactorCount.Click += new EventHandler(btnSaleFactorCount_Click);
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new Size(232, 6);
            btnSaleAghsat.AutoSize = false;
            btnSaleAghsat.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleAghsat.Image = Resources.categories;
            btnSaleAghsat.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleAghsat.ImageTransparentColor = Color.Black;
            btnSaleAghsat.Name = "btnSaleAghsat";
            btnSaleAghsat.Size = new Size(230, 27);
            btnSaleAghsat.Tag = "0108";
            btnSaleAghsat.Text = "(404) لیست اقساط پرداخت نشده";
            btnSaleAghsat.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleAghsat.Click += new EventHandler(btnSaleAghsat_Click);
            toolStripButton4.AutoSize = false;
            toolStripButton4.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton4.Image = Resources.task_f2;
            toolStripButton4.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton4.ImageTransparentColor = Color.Black;
            toolStripButton4.Name = "toolStripButton4";
            toolStripButton4.Size = new Size(230, 27);
            toolStripButton4.Tag = "0108";
            toolStripButton4.Text = "(405) اقساط سر رسید گذشته";
            toolStripButton4.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton4.Click += new EventHandler(toolStripButton4_Click);
            toolStripSeparator8.Name = "toolStripSeparator8";
            toolStripSeparator8.Size = new Size(232, 6);
            toolStripButton7.AutoSize = false;
            toolStripButton7.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton7.Image = Resources.task_f2;
            toolStripButton7.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton7.ImageTransparentColor = Color.Black;
            toolStripButton7.Name = "toolStripButton7";
            toolStripButton7.Size = new Size(230, 27);
            toolStripButton7.Tag = "0413";
            toolStripButton7.Text = "(406) فاکتور برگشت از فروش";
            toolStripButton7.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton7.Click += new EventHandler(toolStripButton7_Click);
            btnSaleElementReport.AutoSize = false;
            btnSaleElementReport.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            btnSaleElementReport.Image = Resources.task_f2;
            btnSaleElementReport.ImageAlign = ContentAlignment.MiddleLeft;
            btnSaleElementReport.ImageTransparentColor = Color.Black;
            btnSaleElementReport.Name = "btnSaleElementReport";
            btnSaleElementReport.Size = new Size(230, 27);
            btnSaleElementReport.Tag = "0479";
            btnSaleElementReport.Text = "(407) گزارش عوامل فروش";
            btnSaleElementReport.TextAlign = ContentAlignment.MiddleLeft;
            btnSaleElementReport.Click += new EventHandler(btnSaleElementReport_Click);
            toolStripButton8.AutoSize = false;
            toolStripButton8.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton8.Image = Resources.address_f2;
            toolStripButton8.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton8.ImageTransparentColor = Color.Magenta;
            toolStripButton8.Name = "toolStripButton8";
            toolStripButton8.Size = new Size(230, 27);
            toolStripButton8.Tag = "0500";
            toolStripButton8.Text = "(408) لیست پیش فاکتورها";
            toolStripButton8.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton8.Click += new EventHandler(toolStripButton8_Click);
            toolStripSeparator12.Name = "toolStripSeparator12";
            toolStripSeparator12.Size = new Size(232, 6);
            toolStripButton9.AutoSize = false;
            toolStripButton9.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton9.Image = Resources.address_f2;
            toolStripButton9.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton9.ImageTransparentColor = Color.Magenta;
            toolStripButton9.Name = "toolStripButton9";
            toolStripButton9.Size = new Size(230, 27);
            toolStripButton9.Tag = "0516";
            toolStripButton9.Text = "(409) گزارش فروش بازاریاب ها";
            toolStripButton9.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton9.Click += new EventHandler(toolStripButton9_Click);
            toolStripButton15.AutoSize = false;
            toolStripButton15.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton15.Image = Resources.addusers;
            toolStripButton15.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton15.ImageTransparentColor = Color.Magenta;
            toolStripButton15.Name = "toolStripButton15";
            toolStripButton15.Size = new Size(230, 27);
            toolStripButton15.Tag = "0532";
            toolStripButton15.Text = "(410) گزارش وضعیت مشتریان شعب";
            toolStripButton15.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton15.Click += new EventHandler(toolStripButton15_Click);
            toolStripButton20.AutoSize = false;
            toolStripButton20.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton20.Image = Resources.addusers;
            toolStripButton20.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton20.ImageTransparentColor = Color.Magenta;
            toolStripButton20.Name = "toolStripButton20";
            toolStripButton20.Size = new Size(230, 27);
            toolStripButton20.Tag = "0586";
            toolStripButton20.Text = "(411) گزارش جوایز خرید مشتریان";
            toolStripButton20.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton20.Click += new EventHandler(toolStripButton20_Click);
            toolStripSeparator16.Name = "toolStripSeparator16";
            toolStripSeparator16.Size = new Size(232, 6);
            toolStripButton22.AutoSize = false;
            toolStripButton22.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton22.Image = Resources.address_f2;
            toolStripButton22.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton22.ImageTransparentColor = Color.Magenta;
            toolStripButton22.Name = "toolStripButton22";
            toolStripButton22.Size = new Size(230, 27);
            toolStripButton22.Tag = "0597";
            toolStripButton22.Text = "(412) گزارش فعالیت ها";
            toolStripButton22.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton22.Click += new EventHandler(toolStripButton22_Click);
            toolStripButton25.AutoSize = false;
            toolStripButton25.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton25.Image = Resources.address_f2;
            toolStripButton25.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton25.ImageTransparentColor = Color.Magenta;
            toolStripButton25.Name = "toolStripButton25";
            toolStripButton25.Size = new Size(230, 27);
            toolStripButton25.Tag = "0668";
            toolStripButton25.Text = "(413) گزارش شاخص عملکرد";
            toolStripButton25.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton25.Click += new EventHandler(toolStripButton25_Click);
            toolStripButton27.AutoSize = false;
            toolStripButton27.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 178);
            toolStripButton27.Image = Resources.address_f2;
            toolStripButton27.ImageAlign = ContentAlignment.MiddleLeft;
            toolStripButton27.ImageTransparentColor = Color.Magenta;
            toolStripButton27.Name = "toolStripButton27";
            toolStripButton27.Size = new Size(230, 27);
            toolStripButton27.Tag = "0910";
            toolStripButton27.Text = "(414) گزارش اثبات فروش";
            toolStripButton27.TextAlign = ContentAlignment.MiddleLeft;
            toolStripButton27.Click += new EventHandler(toolStripButton27_Click);
            btnPerfectFactor.AutoSize = false;
            btnPerfectFactor.Font = new Font("Tahoma", 9F);
            btnPerfectFactor.Image = Resources.address_f2;
            btnPerfectFactor.ImageAlign = ContentAlignment.MiddleLeft;
            btnPerfectFactor.ImageTransparentColor = Color.Black;
            btnPerfectFactor.Name = "btnPerfectFactor";
            btnPerfectFactor.Size = new Size(230, 20);
            btnPerfectFactor.Tag = "0122";
            btnPerfectFactor.Text = "(204) فاکتور فروشگاهی (گیفت و لویال)";
            btnPerfectFactor.TextAlign = ContentAlignment.MiddleLeft;
            btnPerfectFactor.Click += new EventHandler(btnPerfectFactor_Click);
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1004, 604);
            Controls.Add(groupBox4);
            Controls.Add(btnRun);
            Controls.Add(txtMenuCode);
            Controls.Add(label1);
            Controls.Add(groupBox1);
            Controls.Add(buttonClose);
            Controls.Add(toolStrip2);
            Controls.Add(groupBox3);
            Controls.Add(groupBox2);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = true;
            MinimizeBox = true;
            Name = "FormBuyAndSale";
            Opacity = 1.0;
            Text = "فروش";
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            toolStrip5.ResumeLayout(false);
            toolStrip5.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            toolStrip4.ResumeLayout(false);
            toolStrip4.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            toolStrip3.ResumeLayout(false);
            toolStrip3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
