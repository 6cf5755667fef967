using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A project group within one fiscal period.
    /// </summary>
    public class ABCProjectGroupModel
    {
        public ABCProjectGroupModel()
        {
            
        }


        public Guid GDoreMaliID { get; set; } //کد دوره  مالی

        public Guid ProjectGroupID { get; set; } //کد گروه پروژه

     
        public string ProjectGroupCode { get; set; } //کد گروه پروژه
       
        public string ProjectGroupName { get; set; } //نام گروه پروژه

        
    }
}
