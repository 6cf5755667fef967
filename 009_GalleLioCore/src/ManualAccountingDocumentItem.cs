/*
 * One manual accounting document with its totals, row count and transfer status; it exposes
 * whether it can be selected, a status label and a single amount for display.
 */
using System;

namespace GalleLio.Core
{
    public sealed class ManualAccountingDocumentItem
    {
        public Guid GSanadId { get; set; }
        public string SanadNo { get; set; }
        public long SanadMosalsal { get; set; }
        public string SanadDate { get; set; }
        public string SanadDesc { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public int RowCount { get; set; }
        public ManualDocumentComparisonStatus ComparisonStatus { get; set; }

        public bool CanSelectForTransfer
        {
            // Only ReadyToTransfer allows selection; every other status blocks it.
            get { return ComparisonStatus == ManualDocumentComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            get
            {
                switch (ComparisonStatus)
                {
                    case ManualDocumentComparisonStatus.ExistsInDestination: return "قبلاً منتقل شده";
                    default: return "قابل انتقال";
                }
            }
        }

        public decimal DisplayAmount
        {
            // Picks the larger side, and Debit on a tie; Debit 0 with Credit 500 gives 500.
            get { return Debit >= Credit ? Debit : Credit; }
        }
    }
}
