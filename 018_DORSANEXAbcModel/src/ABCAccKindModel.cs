using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// An ABC account kind for a period, tied to a cost group and a data source by integer codes.
    /// </summary>
    public class ABCAccKindModel
    {
        public ABCAccKindModel()
        {

        }


        public Guid GDoreMaliID { get; set; }//کد دوره مالی.

     
        public Guid GAccKindID { set; get; }//کد نوع حساب ABC
            
        /// <summary>
        /// The code is a string here but an int in AccKindCode on ABCZaribSahmDahandeModel; any
        /// comparison between them needs a conversion.
        /// </summary>
        public string AccKindCode { set; get; }//کد نوع حساب
            
        public string AccKindName { set; get; }//نام نوع حساب
             

        /// <summary>
        /// Matches ABCCostKindCode on ABCCostKindModel.
        /// </summary>
        public int CostKindCode { set; get; }//کد گروه هزینه ABC

 
       
        public string CostKindTitle { set; get; }//عنوان گروه هزینه
       
        public int DataResourceCode { set; get; }//کد منبع داده

        public string DataResourceTitle { set; get; }//عنوان منبع داده


      
    }
}
