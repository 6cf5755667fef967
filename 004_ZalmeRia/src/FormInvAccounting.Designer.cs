namespace ZalmeRia
{
    public class FormInvAccounting : frmBase
    {
        /// <summary>
        /// ⁄©ÿØ ÿØÿ≥ÿ™ÿ±ÿ≥€å ÿØ⁄©ŸÖŸá ⁄©Ÿá ⁄©ŸÑ€å⁄© ÿ¥ÿØŸá
        /// </summary>
        string BtnUserAccess = "00000000";
        System.Data.DataSet ds;
        System.Data.DataView dv;
        public FormInvAccounting(string mode)
        {
            InitializeComponent();
            if (mode != "real" && mode != "demo") return;

            string strSql = "Select TUA_GroupMenuAccess.mCode, TUA_GroupMenuAccess.aType, TUA_GroupMenuAccess.gCode From TUA_GroupMenuAccess Inner Join TUA_GroupUser ";
            strSql += "On TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode ";
            strSql += "Where TUA_GroupUser.uID = @uID";
            System.Data.SqlClient.SqlConnection myCnn = new System.Data.SqlClient.SqlConnection(CGolobalValue.sqlconectionString);
            System.Data.SqlClient.SqlDataAdapter myDta = new System.Data.SqlClient.SqlDataAdapter(strSql, myCnn);
            myDta.SelectCommand.Parameters.AddWithValue("@uID", CGolobalValue.User_Code);
            ds = new System.Data.DataSet();
            myDta.Fill(ds);
            dv = (System.Data.DataView)((System.Windows.Forms.CurrencyManager)BindingContext[ds, "Table"]).List;
        }

        bool hasAccess(string p)
        {
            dv.Sort = "mCode";
            int i = dv.Find(p);
            if (i != -1)
            {
                BtnUserAccess = dv[i]["atype"].ToString();
                return CGolobalValue.LockHasAccess(p);
            }
            else return false;
        }
        void ShowForm(System.Windows.Forms.Form childForm)
        {
            this.Refresh();
            MdiParent.Refresh();
            foreach (System.Windows.Forms.Form OurForm in MdiParent.MdiChildren)
            {
                if (OurForm.Name == childForm.Name)
                {
                    OurForm.Activate();
                    OurForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    return;
                }
            }
            childForm.MdiParent = MdiParent;

            childForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
            childForm.Show();
        }

        #region Event Handlers


        private void btnKala_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormKalaMain frm = new InventoryWin.FormKalaMain(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }


        private void btnAnbar_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormInvMain frm = new InventoryWin.FormInvMain(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void btnMororKala_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormMororeKalaha frm = new InventoryWin.FormMororeKalaha(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnMojodiReport_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormListMojodiNew frm = new InventoryWin.FormListMojodiNew(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnKardex_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormKartexKala frm = new InventoryWin.FormKartexKala(InventoryWin.FormMode.All);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderPointReport_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormKalaUnderOrderPoint frm = new InventoryWin.FormKalaUnderOrderPoint(CGolobalValue.year);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnFirstMojodi_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormInvKala frm = new InventoryWin.FormInvKala();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnInvReceive_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormRecieveStockMain frm = new InventoryWin.FormRecieveStockMain(false, DORSANEX.CommonLibrary.Aplus.Inventory, InventoryWin.FactureType.Recieive,false);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnInvLossUse_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormOrderStockMain frm = new InventoryWin.FormOrderStockMain(false, DORSANEX.CommonLibrary.Aplus.Inventory, 1);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnTransferKala_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormTransferMain frm = new InventoryWin.FormTransferMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnPrintCountSheet_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStoreWieldMain frm = new InventoryWin.FormStoreWieldMain();
                ShowForm(frm);
            }
            else
            {
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void btnStockBalancing_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStockInventoryBalancingMain frmStockComputingMain = new InventoryWin.FormStockInventoryBalancingMain(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frmStockComputingMain);
            }
            else
            {
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void EnterCount_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormRegisterComputationInformation frm = new InventoryWin.FormRegisterComputationInformation(DORSANEX.CommonLibrary.Aplus.Inventory);

                ShowForm(frm);
            }
            else
            {
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void btnTransferToNewYear_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormTransferToNewYear frm = new InventoryWin.FormTransferToNewYear();
                ShowForm(frm);
            }
            else
            {
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void btnReceivePrice_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormRecieveStockMain frm = new InventoryWin.FormRecieveStockMain(true, DORSANEX.CommonLibrary.Aplus.Inventory, InventoryWin.FactureType.Recieive,false);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderPrice_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderCoding_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormOrderStockMain frm = new InventoryWin.FormOrderStockMain(true, DORSANEX.CommonLibrary.Aplus.Inventory, 2);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnTransferPricing_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormAutoInvPricing frm = new InventoryWin.FormAutoInvPricing();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnGardeshMojodi_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormGardeshMojodi frm =new InventoryWin.FormGardeshMojodi();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnAttributes_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormAssignAttribute frmTabServiceMain = new InventoryWin.FormAssignAttribute(null);
                ShowForm(frmTabServiceMain);

            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnReciveKind2Detail_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormReciveKind2DetailID frm = new InventoryWin.FormReciveKind2DetailID(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderKind2Detail_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormOrderKind2DetailID frm = new InventoryWin.FormOrderKind2DetailID(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnKalaLength_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
			
			    InventoryWin.FormGroupKalaLenght frm = new InventoryWin.FormGroupKalaLenght();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void BtnRecieptStockItems_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStockReceiptReport frm = new InventoryWin.FormStockReceiptReport(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void BtnReciptStockByKala_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStockReceiptOrderByKalaReport frm = new InventoryWin.FormStockReceiptOrderByKalaReport(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void BtnOtherCostStock_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormOtherCostReport frm = new InventoryWin.FormOtherCostReport(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void BtnTaxReport_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormVATReport frm = new InventoryWin.FormVATReport(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderReport_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStockOrderReport frm = new InventoryWin.FormStockOrderReport(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnOrderReportByKala_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormStockOrderByKalaReport frm = new InventoryWin.FormStockOrderByKalaReport(InventoryWin.FormMode.All, DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void toolStripButton4_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormDefsOrderPoint frm = new InventoryWin.FormDefsOrderPoint(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void toolStripButton5_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormPrintCodingKala frm = new InventoryWin.FormPrintCodingKala(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }


        private void toolStripButton7_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormKalaBaMojodieManfi frm = new InventoryWin.FormKalaBaMojodieManfi(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void btnKalaGroup_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormGroupKalaMain frm = new InventoryWin.FormGroupKalaMain(DORSANEX.CommonLibrary.Aplus.Inventory);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }


        private void toolStripButton9_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormKalaStandardPriceMain frm = new InventoryWin.FormKalaStandardPriceMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton10_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormTransferKalaReport frm = new InventoryWin.FormTransferKalaReport(InventoryWin.FormMode.All);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton11_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormKalaAssemblyMain frm = new InventoryWin.FormKalaAssemblyMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void toolStripButton12_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormInvGroupMain frm = new InventoryWin.FormInvGroupMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void btnTaxVat_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormTaxVatMain frm = new InventoryWin.FormTaxVatMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton13_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormApproveOrderReport frm = new InventoryWin.FormApproveOrderReport();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton14_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormKalaRaked frm = new InventoryWin.FormKalaRaked();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton15_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormSaleGardeshMojodi frm = new InventoryWin.FormSaleGardeshMojodi();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton16_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
               DORSANEX.MunitionWin.FormBuyStatementMain frm = new DORSANEX.MunitionWin.FormBuyStatementMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton17_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                BuyAndSale.FormSaleFullReport frm = new BuyAndSale.FormSaleFullReport(DORSANEX.CommonLibrary.AHelper.SystemType, true);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton18_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                DORSANEX.MunitionWin.FormBuyContractMain frm = new DORSANEX.MunitionWin.FormBuyContractMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton19_Click(object sender, System.EventArgs e)
        {
            
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
				DORSANEX.MunitionWin.FormReportBuyContract frm = new DORSANEX.MunitionWin.FormReportBuyContract();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton20_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormOrderStockMain frm = new InventoryWin.FormOrderStockMain(true, DORSANEX.CommonLibrary.Aplus.Inventory, 4);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

        }

        private void toolStripButton25_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormVarietyMain frm = new InventoryWin.FormVarietyMain(false);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton24_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {

                InventoryWin.FormBrandMain frm = new InventoryWin.FormBrandMain(false);
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton21_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                BuyAndSale.FormTakmilQuantityMain frm = new BuyAndSale.FormTakmilQuantityMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private void toolStripButton22_Click(object sender, System.EventArgs e)
        {
            if (hasAccess(((System.Windows.Forms.ToolStripButton)sender).Tag.ToString()))
            {
                InventoryWin.FormBarcodePrintMain frm = new InventoryWin.FormBarcodePrintMain();
                ShowForm(frm);
            }
            else
                DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

         
     

        #endregion

        #region Dispose

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.ToolStrip toolStrip8;
        private System.Windows.Forms.ToolStripButton btnMororKala;
        private System.Windows.Forms.ToolStripButton btnMojodiReport;
        private System.Windows.Forms.ToolStripButton btnKardex;
        private System.Windows.Forms.ToolStripButton btnOrderPointReport;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private System.Windows.Forms.ToolStripButton btnReceivePrice;
        private System.Windows.Forms.ToolStripButton btnOrderCoding;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnTransferPricing;
        private System.Windows.Forms.ToolStripButton btnGardeshMojodi;
        private System.Windows.Forms.ToolStripButton btnOrderKind2Detail;
        private System.Windows.Forms.ToolStripButton btnReciveKind2Detail;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ToolStrip toolStrip6;
        private System.Windows.Forms.ToolStripButton btnInvReceive;
        private System.Windows.Forms.ToolStripButton btnInvHavaleh;
        private System.Windows.Forms.ToolStripButton btnTransferKala;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripButton btnPrintCountSheet;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton EnterCount;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton btnTransferToNewYear;
        private System.Windows.Forms.ToolStripButton btnStockBalancing;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton btnKala;
        private System.Windows.Forms.ToolStripButton btnAnbar;
        private System.Windows.Forms.ToolStripButton toolStripButton12;
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripButton toolStripButton10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripButton toolStripButton11;
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        private System.Windows.Forms.ToolStripButton BtnRecieptStockItems;
        private System.Windows.Forms.ToolStripButton BtnReciptStockByKala;
        private System.Windows.Forms.ToolStripButton BtnOtherCostStock;
        private System.Windows.Forms.ToolStripButton BtnTaxReport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnTaxVat;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnOrderReport;
        private System.Windows.Forms.ToolStripButton btnOrderReportByKala;
        private System.Windows.Forms.ToolStripButton btnKalaLength;
        private System.Windows.Forms.ToolStripButton toolStripButton15;
        private System.Windows.Forms.ToolStripButton toolStripButton16;
        private System.Windows.Forms.ToolStripButton toolStripButton17;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        private System.Windows.Forms.ToolStripButton toolStripButton13;
        private System.Windows.Forms.ToolStripButton toolStripButton14;
        private System.Windows.Forms.ToolStripButton toolStripButton18;
        private System.Windows.Forms.ToolStripButton toolStripButton19;
        private System.Windows.Forms.ToolStripButton btnKalaGroup;
        private System.Windows.Forms.ToolStripButton toolStripButton20;
        private System.Windows.Forms.ToolStripButton toolStripButton25;
        private System.Windows.Forms.ToolStripButton toolStripButton24;
        private System.Windows.Forms.ToolStripButton toolStripButton21;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripButton toolStripButton22;
        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInvAccounting));
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnKalaLength = new System.Windows.Forms.ToolStripButton();
            this.btnKalaGroup = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton25 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton24 = new System.Windows.Forms.ToolStripButton();
            this.btnKala = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.btnAnbar = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReciveKind2Detail = new System.Windows.Forms.ToolStripButton();
            this.btnOrderKind2Detail = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton18 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton21 = new System.Windows.Forms.ToolStripButton();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.toolStrip8 = new System.Windows.Forms.ToolStrip();
            this.btnMororKala = new System.Windows.Forms.ToolStripButton();
            this.btnGardeshMojodi = new System.Windows.Forms.ToolStripButton();
            this.btnMojodiReport = new System.Windows.Forms.ToolStripButton();
            this.btnKardex = new System.Windows.Forms.ToolStripButton();
            this.btnOrderPointReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.BtnRecieptStockItems = new System.Windows.Forms.ToolStripButton();
            this.BtnReciptStockByKala = new System.Windows.Forms.ToolStripButton();
            this.BtnOtherCostStock = new System.Windows.Forms.ToolStripButton();
            this.BtnTaxReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton19 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOrderReport = new System.Windows.Forms.ToolStripButton();
            this.btnOrderReportByKala = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton13 = new System.Windows.Forms.ToolStripButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.btnReceivePrice = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOrderCoding = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton20 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.btnTransferPricing = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTaxVat = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton17 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton14 = new System.Windows.Forms.ToolStripButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.toolStrip6 = new System.Windows.Forms.ToolStrip();
            this.btnInvReceive = new System.Windows.Forms.ToolStripButton();
            this.btnInvHavaleh = new System.Windows.Forms.ToolStripButton();
            this.btnTransferKala = new System.Windows.Forms.ToolStripButton();
            this.btnStockBalancing = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPrintCountSheet = new System.Windows.Forms.ToolStripButton();
            this.EnterCount = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTransferToNewYear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton16 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton22 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.toolStrip8.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.toolStrip4.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.toolStrip6.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip2
            // 
            this.toolStrip2.AutoSize = false;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton1,
            this.toolStripButton3,
            this.toolStripButton8});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip2.Size = new System.Drawing.Size(1004, 80);
            this.toolStrip2.TabIndex = 18;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AutoSize = false;
            this.toolStripButton2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton2.Image = global::ZalmeRia.Properties.Resources.categories;
            this.toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton2.Text = "اطلاعات پايه";
            this.toolStripButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.AutoSize = false;
            this.toolStripButton1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton1.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.toolStripButton1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton1.Text = "انبار و كالا";
            this.toolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.AutoSize = false;
            this.toolStripButton3.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton3.Image = global::ZalmeRia.Properties.Resources.addusers;
            this.toolStripButton3.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton3.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton3.Text = "حسابداری انبار";
            this.toolStripButton3.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.AutoSize = false;
            this.toolStripButton8.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton8.Image = global::ZalmeRia.Properties.Resources.Reports;
            this.toolStripButton8.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButton8.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Size = new System.Drawing.Size(245, 70);
            this.toolStripButton8.Text = "گزارشات انبار";
            this.toolStripButton8.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.toolStrip3);
            this.groupBox1.Location = new System.Drawing.Point(752, 82);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(240, 436);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "اطلاعات پايه";
            // 
            // toolStrip3
            // 
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnKalaLength,
            this.btnKalaGroup,
            this.toolStripButton25,
            this.toolStripButton24,
            this.btnKala,
            this.toolStripButton12,
            this.btnAnbar,
            this.toolStripButton4,
            this.toolStripSeparator5,
            this.btnReciveKind2Detail,
            this.btnOrderKind2Detail,
            this.toolStripSeparator10,
            this.toolStripButton5,
            this.toolStripButton18,
            this.toolStripButton21,
            this.toolStripButton22});
            this.toolStrip3.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip3.Location = new System.Drawing.Point(3, 19);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip3.Size = new System.Drawing.Size(234, 420);
            this.toolStrip3.TabIndex = 4;
            // 
            // btnKalaLength
            // 
            this.btnKalaLength.AutoSize = false;
            this.btnKalaLength.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnKalaLength.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnKalaLength.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKalaLength.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnKalaLength.Margin = new System.Windows.Forms.Padding(0);
            this.btnKalaLength.Name = "btnKalaLength";
            this.btnKalaLength.Size = new System.Drawing.Size(230, 27);
            this.btnKalaLength.Tag = "0272";
            this.btnKalaLength.Text = "(101) تنظیمات گروه کالا";
            this.btnKalaLength.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKalaLength.Click += new System.EventHandler(this.btnKalaLength_Click);
            // 
            // btnKalaGroup
            // 
            this.btnKalaGroup.AutoSize = false;
            this.btnKalaGroup.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnKalaGroup.Image = global::ZalmeRia.Properties.Resources.Bime;
            this.btnKalaGroup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKalaGroup.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnKalaGroup.Margin = new System.Windows.Forms.Padding(0);
            this.btnKalaGroup.Name = "btnKalaGroup";
            this.btnKalaGroup.Size = new System.Drawing.Size(230, 27);
            this.btnKalaGroup.Tag = "0190";
            this.btnKalaGroup.Text = "(102) تعريف گروه کالا";
            this.btnKalaGroup.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKalaGroup.Click += new System.EventHandler(this.btnKalaGroup_Click);
            // 
            // toolStripButton25
            // 
            this.toolStripButton25.AutoSize = false;
            this.toolStripButton25.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton25.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton25.Image")));
            this.toolStripButton25.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton25.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton25.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton25.Name = "toolStripButton25";
            this.toolStripButton25.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton25.Tag = "0825";
            this.toolStripButton25.Text = "(103) تعريف کد تنوع";
            this.toolStripButton25.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton25.ToolTipText = "(103) تعريف كالا در درخت  ";
            this.toolStripButton25.Click += new System.EventHandler(this.toolStripButton25_Click);
            // 
            // toolStripButton24
            // 
            this.toolStripButton24.AutoSize = false;
            this.toolStripButton24.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton24.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton24.Image")));
            this.toolStripButton24.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton24.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton24.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton24.Name = "toolStripButton24";
            this.toolStripButton24.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton24.Tag = "0826";
            this.toolStripButton24.Text = "(104) تعريف انواع برند";
            this.toolStripButton24.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton24.ToolTipText = "(103) تعريف كالا در درخت  ";
            this.toolStripButton24.Click += new System.EventHandler(this.toolStripButton24_Click);
            // 
            // btnKala
            // 
            this.btnKala.AutoSize = false;
            this.btnKala.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnKala.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnKala.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKala.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnKala.Margin = new System.Windows.Forms.Padding(0);
            this.btnKala.Name = "btnKala";
            this.btnKala.Size = new System.Drawing.Size(230, 27);
            this.btnKala.Tag = "0100";
            this.btnKala.Text = "(105) تعريف كالا   ";
            this.btnKala.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKala.ToolTipText = "(103) تعريف كالا در درخت  ";
            this.btnKala.Click += new System.EventHandler(this.btnKala_Click);
            // 
            // toolStripButton12
            // 
            this.toolStripButton12.AutoSize = false;
            this.toolStripButton12.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton12.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton12.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton12.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton12.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton12.Tag = "0507";
            this.toolStripButton12.Text = "(106) تعريف گروه انبار";
            this.toolStripButton12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton12.ToolTipText = "(104) تعريف انبارها";
            this.toolStripButton12.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // btnAnbar
            // 
            this.btnAnbar.AutoSize = false;
            this.btnAnbar.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnAnbar.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.btnAnbar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAnbar.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnAnbar.Margin = new System.Windows.Forms.Padding(0);
            this.btnAnbar.Name = "btnAnbar";
            this.btnAnbar.Size = new System.Drawing.Size(230, 27);
            this.btnAnbar.Tag = "0132";
            this.btnAnbar.Text = "(107) تعريف انبارها";
            this.btnAnbar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAnbar.ToolTipText = "(104) تعريف انبارها";
            this.btnAnbar.Click += new System.EventHandler(this.btnAnbar_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.AutoSize = false;
            this.toolStripButton4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton4.Image = global::ZalmeRia.Properties.Resources.Taghvim;
            this.toolStripButton4.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton4.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton4.Tag = "0273";
            this.toolStripButton4.Text = "(108) تعیین نقطه سفارش";
            this.toolStripButton4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton4.ToolTipText = "(104) تعريف انبارها";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(232, 6);
            // 
            // btnReciveKind2Detail
            // 
            this.btnReciveKind2Detail.AutoSize = false;
            this.btnReciveKind2Detail.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReciveKind2Detail.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnReciveKind2Detail.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReciveKind2Detail.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReciveKind2Detail.Margin = new System.Windows.Forms.Padding(0);
            this.btnReciveKind2Detail.Name = "btnReciveKind2Detail";
            this.btnReciveKind2Detail.Size = new System.Drawing.Size(230, 27);
            this.btnReciveKind2Detail.Tag = "0192";
            this.btnReciveKind2Detail.Text = "(109) تعیین حساب معین انواع رسید   ";
            this.btnReciveKind2Detail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReciveKind2Detail.ToolTipText = "(103) تعريف كالا در درخت  ";
            this.btnReciveKind2Detail.Click += new System.EventHandler(this.btnReciveKind2Detail_Click);
            // 
            // btnOrderKind2Detail
            // 
            this.btnOrderKind2Detail.AutoSize = false;
            this.btnOrderKind2Detail.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnOrderKind2Detail.Image = global::ZalmeRia.Properties.Resources.edit;
            this.btnOrderKind2Detail.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderKind2Detail.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnOrderKind2Detail.Margin = new System.Windows.Forms.Padding(0);
            this.btnOrderKind2Detail.Name = "btnOrderKind2Detail";
            this.btnOrderKind2Detail.Size = new System.Drawing.Size(230, 27);
            this.btnOrderKind2Detail.Tag = "0191";
            this.btnOrderKind2Detail.Text = "(110) تعیین حساب معین انواع حواله";
            this.btnOrderKind2Detail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderKind2Detail.ToolTipText = "(103) تعريف كالا در درخت  ";
            this.btnOrderKind2Detail.Click += new System.EventHandler(this.btnOrderKind2Detail_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.AutoSize = false;
            this.toolStripButton5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton5.Image = global::ZalmeRia.Properties.Resources.address_f2;
            this.toolStripButton5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton5.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton5.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton5.Tag = "0406";
            this.toolStripButton5.Text = "(111) چاپ کدینگ کالا";
            this.toolStripButton5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripButton18
            // 
            this.toolStripButton18.AutoSize = false;
            this.toolStripButton18.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton18.Image = global::ZalmeRia.Properties.Resources.addusers;
            this.toolStripButton18.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton18.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton18.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton18.Name = "toolStripButton18";
            this.toolStripButton18.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton18.Tag = "0796";
            this.toolStripButton18.Text = "(112) قرارداد خرید";
            this.toolStripButton18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton18.Click += new System.EventHandler(this.toolStripButton18_Click);
            // 
            // toolStripButton21
            // 
            this.toolStripButton21.AutoSize = false;
            this.toolStripButton21.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton21.Image = global::ZalmeRia.Properties.Resources.extensions_f2;
            this.toolStripButton21.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton21.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton21.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton21.Name = "toolStripButton21";
            this.toolStripButton21.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton21.Tag = "0599";
            this.toolStripButton21.Text = "(113) تعیین فرمول مقدار کالا";
            this.toolStripButton21.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton21.ToolTipText = "(104) تعريف انبارها";
            this.toolStripButton21.Click += new System.EventHandler(this.toolStripButton21_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this.toolStrip8);
            this.groupBox6.Location = new System.Drawing.Point(12, 82);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(240, 436);
            this.groupBox6.TabIndex = 22;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "گزارشات انبار";
            // 
            // toolStrip8
            // 
            this.toolStrip8.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnMororKala,
            this.btnGardeshMojodi,
            this.btnMojodiReport,
            this.btnKardex,
            this.btnOrderPointReport,
            this.toolStripSeparator6,
            this.BtnRecieptStockItems,
            this.BtnReciptStockByKala,
            this.BtnOtherCostStock,
            this.BtnTaxReport,
            this.toolStripButton19,
            this.toolStripSeparator4,
            this.btnOrderReport,
            this.btnOrderReportByKala,
            this.toolStripButton13});
            this.toolStrip8.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip8.Location = new System.Drawing.Point(3, 19);
            this.toolStrip8.Name = "toolStrip8";
            this.toolStrip8.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip8.Size = new System.Drawing.Size(234, 374);
            this.toolStrip8.TabIndex = 4;
            this.toolStrip8.Text = "toolStrip8";
            // 
            // btnMororKala
            // 
            this.btnMororKala.AutoSize = false;
            this.btnMororKala.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnMororKala.Image = global::ZalmeRia.Properties.Resources.extensions_f2;
            this.btnMororKala.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnMororKala.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMororKala.Margin = new System.Windows.Forms.Padding(1);
            this.btnMororKala.Name = "btnMororKala";
            this.btnMororKala.Size = new System.Drawing.Size(230, 25);
            this.btnMororKala.Tag = "0087";
            this.btnMororKala.Text = "(401) مرور كالاها";
            this.btnMororKala.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnMororKala.Click += new System.EventHandler(this.btnMororKala_Click);
            // 
            // btnGardeshMojodi
            // 
            this.btnGardeshMojodi.AutoSize = false;
            this.btnGardeshMojodi.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnGardeshMojodi.Image = global::ZalmeRia.Properties.Resources.Macros;
            this.btnGardeshMojodi.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnGardeshMojodi.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGardeshMojodi.Margin = new System.Windows.Forms.Padding(1);
            this.btnGardeshMojodi.Name = "btnGardeshMojodi";
            this.btnGardeshMojodi.Size = new System.Drawing.Size(230, 25);
            this.btnGardeshMojodi.Tag = "0108";
            this.btnGardeshMojodi.Text = "(402) صورت گردش موجودي";
            this.btnGardeshMojodi.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnGardeshMojodi.Click += new System.EventHandler(this.btnGardeshMojodi_Click);
            // 
            // btnMojodiReport
            // 
            this.btnMojodiReport.AutoSize = false;
            this.btnMojodiReport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnMojodiReport.Image = global::ZalmeRia.Properties.Resources.month_f2;
            this.btnMojodiReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnMojodiReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMojodiReport.Margin = new System.Windows.Forms.Padding(1);
            this.btnMojodiReport.Name = "btnMojodiReport";
            this.btnMojodiReport.Size = new System.Drawing.Size(230, 25);
            this.btnMojodiReport.Tag = "0135";
            this.btnMojodiReport.Text = "(403) گزارش موجودي كالا";
            this.btnMojodiReport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnMojodiReport.Click += new System.EventHandler(this.btnMojodiReport_Click);
            // 
            // btnKardex
            // 
            this.btnKardex.AutoSize = false;
            this.btnKardex.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnKardex.Image = global::ZalmeRia.Properties.Resources.Search;
            this.btnKardex.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKardex.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnKardex.Margin = new System.Windows.Forms.Padding(1);
            this.btnKardex.Name = "btnKardex";
            this.btnKardex.Size = new System.Drawing.Size(230, 25);
            this.btnKardex.Tag = "0136";
            this.btnKardex.Text = "(404) كاردكس كالا";
            this.btnKardex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnKardex.Click += new System.EventHandler(this.btnKardex_Click);
            // 
            // btnOrderPointReport
            // 
            this.btnOrderPointReport.AutoSize = false;
            this.btnOrderPointReport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnOrderPointReport.Image = global::ZalmeRia.Properties.Resources.Tarikhche;
            this.btnOrderPointReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderPointReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOrderPointReport.Margin = new System.Windows.Forms.Padding(1);
            this.btnOrderPointReport.Name = "btnOrderPointReport";
            this.btnOrderPointReport.Size = new System.Drawing.Size(230, 25);
            this.btnOrderPointReport.Tag = "0109";
            this.btnOrderPointReport.Text = "(405) گزارش نقطه سفارش كالا";
            this.btnOrderPointReport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderPointReport.Click += new System.EventHandler(this.btnOrderPointReport_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(232, 6);
            // 
            // BtnRecieptStockItems
            // 
            this.BtnRecieptStockItems.AutoSize = false;
            this.BtnRecieptStockItems.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.BtnRecieptStockItems.Image = ((System.Drawing.Image)(resources.GetObject("BtnRecieptStockItems.Image")));
            this.BtnRecieptStockItems.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnRecieptStockItems.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnRecieptStockItems.Margin = new System.Windows.Forms.Padding(1);
            this.BtnRecieptStockItems.Name = "BtnRecieptStockItems";
            this.BtnRecieptStockItems.Size = new System.Drawing.Size(230, 25);
            this.BtnRecieptStockItems.Tag = "0275";
            this.BtnRecieptStockItems.Text = "(406) گزارش ریز اقلام رسید انبار";
            this.BtnRecieptStockItems.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnRecieptStockItems.Click += new System.EventHandler(this.BtnRecieptStockItems_Click);
            // 
            // BtnReciptStockByKala
            // 
            this.BtnReciptStockByKala.AutoSize = false;
            this.BtnReciptStockByKala.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.BtnReciptStockByKala.Image = ((System.Drawing.Image)(resources.GetObject("BtnReciptStockByKala.Image")));
            this.BtnReciptStockByKala.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnReciptStockByKala.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnReciptStockByKala.Margin = new System.Windows.Forms.Padding(1);
            this.BtnReciptStockByKala.Name = "BtnReciptStockByKala";
            this.BtnReciptStockByKala.Size = new System.Drawing.Size(230, 25);
            this.BtnReciptStockByKala.Tag = "0276";
            this.BtnReciptStockByKala.Text = "(407) گزارش رسید انبار بر اساس کالا";
            this.BtnReciptStockByKala.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnReciptStockByKala.Click += new System.EventHandler(this.BtnReciptStockByKala_Click);
            // 
            // BtnOtherCostStock
            // 
            this.BtnOtherCostStock.AutoSize = false;
            this.BtnOtherCostStock.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.BtnOtherCostStock.Image = ((System.Drawing.Image)(resources.GetObject("BtnOtherCostStock.Image")));
            this.BtnOtherCostStock.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnOtherCostStock.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnOtherCostStock.Margin = new System.Windows.Forms.Padding(1);
            this.BtnOtherCostStock.Name = "BtnOtherCostStock";
            this.BtnOtherCostStock.Size = new System.Drawing.Size(230, 25);
            this.BtnOtherCostStock.Tag = "0277";
            this.BtnOtherCostStock.Text = "(408) گزارش سایر هزینه ها";
            this.BtnOtherCostStock.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnOtherCostStock.Click += new System.EventHandler(this.BtnOtherCostStock_Click);
            // 
            // BtnTaxReport
            // 
            this.BtnTaxReport.AutoSize = false;
            this.BtnTaxReport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.BtnTaxReport.Image = ((System.Drawing.Image)(resources.GetObject("BtnTaxReport.Image")));
            this.BtnTaxReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnTaxReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.BtnTaxReport.Margin = new System.Windows.Forms.Padding(1);
            this.BtnTaxReport.Name = "BtnTaxReport";
            this.BtnTaxReport.Size = new System.Drawing.Size(230, 25);
            this.BtnTaxReport.Tag = "0278";
            this.BtnTaxReport.Text = "(409) گزارش VAT";
            this.BtnTaxReport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.BtnTaxReport.Click += new System.EventHandler(this.BtnTaxReport_Click);
            // 
            // toolStripButton19
            // 
            this.toolStripButton19.AutoSize = false;
            this.toolStripButton19.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton19.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton19.Image")));
            this.toolStripButton19.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton19.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton19.Margin = new System.Windows.Forms.Padding(1);
            this.toolStripButton19.Name = "toolStripButton19";
            this.toolStripButton19.Size = new System.Drawing.Size(230, 25);
            this.toolStripButton19.Tag = "0800";
            this.toolStripButton19.Text = "(410) گزارش قراردادهای خرید";
            this.toolStripButton19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton19.Click += new System.EventHandler(this.toolStripButton19_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(232, 6);
            // 
            // btnOrderReport
            // 
            this.btnOrderReport.AutoSize = false;
            this.btnOrderReport.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnOrderReport.Image = ((System.Drawing.Image)(resources.GetObject("btnOrderReport.Image")));
            this.btnOrderReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOrderReport.Margin = new System.Windows.Forms.Padding(1);
            this.btnOrderReport.Name = "btnOrderReport";
            this.btnOrderReport.Size = new System.Drawing.Size(230, 25);
            this.btnOrderReport.Tag = "0406";
            this.btnOrderReport.Text = "(411) گزارش ریز اقلام حواله انبار";
            this.btnOrderReport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderReport.Click += new System.EventHandler(this.btnOrderReport_Click);
            // 
            // btnOrderReportByKala
            // 
            this.btnOrderReportByKala.AutoSize = false;
            this.btnOrderReportByKala.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnOrderReportByKala.Image = ((System.Drawing.Image)(resources.GetObject("btnOrderReportByKala.Image")));
            this.btnOrderReportByKala.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderReportByKala.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOrderReportByKala.Margin = new System.Windows.Forms.Padding(1);
            this.btnOrderReportByKala.Name = "btnOrderReportByKala";
            this.btnOrderReportByKala.Size = new System.Drawing.Size(230, 25);
            this.btnOrderReportByKala.Tag = "0407";
            this.btnOrderReportByKala.Text = "(412) گزارش حواله انبار بر اساس کالا";
            this.btnOrderReportByKala.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderReportByKala.Click += new System.EventHandler(this.btnOrderReportByKala_Click);
            // 
            // toolStripButton13
            // 
            this.toolStripButton13.AutoSize = false;
            this.toolStripButton13.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton13.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton13.Image")));
            this.toolStripButton13.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton13.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton13.Margin = new System.Windows.Forms.Padding(1);
            this.toolStripButton13.Name = "toolStripButton13";
            this.toolStripButton13.Size = new System.Drawing.Size(230, 25);
            this.toolStripButton13.Tag = "0539";
            this.toolStripButton13.Text = "(413) گزارش حواله های خارج شده";
            this.toolStripButton13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton13.Click += new System.EventHandler(this.toolStripButton13_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.toolStrip4);
            this.groupBox3.Location = new System.Drawing.Point(258, 82);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(240, 436);
            this.groupBox3.TabIndex = 24;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "حسابداري انبار";
            // 
            // toolStrip4
            // 
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnReceivePrice,
            this.toolStripSeparator2,
            this.btnOrderCoding,
            this.toolStripButton20,
            this.toolStripSeparator3,
            this.toolStripButton9,
            this.btnTransferPricing,
            this.toolStripSeparator1,
            this.toolStripButton10,
            this.toolStripSeparator11,
            this.btnTaxVat,
            this.toolStripSeparator13,
            this.toolStripButton15,
            this.toolStripButton17,
            this.toolStripButton7,
            this.toolStripButton14});
            this.toolStrip4.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip4.Location = new System.Drawing.Point(3, 19);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip4.Size = new System.Drawing.Size(234, 398);
            this.toolStrip4.TabIndex = 4;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // btnReceivePrice
            // 
            this.btnReceivePrice.AutoSize = false;
            this.btnReceivePrice.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnReceivePrice.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.btnReceivePrice.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReceivePrice.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnReceivePrice.Name = "btnReceivePrice";
            this.btnReceivePrice.Size = new System.Drawing.Size(230, 30);
            this.btnReceivePrice.Tag = "0195";
            this.btnReceivePrice.Text = "(301) قيمت گذاري رسيد انبار";
            this.btnReceivePrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReceivePrice.Click += new System.EventHandler(this.btnReceivePrice_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(232, 6);
            // 
            // btnOrderCoding
            // 
            this.btnOrderCoding.AutoSize = false;
            this.btnOrderCoding.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnOrderCoding.Image = global::ZalmeRia.Properties.Resources.config;
            this.btnOrderCoding.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderCoding.ImageTransparentColor = System.Drawing.Color.White;
            this.btnOrderCoding.Name = "btnOrderCoding";
            this.btnOrderCoding.Size = new System.Drawing.Size(230, 30);
            this.btnOrderCoding.Tag = "0197";
            this.btnOrderCoding.Text = "(302) عامل گذاري حواله انبار";
            this.btnOrderCoding.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOrderCoding.Click += new System.EventHandler(this.btnOrderCoding_Click);
            // 
            // toolStripButton20
            // 
            this.toolStripButton20.AutoSize = false;
            this.toolStripButton20.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton20.Image = global::ZalmeRia.Properties.Resources.config;
            this.toolStripButton20.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton20.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButton20.Name = "toolStripButton20";
            this.toolStripButton20.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton20.Tag = "0197";
            this.toolStripButton20.Text = "(303) برگشت از خرید";
            this.toolStripButton20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton20.Click += new System.EventHandler(this.toolStripButton20_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.AutoSize = false;
            this.toolStripButton9.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton9.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.toolStripButton9.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton9.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton9.Tag = "0465";
            this.toolStripButton9.Text = "(304) تعیین قیمت استاندارد کالا";
            this.toolStripButton9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // btnTransferPricing
            // 
            this.btnTransferPricing.AutoSize = false;
            this.btnTransferPricing.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTransferPricing.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.btnTransferPricing.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferPricing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTransferPricing.Name = "btnTransferPricing";
            this.btnTransferPricing.Size = new System.Drawing.Size(230, 30);
            this.btnTransferPricing.Tag = "0200";
            this.btnTransferPricing.Text = "(305) قيمت گذاري کاردکس";
            this.btnTransferPricing.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferPricing.Click += new System.EventHandler(this.btnTransferPricing_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.AutoSize = false;
            this.toolStripButton10.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton10.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.toolStripButton10.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton10.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton10.Tag = "0607";
            this.toolStripButton10.Text = "(306) گزارش انتقال بین انبارها";
            this.toolStripButton10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(232, 6);
            // 
            // btnTaxVat
            // 
            this.btnTaxVat.AutoSize = false;
            this.btnTaxVat.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTaxVat.Image = global::ZalmeRia.Properties.Resources.Cash2;
            this.btnTaxVat.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTaxVat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTaxVat.Name = "btnTaxVat";
            this.btnTaxVat.Size = new System.Drawing.Size(230, 30);
            this.btnTaxVat.Tag = "0538";
            this.btnTaxVat.Text = "(307) تعیین نرخ عوارض و مالیات";
            this.btnTaxVat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTaxVat.Click += new System.EventHandler(this.btnTaxVat_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton15
            // 
            this.toolStripButton15.AutoSize = false;
            this.toolStripButton15.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton15.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton15.Image")));
            this.toolStripButton15.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton15.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton15.Tag = "0608";
            this.toolStripButton15.Text = "(308) گزارش گردش کالای فروش رفته";
            this.toolStripButton15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton15.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // toolStripButton17
            // 
            this.toolStripButton17.AutoSize = false;
            this.toolStripButton17.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton17.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton17.Image")));
            this.toolStripButton17.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton17.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton17.Name = "toolStripButton17";
            this.toolStripButton17.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton17.Tag = "0663";
            this.toolStripButton17.Text = "(309) گزارش جامع انبار";
            this.toolStripButton17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton17.Click += new System.EventHandler(this.toolStripButton17_Click);
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.AutoSize = false;
            this.toolStripButton7.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton7.Image = global::ZalmeRia.Properties.Resources.edit;
            this.toolStripButton7.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton7.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton7.Tag = "0407";
            this.toolStripButton7.Text = "(310) گزارش کالاهای باموجودی منفی";
            this.toolStripButton7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripButton14
            // 
            this.toolStripButton14.AutoSize = false;
            this.toolStripButton14.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton14.Image = global::ZalmeRia.Properties.Resources.edit;
            this.toolStripButton14.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton14.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton14.Name = "toolStripButton14";
            this.toolStripButton14.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton14.Tag = "0540";
            this.toolStripButton14.Text = "(311) گزارش کالاهای راکد";
            this.toolStripButton14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton14.Click += new System.EventHandler(this.toolStripButton14_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.toolStrip6);
            this.groupBox4.Location = new System.Drawing.Point(504, 82);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(240, 436);
            this.groupBox4.TabIndex = 28;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "عملیات انبار";
            // 
            // toolStrip6
            // 
            this.toolStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnInvReceive,
            this.btnInvHavaleh,
            this.btnTransferKala,
            this.btnStockBalancing,
            this.toolStripSeparator7,
            this.toolStripButton6,
            this.toolStripSeparator8,
            this.btnPrintCountSheet,
            this.EnterCount,
            this.toolStripSeparator9,
            this.btnTransferToNewYear,
            this.toolStripSeparator12,
            this.toolStripButton11,
            this.toolStripButton16});
            this.toolStrip6.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this.toolStrip6.Location = new System.Drawing.Point(3, 19);
            this.toolStrip6.Name = "toolStrip6";
            this.toolStrip6.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip6.Size = new System.Drawing.Size(234, 365);
            this.toolStrip6.TabIndex = 4;
            this.toolStrip6.Text = "toolStrip6";
            // 
            // btnInvReceive
            // 
            this.btnInvReceive.AutoSize = false;
            this.btnInvReceive.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnInvReceive.Image = global::ZalmeRia.Properties.Resources.downloads_f2;
            this.btnInvReceive.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInvReceive.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnInvReceive.Name = "btnInvReceive";
            this.btnInvReceive.Size = new System.Drawing.Size(230, 30);
            this.btnInvReceive.Tag = "0193";
            this.btnInvReceive.Text = "(201) رسيد انبار";
            this.btnInvReceive.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInvReceive.Click += new System.EventHandler(this.btnInvReceive_Click);
            // 
            // btnInvHavaleh
            // 
            this.btnInvHavaleh.AutoSize = false;
            this.btnInvHavaleh.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnInvHavaleh.Image = global::ZalmeRia.Properties.Resources.generic;
            this.btnInvHavaleh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInvHavaleh.ImageTransparentColor = System.Drawing.Color.Black;
            this.btnInvHavaleh.Name = "btnInvHavaleh";
            this.btnInvHavaleh.Size = new System.Drawing.Size(230, 30);
            this.btnInvHavaleh.Tag = "0194";
            this.btnInvHavaleh.Text = "(202) حواله انبار";
            this.btnInvHavaleh.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInvHavaleh.Click += new System.EventHandler(this.btnInvLossUse_Click);
            // 
            // btnTransferKala
            // 
            this.btnTransferKala.AutoSize = false;
            this.btnTransferKala.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTransferKala.Image = global::ZalmeRia.Properties.Resources.Macros;
            this.btnTransferKala.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferKala.ImageTransparentColor = System.Drawing.Color.White;
            this.btnTransferKala.Name = "btnTransferKala";
            this.btnTransferKala.Size = new System.Drawing.Size(230, 30);
            this.btnTransferKala.Tag = "0074";
            this.btnTransferKala.Text = "(203) انتقال كالا بين انبارها";
            this.btnTransferKala.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferKala.Click += new System.EventHandler(this.btnTransferKala_Click);
            // 
            // btnStockBalancing
            // 
            this.btnStockBalancing.AutoSize = false;
            this.btnStockBalancing.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnStockBalancing.Image = global::ZalmeRia.Properties.Resources.Macros;
            this.btnStockBalancing.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStockBalancing.ImageTransparentColor = System.Drawing.Color.White;
            this.btnStockBalancing.Name = "btnStockBalancing";
            this.btnStockBalancing.Size = new System.Drawing.Size(230, 30);
            this.btnStockBalancing.Tag = "0274";
            this.btnStockBalancing.Text = "(204) تعدیل موجودی انبار";
            this.btnStockBalancing.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStockBalancing.Click += new System.EventHandler(this.btnStockBalancing_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.AutoSize = false;
            this.toolStripButton6.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton6.Image = global::ZalmeRia.Properties.Resources.categories;
            this.toolStripButton6.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton6.ImageTransparentColor = System.Drawing.Color.White;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton6.Tag = "0133";
            this.toolStripButton6.Text = "(205) موجودي اول دوره كالا";
            this.toolStripButton6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton6.Click += new System.EventHandler(this.btnFirstMojodi_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(232, 6);
            // 
            // btnPrintCountSheet
            // 
            this.btnPrintCountSheet.AutoSize = false;
            this.btnPrintCountSheet.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnPrintCountSheet.Image = global::ZalmeRia.Properties.Resources.print;
            this.btnPrintCountSheet.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrintCountSheet.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPrintCountSheet.Name = "btnPrintCountSheet";
            this.btnPrintCountSheet.Size = new System.Drawing.Size(230, 30);
            this.btnPrintCountSheet.Tag = "0078";
            this.btnPrintCountSheet.Text = "(206)  برگه شمارش";
            this.btnPrintCountSheet.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPrintCountSheet.Click += new System.EventHandler(this.btnPrintCountSheet_Click);
            // 
            // EnterCount
            // 
            this.EnterCount.AutoSize = false;
            this.EnterCount.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.EnterCount.Image = global::ZalmeRia.Properties.Resources.Tarikhche;
            this.EnterCount.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.EnterCount.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.EnterCount.Name = "EnterCount";
            this.EnterCount.Size = new System.Drawing.Size(230, 30);
            this.EnterCount.Tag = "0081";
            this.EnterCount.Text = "(207) ورود شمارش انبارگرداني";
            this.EnterCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.EnterCount.Click += new System.EventHandler(this.EnterCount_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(232, 6);
            // 
            // btnTransferToNewYear
            // 
            this.btnTransferToNewYear.AutoSize = false;
            this.btnTransferToNewYear.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.btnTransferToNewYear.Image = global::ZalmeRia.Properties.Resources.systeminfo;
            this.btnTransferToNewYear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferToNewYear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTransferToNewYear.Name = "btnTransferToNewYear";
            this.btnTransferToNewYear.Size = new System.Drawing.Size(230, 30);
            this.btnTransferToNewYear.Tag = "0383";
            this.btnTransferToNewYear.Text = "(208) انتقال موجودی به سال بعد";
            this.btnTransferToNewYear.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTransferToNewYear.Click += new System.EventHandler(this.btnTransferToNewYear_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(232, 6);
            // 
            // toolStripButton11
            // 
            this.toolStripButton11.AutoSize = false;
            this.toolStripButton11.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton11.Image = global::ZalmeRia.Properties.Resources.config;
            this.toolStripButton11.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton11.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton11.Tag = "0477";
            this.toolStripButton11.Text = "(209) مونتاژ و برش";
            this.toolStripButton11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton11.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // toolStripButton16
            // 
            this.toolStripButton16.AutoSize = false;
            this.toolStripButton16.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton16.Image = global::ZalmeRia.Properties.Resources.generic;
            this.toolStripButton16.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton16.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton16.Name = "toolStripButton16";
            this.toolStripButton16.Size = new System.Drawing.Size(230, 30);
            this.toolStripButton16.Tag = "0300";
            this.toolStripButton16.Text = "(210) بخشنامه های خرید";
            this.toolStripButton16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton16.Click += new System.EventHandler(this.toolStripButton16_Click);
            // 
            // toolStripButton22
            // 
            this.toolStripButton22.AutoSize = false;
            this.toolStripButton22.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(178)));
            this.toolStripButton22.Image = global::ZalmeRia.Properties.Resources.extensions_f2;
            this.toolStripButton22.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton22.ImageTransparentColor = System.Drawing.Color.Black;
            this.toolStripButton22.Margin = new System.Windows.Forms.Padding(0);
            this.toolStripButton22.Name = "toolStripButton22";
            this.toolStripButton22.Size = new System.Drawing.Size(230, 27);
            this.toolStripButton22.Tag = "0472";
            this.toolStripButton22.Text = "(114) چاپ بارکد";
            this.toolStripButton22.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripButton22.ToolTipText = "(104) تعريف انبارها";
            this.toolStripButton22.Click += new System.EventHandler(this.toolStripButton22_Click);
            // 
            // FormInvAccounting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1004, 530);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox6);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormInvAccounting";
            this.Opacity = 1D;
            this.Text = "حسابداری انبار";
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.toolStrip8.ResumeLayout(false);
            this.toolStrip8.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.toolStrip6.ResumeLayout(false);
            this.toolStrip6.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
