using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// The header of one allocation order, for one fiscal period and allocation place.
    /// </summary>
    public class ABCTashimOrderMasterModel
    {
        public ABCTashimOrderMasterModel()
        {

        }

      
        public Guid GTashimOrderMasterID { get; set; } //کد ترتیب تشیهم          
        public Guid GDoreMaliID { get; set; }//کد دوره
        
        public string DoreMaliName { get; set; } //نام دوره
        
        /// <summary>
        /// Copied from the fiscal period so the order can be listed without a join, and kept as
        /// strings like ABCDoreMaliModel.
        /// </summary>
        public string FromDate { get; set; }//از تاریخ

        public string ToDate { get; set; }//تا تاریخ

     
        public int TashimPlaceCode { get; set; } //کد محل تشیهم

        public string TashimPlaceTitle { get; set; } //محل تشیهم
       
        public bool IsActive { get; set; }//فعال/غیر فعال

        public bool IsJari { get; set; }//جاری
    }
}
