/*
 * Checks the core transfer rules on plain objects with no database. It covers connection profile
 * validation and same-database detection, the structure of the transfer selection catalog and the
 * tables it resolves, and which comparison states leave master, coding, treasury and sales items
 * selectable. It also checks how a manual-document dependency plan lists missing ids. Every
 * assertion reads a result from freshly built objects, so no test depends on another.
 */
using System;
using System.Linq;
using GalleLio.Core;
using Xunit;

namespace GalleLio.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void ConnectionProfile_validates_server_login_and_database_in_order()
        {
            // Server and database are both blank, yet the message must be about the server, since
            // it is checked first.
            var p = new ConnectionProfile { ServerName = " ", DatabaseName = "" };
            Assert.Contains("SQL Server", Assert.Throws<InvalidOperationException>(() => p.Validate()).Message);
            p.ServerName = "srv"; p.AuthenticationMode = SqlAuthenticationMode.SqlServer;
            Assert.Contains("نام کاربری", Assert.Throws<InvalidOperationException>(() => p.ValidateServer()).Message);
            p.UserName = "sa";
            // ValidateServer passes while the database is still empty, so only Validate adds the
            // database check.
            p.ValidateServer();
            Assert.Contains("سال مالی", Assert.Throws<InvalidOperationException>(() => p.Validate()).Message);
            p.DatabaseName = "Y1403";
            p.Validate();
        }

        [Fact]
        public void ConnectionProfile_detects_same_database_across_server_aliases()
        {
            // The source database name has a trailing space. The comparisons below expect case and
            // that space to be ignored, and expect '.', LOCALHOST and (local) to be treated as one
            // local server.
            var a = new ConnectionProfile { ServerName = ".", DatabaseName = "Acc1403 " };
            Assert.True(a.PointsToSameDatabase(new ConnectionProfile { ServerName = "LOCALHOST", DatabaseName = "acc1403" }));
            Assert.True(a.PointsToSameDatabase(new ConnectionProfile { ServerName = "(local)", DatabaseName = "Acc1403" }));
            Assert.False(a.PointsToSameDatabase(new ConnectionProfile { ServerName = ".", DatabaseName = "Acc1404" }));
            Assert.False(a.PointsToSameDatabase(new ConnectionProfile { ServerName = "dbhost", DatabaseName = "Acc1403" }));
            Assert.False(a.PointsToSameDatabase(null));
            // ForDatabase returns a separate profile and leaves the original's database name
            // untouched, trailing space included.
            var other = a.ForDatabase("Acc1404");
            Assert.Equal("Acc1403 ", a.DatabaseName);
            Assert.False(a.PointsToSameDatabase(other));
        }

        [Fact]
        public void Catalog_keys_are_unique_and_each_item_sits_in_its_subsystem_and_section()
        {
            var subsystems = TransferSelectionCatalog.GetDefaultSubsystems();
            // There is one subsystem per TransferSubsystem value, and item keys stay unique even
            // when compared ignoring case.
            Assert.Equal(Enum.GetValues(typeof(TransferSubsystem)).Length, subsystems.Count);
            var items = TransferSelectionCatalog.GetAllItems();
            Assert.Equal(items.Count, items.Select(x => x.Key).Distinct(StringComparer.OrdinalIgnoreCase).Count());
            foreach (var s in subsystems)
                foreach (var section in s.Sections)
                    foreach (var item in section.Items)
                    {
                        // Every item must carry the same subsystem and section as the group that
                        // lists it, and must name at least one table.
                        Assert.Equal(s.Subsystem, item.Subsystem);
                        Assert.Equal(section.Section, item.Section);
                        Assert.NotEmpty(item.TableNames);
                    }
            Assert.Equal(new[] { "PinpProduct", "PinpProductDetail" }, items.Single(x => x.Key == "PROD.PINP").TableNames.Take(2));
            Assert.Equal("PreProduction", items.Single(x => x.Key == "PROD.PRE").TableNames[0]);
        }

        [Fact]
        public void ResolveTables_keeps_shared_tables_per_item_and_defaults_unknown_ones()
        {
            var items = TransferSelectionCatalog.GetAllItems().Where(x => x.Key == "TR.RECEIPT" || x.Key == "TR.PAYMENT").ToList();
            var tables = TransferSelectionCatalog.ResolveTables(items);
            // Both items list tblSanad, and the result keeps one entry per item rather than
            // merging them.
            Assert.Equal(2, tables.Count(x => x.TableName == "tblSanad"));
            Assert.All(tables, t => Assert.Equal("خزانه‌داری", t.SubsystemTitle));
            Assert.All(tables, t => Assert.Equal("عملیات", t.SectionTitle));
            // An item whose tables the catalog does not know, given twice with different case.
            var custom = new TransferSelectionItemDefinition { Key = "X", Title = "x", Order = 7, LegacyModule = TransferModule.Other, TableNames = new[] { "NoSuchTable", "nosuchtable" } };
            // Single succeeds only if the two case variants collapse into one entry.
            var resolved = TransferSelectionCatalog.ResolveTables(new[] { custom }).Single();
            // Unknown tables come back marked required and carry the item's Order, 7 here.
            Assert.True(resolved.RequiredForModule);
            Assert.Equal(7, resolved.Order);
            Assert.Empty(TransferSelectionCatalog.ResolveTables(null));
        }

        /// <summary>
        /// Of the five master states only ReadyToTransfer and ExistsDifferent can be selected, and
        /// sales and treasury items share the same status text for each state.
        /// </summary>
        [Theory]
        [InlineData(MasterDataComparisonStatus.ReadyToTransfer, true, "قابل انتقال")]
        [InlineData(MasterDataComparisonStatus.ExistsDifferent, true, "موجود با اختلاف")]
        [InlineData(MasterDataComparisonStatus.ExistsSame, false, "موجود و یکسان")]
        [InlineData(MasterDataComparisonStatus.Conflict, false, "تعارض")]
        [InlineData(MasterDataComparisonStatus.ParentMissingInDestination, false, "وابستگی موجود نیست")]
        public void Master_items_never_select_a_conflict_or_missing_parent(MasterDataComparisonStatus status, bool selectable, string text)
        {
            var sales = new SalesMasterItem { ComparisonStatus = status };
            var treasury = new TreasuryMasterItem { ComparisonStatus = status };
            var inventory = new InventoryMasterItem { ComparisonStatus = status };
            Assert.Equal(selectable, sales.CanSelectForTransfer);
            Assert.Equal(selectable, treasury.CanSelectForTransfer);
            Assert.Equal(selectable, inventory.CanSelectForTransfer);
            Assert.Equal(text, sales.StatusText);
            Assert.Equal(text, treasury.StatusText);
            // SubDetailItem follows the same selection rule; its text for a missing parent
            // differs, as the next test shows.
            Assert.Equal(selectable, new SubDetailItem { ComparisonStatus = status }.CanSelectForTransfer);
        }

        [Fact]
        public void SubDetail_and_coding_items_name_their_own_blocking_states()
        {
            Assert.Equal("گروه در مقصد نیست", new SubDetailItem { ComparisonStatus = MasterDataComparisonStatus.ParentMissingInDestination }.StatusText);
            // Coding items block Conflict and ExistsSame but allow ExistsDifferent.
            Assert.False(new CodingAccountItem { ComparisonStatus = CodingComparisonStatus.Conflict }.CanSelectForTransfer);
            Assert.True(new CodingAccountItem { ComparisonStatus = CodingComparisonStatus.ExistsDifferent }.CanSelectForTransfer);
            Assert.False(new CodingAccountItem { ComparisonStatus = CodingComparisonStatus.ExistsSame }.CanSelectForTransfer);
        }

        [Fact]
        public void Treasury_operation_needs_a_master_table_except_funds_transfer_and_opening_checks()
        {
            var ready = TreasuryOperationComparisonStatus.ReadyToTransfer;
            // A ready receipt still needs MasterTable to be selectable.
            Assert.False(new TreasuryOperationItem { Kind = TreasuryOperationKind.Receipt, ComparisonStatus = ready }.CanSelectForTransfer);
            Assert.True(new TreasuryOperationItem { Kind = TreasuryOperationKind.Receipt, MasterTable = "tblDaryaft", ComparisonStatus = ready }.CanSelectForTransfer);
            // Funds transfers and opening received checks are selectable with no master table at
            // all.
            Assert.True(new TreasuryOperationItem { Kind = TreasuryOperationKind.FundsTransfer, ComparisonStatus = ready }.CanSelectForTransfer);
            Assert.True(new TreasuryOperationItem { Kind = TreasuryOperationKind.OpeningReceivedCheck, ComparisonStatus = ready }.CanSelectForTransfer);
            var moved = new TreasuryOperationItem { Kind = TreasuryOperationKind.FundsTransfer, ComparisonStatus = TreasuryOperationComparisonStatus.ExistsInDestination };
            Assert.False(moved.CanSelectForTransfer);
            Assert.Equal("قبلاً منتقل شده", moved.StatusText);
            // A whitespace-only CustomerName makes CustomerDisplay fall back to the code alone.
            var sale = new SalesOperationItem { ComparisonStatus = SalesOperationComparisonStatus.ExistsInDestination, CustomerCode = "C1", CustomerName = " " };
            Assert.False(sale.CanSelectForTransfer);
            Assert.Equal("C1", sale.CustomerDisplay);
        }

        [Fact]
        public void Dependency_plan_offers_only_non_conflicting_ids_once()
        {
            var id = Guid.NewGuid();
            var plan = new ManualDocumentDependencyPlan();
            Assert.False(plan.HasMissingDependencies);
            plan.MissingItems.Add(new ManualDocumentDependencyItem { DependencyType = ManualDocumentDependencyType.Coding, EntityId = id });
            plan.MissingItems.Add(new ManualDocumentDependencyItem { DependencyType = ManualDocumentDependencyType.Coding, EntityId = id });
            // With a duplicated id and a Guid.Empty, MissingCodingIds keeps one copy of the id and
            // drops the empty one.
            plan.MissingItems.Add(new ManualDocumentDependencyItem { DependencyType = ManualDocumentDependencyType.Coding, EntityId = Guid.Empty });
            // A conflicting sub-detail stays out of MissingSubDetailIds but still sets
            // HasConflicts.
            plan.MissingItems.Add(new ManualDocumentDependencyItem { DependencyType = ManualDocumentDependencyType.SubDetail, EntityId = Guid.NewGuid(), HasConflict = true });
            Assert.Equal(new[] { id }, plan.MissingCodingIds);
            Assert.Empty(plan.MissingSubDetailIds);
            Assert.True(plan.HasMissingDependencies);
            Assert.True(plan.HasConflicts);
            // The item with no code or title still renders its label followed by two empty
            // separated parts.
            Assert.Equal("کد حسابداری: - - ", plan.MissingItems[2].DisplayText);
        }
    }
}
