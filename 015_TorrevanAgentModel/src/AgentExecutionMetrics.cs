/*
 * Holds four numeric measurements of one agent execution, which callers set directly; nothing here
 * computes them.
 */
namespace Torrevan.Agent.Model
{
    public sealed class AgentExecutionMetrics
    {
        public long DurationMs { get; set; }
        public long DatabaseTimeMs { get; set; }
        public int RowsRead { get; set; }
        public int FindingsCount { get; set; }
    }
}
