using System.Collections;
using System.Windows.Forms;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcWin
{
    /// <summary>
    /// Lists the project groups of the current fiscal period and opens FormABCProjectGroup to add,
    /// edit, delete or view one.
    /// </summary>
    public class FormABCProjectGroupList : FormABCList
    {
        public FormABCProjectGroupList()
        {
            this.Name = "FormABCProjectGroupList";
            this.Text = "گروه های پروژه";

            LoadData();
        }

        protected override IList SelectList()
        {
            return ABCProjectGroupDAL.SelectByGDoreMaliID(ABCDoreMaliDAL.SelectJariActive().GDoreMaliID);
        }

        protected override Form CreateDialog(FormMode formMode, object item)
        {
            return new FormABCProjectGroup(formMode, (ABCProjectGroupModel)item);
        }
    }
}
