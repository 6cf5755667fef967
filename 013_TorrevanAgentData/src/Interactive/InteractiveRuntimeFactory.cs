/*
 * Wires the interactive question-answering components into one InteractiveRuntime. A single
 * catalog built on the agent database is shared by the router, the planner, the query service and
 * the acceptance runner. The metric providers read the agent database, while scope resolution uses
 * the config database. The AI provider is optional and is passed on as null when omitted.
 */
using System;
using Torrevan.Agent.Core.AI;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Data.Treasury;

namespace Torrevan.Agent.Data.Interactive
{
    /// <summary>
    /// A plain holder whose properties are filled once by InteractiveRuntimeFactory.Create.
    /// </summary>
    public sealed class InteractiveRuntime
    {
        public IInteractiveCatalogRepository Catalog { get; set; }
        public IInteractiveQueryService QueryService { get; set; }
        public InteractiveAcceptanceRunner AcceptanceRunner { get; set; }
    }

    public static class InteractiveRuntimeFactory
    {
        /// <summary>
        /// The agent database must be given as the concrete SqlConnectionFactory, while the config
        /// database can be any ISqlConnectionFactory.
        /// </summary>
        public static InteractiveRuntime Create(
            SqlConnectionFactory agentDbFactory,
            ISqlConnectionFactory configDbFactory,
            IAiProvider aiProvider = null)
        {
            if (agentDbFactory == null) throw new ArgumentNullException("agentDbFactory");
            if (configDbFactory == null) throw new ArgumentNullException("configDbFactory");

            var catalog = new InteractiveCatalogRepository(agentDbFactory);
            var router = new RuleBasedQuestionRouter(catalog, 0.34m);
            var planner = new EvidencePlanner(catalog);
            var scopeResolver = new InteractiveAnswerScopeResolver(configDbFactory);
            // Each treasury provider gets its own TreasuryRepository, and both repositories use
            // the same agent connection factory.
            var providers = new MetricProviderRegistry(new IMetricProvider[]
            {
                new TreasurySnapshotMetricProvider(new TreasuryRepository(agentDbFactory)),
                new TreasuryListMetricProvider(new TreasuryRepository(agentDbFactory)),
                new FindingMetricProvider(agentDbFactory),
                new UnsupportedMetricProvider()
            });
            var engine = new DeterministicEvidenceEngine();

            var queryService = new InteractiveQueryService(
                catalog,
                router,
                planner,
                scopeResolver,
                providers,
                engine,
                aiProvider);

            // The acceptance runner receives the same catalog and query service instances as the
            // runtime exposes.
            return new InteractiveRuntime
            {
                Catalog = catalog,
                QueryService = queryService,
                AcceptanceRunner = new InteractiveAcceptanceRunner(catalog, queryService)
            };
        }
    }
}
