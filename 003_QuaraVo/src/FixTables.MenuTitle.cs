using System.Data.SqlClient;

namespace QuaraVo
{
    public partial class FixTables
    {
        /// <summary>
        /// The language keys of TUA_MenuTitle; Create_MenuTitle seeds the Persian rows from
        /// TUA_Menu.mTitle.
        /// </summary>
        const string PersianLanguageID = "11111111-1111-1111-1111-111111111111";
        const string EnglishLanguageID = "22222222-2222-2222-2222-222222222222";

        /// <summary>
        /// Brings the Persian title rows to the menu tree just written: titles of removed menus go,
        /// every menu gets its Persian row and each row takes the menu's current title.
        /// </summary>
        private void PersianMenu()
        {
            string query = @"DELETE FROM TUA_MenuTitle WHERE MCode NOT IN (SELECT mCode FROM TUA_Menu)";
            ExecuteMenu(query);

            query = @"UPDATE mt SET Title2 = m.mTitle
FROM TUA_MenuTitle AS mt INNER JOIN TUA_Menu AS m ON m.mCode = mt.MCode
WHERE mt.GLanguageID = @GLanguageID

INSERT INTO [dbo].[TUA_MenuTitle] ([GLanguageID], [mCode], [Title2])
SELECT @GLanguageID, m.mCode, m.mTitle FROM TUA_Menu AS m
WHERE NOT EXISTS (SELECT TOP 1 1 FROM TUA_MenuTitle WHERE MCode = m.mCode AND GLanguageID = @GLanguageID)";
            ExecuteMenu(query, new SqlParameter("@GLanguageID", PersianLanguageID));
        }

        /// <summary>
        /// Gives every menu that has no English title row one, holding the menu's title until it is
        /// translated; English titles already there are kept.
        /// </summary>
        private void EnglishMenu()
        {
            string query = @"INSERT INTO [dbo].[TUA_MenuTitle] ([GLanguageID], [mCode], [Title2])
SELECT @GLanguageID, m.mCode, m.mTitle FROM TUA_Menu AS m
WHERE NOT EXISTS (SELECT TOP 1 1 FROM TUA_MenuTitle WHERE MCode = m.mCode AND GLanguageID = @GLanguageID)";
            ExecuteMenu(query, new SqlParameter("@GLanguageID", EnglishLanguageID));
        }
    }
}
