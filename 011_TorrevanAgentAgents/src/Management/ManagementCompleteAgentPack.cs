/*
 * Registers twelve management rule agents that share one repository, all with the same 720-minute
 * interval. A private helper builds each ManagementRuleAgent and wraps the minutes in a TimeSpan.
 */
using System;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Management;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Management
{
    public static class ManagementCompleteAgentPack
    {
        public static void Register(AgentRegistry registry, IManagementAgentRepository repository)
        {
            Register(registry, repository, "MANAGEMENT.CEO.DAILY_BRIEF", 720);
            Register(registry, repository, "MANAGEMENT.CFO.DAILY_BRIEF", 720);
            Register(registry, repository, "MANAGEMENT.WEEKLY_BRIEF", 720);
            Register(registry, repository, "MANAGEMENT.MONTHLY_FINANCIAL_BRIEF", 720);
            Register(registry, repository, "MANAGEMENT.REVENUE.TREND", 720);
            Register(registry, repository, "MANAGEMENT.PROFIT.TREND", 720);
            Register(registry, repository, "MANAGEMENT.CASH.TREND", 720);
            Register(registry, repository, "MANAGEMENT.WORKING_CAPITAL", 720);
            Register(registry, repository, "MANAGEMENT.CUSTOMER.CONCENTRATION", 720);
            Register(registry, repository, "MANAGEMENT.SUPPLIER.CONCENTRATION", 720);
            Register(registry, repository, "MANAGEMENT.EXPENSE.GROWTH", 720);
            Register(registry, repository, "MANAGEMENT.MARGIN.EROSION", 720);
        }

        /// <summary>
        /// A code added here also needs a case in ManagementFindingBuilder's Meta.For, or its
        /// findings get the generic MANAGEMENT_FINDING metadata.
        /// </summary>
        private static void Register(AgentRegistry registry, IManagementAgentRepository repository, string code, int minutes)
        {
            registry.Register(new ManagementRuleAgent(code, repository), TimeSpan.FromMinutes(minutes));
        }
    }
}
