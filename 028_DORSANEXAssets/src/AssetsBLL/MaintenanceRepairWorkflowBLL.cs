using System;
using System.Collections.Generic;
using DORSANEX.AssetsDAL;
using DORSANEX.AssetsModel;

namespace DORSANEX.AssetsBLL
{
    public class MaintenanceRepairWorkflowBLL
    {
        /// <summary>
        /// The company's repaired items that wait to be scrapped.
        /// </summary>
        public List<MaintenanceScrapOperationModel> SelectWaitingForScrap(Guid companyId)
        {
            return MaintenanceRepairWorkflowDAL.SelectWaitingForScrap(companyId);
        }

        /// <summary>
        /// Records the scrap of the item; false when it no longer waits for scrap.
        /// </summary>
        public bool Scrap(MaintenanceScrapOperationModel model, Guid userId)
        {
            return MaintenanceRepairWorkflowDAL.InsertScrap(model, userId);
        }
    }
}
