/*
 * Keeps process-wide static settings for the agent UI and builds data objects from them: a
 * repository factory, the agent connection string, the config database name and an optional AI
 * provider factory. The Configure overloads write these fields. Every Create and check method then
 * reads them. When a field is not set, the connection string is taken from the app's
 * connectionStrings section and the config database name from appSettings. Because the fields are
 * static, the most recent Configure call decides what every later caller gets.
 */
using System;
using Torrevan.Agent.Data;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Data.Config;
using Torrevan.Agent.Data.Interactive;
using Torrevan.Agent.Data.Notifications;
using Torrevan.Agent.Core.AI;
using System.Configuration;

namespace Torrevan.Agent.Win.Infrastructure
{
    public static class AgentUiBootstrap
    {
        /// <summary>
        /// When set, CreateRepository uses this factory and does not resolve a connection string.
        /// The connection-string Configure overloads also set it, through the first overload.
        /// </summary>
        private static Func<IAgentAdminRepository> _repositoryFactory;
        private static string _agentDatabaseConnectionString;
        private static string _configDatabaseName;
        private static Func<IAiProvider> _aiProviderFactory;

        /// <summary>
        /// A null factory is rejected. A non-null one replaces any factory set earlier, including
        /// one installed by a connection-string overload.
        /// </summary>
        public static void Configure(Func<IAgentAdminRepository> repositoryFactory)
        {
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        }

        /// <summary>
        /// Passes null as the config name, which clears any name stored by an earlier two-argument
        /// call. After this, ResolveConfigDatabaseName falls back to appSettings.
        /// </summary>
        public static void Configure(string agentDatabaseConnectionString)
        {
            Configure(
                agentDatabaseConnectionString,
                configDatabaseName: null);
        }

        public static void Configure(
            string agentDatabaseConnectionString,
            string configDatabaseName)
        {
            if (string.IsNullOrWhiteSpace(agentDatabaseConnectionString))
                throw new ArgumentException(
                    "Agent database connection string is required.",
                    nameof(agentDatabaseConnectionString));

            _agentDatabaseConnectionString = agentDatabaseConnectionString;

            // Blank input is stored as null so that resolution can fall back to appSettings. A
            // padded name is trimmed, so "  CfgDb " is stored as "CfgDb".
            _configDatabaseName =
                string.IsNullOrWhiteSpace(configDatabaseName)
                    ? null
                    : configDatabaseName.Trim();

            // The lambda captures this connection string. Each later CreateRepository call
            // therefore builds a new repository on it, replacing any factory supplied directly.
            Configure(() => new AgentAdminRepository(new SqlConnectionFactory(agentDatabaseConnectionString)));
        }

        /// <summary>
        /// Null is accepted and clears the factory. CreateInteractiveRuntime then passes a null
        /// provider.
        /// </summary>
        public static void ConfigureAiProvider(
            Func<IAiProvider> aiProviderFactory)
        {
            _aiProviderFactory = aiProviderFactory;
        }

        public static IAgentAdminRepository CreateRepository()
        {
            if (_repositoryFactory != null)
                return _repositoryFactory();

            // Reached only when no factory was ever configured. In that case the connection string
            // must come from the app config file, or this throws.
            string connectionString = ResolveAgentConnectionString();
            return new AgentAdminRepository(new SqlConnectionFactory(connectionString));
        }

        public static IAgentNotificationRepository CreateNotificationRepository()
        {
            string connectionString = ResolveAgentConnectionString();

            return new AgentNotificationRepository(
                new SqlConnectionFactory(connectionString));
        }

        public static IAgentUserAssignmentRepository CreateUserAssignmentRepository()
        {
            string agentConnection = ResolveAgentConnectionString();
            var factory = new SqlConnectionFactory(agentConnection);

            return new AgentUserAssignmentRepository(factory);
        }

        /// <summary>
        /// Needs both the agent connection string and the config database name, and throws
        /// ConfigurationErrorsException if either cannot be resolved. The admin check runs against
        /// a factory derived from the agent factory for the config database, with a fixed label
        /// argument.
        /// </summary>
        public static bool IsAdminUser(Guid guCode)
        {
            string agentConnection = ResolveAgentConnectionString();
            string configDatabase = ResolveConfigDatabaseName();

            var agentFactory = new SqlConnectionFactory(agentConnection);
            var configFactory = agentFactory.ForDatabase(
                configDatabase,
                "Torrevan.Agent.Win/AdminCheck");

            var adminRepository = new AgentUiUserAccessRepository(configFactory);
            return adminRepository.IsActiveAdmin(guCode);
        }


        public static InteractiveRuntime CreateInteractiveRuntime()
        {
            string agentConnection = ResolveAgentConnectionString();
            string configDatabase = ResolveConfigDatabaseName();

            var agentFactory = new SqlConnectionFactory(agentConnection);
            var configFactory = agentFactory.ForDatabase(
                configDatabase,
                "Torrevan.Agent.Win/InteractiveConfigDb");

            // A new provider is built for each runtime when a factory is configured. Otherwise the
            // runtime is created with a null provider.
            IAiProvider aiProvider = _aiProviderFactory == null
                ? null
                : _aiProviderFactory();

            return InteractiveRuntimeFactory.Create(
                agentFactory,
                configFactory,
                aiProvider);
        }


        /// <summary>
        /// A stored non-blank value wins. A whitespace-only stored value counts as unset.
        /// </summary>
        internal static string ResolveAgentConnectionString()
        {
            if (!string.IsNullOrWhiteSpace(_agentDatabaseConnectionString))
                return _agentDatabaseConnectionString;

            // Both spellings of the connection-string key are tried, with "TorrevanAgentDb" checked
            // first.
            var settings = System.Configuration.ConfigurationManager
                .ConnectionStrings["TorrevanAgentDb"]
                ?? System.Configuration.ConfigurationManager
                    .ConnectionStrings["TorrevanAgentDB"];

            // A missing key and a blank value under the key both end in the same exception.
            if (settings == null || string.IsNullOrWhiteSpace(settings.ConnectionString))
                throw new ConfigurationErrorsException(
                    "Torrevan Agent UI is not configured. Call AgentUiBootstrap.Configure(...) from TotalSystem startup or add connectionStrings/TorrevanAgentDb.");

            return settings.ConnectionString;
        }

        internal static string ResolveConfigDatabaseName()
        {
            if (!string.IsNullOrWhiteSpace(_configDatabaseName))
                return _configDatabaseName;

            string value = ConfigurationManager
                .AppSettings["JalnovoConfigDatabaseName"];

            if (string.IsNullOrWhiteSpace(value))
                throw new ConfigurationErrorsException(
                    "JalnovoConfigDatabaseName is required for Interactive AI permission checks. Pass it to AgentUiBootstrap.Configure(connectionString, configDatabaseName) or add it to appSettings.");

            // Trimmed, the same way names passed to Configure are trimmed.
            return value.Trim();
        }

    }
}
