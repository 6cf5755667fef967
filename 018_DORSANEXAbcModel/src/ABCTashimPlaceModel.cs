namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A place of allocation, keyed by an integer code.
    /// </summary>
    public class ABCTashimPlaceModel
    {
        public ABCTashimPlaceModel()
        {

        }

        public int TashimPlaceCode { get; set; }//کد محل ترشیهم

        public string TashimPlaceTitle { get; set; }//عنوان محل تشیهم
    }
}
