using System;

namespace Inventory.Entity
{
    /// <summary>
    /// Completion detail row (TakmilDetail) hung off a document or one of its lines by GOperID.
    /// </summary>
    public class TakmilDetailModel
    {
        public Guid GOperID { get; set; }
    }
}
