using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// One calculation step as listed for selection and run.
    /// </summary>
    public class ABCCalculateTashimCostModel
    {
        public Guid GCalculateTashimID { get; set; }//کد محاسبه تیچیم
        /// <summary>
        /// Whether the step is chosen in a list; it is not stored as part of the step.
        /// </summary>
        public bool CheckBox { get; set; }
        public int OrderNo { get; set; }//ترتیب نمایش
        public string CalculateTypeCode { get; set; }//کد مرحله محاسبه
        public string CalculateTypeTitle { get; set; }//عنوان مرحله محاسبه
        /// <summary>
        /// Free-text status shown for the step.
        /// </summary>
        public string Status { get; set; }
        public ABCCalculateTashimCostModel()
        {

        }
    }
}
