/*
 * Starts the Windows Forms application and defines an engine that copies one transfer item's
 * records from a source database to a different destination database, limited to a Persian
 * calendar date range. For each item, SetupService picks a service type and method names from the
 * item key. Prepare then loads the source and destination lists through reflection, and
 * SelectInRange filters them by date, optionally collecting destination rows to delete. Cleanup
 * and Transfer are separate calls on the returned plan. Records are read only by property name,
 * and dates are compared as eight-character year-month-day strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms requires the UI thread to run in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created, otherwise it throws
            // InvalidOperationException.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes.
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// Holds one source and destination pair, the fiscal years, the company identifiers and a
    /// validated date range, and builds and runs one ItemPlan per transfer item.
    /// </summary>
    internal sealed class BatchRangeEngine
    {
        /// <summary>
        /// Working state for one item: the chosen service and method names, the loaded lists, the
        /// subset picked for transfer, and the destination rows and cleanup targets inside the
        /// range.
        /// </summary>
        internal sealed class ItemPlan
        {
            internal TransferSelectionItemDefinition Definition;
            /// <summary>
            /// Instance created in SetupService and only ever called through reflection, so it is
            /// typed as object.
            /// </summary>
            internal object Service;
            /// <summary>
            /// Enum value from KindFor, or null when the key has no Kinds entry; null switches
            /// LoadArguments and TransferArguments to their shorter argument shapes.
            /// </summary>
            internal object Kind;
            internal string LoadMethod;
            internal string TransferMethod;
            /// <summary>
            /// Copied from the engine's deleteDestination flag; here it affects only Summary, while
            /// SelectInRange and Cleanup read the engine's own flag.
            /// </summary>
            internal bool IsDateRangeCleanup;
            internal readonly System.Collections.Generic.List<object> Source =
                new System.Collections.Generic.List<object>();
            internal readonly System.Collections.Generic.List<object> Destination =
                new System.Collections.Generic.List<object>();
            /// <summary>
            /// In-range source records. With cleanup on, this includes records whose
            /// CanSelectForTransfer is false.
            /// </summary>
            internal readonly System.Collections.Generic.List<object> Selected =
                new System.Collections.Generic.List<object>();
            /// <summary>
            /// Filled only for Operations items when cleanup is on.
            /// </summary>
            internal readonly System.Collections.Generic.List<object> DestinationInRange =
                new System.Collections.Generic.List<object>();
            internal readonly System.Collections.Generic.List<DestinationCleanupTarget> Cleanup =
                new System.Collections.Generic.List<DestinationCleanupTarget>();
            /// <summary>
            /// The suffix depends on the flags: an in-range destination count for Operations items
            /// with cleanup, a fixed note for other sections with cleanup, and nothing when cleanup
            /// is off.
            /// </summary>
            internal string Summary
            {
                get
                {
                    return Definition.Title + ": مبدأ " + Source.Count +
                        "، در محدوده قابل انتقال " + Selected.Count + "، مقصد (کل) " +
                        Destination.Count +
                        (IsDateRangeCleanup &&
                            Definition.Section == TransferSection.Operations
                                ? "، مقصد در بازه " + DestinationInRange.Count
                                : IsDateRangeCleanup ? "، اطلاعات پایه: بدون حذف تاریخ‌دار" : "");
                }
            }
        }

        private readonly ConnectionProfile source, destination;
        private readonly int sourceYear, destinationYear, companyId;
        private readonly Guid? companyGuid;
        /// <summary>
        /// Normalized eight-character dates, so ordinal comparison follows calendar order: 14050401
        /// sorts before 14050415.
        /// </summary>
        private readonly string from, to;
        private readonly bool deleteDestination;

        internal BatchRangeEngine(ConnectionProfile source, ConnectionProfile destination,
            int sourceYear, int destinationYear, int companyId, Guid? companyGuid,
            string from, string to, bool deleteDestination)
        {
            // Short-circuit evaluation keeps PointsToSameDatabase from being called on a null
            // profile.
            if (source == null || destination == null ||
                source.PointsToSameDatabase(destination)) throw new InvalidOperationException(
                    "دیتابیس مبدأ و مقصد باید مشخص، معتبر و متفاوت باشند.");
            source.Validate(); destination.Validate();
            this.source = source; this.destination = destination;
            this.sourceYear = sourceYear; this.destinationYear = destinationYear;
            this.companyId = companyId; this.companyGuid = companyGuid;
            this.from = ParsePersianDate(from); this.to = ParsePersianDate(to);
            // Example: from 14050401 and to 14041230 first differ at the fourth character ('5' >
            // '4'), so the comparison is positive and the constructor throws.
            if (string.CompareOrdinal(this.from, this.to) > 0) throw new InvalidOperationException(
                "تاریخ شروع پس از تاریخ پایان است.");
            this.deleteDestination = deleteDestination;
        }

        /// <summary>
        /// Normalizes the date, requires eight characters, splits them into year, month and day,
        /// and lets PersianCalendar validate the combination.
        /// </summary>
        internal static string ParsePersianDate(string value)
        {
            string v = BatchSelectionCriteria.NormalizeDate(value);
            if (v.Length != 8) throw new InvalidOperationException(
                "تاریخ باید به صورت 1405/04/01 وارد شود.");
            int y = int.Parse(v.Substring(0, 4), CultureInfo.InvariantCulture);
            int m = int.Parse(v.Substring(4, 2), CultureInfo.InvariantCulture);
            int d = int.Parse(v.Substring(6, 2), CultureInfo.InvariantCulture);
            try
            {
                // The result is discarded; the call only validates. An impossible month or day,
                // such as day 31 of month 7 (Persian months 7 to 11 have 30 days), raises
                // ArgumentOutOfRangeException.
                new PersianCalendar().ToDateTime(y, m, d, 0, 0, 0, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new InvalidOperationException(
                    "روز یا ماه تاریخ شمسی معتبر نیست.");
            }
            // Returns the normalized string rather than the caller's text, so the stored bounds
            // compare directly with normalized record dates.
            return v;
        }

        internal ItemPlan Prepare(TransferSelectionItemDefinition item)
        {
            if (item == null) throw new ArgumentNullException("item");
            ItemPlan plan = new ItemPlan { Definition = item, IsDateRangeCleanup = deleteDestination };
            SetupService(plan);
            // Sub-details are loaded one source detail group at a time, passing each group's
            // GDetailId. Destination sub-details are therefore fetched only for groups that exist
            // in the source.
            if (item.Key == "FIN.SUBDETAIL")
            {
                var service = (AccountingMasterDataService)plan.Service;
                var groups = service.LoadDetailGroups(source, destination);
                foreach (var group in groups.SourceItems)
                {
                    var sd = service.LoadSubDetails(source, destination, group.GDetailId);
                    plan.Source.AddRange(sd.SourceItems.Cast<object>());
                    plan.Destination.AddRange(sd.DestinationItems.Cast<object>());
                }
            }
            else
            {
                // Every other key uses the method name chosen in SetupService. If the result has
                // no SourceItems or DestinationItems list, that side ends up empty.
                object loaded = Invoke(plan.Service, plan.LoadMethod,
                    LoadArguments(plan));
                plan.Source.AddRange(ReadList(loaded, "SourceItems"));
                plan.Destination.AddRange(ReadList(loaded, "DestinationItems"));
            }
            return SelectInRange(plan);
        }

        /// <summary>
        /// Picks the loaded source records inside the date range and, when destination cleanup is
        /// on, the destination rows of the range to delete first.
        /// </summary>
        internal ItemPlan SelectInRange(ItemPlan plan)
        {
            TransferSelectionItemDefinition item = plan.Definition;
            // The status check runs on every in-range record before its selection. A single
            // Conflict or ParentMissingInDestination anywhere in the range aborts the whole item;
            // a missing status reads as "" and passes.
            foreach (object record in plan.Source)
            {
                if (!IsInRange(item, record)) continue;
                string status = ReadString(record, "ComparisonStatus");
                if (status.Equals("Conflict", StringComparison.OrdinalIgnoreCase) ||
                    status.Equals("ParentMissingInDestination", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(
                        "در " + item.Title + " رکورد ناسازگار یا بدون والد وجود دارد. ابتدا در فرم قبلی تعارض را رفع کنید.");
                // With cleanup on, every in-range record is taken; otherwise only records whose
                // CanSelectForTransfer is true.
                if (deleteDestination || IsSelectable(record)) plan.Selected.Add(record);
            }

            // Only Operations items get a destination scan, so base information rows are never
            // collected for deletion here.
            if (deleteDestination && item.Section == TransferSection.Operations)
            {
                foreach (object record in plan.Destination)
                {
                    if (!IsInRange(item, record)) continue;
                    plan.DestinationInRange.Add(record);
                    DestinationCleanupTarget target =
                        BatchDestinationTargets.BuildCleanupTarget(item, record);
                    // The throw happens inside Prepare, so the caller never receives a plan and
                    // Cleanup cannot delete anything for this item.
                    if (target == null)
                        throw new InvalidOperationException(
                            "پاک‌سازی امن برای رکورد مقصد در بازه تاریخ «" + item.Title + "» قابل تعیین نیست؛ هیچ حذفی انجام نشد.");
                    // Whole-table targets are rejected here and again in Cleanup.
                    if (target.DeleteWholeTableBundle)
                        throw new InvalidOperationException(
                            "حذف کل جدول در انتقال بازه‌ای مجاز نیست: " + item.Title);
                    plan.Cleanup.Add(target);
                }

                // Defensive: an inconsistent/stale view may still expose an
                // out-of-range destination GUID.  Deleting such a row after a
                // range cleanup would violate the destination-range contract.
                HashSet<Guid> selectedIds = new HashSet<Guid>(GetIds(plan.Selected));
                // Example: source record X is in range and selected, but destination row X carries
                // a date outside the range. X is then absent from DestinationInRange, so the item
                // stops and the message names X. GetIds also throws if any record has no usable
                // GUID.
                if (selectedIds.Count > 0)
                {
                    HashSet<Guid> destinationInRangeIds =
                        new HashSet<Guid>(GetIds(plan.DestinationInRange));
                    foreach (Guid destinationId in GetIds(plan.Destination))
                        if (selectedIds.Contains(destinationId) &&
                            !destinationInRangeIds.Contains(destinationId))
                            throw new InvalidOperationException(
                                "رکورد «" + item.Title + "» در مبدأ داخل بازه است، اما رکوردی با همان شناسه در مقصد خارج از بازه قرار دارد. برای جلوگیری از تغییر اطلاعات خارج از محدوده، عملیات متوقف شد: " + destinationId);
                }
            }
            return plan;
        }

        /// <summary>
        /// Returns 0 without touching the destination when cleanup is off, the item is not
        /// Operations, or no targets were collected. Otherwise it returns the cleanup service's
        /// DeletedRootCount.
        /// </summary>
        internal int Cleanup(ItemPlan plan)
        {
            if (!deleteDestination || plan.Definition.Section != TransferSection.Operations ||
                plan.Cleanup.Count == 0) return 0;
            if (plan.Cleanup.Any(x => x.DeleteWholeTableBundle))
                throw new InvalidOperationException("پاک‌سازی کل جدول در انتقال بازه‌ای ممنوع است.");
            var service = new Data.DestinationCleanupService();
            var result = service.Cleanup(destination, plan.Definition, plan.Cleanup);
            return result.DeletedRootCount;
        }

        internal string Transfer(ItemPlan plan)
        {
            // An empty selection returns a message without calling any service.
            if (plan.Selected.Count == 0) return "رکوردی برای انتقال وجود ندارد.";
            if (plan.Definition.Key == "FIN.SUBDETAIL")
            {
                var service = (AccountingMasterDataService)plan.Service;
                // Selected sub-details are grouped by their GDetailId, and TransferSubDetails runs
                // once per group. GetIds tries GSubDetailId before GDetailId, so each sub-detail's
                // own id is sent. The reported count is the number of selected records, not the
                // number inserted.
                foreach (var g in plan.Selected.GroupBy(x => (Guid)Read(x, "GDetailId")))
                    service.TransferSubDetails(source, destination, g.Key, GetIds(g),
                        companyId, companyGuid);
                return plan.Selected.Count.ToString(CultureInfo.InvariantCulture) + " رکورد پردازش شد.";
            }
            object result = Invoke(plan.Service, plan.TransferMethod,
                TransferArguments(plan));
            // Uses InsertedCount if the result has one, then RequestedCount, then "0".
            return "انتقال اجرا شد. " +
                (Read(result, "InsertedCount") ?? Read(result, "RequestedCount") ?? "0") + " رکورد درج شد.";
        }

        private bool IsInRange(TransferSelectionItemDefinition def, object record)
        {
            // Base information records count as in range whatever their dates.
            if (def.Section == TransferSection.BaseInformation) return true;
            // The first non-blank field in this order supplies the date: OperationDate, SanadDate,
            // ReceiptStockDate, OrderStockDate.
            string date = ReadString(record, "OperationDate");
            if (string.IsNullOrWhiteSpace(date)) date = ReadString(record, "SanadDate");
            if (string.IsNullOrWhiteSpace(date)) date = ReadString(record, "ReceiptStockDate");
            if (string.IsNullOrWhiteSpace(date)) date = ReadString(record, "OrderStockDate");
            // A monthly batch record with no date is accepted only if the whole month lies in the
            // range. Example: with bounds 14050415 to 14050515, month 4 of 1405 spans 14050401 to
            // 14050431. It overlaps the range but starts before it, so the item throws. With
            // bounds 14050401 to 14050631 the month fits and is accepted. A month after the range,
            // such as month 8, does not overlap and returns false.
            if (string.IsNullOrWhiteSpace(date) && Read(record, "IsMonthlyBatch") is bool &&
                (bool)Read(record, "IsMonthlyBatch"))
            {
                int m = Convert.ToInt32(Read(record, "Month"), CultureInfo.InvariantCulture);
                int y = Convert.ToInt32(Read(record, "FinancialYear"), CultureInfo.InvariantCulture);
                string first = y.ToString("0000", CultureInfo.InvariantCulture) + m.ToString("00") + "01";
                int days = new PersianCalendar().GetDaysInMonth(y, m);
                string lastDay = y.ToString("0000", CultureInfo.InvariantCulture) + m.ToString("00") +
                    days.ToString("00");
                if (first.CompareTo(to) <= 0 && lastDay.CompareTo(from) >= 0 &&
                    (first.CompareTo(from) < 0 || lastDay.CompareTo(to) > 0))
                    throw new InvalidOperationException(
                        "کارکرد/حقوق ماهانه قابل تقسیم بر حسب روز نیست. برای «" +
                        def.Title + "» ماه کامل انتخاب کنید.");
                return first.CompareTo(from) >= 0 && lastDay.CompareTo(to) <= 0;
            }
            // A missing or malformed date on a non-monthly operational record fails the whole item
            // instead of skipping the record.
            string norm = BatchSelectionCriteria.NormalizeDate(date);
            if (norm.Length != 8) throw new InvalidOperationException(
                "برای یک یا چند رکورد عملیاتی در «" + def.Title +
                "» تاریخ معتبر قابل تشخیص نیست. قبل از انتقال گروهی، آنها را در فرم قبلی بررسی کنید.");
            return string.CompareOrdinal(norm, from) >= 0 && string.CompareOrdinal(norm, to) <= 0;
        }

        /// <summary>
        /// The text before the first dot picks the service family, and Section chooses the master
        /// or operation variant. Method names default to LoadComparison and TransferSelected. FIN
        /// detail groups and sub-details override them, and ASSET, PAY, PROD and FOREIGN switch to
        /// master- or operation-specific names. Example: PAY.SALARY as an Operations item gets
        /// PayrollTransferService, LoadOperationComparison, TransferOperations and
        /// PayrollOperationKind.SalaryCalculation.
        /// </summary>
        internal void SetupService(ItemPlan p)
        {
            string key = p.Definition.Key;
            string prefix = key.Split('.')[0];
            bool master = p.Definition.Section == TransferSection.BaseInformation;
            Type t; string load = "LoadComparison", transfer = "TransferSelected";
            switch (prefix)
            {
                case "FIN":
                    t = key == "FIN.CODING" ? typeof(AccountingCodingTransferService) :
                        key == "FIN.MANUALSANAD" ? typeof(ManualAccountingDocumentService) :
                        typeof(AccountingMasterDataService);
                    if (key == "FIN.DETAILGROUP") { load = "LoadDetailGroups"; transfer = "TransferDetailGroups"; }
                    if (key == "FIN.SUBDETAIL") { load = "LoadSubDetails"; transfer = "TransferSubDetails"; }
                    break;
                case "TR":
                    t = master ? typeof(TreasuryMasterDataService) :
                        typeof(TreasuryOperationTransferService);
                    break;
                case "INV":
                    t = key == "INV.RECEIPT" ? typeof(InventoryReceiptTransferService) :
                        key == "INV.ISSUE" ? typeof(InventoryIssueTransferService) :
                        master ? typeof(InventoryMasterDataService) :
                        typeof(InventoryOperationTransferService);
                    break;
                case "SALE":
                    t = master ? typeof(SalesMasterDataService) :
                        typeof(SalesOperationTransferService);
                    break;
                case "ASSET":
                    t = typeof(FixedAssetTransferService);
                    break;
                case "PAY":
                    t = typeof(PayrollTransferService);
                    break;
                case "PROD":
                    t = typeof(ProductionTransferService);
                    break;
                case "FOREIGN":
                    t = typeof(ForeignPurchaseTransferService);
                    break;
                default:
                    throw new NotSupportedException("مسیر انتقال ناشناخته: " + key);
            }
            if (prefix == "ASSET" || prefix == "PAY" || prefix == "PROD" ||
                prefix == "FOREIGN")
            {
                load = master ? "LoadMasterComparison" : "LoadOperationComparison";
                transfer = master ? "TransferMasters" : "TransferOperations";
            }
            // CreateInstance needs a public parameterless constructor on the chosen type.
            p.Service = Activator.CreateInstance(t);
            // Null for keys without a Kinds entry, which includes every FIN key plus INV.RECEIPT
            // and INV.ISSUE.
            p.Kind = KindFor(key);
            p.LoadMethod = load;
            p.TransferMethod = transfer;
        }

        /// <summary>
        /// The array order must match the target method's parameters. InvokeMember binds by
        /// argument count and types and throws MissingMethodException when nothing matches.
        /// </summary>
        internal object[] LoadArguments(ItemPlan p)
        {
            // For keys without a Kind, manual documents and inventory receipt and issue also take
            // both fiscal years; every other such key takes just the two profiles.
            if (p.Kind == null)
                return p.Definition.Key == "FIN.MANUALSANAD"
                    || p.Definition.Key == "INV.RECEIPT"
                    || p.Definition.Key == "INV.ISSUE"
                        ? new object[] { source, destination, sourceYear, destinationYear }
                        : new object[] { source, destination };
            // Master data needs the fiscal years only for payroll, production and foreign purchase.
            // Transactional documents always need them.
            bool yearRequired = p.Definition.Section == TransferSection.BaseInformation &&
                (p.Definition.Subsystem == TransferSubsystem.Payroll ||
                 p.Definition.Subsystem == TransferSubsystem.ProductionIndustrial ||
                 p.Definition.Subsystem == TransferSubsystem.ForeignPurchase);
            return p.Definition.Section == TransferSection.Operations || yearRequired
                ? new object[] { source, destination, p.Kind, sourceYear, destinationYear }
                : new object[] { source, destination, p.Kind };
        }
        /// <summary>
        /// Mirrors LoadArguments: the ids go after the Kind (or after the profiles), and companyId
        /// and companyGuid are appended. The ids are computed first, so a record without a GUID
        /// throws before any shape is chosen.
        /// </summary>
        internal object[] TransferArguments(ItemPlan p)
        {
            Guid[] ids = GetIds(p.Selected);
            if (p.Kind == null)
                return p.Definition.Key == "FIN.MANUALSANAD"
                    || p.Definition.Key == "INV.RECEIPT"
                    || p.Definition.Key == "INV.ISSUE"
                        ? new object[] { source, destination, ids, sourceYear,
                            destinationYear, companyId, companyGuid }
                        : new object[] { source, destination, ids, companyId, companyGuid };
            // Must stay in step with the same rule in LoadArguments, since load and transfer
            // methods of one service take matching year parameters.
            bool yearRequired = p.Definition.Section == TransferSection.BaseInformation &&
                (p.Definition.Subsystem == TransferSubsystem.Payroll ||
                 p.Definition.Subsystem == TransferSubsystem.ProductionIndustrial ||
                 p.Definition.Subsystem == TransferSubsystem.ForeignPurchase);
            return p.Definition.Section == TransferSection.Operations || yearRequired
                ? new object[] { source, destination, p.Kind, ids, sourceYear,
                    destinationYear, companyId, companyGuid }
                : new object[] { source, destination, p.Kind, ids, companyId, companyGuid };
        }

        /// <summary>
        /// Each record yields the first non-empty Guid found among the candidate names, in the
        /// listed priority order. A record with none aborts. Distinct sends a shared id only once.
        /// </summary>
        private static Guid[] GetIds(IEnumerable<object> records)
        {
            return records.Select(x => {
                foreach (string n in new[] { "OperationId", "GSanadId", "GReceiptStockId", "GOrderStockId", "GlobalId", "GAccId", "GSubDetailId", "GDetailId" })
                {
                    object v = Read(x, n); if (v is Guid && (Guid)v != Guid.Empty) return (Guid)v;
                }
                throw new InvalidOperationException("شناسه GUID در داده انتخاب‌شده وجود ندارد.");
            }).Distinct().ToArray();
        }
        /// <summary>
        /// A missing or non-enumerable property gives an empty sequence rather than an error.
        /// </summary>
        private static IEnumerable<object> ReadList(object result, string name)
        {
            var values = Read(result, name) as IEnumerable;
            return values == null ? Enumerable.Empty<object>() : values.Cast<object>();
        }
        /// <summary>
        /// Only a boxed true counts; a missing property or null reads as not selectable.
        /// </summary>
        private static bool IsSelectable(object record)
        {
            object value = Read(record, "CanSelectForTransfer");
            return value is bool && (bool)value;
        }
        /// <summary>
        /// Maps null or missing values to "", so callers can call Equals and IsNullOrWhiteSpace
        /// without a null check.
        /// </summary>
        private static string ReadString(object obj, string name)
        {
            object value = Read(obj, name);
            return value == null ? "" : value.ToString();
        }
        /// <summary>
        /// Looks up a public instance property by exact name. A null object or a missing property
        /// yields null, so every lookup above tolerates absent fields.
        /// </summary>
        private static object Read(object obj, string name)
        {
            if (obj == null) return null;
            PropertyInfo p = obj.GetType().GetProperty(name,
                BindingFlags.Instance | BindingFlags.Public);
            return p == null ? null : p.GetValue(obj, null);
        }
        /// <summary>
        /// Unwraps TargetInvocationException so callers see the exception the service itself threw.
        /// </summary>
        private static object Invoke(object service, string method, object[] args)
        {
            try
            {
                return service.GetType().InvokeMember(method,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                    null, service, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }
        private static object KindFor(string key)
        {
            string spec;
            // Keys without an entry give a null Kind. Example: TR.RC.MOVE maps to
            // "TreasuryOperationKind:ReceivedCheckMove", which splits into the enum type name and
            // the member name.
            if (!Kinds.TryGetValue(key, out spec)) return null;
            string[] parts = spec.Split(':');
            // Each spec has the form "EnumType:Member", and the enum is looked up in
            // GalleLio.Core. Passing true makes a missing type throw, and Enum.Parse throws for an
            // unknown member name, so a bad entry fails right away.
            Type enumType = Type.GetType("GalleLio.Core." + parts[0] +
                ", GalleLio.Core", true);
            // ignoreCase is false, so the member name must match the enum's spelling exactly.
            return Enum.Parse(enumType, parts[1], false);
        }

        /// <summary>
        /// Lookups ignore case. A key missing from this map gives a null Kind, which selects the
        /// no-kind argument shapes above.
        /// </summary>
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"TR.CASH","TreasuryMasterKind:Cash"},{"TR.ACCOUNT","TreasuryMasterKind:CurrentAccount"},
            {"TR.CHECKBOOK","TreasuryMasterKind:CheckBook"},{"TR.TANKHAH","TreasuryMasterKind:Tankhah"},
            {"TR.CARDREADER","TreasuryMasterKind:CardReader"},{"TR.RECEIPT","TreasuryOperationKind:Receipt"},
            {"TR.PAYMENT","TreasuryOperationKind:Payment"},{"TR.TANKHAHCOST","TreasuryOperationKind:TankhahCost"},
            {"TR.CARDSETTLEMENT","TreasuryOperationKind:CardReaderSettlement"},{"TR.PAIDCHECKPASS","TreasuryOperationKind:PaidCheckPass"},
            {"TR.PAIDCHECKCANCEL","TreasuryOperationKind:PaidCheckCancel"},{"TR.BANKTOCASH","TreasuryOperationKind:BankToCash"},
            {"TR.FUNDSTRANSFER","TreasuryOperationKind:FundsTransfer"},{"TR.RC.MOVE","TreasuryOperationKind:ReceivedCheckMove"},
            {"TR.RC.CASH","TreasuryOperationKind:ReceivedCheckCash"},{"TR.RC.TOBANK","TreasuryOperationKind:ReceivedCheckToBank"},
            {"TR.RC.PASS","TreasuryOperationKind:ReceivedCheckPass"},{"TR.RC.PROTESTBANK","TreasuryOperationKind:ReceivedCheckProtestBank"},
            {"TR.RC.RETURNSPENT","TreasuryOperationKind:ReceivedCheckReturnSpent"},{"TR.RC.PROTESTSPENT","TreasuryOperationKind:ReceivedCheckProtestSpent"},
            {"TR.RC.RETURNCUSTOMER","TreasuryOperationKind:ReceivedCheckReturnCustomer"},{"TR.RC.OPENING","TreasuryOperationKind:OpeningReceivedCheck"},
            {"INV.GROUP","InventoryMasterKind:KalaGroup"},{"INV.KALA","InventoryMasterKind:Kala"},
            {"INV.WAREHOUSE","InventoryMasterKind:Warehouse"},{"INV.TRANSFER","InventoryOperationKind:WarehouseTransfer"},
            {"INV.ADJUST","InventoryOperationKind:StockAdjustment"},{"INV.ASSEMBLYCUT","InventoryOperationKind:AssemblyCut"},
            {"SALE.SERVICE","SalesMasterKind:Service"},{"SALE.ELEMENT","SalesMasterKind:SaleElement"},
            {"SALE.BRANCH","SalesMasterKind:Branch"},{"SALE.FACTOR","SalesOperationKind:SaleFactor"},
            {"SALE.RETURN","SalesOperationKind:SaleReturn"},
            {"ASSET.KIND","FixedAssetMasterKind:ChattelsKind"},{"ASSET.DIVISION","FixedAssetMasterKind:AssetsDivision"},
            {"ASSET.CHATTELS","FixedAssetMasterKind:ChattelsInfo"},{"ASSET.RECEIPT","FixedAssetOperationKind:Receipt"},
            {"ASSET.EXIT","FixedAssetOperationKind:ExitFromOrganization"},{"ASSET.TRANSFER","FixedAssetOperationKind:Transfer"},
            {"ASSET.REVALUATION","FixedAssetOperationKind:Revaluation"},{"ASSET.BASICREPAIR","FixedAssetOperationKind:BasicRepair"},
            {"ASSET.SURPLUS.DECLARE","FixedAssetOperationKind:SurplusDeclare"},{"ASSET.SURPLUS","FixedAssetOperationKind:SurplusUse"},
            {"ASSET.SCRAP","FixedAssetOperationKind:Scrap"},{"ASSET.DEMOLITION","FixedAssetOperationKind:Demolition"},
            {"PAY.EMPLOYEE","PayrollMasterKind:Employee"},{"PAY.PARAM","PayrollMasterKind:Parameter"},
            {"PAY.FORMULA","PayrollMasterKind:Formula"},{"PAY.CODING","PayrollMasterKind:Coding"},
            {"PAY.ITEMS","PayrollMasterKind:PayrollItems"},{"PAY.FUNCTION","PayrollOperationKind:MonthlyFunction"},
            {"PAY.SALARY","PayrollOperationKind:SalaryCalculation"},{"PAY.EID","PayrollOperationKind:Eid"},
            {"PAY.SANAVAT","PayrollOperationKind:Sanavat"},{"PAY.PAYMENT","PayrollOperationKind:Payment"},
            {"PAY.ADVANCE","PayrollOperationKind:Advance"},{"PAY.LOAN","PayrollOperationKind:Loan"},
            {"PROD.WORKSTATION","ProductionMasterKind:WorkStation"},{"PROD.FORMULA","ProductionMasterKind:Formula"},
            {"PROD.QC","ProductionMasterKind:QualityControl"},{"PROD.LINE","ProductionMasterKind:ProductionLine"},
            {"PROD.ABSORPTION","ProductionMasterKind:AbsorptionRate"},{"PROD.ORDER","ProductionOperationKind:OrderPlanning"},
            {"PROD.PRODUCTION","ProductionOperationKind:Production"},{"PROD.AGGREGATE","ProductionOperationKind:AggregateProduction"},
            {"PROD.PINP","ProductionOperationKind:PinpProduct"},{"PROD.PRE","ProductionOperationKind:PreProduction"},
            {"FOREIGN.COST","ForeignPurchaseMasterKind:Cost"},{"FOREIGN.PAYMENTMETHOD","ForeignPurchaseMasterKind:PaymentMethod"},
            {"FOREIGN.TRANSPORT","ForeignPurchaseMasterKind:Transport"},{"FOREIGN.PROFORMA","ForeignPurchaseOperationKind:Proforma"},
            {"FOREIGN.ORDER","ForeignPurchaseOperationKind:Order"},{"FOREIGN.PAYMENT","ForeignPurchaseOperationKind:Payment"}
        };
    }
}
