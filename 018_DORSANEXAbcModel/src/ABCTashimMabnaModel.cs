/*
 * Data record for an allocation basis: its ids, code, name, place and an executable flag.
 * ExecuteName is computed from ExecuteCode on every read, so callers set the code and read back a
 * fixed label.
 */
using System;

namespace DORSANEX.AbcModel
{
    public class ABCTashimMabnaModel
    {
        /// <summary>
        /// Backing field that the getter rewrites on each read.
        /// </summary>
        private string _ExecuteName;

        public ABCTashimMabnaModel()
        {

        }



        public Guid GTashimMabnaID { get; set; }//کد مبنای تشیهم

        public string TashimMabnaCode { get; set; }//کد مبنای   تشیهم

        public string TashimMabnaName { get; set; }//نام  مبنای تشیهم

        public int TashimPlaceCode { get; set; }//کد محل تشیهم
        public string TashimPlaceName { get; set; }//نام محل تشیهم

        public int ExecuteCode { get; set; }//کد قادر به انجام

        public bool Executable { get; set; }//وضعیت فعال/غیر فعال
       
      public string ExecuteName
        {
            get
            {
                // Reset first, so any ExecuteCode other than 1 to 4 (for example 0 or 5) yields an
                // empty string rather than a stale label.
                _ExecuteName = "";
                switch (ExecuteCode)
                {
                    
                    case 1:
                        _ExecuteName = "هزینه های مستقیم مرکز";
                        break;

                    case 2:
                        _ExecuteName = "مبلغ درخواستی مرکز از انبار";
                        break;

                    case 3:
                        _ExecuteName = "مساحت";
                        break;

                    case 4:
                        _ExecuteName = "تعداد پرسنل";
                        break;
                }
                return _ExecuteName;
            }

            // The stored value is replaced on the next read, because the getter always rebuilds it
            // from ExecuteCode.
            set
            {
                _ExecuteName = value;
            }
        }

    }
}
