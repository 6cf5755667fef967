/*
 * Serves as a treasury launcher screen. When it is built, it loads the menu-access rows of the
 * user's groups. Each toolbar button carries a menu code in its Tag, and hasAccess checks that
 * code against those rows and against CGolobalValue.LockHasAccess. A permitted click builds a
 * child screen and passes it to ShowForm, which attaches it to this form's MDI parent or brings
 * forward an open child with the same Name; a refused click shows a stop-icon warning box. A
 * three-character code typed into txtMenuCode runs the handler of the matching numbered button
 * through btnRun_Click, by the run button or by Enter.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using DORSANEX.CommonLibrary;
using System.Drawing;
using BuyAndSale;
using ArgessAccWin;

namespace ZalmeRia
{
    /// <summary>
    /// Reaches sibling screens only through MdiParent, so the form has to be shown as an MDI child
    /// for any button to open a screen.
    /// </summary>
    public class FormTreasury : frmBase
    {
        /// <summary>
        /// Holds the rows returned by the access query; Fill names its single result table "Table",
        /// which is the member the constructor binds to dv.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// View over the access rows that hasAccess searches; it stays null when the constructor
        /// skips loading.
        /// </summary>
        private DataView dv;

        /// <summary>
        /// Overwritten with the aType text of the matched row on every successful hasAccess lookup,
        /// so it reflects only the most recently checked button; before any lookup it holds eight
        /// zeros.
        /// </summary>
        string BtnUserAccess = "00000000";
        /// <summary>
        /// Designer-created controls: for each screen ToolStripButton the Tag is the access code
        /// handed to hasAccess, and the number in parentheses at the start of its Text is the code
        /// accepted by txtMenuCode.
        /// </summary>
        private ToolStrip toolStrip2;
        private ToolStripButton toolStripButton2;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton3;
        private GroupBox groupBox1;
        private ToolStrip toolStrip3;
        private ToolStripButton btnDaryaft;
        private ToolStripButton btnPardakht;
        private ToolStripButton btnReportSandogh;
        private GroupBox groupBox2;
        private ToolStrip toolStrip1;
        private ToolStripButton btnChkpPass;
        private ToolStripButton btnChkpEbtal;
        private GroupBox groupBox3;
        private ToolStrip toolStrip4;
        private ToolStripButton btnChkdPass;
        private ToolStripButton btnChkdToBank;
        private ToolStripButton btnChkdFirst;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnChkdPassInBank;
        private ToolStripButton btnReportChkp;
        private Button btnRun;
        private TextBox txtMenuCode;
        private Label label1;
        private Button buttonClose;
        private GroupBox groupBox4;
        private ToolStrip toolStrip5;
        private ToolStripButton btnCash;
        private ToolStripButton btnAccountNo;
        private ToolStripButton btnDastehChkp;
        private ToolStripButton btnReportBank;
        private ToolStripButton btnTransCash;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnReportChkd;
        private ToolStripButton toolStripButton4;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton toolStripButton5;
        private ToolStripButton btnNaghdinegi;
        private ToolStripButton btnVakhastChkd;
        private ToolStripButton btnVakhastFromCust;
        private ToolStripButton btnReturnToCust;
        private ToolStripButton btnReportChkdBySarresid;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnTankhah;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btnTankhahCost;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton toolStripButton6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton toolStripButton7;
        private ToolStripButton toolStripButton9;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton toolStripButton10;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton toolStripButton8;
        private ToolStripButton toolStripButton12;
        private ToolStripButton toolStripButton11;
        private ToolStripButton btnKartkhan;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        /// <summary>
        /// Container for designer components; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls first, then loads access data only when mode is "real" or "demo";
        /// any other value returns early and leaves ds and dv null, while every button handler
        /// calls hasAccess, which reads dv.
        /// </summary>
        public FormTreasury(string mode)
        {
            InitializeComponent();

            if (mode != "real" && mode != "demo")
                return;


            // Joins group menu access to group membership, so the result has one row per menu code
            // per group the user belongs to; a code granted by two groups appears twice, and
            // hasAccess uses whichever of those rows Find returns.
            string Query = "Select TUA_GroupMenuAccess.mCode, TUA_GroupMenuAccess.aType, TUA_GroupMenuAccess.gCode From TUA_GroupMenuAccess Inner Join TUA_GroupUser ";
            Query += "On TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode ";
            Query += "Where TUA_GroupUser.uID = @uID";

            // The adapter opens the closed connection for Fill and closes it again, so rights are
            // read once here and later checks work on the in-memory copy; changes to rights made
            // while this form is open are not seen until it is built again.
            SqlConnection cnn = new SqlConnection(CGolobalValue.sqlconectionString);
            SqlDataAdapter dap = new SqlDataAdapter(Query, cnn);

            // Supplies the current user code as a query parameter rather than concatenating it
            // into the query text.
            dap.SelectCommand.Parameters.AddWithValue("@uID", CGolobalValue.User_Code);

            ds = new DataSet();
            dap.Fill(ds);

            // Takes the list that the form's BindingContext exposes for the "Table" member; the
            // cast holds because a CurrencyManager over a DataTable lists a DataView of that
            // table.
            dv = (DataView)((CurrencyManager)BindingContext[ds, "Table"]).List;
        }

        /// <summary>
        /// Decides access for one menu code, where p is a button Tag such as "0041". If a row with
        /// that mCode exists, its aType is stored and the answer comes from
        /// CGolobalValue.LockHasAccess(p), so both the group rights and that check must allow it.
        /// With no row the result is false, and LockHasAccess is not called.
        /// </summary>
        private bool hasAccess(string p)
        {
            // DataView.Find searches on the sort key and throws when no sort is set, so the sort
            // has to be in place before the lookup; setting it on every call keeps it right even
            // if the view was resorted elsewhere.
            dv.Sort = "mCode";

            // Compares the whole mCode value, so a Tag of "0041" matches a row stored as "0041"
            // but not one stored as "41".
            int index = dv.Find(p);

            if (index != -1)
            {
                // The query selects the column as aType; DataRow lookup by name falls back to a
                // case-insensitive match, which is why "atype" resolves to it.
                BtnUserAccess = dv[index]["atype"].ToString();
                return CGolobalValue.LockHasAccess(p);
            }
            else
                return false;
        }

        /// <summary>
        /// Opens childForm inside this form's MDI parent unless a child with the same Name is
        /// already open, in which case that window is activated and set to normal size and the new
        /// instance is never shown. Each handler creates the form before calling here, so its
        /// constructor has already run even when the existing window is reused.
        /// </summary>
        private void ShowForm(Form childForm)
        {
            // Repaints this form and its parent before the child appears; the MdiParent access
            // here requires this form to have an MDI parent.
            this.Refresh();
            this.MdiParent.Refresh();
            // Matches by Name, not by type or instance; e.g. btnDaryaft and toolStripButton6 both
            // build FormDaryaftMain, so if both instances share a Name, the second click brings
            // the first window forward even though its SoftwareType differs.
            foreach (Form cf in MdiParent.MdiChildren)
            {
                if (cf.Name == childForm.Name)
                {
                    cf.Activate();
                    cf.WindowState = FormWindowState.Normal;
                    return;
                }
            }

            // A new child joins the same MDI parent as this form, so it opens beside this form as
            // a sibling window rather than inside it.
            childForm.MdiParent = MdiParent;
            childForm.WindowState = FormWindowState.Normal;
            childForm.Show();
        }

        /// <summary>
        /// Every button handler follows this pattern: the sender's Tag is the access code, so the
        /// handler must be called with the real ToolStripButton as sender, which is why
        /// btnRun_Click passes the button field instead of null.
        /// </summary>
        private void btnDaryaft_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                // SoftwareType.DORSANEX selects the variant of the receipt screen that opens.
                // toolStripButton6 opens the same form with SoftwareType.Bargh.
                FormDaryaftMain frm = new FormDaryaftMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                // The refusal text, caption and stop icon are identical in every handler of this
                // form.
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnPardakht_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPardakhtMain frm = new FormPardakhtMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReportSandogh_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCashBankDay frm = new FormCashBankDay();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkpPass_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPassChkpMain frm = new FormPassChkpMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkpEbtal_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormEbtalChkpMain frm = new FormEbtalChkpMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnDastehChkp_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormDastehCheckMain frm = new FormDastehCheckMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnDastehChkpKind_Click(object sender, EventArgs e)
        {
        }

        private void btnAccountNo_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormAccountNoMain frm = new FormAccountNoMain(SoftwareType.DORSANEX, false);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkdPass_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPassChkdMain frm = new FormPassChkdMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkdToBank_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormTransChkdList frm = new FormTransChkdList(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkdPassInBank_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormPassChkdBankList frm = new FormPassChkdBankList(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnChkdFirst_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormFirstChkdList frm = new FormFirstChkdList();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Runs the screen whose number was typed; e.g. "402" calls btnChkdPass_Click with
        /// btnChkdPass, whose Tag "0047" then goes through hasAccess exactly as a mouse click
        /// would. A code without a case does nothing and shows no message.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {

            ToolStripButton btn = new ToolStripButton();
            // Walks the form's group boxes looking for a strip item whose Text contains the typed
            // code; the inner foreach casts every control inside a GroupBox to ToolStrip, so
            // adding any other control type to a group box makes this loop throw
            // InvalidCastException.
            foreach (Control ctr in this.Controls)
            {
                if (ctr is GroupBox)
                {
                    foreach (ToolStrip tstr in ctr.Controls)
                    {
                        for (int i = 0; i < (tstr.Items.Count - 1); i++)
                        {
                            // Matches by substring, so a typed "1" matches the first item whose
                            // Text holds a 1 anywhere, and the break leaves only the inner loop,
                            // so a later strip can replace btn.
                            if (tstr.Items[i].Text.Contains(txtMenuCode.Text))
                            {
                                btn = (ToolStripButton)tstr.Items[i];
                                break;
                            }
                        }
                    }
                }
            }

            // Cases follow the numbers at the start of the button texts; screens without a case,
            // such as 105 to 107, 205 to 209, 406 to 408 and 411, can be opened only by clicking.
            switch (txtMenuCode.Text)
            {
                case "101": btnCash_Click(btnCash, null); break;
                case "102": btnAccountNo_Click(btnAccountNo, null); break;
                case "103": btnDastehChkp_Click(btnDastehChkp, null); break;
                case "104": toolStripButton5_Click(toolStripButton5, null); break;

                case "201": btnDaryaft_Click(btnDaryaft, null); break;
                case "202": toolStripButton6_Click(toolStripButton6, null); break;
                case "203": btnPardakht_Click(btnPardakht, null); break;
                case "204": btnReportBank_Click(btnReportBank, null); break;

                case "301": btnChkpPass_Click(btnChkpPass, null); break;
                case "302": btnChkpEbtal_Click(btnChkpEbtal, null); break;
                case "303": btnTransCash_Click(btnTransCash, null); break;
                case "304": btnReportChkp_Click(btnReportChkp, null); break;

                case "401": toolStripButton10_Click(toolStripButton10, null); break;
                case "402": btnChkdPass_Click(btnChkdPass, null); break;
                case "403": btnChkdToBank_Click(btnChkdToBank, null); break;
                case "404": btnChkdPassInBank_Click(btnChkdPassInBank, null); break;
                case "405": btnVakhastChkd_Click(btnVakhastChkd, null); break;
                case "409": btnChkdFirst_Click(btnChkdFirst, null); break;
                case "410": btnReportChkd_Click(btnReportChkd, null); break;
            }
        }

        /// <summary>
        /// Char 13 is the carriage return sent by Enter. An empty box is ignored, and marking the
        /// key as handled stops the text box from processing the Enter itself.
        /// </summary>
        private void txtMenuCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(13))
            {
                if (txtMenuCode.Text != string.Empty)
                {
                    // btnRun_Click reads only txtMenuCode, so a null sender and null arguments are
                    // enough here.
                    btnRun_Click(null, null);
                    e.Handled = true;
                }
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// btnCash and btnTankhah both carry Tag "0189", so one access row grants or refuses both
        /// screens.
        /// </summary>
        private void btnCash_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCashMain frm = new FormCashMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReportBank_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnTransCash_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormBankToCashChkpMain frm = new FormBankToCashChkpMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReportChkp_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormChkpReport frm = new FormChkpReport(SoftwareType.DORSANEX, true);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReportChkd_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormChkdReport frm = new FormChkdReport(true);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormChequePrint frm = new FormChequePrint();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnNaghdinegi_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormLiquidity frm = new FormLiquidity();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnVakhastChkd_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormVakhastChkdMain frm = new FormVakhastChkdMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnVakhastFromCust_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormVakhastChkdCustomerMain frm = new FormVakhastChkdCustomerMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReturnToCust_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReturnChkdCustomerMain frm = new FormReturnChkdCustomerMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnReportChkdBySarresid_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReportChkdBySarDate frm = new FormReportChkdBySarDate();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Opens FormTankhahCostMain with UserLevel.Operator under Tag "0483"; the designer sets
        /// this button's Visible to false, so it cannot be clicked unless that changes.
        /// </summary>
        private void btnTankhahCost_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormTankhahCostMain frm = new FormTankhahCostMain(SoftwareType.DORSANEX,UserLevel.Operator, false);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnTankhah_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormTankhahMain frm = new FormTankhahMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Shares Tag "0034" with btnDaryaft, so a user allowed to open one receipt variant can
        /// open the other.
        /// </summary>
        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormDaryaftMain frm = new FormDaryaftMain(SoftwareType.Bargh);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormDaryaftReport frm = new FormDaryaftReport(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormTreasuryAutoMain frm = new FormTreasuryAutoMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormChkdOperation frm = new FormChkdOperation(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormReturnChkdFromCustomerMain frm = new FormReturnChkdFromCustomerMain(SoftwareType.DORSANEX);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormChequeReportInMonth frm = new FormChequeReportInMonth();
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                // UserLevel.Accounter and Tag "0741" are what set this apart from
                // btnTankhahCost_Click, which opens the same form type.
                FormTankhahCostMain frm = new FormTankhahCostMain(SoftwareType.DORSANEX, UserLevel.Accounter, false);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void btnKartkhan_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                // The card-reader screens use SoftwareType.Argess, while most other buttons on
                // this form pass DORSANEX.
                FormKartkhanMain frm = new FormKartkhanMain(SoftwareType.Argess, false);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton13_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                // Passes SoftwareType.Argess like btnKartkhan_Click, and toolStripButton14_Click
                // does the same for FormCreditPartyMain.
                FormTasvKartkhanMain frm = new FormTasvKartkhanMain(SoftwareType.Argess);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void toolStripButton14_Click(object sender, EventArgs e)
        {
            if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
            {
                FormCreditPartyMain frm = new FormCreditPartyMain(SoftwareType.Argess);
                ShowForm(frm);
            }
            else
            {
                FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Releases the designer component container when disposing managed resources, then lets
        /// the base form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region "Code Initialize"
        /// <summary>
        /// Builds four group boxes, each holding one vertical ToolStrip of screen buttons. It also
        /// builds a top ToolStrip of four header buttons that have no Click handlers, and places
        /// the menu-code box, run button and close button along the bottom. Each screen button's
        /// Click is wired to the handler with its own name, and btnTankhahCost and btnReportBank
        /// start hidden. Layout is suspended while controls are added, so it is computed once at
        /// the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnDaryaft = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPardakht = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTankhahCost = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton13 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnNaghdinegi = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.btnReportSandogh = new System.Windows.Forms.ToolStripButton();
            this.btnReportBank = new System.Windows.Forms.ToolStripButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnChkpPass = new System.Windows.Forms.ToolStripButton();
            this.btnChkpEbtal = new System.Windows.Forms.ToolStripButton();
            this.btnTransCash = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReportChkp = new System.Windows.Forms.ToolStripButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnChkdPass = new System.Windows.Forms.ToolStripButton();
            this.btnChkdToBank = new System.Windows.Forms.ToolStripButton();
            this.btnChkdPassInBank = new System.Windows.Forms.ToolStripButton();
            this.btnVakhastChkd = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.btnVakhastFromCust = new System.Windows.Forms.ToolStripButton();
            this.btnReturnToCust = new System.Windows.Forms.ToolStripButton();
            this.btnChkdFirst = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReportChkd = new System.Windows.Forms.ToolStripButton();
            this.btnReportChkdBySarresid = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.Button();
            this.txtMenuCode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.btnCash = new System.Windows.Forms.ToolStripButton();
            this.btnAccountNo = new System.Windows.Forms.ToolStripButton();
            this.btnDastehChkp = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTankhah = new System.Windows.Forms.ToolStripButton();
            this.btnKartkhan = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton14 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.toolStrip5.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip2
            // 
            this.toolStrip2.AutoSize = false;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton4,
            this.toolStripButton2,
            this.toolStripButton1,
            this.toolStripButton3});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip2.Size = new System.Drawing.Size(1004, 90);
            this.toolStrip2.TabIndex = 19;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.AutoSize = false;
            this.toolStripButton4.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton4.Image = global::ZalmeRia.Properties.Resources.categories;
            this.toolStripButton4.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton4.Text = "اطلاعات پایه";
            this.toolStripButton4.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AutoSize = false;
            this.toolStripButton2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton2.Image = global::ZalmeRia.Properties.Resources.Cash21;
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton2.Text = "دریافت و پرداخت";
            this.toolStripButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.AutoSize = false;
            this.toolStripButton1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton1.Image = global::ZalmeRia.Properties.Resources.addedit;
            this.toolStripButton1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton1.Text = "چکهای پرداختی";
            this.toolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.AutoSize = false;
            this.toolStripButton3.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton3.Image = global::ZalmeRia.Properties.Resources.generic;
            this.toolStripButton3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(240, 70);
            this.toolStripButton3.Text = "چکهای دریافتی";
            this.toolStripButton3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.toolStrip3);
            this.groupBox1.Location = new System.Drawing.Point(504, 93);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(256, 406);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ثبت عملیات دریافت و پرداخت";
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDaryaft,
            this.toolStripButton6,
            this.toolStripSeparator7,
            this.btnPardakht,
            this.toolStripSeparator5,
            this.btnTankhahCost,
            this.toolStripButton11,
            this.toolStripSeparator10,
            this.toolStripButton13,
            this.toolStripSeparator6,
            this.btnNaghdinegi,
            this.toolStripButton7,
            this.toolStripButton12,
            this.btnReportSandogh,
            this.btnReportBank});
            this.toolStrip3.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip3.Location = new System.Drawing.Point(3, 19);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip3.Size = new System.Drawing.Size(250, 332);
            this.toolStrip3.TabIndex = 4;
            // 
            // btnDaryaft
            // 
            this.btnDaryaft.AutoSize = false;
            this.btnDaryaft.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnDaryaft.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnDaryaft.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDaryaft.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnDaryaft.Name = "btnDaryaft";
            this.btnDaryaft.Size = new System.Drawing.Size(250, 30);
            this.btnDaryaft.Tag = "0034";
            this.btnDaryaft.Text = "(201) برگه دریافت وجه معمولی";
            this.btnDaryaft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDaryaft.Click += new System.EventHandler(this.btnDaryaft_Click);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.AutoSize = false;
            this.toolStripButton6.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton6.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.toolStripButton6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(250, 30);
            this.toolStripButton6.Tag = "0034";
            this.toolStripButton6.Text = "(202) برگه دریافت وجه سریع";
            this.toolStripButton6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton6.Click += new System.EventHandler(this.toolStripButton6_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(248, 6);
            // 
            // btnPardakht
            // 
            this.btnPardakht.AutoSize = false;
            this.btnPardakht.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnPardakht.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnPardakht.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPardakht.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnPardakht.Name = "btnPardakht";
            this.btnPardakht.Size = new System.Drawing.Size(250, 30);
            this.btnPardakht.Tag = "0035";
            this.btnPardakht.Text = "(203) برگه پرداخت وجه ";
            this.btnPardakht.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPardakht.Click += new System.EventHandler(this.btnPardakht_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(248, 6);
            // 
            // btnTankhahCost
            // 
            this.btnTankhahCost.AutoSize = false;
            this.btnTankhahCost.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTankhahCost.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnTankhahCost.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTankhahCost.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnTankhahCost.Name = "btnTankhahCost";
            this.btnTankhahCost.Size = new System.Drawing.Size(250, 30);
            this.btnTankhahCost.Tag = "0483";
            this.btnTankhahCost.Text = "(204) ثبت هزینه های تنخواه";
            this.btnTankhahCost.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTankhahCost.Visible = false;
            this.btnTankhahCost.Click += new System.EventHandler(this.btnTankhahCost_Click);
            // 
            // toolStripButton11
            // 
            this.toolStripButton11.AutoSize = false;
            this.toolStripButton11.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton11.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton11.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton11.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Size = new System.Drawing.Size(250, 30);
            this.toolStripButton11.Tag = "0741";
            this.toolStripButton11.Text = "(204) ثبت سندهای تنخواه";
            this.toolStripButton11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton11.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(248, 6);
            // 
            // toolStripButton13
            // 
            this.toolStripButton13.AutoSize = false;
            this.toolStripButton13.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton13.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton13.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton13.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton13.Name = "toolStripButton13";
            this.toolStripButton13.Size = new System.Drawing.Size(250, 30);
            this.toolStripButton13.Tag = "0887";
            this.toolStripButton13.Text = "(205) تسویه کارتخوان";
            this.toolStripButton13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton13.Click += new System.EventHandler(this.toolStripButton13_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(248, 6);
            // 
            // btnNaghdinegi
            // 
            this.btnNaghdinegi.AutoSize = false;
            this.btnNaghdinegi.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnNaghdinegi.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnNaghdinegi.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnNaghdinegi.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnNaghdinegi.Name = "btnNaghdinegi";
            this.btnNaghdinegi.Size = new System.Drawing.Size(250, 30);
            this.btnNaghdinegi.Tag = "0268";
            this.btnNaghdinegi.Text = "(206) گزارش نقدینگی";
            this.btnNaghdinegi.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnNaghdinegi.Click += new System.EventHandler(this.btnNaghdinegi_Click);
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.AutoSize = false;
            this.toolStripButton7.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton7.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.toolStripButton7.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton7.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Size = new System.Drawing.Size(250, 30);
            this.toolStripButton7.Tag = "0509";
            this.toolStripButton7.Text = "(207) گزارش دریافتها";
            this.toolStripButton7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripButton12
            // 
            this.toolStripButton12.AutoSize = false;
            this.toolStripButton12.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton12.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.toolStripButton12.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton12.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Size = new System.Drawing.Size(250, 30);
            this.toolStripButton12.Tag = "0560";
            this.toolStripButton12.Text = "(208) گزارش ماهانه چکهای دریافتی و پرداختی";
            this.toolStripButton12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton12.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // btnReportSandogh
            // 
            this.btnReportSandogh.AutoSize = false;
            this.btnReportSandogh.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReportSandogh.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReportSandogh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportSandogh.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReportSandogh.Name = "btnReportSandogh";
            this.btnReportSandogh.Size = new System.Drawing.Size(250, 30);
            this.btnReportSandogh.Tag = "0890";
            this.btnReportSandogh.Text = "(209) گزارش صندوق و بانک";
            this.btnReportSandogh.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportSandogh.Click += new System.EventHandler(this.btnReportSandogh_Click);
            // 
            // btnReportBank
            // 
            this.btnReportBank.AutoSize = false;
            this.btnReportBank.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReportBank.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReportBank.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportBank.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReportBank.Name = "btnReportBank";
            this.btnReportBank.Size = new System.Drawing.Size(250, 30);
            this.btnReportBank.Tag = "0037";
            this.btnReportBank.Text = "(206) گزارش حسابهای بانکی";
            this.btnReportBank.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportBank.Visible = false;
            this.btnReportBank.Click += new System.EventHandler(this.btnReportBank_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.toolStrip1);
            this.groupBox2.Location = new System.Drawing.Point(258, 93);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(240, 210);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "چکهای پرداختی";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnChkpPass,
            this.btnChkpEbtal,
            this.btnTransCash,
            this.toolStripSeparator8,
            this.toolStripButton9,
            this.toolStripSeparator1,
            this.btnReportChkp});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip1.Location = new System.Drawing.Point(3, 19);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip1.Size = new System.Drawing.Size(234, 188);
            this.toolStrip1.TabIndex = 4;
            // 
            // btnChkpPass
            // 
            this.btnChkpPass.AutoSize = false;
            this.btnChkpPass.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkpPass.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnChkpPass.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkpPass.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkpPass.Name = "btnChkpPass";
            this.btnChkpPass.Size = new System.Drawing.Size(230, 30);
            this.btnChkpPass.Tag = "0041";
            this.btnChkpPass.Text = "(301) وصول چکهای پرداختی";
            this.btnChkpPass.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkpPass.Click += new System.EventHandler(this.btnChkpPass_Click);
            // 
            // btnChkpEbtal
            // 
            this.btnChkpEbtal.AutoSize = false;
            this.btnChkpEbtal.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkpEbtal.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnChkpEbtal.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkpEbtal.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkpEbtal.Name = "btnChkpEbtal";
            this.btnChkpEbtal.Size = new System.Drawing.Size(230, 30);
            this.btnChkpEbtal.Tag = "0042";
            this.btnChkpEbtal.Text = "(302) ابطال چکهای پرداختی ";
            this.btnChkpEbtal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkpEbtal.Click += new System.EventHandler(this.btnChkpEbtal_Click);
            // 
            // btnTransCash
            // 
            this.btnTransCash.AutoSize = false;
            this.btnTransCash.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTransCash.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnTransCash.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransCash.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnTransCash.Name = "btnTransCash";
            this.btnTransCash.Size = new System.Drawing.Size(230, 30);
            this.btnTransCash.Tag = "0104";
            this.btnTransCash.Text = "(303) انتقال وجه از بانک به صندوق";
            this.btnTransCash.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransCash.Click += new System.EventHandler(this.btnTransCash_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.AutoSize = false;
            this.toolStripButton9.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton9.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.toolStripButton9.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton9.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton9.Tag = "0548";
            this.toolStripButton9.Text = "(304) انتقال وجوه";
            this.toolStripButton9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(232, 6);
            // 
            // btnReportChkp
            // 
            this.btnReportChkp.AutoSize = false;
            this.btnReportChkp.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReportChkp.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReportChkp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkp.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReportChkp.Name = "btnReportChkp";
            this.btnReportChkp.Size = new System.Drawing.Size(230, 30);
            this.btnReportChkp.Tag = "0105";
            this.btnReportChkp.Text = "(304) گزارش چکهای پرداختی";
            this.btnReportChkp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkp.Click += new System.EventHandler(this.btnReportChkp_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.toolStrip4);
            this.groupBox3.Location = new System.Drawing.Point(12, 93);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(240, 406);
            this.groupBox3.TabIndex = 23;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "چکهای دریافتی";
            // 
            // toolStrip4
            // 
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton10,
            this.toolStripSeparator9,
            this.btnChkdPass,
            this.btnChkdToBank,
            this.btnChkdPassInBank,
            this.btnVakhastChkd,
            this.toolStripButton8,
            this.btnVakhastFromCust,
            this.btnReturnToCust,
            this.btnChkdFirst,
            this.toolStripSeparator2,
            this.btnReportChkd,
            this.btnReportChkdBySarresid});
            this.toolStrip4.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip4.Location = new System.Drawing.Point(3, 19);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip4.Size = new System.Drawing.Size(234, 386);
            this.toolStrip4.TabIndex = 4;
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.AutoSize = false;
            this.toolStripButton10.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton10.Image = global::ZalmeRia.Properties.Resources.extensions_f2;
            this.toolStripButton10.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton10.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Size = new System.Drawing.Size(220, 30);
            this.toolStripButton10.Tag = "0553";
            this.toolStripButton10.Text = "(401) عملیات سریع چک دریافتی";
            this.toolStripButton10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(232, 6);
            // 
            // btnChkdPass
            // 
            this.btnChkdPass.AutoSize = false;
            this.btnChkdPass.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkdPass.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnChkdPass.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdPass.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkdPass.Name = "btnChkdPass";
            this.btnChkdPass.Size = new System.Drawing.Size(220, 30);
            this.btnChkdPass.Tag = "0047";
            this.btnChkdPass.Text = "(402) نقد کردن چک دریافتی";
            this.btnChkdPass.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdPass.Click += new System.EventHandler(this.btnChkdPass_Click);
            // 
            // btnChkdToBank
            // 
            this.btnChkdToBank.AutoSize = false;
            this.btnChkdToBank.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkdToBank.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnChkdToBank.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdToBank.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkdToBank.Name = "btnChkdToBank";
            this.btnChkdToBank.Size = new System.Drawing.Size(220, 30);
            this.btnChkdToBank.Tag = "0046";
            this.btnChkdToBank.Text = "(403) واگذاری چک به بانک ";
            this.btnChkdToBank.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdToBank.Click += new System.EventHandler(this.btnChkdToBank_Click);
            // 
            // btnChkdPassInBank
            // 
            this.btnChkdPassInBank.AutoSize = false;
            this.btnChkdPassInBank.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkdPassInBank.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnChkdPassInBank.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdPassInBank.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkdPassInBank.Name = "btnChkdPassInBank";
            this.btnChkdPassInBank.Size = new System.Drawing.Size(220, 30);
            this.btnChkdPassInBank.Tag = "0048";
            this.btnChkdPassInBank.Text = "(404) وصول چک در جریان";
            this.btnChkdPassInBank.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdPassInBank.Click += new System.EventHandler(this.btnChkdPassInBank_Click);
            // 
            // btnVakhastChkd
            // 
            this.btnVakhastChkd.AutoSize = false;
            this.btnVakhastChkd.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnVakhastChkd.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnVakhastChkd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnVakhastChkd.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnVakhastChkd.Name = "btnVakhastChkd";
            this.btnVakhastChkd.Size = new System.Drawing.Size(220, 30);
            this.btnVakhastChkd.Tag = "0269";
            this.btnVakhastChkd.Text = "(405) واخواست چک در جریان";
            this.btnVakhastChkd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnVakhastChkd.Click += new System.EventHandler(this.btnVakhastChkd_Click);
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.AutoSize = false;
            this.toolStripButton8.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton8.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton8.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton8.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Size = new System.Drawing.Size(220, 30);
            this.toolStripButton8.Tag = "0555";
            this.toolStripButton8.Text = "(406) عودت چک خرج شده";
            this.toolStripButton8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // btnVakhastFromCust
            // 
            this.btnVakhastFromCust.AutoSize = false;
            this.btnVakhastFromCust.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnVakhastFromCust.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnVakhastFromCust.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnVakhastFromCust.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnVakhastFromCust.Name = "btnVakhastFromCust";
            this.btnVakhastFromCust.Size = new System.Drawing.Size(220, 30);
            this.btnVakhastFromCust.Tag = "0270";
            this.btnVakhastFromCust.Text = "(407) واخواست چک خرج شده";
            this.btnVakhastFromCust.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnVakhastFromCust.Click += new System.EventHandler(this.btnVakhastFromCust_Click);
            // 
            // btnReturnToCust
            // 
            this.btnReturnToCust.AutoSize = false;
            this.btnReturnToCust.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReturnToCust.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReturnToCust.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReturnToCust.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReturnToCust.Name = "btnReturnToCust";
            this.btnReturnToCust.Size = new System.Drawing.Size(220, 30);
            this.btnReturnToCust.Tag = "0271";
            this.btnReturnToCust.Text = "(408) برگشت چک به مشتری";
            this.btnReturnToCust.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReturnToCust.Click += new System.EventHandler(this.btnReturnToCust_Click);
            // 
            // btnChkdFirst
            // 
            this.btnChkdFirst.AutoSize = false;
            this.btnChkdFirst.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnChkdFirst.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnChkdFirst.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdFirst.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnChkdFirst.Name = "btnChkdFirst";
            this.btnChkdFirst.Size = new System.Drawing.Size(220, 30);
            this.btnChkdFirst.Tag = "0049";
            this.btnChkdFirst.Text = "(409) چکهای دریافتی اول دوره";
            this.btnChkdFirst.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnChkdFirst.Click += new System.EventHandler(this.btnChkdFirst_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(232, 6);
            // 
            // btnReportChkd
            // 
            this.btnReportChkd.AutoSize = false;
            this.btnReportChkd.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReportChkd.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReportChkd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkd.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReportChkd.Name = "btnReportChkd";
            this.btnReportChkd.Size = new System.Drawing.Size(220, 30);
            this.btnReportChkd.Tag = "0050";
            this.btnReportChkd.Text = "(410) گزارش چکهای دریافتی ";
            this.btnReportChkd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkd.Click += new System.EventHandler(this.btnReportChkd_Click);
            // 
            // btnReportChkdBySarresid
            // 
            this.btnReportChkdBySarresid.AutoSize = false;
            this.btnReportChkdBySarresid.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReportChkdBySarresid.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnReportChkdBySarresid.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkdBySarresid.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReportChkdBySarresid.Name = "btnReportChkdBySarresid";
            this.btnReportChkdBySarresid.Size = new System.Drawing.Size(220, 30);
            this.btnReportChkdBySarresid.Tag = "0412";
            this.btnReportChkdBySarresid.Text = "(411) گزارش چکها به تفکیک سررسید";
            this.btnReportChkdBySarresid.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReportChkdBySarresid.Click += new System.EventHandler(this.btnReportChkdBySarresid_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(779, 557);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(61, 24);
            this.btnRun.TabIndex = 25;
            this.btnRun.Text = "اجرا";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // txtMenuCode
            // 
            this.txtMenuCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMenuCode.Location = new System.Drawing.Point(843, 557);
            this.txtMenuCode.MaxLength = 3;
            this.txtMenuCode.Name = "txtMenuCode";
            this.txtMenuCode.Size = new System.Drawing.Size(100, 23);
            this.txtMenuCode.TabIndex = 24;
            this.txtMenuCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtMenuCode_KeyPress);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(949, 560);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 16);
            this.label1.TabIndex = 26;
            this.label1.Text = "کد منو";
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonClose.Location = new System.Drawing.Point(12, 554);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(76, 29);
            this.buttonClose.TabIndex = 27;
            this.buttonClose.Text = "خروج";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.toolStrip5);
            this.groupBox4.Location = new System.Drawing.Point(766, 93);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(226, 406);
            this.groupBox4.TabIndex = 28;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "اطلاعات پایه";
            // 
            // toolStrip5
            // 
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCash,
            this.btnAccountNo,
            this.btnDastehChkp,
            this.toolStripSeparator3,
            this.toolStripButton5,
            this.toolStripSeparator4,
            this.btnTankhah,
            this.btnKartkhan,
            this.toolStripButton14});
            this.toolStrip5.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip5.Location = new System.Drawing.Point(3, 19);
            this.toolStrip5.Name = "toolStrip5";
            this.toolStrip5.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip5.Size = new System.Drawing.Size(220, 279);
            this.toolStrip5.TabIndex = 4;
            // 
            // btnCash
            // 
            this.btnCash.AutoSize = false;
            this.btnCash.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnCash.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnCash.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCash.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnCash.Name = "btnCash";
            this.btnCash.Size = new System.Drawing.Size(210, 30);
            this.btnCash.Tag = "0189";
            this.btnCash.Text = "(101) تعریف صندوق ";
            this.btnCash.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCash.Click += new System.EventHandler(this.btnCash_Click);
            // 
            // btnAccountNo
            // 
            this.btnAccountNo.AutoSize = false;
            this.btnAccountNo.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnAccountNo.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnAccountNo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAccountNo.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnAccountNo.Name = "btnAccountNo";
            this.btnAccountNo.Size = new System.Drawing.Size(210, 30);
            this.btnAccountNo.Tag = "0044";
            this.btnAccountNo.Text = "(102) حسابهای جاری ";
            this.btnAccountNo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAccountNo.Click += new System.EventHandler(this.btnAccountNo_Click);
            // 
            // btnDastehChkp
            // 
            this.btnDastehChkp.AutoSize = false;
            this.btnDastehChkp.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnDastehChkp.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnDastehChkp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDastehChkp.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnDastehChkp.Name = "btnDastehChkp";
            this.btnDastehChkp.Size = new System.Drawing.Size(210, 30);
            this.btnDastehChkp.Tag = "0043";
            this.btnDastehChkp.Text = "(103) تعریف دسته چک";
            this.btnDastehChkp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDastehChkp.Click += new System.EventHandler(this.btnDastehChkp_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(218, 6);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.AutoSize = false;
            this.toolStripButton5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton5.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton5.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Size = new System.Drawing.Size(210, 30);
            this.toolStripButton5.Tag = "0267";
            this.toolStripButton5.Text = "(104) تنظیمات چاپ چک";
            this.toolStripButton5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(218, 6);
            // 
            // btnTankhah
            // 
            this.btnTankhah.AutoSize = false;
            this.btnTankhah.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTankhah.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnTankhah.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTankhah.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnTankhah.Name = "btnTankhah";
            this.btnTankhah.Size = new System.Drawing.Size(210, 30);
            this.btnTankhah.Tag = "0189";
            this.btnTankhah.Text = "(105) تعریف تنخواه دار";
            this.btnTankhah.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTankhah.Click += new System.EventHandler(this.btnTankhah_Click);
            // 
            // btnKartkhan
            // 
            this.btnKartkhan.AutoSize = false;
            this.btnKartkhan.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnKartkhan.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.btnKartkhan.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKartkhan.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnKartkhan.Name = "btnKartkhan";
            this.btnKartkhan.Size = new System.Drawing.Size(210, 33);
            this.btnKartkhan.Tag = "0886";
            this.btnKartkhan.Text = "(106) تعریف کارتخوان";
            this.btnKartkhan.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKartkhan.Click += new System.EventHandler(this.btnKartkhan_Click);
            // 
            // toolStripButton14
            // 
            this.toolStripButton14.AutoSize = false;
            this.toolStripButton14.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton14.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.toolStripButton14.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton14.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton14.Name = "toolStripButton14";
            this.toolStripButton14.Size = new System.Drawing.Size(210, 33);
            this.toolStripButton14.Tag = "0768";
            this.toolStripButton14.Text = "(107) طرف حساب\u200Cهای اعتباری";
            this.toolStripButton14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton14.Click += new System.EventHandler(this.toolStripButton14_Click);
            // 
            // FormTreasury
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 595);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.txtMenuCode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormTreasury";
            this.Opacity = 1D;
            this.Text = "خزانه داری";
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
