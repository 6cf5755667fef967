/*
 * Results of a check run before any transfer: the version detected on each database, an inventory
 * of catalog tables with their presence and row counts on each side, and blocking and warning
 * messages. Whether the report allows a transfer depends on the blocking messages alone.
 */
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class DatabaseVersionInfo
    {
        public bool Detected { get; set; }
        public string Value { get; set; }
        public string SourceDescription { get; set; }

        public string DisplayText
        {
            get
            {
                // An undetected version shows the fixed label even if Value is set.
                if (!Detected)
                    return "قابل تشخیص نبود";

                if (string.IsNullOrWhiteSpace(SourceDescription))
                    return Value ?? string.Empty;

                // Value "12.3" with SourceDescription "x" gives "12.3  [x]", with two spaces
                // before the bracket; a null Value becomes empty.
                return (Value ?? string.Empty) + "  [" + SourceDescription + "]";
            }
        }
    }

    public sealed class TableInventoryItem
    {
        public TransferTableDefinition Definition { get; set; }
        public bool SourceExists { get; set; }
        public bool DestinationExists { get; set; }
        public long SourceRows { get; set; }
        public long DestinationRows { get; set; }
        public InventoryItemStatus Status { get; set; }

        public string StatusText
        {
            get
            {
                // Any unlisted status maps to the default "unknown" label.
                switch (Status)
                {
                    case InventoryItemStatus.Ready: return "آماده";
                    case InventoryItemStatus.OptionalMissing: return "اختیاری / موجود نیست";
                    case InventoryItemStatus.MissingInSource: return "در مبدأ موجود نیست";
                    case InventoryItemStatus.MissingInDestination: return "در مقصد موجود نیست";
                    case InventoryItemStatus.MissingInBoth: return "در هر دو موجود نیست";
                    default: return "نامشخص";
                }
            }
        }
    }

    public sealed class PreflightReport
    {
        /// <summary>
        /// Only the lists are created; SourceVersion and DestinationVersion stay null until
        /// assigned.
        /// </summary>
        public PreflightReport()
        {
            Items = new List<TableInventoryItem>();
            BlockingMessages = new List<string>();
            WarningMessages = new List<string>();
        }

        public DatabaseVersionInfo SourceVersion { get; set; }
        public DatabaseVersionInfo DestinationVersion { get; set; }
        public bool VersionMismatch { get; set; }
        public bool VersionComparisonAvailable { get; set; }
        public List<TableInventoryItem> Items { get; private set; }
        public List<string> BlockingMessages { get; private set; }
        public List<string> WarningMessages { get; private set; }

        public bool IsSafeForFutureTransfer
        {
            // Warnings and VersionMismatch do not change this value unless a blocking message is
            // also added.
            get { return BlockingMessages.Count == 0; }
        }
    }
}
