/*
 * Byte-backed enums for agent level, trigger, execution status and finding severity. Every member
 * is numbered from 1, so a zero value matches no named member.
 */
namespace Torrevan.Agent.Model
{
    public enum AgentLevel : byte
    {
        Monitor = 1,
        Analyze = 2,
        Recommend = 3,
        Act = 4
    }

    public enum AgentTriggerType : byte
    {
        Schedule = 1,
        Event = 2,
        Manual = 3,
        Remote = 4
    }

    public enum ExecutionStatus : byte
    {
        Queued = 1,
        Running = 2,
        Succeeded = 3,
        Failed = 4,
        Cancelled = 5,
        TimedOut = 6,
        Skipped = 7
    }

    public enum FindingSeverity : byte
    {
        Information = 1,
        /// <summary>
        /// Info and High are aliases with the same values as Information and Critical, so they
        /// compare equal to them.
        /// </summary>
        Info = Information,
        Warning = 2,
        Critical = 3,
        High = Critical
    }
}
