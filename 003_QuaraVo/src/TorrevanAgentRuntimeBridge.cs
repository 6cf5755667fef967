/*
 * Loads an external agent assembly at runtime and calls public static methods of one type in it by
 * reflection. Each public method asks GetMethod for an exact signature. GetMethod goes through
 * ResolveAgentModuleType, which loads the assembly once from the path that
 * ResolveAgentAssemblyPath finds and caches both the assembly and the type. The calls pass an
 * agent connection string, the config database name and session values from CGolobalValue.
 * Exceptions thrown inside an invoked method reach the caller wrapped in
 * TargetInvocationException.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;

namespace QuaraVo
{
    internal static class TorrevanAgentRuntimeBridge
    {
        /// <summary>
        /// GetType is called with throwOnError true, so if this full name is not in the loaded
        /// assembly a TypeLoadException is thrown instead of returning null.
        /// </summary>
        private const string AgentModuleTypeName = "Torrevan.Agent.Win.Integration.AgentModule";
        /// <summary>
        /// Both fields stay null until first use and are never reset. The assembly is cached apart
        /// from the type, so a failed type lookup does not load the file again.
        /// </summary>
        private static Assembly _agentAssembly;
        private static Type _agentModuleType;

        public static bool IsCurrentUserAdmin()
        {
            MethodInfo method = GetMethod("IsAdminUser", new[] { typeof(string), typeof(string), typeof(Guid) });
            // Invoke gets a null target because the method is static. A null result becomes false,
            // and anything else goes through Convert.ToBoolean.
            object result = method.Invoke(null, new object[] { BuildAgentConnectionString(), ResolveConfigDatabaseName(), CGolobalValue.GuCode });
            return result != null && Convert.ToBoolean(result);
        }

        public static int GetUnreadNotificationCount()
        {
            MethodInfo method = GetMethod("GetUnreadNotificationCount", new[] { typeof(string), typeof(string), typeof(Guid), typeof(Guid), typeof(int), typeof(string) });
            object result = method.Invoke(null, new object[] { BuildAgentConnectionString(), ResolveConfigDatabaseName(), CGolobalValue.GuCode, CGolobalValue.GCompanyID, GetFinancialYear(), CGolobalValue.sqlcatalog });
            // A null result is reported as zero unread notifications.
            return result == null ? 0 : Convert.ToInt32(result);
        }

        public static void ShowAiAssistant(IWin32Window owner)
        {
            MethodInfo method = GetMethod("ShowAiAssistant", new[] { typeof(string), typeof(string), typeof(Guid), typeof(Guid), typeof(int), typeof(string), typeof(IWin32Window) });
            method.Invoke(null, new object[] { BuildAgentConnectionString(), ResolveConfigDatabaseName(), CGolobalValue.GuCode, CGolobalValue.GCompanyID, GetFinancialYear(), CGolobalValue.sqlcatalog, owner });
        }

        public static void ShowNotifications(IWin32Window owner)
        {
            MethodInfo method = GetMethod("ShowNotificationCenter", new[] { typeof(string), typeof(string), typeof(Guid), typeof(Guid), typeof(int), typeof(string), typeof(IWin32Window) });
            method.Invoke(null, new object[] { BuildAgentConnectionString(), ResolveConfigDatabaseName(), CGolobalValue.GuCode, CGolobalValue.GCompanyID, GetFinancialYear(), CGolobalValue.sqlcatalog, owner });
        }

        public static void ShowAgentCenter(IWin32Window owner)
        {
            MethodInfo method = GetMethod("ShowAgentCenter", new[] { typeof(string), typeof(string), typeof(IWin32Window) });
            // Unlike the other calls, this one passes no user, company, year or catalog, only the
            // two database values and the owner window.
            method.Invoke(null, new object[] { BuildAgentConnectionString(), ResolveConfigDatabaseName(), owner });
        }

        private static MethodInfo GetMethod(string methodName, Type[] parameterTypes)
        {
            Type agentModuleType = ResolveAgentModuleType();
            // The parameter types must match the agent method exactly. An overload with different
            // types, or an instance method, is not found and leads to MissingMethodException.
            MethodInfo method = agentModuleType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, parameterTypes, null);
            if (method == null)
                throw new MissingMethodException(AgentModuleTypeName, methodName);

            return method;
        }

        private static Type ResolveAgentModuleType()
        {
            if (_agentModuleType != null)
                return _agentModuleType;

            if (_agentAssembly == null)
            {
                string assemblyPath = ResolveAgentAssemblyPath();
                _agentAssembly = Assembly.LoadFrom(assemblyPath);
            }

            _agentModuleType = _agentAssembly.GetType(AgentModuleTypeName, true);
            return _agentModuleType;
        }

        private static string ResolveAgentAssemblyPath()
        {
            // The search order is the configured path, resolved against the startup folder when
            // relative, then the startup folder, then its Agent subfolder. A configured path whose
            // file is missing falls through silently to the next candidate.
            string configuredPath = ConfigurationManager.AppSettings["TorrevanAgentUiAssemblyPath"];
            if (!string.IsNullOrWhiteSpace(configuredPath))
            {
                string candidate = Path.IsPathRooted(configuredPath)
                    ? configuredPath
                    : Path.Combine(Application.StartupPath, configuredPath);

                if (File.Exists(candidate))
                    return candidate;
            }

            string directPath = Path.Combine(Application.StartupPath, "Torrevan.Agent.Win.dll");
            if (File.Exists(directPath))
                return directPath;

            string agentFolderPath = Path.Combine(Application.StartupPath, "Agent", "Torrevan.Agent.Win.dll");
            if (File.Exists(agentFolderPath))
                return agentFolderPath;

            throw new FileNotFoundException("فایل Torrevan.Agent.Win.dll در کنار TotalSystem.exe یا پوشه Agent پیدا نشد.");
        }

        private static string BuildAgentConnectionString()
        {
            // Both spellings of the name are tried in turn. A setting that exists but is blank is
            // treated as absent, and the string is then built from the current connection.
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["TorrevanAgentDb"];
            if (setting == null)
                setting = ConfigurationManager.ConnectionStrings["TorrevanAgentDB"];

            if (setting != null && !string.IsNullOrWhiteSpace(setting.ConnectionString))
                return setting.ConnectionString;

            if (string.IsNullOrWhiteSpace(CGolobalValue.sqlconectionString))
                throw new InvalidOperationException("ConnectionString جاری باتیز مشخص نیست.");

            // Reuses the current server and credentials and swaps only the catalog, which is
            // "TorrevanAgentDB" when no name is configured.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(CGolobalValue.sqlconectionString);
            string agentDatabase = ConfigurationManager.AppSettings["TorrevanAgentDatabaseName"];
            if (string.IsNullOrWhiteSpace(agentDatabase))
                agentDatabase = "TorrevanAgentDB";

            // Trimming means a configured " AgentX " becomes catalog "AgentX". Server and
            // credentials come unchanged from the current connection string.
            builder.InitialCatalog = agentDatabase.Trim();
            return builder.ConnectionString;
        }

        private static string ResolveConfigDatabaseName()
        {
            // The session value takes precedence over appSettings. Whichever is used is trimmed,
            // and an exception is thrown when both are blank.
            if (!string.IsNullOrWhiteSpace(CGolobalValue.ConfigDataBase))
                return CGolobalValue.ConfigDataBase.Trim();

            string configured = ConfigurationManager.AppSettings["ArgessConfigDatabaseName"];
            if (!string.IsNullOrWhiteSpace(configured))
                return configured.Trim();

            throw new InvalidOperationException("نام دیتابیس Config باتیز مشخص نیست.");
        }

        private static int GetFinancialYear()
        {
            // The year is read again on every call rather than cached, so each invocation passes
            // the value AHelper holds at that moment.
            return DORSANEX.CommonLibrary.AHelper.FinancialYear;
        }
    }
}
