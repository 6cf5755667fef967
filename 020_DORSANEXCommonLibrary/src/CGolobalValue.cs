using System;

/// <summary>
/// Values of the signed-in session, set once at start.
/// </summary>
public static class CGolobalValue
{
    public static string CompName;
    public static string CustomerName;
    public static string User_Code;
    public static int User_ID;
    public static string SystemVersion;
    public static string ToolsID;
    public static string sqlconectionString;
    public static string sqlcatalog;
    public static string ConfigDataBase;
    public static int UserMenuStatus;
    public static Guid GCompanyID;

    /// <summary>
    /// The financial year; the same value as AHelper.FinancialYear.
    /// </summary>
    public static int year
    {
        get { return DORSANEX.CommonLibrary.AHelper.FinancialYear; }
        set { DORSANEX.CommonLibrary.AHelper.FinancialYear = value; }
    }

    /// <summary>
    /// The signed-in user's key; the same value as AHelper.GuCode.
    /// </summary>
    public static Guid GuCode
    {
        get { return DORSANEX.CommonLibrary.AHelper.GuCode; }
        set { DORSANEX.CommonLibrary.AHelper.GuCode = value; }
    }

    /// <summary>
    /// The hardware licence lock's answer for a menu code. This machine has no lock, so every code is refused.
    /// </summary>
    public static bool LockHasAccess(string menuCode)
    {
        return false;
    }
}
