namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A data source for account kinds, keyed by an integer code.
    /// </summary>
    public class ABCDataResourceModel
    {
        public ABCDataResourceModel()
        {

        }


      
        public int DataResourceCode { get; set; }//کد منبع داده

     
    
        public string DataResourceTitle { get; set; }//عنوان منبع داده

        
    }
}
