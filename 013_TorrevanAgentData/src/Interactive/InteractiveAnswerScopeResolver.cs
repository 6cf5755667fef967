/*
 * Decides whether a user may receive an answer and returns an AnswerScope that carries the
 * request's user, company, year and route category, plus either IsAllowed or a DenyReason. Resolve
 * runs its checks in a fixed order: required ids, active user, admin shortcut, company/year row,
 * category keyword mapping, menu match. The first failing check sets the reason and returns. Each
 * database check opens and disposes its own connection from the shared factory. The menu check
 * builds its WHERE clause from the category's keyword list, so BuildKeywordPredicate and the
 * parameter loop in HasSubsystemMenuAccess must agree on the @K index numbering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class InteractiveAnswerScopeResolver : IAnswerScopeResolver
    {
        /// <summary>
        /// Every lookup in this class calls Create on this factory; each query gets its own
        /// connection, and the using block disposes it.
        /// </summary>
        private readonly ISqlConnectionFactory _configFactory;

        public InteractiveAnswerScopeResolver(ISqlConnectionFactory configFactory)
        {
            this._configFactory = configFactory ?? throw new ArgumentNullException(nameof(configFactory));
        }

        /// <summary>
        /// Always returns a scope object. Only the admin branch and the final step set IsAllowed to
        /// true, and every other exit fills DenyReason instead.
        /// </summary>
        public AnswerScope Resolve(InteractiveQuestionRequest request, InteractiveRoute route)
        {
            // The context fields are filled before any check runs, so a denied scope still reports
            // which user, company, year and category were refused.
            AnswerScope scope = new AnswerScope
            {
                GuCode = request.GuCode,
                GCompanyId = request.GCompanyId,
                FinancialYear = request.FinancialYear,
                CategoryCode = route == null ? null : route.CategoryCode
            };

            // An empty Guid counts as a missing user code.
            if (request.GuCode == Guid.Empty)
            {
                scope.DenyReason = "GuCode is required.";
                return scope;
            }

            if (!request.GCompanyId.HasValue)
            {
                scope.DenyReason = "GCompanyID is required.";
                return scope;
            }

            bool isAdmin;
            // A false result covers two cases: no matching row, and a user with uActive other than
            // 1. Both give the same denial message.
            bool active = TryGetActiveUserAdminFlag(request.GuCode, out isAdmin);
            if (!active)
            {
                scope.DenyReason = "User does not exist or is inactive.";
                return scope;
            }

            // Admins skip the company/year and menu checks, so they are allowed even when their
            // category has no keyword mapping.
            if (isAdmin)
            {
                scope.IsAllowed = true;
                return scope;
            }

            // Calling .Value is safe here because the HasValue check above has already returned on
            // null.
            bool hasCompanyYear = HasCompanyYearAccess(
                request.GuCode,
                request.GCompanyId.Value,
                request.FinancialYear);

            if (!hasCompanyYear)
            {
                scope.DenyReason = "User has no Company/Year permission.";
                return scope;
            }

            // A null route or an unmapped category gives an empty list, and the request is then
            // denied. Supporting a new category requires a case in GetKeywords.
            IReadOnlyList<string> keywords =
                GetKeywords(route == null ? null : route.CategoryCode);

            if (keywords.Count == 0)
            {
                scope.DenyReason =
                    "No menu permission mapping is defined for category: "
                    + ((route == null ? null : route.CategoryCode) ?? "-");

                return scope;
            }

            bool hasMenu = HasSubsystemMenuAccess(request.GuCode, keywords);

            if (!hasMenu)
            {
                scope.DenyReason =
                    "User has no subsystem/menu permission for category: "
                    + ((route == null ? null : route.CategoryCode) ?? "-");

                return scope;
            }

            scope.IsAllowed = true;
            return scope;
        }

        /// <summary>
        /// Returns true only when an active user row has a non-null isAdmin value. A NULL isAdmin
        /// comes back as DBNull and is reported the same way as a missing user.
        /// </summary>
        private bool TryGetActiveUserAdminFlag(Guid guCode, out bool isAdmin)
        {
            const string sql = @"
SELECT TOP(1) [isAdmin]
FROM [dbo].[TUA_User] WITH(NOLOCK)
WHERE [GuCode]=@GuCode AND [uActive]=1;";

            using (SqlConnection c = this._configFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                c.Open();

                object scalar = cmd.ExecuteScalar();
                if (scalar == null || scalar == DBNull.Value)
                {
                    isAdmin = false;
                    return false;
                }

                // Convert.ToBoolean accepts a SQL bit, which arrives as bool, and also numeric
                // values, where non-zero means true.
                isAdmin = Convert.ToBoolean(scalar);
                return true;
            }
        }

        /// <summary>
        /// This is an existence check. Any matching UComp row for the user, company and year grants
        /// access.
        /// </summary>
        private bool HasCompanyYearAccess(Guid guCode, Guid gCompanyId, int financialYear)
        {
            const string sql = @"
SELECT TOP(1) 1
FROM [dbo].[UComp] WITH(NOLOCK)
WHERE [GuCode]=@GuCode
  AND [GCompanyID]=@GCompanyID
  AND [yYear]=@FinancialYear;";

            using (SqlConnection c = this._configFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = gCompanyId;
                // The year is sent as its decimal string, so 1403 is compared as "1403" against
                // yYear.
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Char, 4).Value = financialYear.ToString();
                c.Open();
                object scalar = cmd.ExecuteScalar();
                return scalar != null && scalar != DBNull.Value;
            }
        }

        private bool HasSubsystemMenuAccess(Guid guCode, IReadOnlyList<string> keywords)
        {
            if (keywords == null || keywords.Count == 0)
                return false;

            // Only generated parameter names are concatenated into this text, and the keyword
            // values travel in @K parameters. RTRIM on both mCode sides lets codes that differ
            // only by trailing spaces still join.
            string sql = @"
SELECT TOP(1) 1
FROM [dbo].[AppMenuToUsers] au WITH(NOLOCK)
INNER JOIN [dbo].[TUA_Menu] m WITH(NOLOCK)
    ON RTRIM(m.[mCode])=RTRIM(au.[mCode])
WHERE au.[GuCode]=@GuCode
  AND m.[mActive]=1
  AND (" + BuildKeywordPredicate(keywords) + ");";

            using (SqlConnection c = this._configFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;

                // The names @K0 to @K(n-1) must match the ones emitted by BuildKeywordPredicate.
                // Each keyword is wrapped in % for a substring match, so with three keywords @K0,
                // @K1 and @K2 each hold "%keyword%".
                for (int i = 0; i < keywords.Count; i++)
                    cmd.Parameters.Add("@K" + i.ToString(), SqlDbType.NVarChar, 100)
                        .Value = "%" + keywords[i] + "%";

                c.Open();

                object scalar = cmd.ExecuteScalar();
                return scalar != null && scalar != DBNull.Value;
            }
        }

        internal static string BuildKeywordPredicate(IReadOnlyList<string> keywords)
        {
            if (keywords == null || keywords.Count == 0)
                return "1=0";

            List<string> predicates = new List<string>();

            for (int i = 0; i < keywords.Count; i++)
            {
                // ISNULL turns a NULL title or program code into an empty string. A keyword can
                // match either column.
                predicates.Add(
                    @"(ISNULL(m.[mTitle],N'') LIKE @K" + i.ToString() +
                    @" OR ISNULL(m.[mPrgCode],N'') LIKE @K" + i.ToString() + ")"
                );
            }

            return string.Join(" OR ", predicates.ToArray());
        }

        internal static IReadOnlyList<string> GetKeywords(string categoryCode)
        {
            // The category code is normalised first: null becomes empty, surrounding spaces are
            // trimmed and the text is upper-cased invariantly. So " treasury " selects the
            // TREASURY list.
            string code = (categoryCode ?? string.Empty).Trim().ToUpperInvariant();

            switch (code)
            {
                case "TREASURY":
                    return new[]
                    {
                        "خزانه",
                        "دریافت و پرداخت",
                        "بانک",
                        "صندوق",
                        "چک"
                    };

                case "ACCOUNTING":
                    return new[]
                    {
                        "حسابداری",
                        "دفتر",
                        "تراز",
                        "سند حسابداری",
                        "مالی"
                    };

                case "SALES":
                    return new[]
                    {
                        "فروش",
                        "فاکتور فروش",
                        "مشتری",
                        "سفارش فروش"
                    };

                case "INVENTORY":
                    return new[]
                    {
                        "انبار",
                        "موجودی",
                        "رسید انبار",
                        "حواله انبار",
                        "کالا"
                    };

                case "PRODUCTION":
                    return new[]
                    {
                        "تولید",
                        "صنعتی",
                        "فرمول",
                        "بهای تمام شده",
                        "برنامه تولید"
                    };

                case "PAYROLL":
                    return new[]
                    {
                        "حقوق",
                        "دستمزد",
                        "پرسنل",
                        "حضور و غیاب"
                    };

                case "ASSET":
                    return new[]
                    {
                        "دارایی",
                        "اموال",
                        "استهلاک",
                        "دارایی ثابت"
                    };

                case "MANAGEMENT":
                    return new[]
                    {
                        "مدیریت",
                        "گزارش مدیریتی",
                        "داشبورد"
                    };

                case "AUDIT":
                    return new[]
                    {
                        "حسابرسی",
                        "کنترل",
                        "نظارت"
                    };

                case "DATA_QUALITY":
                    return new[]
                    {
                        "اطلاعات پایه",
                        "تنظیمات",
                        "مدیریت اطلاعات"
                    };

                // Unknown, empty or null codes get an empty array, and Resolve then denies with
                // the mapping message.
                default:
                    return new string[0];
            }
        }
    }
}
