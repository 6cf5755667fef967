using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// One account group, keyed by a Guid with a separate display code and name.
    /// </summary>
    public class ABCAccGroupModel
    {
        public ABCAccGroupModel()
        {

        }



        public Guid GAccGroupID { get; set; }//کد گروه حساب
        public string AccGroupCode { get; set; }//کد گروه حساب
        public string AccGroupName { get; set; }//نام گروه حساب
    }
}
