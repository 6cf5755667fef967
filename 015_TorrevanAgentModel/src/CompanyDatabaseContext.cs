/*
 * Describes one company's database for one financial year, with the year's from, to and close
 * dates kept as strings.
 */
using System;

namespace Torrevan.Agent.Model
{
    public sealed class CompanyDatabaseContext
    {
        public int CompanyId { get; set; }
        public Guid GCompanyId { get; set; }
        public string CompanyName { get; set; }
        public int FinancialYear { get; set; }
        public string DatabaseName { get; set; }
        public string YearStatus { get; set; }

        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string CloseDate { get; set; }

        /// <summary>
        /// Only a YearStatus equal to "0" counts as inactive. Null, "1" or any other text makes
        /// this true, including "0" with spaces around it.
        /// </summary>
        public bool IsActiveYear
        {
            get
            {
                return !string.Equals(this.YearStatus, "0", StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
