/*
 * Checks that the step model shows its created and last-updated dates as solar-calendar text.
 */
using System;
using DORSANEX.AbcModel;
using Xunit;

namespace DORSANEX.Abc.Tests
{
    public class CalculateTashimDetailModelTests
    {
        [Fact]
        public void Created_and_last_updated_dates_show_in_the_solar_calendar()
        {
            CalculateTashimDetailModel step = new CalculateTashimDetailModel();
            // Times just before and just after midnight check that only the calendar day counts.
            step.CreatedDate = new DateTime(2024, 3, 20, 23, 59, 0);
            step.LastUpdatedDate = new DateTime(2025, 3, 20, 0, 1, 0);

            Assert.Equal("1403/01/01", step.CreatedDateShamsi);
            Assert.Equal("1403/12/30", step.LastUpdateedDateShamsi);
        }
    }
}
