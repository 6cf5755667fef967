using System;
using System.Data.SqlClient;
using Dorsanex.Data;

namespace DORSANEX.CommonLibrary
{
    /// <summary>
    /// The maker's base window with the signed-in user's button rights.
    /// </summary>
    public class FormBase : ObriRo.FormBase
    {
        /// <summary>
        /// True when one of the user's groups grants the button on this window's menu code (its Tag):
        /// the group's access text (aType) holds '1' at the button's place.
        /// </summary>
        protected bool UserHasAccess(UserButtonAccess button)
        {
            SqlConnection con = DorsanexConnectionManager.GetConnection(string.Empty);
            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandText = @"SELECT TUA_GroupMenuAccess.aType FROM TUA_GroupMenuAccess INNER JOIN TUA_GroupUser
ON TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode WHERE TUA_GroupUser.uID = @uID AND TUA_GroupMenuAccess.mCode = @mCode";
                cmd.Parameters.AddWithValue("@uID", (object)global::CGolobalValue.User_Code ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@mCode", Convert.ToString(Tag));
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string aType = Convert.ToString(reader[0]);
                        if (aType.Length > (int)button && aType[(int)button] == '1') return true;
                    }
                }
                return false;
            }
            finally
            {
                DorsanexConnectionManager.CloseConnection(con, null);
            }
        }
    }
}
