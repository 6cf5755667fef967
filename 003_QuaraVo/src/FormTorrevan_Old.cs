using System.Windows.Forms;

namespace QuaraVo
{
    public partial class FormTorrevan_Old : Dorsanex.Win.frmBase
    {
    }
}
