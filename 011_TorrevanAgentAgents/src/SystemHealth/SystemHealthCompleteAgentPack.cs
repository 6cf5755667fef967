/*
 * Runs fourteen system-health agents that read health alerts from a repository and report each one
 * as a finding. Every agent passes its own code to the repository together with thresholds parsed
 * from optional JSON configuration, such as backup age, heartbeat age, query duration, queue size
 * and free disk percentage. Each returned alert becomes exactly one finding through the shared
 * finding builder. Two codes run every hour and the rest every three hours.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.SystemHealth;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.SystemHealth
{
    public static class SystemHealthCompleteAgentPack
    {
        /// <summary>
        /// SYSTEM.AGENT_SERVICE.HEALTH and SYSTEM.QUEUE.BACKLOG use 60 minutes. The other twelve
        /// use 180. All fourteen share one repository instance.
        /// </summary>
        public static void Register(AgentRegistry registry, ISystemHealthAgentRepository repository)
        {
            Register(registry, repository, "SYSTEM.DATABASE.HEALTH", 180);
            Register(registry, repository, "SYSTEM.DATABASE.GROWTH", 180);
            Register(registry, repository, "SYSTEM.BACKUP.HEALTH", 180);
            Register(registry, repository, "SYSTEM.BACKUP.MISSING", 180);
            Register(registry, repository, "SYSTEM.AGENT_SERVICE.HEALTH", 60);
            Register(registry, repository, "SYSTEM.AGENT.FAILURE", 180);
            Register(registry, repository, "SYSTEM.AGENT.TIMEOUT", 180);
            Register(registry, repository, "SYSTEM.LONG_QUERY", 180);
            Register(registry, repository, "SYSTEM.QUEUE.BACKLOG", 60);
            Register(registry, repository, "SYSTEM.JALNOVO.CONNECTIVITY", 180);
            Register(registry, repository, "SYSTEM.LICENSE.STATUS", 180);
            Register(registry, repository, "SYSTEM.AGENT.VERSION", 180);
            Register(registry, repository, "SYSTEM.DISK.SPACE", 180);
            Register(registry, repository, "SYSTEM.SQLSERVER.HEALTH", 180);
        }

        /// <summary>
        /// Converts the minute count to a TimeSpan, so 180 becomes a three-hour interval.
        /// </summary>
        private static void Register(AgentRegistry registry, ISystemHealthAgentRepository repository, string code, int minutes)
        {
            registry.Register(new SystemHealthRuleAgent(code, repository), TimeSpan.FromMinutes(minutes));
        }
    }

    internal sealed class SystemHealthRuleAgent : ITorrevanAgent
    {
        private readonly ISystemHealthAgentRepository _repository;

        public SystemHealthRuleAgent(string code, ISystemHealthAgentRepository repository)
        {
            AgentCode = code;
            _repository = repository;
        }

        public string AgentCode { get; private set; }

        /// <summary>
        /// The config is parsed on every run, so threshold changes take effect on the next
        /// execution without re-registering.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            var config = SystemHealthAgentConfig.Parse(context.ConfigJson);
            // Copies the config values into the query options one to one. The repository receives
            // them together with the agent code and financial year.
            var query = new SystemHealthQueryOptions
            {
                MaxRows = config.MaxRows,
                BackupMaxAgeHours = config.BackupMaxAgeHours,
                HeartbeatMaxAgeSeconds = config.HeartbeatMaxAgeSeconds,
                FailureLookbackHours = config.FailureLookbackHours,
                TimeoutMs = config.TimeoutMs,
                LongQueryMs = config.LongQueryMs,
                QueueThreshold = config.QueueThreshold,
                DiskFreePercent = config.DiskFreePercent,
                RemotePolicyMaxAgeHours = config.RemotePolicyMaxAgeHours
            };
            var sw = Stopwatch.StartNew();
            // dbWatch times only the GetAlerts call. sw also includes building the findings.
            var dbWatch = Stopwatch.StartNew();
            var alerts = _repository.GetAlerts(context.DatabaseName, AgentCode, context.FinancialYear, query);
            dbWatch.Stop();

            var findings = new List<AgentFinding>();
            // Cancellation is checked before each alert, and a cancel discards all findings built
            // so far.
            foreach (var alert in alerts)
            {
                cancellationToken.ThrowIfCancellationRequested();
                findings.Add(SystemHealthFindingBuilder.Build(AgentCode, alert));
            }
            sw.Stop();
            var result = new AgentResult { Success = true, Message = findings.Count + " system-health finding(s)." };
            result.Findings.AddRange(findings);
            // On return RowsRead equals FindingsCount, since exactly one finding is built per
            // alert.
            result.Metrics.RowsRead = alerts.Count;
            result.Metrics.FindingsCount = findings.Count;
            result.Metrics.DatabaseTimeMs = dbWatch.ElapsedMilliseconds;
            result.Metrics.DurationMs = sw.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
    }

    internal sealed class SystemHealthAgentConfig
    {
        public int MaxRows { get; set; }
        public int BackupMaxAgeHours { get; set; }
        public int HeartbeatMaxAgeSeconds { get; set; }
        public int FailureLookbackHours { get; set; }
        public int TimeoutMs { get; set; }
        public int LongQueryMs { get; set; }
        public int QueueThreshold { get; set; }
        public decimal DiskFreePercent { get; set; }
        public int RemotePolicyMaxAgeHours { get; set; }

        public static SystemHealthAgentConfig Parse(string json)
        {
            // These defaults apply for blank JSON, missing keys or non-numeric values.
            var result = new SystemHealthAgentConfig
            {
                MaxRows = 500,
                BackupMaxAgeHours = 26,
                HeartbeatMaxAgeSeconds = 30,
                FailureLookbackHours = 24,
                TimeoutMs = 60000,
                LongQueryMs = 10000,
                QueueThreshold = 20,
                DiskFreePercent = 10m,
                RemotePolicyMaxAgeHours = 24
            };
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                var dict = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                // Each integer is clamped to its range: MaxRows 9000 becomes 5000, and
                // HeartbeatMaxAgeSeconds 5 becomes 10.
                result.MaxRows = I(dict, "MaxRows", result.MaxRows, 1, 5000);
                result.BackupMaxAgeHours = I(dict, "BackupMaxAgeHours", result.BackupMaxAgeHours, 1, 720);
                result.HeartbeatMaxAgeSeconds = I(dict, "HeartbeatMaxAgeSeconds", result.HeartbeatMaxAgeSeconds, 10, 3600);
                result.FailureLookbackHours = I(dict, "FailureLookbackHours", result.FailureLookbackHours, 1, 720);
                result.TimeoutMs = I(dict, "TimeoutMs", result.TimeoutMs, 1000, 3600000);
                result.LongQueryMs = I(dict, "LongQueryMs", result.LongQueryMs, 100, 3600000);
                result.QueueThreshold = I(dict, "QueueThreshold", result.QueueThreshold, 1, 100000);
                result.RemotePolicyMaxAgeHours = I(dict, "RemotePolicyMaxAgeHours", result.RemotePolicyMaxAgeHours, 1, 720);
                // DiskFreePercent is the only value without a range clamp. Any parsed decimal,
                // including a negative one, is kept.
                result.DiskFreePercent = D(dict, "DiskFreePercent", result.DiskFreePercent);
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Returns the fallback for a missing key or non-integer text. Otherwise it clamps to
        /// min..max.
        /// </summary>
        private static int I(Dictionary<string, object> d, string k, int f, int min, int max)
        {
            object value; int parsed;
            if (d == null || !d.TryGetValue(k, out value) || !int.TryParse(Convert.ToString(value), out parsed)) return f;
            if (parsed < min) parsed = min;
            if (parsed > max) parsed = max;
            return parsed;
        }

        /// <summary>
        /// The value is formatted and parsed with the invariant culture, so "7.5" reads as 7.5m
        /// regardless of machine locale. A parse failure returns the fallback.
        /// </summary>
        private static decimal D(Dictionary<string, object> d, string k, decimal f)
        {
            object value; decimal parsed;
            if (d == null || !d.TryGetValue(k, out value) || !decimal.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parsed)) return f;
            return parsed;
        }
    }
}
