/*
 * Tests the data-side rules of the transfer tool on in-memory lists and tables, without opening a
 * connection. It covers connection strings built from profiles, comparison passes that rate source
 * items against destination items, row signatures, production operation configs and preflight
 * table status. Each comparison service takes a source list and a destination list and sets
 * ComparisonStatus on the items in place. The tests then read the statuses back in source order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using GalleLio.Core;
using GalleLio.Data;
using Xunit;

namespace GalleLio.Tests
{
    public class DataRulesTests
    {
        [Fact]
        public void BuildConnectionString_uses_windows_or_sql_login_with_timeout_and_application_name()
        {
            var service = new SqlServerConnectionService();
            // The server name is trimmed, and with no login chosen the profile yields Windows
            // authentication.
            var windows = new SqlConnectionStringBuilder(service.BuildConnectionString(new ConnectionProfile { ServerName = " srv ", DatabaseName = "Acc1403" }));
            Assert.Equal("srv", windows.DataSource);
            Assert.Equal("Acc1403", windows.InitialCatalog);
            Assert.True(windows.IntegratedSecurity);
            // A connect timeout of 8 seconds and the GalleLio application name are written into
            // the string.
            Assert.Equal(8, windows.ConnectTimeout);
            Assert.Equal("GalleLio", windows.ApplicationName);

            // The user name is trimmed, but the password is kept exactly, inner and outer spaces
            // included.
            var sql = new SqlConnectionStringBuilder(service.BuildConnectionString(new ConnectionProfile { ServerName = "srv", DatabaseName = "Acc1403", AuthenticationMode = SqlAuthenticationMode.SqlServer, UserName = " sa ", Password = " p w " }));
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal("sa", sql.UserID);
            Assert.Equal(" p w ", sql.Password);

            // A blank database argument to BuildServerConnectionString falls back to master.
            var server = new SqlConnectionStringBuilder(service.BuildServerConnectionString(new ConnectionProfile { ServerName = "srv" }, " "));
            Assert.Equal("master", server.InitialCatalog);
            // A profile without a database fails validation, and null fails earlier with
            // ArgumentNullException.
            Assert.Throws<InvalidOperationException>(() => service.BuildConnectionString(new ConnectionProfile { ServerName = "srv" }));
            Assert.Throws<ArgumentNullException>(() => service.BuildConnectionString(null));
        }

        [Fact]
        public void Coding_comparison_tells_conflict_from_difference()
        {
            Guid same = Guid.NewGuid(), changed = Guid.NewGuid(), clash = Guid.NewGuid(), fresh = Guid.NewGuid(), stolen = Guid.NewGuid();
            var destination = new List<CodingAccountItem>
            {
                new CodingAccountItem { GAccId = same, AccCode = "1", DataSignature = "a" },
                new CodingAccountItem { GAccId = changed, AccCode = "2", DataSignature = "a" },
                new CodingAccountItem { GAccId = Guid.NewGuid(), AccCode = "3" },
                new CodingAccountItem { GAccId = stolen, AccCode = "9" },
                new CodingAccountItem { GAccId = Guid.NewGuid(), AccCode = "5" }
            };
            // The source rows, in order, cover five cases. First, same id and signature. Second,
            // same id with another signature. Third, code ' 3 ', which after trimming belongs to
            // another destination id. Fourth, an id and code found nowhere in the destination.
            // Fifth, an id whose destination code is 9 while its source code 5 belongs to another
            // destination account.
            var source = new List<CodingAccountItem>
            {
                new CodingAccountItem { GAccId = same, AccCode = "1", DataSignature = "a" },
                new CodingAccountItem { GAccId = changed, AccCode = "2", DataSignature = "b" },
                new CodingAccountItem { GAccId = clash, AccCode = " 3 " },
                new CodingAccountItem { GAccId = fresh, AccCode = "4" },
                new CodingAccountItem { GAccId = stolen, AccCode = "5" }
            };
            AccountingCodingTransferService.ApplyComparison(source, destination);
            Assert.Equal(new[] { CodingComparisonStatus.ExistsSame, CodingComparisonStatus.ExistsDifferent, CodingComparisonStatus.Conflict, CodingComparisonStatus.ReadyToTransfer, CodingComparisonStatus.Conflict },
                source.Select(x => x.ComparisonStatus).ToArray());
            // Only ExistsDifferent and ReadyToTransfer rows can be selected.
            Assert.Equal(new[] { false, true, false, true, false }, source.Select(x => x.CanSelectForTransfer).ToArray());
        }

        [Fact]
        public void SubDetail_comparison_blocks_rows_without_destination_group_or_with_foreign_related_row()
        {
            var id = Guid.NewGuid();
            var src = new List<SubDetailItem> { new SubDetailItem { GSubDetailId = id, SubDetailCode = "10" } };
            // With the third argument false, the row is blocked as ParentMissingInDestination,
            // here against an empty destination list.
            AccountingMasterDataService.ApplySubDetailComparison(src, new List<SubDetailItem>(), false);
            Assert.Equal(MasterDataComparisonStatus.ParentMissingInDestination, src[0].ComparisonStatus);

            // Id, code and data signature are the same, but the related identity signatures x and
            // y differ, so the row is a Conflict.
            src = new List<SubDetailItem> { new SubDetailItem { GSubDetailId = id, SubDetailCode = "10", RelatedRowCount = 1, RelatedIdentitySignature = "x", DataSignature = "s" } };
            var dst = new List<SubDetailItem> { new SubDetailItem { GSubDetailId = id, SubDetailCode = "10", RelatedRowCount = 1, RelatedIdentitySignature = "y", DataSignature = "s" } };
            AccountingMasterDataService.ApplySubDetailComparison(src, dst, true);
            Assert.Equal(MasterDataComparisonStatus.Conflict, src[0].ComparisonStatus);

            // Changing y to X makes the related signatures agree ignoring case, so only the data
            // signature differs and the row becomes ExistsDifferent. The destination row is
            // expected to read ExistsSame.
            dst[0].RelatedIdentitySignature = "X";
            src[0].DataSignature = "t";
            AccountingMasterDataService.ApplySubDetailComparison(src, dst, true);
            Assert.Equal(MasterDataComparisonStatus.ExistsDifferent, src[0].ComparisonStatus);
            Assert.Equal(MasterDataComparisonStatus.ExistsSame, dst[0].ComparisonStatus);
        }

        [Fact]
        public void Sales_comparison_checks_the_code_before_the_data()
        {
            var id = Guid.NewGuid();
            // b in the source and B in the destination have different ids, so the code clash
            // counts as a conflict before any data is compared, and a message is set. C is new and
            // ready.
            var source = new List<SalesMasterItem>
            {
                new SalesMasterItem { GlobalId = id, Code = "A", DataSignature = "same" },
                new SalesMasterItem { GlobalId = Guid.NewGuid(), Code = "b" },
                new SalesMasterItem { GlobalId = Guid.NewGuid(), Code = "C" }
            };
            var destination = new List<SalesMasterItem>
            {
                new SalesMasterItem { GlobalId = id, Code = "A", DataSignature = "same" },
                new SalesMasterItem { GlobalId = Guid.NewGuid(), Code = "B" }
            };
            SalesMasterDataService.ApplyComparison(source, destination);
            Assert.Equal(new[] { MasterDataComparisonStatus.ExistsSame, MasterDataComparisonStatus.Conflict, MasterDataComparisonStatus.ReadyToTransfer }, source.Select(x => x.ComparisonStatus).ToArray());
            Assert.False(string.IsNullOrEmpty(source[1].ConflictMessage));
        }

        [Fact]
        public void Fixed_asset_and_production_comparisons_flag_a_code_under_another_guid()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // K1 keeps its id with signature 1 against 2, giving ExistsDifferent; K2 meets k2
            // under another id, giving Conflict.
            var fa = new List<FixedAssetMasterItem>
            {
                new FixedAssetMasterItem { Kind = FixedAssetMasterKind.ChattelsKind, GlobalId = a, Code = "K1", DataSignature = "1" },
                new FixedAssetMasterItem { Kind = FixedAssetMasterKind.ChattelsKind, GlobalId = b, Code = "K2" }
            };
            FixedAssetTransferService.ApplyMasterComparison(fa, new List<FixedAssetMasterItem>
            {
                new FixedAssetMasterItem { Kind = FixedAssetMasterKind.ChattelsKind, GlobalId = a, Code = "K1", DataSignature = "2" },
                new FixedAssetMasterItem { Kind = FixedAssetMasterKind.ChattelsKind, GlobalId = Guid.NewGuid(), Code = "k2" }
            });
            Assert.Equal(new[] { MasterDataComparisonStatus.ExistsDifferent, MasterDataComparisonStatus.Conflict }, fa.Select(x => x.ComparisonStatus).ToArray());

            // TestMethod Q matches on id and signature, giving ExistsSame. QCIndex Q has id b in
            // the source but a in the destination, giving Conflict.
            var pr = new List<ProductionMasterItem>
            {
                new ProductionMasterItem { TableName = "TestMethod", GlobalId = a, Code = "Q", DataSignature = "1" },
                new ProductionMasterItem { TableName = "QCIndex", GlobalId = b, Code = "Q" }
            };
            ProductionTransferService.ApplyMasterComparison(pr, new List<ProductionMasterItem>
            {
                new ProductionMasterItem { TableName = "TestMethod", GlobalId = a, Code = "Q", DataSignature = "1" },
                new ProductionMasterItem { TableName = "QCIndex", GlobalId = a, Code = "Q" }
            });
            Assert.Equal(new[] { MasterDataComparisonStatus.ExistsSame, MasterDataComparisonStatus.Conflict }, pr.Select(x => x.ComparisonStatus).ToArray());
            // The enum member name is pinned as text, so renaming Conflict fails here.
            Assert.Equal("Conflict", pr[1].ComparisonStatus.ToString());
        }

        [Fact]
        public void Row_signatures_ignore_local_ids_company_and_audit_columns()
        {
            var t = new DataTable();
            t.Columns.Add("Name", typeof(string)); t.Columns.Add("KindID", typeof(int)); t.Columns.Add("GKindID", typeof(Guid));
            t.Columns.Add("CompanyID", typeof(int)); t.Columns.Add("CreatedBy", typeof(string)); t.Columns.Add("Price", typeof(decimal));
            var g = Guid.NewGuid();
            // r2 differs from r1 only in KindID, CompanyID and CreatedBy, and r3 differs only in
            // GKindID. Equal signatures for r1 and r2, and a different one for r3, show that the
            // guid column counts while the local id, company and audit columns do not.
            var r1 = t.Rows.Add("Pen", 1, g, 1, "u1", 1.5m);
            var r2 = t.Rows.Add("Pen", 2, g, 2, "u2", 1.5m);
            var r3 = t.Rows.Add("Pen", 1, Guid.NewGuid(), 1, "u1", 1.5m);
            Assert.Equal(FixedAssetTransferService.BuildSignature(r1), FixedAssetTransferService.BuildSignature(r2));
            Assert.NotEqual(FixedAssetTransferService.BuildSignature(r1), FixedAssetTransferService.BuildSignature(r3));
            // Inventory's BuildRowSignature drops just the names passed in, matched ignoring case,
            // so CreatedBy stays. Each column is written upper-cased as NAME=value plus a bar, in
            // name order, with the decimal as 1.5.
            Assert.Equal("CREATEDBY=u1|GKINDID=" + g + "|NAME=Pen|PRICE=1.5|",
                InventoryMasterDataService.BuildRowSignature(r1, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "kindid", "CompanyID" }));
        }

        [Fact]
        public void Production_product_completion_and_pre_production_read_their_own_tables()
        {
            Assert.Equal("PinpProduct", ProductionTransferService.GetOperationConfigs(ProductionOperationKind.PinpProduct).Single().Table);
            Assert.Equal("PreProduction", ProductionTransferService.GetOperationConfigs(ProductionOperationKind.PreProduction).Single().Table);
            // Order planning spans three configs, while the other two kinds each read one table.
            Assert.Equal(3, ProductionTransferService.GetOperationConfigs(ProductionOperationKind.OrderPlanning).Count());
        }

        [Fact]
        public void Preflight_status_follows_presence_and_requirement()
        {
            var required = new TransferTableDefinition { RequiredForModule = true };
            // Arguments are the definition, source presence, then destination presence. An
            // optional table present on both sides is Ready, and one missing from the source is
            // OptionalMissing. A missing required table names the side or sides lacking it.
            Assert.Equal(InventoryItemStatus.Ready, DatabasePreflightService.DetermineStatus(new TransferTableDefinition(), true, true));
            Assert.Equal(InventoryItemStatus.OptionalMissing, DatabasePreflightService.DetermineStatus(new TransferTableDefinition(), false, true));
            Assert.Equal(InventoryItemStatus.MissingInBoth, DatabasePreflightService.DetermineStatus(required, false, false));
            Assert.Equal(InventoryItemStatus.MissingInSource, DatabasePreflightService.DetermineStatus(required, false, true));
            Assert.Equal(InventoryItemStatus.MissingInDestination, DatabasePreflightService.DetermineStatus(required, true, false));
        }
    }
}
