using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A center group within one fiscal period.
    /// </summary>
    public class ABCCBGroupModel
    {
        public ABCCBGroupModel()
        {

        }

        public Guid GDoreMaliID { get; set; }//کد دوره مالی     
        public Guid GCBGroupID { get; set; }//کد گروه مرکز
        
        /// <summary>
        /// The display code of the group; GCBGroupID is the key.
        /// </summary>
        public string GCGroupCode { get; set; }//کد گروه مرکز
        public string CBGroupName { get; set; }//نام گروه مرکز


    }
}
