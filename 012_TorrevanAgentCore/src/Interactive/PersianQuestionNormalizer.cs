/*
 * Normalizes Persian question text for matching and pulls the first number out of it. Normalize
 * maps Arabic yeh and kaf to their Persian forms, turns zero-width non-joiner and direction marks
 * into spaces, maps Persian and Arabic-Indic digits to ASCII, and lowercases. It also collapses
 * each run of other characters into one space, and Tokens splits that result into a set of words.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Torrevan.Agent.Core.Interactive
{
    public static class PersianQuestionNormalizer
    {
        public static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            var normalized = value.Trim()
                .Replace('ي', 'ی')
                .Replace('ك', 'ک')
                .Replace('\u200C', ' ')
                .Replace('\u200F', ' ')
                .Replace('\u200E', ' ');

            var sb = new StringBuilder(normalized.Length);
            var previousSpace = false;
            foreach (var ch in normalized)
            {
                var digitNormalized = NormalizeDigit(ch);
                // Letters, digits, '%', '/' and '.' are kept, and anything else becomes a
                // separator. Example: "  Sales?? 2%! " becomes "sales 2%".
                var allowed = char.IsLetterOrDigit(digitNormalized) || digitNormalized == '%' || digitNormalized == '/' || digitNormalized == '.';
                if (allowed)
                {
                    sb.Append(char.ToLowerInvariant(digitNormalized));
                    previousSpace = false;
                }
                else if (!previousSpace)
                {
                    sb.Append(' ');
                    previousSpace = true;
                }
            }

            return sb.ToString().Trim();
        }

        public static ISet<string> Tokens(string value)
        {
            var normalized = Normalize(value);
            // Repeated words collapse into one entry, and empty or whitespace input yields an
            // empty set.
            return new HashSet<string>(normalized.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static decimal? ExtractFirstNumber(string value)
        {
            var normalized = NormalizeDigits(value ?? string.Empty);
            var sb = new StringBuilder();
            var hasDigit = false;
            foreach (var ch in normalized)
            {
                // Collects the first run of digits, accepting dots only after a digit, and stops
                // at the next other character. Example: "about ۱۲.۵%" gives 12.5, while "v1.2.3"
                // collects "1.2.3", which fails to parse and returns null.
                if (char.IsDigit(ch) || (ch == '.' && hasDigit)) { sb.Append(ch); hasDigit = true; }
                else if (hasDigit) break;
            }
            decimal parsed;
            return decimal.TryParse(sb.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parsed) ? parsed : (decimal?)null;
        }

        private static string NormalizeDigits(string value)
        {
            var sb = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                sb.Append(NormalizeDigit(ch));
            }
            return sb.ToString();
        }

        private static char NormalizeDigit(char ch)
        {
            const string persian = "۰۱۲۳۴۵۶۷۸۹";
            const string arabic = "٠١٢٣٤٥٦٧٨٩";
            // The position within each ten-character string is the digit value, so the character
            // at index 3 maps to '3'.
            var idx = persian.IndexOf(ch);
            if (idx >= 0) return (char)('0' + idx);
            idx = arabic.IndexOf(ch);
            if (idx >= 0) return (char)('0' + idx);
            return ch;
        }
    }
}
