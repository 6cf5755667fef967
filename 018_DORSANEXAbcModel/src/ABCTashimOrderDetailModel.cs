using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// One step in the allocation order: which center or center group takes its turn at OrderNo.
    /// </summary>
    public class ABCTashimOrderDetailModel
    {
        public ABCTashimOrderDetailModel()
        {

        }


        public Guid GTashimOrderDetailID { get; set; }// کد ردیف تفصیل ترتیب تشیهم ABC

       
        public Guid GTashimOrderMasterID { get; set; }// کد ترتیب تشیهم ABC

       
        /// <summary>
        /// The position in the allocation sequence; order matters because allocating a center first
        /// changes the amounts the later centers receive.
        /// </summary>
        public int OrderNo { get; set; } //ترتیب تشیهم


      
        public Guid GcbID { set; get; }//کد مرکز

       
        public string cbName { set; get; }//نام مرکز

      
        /// <summary>
        /// Project kind as an integer; its values are set outside this model.
        /// </summary>
        public int CpKind { set; get; }//نوع پروژه


      
        public Guid GCBGroupID { set; get; } //کد گروه مرکز
       
        public string CBGroupName { set; get; } //نام گروه مرکز





    }
}
