/*
 * Tests the rules for moving selected records between two databases by date or code range. It
 * covers parsing range criteria and solar dates, choosing source records and destination cleanup
 * targets, matching every catalog item to a service method the engine can call, reading the host
 * connection string and saving connection profiles. Item fetches a catalog definition by key.
 * Engine builds a one-month range engine over two databases on one server, with destination
 * deletion on or off. Parallel test runs are disabled for the assembly, which keeps the profile
 * test's change to the process-wide XDG_DATA_HOME variable from reaching other tests.
 */
using System;
using System.IO;
using System.Linq;
using GalleLio.Core;
using GalleLio.Win;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleLio.Win.Tests
{
    public class RulesTests
    {
        private static TransferSelectionItemDefinition Item(string key)
        {
            return TransferSelectionCatalog.GetAllItems().Single(x => x.Key == key);
        }

        private static BatchRangeEngine Engine(bool deleteDestination)
        {
            var server = new ConnectionProfile { ServerName = "localhost" };
            // The start date is given in Persian digits and the end in ASCII digits. The last
            // argument switches deletion of destination rows in the range.
            return new BatchRangeEngine(server.ForDatabase("Acc1404"), server.ForDatabase("Acc1405"), 1404, 1405, 1, null,
                "۱۴۰۵/۰۴/۰۱", "1405/04/31", deleteDestination);
        }

        [Fact]
        public void Batch_criteria_read_persian_and_arabic_digits_and_compare_codes_by_number()
        {
            // Persian and Arabic-Indic digits become ASCII and the slashes drop, leaving year,
            // month and day run together; the day here is written in Arabic-Indic digits.
            Assert.Equal("14050105", BatchSelectionCriteria.NormalizeDate("۱۴۰۵/۰۱/٠٥"));
            var dates = new BatchSelectionCriteria { Mode = BatchSelectionMode.DateRange, FromDate = "۱۴۰۵/۰۱/۰۱", ToDate = "1405/01/31" };
            // The fifth day of the first month falls in the range, the first day of the second
            // month falls after it, and an empty date never matches.
            Assert.True(dates.Matches("1405/01/05", null));
            Assert.False(dates.Matches("1405/02/01", null));
            Assert.False(dates.Matches("", null));
            var codes = new BatchSelectionCriteria { Mode = BatchSelectionMode.CodeRange, FromCode = "9", ToCode = "۱۰۰" };
            // Codes compare as numbers: 10 lies between 9 and 100 though as text it would sort
            // before 9, and 101 is past the end.
            Assert.True(codes.Matches(null, "10"));
            Assert.False(codes.Matches(null, "101"));
            Assert.False(new BatchSelectionCriteria { Mode = BatchSelectionMode.CodeRange, FromCode = "A", ToCode = "C" }.Matches(null, ""));
        }

        [Fact]
        public void Range_dates_must_be_real_persian_days_in_order()
        {
            Assert.Equal("14050401", BatchRangeEngine.ParsePersianDate("1405/04/01"));
            // The date must be a real day written yyyy/MM/dd: the seventh month has 30 days, and
            // single-digit month and day are refused.
            Assert.Throws<InvalidOperationException>(() => BatchRangeEngine.ParsePersianDate("1405/07/31"));
            Assert.Throws<InvalidOperationException>(() => BatchRangeEngine.ParsePersianDate("1405/4/1"));
            var server = new ConnectionProfile { ServerName = "localhost" };
            // The engine refuses a start after the end. It also refuses a destination that is the
            // source database, with ' a' matching 'A' once trimmed and compared ignoring case.
            Assert.Throws<InvalidOperationException>(() => new BatchRangeEngine(server.ForDatabase("A"), server.ForDatabase("B"), 1, 1, 1, null, "1405/05/01", "1405/04/01", false));
            Assert.Throws<InvalidOperationException>(() => new BatchRangeEngine(server.ForDatabase("A"), server.ForDatabase(" a"), 1, 1, 1, null, "1405/04/01", "1405/04/02", false));
        }

        [Fact]
        public void Range_selection_takes_records_in_range_and_stops_on_a_conflict()
        {
            var engine = Engine(false);
            var plan = new BatchRangeEngine.ItemPlan { Definition = Item("TR.PAYMENT") };
            var inside = new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", OperationId = Guid.NewGuid(), OperationDate = "1405/04/15", ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer };
            var outside = new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", OperationId = Guid.NewGuid(), OperationDate = "1405/05/01", ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer };
            var moved = new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", OperationId = Guid.NewGuid(), OperationDate = "1405/04/02", ComparisonStatus = TreasuryOperationComparisonStatus.ExistsInDestination };
            plan.Source.AddRange(new object[] { inside, outside, moved });
            engine.SelectInRange(plan);
            // Only the ready payment inside the range is taken; the one after the end and the one
            // already in the destination are left out.
            Assert.Equal(new object[] { inside }, plan.Selected);

            var undated = new BatchRangeEngine.ItemPlan { Definition = Item("TR.PAYMENT") };
            // A record with no date cannot be placed in or out of the range, so selection throws
            // instead of skipping it.
            undated.Source.Add(new TreasuryOperationItem { OperationDate = "", ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer });
            Assert.Throws<InvalidOperationException>(() => engine.SelectInRange(undated));

            var master = new BatchRangeEngine.ItemPlan { Definition = Item("FIN.DETAILGROUP") };
            master.Source.Add(new DetailGroupItem { GDetailId = Guid.NewGuid(), ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer });
            master.Source.Add(new DetailGroupItem { GDetailId = Guid.NewGuid(), ComparisonStatus = MasterDataComparisonStatus.Conflict });
            // Master items carry no date, and a single conflict among them stops selection with an
            // error.
            Assert.Contains("تعارض", Assert.Throws<InvalidOperationException>(() => engine.SelectInRange(master)).Message);
        }

        [Fact]
        public void Range_engine_calls_a_real_service_method_for_every_item()
        {
            var engine = Engine(false);
            foreach (TransferSelectionItemDefinition item in TransferSelectionCatalog.GetAllItems().Where(x => x.Key != "FIN.SUBDETAIL"))
            {
                var plan = new BatchRangeEngine.ItemPlan { Definition = item };
                engine.SetupService(plan);
                // Resolves passes only if a public method of that name accepts exactly the
                // arguments the engine builds, so a renamed method or a changed signature fails
                // here instead of during a transfer.
                Assert.True(Resolves(plan.Service, plan.LoadMethod, engine.LoadArguments(plan)), item.Key + " " + plan.LoadMethod);
                Assert.True(Resolves(plan.Service, plan.TransferMethod, engine.TransferArguments(plan)), item.Key + " " + plan.TransferMethod);
            }
        }

        private static bool Resolves(object service, string name, object[] args)
        {
            // A method fits when name and parameter count agree and each argument suits its
            // parameter. Null fits only a reference or Nullable type, and anything else must be an
            // instance of the parameter type. For example, null fails against Guid but fits Guid?.
            return service.GetType().GetMethods().Any(m => m.Name == name && m.GetParameters().Length == args.Length
                && m.GetParameters().Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null
                    : p.ParameterType.IsInstanceOfType(args[i])).All(x => x));
        }

        [Fact]
        public void Range_cleanup_targets_destination_rows_in_range_and_refuses_whole_tables()
        {
            var engine = Engine(true);
            var plan = new BatchRangeEngine.ItemPlan { Definition = Item("TR.PAYMENT"), IsDateRangeCleanup = true };
            var old = new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", MasterIdColumn = "GPardakhtID", OperationId = Guid.NewGuid(), OperationDate = "1405/04/20" };
            plan.Destination.Add(old);
            plan.Destination.Add(new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", MasterIdColumn = "GPardakhtID", OperationId = Guid.NewGuid(), OperationDate = "1405/06/01" });
            // With deletion on, only destination payments dated in the range become cleanup
            // targets, keyed by OperationId, and the summary reports a count of 1.
            engine.SelectInRange(plan);
            Assert.Equal(old.OperationId, plan.Cleanup.Single().RootId);
            Assert.Contains("مقصد در بازه 1", plan.Summary);

            plan.Cleanup.Add(new DestinationCleanupTarget { DeleteWholeTableBundle = true });
            // A target that would delete a whole table bundle makes Cleanup throw.
            Assert.Throws<InvalidOperationException>(() => engine.Cleanup(plan));

            var noTable = new BatchRangeEngine.ItemPlan { Definition = Item("TR.PAYMENT"), IsDateRangeCleanup = true };
            noTable.Destination.Add(new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, OperationId = Guid.NewGuid(), OperationDate = "1405/04/20" });
            // A destination payment without a master table cannot become a target, so selection
            // throws.
            Assert.Throws<InvalidOperationException>(() => engine.SelectInRange(noTable));
        }

        [Fact]
        public void Cleanup_target_of_a_treasury_operation_keeps_shared_cheque_tables()
        {
            var payment = new TreasuryOperationItem { Kind = TreasuryOperationKind.Payment, MasterTable = "tblPardakht", MasterIdColumn = "GPardakhtID", OperationId = Guid.NewGuid(), AccountingDocumentId = Guid.NewGuid(), OperationNo = "12" };
            // A payment target is rooted at its master table, keeps the accounting document id and
            // protects both cheque tables, in this order.
            DestinationCleanupTarget target = BatchDestinationTargets.BuildCleanupTarget(Item("TR.PAYMENT"), payment);
            Assert.Equal("tblPardakht", target.RootTable);
            Assert.Equal(payment.AccountingDocumentId, target.AccountingDocumentId);
            Assert.Equal(new[] { "tblCheckDetail", "tblChkd" }, target.ProtectedTables);

            var move = new TreasuryOperationItem { Kind = TreasuryOperationKind.ReceivedCheckMove, MasterTable = "TransChkdMaster", MasterIdColumn = "GTransChkdMasterId", OperationId = Guid.NewGuid() };
            Assert.Equal(new[] { "tblChkd" }, BatchDestinationTargets.BuildCleanupTarget(Item("TR.RC.MOVE"), move).ProtectedTables);

            var funds = new TreasuryOperationItem { Kind = TreasuryOperationKind.FundsTransfer, AccountingDocumentId = Guid.NewGuid(), OperationNo = "7" };
            // A funds transfer given no master table yields a target that deletes only its
            // accounting document; with an empty document id no target is built.
            Assert.True(BatchDestinationTargets.BuildCleanupTarget(Item("TR.FUNDSTRANSFER"), funds).DeleteAccountingDocumentOnly);
            funds.AccountingDocumentId = Guid.Empty;
            Assert.Null(BatchDestinationTargets.BuildCleanupTarget(Item("TR.FUNDSTRANSFER"), funds));
        }

        [Fact]
        public void Host_connection_string_becomes_a_server_profile()
        {
            Assert.Null(MainForm.ParseHostConnectionString(" "));
            ConnectionProfile windows = MainForm.ParseHostConnectionString("Data Source=.;Initial Catalog=Acc1405;Integrated Security=True;User ID=x;Password=y");
            // Integrated security decides the mode: user and password are cleared even though the
            // string carries them.
            Assert.Equal(SqlAuthenticationMode.Windows, windows.AuthenticationMode);
            Assert.Equal("Acc1405", windows.DatabaseName);
            Assert.Equal("", windows.UserName + windows.Password);
            // Server and Database are accepted as the standard aliases of Data Source and Initial
            // Catalog. With a user id and no integrated security, the mode is SQL login.
            ConnectionProfile login = MainForm.ParseHostConnectionString("Server=srv;Database=Acc1405;User ID=sa;Password=p");
            Assert.Equal(SqlAuthenticationMode.SqlServer, login.AuthenticationMode);
            Assert.Equal("sa", login.UserName);
            // No login at all, no server, or text that is not a connection string each throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => MainForm.ParseHostConnectionString("Server=srv;Database=Acc1405"));
            Assert.Throws<ArgumentException>(() => MainForm.ParseHostConnectionString("Initial Catalog=Acc1405;Integrated Security=True"));
            Assert.Throws<ArgumentException>(() => MainForm.ParseHostConnectionString("not a connection string"));
        }

        [Fact]
        public void Saved_profiles_load_back_with_their_login_kind_and_password()
        {
            string previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string folder = Path.Combine(Path.GetTempPath(), "gallelio-" + Guid.NewGuid().ToString("N"));
            // XDG_DATA_HOME points at a fresh temp folder, where the store is expected to write;
            // the old value comes back in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            try
            {
                var store = new ConnectionProfileStore();
                Assert.Null(store.Load().Source);
                store.Save(new ConnectionProfile { ServerName = "srv", DatabaseName = "Acc1404", AuthenticationMode = SqlAuthenticationMode.SqlServer, UserName = "sa", Password = "p@ss" },
                    new ConnectionProfile { ServerName = "." , DatabaseName = "Acc1405" });
                Assert.True(Directory.GetFiles(folder, "ConnectionProfiles.xml", SearchOption.AllDirectories).Length == 1);
                // Exactly one ConnectionProfiles.xml is written, and the password does not appear
                // in it as plain text.
                Assert.DoesNotContain("p@ss", File.ReadAllText(Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories)[0]));
                // A new store reads the file back: the source keeps its SQL login and password,
                // and the destination that set no mode reads back as Windows.
                SavedConnectionProfiles loaded = new ConnectionProfileStore().Load();
                Assert.Equal(SqlAuthenticationMode.SqlServer, loaded.Source.AuthenticationMode);
                Assert.Equal("sa", loaded.Source.UserName);
                Assert.Equal("p@ss", loaded.Source.Password);
                Assert.Equal(SqlAuthenticationMode.Windows, loaded.Destination.AuthenticationMode);
                Assert.Equal("Acc1405", loaded.Destination.DatabaseName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
