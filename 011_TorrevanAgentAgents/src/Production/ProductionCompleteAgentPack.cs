/*
 * Registers each production rule code as its own ProductionRuleAgent, with a fixed interval in
 * minutes. All seventeen agents share the one repository passed in. Both arguments are checked
 * before anything is registered, so a null never leaves the registry partly filled.
 */
using System;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Production;
namespace Torrevan.Agent.Agents.Production
{
    public static class ProductionCompleteAgentPack
    {
        public static void Register(AgentRegistry registry, IProductionAgentRepository repository)
        {
            if (registry==null) throw new ArgumentNullException("registry"); if (repository==null) throw new ArgumentNullException("repository");
            // Intervals run from 60 minutes (order delay, material shortage) through 120 and 180
            // up to 360 for the costing and analysis codes; each number becomes a TimeSpan handed
            // to the registry.
            Register(registry,repository,"PRODUCTION.ORDER.DELAY",60); Register(registry,repository,"PRODUCTION.PLAN.DELAY",120);
            Register(registry,repository,"PRODUCTION.MATERIAL.SHORTAGE",60);
            Register(registry,repository,"PRODUCTION.BOM.VALIDATION",360); Register(registry,repository,"PRODUCTION.FORMULA.CHANGE",360);
            Register(registry,repository,"PRODUCTION.MATERIAL.VARIANCE",360); Register(registry,repository,"PRODUCTION.WASTE",180);
            Register(registry,repository,"PRODUCTION.WASTE.ANOMALY",360); Register(registry,repository,"PRODUCTION.QUANTITY.VARIANCE",180);
            Register(registry,repository,"PRODUCTION.COST",360); Register(registry,repository,"PRODUCTION.STANDARD_ACTUAL_COST",360);
            Register(registry,repository,"PRODUCTION.LABOR.VARIANCE",360); Register(registry,repository,"PRODUCTION.OVERHEAD.VARIANCE",360);
            Register(registry,repository,"PRODUCTION.WIP",180); Register(registry,repository,"PRODUCTION.BOTTLENECK",360);
            Register(registry,repository,"PRODUCTION.EFFICIENCY",360); Register(registry,repository,"PRODUCTION.YIELD",360);
        }
        /// <summary>
        /// Each call creates a new agent instance for one code, converting minutes with
        /// TimeSpan.FromMinutes.
        /// </summary>
        private static void Register(AgentRegistry registry,IProductionAgentRepository repository,string code,int minutes){ registry.Register(new ProductionRuleAgent(code,repository), TimeSpan.FromMinutes(minutes)); }
    }
}
