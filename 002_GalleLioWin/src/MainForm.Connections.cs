/*
 * Connects the form to a source and a destination SQL Server and lets the user pick a company and
 * financial year on each side. Each side follows the same path: the server fields are turned into
 * a server-level ConnectionProfile, catalogService.Discover returns the companies with their
 * years, the company and year combos are filled, and ValidateSelectedDatabase tests the chosen
 * year database. The shared flags sourceConnectionIsValid and destinationConnectionIsValid gate
 * the transfer choices. suppressSelectionEvents stops combo handlers from re-entering while lists
 * are rebuilt. initializingConnections stops startup auto-loading from saving profiles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        private void btnDestinationSettings_Click(object sender, EventArgs e)
        {
            // The preferred database is the selected year's DatabaseName, or the saved destination
            // profile's database when no year is selected or its name is null. The `??` only falls
            // through on null, so an empty name on a selected year is kept as-is.
            var preferredDatabase =
                ((cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption) == null
                    ? null
                    : (cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption).DatabaseName)
                ?? (loadedProfiles.Destination == null ? string.Empty : loadedProfiles.Destination.DatabaseName);
            using (ConnectionSettingsForm dialog = new ConnectionSettingsForm(
                "تنظیمات اتصال مقصد",
                BuildDestinationServerProfile(),
                preferredDatabase))
            {
                // A cancelled dialog leaves the current controls, catalog and validity untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // If applying the profile changes the text boxes, connectionField_TextChanged
                // resets destination discovery and nulls destinationCatalog. That is why the
                // dialog's catalog is assigned only after this call.
                ApplyProfile(dialog.ServerProfile, txtDestinationServer, cmbDestinationAuth, txtDestinationUser, txtDestinationPassword);
                // Marks the destination for saving whether or not the validation below succeeds.
                // ValidateDestinationSelection only sets the flag itself on success.
                persistDestinationProfile = true;
                destinationCatalog = dialog.DiscoveryResult;
                PopulateDestinationCompanies(preferredDatabase);
                ValidateDestinationSelection(true);
                SaveConnectionProfilesSafe();
                UpdateReadyState();
                // A null catalog is logged as zero companies rather than dereferenced.
                AppendLog(string.Format("مقصد: تنظیمات اتصال تأیید شد و {0:N0} شرکت دریافت شد.", destinationCatalog == null ? 0 : destinationCatalog.Companies.Count));
            }
        }

        private void InitializeRuntimeState()
        {
            // Index 0 is what BuildServerProfile maps to Windows authentication. Any value other
            // than 1 gives Windows.
            cmbSourceAuth.SelectedIndex = 0;
            cmbDestinationAuth.SelectedIndex = 0;
            PopulateSubsystems();
            LoadSavedConnectionProfiles();
            UpdateAuthenticationControls();
            // Both sides are put into the empty "not checked" state before auto-loading tries to
            // fill them. Passing false keeps focused data from being cleared twice, since
            // ClearFocusedData runs below anyway.
            ResetSourceDiscovery(false);
            ResetDestinationDiscovery(false);
            TryAutoLoadSavedCatalogs();
            ClearFocusedData();
            UpdateReadyState();
            AppendLog("Phase 14 آماده است. خزانه‌داری طبق اقلام تأییدشده فعال شد؛ عملیات منتخب همراه جزئیات، چک‌ها و سند حسابداری منتقل می‌شوند.");
        }

        private void TryAutoLoadSavedCatalogs()
        {
            // While this flag is set, ValidateSourceSelection and ValidateDestinationSelection do
            // not save profiles. A fallback host profile accepted here therefore is not written
            // out as a saved profile. The finally block guarantees the flag is cleared even if
            // logging or activation throws.
            initializingConnections = true;
            try
            {
                string failureReason;
                // A saved source profile must name a database that is present in the discovered
                // catalog (requireExactDatabase = true). The host fallback below is accepted
                // without that check.
                if (TryActivateProfile(loadedProfiles.Source, true, true, out failureReason))
                    AppendLog("مبدأ: اتصال ذخیره‌شده معتبر است؛ همان اتصال استفاده شد.");
                else
                {
                    // TryActivateProfile also returns false for a null profile, so the failure is
                    // logged only when a saved profile actually existed. The same failureReason
                    // variable is reused for each attempt.
                    if (loadedProfiles.Source != null) AppendLog("مبدأ: اتصال ذخیره‌شده معتبر نیست - " + failureReason);
                    if (TryActivateProfile(hostFallbackProfile, true, false, out failureReason))
                        AppendLog("مبدأ: اتصال ارسالی نرم‌افزار اصلی استفاده شد (بدون ذخیره خودکار).");
                    else if (hostFallbackProfile != null)
                        AppendLog("مبدأ: اتصال ارسالی هم قابل استفاده نبود - " + failureReason);
                }
                // The destination goes through the same two-step attempt as the source,
                // independently. One side can come from saved settings while the other comes from
                // the host fallback or stays empty.
                if (TryActivateProfile(loadedProfiles.Destination, false, true, out failureReason))
                    AppendLog("مقصد: اتصال ذخیره‌شده معتبر است؛ همان اتصال استفاده شد.");
                else
                {
                    if (loadedProfiles.Destination != null) AppendLog("مقصد: اتصال ذخیره‌شده معتبر نیست - " + failureReason);
                    if (TryActivateProfile(hostFallbackProfile, false, false, out failureReason))
                        AppendLog("مقصد: اتصال ارسالی نرم‌افزار اصلی استفاده شد (بدون ذخیره خودکار).");
                    else if (hostFallbackProfile != null)
                        AppendLog("مقصد: اتصال ارسالی هم قابل استفاده نبود - " + failureReason);
                }
            }
            finally
            {
                initializingConnections = false;
            }
        }

        /// <summary>
        /// Loads a profile into one side's controls, discovers its catalog, selects the profile's
        /// database and validates it without message boxes. Returns true only if every step
        /// succeeds and the side ends valid. Any failure is turned into failureReason, and that
        /// side is reset to the undiscovered state so no half-filled combos remain.
        /// </summary>
        private bool TryActivateProfile(
            ConnectionProfile profile,
            bool source,
            bool requireExactDatabase,
            out string failureReason)
        {
            failureReason = "اطلاعات اتصال موجود نیست";
            // A null profile or a blank server name fails with the default "no connection
            // information" reason, without touching any controls.
            if (profile == null || string.IsNullOrWhiteSpace(profile.ServerName)) return false;

            try
            {
                if (source)
                {
                    ApplyProfile(profile, txtSourceServer, cmbSourceAuth, txtSourceUser, txtSourcePassword);
                    // Discovery runs after ApplyProfile so that a reset triggered by editing the
                    // text fields cannot discard the freshly discovered catalog.
                    sourceCatalog = catalogService.Discover(BuildSourceServerProfile(), profile.DatabaseName);
                    // With a blank profile database, CatalogContainsDatabase still passes as long
                    // as the catalog has companies. The population below then falls back to the
                    // first company and year.
                    if (requireExactDatabase && !CatalogContainsDatabase(sourceCatalog, profile.DatabaseName))
                        throw new InvalidOperationException("دیتابیس انتخابی ذخیره‌شده در کاتالوگ باتیز پیدا نشد.");
                    PopulateSourceCompanies(profile.DatabaseName);
                    ValidateSourceSelection(false);
                    // ValidateSourceSelection only records the result in the field, so the failure
                    // is turned into an exception to reach the common catch path.
                    if (!sourceConnectionIsValid)
                        throw new InvalidOperationException("دیتابیس انتخاب‌شده مبدأ قابل اتصال یا معتبر نیست.");
                }
                else
                {
                    ApplyProfile(profile, txtDestinationServer, cmbDestinationAuth, txtDestinationUser, txtDestinationPassword);
                    destinationCatalog = catalogService.Discover(BuildDestinationServerProfile(), profile.DatabaseName);
                    if (requireExactDatabase && !CatalogContainsDatabase(destinationCatalog, profile.DatabaseName))
                        throw new InvalidOperationException("دیتابیس انتخابی ذخیره‌شده در کاتالوگ باتیز پیدا نشد.");
                    PopulateDestinationCompanies(profile.DatabaseName);
                    ValidateDestinationSelection(false);
                    if (!destinationConnectionIsValid)
                        throw new InvalidOperationException("دیتابیس انتخاب‌شده مقصد قابل اتصال یا معتبر نیست.");
                }

                return true;
            }
            catch (Exception exception)
            {
                // The message of whatever failed becomes the reason: discovery, the database
                // check, or validation. ResetSourceDiscovery is not skipped here because the
                // Populate methods always clear suppressSelectionEvents in their finally blocks.
                failureReason = exception.Message;
                if (source) ResetSourceDiscovery(false);
                else ResetDestinationDiscovery(false);
                return false;
            }
        }

        /// <summary>
        /// Returns true when some year of some company has the given database name, compared
        /// case-insensitively. An empty or null catalog is always false, even for a blank name. A
        /// blank name against a non-empty catalog is true. Example: a catalog with one company
        /// whose years are "DbA" and "dbb" yields true for "DBB", true for "", and false for "DbC".
        /// </summary>
        private static bool CatalogContainsDatabase(TorrevanCatalogDiscoveryResult catalog, string databaseName)
        {
            if (catalog == null || catalog.Companies == null || catalog.Companies.Count == 0) return false;
            if (string.IsNullOrWhiteSpace(databaseName)) return true;
            return catalog.Companies.Any(company =>
                company.Years != null
                && company.Years.Any(year => string.Equals(year.DatabaseName, databaseName, StringComparison.OrdinalIgnoreCase)));
        }

        private ConnectionProfile BuildSourceServerProfile()
        {
            return BuildServerProfile(txtSourceServer, cmbSourceAuth, txtSourceUser, txtSourcePassword);
        }

        private ConnectionProfile BuildDestinationServerProfile()
        {
            return BuildServerProfile(txtDestinationServer, cmbDestinationAuth, txtDestinationUser, txtDestinationPassword);
        }

        /// <summary>
        /// Unlike the server-only profile, this one targets the selected year's database. It throws
        /// when no year, or a year with a blank database name, is selected. Callers such as
        /// ValidateSelectedDatabase and LoadDetailGroupSelector invoke it inside try blocks.
        /// </summary>
        private ConnectionProfile BuildSourceProfile()
        {
            TorrevanFinancialYearOption selectedYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            if (selectedYear == null || string.IsNullOrWhiteSpace(selectedYear.DatabaseName))
                throw new InvalidOperationException("شرکت و سال مالی مبدأ انتخاب نشده است.");

            return BuildSourceServerProfile().ForDatabase(selectedYear.DatabaseName);
        }

        private ConnectionProfile BuildDestinationProfile()
        {
            TorrevanFinancialYearOption selectedYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (selectedYear == null || string.IsNullOrWhiteSpace(selectedYear.DatabaseName))
                throw new InvalidOperationException("شرکت و سال مالی مقصد انتخاب نشده است.");

            return BuildDestinationServerProfile().ForDatabase(selectedYear.DatabaseName);
        }

        /// <summary>
        /// Builds a server-level profile with an empty DatabaseName; ForDatabase adds the year
        /// database later. Only SelectedIndex 1 means SQL Server authentication, so 0 and -1 both
        /// give Windows. User name and password are copied even when Windows authentication is
        /// chosen.
        /// </summary>
        private static ConnectionProfile BuildServerProfile(
            TextBox server,
            ComboBox authentication,
            TextBox user,
            TextBox password)
        {
            return new ConnectionProfile
            {
                ServerName = server.Text,
                DatabaseName = string.Empty,
                AuthenticationMode = authentication.SelectedIndex == 1
                    ? SqlAuthenticationMode.SqlServer
                    : SqlAuthenticationMode.Windows,
                UserName = user.Text,
                Password = password.Text
            };
        }

        private void btnTestSource_Click(object sender, EventArgs e)
        {
            DiscoverSourceCatalog();
        }

        private void btnTestDestination_Click(object sender, EventArgs e)
        {
            DiscoverDestinationCatalog();
        }

        /// <summary>
        /// The valid flag drops before the attempt, so the form is not ready while discovery runs
        /// or after it fails. DoEvents lets the status text, disabled button and wait cursor appear
        /// before the blocking discovery call.
        /// </summary>
        private void DiscoverSourceCatalog()
        {
            sourceConnectionIsValid = false;
            lblSourceStatus.Text = "در حال دریافت شرکت‌ها...";
            btnTestSource.Enabled = false;
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();

            try
            {
                // The preference comes from the saved profile, not from the current combo
                // selection. Rediscovering re-selects the saved company and year when they exist,
                // otherwise the first ones.
                string preferredDatabase = loadedProfiles.Source == null ? string.Empty : loadedProfiles.Source.DatabaseName;
                sourceCatalog = catalogService.Discover(BuildSourceServerProfile(), preferredDatabase);
                PopulateSourceCompanies(preferredDatabase);
                AppendLog(string.Format("مبدأ: اتصال موفق؛ کاتالوگ {0} و {1:N0} شرکت پیدا شد.", sourceCatalog.CatalogDatabaseName, sourceCatalog.Companies.Count));
                // Passing true shows a message box if the chosen year database fails validation.
                ValidateSourceSelection(true);
            }
            catch (Exception exception)
            {
                sourceCatalog = null;
                // ResetSourceDiscovery writes the "not checked" status, so the failure status is
                // set afterwards to replace it.
                ResetSourceDiscovery(false);
                lblSourceStatus.Text = "اتصال/کشف ناموفق";
                AppendLog("مبدأ: خطا در اتصال یا دریافت شرکت‌ها - " + exception.Message);
                MessageBox.Show(exception.Message, "اتصال SQL Server مبدأ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The finally block restores the cursor and re-enables the button on both success
                // and failure, then recomputes readiness from the new validity.
                Cursor.Current = previous;
                btnTestSource.Enabled = true;
                UpdateReadyState();
            }
        }

        private void DiscoverDestinationCatalog()
        {
            destinationConnectionIsValid = false;
            lblDestinationStatus.Text = "در حال دریافت شرکت‌ها...";
            btnTestDestination.Enabled = false;
            Cursor previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();

            try
            {
                string preferredDatabase = loadedProfiles.Destination == null ? string.Empty : loadedProfiles.Destination.DatabaseName;
                destinationCatalog = catalogService.Discover(BuildDestinationServerProfile(), preferredDatabase);
                PopulateDestinationCompanies(preferredDatabase);
                AppendLog(string.Format("مقصد: اتصال موفق؛ کاتالوگ {0} و {1:N0} شرکت پیدا شد.", destinationCatalog.CatalogDatabaseName, destinationCatalog.Companies.Count));
                ValidateDestinationSelection(true);
            }
            catch (Exception exception)
            {
                destinationCatalog = null;
                ResetDestinationDiscovery(false);
                lblDestinationStatus.Text = "اتصال/کشف ناموفق";
                AppendLog("مقصد: خطا در اتصال یا دریافت شرکت‌ها - " + exception.Message);
                MessageBox.Show(exception.Message, "اتصال SQL Server مقصد", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = previous;
                btnTestDestination.Enabled = true;
                UpdateReadyState();
            }
        }

        /// <summary>
        /// Rebuilds the source company and year combos from sourceCatalog with selection events
        /// suppressed. Without that, setting SelectedIndex would run
        /// cmbSourceCompany_SelectedIndexChanged, which repopulates years with no preference and
        /// runs a validation. The caller validates once afterwards instead. With a null catalog
        /// both combos end empty and disabled, and the database label is left as it was.
        /// </summary>
        private void PopulateSourceCompanies(string preferredDatabase)
        {
            suppressSelectionEvents = true;
            try
            {
                cmbSourceCompany.Items.Clear();
                cmbSourceYear.Items.Clear();
                cmbSourceCompany.Enabled = sourceCatalog != null && sourceCatalog.Companies.Count > 0;
                cmbSourceYear.Enabled = false;
                if (sourceCatalog == null) return;

                foreach (TorrevanCompanyOption company in sourceCatalog.Companies)
                    cmbSourceCompany.Items.Add(company);

                int companyIndex = FindCompanyIndexByDatabase(cmbSourceCompany, preferredDatabase);
                // Selects the company that owns the preferred database, else the first company,
                // else nothing. Example: companies A (years DbA1) and B (years DbB1, DbB2) with
                // preference DbB2 give index 1, and PopulateYears then selects DbB2.
                cmbSourceCompany.SelectedIndex = companyIndex >= 0 ? companyIndex : (cmbSourceCompany.Items.Count > 0 ? 0 : -1);
                PopulateYears(cmbSourceCompany, cmbSourceYear, preferredDatabase, lblSourceDatabaseValue);
            }
            finally
            {
                suppressSelectionEvents = false;
            }
        }

        /// <summary>
        /// Mirrors PopulateSourceCompanies for the destination side, including event suppression
        /// and the same company-selection fallback.
        /// </summary>
        private void PopulateDestinationCompanies(string preferredDatabase)
        {
            suppressSelectionEvents = true;
            try
            {
                cmbDestinationCompany.Items.Clear();
                cmbDestinationYear.Items.Clear();
                cmbDestinationCompany.Enabled = destinationCatalog != null && destinationCatalog.Companies.Count > 0;
                cmbDestinationYear.Enabled = false;
                if (destinationCatalog == null) return;

                foreach (TorrevanCompanyOption company in destinationCatalog.Companies)
                    cmbDestinationCompany.Items.Add(company);

                int companyIndex = FindCompanyIndexByDatabase(cmbDestinationCompany, preferredDatabase);
                cmbDestinationCompany.SelectedIndex = companyIndex >= 0 ? companyIndex : (cmbDestinationCompany.Items.Count > 0 ? 0 : -1);
                PopulateYears(cmbDestinationCompany, cmbDestinationYear, preferredDatabase, lblDestinationDatabaseValue);
            }
            finally
            {
                suppressSelectionEvents = false;
            }
        }

        /// <summary>
        /// Returns the index of the first company whose years include the database name, compared
        /// case-insensitively. Returns -1 for a blank name or no match, and callers then fall back
        /// to the first item.
        /// </summary>
        private static int FindCompanyIndexByDatabase(ComboBox companyCombo, string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName)) return -1;
            for (int index = 0; index < companyCombo.Items.Count; index++)
            {
                TorrevanCompanyOption company = companyCombo.Items[index] as TorrevanCompanyOption;
                if (company != null
                    && company.Years.Any(year => string.Equals(year.DatabaseName, databaseName, StringComparison.OrdinalIgnoreCase)))
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Refills the year combo from the selected company. The caller is responsible for
        /// suppressing selection events around it. A blank or null preference, as passed by the
        /// company change handlers, selects the first year. With no company, the combo is disabled
        /// and the database label shows "-".
        /// </summary>
        private static void PopulateYears(ComboBox companyCombo, ComboBox yearCombo, string preferredDatabase, Label databaseValueLabel)
        {
            yearCombo.Items.Clear();
            TorrevanCompanyOption company = companyCombo.SelectedItem as TorrevanCompanyOption;
            if (company == null)
            {
                yearCombo.Enabled = false;
                databaseValueLabel.Text = "-";
                return;
            }

            foreach (TorrevanFinancialYearOption year in company.Years)
                yearCombo.Items.Add(year);

            yearCombo.Enabled = yearCombo.Items.Count > 0;
            int selectedIndex = -1;
            if (!string.IsNullOrWhiteSpace(preferredDatabase))
            {
                for (int index = 0; index < yearCombo.Items.Count; index++)
                {
                    TorrevanFinancialYearOption year = yearCombo.Items[index] as TorrevanFinancialYearOption;
                    if (year != null && string.Equals(year.DatabaseName, preferredDatabase, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedIndex = index;
                        break;
                    }
                }
            }

            // Setting SelectedIndex also fires the year handler unless events are suppressed, so
            // the label is refreshed explicitly here rather than relying on that handler.
            yearCombo.SelectedIndex = selectedIndex >= 0 ? selectedIndex : (yearCombo.Items.Count > 0 ? 0 : -1);
            UpdateDatabaseValue(yearCombo, databaseValueLabel);
        }

        private static void UpdateDatabaseValue(ComboBox yearCombo, Label databaseValueLabel)
        {
            TorrevanFinancialYearOption year = yearCombo.SelectedItem as TorrevanFinancialYearOption;
            databaseValueLabel.Text = year == null || string.IsNullOrWhiteSpace(year.DatabaseName) ? "-" : year.DatabaseName;
        }

        /// <summary>
        /// Ignored while lists are being rebuilt. Events are suppressed during the year refill so
        /// the year handler does not validate on its own. Validation then runs once, after the flag
        /// is cleared.
        /// </summary>
        private void cmbSourceCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressSelectionEvents) return;
            suppressSelectionEvents = true;
            try { PopulateYears(cmbSourceCompany, cmbSourceYear, null, lblSourceDatabaseValue); }
            finally { suppressSelectionEvents = false; }
            ValidateSourceSelection(false);
        }

        private void cmbDestinationCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressSelectionEvents) return;
            suppressSelectionEvents = true;
            try { PopulateYears(cmbDestinationCompany, cmbDestinationYear, null, lblDestinationDatabaseValue); }
            finally { suppressSelectionEvents = false; }
            ValidateDestinationSelection(false);
        }

        /// <summary>
        /// Each year change re-tests the chosen database through ValidateSourceSelection without a
        /// message box.
        /// </summary>
        private void cmbSourceYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressSelectionEvents) return;
            UpdateDatabaseValue(cmbSourceYear, lblSourceDatabaseValue);
            ValidateSourceSelection(false);
        }

        private void cmbDestinationYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressSelectionEvents) return;
            UpdateDatabaseValue(cmbDestinationYear, lblDestinationDatabaseValue);
            ValidateDestinationSelection(false);
        }

        /// <summary>
        /// Stores the validation result and clears the detail-group selector and focused data,
        /// which belong to the previously selected database. The profile is marked and saved only
        /// for a valid choice outside startup auto-loading. Once set, persistSourceProfile stays
        /// true here even if a later selection is invalid.
        /// </summary>
        private void ValidateSourceSelection(bool showError)
        {
            sourceConnectionIsValid = ValidateSelectedDatabase("مبدأ", cmbSourceCompany, cmbSourceYear, lblSourceStatus, BuildSourceProfile, showError);
            ResetDetailGroupSelector();
            ClearFocusedData();
            if (sourceConnectionIsValid && !initializingConnections)
            {
                persistSourceProfile = true;
                SaveConnectionProfilesSafe();
            }
            UpdateReadyState();
        }

        private void ValidateDestinationSelection(bool showError)
        {
            destinationConnectionIsValid = ValidateSelectedDatabase("مقصد", cmbDestinationCompany, cmbDestinationYear, lblDestinationStatus, BuildDestinationProfile, showError);
            ResetDetailGroupSelector();
            ClearFocusedData();
            if (destinationConnectionIsValid && !initializingConnections)
            {
                persistDestinationProfile = true;
                SaveConnectionProfilesSafe();
            }
            UpdateReadyState();
        }

        /// <summary>
        /// Checks a side's selection in three stages. First, testing the connection must not throw;
        /// that failure gets no log entry. Second, the identity must report success. Third, it must
        /// look like the expected database, meaning it has the tables named in the log text. The
        /// second and third failures are always logged, and message boxes appear only when
        /// showError is true. Returns true only after all three pass, logging the company,
        /// financial year and database.
        /// </summary>
        private bool ValidateSelectedDatabase(
            string title,
            ComboBox companyCombo,
            ComboBox yearCombo,
            Label statusLabel,
            Func<ConnectionProfile> profileFactory,
            bool showError)
        {
            TorrevanCompanyOption company = companyCombo.SelectedItem as TorrevanCompanyOption;
            TorrevanFinancialYearOption year = yearCombo.SelectedItem as TorrevanFinancialYearOption;
            // Without both a company and a year there is nothing to test, so no connection attempt
            // is made.
            if (company == null || year == null)
            {
                statusLabel.Text = "شرکت/سال مالی انتخاب نشده";
                return false;
            }

            DatabaseIdentity identity;
            // profileFactory is called inside the try, so a failure in
            // BuildSourceProfile/BuildDestinationProfile is reported the same way as a connection
            // failure.
            try { identity = connectionService.Test(profileFactory()); }
            catch (Exception exception)
            {
                statusLabel.Text = "نامعتبر";
                if (showError) MessageBox.Show(exception.Message, "انتخاب " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!identity.Success)
            {
                statusLabel.Text = "خطا در دیتابیس سال مالی";
                AppendLog(title + ": خطا در دیتابیس " + year.DatabaseName + " - " + identity.ErrorMessage);
                if (showError) MessageBox.Show(identity.ErrorMessage, "دیتابیس سال مالی " + title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!identity.LooksLikeTorrevanDatabase)
            {
                statusLabel.Text = "دیتابیس سال مالی معتبر نیست";
                AppendLog(title + ": دیتابیس " + year.DatabaseName + " فاقد tblSanad / tblSanadrad است.");
                if (showError) MessageBox.Show("دیتابیس مربوط به سال مالی انتخاب‌شده ساختار اصلی باتیز (tblSanad / tblSanadrad) را ندارد.", "کنترل سال مالی " + title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            statusLabel.Text = "انتخاب معتبر";
            AppendLog(string.Format(
                "{0}: {1} / سال مالی {2} / DB={3}",
                title,
                company.DisplayText,
                year.FinancialYear,
                year.DatabaseName));
            return true;
        }

        /// <summary>
        /// Switching authentication enables or disables the user and password boxes. It also
        /// invalidates that side's discovered catalog, because the old one may not match the new
        /// credentials.
        /// </summary>
        private void cmbAuth_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateAuthenticationControls();
            if (sender == cmbSourceAuth) ResetSourceDiscovery(true);
            else if (sender == cmbDestinationAuth) ResetDestinationDiscovery(true);
        }

        /// <summary>
        /// Any edit to a server, user or password box discards that side's catalog and validity, so
        /// a stale selection cannot be used with changed connection details.
        /// </summary>
        private void connectionField_TextChanged(object sender, EventArgs e)
        {
            if (sender == txtSourceServer || sender == txtSourceUser || sender == txtSourcePassword) ResetSourceDiscovery(true);
            else if (sender == txtDestinationServer || sender == txtDestinationUser || sender == txtDestinationPassword) ResetDestinationDiscovery(true);
        }

        private void UpdateAuthenticationControls()
        {
            bool sourceSql = cmbSourceAuth.SelectedIndex == 1;
            txtSourceUser.Enabled = sourceSql;
            txtSourcePassword.Enabled = sourceSql;

            bool destinationSql = cmbDestinationAuth.SelectedIndex == 1;
            txtDestinationUser.Enabled = destinationSql;
            txtDestinationPassword.Enabled = destinationSql;
        }

        /// <summary>
        /// Clears the source catalog, combos, database label and validity. It returns immediately
        /// while suppressSelectionEvents is set, so text or auth changes raised during a list
        /// rebuild do not wipe the lists being built. clearData additionally drops the focused
        /// data; startup and failure paths pass false.
        /// </summary>
        private void ResetSourceDiscovery(bool clearData)
        {
            if (suppressSelectionEvents) return;
            sourceConnectionIsValid = false;
            sourceCatalog = null;
            suppressSelectionEvents = true;
            try
            {
                cmbSourceCompany.Items.Clear();
                cmbSourceYear.Items.Clear();
                cmbSourceCompany.Enabled = false;
                cmbSourceYear.Enabled = false;
                lblSourceDatabaseValue.Text = "-";
                lblSourceStatus.Text = "بررسی نشده";
            }
            finally { suppressSelectionEvents = false; }
            if (clearData) ClearFocusedData();
            UpdateReadyState();
        }

        /// <summary>
        /// Destination counterpart of ResetSourceDiscovery, with the same early return while events
        /// are suppressed.
        /// </summary>
        private void ResetDestinationDiscovery(bool clearData)
        {
            if (suppressSelectionEvents) return;
            destinationConnectionIsValid = false;
            destinationCatalog = null;
            suppressSelectionEvents = true;
            try
            {
                cmbDestinationCompany.Items.Clear();
                cmbDestinationYear.Items.Clear();
                cmbDestinationCompany.Enabled = false;
                cmbDestinationYear.Enabled = false;
                lblDestinationDatabaseValue.Text = "-";
                lblDestinationStatus.Text = "بررسی نشده";
            }
            finally { suppressSelectionEvents = false; }
            if (clearData) ClearFocusedData();
            UpdateReadyState();
        }

        private void PopulateSubsystems()
        {
            cmbSubsystem.Items.Clear();
            // Subsystems are listed by their Order value, and nothing is preselected, so the
            // information combo starts empty until a subsystem is chosen.
            foreach (TransferSubsystemDefinition subsystem in TransferSelectionCatalog.GetDefaultSubsystems().OrderBy(x => x.Order))
                cmbSubsystem.Items.Add(subsystem);
            cmbSubsystem.SelectedIndex = -1;
            cmbInformation.Items.Clear();
        }

        private void cmbSubsystem_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbInformation.Items.Clear();
            ResetDetailGroupSelector();
            ClearFocusedData();
            TransferSubsystemDefinition subsystem = cmbSubsystem.SelectedItem as TransferSubsystemDefinition;
            if (subsystem != null)
            {
                // Flattens sections by section Order and items by item Order within each section.
                // Example: section order 2 with item a1, and section order 1 with items b2 (order
                // 2) and b1 (order 1), give b1, b2, a1.
                foreach (TransferSelectionItemDefinition item in subsystem.Sections
                    .OrderBy(x => x.Order)
                    .SelectMany(x => x.Items.OrderBy(y => y.Order)))
                    cmbInformation.Items.Add(item);
            }

            // Information can be chosen only when the subsystem has items and both sides hold a
            // validated database.
            cmbInformation.Enabled = cmbInformation.Items.Count > 0
                && sourceConnectionIsValid
                && destinationConnectionIsValid;
            cmbInformation.SelectedIndex = -1;
            UpdateWorkSelectionState();
        }

        private void cmbInformation_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearFocusedData();
            ResetDetailGroupSelector();
            TransferSelectionItemDefinition information = cmbInformation.SelectedItem as TransferSelectionItemDefinition;
            // Only the item with key FIN.SUBDETAIL, matched case-insensitively, shows the
            // detail-group selector. All other items leave it hidden after the reset above.
            if (information != null
                && string.Equals(information.Key, "FIN.SUBDETAIL", StringComparison.OrdinalIgnoreCase))
                LoadDetailGroupSelector();
            UpdateWorkSelectionState();
        }

        private void ResetDetailGroupSelector()
        {
            // The null check lets this run even when the detail-group combo has not been created,
            // since validation calls it from startup paths. Clearing happens under suppression so
            // the group handler does not clear focused data again.
            if (cmbDetailGroup == null) return;
            suppressSelectionEvents = true;
            try
            {
                cmbDetailGroup.Items.Clear();
                cmbDetailGroup.SelectedIndex = -1;
                cmbDetailGroup.Visible = false;
                cmbDetailGroup.Enabled = false;
                lblDetailGroup.Visible = false;
            }
            finally { suppressSelectionEvents = false; }
        }

        /// <summary>
        /// Fills the detail-group combo from the source database and selects the first group. It is
        /// skipped when the source is not valid or when IsSameDatabase returns true. Selection
        /// events are suppressed so choosing index 0 does not trigger
        /// cmbDetailGroup_SelectedIndexChanged. If loading throws, the error is logged and shown,
        /// and the selector keeps the hidden state its caller left it in, because visibility is set
        /// only after a successful load.
        /// </summary>
        private void LoadDetailGroupSelector()
        {
            if (!sourceConnectionIsValid || IsSameDatabase()) return;
            suppressSelectionEvents = true;
            try
            {
                cmbDetailGroup.Items.Clear();
                IList<DetailGroupItem> groups = accountingMasterDataService.LoadSourceDetailGroups(BuildSourceProfile());
                foreach (DetailGroupItem group in groups) cmbDetailGroup.Items.Add(group);
                cmbDetailGroup.Visible = true;
                lblDetailGroup.Visible = true;
                cmbDetailGroup.Enabled = cmbDetailGroup.Items.Count > 0;
                cmbDetailGroup.SelectedIndex = cmbDetailGroup.Items.Count > 0 ? 0 : -1;
            }
            catch (Exception exception)
            {
                AppendLog("خطا در دریافت لیست گروه‌های تفصیلی: " + exception.Message);
                MessageBox.Show(exception.Message, "گروه‌های تفصیلی", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { suppressSelectionEvents = false; }
        }

        /// <summary>
        /// Only a user-driven group change, made outside suppression, clears the focused data and
        /// recomputes what work can be selected.
        /// </summary>
        private void cmbDetailGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (suppressSelectionEvents) return;
            ClearFocusedData();
            UpdateWorkSelectionState();
        }
    }
}
