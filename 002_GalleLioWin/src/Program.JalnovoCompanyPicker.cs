/*
 * Keeps the last source and destination SQL Server connection profiles in an XML file under the
 * user's local application data, with passwords protected per Windows user. It also holds a dialog
 * that edits one server connection and accepts it only after a successful test that runs catalog
 * discovery. A second dialog lists base records the destination lacks and blocks confirmation
 * while any of them conflicts. Batch selection criteria decide which rows match by date range or
 * code range, after mapping Persian and Arabic-Indic digits to ASCII.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using Core = GalleLio.Core;
using Data = GalleLio.Data;

namespace GalleLio.Win
{
    /// <summary>
    /// Reads and writes a single fixed-path XML file with one Source and one Destination element;
    /// Save always rewrites both together.
    /// </summary>
    internal sealed class ConnectionProfileStore
    {
        /// <summary>
        /// Extra entropy passed to DPAPI on both protect and unprotect; changing these bytes makes
        /// every stored password unreadable, so it comes back as empty text.
        /// </summary>
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("GalleLio.ConnectionProfile.v1");
        private readonly string filePath;

        public ConnectionProfileStore()
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnovo", "GalleLio");
            filePath = Path.Combine(directory, "ConnectionProfiles.xml");
        }

        /// <summary>
        /// Returns an empty holder, with both profiles null, when the file is missing, the root
        /// element is not ConnectionProfiles, or anything throws while parsing.
        /// </summary>
        public SavedConnectionProfiles Load()
        {
            var result = new SavedConnectionProfiles();
            if (!File.Exists(filePath)) return result;

            try
            {
                var document = new XmlDocument();
                document.Load(filePath);
                XmlElement root = document.DocumentElement;
                if (root == null || !string.Equals(root.Name, "ConnectionProfiles", StringComparison.OrdinalIgnoreCase))
                    return result;

                // A missing Source or Destination element gives a null profile rather than a
                // default one.
                result.Source = ReadProfile(root.SelectSingleNode("Source") as XmlElement);
                result.Destination = ReadProfile(root.SelectSingleNode("Destination") as XmlElement);
            }
            catch
            {
                // A new instance is returned because one profile may already have been filled
                // before the failure; this keeps the result all-or-nothing.
                return new SavedConnectionProfiles();
            }

            return result;
        }

        /// <summary>
        /// Either argument may be null and is then written as an empty profile.
        /// </summary>
        public void Save(Core.ConnectionProfile source, Core.ConnectionProfile destination)
        {
            string directory = Path.GetDirectoryName(filePath);
            // Ensures the folder exists before anything is written, since XmlDocument.Save does
            // not create directories.
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            var document = new XmlDocument();
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(declaration);
            XmlElement root = document.CreateElement("ConnectionProfiles");
            root.SetAttribute("version", "1");
            document.AppendChild(root);
            root.AppendChild(CreateProfileElement(document, "Source", source));
            root.AppendChild(CreateProfileElement(document, "Destination", destination));

            // Write to a temp file first, then replace.
            // This prevents a partially written connection profile if the application crashes mid-save.
            string tempPath = filePath + ".tmp";
            document.Save(tempPath);
            // File.Replace needs an existing target, so the first save falls back to Move. The
            // null backup argument means no backup copy is kept.
            if (File.Exists(filePath)) File.Replace(tempPath, filePath, null);
            else File.Move(tempPath, filePath);
        }

        /// <summary>
        /// Writes every field as an attribute, and missing strings become empty attributes.
        /// AuthenticationMode is written by enum name, which is the form ReadProfile parses back.
        /// </summary>
        private static XmlElement CreateProfileElement(XmlDocument document, string name, Core.ConnectionProfile profile)
        {
            var element = document.CreateElement(name);
            profile = profile ?? new Core.ConnectionProfile();
            element.SetAttribute("ServerName", profile.ServerName ?? string.Empty);
            element.SetAttribute("DatabaseName", profile.DatabaseName ?? string.Empty);
            element.SetAttribute("AuthenticationMode", profile.AuthenticationMode.ToString());
            element.SetAttribute("UserName", profile.UserName ?? string.Empty);
            // Only the protected, Base64-encoded form of the password reaches the file.
            element.SetAttribute("ProtectedPassword", Protect(profile.Password));
            return element;
        }

        /// <summary>
        /// Missing attributes read back as empty strings, because XmlElement.GetAttribute returns
        /// empty text for them.
        /// </summary>
        private static Core.ConnectionProfile ReadProfile(XmlElement element)
        {
            if (element == null) return null;
            var authMode = Core.SqlAuthenticationMode.Windows;
            Core.SqlAuthenticationMode parsed;
            // The parse ignores case; a missing or unknown value leaves Windows authentication as
            // the default.
            if (Enum.TryParse(element.GetAttribute("AuthenticationMode"), true, out parsed)) authMode = parsed;

            return new Core.ConnectionProfile
            {
                ServerName = element.GetAttribute("ServerName"),
                DatabaseName = element.GetAttribute("DatabaseName"),
                AuthenticationMode = authMode,
                UserName = element.GetAttribute("UserName"),
                Password = Unprotect(element.GetAttribute("ProtectedPassword"))
            };
        }

        /// <summary>
        /// An empty or null password is stored as an empty attribute, so there is nothing to
        /// decrypt later.
        /// </summary>
        private static string Protect(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            byte[] plainBytes = Encoding.UTF8.GetBytes(value);
            // CurrentUser scope means only the same Windows account can unprotect the result;
            // copying the file to another account yields empty passwords.
            byte[] protectedBytes = ProtectedData.Protect(plainBytes, Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        private static string Unprotect(string value)
        {
            // Whitespace-only input is treated like a missing password.
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            try
            {
                byte[] protectedBytes = Convert.FromBase64String(value);
                byte[] plainBytes = ProtectedData.Unprotect(protectedBytes, Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch
            {
                // Bad Base64, a different user or changed entropy all fall back to an empty
                // password instead of failing the whole load.
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Plain holder for Load's result; either property can be null.
    /// </summary>
    internal sealed class SavedConnectionProfiles
    {
        public Core.ConnectionProfile Source { get; set; }
        public Core.ConnectionProfile Destination { get; set; }
    }

    /// <summary>
    /// Modal editor for one server connection. OK only becomes usable after Test succeeds, and any
    /// later edit invalidates that result.
    /// </summary>
    internal sealed class ConnectionSettingsForm : Form
    {
        private readonly Data.TorrevanCatalogService catalogService = new Data.TorrevanCatalogService();
        private readonly string preferredDatabase;
        private readonly TextBox txtServer = new TextBox();
        private readonly ComboBox cmbAuth = new ComboBox();
        private readonly TextBox txtUser = new TextBox();
        private readonly TextBox txtPassword = new TextBox();
        private readonly Label lblResult = new Label();
        private readonly Button btnTest = new Button();
        private readonly Button btnOk = new Button();
        private readonly Button btnCancel = new Button();
        /// <summary>
        /// Set only by a successful test and cleared by any input change; btnOk_Click checks it.
        /// </summary>
        private bool testedSuccessfully;

        /// <summary>
        /// Both are filled together by a successful test. DatabaseName in ServerProfile is always
        /// empty, because BuildProfile does not set it.
        /// </summary>
        public Core.ConnectionProfile ServerProfile { get; private set; }
        public Core.TorrevanCatalogDiscoveryResult DiscoveryResult { get; private set; }

        /// <summary>
        /// preferredDatabase is passed through to discovery unchanged; null becomes an empty
        /// string.
        /// </summary>
        public ConnectionSettingsForm(string title, Core.ConnectionProfile currentProfile, string preferredDatabase)
        {
            this.preferredDatabase = preferredDatabase ?? string.Empty;
            Text = title;
            Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(470, 235);

            var lblServer = CreateLabel("SQL Server:", 372, 25, 78);
            // SQL Server names are ASCII; keep the editable name left-to-right
            // to prevent the cursor from appearing at the far right while typing.
            txtServer.Location = new Point(25, 21); txtServer.Size = new Size(338, 22);
            txtServer.RightToLeft = RightToLeft.No;

            var lblAuth = CreateLabel("نوع ورود:", 372, 60, 78);
            cmbAuth.Location = new Point(228, 56); cmbAuth.Size = new Size(135, 22); cmbAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            // Index 0 maps to Windows and index 1 to SQL Server authentication. ApplyProfile,
            // BuildProfile and UpdateAuthState all rely on this order.
            cmbAuth.Items.Add("Windows Authentication"); cmbAuth.Items.Add("SQL Server Authentication");

            var lblUser = CreateLabel("نام کاربری:", 146, 60, 75);
            txtUser.Location = new Point(25, 56); txtUser.Size = new Size(115, 22);
            txtUser.RightToLeft = RightToLeft.No;

            var lblPass = CreateLabel("رمز عبور:", 372, 95, 78);
            txtPassword.Location = new Point(228, 91); txtPassword.Size = new Size(135, 22); txtPassword.UseSystemPasswordChar = true;
            txtPassword.RightToLeft = RightToLeft.No;

            btnTest.Text = "تست اتصال و دریافت شرکت‌ها"; btnTest.Location = new Point(25, 91); btnTest.Size = new Size(190, 27); btnTest.Click += btnTest_Click;
            lblResult.Location = new Point(25, 130); lblResult.Size = new Size(425, 38); lblResult.TextAlign = ContentAlignment.MiddleRight;
            lblResult.Text = "بعد از تغییر تنظیمات، اتصال را تست کنید.";
            btnOk.Text = "تأیید"; btnOk.Location = new Point(285, 187); btnOk.Size = new Size(80, 28); btnOk.Enabled = false; btnOk.Click += btnOk_Click;
            btnCancel.Text = "انصراف"; btnCancel.Location = new Point(195, 187); btnCancel.Size = new Size(80, 28); btnCancel.DialogResult = DialogResult.Cancel;

            Controls.Add(lblServer); Controls.Add(txtServer); Controls.Add(lblAuth); Controls.Add(cmbAuth);
            Controls.Add(lblUser); Controls.Add(txtUser); Controls.Add(lblPass); Controls.Add(txtPassword);
            Controls.Add(btnTest); Controls.Add(lblResult); Controls.Add(btnOk); Controls.Add(btnCancel);
            AcceptButton = btnOk; CancelButton = btnCancel;

            // Filling the controls before the change handlers are attached keeps this first fill
            // from running input_Changed and overwriting the initial result text.
            ApplyProfile(currentProfile);
            cmbAuth.SelectedIndexChanged += input_Changed;
            txtServer.TextChanged += input_Changed; txtUser.TextChanged += input_Changed; txtPassword.TextChanged += input_Changed;
            // Called directly because no change event fires for the initial fill, so the user and
            // password boxes would otherwise stay enabled for Windows authentication.
            UpdateAuthState();
        }

        private static Label CreateLabel(string text, int x, int y, int width)
        {
            return new Label { Text = text, AutoSize = false, Location = new Point(x, y), Size = new Size(width, 20), TextAlign = ContentAlignment.MiddleRight };
        }

        private void ApplyProfile(Core.ConnectionProfile profile)
        {
            profile = profile ?? new Core.ConnectionProfile();
            txtServer.Text = profile.ServerName ?? string.Empty;
            // Any mode other than SqlServer selects Windows authentication.
            cmbAuth.SelectedIndex = profile.AuthenticationMode == Core.SqlAuthenticationMode.SqlServer ? 1 : 0;
            txtUser.Text = profile.UserName ?? string.Empty;
            txtPassword.Text = profile.Password ?? string.Empty;
        }

        /// <summary>
        /// Builds a fresh profile from the current controls. Any index other than 1, including -1
        /// for no selection, maps to Windows authentication.
        /// </summary>
        private Core.ConnectionProfile BuildProfile()
        {
            // This dialog never asks for DatabaseName; it is always empty at discovery time.
            return new Core.ConnectionProfile
            {
                ServerName = txtServer.Text,
                DatabaseName = string.Empty,
                AuthenticationMode = cmbAuth.SelectedIndex == 1 ? Core.SqlAuthenticationMode.SqlServer : Core.SqlAuthenticationMode.Windows,
                UserName = txtUser.Text,
                Password = txtPassword.Text
            };
        }

        /// <summary>
        /// Handles every edit of server, auth, user or password, so a profile tested earlier can
        /// never be accepted after a change.
        /// </summary>
        private void input_Changed(object sender, EventArgs e)
        {
            // Clearing the flag and DiscoveryResult is enough to block OK, even though
            // ServerProfile keeps its last tested value.
            testedSuccessfully = false;
            DiscoveryResult = null;
            btnOk.Enabled = false;
            lblResult.Text = "تنظیمات تغییر کرده است؛ اتصال را دوباره تست کنید.";
            UpdateAuthState();
        }

        /// <summary>
        /// User and password boxes are editable only for SQL Server authentication; their text is
        /// kept while disabled.
        /// </summary>
        private void UpdateAuthState()
        {
            bool sql = cmbAuth.SelectedIndex == 1;
            txtUser.Enabled = sql;
            txtPassword.Enabled = sql;
        }

        /// <summary>
        /// Runs validation and discovery on the UI thread. The profile and result are stored only
        /// if both succeed, and an exception from either shows its message and leaves OK disabled.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            btnTest.Enabled = false; btnOk.Enabled = false; lblResult.Text = "در حال اتصال و دریافت شرکت‌ها...";
            // Lets the wait cursor and status text paint before the blocking discovery call
            // freezes message processing.
            Application.DoEvents();
            try
            {
                Core.ConnectionProfile profile = BuildProfile();
                // Validation runs first, so an invalid server setting fails before any connection
                // attempt.
                profile.ValidateServer();
                Core.TorrevanCatalogDiscoveryResult result = catalogService.Discover(profile, preferredDatabase);
                // Stored only after Discover returns, so a failed attempt never replaces a
                // previously tested profile.
                ServerProfile = profile;
                DiscoveryResult = result;
                testedSuccessfully = true; btnOk.Enabled = true;
                // Shows the count with group separators, for example 1250 companies shows as 1,250
                // under an English culture.
                lblResult.Text = string.Format("اتصال موفق؛ {0:N0} شرکت پیدا شد.", result.Companies.Count);
            }
            catch (Exception ex)
            {
                testedSuccessfully = false; DiscoveryResult = null;
                lblResult.Text = "اتصال ناموفق: " + ex.Message;
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { btnTest.Enabled = true; Cursor.Current = previous; }
        }

        /// <summary>
        /// Guards against accepting without a valid test, since btnOk is also the form's
        /// AcceptButton.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (!testedSuccessfully || DiscoveryResult == null || ServerProfile == null)
            {
                MessageBox.Show("ابتدا اتصال را با موفقیت تست کنید.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // DialogResult is set explicitly because btnOk has no DialogResult property of its
            // own.
            DialogResult = DialogResult.OK; Close();
        }
    }

    /// <summary>
    /// Read-only confirmation listing missing base records. It returns DialogResult.Yes, not OK,
    /// when the user confirms, and Cancel otherwise.
    /// </summary>
    public sealed class DocumentDependenciesForm : Form
    {
        public DocumentDependenciesForm(IEnumerable<Core.ManualDocumentDependencyItem> dependencies)
        {
            // A null sequence becomes an empty list. It is materialized once because it is
            // enumerated again for the counts and the conflict check.
            var source = (dependencies ?? Enumerable.Empty<Core.ManualDocumentDependencyItem>()).ToList();
            Text = "اطلاعات پایه موردنیاز اسناد";
            Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(860, 440);
            MinimumSize = new Size(760, 400);
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            var intro = new Label
            {
                AutoSize = false,
                Location = new Point(15, 12),
                Size = new Size(830, 52),
                Text = "برای انتقال اسناد انتخاب‌شده، اطلاعات پایه زیر در مقصد وجود ندارند. در صورت تأیید، ابتدا این اطلاعات به‌صورت خودکار منتقل می‌شوند و فقط پس از موفقیت آن‌ها انتقال اسناد ادامه پیدا می‌کند."
            };
            Controls.Add(intro);

            var grid = new DataGridView
            {
                Location = new Point(15, 68),
                Size = new Size(830, 300),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                MultiSelect = false
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "نوع", FillWeight = 60F });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "کد", FillWeight = 65F });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "نام", FillWeight = 120F });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "گروه تفصیلی", FillWeight = 95F });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "وضعیت", FillWeight = 90F });
            foreach (var item in source)
            {
                // Column 4 holds the status: one text for conflicting items and another for items
                // simply missing in the destination.
                int rowIndex = grid.Rows.Add(item.TypeTitle, item.Code, item.Name, item.GroupName, item.HasConflict ? "تعارض - غیرقابل انتقال" : "در مقصد موجود نیست");
                if (!string.IsNullOrWhiteSpace(item.ConflictMessage))
                    grid.Rows[rowIndex].Cells[4].ToolTipText = item.ConflictMessage;
            }
            Controls.Add(grid);

            // Counts only the Coding and SubDetail dependency types; items of any other type
            // appear in the grid but not in this summary.
            var summary = new Label
            {
                AutoSize = false,
                Location = new Point(350, 381),
                Size = new Size(495, 28),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                TextAlign = ContentAlignment.MiddleRight,
                Text = string.Format("کد حسابداری: {0:N0}   |   تفصیلی: {1:N0}",
                    source.Count(x => x.DependencyType == Core.ManualDocumentDependencyType.Coding),
                    source.Count(x => x.DependencyType == Core.ManualDocumentDependencyType.SubDetail))
            };
            Controls.Add(summary);

            var button = new Button
            {
                Text = "انصراف",
                DialogResult = DialogResult.Cancel,
                Location = new Point(15, 378),
                Size = new Size(105, 34),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            Controls.Add(button);
            // Disabled as soon as a single item has a conflict, so the dialog can then only be
            // cancelled.
            var okButton = new Button
            {
                Text = "تأیید و ادامه انتقال",
                DialogResult = DialogResult.Yes,
                Location = new Point(130, 378),
                Size = new Size(190, 34),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                Enabled = !source.Any(x => x.HasConflict)
            };
            Controls.Add(okButton);
            AcceptButton = okButton;
            CancelButton = button;
        }
    }

    /// <summary>
    /// Holds the user's batch selection choice; Matches applies it to one row's date and code.
    /// </summary>
    internal sealed class BatchSelectionCriteria
    {
        public BatchSelectionMode Mode { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string FromCode { get; set; }
        public string ToCode { get; set; }
        public bool ReplaceExistingSelection { get; set; }

        /// <summary>
        /// All matches everything, DateRange checks only the date, and every other mode falls
        /// through to the code range check.
        /// </summary>
        public bool Matches(string dateValue, string codeValue)
        {
            if (Mode == BatchSelectionMode.All) return true;
            if (Mode == BatchSelectionMode.DateRange)
            {
                string value = NormalizeDate(dateValue);
                string from = NormalizeDate(FromDate);
                string to = NormalizeDate(ToDate);
                // A row whose date has no digits never matches a date range, even when both bounds
                // are empty.
                if (value.Length == 0) return false;
                // Ordinal comparison of digit-only strings orders dates correctly when both sides
                // have the same width, e.g. 1402/01/15 becomes 14020115, which is at or after
                // 14020101.
                if (from.Length > 0 && string.CompareOrdinal(value, from) < 0) return false;
                if (to.Length > 0 && string.CompareOrdinal(value, to) > 0) return false;
                return true;
            }
            return IsCodeInRange(codeValue, FromCode, ToCode);
        }

        /// <summary>
        /// Keeps only ASCII digits after digit mapping; null gives an empty string, and separators
        /// of any kind are dropped.
        /// </summary>
        public static string NormalizeDate(string value)
        {
            string normalized = NormalizeDigits(value);
            StringBuilder builder = new StringBuilder();
            foreach (char ch in normalized)
            {
                if (ch >= '0' && ch <= '9') builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Compares as numbers when the value and every non-empty bound parse, otherwise as
        /// culture-aware text. An empty bound means no limit on that side.
        /// </summary>
        private static bool IsCodeInRange(string value, string from, string to)
        {
            string v = NormalizeDigits(value).Trim();
            string f = NormalizeDigits(from).Trim();
            string t = NormalizeDigits(to).Trim();
            decimal dv = 0m, df = 0m, dt = 0m;
            // NumberStyles.Any also accepts signs, group separators and currency symbols, using
            // invariant culture rules.
            bool numericValue = decimal.TryParse(v, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dv);
            // An empty bound counts as numeric, so it never forces the text comparison.
            bool numericFrom = string.IsNullOrWhiteSpace(f) || decimal.TryParse(f, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out df);
            bool numericTo = string.IsNullOrWhiteSpace(t) || decimal.TryParse(t, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dt);

            // Numeric path: value 10 with bounds 9 and 100 matches, though as text "10" would sort
            // before "9".
            if (numericValue && numericFrom && numericTo)
            {
                if (!string.IsNullOrWhiteSpace(f) && dv < df) return false;
                if (!string.IsNullOrWhiteSpace(t) && dv > dt) return false;
                return true;
            }

            // An empty value cannot parse, so it always lands here and never matches.
            if (string.IsNullOrWhiteSpace(v)) return false;
            // Text path: with bound "B", "a10" matches because case is ignored and "a10" sorts at
            // or after "b".
            if (!string.IsNullOrWhiteSpace(f) && string.Compare(v, f, StringComparison.CurrentCultureIgnoreCase) < 0) return false;
            if (!string.IsNullOrWhiteSpace(t) && string.Compare(v, t, StringComparison.CurrentCultureIgnoreCase) > 0) return false;
            return true;
        }

        /// <summary>
        /// Replaces Persian digits U+06F0 to U+06F9 and Arabic-Indic digits U+0660 to U+0669 with
        /// ASCII 0 to 9, leaving every other character as it is; null gives an empty string.
        /// </summary>
        public static string NormalizeDigits(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // The offset from the block's zero gives the digit, e.g. U+06F5 minus U+06F0 is 5,
                // giving '5'.
                if (chars[i] >= '\u06F0' && chars[i] <= '\u06F9') chars[i] = (char)('0' + (chars[i] - '\u06F0'));
                else if (chars[i] >= '\u0660' && chars[i] <= '\u0669') chars[i] = (char)('0' + (chars[i] - '\u0660'));
            }
            return new string(chars);
        }
    }
}
