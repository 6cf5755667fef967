namespace InventoryWin
{
    /// <summary>
    /// Which records an inventory report window lists.
    /// </summary>
    public enum FormMode
    {
        All
    }
}
