/*
 * Registers fifteen payroll rule agents that share one repository. Each is scheduled with an
 * interval that ResolveMinutes chooses from its code.
 */
using System;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Payroll;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Payroll
{
    public static class PayrollCompleteAgentPack
    {
        public static void Register(AgentRegistry registry, IPayrollAgentRepository repository)
        {
            var codes = new[]
            {
                "PAYROLL.CALCULATION.CONTROL","PAYROLL.SALARY.CHANGE_ANOMALY","PAYROLL.DUPLICATE",
                "PAYROLL.UNEXPECTED_SALARY","PAYROLL.OVERTIME.ANOMALY","PAYROLL.ABSENCE.ANOMALY",
                "PAYROLL.ATTENDANCE.DISCREPANCY","PAYROLL.TAX.CONTROL","PAYROLL.INSURANCE.CONTROL",
                "PAYROLL.LOAN.DEDUCTION","PAYROLL.PAYMENT.MONITOR","PAYROLL.UNPAID_SALARY",
                "PAYROLL.EMPLOYEE.COST_TREND","PAYROLL.DEPARTMENT.ANALYSIS","PAYROLL.CLOSING"
            };
            foreach (var code in codes) registry.Register(new PayrollRuleAgent(code, repository), TimeSpan.FromMinutes(ResolveMinutes(code)));
        }

        /// <summary>
        /// Uses 120 minutes for calculation control, payment monitor and unpaid salary, and 180 for
        /// tax, insurance and loan deduction. The other nine codes get 360, and the comparisons are
        /// exact and case-sensitive.
        /// </summary>
        private static int ResolveMinutes(string code)
        {
            if (code == "PAYROLL.CALCULATION.CONTROL" || code == "PAYROLL.PAYMENT.MONITOR" || code == "PAYROLL.UNPAID_SALARY") return 120;
            if (code == "PAYROLL.TAX.CONTROL" || code == "PAYROLL.INSURANCE.CONTROL" || code == "PAYROLL.LOAN.DEDUCTION") return 180;
            return 360;
        }
    }
}
