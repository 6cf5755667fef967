using System;
using DORSANEX.AssetsDAL;
using DORSANEX.AssetsModel;

namespace DORSANEX.AssetsBLL
{
    public class MaintenanceRepairOrderBLL
    {
        /// <summary>
        /// The initial request of a repair order; an empty model when there is none.
        /// </summary>
        public MaintenanceRepairOrderModel Select(Guid orderId)
        {
            return MaintenanceRepairOrderDAL.Select(orderId);
        }
    }
}
