/*
 * Checks two parts of the export tool: how FormatUtil reads and writes Persian dates and digits,
 * and how LocalMappings saves per-line code mappings and writes them back onto export lines. The
 * mapping test points XDG_DATA_HOME at a new temp directory so saved mappings go there. Afterwards
 * it restores the variable and deletes the directory. Mappings are matched on product, warehouse
 * and customer ids, so every line built by the local Line helper shares one key.
 */
using System;
using System.IO;
using Torrevan.NTSW;
using Xunit;

namespace Torrevan.NTSW.Tests;

public sealed class FormatAndMappingTests
{
    [Fact]
    public void PersianDatesAndDigitsAreReadAndWritten()
    {
        // 12 October 2026 must print as 1405/07/20, and the same date must come back from
        // Persian-digit input with spaces around it.
        var day = new DateTime(2026, 10, 12);
        Assert.Equal("1405/07/20", FormatUtil.PersianDate(day));
        Assert.Equal(day, FormatUtil.ParsePersian(" ۱۴۰۵/۰۷/۲۰ "));
        // Dashes become slashes, and a one-digit month or day gets a leading zero.
        Assert.Equal("1405/07/05", FormatUtil.NormalizeDate("۱۴۰۵-7-5"));
        Assert.Equal("0912345", FormatUtil.Text(" ٠٩١2345 "));
        // An unpadded month is refused as a format error, while month 13 fails as out of range.
        Assert.Throws<FormatException>(() => FormatUtil.ParsePersian("1405/7/20"));
        Assert.Throws<ArgumentOutOfRangeException>(() => FormatUtil.ParsePersian("1405/13/01"));
    }

    [Fact]
    public void SavedMappingsAreReloadedAndAppliedByKind()
    {
        var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        var dir = Path.Combine(Path.GetTempPath(), "ntsw-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        try
        {
            // The random server name gives these options a value that no earlier run used.
            var options = new ConnectionOptions { Server = "srv-" + Guid.NewGuid(), SalesDatabase = "Sales" };
            ExportLine Line() => new ExportLine { ProductId = product, WarehouseId = warehouse, CustomerId = customer, CommodityCode = "999", OriginPost = "0", RoleCode = "1", DestinationPost = "2" };
            var saved = Line(); saved.CommodityCode = "111"; saved.OriginPost = "1234567890"; saved.RoleCode = "251"; saved.DestinationPost = null;
            LocalMappings.Open(options).Save(new[] { saved });
            // Saving the same key a second time replaces the commodity code, so the reloaded
            // mapping holds 222, not 111.
            saved.CommodityCode = "222";
            LocalMappings.Open(options).Save(new[] { saved });

            var retail = Line(); var ownership = Line(); var other = new ExportLine { ProductId = Guid.NewGuid(), CommodityCode = "999" };
            var reloaded = LocalMappings.Open(options);
            // A Retail apply copies the commodity code and origin post but keeps the built role
            // and destination. An Ownership apply takes the commodity code and role code and turns
            // the saved null destination into an empty string. A line with an unknown product
            // keeps its 999.
            reloaded.Apply(new[] { retail, other }, ExportKind.Retail);
            reloaded.Apply(new[] { ownership }, ExportKind.Ownership);

            Assert.Equal(("222", "1234567890", "1", "2"), (retail.CommodityCode, retail.OriginPost, retail.RoleCode, retail.DestinationPost));
            Assert.Equal(("222", "251", ""), (ownership.CommodityCode, ownership.RoleCode, ownership.DestinationPost));
            Assert.Equal("999", other.CommodityCode);
            // Saving back a line that went through a Retail apply must not overwrite the role code
            // stored for Ownership, as the next check shows.
            var shown = Line(); var again = LocalMappings.Open(options); again.Apply(new[] { shown }, ExportKind.Retail); again.Save(new[] { shown });
            var owned = Line(); LocalMappings.Open(options).Apply(new[] { owned }, ExportKind.Ownership);
            Assert.Equal("251", owned.RoleCode);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Shared ids, so every line from Line() maps to the same saved entry.
    /// </summary>
    static readonly Guid product = Guid.NewGuid(), warehouse = Guid.NewGuid(), customer = Guid.NewGuid();
}
