namespace DORSANEX.CommonLibrary
{
    /// <summary>
    /// The program variant a window runs for.
    /// </summary>
    public enum Aplus
    {
        All,
        Dorsanex,
        Inventory,
        Store
    }

    /// <summary>
    /// What an entry window was opened to do.
    /// </summary>
    public enum FormMode
    {
        Add,
        Insert,
        Update,
        Delete,
        View
    }

    /// <summary>
    /// The product line a treasury window opens for.
    /// </summary>
    public enum SoftwareType
    {
        DORSANEX,
        Bargh,
        Argess
    }

    /// <summary>
    /// The role a window is opened for.
    /// </summary>
    public enum UserLevel
    {
        Operator,
        Accounter
    }

    /// <summary>
    /// A button whose right a user's access text (aType) holds; the value is its place in that text.
    /// </summary>
    public enum UserButtonAccess
    {
        Add = 0
    }
}
