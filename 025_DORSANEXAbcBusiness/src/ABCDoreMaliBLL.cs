using System;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;

namespace DORSANEX.AbcBusiness
{
    /// <summary>
    /// Saves fiscal periods through ABCDoreMaliDAL.
    /// </summary>
    public class ABCDoreMaliBLL
    {
        public ABCDoreMaliBLL()
        {

        }

        /// <summary>
        /// Inserts the period and returns its new id.
        /// </summary>
        public Guid Insert(ABCDoreMaliModel item)
        {
            return ABCDoreMaliDAL.Insert(item);
        }

        public void Update(ABCDoreMaliModel item)
        {
            ABCDoreMaliDAL.Update(item);
        }
    }
}
