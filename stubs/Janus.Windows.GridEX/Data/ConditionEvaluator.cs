// Stands in for the value comparison of Janus.Data that GridEX's filter row uses.
using System;
using Janus.Windows.GridEX;

namespace Janus.Data
{
    public static class ConditionEvaluator
    {
        /// <summary>True when the shown text of a cell meets the condition for the typed text.</summary>
        public static bool Evaluate(string cellText, FilterConditionOperator condition, string value)
        {
            if (string.IsNullOrEmpty(value)) return true;
            switch (condition)
            {
                case FilterConditionOperator.Contains:
                    return cellText != null && cellText.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
                default:
                    throw new ArgumentOutOfRangeException("condition");
            }
        }
    }
}
