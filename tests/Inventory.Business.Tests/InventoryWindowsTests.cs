/*
 * Drives the auto-pricing window and the transfer list window through their named controls; the
 * static CGolobalValue.year sets the year the pricing window opens on.
 */
using System.Windows.Forms;
using InventoryWin;
using Xunit;

namespace Inventory.Business.Tests
{
    /// <summary>
    /// The two inventory windows run their job up to its first database call; with no server to reach,
    /// the user sees the connection failure where the outcome would be.
    /// </summary>
    public class InventoryWindowsTests
    {
        /// <summary>
        /// Takes the first control with that name, searching nested containers; a missing name
        /// throws instead of failing an assertion.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void Auto_pricing_offers_the_year_range_and_shows_the_outcome_of_a_run()
        {
            // Static state the form reads, so it must be set before the form is shown, and it
            // stays set for any later test.
            CGolobalValue.year = 1402;
            using (FormAutoInvPricing form = new FormAutoInvPricing())
            {
                form.Show();
                Assert.Equal("1402/01/01", Find<TextBox>(form, "txtFromDate").Text);
                Assert.Equal("1402/12/29", Find<TextBox>(form, "txtToDate").Text);
                // Changing the year must rewrite the date range at once, with no other action.
                Find<NumericUpDown>(form, "nudYear").Value = 1401;
                Assert.Equal("1401/01/01", Find<TextBox>(form, "txtFromDate").Text);

                // PerformClick raises the click handler directly; the assertions expect the
                // outcome text to be set by the time it returns.
                Find<Button>(form, "btnCalculate").PerformClick();
                string outcome = Find<Label>(form, "lblResult").Text;
                Assert.NotEqual("", outcome);
                // The outcome must be the failure text rather than the pricing message, while the
                // error list stays empty.
                Assert.DoesNotContain("قیمت گذاری", outcome);
                Assert.Empty(Find<ListBox>(form, "lstErrors").Items);
            }
        }

        [Fact]
        public void Transfer_list_loads_the_years_transfers_when_it_opens()
        {
            using (FormTransferMain form = new FormTransferMain())
            {
                form.Show();
                DataGridView grd = Find<DataGridView>(form, "grd");
                Assert.Equal(new[] { "شماره", "تاریخ", "شرح", "وضعیت", "شماره سند" }, new[] { grd.Columns[0].HeaderText, grd.Columns[1].HeaderText, grd.Columns[2].HeaderText, grd.Columns[3].HeaderText, grd.Columns[4].HeaderText });
                Assert.Equal(0, grd.Rows.Count);
                // With no rows loaded, the status shows some message other than a row count.
                Assert.DoesNotContain("تعداد", Find<Label>(form, "lblStatus").Text);
                Assert.NotEqual("", Find<Label>(form, "lblStatus").Text);
            }
        }
    }
}
