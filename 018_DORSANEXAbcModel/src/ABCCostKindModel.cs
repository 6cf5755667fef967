namespace DORSANEX.AbcModel
{
    /// <summary>
    /// An ABC cost group, keyed by its integer code.
    /// </summary>
    public class ABCCostKindModel
    {
        public ABCCostKindModel()
        {

        }

        public int ABCCostKindCode { set; get; }//کد گروه هزینه ABC

        public string ABCCostKindTitle { set; get; }//عنوان گروه هزینه



    }
}
