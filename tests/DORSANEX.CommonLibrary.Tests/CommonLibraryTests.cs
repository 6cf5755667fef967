/*
 * Tests the shared date helpers. ToShamsi turns a date into ten-character solar text, and ChekDate
 * filters keys typed into a date text box, deciding whether a key is refused and what character it
 * becomes.
 */
using System;
using System.Windows.Forms;
using Commponet.MRM;
using DORSANEX.CommonLibrary;
using Xunit;

namespace DORSANEX.CommonLibrary.Tests
{
    public class CommonLibraryTests
    {
        [Theory]
        [InlineData(1979, 2, 11, "1357/11/22")]
        [InlineData(2024, 3, 20, "1403/01/01")]
        [InlineData(2025, 3, 20, "1403/12/30")]
        [InlineData(1, 1, 1, "0001/01/01")]
        public void ToShamsi_gives_the_persian_date_in_ten_characters(int y, int m, int d, string expected)
        {
            // 23:59 shows the time of day is dropped, and year 1 comes out zero-padded to four
            // digits.
            string shamsi = AHelper.ToShamsi(new DateTime(y, m, d, 23, 59, 0));
            Assert.Equal(expected, shamsi);
            Assert.Equal(10, shamsi.Length);
        }

        /// <summary>
        /// Rows cover a digit and a slash in place, key code 8 let through unchanged, Persian and
        /// Arabic-Indic digits rewritten to ASCII, a letter refused, and typing past a full date or
        /// a second slash refused.
        /// </summary>
        [Theory]
        [InlineData("1402/0", '7', false, '7')]
        [InlineData("1402", '/', false, '/')]
        [InlineData("1402/07/15", 8, false, 8)]
        [InlineData("140", 0x06F2, false, '2')]
        [InlineData("140", 0x0663, false, '3')]
        [InlineData("140", 'a', true, 'a')]
        [InlineData("1402/07/15", '1', true, '1')]
        [InlineData("1402/07/", '/', true, '/')]
        public void ChekDate_lets_only_a_persian_date_be_typed(string text, int key, bool refused, int typed)
        {
            using (TextBox box = new TextBox { Text = text })
            {
                box.SelectionStart = text.Length;
                object sender = box;
                KeyPressEventArgs e = new KeyPressEventArgs((char)key);
                CFormTools.ChekDate(ref sender, ref e);
                Assert.Equal(refused, e.Handled);
                Assert.Equal((char)typed, e.KeyChar);
            }
        }

        [Fact]
        public void ChekDate_counts_the_selected_text_as_replaced()
        {
            using (TextBox box = new TextBox { Text = "1402/07/15" })
            {
                // With the last two characters selected, a typed digit replaces them, so the full
                // date is not refused.
                box.Select(8, 2);
                object sender = box;
                KeyPressEventArgs e = new KeyPressEventArgs('2');
                CFormTools.ChekDate(ref sender, ref e);
                Assert.False(e.Handled);
            }
        }
    }
}
