using System;
using System.Collections.Generic;
using DORSANEX.AssetsDAL;
using DORSANEX.AssetsModel;

namespace DORSANEX.AssetsBLL
{
    public class MaintenanceRepairCaseBLL
    {
        /// <summary>
        /// Every repair case of the company.
        /// </summary>
        public List<MaintenanceRepairCaseListModel> SelectAll(Guid companyId)
        {
            return MaintenanceRepairCaseDAL.SelectAll(companyId);
        }

        /// <summary>
        /// One repaired item of one order; an empty model when there is none.
        /// </summary>
        public MaintenanceRepairCaseListModel Select(Guid orderId, Guid itemId)
        {
            return MaintenanceRepairCaseDAL.Select(orderId, itemId);
        }
    }
}
