/*
 * Byte-backed enums for the outcome and kind of an interactive query. Only InteractiveQueryStatus
 * names zero, as NotRun, its default value.
 */
namespace Torrevan.Agent.Model.Interactive
{
    public enum InteractiveQueryStatus : byte
    {
        NotRun = 0,
        Success = 1,
        Partial = 2,
        CapabilityGap = 3,
        Unauthorized = 4,
        Unrecognized = 5,
        Failed = 6
    }

    public enum InteractiveQuestionClass : byte
    {
        DirectMetric = 1,
        CompositeAnalysis = 2,
        Scenario = 3,
        ManagementSummary = 4
    }
}
