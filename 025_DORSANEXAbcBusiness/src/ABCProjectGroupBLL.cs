using System;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;

namespace DORSANEX.AbcBusiness
{
    /// <summary>
    /// Saves project groups through ABCProjectGroupDAL.
    /// </summary>
    public class ABCProjectGroupBLL
    {
        public ABCProjectGroupBLL()
        {

        }

        /// <summary>
        /// Inserts the group and returns its new id.
        /// </summary>
        public Guid Insert(ABCProjectGroupModel item)
        {
            return ABCProjectGroupDAL.Insert(item);
        }

        public void Update(ABCProjectGroupModel item)
        {
            ABCProjectGroupDAL.Update(item);
        }
    }
}
