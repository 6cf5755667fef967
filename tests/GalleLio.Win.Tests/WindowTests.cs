/*
 * Opens the two windows for real and checks what they show right after opening. The main window
 * fills its subsystem and information combo boxes from TransferSelectionCatalog. The range window
 * shows dates, year choices and a checklist built from the companies and years passed in. Controls
 * are found by name through Find or by type through Flatten, so renaming a control or changing its
 * type breaks these tests.
 */
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Win;
using Xunit;

namespace GalleLio.Win.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Searches nested containers too; Single throws when the name is missing or used twice, so
        /// a duplicated name fails the test instead of picking one.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Main_window_lists_the_subsystems_and_the_items_of_the_chosen_one()
        {
            using (var form = new MainForm())
            {
                form.Show();
                // Pumps pending window messages so that work queued while showing the form has run
                // before any control is read.
                Application.DoEvents();
                var subsystems = Find<ComboBox>(form, "cmbSubsystem");
                // Items are compared by their displayed text, so the combo box must list the
                // default subsystems sorted by Order and shown by Title.
                Assert.Equal(TransferSelectionCatalog.GetDefaultSubsystems().OrderBy(x => x.Order).Select(x => x.Title),
                    subsystems.Items.Cast<object>().Select(x => subsystems.GetItemText(x)));
                Assert.Equal("ابتدا مبدأ و مقصد را کامل انتخاب کنید.", Find<Label>(form, "lblWorkStatus").Text);

                // Choosing the second subsystem must refill the information list; only its first
                // six keys are pinned, so it may hold more.
                subsystems.SelectedIndex = 1;
                var information = Find<ComboBox>(form, "cmbInformation");
                Assert.Equal(new[] { "TR.CASH", "TR.ACCOUNT", "TR.CHECKBOOK", "TR.TANKHAH", "TR.CARDREADER", "TR.RECEIPT" },
                    information.Items.Cast<TransferSelectionItemDefinition>().Take(6).Select(x => x.Key));
                Assert.False(Find<Button>(form, "btnTransferSelected").Enabled);
                form.Close();
            }
        }

        [Fact]
        public void Range_window_starts_on_the_chosen_years_with_the_source_year_dates()
        {
            var company = new TorrevanCompanyOption { CompanyId = 3, CompanyName = "Alpha" };
            company.Years.Add(new TorrevanFinancialYearOption { FinancialYear = 1404, DatabaseName = "A1404", FromDate = "1404/01/01", ToDate = "1404/12/29" });
            company.Years.Add(new TorrevanFinancialYearOption { FinancialYear = 1405, DatabaseName = "A1405", FromDate = "1405/01/01", ToDate = "1405/12/29" });
            // The matching company sits second, behind one with id 1, so the form must select by
            // the id 3 passed below rather than by position.
            var companies = new[] { new TorrevanCompanyOption { CompanyId = 1, CompanyName = "Other" }, company };
            var server = new ConnectionProfile { ServerName = "localhost" };
            using (var form = new RangeTransferForm(companies, companies, server, server, 3, 3, 1404, 1405))
            {
                form.Show();
                Application.DoEvents();
                var texts = Flatten(form).OfType<TextBox>().Select(x => x.Text).ToList();
                Assert.Contains("1404/01/01", texts);
                Assert.Contains("1404/12/29", texts);
                // Sorted because the order in which Flatten reaches the two year combo boxes is
                // not pinned; one must hold A1404 and the other A1405.
                var years = Flatten(form).OfType<ComboBox>().Where(x => x.SelectedItem is TorrevanFinancialYearOption).Select(x => ((TorrevanFinancialYearOption)x.SelectedItem).DatabaseName).ToList();
                Assert.Equal(new[] { "A1404", "A1405" }, years.OrderBy(x => x));
                Assert.Equal(TransferSelectionCatalog.GetAllItems().Count, Flatten(form).OfType<CheckedListBox>().Single().Items.Count);
                form.Close();
            }
        }

        /// <summary>
        /// Depth-first walk that yields each control before its children, reaching controls inside
        /// panels that form.Controls alone would miss.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Flatten(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Flatten(child)) yield return grandChild;
            }
        }
    }
}
