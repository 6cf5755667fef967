namespace InventoryWin
{
    /// <summary>
    /// The kind of stock document a receipt window opens for.
    /// </summary>
    public enum FactureType
    {
        Recieive
    }
}
