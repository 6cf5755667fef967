using System.Collections;
using System.Windows.Forms;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcWin
{
    /// <summary>
    /// Lists the fiscal periods and opens FormABCDoreMali to add, edit, delete or view one.
    /// </summary>
    public class FormABCDoreMaliList : FormABCList
    {
        public FormABCDoreMaliList()
        {
            this.Name = "FormABCDoreMaliList";
            this.Text = "دوره های مالی";

            LoadData();
        }

        protected override IList SelectList()
        {
            return ABCDoreMaliDAL.SelectAll();
        }

        protected override Form CreateDialog(FormMode formMode, object item)
        {
            return new FormABCDoreMali(formMode, (ABCDoreMaliModel)item);
        }
    }
}
