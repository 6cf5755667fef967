using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// An allocation kind: a Guid key with a display code and name.
    /// </summary>
    public class ABCTashimKindModel
    {
        public ABCTashimKindModel()
        {

        }



        public Guid GTashimKindID { get; set; }//کد نوع تشیهم 

        public string TashimKindCode { get; set; }//کد نوع تشیهم 

        public string TashimKindName { get; set; }//نام تشیهم         
    }
}
