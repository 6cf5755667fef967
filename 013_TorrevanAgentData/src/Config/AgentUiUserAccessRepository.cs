/*
 * Answers one yes/no question against dbo.TUA_User: whether the user with the given GuCode is both
 * active and an admin.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Torrevan.Agent.Data.Config
{
    /// <summary>
    /// Checks administrative access for the configured login user.
    /// </summary>
    public sealed class AgentUiUserAccessRepository
    {
        private readonly ISqlConnectionFactory _configFactory;

        public AgentUiUserAccessRepository(ISqlConnectionFactory configFactory)
        {
            _configFactory = configFactory ?? throw new ArgumentNullException("configFactory");
        }

        public bool IsActiveAdmin(Guid guCode)
        {
            // An empty GuCode returns false without opening a connection.
            if (guCode == Guid.Empty) return false;
            using (var cn = _configFactory.Create())
            using (var cmd = new SqlCommand(@"
SELECT TOP(1)
       CASE WHEN ISNULL([uActive],0)=1 AND ISNULL([isAdmin],0)=1 THEN 1 ELSE 0 END
FROM [dbo].[TUA_User] WITH(NOLOCK)
WHERE [GuCode]=@GuCode;", cn))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cn.Open();
                var value = cmd.ExecuteScalar();
                // A missing user gives null from ExecuteScalar and so false. A NULL uActive or
                // isAdmin counts as 0, so both flags must be 1.
                return value != null && value != DBNull.Value && Convert.ToInt32(value) == 1;
            }
        }
    }
}
