namespace Inventory.Entity
{
    /// <summary>
    /// A costing error: ECode names the item and ECode1 the warehouse. Both empty means no error.
    /// </summary>
    public class ErrorEntity
    {
        public string ECode { get; set; }
        public string ECode1 { get; set; }
    }
}
