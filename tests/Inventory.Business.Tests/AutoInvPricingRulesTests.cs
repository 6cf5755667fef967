/*
 * Checks the costing job's date and rounding rules with no database. Split feeds fixed period
 * settings into SpilitSanadDate, and GetMonthName turns a period end into a label. RoundSanad
 * rebalances a hand-built voucher, spotting its net-amount lines by the account id held in
 * SaleGlobalValue.
 */
using System;
using System.Collections.Generic;
using ArgessAccModel;
using BuyAndSale.Entity;
using Inventory.Business;
using Xunit;

namespace Inventory.Business.Tests
{
    /// <summary>
    /// The costing job's rules that need no database: the voucher periods, their labels and the
    /// voucher rounding.
    /// </summary>
    public class AutoInvPricingRulesTests
    {
        /// <summary>
        /// The year is fixed at 1402; the tests use sanadType 0 for monthly periods and 2 for
        /// yearly ones.
        /// </summary>
        static List<string> Split(string from, string to, string yearDate, byte sanadType, bool fromSilent = false)
        {
            return new AutoInvPricingBLL().SpilitSanadDate(from, to, 1402, yearDate, sanadType, fromSilent);
        }

        [Fact]
        public void Monthly_periods_end_on_31_then_30_and_the_year_end_day_in_month_12()
        {
            // The first period ends at the end of month 5 although the range starts on day 10, and
            // the last ends on 07/30 although the range stops on 07/02, so every month the range
            // touches yields its full month end.
            Assert.Equal(new[] { "1402/05/31", "1402/06/31", "1402/07/30" }, Split("1402/05/10", "1402/07/02", "1402/12/29", 0));
            Assert.Equal(new[] { "1402/11/30", "1402/12/29" }, Split("1402/11/01", "1402/12/29", "1402/12/29", 0));
            // With a year end of 12/30, the last month keeps day 30, and periods carry on into the
            // next year's months.
            Assert.Equal(new[] { "1402/12/30", "1403/01/31", "1403/02/31" }, Split("1402/12/01", "1403/02/10", "1402/12/30", 0));
        }

        [Fact]
        public void From_silent_keeps_only_the_month_that_ends_on_the_range_end_and_yearly_needs_the_year_end()
        {
            // fromSilent drops each month whose end differs from the range end: 02/31 matches and
            // stays, while 02/20 is no month end, so nothing is left.
            Assert.Equal(new[] { "1402/02/31" }, Split("1402/01/01", "1402/02/31", "1402/12/29", 0, true));
            Assert.Empty(Split("1402/01/01", "1402/02/20", "1402/12/29", 0, true));
            // A yearly voucher is produced only when the range reaches the given year end; a range
            // stopping on 11/30 yields none.
            Assert.Equal(new[] { "1402/12/29" }, Split("1402/01/01", "1402/12/29", "1402/12/29", 2));
            Assert.Empty(Split("1402/01/01", "1402/11/30", "1402/12/29", 2));
        }

        [Fact]
        public void Month_names_label_monthly_and_yearly_vouchers_and_daily_ones_keep_the_date()
        {
            AutoInvPricingBLL bll = new AutoInvPricingBLL();
            Assert.Equal("فروردین ماه 1402", bll.GetMonthName("1402/01/31", 0));
            Assert.Equal("مهر ماه 1402", bll.GetMonthName("1402/07/30", 0));
            Assert.Equal("اسفند ماه 1402", bll.GetMonthName("1402/12/29", 0));
            // A month number outside 1 to 12 yields an empty label rather than an exception.
            Assert.Equal("", bll.GetMonthName("1402/13/01", 0));
            Assert.Equal("سال 1402", bll.GetMonthName("1402/12/29", 2));
            Assert.Equal("1402/08/15", bll.GetMonthName("1402/08/15", 1));
        }

        /// <summary>
        /// Net-amount lines differ from store lines only in that their GAccID equals
        /// gv.GMNetAmountAccCodeID.
        /// </summary>
        static SanadradModel Line(Guid acc, decimal debit, decimal credit)
        {
            return new SanadradModel { GAccID = acc, Debit = debit, Credit = credit };
        }

        [Fact]
        public void Rounding_uses_bankers_rounding_and_moves_a_gap_below_1000_into_the_first_net_amount_debit()
        {
            Guid net = Guid.NewGuid(), store = Guid.NewGuid();
            SaleGlobalValue gv = new SaleGlobalValue { GMNetAmountAccCodeID = net };

            SanadModel sanad = new SanadModel();
            sanad.lstSanadrad.Add(Line(store, 0, 10200.5m));
            sanad.lstSanadrad.Add(Line(net, 100m, 0));
            sanad.lstSanadrad.Add(Line(net, 10400.5m, 0));
            sanad.lstSanadrad.Add(Line(net, 5000m, 0));
            sanad.lstSanadrad.Add(Line(store, 0, 5000m));
            AutoInvPricingBLL.RoundSanad(sanad, gv);
            // 10200.5 -> 10200 and 10400.5 -> 10400; debits 15500, credits 15200: the gap of 300 leaves
            // the first net line able to carry it (10400), not the 100 line.
            Assert.Equal(10200m, sanad.lstSanadrad[0].Credit);
            Assert.Equal(100m, sanad.lstSanadrad[1].Debit);
            Assert.Equal(10100m, sanad.lstSanadrad[2].Debit);
            Assert.Equal(5000m, sanad.lstSanadrad[3].Debit);

            // Credits of 3500 face a debit of 3300: the 200 shortfall is added to the net line,
            // giving 3500.
            SanadModel shortDebit = new SanadModel();
            shortDebit.lstSanadrad.Add(Line(store, 0, 3500m));
            shortDebit.lstSanadrad.Add(Line(net, 3300m, 0));
            AutoInvPricingBLL.RoundSanad(shortDebit, gv);
            Assert.Equal(3500m, shortDebit.lstSanadrad[1].Debit);

            // Here the gap is exactly 1000, not below it, so no line is touched and the debit
            // stays 2000.
            SanadModel wide = new SanadModel();
            wide.lstSanadrad.Add(Line(store, 0, 1000m));
            wide.lstSanadrad.Add(Line(net, 2000m, 0));
            AutoInvPricingBLL.RoundSanad(wide, gv);
            Assert.Equal(2000m, wide.lstSanadrad[1].Debit);
        }
    }
}
