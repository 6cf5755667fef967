/*
 * Tests three sub-menus of the main window. Each is built through a constructor taking one string
 * and given a private dv rights view instead of database rights. The first theory shows that
 * hasAccess reads the matching rights row into BtnUserAccess yet still returns false. The second
 * counts the tagged toolbar buttons and checks one button's caption and image. It then clicks that
 * button while a timer records and closes any new window, expecting a single window titled اخطار
 * and no new MDI child.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace ZalmeRia.Tests
{
    /// <summary>
    /// The three sub-menus of the main window: their rights rule and what the user sees.
    /// </summary>
    public class MenuTests
    {
        public static IEnumerable<object[]> Menus()
        {
            // Each entry pairs a menu form type with a code that is given a rights row in the
            // tests.
            yield return new object[] { typeof(FormBuyAndSale), "0122" };
            yield return new object[] { typeof(FormInvAccounting), "0200" };
            yield return new object[] { typeof(FormTreasury), "0034" };
        }

        static Form Build(Type menu, params string[] codes)
        {
            Form form = (Form)Activator.CreateInstance(menu, "test");
            DataTable rights = new DataTable("Table");
            rights.Columns.Add("mCode");
            rights.Columns.Add("aType");
            rights.Columns.Add("gCode");
            foreach (string code in codes)
                rights.Rows.Add(code, "11110000", "1");
            // dv is replaced before any check, so hasAccess reads only these rows.
            menu.GetField("dv", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new DataView(rights));
            return form;
        }

        static object Private(Form form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Theory]
        [MemberData(nameof(Menus))]
        public void Rights_row_is_read_but_the_lock_still_refuses(Type menu, string code)
        {
            using (Form form = Build(menu, "0001", code))
            {
                MethodInfo hasAccess = menu.GetMethod("hasAccess", BindingFlags.Instance | BindingFlags.NonPublic);
                // 9998 has no row, so the access string resets to eight zeros.
                Assert.False((bool)hasAccess.Invoke(form, new object[] { "9998" }));
                Assert.Equal("00000000", Private(form, "BtnUserAccess"));
                // The row for the menu's own code is read, as BtnUserAccess shows, but access is
                // still refused.
                Assert.False((bool)hasAccess.Invoke(form, new object[] { code }));
                Assert.Equal("11110000", Private(form, "BtnUserAccess"));
            }
        }

        [Theory]
        [InlineData(typeof(FormBuyAndSale), 55, "btnSelFact", "(204) فاكتور فروش معمولی")]
        [InlineData(typeof(FormInvAccounting), 48, "btnTransferPricing", "(305) قيمت گذاري کاردکس")]
        [InlineData(typeof(FormTreasury), 34, "btnDaryaft", "(201) برگه دریافت وجه معمولی")]
        public void Menu_shows_its_buttons_and_a_button_without_its_right_opens_nothing(Type menu, int buttons, string name, string caption)
        {
            // An MDI parent lets the menu be shown as its child, so a refused click can be checked
            // against MdiChildren.
            using (Form main = new Form { IsMdiContainer = true })
            using (Form form = Build(menu))
            {
                form.MdiParent = main;
                main.Show();
                form.Show();
                // Only buttons with a Tag are counted toward the expected totals of 55, 48 and 34.
                List<ToolStripButton> tagged = form.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<ToolStrip>())
                    .SelectMany(s => s.Items.OfType<ToolStripButton>()).Where(b => b.Tag != null).ToList();
                Assert.Equal(buttons, tagged.Count);
                ToolStripButton button = tagged.Single(b => b.Name == name);
                Assert.Equal(caption, button.Text);
                Assert.NotNull(button.Image);

                List<string> shown = new List<string>();
                // If the click opens a modal window, PerformClick does not return until that
                // window closes. The timer ticks every 50 ms inside that loop, recording the title
                // of each window other than main and form and then closing it.
                Timer closer = new Timer { Interval = 50 };
                closer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != main && f != form).ToList())
                    {
                        shown.Add(open.Text);
                        open.Close();
                    }
                };
                closer.Start();
                button.PerformClick();
                closer.Stop();

                // The only window that appeared was titled اخطار, and the menu is still the only
                // MDI child, so the button opened nothing.
                Assert.Equal(new[] { "اخطار" }, shown);
                Assert.Equal(new[] { form }, main.MdiChildren);
            }
        }
    }
}
