/*
 * Checks import validation and value conversion without a database. Sheet builds a string-only
 * DataTable whose first array supplies the column names, and each Mapping ties a sheet column by
 * index to an ImportField. ImportEngine or MasterDetailImportEngine then validates the mapped
 * rows. Error messages are matched by their opening text, with row numbers counted so that the
 * header is row 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ObriRo;
using Xunit;

public class ImportEngineTests
{
    /// <summary>
    /// rows[0] gives the column names; each later array is added as one row, by position.
    /// </summary>
    static DataTable Sheet(params string[][] rows)
    {
        var t = new DataTable();
        foreach (var name in rows[0]) t.Columns.Add(name, typeof(string));
        foreach (var r in rows.Skip(1)) t.Rows.Add(r);
        return t;
    }

    [Fact]
    public void Validate_reports_each_fault_on_its_row()
    {
        var code = new ImportField { Name = "Code", Caption = "کد", Type = "nvarchar", MaxLength = 5, Required = true, Unique = true };
        var price = new ImportField { Name = "Price", Caption = "قیمت", Type = "decimal", Precision = 6, Scale = 2 };
        var excel = Sheet(new[] { "کد", "قیمت" },
            new[] { "A1", "12.50" },
            new[] { " ", "3" },
            new[] { "TOOLONG", "3" },
            new[] { "A2", "1x" },
            new[] { "a1", "4" },
            new[] { "A3", "12345.6" });
        var maps = new List<Mapping> { new Mapping { SourceIndex = 0, Field = code }, new Mapping { SourceIndex = 1, Field = price } };

        // Traced row by row: " " is blank for a required field, "TOOLONG" is over 5 characters,
        // "1x" is no number, and "a1" repeats A1 when case is ignored. 12345.6 needs five integer
        // digits, but precision 6 with scale 2 leaves four. Only the first row passes.
        var result = ImportEngine.Validate(excel, maps);

        Assert.Equal(5, result.ErrorRows);
        Assert.Collection(result.Errors,
            e => Assert.StartsWith("ردیف 3: مقدار فیلد کد اجباری", e),
            e => Assert.StartsWith("ردیف 4: طول مقدار فیلد کد", e),
            e => Assert.StartsWith("ردیف 5: مقدار «1x» برای فیلد قیمت", e),
            e => Assert.StartsWith("ردیف 6: مقدار «a1» در فیلد یکتای کد تکراری", e),
            e => Assert.StartsWith("ردیف 7: عدد فیلد قیمت", e));
        // The preview gains an error-description column that is null for a clean row; Rows[4] is
        // the duplicate row.
        Assert.True(result.Preview.Rows[0].IsNull("شرح خطا"));
        Assert.Contains("تکراری", (string)result.Preview.Rows[4]["شرح خطا"]);
    }

    [Fact]
    public void Blank_cells_take_the_default_and_values_convert_by_sql_type()
    {
        // A whitespace-only cell counts as blank and takes DefaultValue, converted to the field
        // type; with no default it becomes DBNull.
        Assert.Equal(7, ImportEngine.ConvertValue(" ", new ImportField { Type = "int", DefaultValue = "7" }));
        Assert.Equal(DBNull.Value, ImportEngine.ConvertValue("", new ImportField { Type = "int" }));
        Assert.Equal(12.5m, ImportEngine.ConvertValue("12.5", new ImportField { Type = "DECIMAL" }));
        Assert.Equal(true, ImportEngine.ConvertValue("1", new ImportField { Type = "bit" }));
        // 300 is outside the byte range 0 to 255, so conversion throws rather than clamping.
        Assert.Throws<OverflowException>(() => ImportEngine.ConvertValue("300", new ImportField { Type = "tinyint" }));
        // The Arabic and Persian forms of one letter, a zero-width non-joiner versus a space, and
        // a leading space must all normalize alike.
        Assert.Equal(ImportEngine.Normalize("سربرگ.مبلغ كل"), ImportEngine.Normalize(" سربرگ.مبلغ\u200cکل"));
    }

    [Fact]
    public void Audit_user_columns_get_the_current_user()
    {
        var user = Guid.NewGuid();
        // A static provider that stays set after this test for every other caller.
        SystemFields.CurrentUserGuidProvider = () => user;
        Assert.Equal(user, SystemFields.Value("ModifiedByName", "nvarchar"));
        Assert.IsType<string>(SystemFields.Value("ModifiedDate", "nvarchar"));
    }

    [Fact]
    public void Document_validation_groups_lines_by_document_number()
    {
        var doc = new DocumentDefinition { GroupField = "DocNo" };
        var no = new ImportField { Name = "DocNo", Caption = "شماره", Type = "nvarchar", TargetRole = ColumnTargetRole.Master };
        var date = new ImportField { Name = "DocDate", Caption = "تاریخ", Type = "nvarchar", TargetRole = ColumnTargetRole.Master };
        var qty = new ImportField { Name = "Qty", Caption = "تعداد", Type = "int", TargetRole = ColumnTargetRole.Detail };
        // "d1 " matches D1 despite its case and trailing space. The third data row gives D1 a
        // different date, hence the row 4 error, and the blank number on row 5 is its own error.
        var excel = Sheet(new[] { "شماره", "تاریخ", "تعداد" },
            new[] { "D1", "1403/01/01", "1" },
            new[] { "d1 ", "1403/01/01", "2" },
            new[] { "D1", "1403/01/02", "3" },
            new[] { "", "1403/01/01", "4" },
            new[] { "D2", "1403/01/05", "5" });
        var maps = new List<Mapping> { new Mapping { SourceIndex = 0, Field = no }, new Mapping { SourceIndex = 1, Field = date }, new Mapping { SourceIndex = 2, Field = qty } };

        var result = MasterDetailImportEngine.Validate(doc, excel, maps);
        Assert.Equal(new[] { "ردیف 4: اطلاعات سربرگ سند D1 در فیلد تاریخ یکسان نیست", "ردیف 5: شماره سند خالی است" }, result.Errors);

        // Only the two master mappings remain, so no detail column is mapped.
        var headerOnly = MasterDetailImportEngine.Validate(doc, excel, maps.Take(2).ToList());
        Assert.Equal("حداقل یک ستون جزئیات لازم است", headerOnly.Errors.Single());
        // Dropping the first mapping leaves DocNo, the group field, unmapped.
        var noGroup = MasterDetailImportEngine.Validate(doc, excel, maps.Skip(1).ToList());
        Assert.Equal("ستون کلید گروه‌بندی سند نگاشت نشده: DocNo", noGroup.Errors.Single());
    }

    [Fact]
    public void Quote_brackets_names_and_rejects_blank_or_long_ones()
    {
        // A closing bracket inside the name is doubled.
        Assert.Equal("[a]]b]", Settings.Quote("a]b"));
        Assert.Throws<ArgumentException>(() => Settings.Quote(" "));
        // 129 characters throws; the test does not fix where below that the limit lies.
        Assert.Throws<ArgumentException>(() => Settings.Quote(new string('x', 129)));
    }
}
