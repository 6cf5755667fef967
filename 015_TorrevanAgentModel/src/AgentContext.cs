/*
 * Bundles the inputs of one agent run: agent, instance and execution ids, the target company,
 * year, database and server, an optional user, the trigger, the run date and the JSON config. Both
 * company ids are nullable, so code reading them must handle a run that has neither.
 */
using System;

namespace Torrevan.Agent.Model
{
    public sealed class AgentContext
    {
        public Guid AgentId { get; set; }

        public Guid AgentInstanceId { get; set; }

        public Guid ExecutionId { get; set; }

        public Guid? GCompanyId { get; set; }

        public int? CompanyId { get; set; }

        public int FinancialYear { get; set; }

        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        public Guid? UserId { get; set; }

        public AgentTriggerType TriggerType { get; set; }

        public DateTime ExecutionDate { get; set; }

        public string ConfigJson { get; set; }
    }
}
