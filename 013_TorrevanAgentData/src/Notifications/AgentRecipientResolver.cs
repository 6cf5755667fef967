/*
 * Works out which users should receive notifications for an agent runtime item. ResolveRecipients
 * reads the enabled recipient rules for the item's agent code from the agent database, taking one
 * winning rule per user. Each allowed user is then checked in the config database: they must be
 * active and either an admin or linked to the item's company and financial year. Users who pass
 * get the route source, minimum severity and priority from their rule. Separate helpers find users
 * by category instead, matching menu-permission keywords or admin status for the item's company
 * and year.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Notifications
{
    /// <summary>
    /// Within this file, RouteSource is set to "UserAgentAssignment", "AdminRole" or
    /// "TorrevanMenuPermission" to record how the user was selected.
    /// </summary>
    public sealed class AgentRecipient
    {
        public Guid GuCode { get; set; }
        public string UserName { get; set; }
        public string UserTitle { get; set; }
        public string RouteSource { get; set; }
        public byte MinimumSeverity { get; set; }
        public short Priority { get; set; }
    }

    public sealed class AgentRecipientResolver : IAgentRecipientResolver
    {
        private readonly ISqlConnectionFactory _agentDbFactory;
        private readonly ISqlConnectionFactory _configDbFactory;

        public AgentRecipientResolver(
            ISqlConnectionFactory agentDbFactory,
            ISqlConnectionFactory configDbFactory)
        {
            _agentDbFactory = agentDbFactory ?? throw new ArgumentNullException("agentDbFactory");
            _configDbFactory = configDbFactory ?? throw new ArgumentNullException("configDbFactory");
        }

        public IReadOnlyList<AgentRecipient> ResolveRecipients(AgentRuntimeItem item)
        {
            if (item == null) throw new ArgumentNullException("item");

            // The rule query returns at most one row per user, so each user is decided by a single
            // rule.
            var explicitRules = GetExplicitRules(item);
            var recipientsByUser = new Dictionary<Guid, AgentRecipient>();

            foreach (var rule in explicitRules)
            {
                // A disallowed winning rule leaves that user out of the result.
                if (!rule.IsAllowed)
                {
                    recipientsByUser.Remove(rule.GuCode);
                    continue;
                }

                // Each allowed rule costs one config-database query. Null means the item has no
                // company, the user is inactive, or the user is neither an admin nor linked to the
                // company and year; such users are skipped.
                var user = GetActiveContextUser(item, rule.GuCode);
                if (user == null)
                    continue;

                user.RouteSource = "UserAgentAssignment";
                // A minimum severity of 0 is raised to 1, and other values are kept as they are.
                user.MinimumSeverity = rule.MinimumSeverity < 1 ? (byte)1 : rule.MinimumSeverity;
                user.Priority = rule.Priority;
                recipientsByUser[user.GuCode] = user;
            }

            return new List<AgentRecipient>(recipientsByUser.Values);
        }

        /// <summary>
        /// Returns the agent's CategoryCode, trimmed, or an empty string when there is no row or
        /// the value is NULL.
        /// </summary>
        private string GetCategoryCode(Guid agentId)
        {
            using (var connection = _agentDbFactory.Create())
            using (var command = new SqlCommand(@"
SELECT TOP(1) [CategoryCode]
FROM [Agent].[AgentDefinition] WITH(NOLOCK)
WHERE [GAgentID]=@AgentID;", connection))
            {
                command.CommandTimeout = 10;
                command.Parameters.Add("@AgentID", SqlDbType.UniqueIdentifier).Value = agentId;

                connection.Open();

                var value = command.ExecuteScalar();

                return value == null || value == DBNull.Value
                    ? string.Empty
                    : Convert.ToString(value).Trim();
            }
        }

        /// <summary>
        /// Per user, the rule with the highest Priority wins, and ties go to the most recent
        /// CreatedDate. For example, a deny rule with priority 5 and an allow rule with priority 10
        /// yield the allow rule. A NULL MinimumSeverity is read as 1.
        /// </summary>
        private IReadOnlyList<RecipientRuleRow> GetExplicitRules(AgentRuntimeItem item)
        {
            var rows = new List<RecipientRuleRow>();

            using (var connection = _agentDbFactory.Create())
            using (var command = new SqlCommand(@"
;WITH RankedRules AS
(
    SELECT [GuCode],[IsAllowed],[Priority],ISNULL([MinimumSeverity],1) AS [MinimumSeverity],
           ROW_NUMBER() OVER(PARTITION BY [GuCode] ORDER BY [Priority] DESC,[CreatedDate] DESC) AS rn
    FROM [Agent].[RecipientRule] WITH(NOLOCK)
    WHERE [IsEnabled]=1
      AND [AgentCode]=@AgentCode
)
SELECT [GuCode],[IsAllowed],[Priority],[MinimumSeverity]
FROM RankedRules
WHERE rn=1;", connection))
            {
                command.CommandTimeout = 10;
                command.Parameters.Add("@AgentCode", SqlDbType.VarChar, 100).Value = item.AgentCode;

                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Priority and MinimumSeverity go through Convert, so values outside the
                        // short or byte range throw an OverflowException.
                        rows.Add(new RecipientRuleRow
                        {
                            GuCode = reader.GetGuid(0),
                            IsAllowed = reader.GetBoolean(1),
                            Priority = Convert.ToInt16(reader.GetValue(2)),
                            MinimumSeverity = Convert.ToByte(reader.GetValue(3))
                        });
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Returns an empty list without querying when the item has no company, or when the
        /// category has no keywords and is not an admin category. Otherwise it reads active users
        /// linked to the company and year who are admins (for admin categories only) or hold an
        /// active menu whose title or program code matches a keyword.
        /// </summary>
        private IReadOnlyList<AgentRecipient> GetAutomaticRecipients(
            AgentRuntimeItem item,
            string categoryCode)
        {
            if (!item.GCompanyId.HasValue)
                return new AgentRecipient[0];

            var keywords = GetKeywords(categoryCode, item.AgentCode);
            var adminCategory = IsAdminCategory(categoryCode);

            if (keywords.Count == 0 && !adminCategory)
                return new AgentRecipient[0];

            // Only parameter names @K0, @K1 and so on are concatenated into the SQL; the keyword
            // values themselves go through parameters. With no keywords the predicate is "1=0", so
            // only the admin branch can match.
            var sql = @"
SELECT DISTINCT u.[GuCode],u.[uName],u.[uTitle],u.[isAdmin]
FROM [dbo].[TUA_User] u WITH(NOLOCK)
INNER JOIN [dbo].[UComp] uc WITH(NOLOCK)
    ON uc.[GuCode]=u.[GuCode]
WHERE u.[uActive]=1
  AND uc.[GCompanyID]=@GCompanyID
  AND uc.[yYear]=@FinancialYear
  AND
  (
      (@AdminCategory=1 AND u.[isAdmin]=1)
      OR EXISTS
      (
          SELECT 1
          FROM [dbo].[AppMenuToUsers] au WITH(NOLOCK)
          INNER JOIN [dbo].[TUA_Menu] m WITH(NOLOCK)
              ON RTRIM(m.[mCode])=RTRIM(au.[mCode])
          WHERE au.[GuCode]=u.[GuCode]
            AND m.[mActive]=1
            AND (" + BuildKeywordPredicate(keywords) + @")
      )
  );";

            var result = new List<AgentRecipient>();

            using (var connection = _configDbFactory.Create())
            using (var command = new SqlCommand(sql, connection))
            {
                command.CommandTimeout = 15;
                command.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = item.GCompanyId.Value;
                // The year is sent as four-character text, so 1403 becomes "1403".
                command.Parameters.Add("@FinancialYear", SqlDbType.Char, 4).Value = item.FinancialYear.ToString();
                command.Parameters.Add("@AdminCategory", SqlDbType.Bit).Value = adminCategory;

                for (var i = 0; i < keywords.Count; i++)
                    command.Parameters.Add("@K" + i, SqlDbType.NVarChar, 100).Value = "%" + keywords[i] + "%";

                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // "AdminRole" is used only when the user is an admin and the category is
                        // an admin category. Admins found through a keyword match in other
                        // categories are labelled with menu permission instead.
                        result.Add(new AgentRecipient
                        {
                            GuCode = reader.GetGuid(0),
                            UserName = reader.IsDBNull(1) ? null : reader.GetString(1),
                            UserTitle = reader.IsDBNull(2) ? null : reader.GetString(2),
                            RouteSource = reader.GetBoolean(3) && adminCategory ? "AdminRole" : "TorrevanMenuPermission"
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Admins pass even without a company link for that year. An item with no company always
        /// yields null.
        /// </summary>
        private AgentRecipient GetActiveContextUser(AgentRuntimeItem item, Guid guCode)
        {
            if (!item.GCompanyId.HasValue) return null;
            using (var cn = _configDbFactory.Create())
            using (var cmd = new SqlCommand(
                @"
SELECT TOP(1) u.[GuCode],u.[uName],u.[uTitle]
FROM [dbo].[TUA_User] u WITH(NOLOCK)
WHERE u.[GuCode]=@GuCode
  AND u.[uActive]=1
  AND
  (
      u.[isAdmin]=1
      OR EXISTS
      (
          SELECT 1
          FROM [dbo].[UComp] uc WITH(NOLOCK)
          WHERE uc.[GuCode]=u.[GuCode]
            AND uc.[GCompanyID]=@GCompanyID
            AND uc.[yYear]=@FinancialYear
      )
  );", cn))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = item.GCompanyId.Value;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Char, 4).Value = item.FinancialYear.ToString();
                cn.Open();
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read()) return null;
                    return new AgentRecipient
                    {
                        GuCode = r.GetGuid(0),
                        UserName = r.IsDBNull(1) ? null : r.GetString(1),
                        UserTitle = r.IsDBNull(2) ? null : r.GetString(2)
                    };
                }
            }
        }

        private static string BuildKeywordPredicate(IReadOnlyList<string> keywords)
        {
            if (keywords == null || keywords.Count == 0)
                return "1=0";

            var parts = new List<string>();

            for (var i = 0; i < keywords.Count; i++)
            {
                parts.Add(
                    "(ISNULL(m.[mTitle],N'') LIKE @K" + i +
                    " OR ISNULL(m.[mPrgCode],N'') LIKE @K" + i + ")");
            }

            return string.Join(" OR ", parts.ToArray());
        }

        /// <summary>
        /// The category and agent code are compared after trimming and upper-casing. The values
        /// returned are Persian menu terms. A TREASURY agent whose code contains "CHEQUE" gets an
        /// extended list, and an unknown category gets an empty array.
        /// </summary>
        private static IReadOnlyList<string> GetKeywords(string categoryCode, string agentCode)
        {
            var category = (categoryCode ?? string.Empty).Trim().ToUpperInvariant();
            var code = (agentCode ?? string.Empty).Trim().ToUpperInvariant();

            if (category == "TREASURY")
            {
                if (code.Contains("CHEQUE")) return new[] { "خزانه", "چک", "اسناد دریافتنی", "دریافت و پرداخت", "بانک", "صندوق" };
                return new[] { "خزانه", "دریافت و پرداخت", "بانک", "صندوق", "چک" };
            }
            if (category == "ACCOUNTING") return new[] { "حسابداری", "دفتر", "تراز", "سند حسابداری", "مالی" };
            if (category == "SALES") return new[] { "فروش", "فاکتور فروش", "مشتری", "سفارش فروش" };
            if (category == "INVENTORY") return new[] { "انبار", "موجودی", "رسید انبار", "حواله انبار", "کالا" };
            if (category == "PRODUCTION") return new[] { "تولید", "صنعتی", "فرمول", "بهای تمام شده", "برنامه تولید" };
            if (category == "PAYROLL") return new[] { "حقوق", "دستمزد", "پرسنل", "حضور و غیاب" };
            if (category == "ASSET") return new[] { "دارایی", "اموال", "استهلاک", "دارایی ثابت" };
            if (category == "MANAGEMENT") return new[] { "مدیریت", "گزارش مدیریتی", "داشبورد" };
            if (category == "AUDIT") return new[] { "حسابرسی", "کنترل", "نظارت" };
            if (category == "DATA_QUALITY") return new[] { "اطلاعات پایه", "تنظیمات", "مدیریت اطلاعات" };

            return new string[0];
        }

        /// <summary>
        /// AUDIT, DATA_QUALITY and MANAGEMENT also have keywords, so both the admin branch and the
        /// keyword branch apply to them.
        /// </summary>
        private static bool IsAdminCategory(string categoryCode)
        {
            var category = (categoryCode ?? string.Empty).Trim().ToUpperInvariant();

            return category == "SYSTEM"
                || category == "AUDIT"
                || category == "DATA_QUALITY"
                || category == "AI"
                || category == "ACTION"
                || category == "MANAGEMENT";
        }

        /// <summary>
        /// Holds the single winning rule per user as read by GetExplicitRules.
        /// </summary>
        private sealed class RecipientRuleRow
        {
            public Guid GuCode { get; set; }
            public bool IsAllowed { get; set; }
            public short Priority { get; set; }
            public byte MinimumSeverity { get; set; }
        }
    }
}
