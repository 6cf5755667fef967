namespace DORSANEX.AssetsModel
{
    /// <summary>
    /// Codes of MaintenanceRepairOrderItem.CurrentStatusCode that the scrap step reads and writes.
    /// </summary>
    public static class MaintenanceRepairStatus
    {
        /// <summary>The technical inspection decided the item is scrapped.</summary>
        public const int WaitingForScrap = 8;
        /// <summary>The scrap has been recorded; the item leaves the repair cycle.</summary>
        public const int Scrapped = 9;
    }
}
