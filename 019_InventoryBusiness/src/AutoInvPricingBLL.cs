/*
 * Prices inventory operations over a date range and then posts accounting vouchers for the cost of
 * goods over the same range. CalculateInvPricing_New drives the run on one connection. It prices
 * each operation date through CalculateCostDAL, removes vouchers an earlier run recorded
 * (DeleteSanad) and applies temporary pricing results. It then uses SpilitSanadDate to cut the
 * range into monthly, yearly or per-date vouchers. For each voucher date it gathers debit and
 * credit lines from operation rows, inter-store transfers (GetInvTransferArticle), contractor
 * goods, production and product completion, labels them with GetMonthName, balances rounding with
 * RoundSanad and inserts the voucher. Distinct pricing errors are returned, and any exception is
 * rethrown with the last operation's details or a posting-failure message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ArgessAccData;
using ArgessAccModel;
using JalnovoAccData;
using JalnovoAccModel;
using BuyAndSale.Entity;
using DORSANEX.CommonLibrary;
using Dorsanex.Data;
using Inventory.Data;
using Inventory.Entity;

namespace Inventory.Business 
{
    /// <summary>
    /// DataObject marks the class for design-time data-source tools such as ObjectDataSource, which
    /// list it as a data object.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class AutoInvPricingBLL
    {
        /// <summary>
        /// The class declares no fields, so instances carry no state between calls and one can be
        /// created for each call.
        /// </summary>
        public AutoInvPricingBLL()
        {

        }
        /// <summary>
        /// Recomputes unit prices through SanadKalaData without a connection or transaction of its
        /// own. Null is passed for both, and DatabaseName defaults to an empty string, so
        /// SanadKalaData chooses how to connect.
        /// </summary>
        public void UpdateUnitPrice(string DatabaseName = "")
        {
            SanadKalaData.UpdateUnitPrice(null, null, DatabaseName);
        }

        /// <summary>
        /// Returns the voucher lines that CalculateCostDAL builds for goods tied to contractors
        /// between FromDate and ToDate, and passes MonthName along. The caller appends each
        /// returned line to the voucher unchanged.
        /// </summary>
        private List<SanadradModel> GetKalaFromPymankarArticle(string FromDate, string ToDate, string MonthName, SqlConnection SqlCon, SqlTransaction SqlTran, string DatabaseName)
        {
            List<SanadradModel> lst = CalculateCostDAL.GetKalaFromPymankar(FromDate, ToDate, MonthName, SqlCon, SqlTran, DatabaseName);
            return lst;
        }

        /// <summary>
        /// Turns each row of the transfer-price result into up to three voucher lines. The first is
        /// a debit of VaredePrice and the second a credit of SaderePrice, both on the row's GAccID
        /// with its GTafzilID, GTafzilID5 and GTafzilID6. The third is a credit of CostPrice on the
        /// row's GDebitAccID with the GDebitSubDetailID columns. A zero or negative amount produces
        /// no line, so VaredePrice 500, SaderePrice 0 and CostPrice 200 yield a debit of 500 and a
        /// credit of 200. A null DataSet, or one with no tables, returns an empty list.
        /// </summary>
        private List<SanadradModel> GetInvTransferArticle(string FromDate, string ToDate, string MonthName, SqlConnection SqlCon, SqlTransaction SqlTran, string DatabaseName)
        {
            // DebitPrice, CreditPrice and Price hold the amounts of the current row and are
            // reassigned at the start of each row.
            decimal DebitPrice = 0, CreditPrice = 0, Price;
            bool isVP = true;
            List<SanadradModel> lstSanadrad = new List<SanadradModel>();
            DataSet res = CalculateCostDAL.GetTransferPrice(FromDate, ToDate, SqlCon, SqlTran, DatabaseName);
            if (res != null && res.Tables.Count > 0)
            {
                // Only the first table of the DataSet is read. Any further tables are ignored.
                DataTable tbl = res.Tables[0];
                foreach (DataRow dr in tbl.Rows)
                {
                    // decimal.Parse runs on the column's string form in the current culture. A
                    // DBNull becomes an empty string, and that or a non-numeric value throws
                    // FormatException. Because this runs during voucher building, the caller's
                    // catch reports it as a posting failure.
                    DebitPrice = decimal.Parse(dr["VaredePrice"].ToString());
                    CreditPrice = decimal.Parse(dr["SaderePrice"].ToString());
                    Price = decimal.Parse(dr["CostPrice"].ToString());
                    if (DebitPrice > 0)
                    {
                        SanadradModel modelArt = new SanadradModel();
                        // new Guid(string) needs each id column to hold a parseable GUID. A DBNull
                        // column turns into an empty string and also throws.
                        modelArt.GAccID = new Guid(dr["GAccID"].ToString());
                        modelArt.GSerialID = Guid.Empty;
                        modelArt.GSubDetailID = new Guid(dr["GTafzilID"].ToString());
                        modelArt.GSubDetailID5 = new Guid(dr["GTafzilID5"].ToString());
                        modelArt.GSubDetailID6 = new Guid(dr["GTafzilID6"].ToString());
                        modelArt.Credit = 0;
                        modelArt.Debit = DebitPrice;
                        modelArt.CurrencyPrice = 0;
                        modelArt.CurrencyRate = 0;
                        modelArt.GCurrencyTypeID = Guid.Empty;
                        modelArt.CurrencyTypeName = "";
                        // All lines built in this method share one description, the fixed text
                        // plus MonthName. The three lines of a transfer row therefore differ only
                        // in account and side.
                        modelArt.Description = "قیمت تمام شده انتقال بین انبار " + MonthName;
                        modelArt.PriceType = 0;
                        modelArt.GSanadID = Guid.Empty;
                        lstSanadrad.Add(modelArt);
                    }
                    // The debit and credit checks are independent, so one row can give both a
                    // debit and a credit on the same account.
                    if (CreditPrice > 0)
                    {
                        SanadradModel modelArt = new SanadradModel();
                        modelArt.GAccID = new Guid(dr["GAccID"].ToString());
                        modelArt.GSerialID = Guid.Empty;
                        modelArt.GSubDetailID = new Guid(dr["GTafzilID"].ToString());
                        modelArt.GSubDetailID5 = new Guid(dr["GTafzilID5"].ToString());
                        modelArt.GSubDetailID6 = new Guid(dr["GTafzilID6"].ToString());
                        modelArt.Credit = CreditPrice;
                        modelArt.Debit = 0;
                        modelArt.CurrencyPrice = 0;
                        modelArt.CurrencyRate = 0;
                        modelArt.GCurrencyTypeID = Guid.Empty;
                        modelArt.CurrencyTypeName = "";
                        modelArt.Description = "قیمت تمام شده انتقال بین انبار " + MonthName;
                        modelArt.PriceType = 0;
                        modelArt.GSanadID = Guid.Empty;
                        lstSanadrad.Add(modelArt);
                    }
                    // This line takes its account and sub-details from the GDebit* columns, not
                    // from the row's GAccID. It is a credit even though those columns carry Debit
                    // in their names.
                    if (Price > 0)
                    {
                        SanadradModel modelArt = new SanadradModel();
                        modelArt.GAccID = new Guid(dr["GDebitAccID"].ToString());
                        modelArt.GSerialID = Guid.Empty;
                        modelArt.GSubDetailID = new Guid(dr["GDebitSubDetailID"].ToString());
                        modelArt.GSubDetailID5 = new Guid(dr["GDebitSubDetailID5"].ToString());
                        modelArt.GSubDetailID6 = new Guid(dr["GDebitSubDetailID6"].ToString());
                        modelArt.Credit = Price;
                        modelArt.Debit = 0;
                        modelArt.CurrencyPrice = 0;
                        modelArt.CurrencyRate = 0;
                        modelArt.GCurrencyTypeID = Guid.Empty;
                        modelArt.CurrencyTypeName = "";
                        modelArt.Description = "قیمت تمام شده انتقال بین انبار " + MonthName;
                        modelArt.PriceType = 0;
                        modelArt.GSanadID = Guid.Empty;
                        lstSanadrad.Add(modelArt);
                    }
                }
            }
            // The list is empty when the query returned no table or when no row had a positive
            // amount.
            return lstSanadrad;
        }

        /// <summary>
        /// Returns a new SanadradModel without setting any of its fields. The caller adds it to the
        /// voucher only when its GAccID differs from Guid.Empty.
        /// </summary>
        private SanadradModel GetKalaAssemblyArticle(int year, string FromDate, string ToDate, string MonthName, SqlConnection SqlCon, SqlTransaction SqlTran, string DatabaseName)
        {
            SanadradModel Article = new SanadradModel();
            return Article;
        }

        /// <summary>
        /// Builds the label appended to every line description and to the voucher description. For
        /// SanadType 0 the month comes from characters 5–6 of a date such as 1402/05/31, giving 5.
        /// The label is then that Persian month's name, the word for month, a space and the
        /// four-digit year. SanadType 2 gives the word for year and the four-digit year. Any other
        /// type returns the date string unchanged.
        /// </summary>
        internal string GetMonthName(string item, byte SanadType)
        {
            if (SanadType == 0)
            {
                // int.Parse throws if item is shorter than seven characters or characters 5–6 are
                // not digits, so item must be in yyyy/MM/dd form.
                int Month = int.Parse(item.Substring(5, 2));
                //جعل نام ماه سند
                string MonthName = "";
                // A month outside 1–12 matches no case, and MonthName is returned as it was
                // initialized, with no year added.
                switch (Month)
                {
                    case 1:
                        MonthName = "فروردین ماه " + item.Substring(0, 4);
                        break;
                    case 2:
                        MonthName = "اردیبهشت ماه " + item.Substring(0, 4);
                        break;
                    case 3:
                        MonthName = "خرداد ماه " + item.Substring(0, 4);
                        break;
                    case 4:
                        MonthName = "تیر ماه " + item.Substring(0, 4);
                        break;
                    case 5:
                        MonthName = "مرداد ماه " + item.Substring(0, 4);
                        break;
                    case 6:
                        MonthName = "شهریور ماه " + item.Substring(0, 4);
                        break;
                    case 7:
                        MonthName = "مهر ماه " + item.Substring(0, 4);
                        break;
                    case 8:
                        MonthName = "آبان ماه " + item.Substring(0, 4);
                        break;
                    case 9:
                        MonthName = "آذر ماه " + item.Substring(0, 4);
                        break;
                    case 10:
                        MonthName = "دی ماه " + item.Substring(0, 4);
                        break;
                    case 11:
                        MonthName = "بهمن ماه " + item.Substring(0, 4);
                        break;
                    case 12:
                        MonthName = "اسفند ماه " + item.Substring(0, 4);
                        break;
                }
                // Only the monthly branch parses characters 5–6. The yearly branch reads just the
                // first four characters, and other types read nothing.
                return MonthName;
            }
            else if (SanadType == 2)
                return "سال " + item.Substring(0, 4);
            else
                return item;
        }

        /// <summary>
        /// Lists the voucher end dates that divide fromDate..toDate according to SanadType. Type 0
        /// gives one month-end date per month. Type 2 gives the year-end date YearDate, but only
        /// when toDate equals it. Any other type asks CalculateCostDAL.SelectOperDateList for the
        /// individual operation dates. FromSilent restricts type 0 to the one month whose end
        /// equals toDate; the pricing method passes false, so every month is returned. SqlCon,
        /// SqlTran and DatabaseName are used only by the DAL branch.
        /// </summary>
        internal List<string> SpilitSanadDate(string fromDate, string toDate, int year, string YearDate, byte SanadType, bool FromSilent, SqlConnection SqlCon = null, SqlTransaction SqlTran = null, string DatabaseName = "")
        {
            if (SanadType == 0)
            {
                List<string> lst = new List<string>();
                // Dates become yyyyMM integers by keeping the first seven characters and dropping
                // the slash. 1402/03/15 becomes 140203 and 1402/05/31 becomes 140205, so the loop
                // visits 140203, 140204 and 140205.
                int FDate = int.Parse(fromDate.Substring(0, 7).Replace("/", ""));
                int TDate = int.Parse(toDate.Substring(0, 7).Replace("/", ""));
                for (int i = FDate; i <= TDate; i++)
                {
                    string LastDateMonth = "/31";
                    int month = int.Parse(i.ToString().Substring(4, 2));
                    // Counting by integers also passes values that are not months when the range
                    // crosses a year. From 140211 to 140302 the loop visits 140213 through 140299
                    // and 140300, and this check skips them, leaving 140211, 140212, 140301 and
                    // 140302.
                    if (month == 0 || month > 12) continue;
                    // Month lengths follow the Persian solar calendar. Months 1–6 end on day 31,
                    // months 7–11 on day 30, and month 12 takes its last day from YearDate.
                    if (month > 6) LastDateMonth = "/30";
                    // YearDate.Substring(7, 3) takes the slash and the day of the year-end date,
                    // so a YearDate of 1402/12/29 gives /29. YearDate must therefore have at least
                    // ten characters.
                    if (month == 12) LastDateMonth = YearDate.Substring(7, 3);
                    string MonthDate = i.ToString().Substring(0, 4) + "/" + i.ToString().Substring(4, 2) + LastDateMonth;
                    // In silent mode toDate must match the built string exactly, including zero
                    // padding, or nothing is returned. With FromSilent false, every valid month is
                    // kept.
                    if (toDate == MonthDate || !FromSilent)
                        lst.Add(MonthDate);
                }
                return lst;

            }
            else if (SanadType == 2)
            {
                List<string> lst = new List<string>();
                // A yearly voucher is produced only when the range ends exactly on YearDate.
                // Otherwise the list is empty, and the caller builds no voucher.
                if (toDate == YearDate)
                    lst.Add(YearDate);
                return lst;
            }
            else
                return CalculateCostDAL.SelectOperDateList(fromDate, toDate, year, SqlCon, SqlTran, DatabaseName);
        }

        /// <summary>
        /// Removes what an earlier run posted for the range. Every year-month record with type code
        /// 1 in the range is deleted together with its voucher, and GuCode is passed to
        /// SanadData.Delete. CalculateInvPricing_New records its vouchers with that same type code,
        /// so repricing a range replaces its vouchers instead of adding a second set. When
        /// DeleteOldPricing is true, the stored pricing for the range is also cleared, with
        /// OrderSadere passed through.
        /// </summary>
        public void DeleteSanad(bool DeleteOldPricing, int year, string FromDate, string ToDate, bool OrderSadere, Guid GuCode, SqlConnection SqlCon = null, SqlTransaction SqlTran = null, string DatabaseName = "")
        {
            // All matching records are loaded first and then removed one at a time, so an empty
            // list deletes no voucher.
            List<YearMonthSanadModel> lst = CalculateCostDAL.SelectYearMonthSanadByDate(year, FromDate, ToDate, 1, SqlCon, SqlTran, DatabaseName);
            foreach (YearMonthSanadModel item in lst)
            {
                // Each tracking record is deleted before the voucher it points to. Both calls use
                // the caller's connection and transaction.
                CalculateCostDAL.DeleteYearMonthSanad(item, SqlCon, SqlTran, DatabaseName);
                SanadData.Delete(item.GSanadID, GuCode, SqlCon, SqlTran, DatabaseName);
            }
            if (DeleteOldPricing)
                SanadKalaData.DeletePricing(year, FromDate, ToDate, OrderSadere, SqlCon, SqlTran, DatabaseName);

        }

        /// <summary>
        /// Rounds every line of the voucher to whole amounts and takes a rounding gap below 1000 out of
        /// the first net-amount debit line that can carry it.
        /// </summary>
        internal static void RoundSanad(SanadModel modelSanad, SaleGlobalValue GV)
        {
            // Math.Round on a decimal uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            // Each line is rounded in place before it is added to the totals, so the totals
            // describe the rounded voucher.
            decimal sumCred = 0;
            decimal sumDeb = 0;
            foreach (SanadradModel i in modelSanad.lstSanadrad)
            {
                i.Credit = Math.Round(i.Credit);
                i.Debit = Math.Round(i.Debit);

                sumCred += i.Credit;
                sumDeb += i.Debit;
            }
            // The difference is positive when debits exceed credits. For example, a debit of
            // 1500.6 on the net-amount account and credits of 700.2 and 800.3 round to 1501, 700
            // and 800, a difference of 1.
            decimal sumDifference = sumDeb - sumCred;
            // A gap of 1000 or more is left alone, and no line changes beyond the rounding above.
            if (Math.Abs(sumDifference) < 1000)
            {
                foreach (SanadradModel i in modelSanad.lstSanadrad)
                {
                    // Only lines on GV.GMNetAmountAccCodeID can take the gap, and the first one
                    // whose debit is larger than the gap takes all of it. In the example, 1501
                    // becomes 1500. When credits are larger the gap is negative, so subtracting it
                    // raises the debit: a gap of -2 turns 300 into 302. In that case even a line
                    // with a zero debit qualifies. If no line qualifies, the voucher keeps its
                    // gap.
                    if (i.GAccID == GV.GMNetAmountAccCodeID && i.Debit > sumDifference)
                    {
                        i.Debit = i.Debit - sumDifference;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Prices every inventory operation from fromDate to toDate and then posts cost vouchers
        /// for the range, all on one connection from DorsanexConnectionManager that is closed in
        /// finally. Pricing walks every operation date twice and each date's operation list INDEX
        /// times. It calls the CalculateCostDAL routine chosen by OperKind, OperKindCode and Filo.
        /// It then deletes earlier vouchers and applies temporary results. For each date from
        /// SpilitSanadDate it builds one voucher whose lines come from operation rows, transfers,
        /// contractor goods, production and product completion. The distinct pricing errors are
        /// returned.
        /// </summary>
        public List<ErrorEntity> CalculateInvPricing_New(bool DeleteOldPricing, string fromDate, string toDate, int FinancialYear, string YearDate, Guid GuCode, SaleGlobalValue GV, int BTKindCode, byte SanadType, bool OrderSadere, bool SimplePricing,
            bool SefRad, int INDEX, bool OrderOK, string DatabaseName = "")
        {
            // SqlTran is never assigned, so null is passed as the transaction to every DAL call
            // and to CloseConnection.
            SqlTransaction SqlTran = null;
            // This one connection is handed to every DAL call in the method, including the helper
            // methods of this class.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            // lstEror collects errors across both passes and all dates. It is the method's return
            // value.
            List<ErrorEntity> lstEror = new List<ErrorEntity>();
            // These locals are declared outside the try so the catch block can report the date,
            // goods, store, operation and order numbers of the last operation read when a failure
            // happened.
            Guid GKalaID = new Guid();
            Guid GSanadKalaID = new Guid();
            Guid GInvID = new Guid();
            Guid GOperID = new Guid();
            int OperKindCode = 0;
            int OperKind = 0;
            int Filo = 0;
            string OperNo = "";
            string SefareshNo = "";
            string RadyabiNo = "";
            string Desc = "";
            string KalaNo = "";
            string KalaName = "";
            string InvName = "";
            string OperKindName = "";
            // IsPricing switches the catch message. It is false while operations are being priced
            // and becomes true once voucher building starts. It is also set to false at the start
            // of each pricing date.
            bool IsPricing = false;
            decimal Quantity, KRemain;
            string Descript;
            // SDate keeps the starting date so it can be written back into fromDate before
            // deleting vouchers and splitting dates.
            string SDate = fromDate;
            try
            {
                // The whole pricing pass over all dates runs twice. Mrk is not read inside, so the
                // second pass prices every operation again after the first pass has run.
                for (int Mrk = 0; Mrk <= 1; Mrk++)
                {
                    //جمع کل تاریخ ها
                    List<string> lstDates = CalculateCostDAL.SelectOperDateList(fromDate, toDate, FinancialYear, SqlCon, SqlTran, DatabaseName);
                    // Pricing dates come from SelectOperDateList, not from SpilitSanadDate, so
                    // pricing goes date by date whatever SanadType is.
                    foreach (string item in lstDates)
                    {
                        IsPricing = false;
                        //جمع عملیات های یک تاریخ
                        List<SanadKalaPricingEntity> lstOperation = CalculateCostDAL.SelectOperationByDate(item, FinancialYear, OrderSadere, SefRad, SqlCon, SqlTran, DatabaseName);
                        // A date with no operations skips the do-while, which would otherwise run
                        // at least once.
                        if (lstOperation.Count > 0)
                        {
                            int i = 0;
                            // The operation list of a date is walked INDEX times without being
                            // reloaded. i counts the passes and the loop ends when it equals
                            // INDEX, so INDEX 1 gives one pass and INDEX 3 gives three.
                            do
                            {
                                foreach (SanadKalaPricingEntity model in lstOperation)
                                {
                                    // Each operation gets a fresh ErrorEntity. Branches that do
                                    // not store their call's result leave this object in Err. An
                                    // error is recorded only when Err ends up with a non-empty
                                    // ECode.
                                    ErrorEntity Err = new ErrorEntity();
                                    // Copying the operation's fields into the method-level
                                    // variables keeps the catch report in step with the operation
                                    // being priced.
                                    GKalaID = model.GKalaID;
                                    GSanadKalaID = model.GSanadKalaID;
                                    GInvID = model.GInvID;
                                    GOperID = model.GOperID;
                                    OperKindCode = model.OperKindCode;
                                    OperKind = model.OperKind;
                                    Filo = model.Filo;
                                    OperNo = model.OperNo;
                                    SefareshNo = model.SefareshNo;
                                    RadyabiNo = model.RadyabiNo;
                                    // Desc holds the operation date string, not a description. It
                                    // is passed to the DAL, and for kinds 150 and 151 its
                                    // characters 5–6 give the month number.
                                    Desc = item;
                                    KalaNo = model.KalaNo;
                                    KalaName = model.KalaName;
                                    InvName = model.InvName;
                                    OperKindName = model.OperKindName;
                                    Quantity = model.Quantity;
                                    Descript = model.Descript;
                                    KRemain = model.KRemain;

                                    // Kind 135 with Filo 10 or more is not priced at all, because
                                    // the inner if has no else and the general call at the bottom
                                    // is never reached. Otherwise the store passed is the one
                                    // SelectSInv returns for the operation, not model.GInvID.
                                    if (OperKind == 135)
                                    {
                                        if (Filo < 10)
                                        {
                                            Guid GInvIDS = CalculateCostDAL.SelectSInv(GOperID, SqlCon, SqlTran, DatabaseName);
                                            Err = CalculateCostDAL.UpdateUnitPrice(GSanadKalaID, GKalaID, GInvIDS, FinancialYear, Desc, GOperID, OperKind, Filo, OperKindCode, SimplePricing, SefRad, SefareshNo, RadyabiNo, Quantity, Descript, KRemain, SqlCon, SqlTran, DatabaseName);
                                        }
                                    }
                                    else if (OperKind == 140)
                                    {
                                        // Filo must also be below 10. When either test fails,
                                        // nothing is priced for this operation, since kind 140
                                        // never reaches the general call.
                                        if (Filo < 10 && OperKindCode < 10) //10=برگشت ایجاد ناشی از برگشت حواله باشد
                                            Err = CalculateCostDAL.UpdateUnitPrice_KalaAssembly(GOperID, SimplePricing, SefRad, Desc, FinancialYear, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else if (OperKind == 141)
                                    {
                                        // Kind 141 uses the same filter as kind 140 but is priced
                                        // by UpdateUnitPrice_Montaj.
                                        if (Filo < 10 && OperKindCode < 10) //10=برگشت ایجاد ناشی از برگشت حواله باشد
                                            Err = CalculateCostDAL.UpdateUnitPrice_Montaj(GOperID, SimplePricing, SefRad, Desc, FinancialYear, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else if (OperKind == 147) //کالای امانی
                                    {
                                        // As with kind 135, the store comes from a lookup, here
                                        // SelectBSInv with the goods id as well. An empty string
                                        // replaces model.Descript.
                                        if (Filo < 10)
                                        {
                                            Guid GInvIDBs = CalculateCostDAL.SelectBSInv(GOperID, GKalaID, SqlCon, SqlTran, DatabaseName);
                                            Err = CalculateCostDAL.UpdateUnitPrice(GSanadKalaID, GKalaID, GInvIDBs, FinancialYear, Desc, GOperID, OperKind, Filo, OperKindCode, SimplePricing, SefRad, SefareshNo, RadyabiNo, Quantity, "", KRemain, SqlCon, SqlTran, DatabaseName);
                                        }
                                    }

                                    else if (OperKind == 148)
                                    {
                                        //بر گرداندن مواد مورد نیاز استفاده شده
                                        if (Filo < 10 && OperKindCode == 1)
                                            CalculateCostDAL.UpdateUnitPrice_BoroonSepari(GOperID, FinancialYear, Desc, SimplePricing, SefRad, GuCode, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else if (OperKind == 150) //حواله تولید
                                    {
                                        //مواد مورد نیاز
                                        if (Filo < 10 && OperKindCode == 1)
                                            CalculateCostDAL.UpdateUnitPrice_Production(GOperID, GKalaID, GInvID, FinancialYear, int.Parse(Desc.Substring(5, 2)), SimplePricing, SefRad, GuCode, Desc, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else if (OperKind == 151) //حواله تکمیل محصول
                                    {
                                        // Kinds 148 and 150 are priced only when Filo is below 10,
                                        // but kind 151 is priced only when Filo is above 10, so
                                        // Filo 10 prices none of them. None of these three calls
                                        // stores a result in Err. The month argument is read from
                                        // the date, so 1402/05/31 gives 5.
                                        if (Filo > 10 && OperKindCode == 1)
                                            CalculateCostDAL.UpdateUnitPrice_PinpProduct(GOperID, GKalaID, GInvID, FinancialYear, int.Parse(Desc.Substring(5, 2)), SimplePricing, SefRad, Desc, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else if (OperKind == 133 && OperKindCode == 10) //رسید حساب
                                    {
                                        // Only kind 133 with code 10 reaches this call. Kind 133
                                        // with any other code falls through to the general
                                        // UpdateUnitPrice call below. This routine takes no date,
                                        // Filo or order numbers.
                                        Err = CalculateCostDAL.UpdateUnitPrice_Reciept_Enteghal(GSanadKalaID, GOperID, GKalaID, GInvID, FinancialYear, SimplePricing, Quantity, KRemain, SqlCon, SqlTran, DatabaseName);
                                    }
                                    else
                                    {
                                        // Every OperKind not named above is priced here with the
                                        // operation's own store GInvID.
                                        Err = CalculateCostDAL.UpdateUnitPrice(GSanadKalaID, GKalaID, GInvID, FinancialYear, Desc, GOperID, OperKind, Filo, OperKindCode, SimplePricing, SefRad, SefareshNo, RadyabiNo, Quantity, Descript, KRemain, SqlCon, SqlTran, DatabaseName);
                                    }

                                    //اگر خطا داشت
                                    if (!string.IsNullOrEmpty(Err.ECode))
                                    {
                                        // Errors are kept unique by the pair ECode and ECode1. The
                                        // same problem met on several operations, on each INDEX
                                        // pass or on both outer passes is listed once, and the
                                        // first one reported is kept.
                                        bool isX = false;
                                        foreach (var x in lstEror)
                                        {
                                            if (Err.ECode == x.ECode && Err.ECode1 == x.ECode1)
                                            {
                                                isX = true;
                                                break;
                                            }
                                        }
                                        if (!isX)
                                            lstEror.Add(Err);
                                    }
                                }
                                i++;
                            } while (i != INDEX);
                        }
                    }
                }
                // From here on the full range is used for voucher work. Old vouchers are removed
                // first, so the vouchers built below do not sit next to those of an earlier run
                // over the same dates.
                fromDate = SDate;
                //-----------------------------------------------------------حذف اسناد به صورت رنج تاریخ----------------------------------------
                DeleteSanad(DeleteOldPricing, FinancialYear, fromDate, toDate, OrderSadere, GuCode, SqlCon, SqlTran, DatabaseName);
                //-----------------------------------------------------------حذف اسناد به صورت رنج تاریخ----------------------------------------

                CalculateCostDAL.UpdateSanadKalaFromTemp(SqlCon, SqlTran, DatabaseName);
                // Applies the temporary results to operations, after the goods lines above. Both
                // updates run before any voucher query below reads prices.
                CalculateCostDAL.UpdateOperationsFromTemp(SqlCon, SqlTran, DatabaseName);

                // SanadKalaFix10R runs once for the year up to toDate, after the temporary results
                // have been applied.
                CalculateCostDAL.SanadKalaFix10R(FinancialYear, toDate, SqlCon, SqlTran, DatabaseName);
                // From this point an exception is reported with the fixed posting-failure text
                // instead of operation details, because pricing has already finished.
                IsPricing = true;
                List<SanadradModel> lstSanadradMain = new List<SanadradModel>();
                // FromSilent is false, so every month in the range gets its own voucher. With
                // SanadType 2, a voucher is built only if toDate is the year-end date.
                List<string> lstDatesMain = SpilitSanadDate(fromDate, toDate, FinancialYear, YearDate, SanadType, false, SqlCon, SqlTran, DatabaseName);
                foreach (string item in lstDatesMain)
                {
                    // item is the voucher's end date, and FromDate is widened to the start of its
                    // month or year. For 1402/05/31, monthly vouchers get 1402/05/01 and yearly
                    // vouchers get 1402/01/01. Other types keep a single day as both ends.
                    string ToDate = item;
                    string FromDate = item;
                    if (SanadType == 0)
                        FromDate = ToDate.Substring(0, 8) + "01";
                    else if (SanadType == 2)
                        FromDate = ToDate.Substring(0, 5) + "01/01";
                    // The voucher's operations come back as a DataSet whose first table drives the
                    // per-kind lines below. ds.Tables[0] is read without a null or count check.
                    DataSet ds = CalculateCostDAL.SelectOperationForSanad(FromDate, ToDate, OrderSadere, SqlCon, SqlTran, DatabaseName);
                    // The same MonthName is appended to every line description and to the voucher
                    // description.
                    string MonthName = GetMonthName(item, SanadType);
                    OrderStockToSanadradBLL ostsrBLL = new OrderStockToSanadradBLL();
                    // One voucher is built per date. It starts with SanadID 0, an empty GSanadID
                    // and "0" for number, status and operation number. SanadData.Insert later
                    // returns the GSanadID that replaces the empty one.
                    SanadModel modelSanad = new SanadModel();
                    modelSanad.SanadID = 0;
                    modelSanad.GSanadID = new Guid();
                    modelSanad.Count = 1;
                    modelSanad.CreatedBy = GuCode;
                    // CreatedDate is the current time as converted by AHelper.ToShamsi, taken when
                    // this voucher object is built.
                    modelSanad.CreatedDate = AHelper.ToShamsi(DateTime.Now);
                    modelSanad.LastUpdatedDate = "";
                    modelSanad.OkDate = "";
                    modelSanad.FinancialYear = FinancialYear;
                    modelSanad.GOperID = Guid.Empty;
                    // Every voucher built here carries OperKind 155 and an empty GOperID, because
                    // it gathers lines from many operations.
                    modelSanad.OperKind = 155;
                    modelSanad.SanadNo = "0";
                    modelSanad.Status = "0";
                    modelSanad.OperNo = "0";
                    // SanadDate is the end date item, not FromDate.
                    modelSanad.SanadDate = item;
                    modelSanad.SanadDesc = "قیمت تمام شده انبار، " + MonthName;
                    // The store list is reloaded for every voucher date, with new Guid() as its
                    // argument, and searched linearly for each row below.
                    List<InvModel> InvLst = InvDAL.SelectAll(new Guid(), SqlCon, SqlTran, DatabaseName);
                    // modelInv is shared by all rows of this voucher. Each lookup replaces it only
                    // on a match, so a row whose GInvID is not in InvLst uses the previous row's
                    // store. Before any match it is an empty InvModel.
                    InvModel modelInv = new InvModel();
                    DataTable dt = ds.Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        // OperKind and OperKindCode are parsed from their string form at each
                        // test. Rows whose kinds are not handled below add no lines.
                        if (int.Parse(dr["OperKind"].ToString()) == 133)
                        {
                            // A sales-return receipt debits the store's inventory account and
                            // credits the net-amount account, both for the operation's summed
                            // price. Nothing is posted when that sum is 0 or less.
                            if (int.Parse(dr["OperKindCode"].ToString()) == 6)// رسید (برگشت از فروش)
                            {
                                foreach (InvModel item2 in InvLst)
                                {
                                    if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                    {
                                        modelInv = item2;
                                        break;
                                    }
                                }

                                // This GetSumPrice call takes no flag argument, unlike the kind
                                // 134 calls that pass false or true.
                                decimal Price = CalculateCostDAL.GetSumPrice(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, SqlCon, SqlTran, DatabaseName);
                                if (Price > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = 0;
                                    Article.Debit = Price;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده رسید برگشت از فروش " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);

                                    Article = new SanadradModel();
                                    Article.GAccID = GV.GMNetAmountAccCodeID;
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = Guid.Empty;
                                    Article.GSubDetailID5 = Guid.Empty;
                                    Article.GSubDetailID6 = Guid.Empty;
                                    // Each of sub-details 4, 5 and 6 follows its GV setting.
                                    // Setting 1 uses the fixed id from GV, setting 2 uses the
                                    // row's GSubDetailID, and any other value leaves the
                                    // Guid.Empty set above. The same three-way rule applies to
                                    // every net-amount, award and service-cost line below.
                                    if (GV.MNetAmountSubDetail4 == 1)
                                        Article.GSubDetailID = GV.GMNetAmountSubDetailId;
                                    else if (GV.MNetAmountSubDetail4 == 2)
                                        Article.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.MNetAmountSubDetail5 == 1)
                                        Article.GSubDetailID5 = GV.GMNetAmountSubDetailId5;
                                    else if (GV.MNetAmountSubDetail5 == 2)
                                        Article.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.MNetAmountSubDetail6 == 1)
                                        Article.GSubDetailID6 = GV.GMNetAmountSubDetailId6;
                                    else if (GV.MNetAmountSubDetail6 == 2)
                                        Article.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());
                                    // The credit equals the debit above, so this pair of lines
                                    // balances.
                                    Article.Credit = Price;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده رسید برگشت از فروش " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }
                            // Other receipts with code 99 debit the store and credit the award
                            // account GV.GAwardAccID for the summed price.
                            if (int.Parse(dr["OperKindCode"].ToString()) == 99)//وریزی موجودی
                            {
                                // A null Rec passes this check and is posted normally. Only a
                                // receipt whose FinalStatusCode is 6 is skipped.
                                ReceiptStockModel Rec = ReceiptStockDAL.Select(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                if (Rec != null && Rec.FinalStatusCode == 6)
                                {
                                    //این گوید با حواله ادغامی هستیم لذا از دوبار ثبت سند جلوگیری می کنیم
                                    continue;
                                }
                                foreach (InvModel item2 in InvLst)
                                {
                                    if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                    {
                                        modelInv = item2;
                                        break;
                                    }
                                }

                                decimal Price = CalculateCostDAL.GetSumPrice(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, SqlCon, SqlTran, DatabaseName);
                                if (Price > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = 0;
                                    Article.Debit = Price;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده رسید سایر " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);

                                    Article = new SanadradModel();
                                    // The credit goes to the award account with its AwardSubDetail
                                    // settings, following the same 1/2 rule as the net-amount
                                    // lines.
                                    Article.GAccID = GV.GAwardAccID;
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = Guid.Empty;
                                    Article.GSubDetailID5 = Guid.Empty;
                                    Article.GSubDetailID6 = Guid.Empty;
                                    if (GV.AwardSubDetail4 == 1)
                                        Article.GSubDetailID = GV.GAwardSubDetailId;
                                    else if (GV.AwardSubDetail4 == 2)
                                        Article.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.AwardSubDetail5 == 1)
                                        Article.GSubDetailID5 = GV.GAwardSubDetailId5;
                                    else if (GV.AwardSubDetail5 == 2)
                                        Article.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.AwardSubDetail6 == 1)
                                        Article.GSubDetailID6 = GV.GAwardSubDetailId6;
                                    else if (GV.AwardSubDetail6 == 2)
                                        Article.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());
                                    Article.Credit = Price;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده رسید سایر " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }

                        }
                        else if (int.Parse(dr["OperKind"].ToString()) == 134)
                        {
                            // For kind 134 the store lookup runs once before the code is
                            // inspected, so every code branch credits the account of that
                            // modelInv.
                            foreach (InvModel item2 in InvLst)
                            {
                                if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                {
                                    modelInv = item2;
                                    break;
                                }
                            }

                            decimal Price = 0;
                            // A sales issue posts the cost of the goods sold and a credit to the
                            // store for the same amount. When award goods have a positive price,
                            // it also posts a debit to the award account and a second credit to
                            // the store.
                            if (int.Parse(dr["OperKindCode"].ToString()) == 1) //حواله (فروش)
                            {

                                SanadradModel Article = new SanadradModel();
                                // The flag is false here and true in the second call further down,
                                // whose lines carry the award description.
                                Price = CalculateCostDAL.GetSumPrice(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, false, SqlCon, SqlTran, DatabaseName);
                                // With BTKindCode 3, the debit side comes from GetBTSanadradDebit
                                // as ready-made lines. Any line without an account is moved to the
                                // net-amount account. These lines are added whatever Price is,
                                // while the store credit below always uses Price.
                                if (BTKindCode == 3)
                                {
                                    List<SanadradModel> lstBt = CalculateCostDAL.GetBTSanadradDebit(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, false, MonthName, SqlCon, SqlTran, DatabaseName);
                                    foreach (SanadradModel sr in lstBt)
                                    {
                                        if (sr.GAccID == Guid.Empty)
                                        {
                                            // Sub-details are overwritten only for settings 1 and
                                            // 2. Under any other setting the values returned by
                                            // GetBTSanadradDebit stay as they are.
                                            sr.GAccID = GV.GMNetAmountAccCodeID;
                                            if (GV.MNetAmountSubDetail4 == 1)
                                                sr.GSubDetailID = GV.GMNetAmountSubDetailId;
                                            else if (GV.MNetAmountSubDetail4 == 2)
                                                sr.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());
                                            if (GV.MNetAmountSubDetail5 == 1)
                                                sr.GSubDetailID5 = GV.GMNetAmountSubDetailId5;
                                            else if (GV.MNetAmountSubDetail5 == 2)
                                                sr.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());
                                            if (GV.MNetAmountSubDetail6 == 1)
                                                sr.GSubDetailID6 = GV.GMNetAmountSubDetailId6;
                                            else if (GV.MNetAmountSubDetail6 == 2)
                                                sr.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());
                                        }
                                        // Each returned line is added after the account fill-in,
                                        // in the order the DAL returned it.
                                        modelSanad.lstSanadrad.Add(sr);
                                    }
                                }
                                else
                                {
                                    // Without BTKindCode 3, the whole Price becomes one debit on
                                    // the net-amount account, and only when it is positive.
                                    if (Price > 0)
                                    {
                                        Article = new SanadradModel();
                                        Article.GAccID = GV.GMNetAmountAccCodeID;
                                        if (GV.MNetAmountSubDetail4 == 1)
                                            Article.GSubDetailID = GV.GMNetAmountSubDetailId;
                                        else if (GV.MNetAmountSubDetail4 == 2)
                                            Article.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());
                                        if (GV.MNetAmountSubDetail5 == 1)
                                            Article.GSubDetailID5 = GV.GMNetAmountSubDetailId5;
                                        else if (GV.MNetAmountSubDetail5 == 2)
                                            Article.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());
                                        if (GV.MNetAmountSubDetail6 == 1)
                                            Article.GSubDetailID6 = GV.GMNetAmountSubDetailId6;
                                        else if (GV.MNetAmountSubDetail6 == 2)
                                            Article.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());
                                        Article.GSerialID = Guid.Empty;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده کالای فروش رفته " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                                // This credit is added even when Price is 0, which gives a zero
                                // line, so the store side appears once for every sales-issue row.
                                Article = new SanadradModel();
                                Article.GAccID = modelInv.GAccID;
                                Article.GSubDetailID = modelInv.GTafzilID;
                                Article.GSubDetailID5 = modelInv.GTafzilID5;
                                Article.GSubDetailID6 = modelInv.GTafzilID6;
                                Article.Credit = Price;
                                Article.Debit = 0;
                                Article.CurrencyPrice = 0;
                                Article.CurrencyRate = 0;
                                Article.GCurrencyTypeID = Guid.Empty;
                                Article.CurrencyTypeName = "";
                                Article.Description = "قیمت تمام شده کالای فروش رفته " + MonthName;
                                Article.PriceType = 0;
                                Article.GSanadID = Guid.Empty;
                                modelSanad.lstSanadrad.Add(Article);

                                // Price is reused for the second amount. The first amount has
                                // already been posted, so overwriting it here changes nothing
                                // above.
                                Price = CalculateCostDAL.GetSumPrice(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, true, SqlCon, SqlTran, DatabaseName);
                                if (Price > 0)
                                {
                                    Article = new SanadradModel();
                                    Article.GAccID = GV.GAwardAccID;
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = Guid.Empty;
                                    Article.GSubDetailID5 = Guid.Empty;
                                    Article.GSubDetailID6 = Guid.Empty;
                                    if (GV.AwardSubDetail4 == 1)
                                        Article.GSubDetailID = GV.GAwardSubDetailId;
                                    else if (GV.AwardSubDetail4 == 2)
                                        Article.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.AwardSubDetail5 == 1)
                                        Article.GSubDetailID5 = GV.GAwardSubDetailId5;
                                    else if (GV.AwardSubDetail5 == 2)
                                        Article.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());
                                    if (GV.AwardSubDetail6 == 1)
                                        Article.GSubDetailID6 = GV.GAwardSubDetailId6;
                                    else if (GV.AwardSubDetail6 == 2)
                                        Article.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());
                                    Article.Credit = 0;
                                    Article.Debit = Price;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده جوایز " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);

                                    Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = Price;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده جوایز " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }
                            else if (int.Parse(dr["OperKindCode"].ToString()) == 8)  //کالای فاکتور سرویس
                            {
                                // Service-invoice goods debit GV.GFactServiceCostAccID and credit
                                // the store, both for the same summed price and only when that
                                // price is positive.
                                Price = CalculateCostDAL.GetSumPrice(new Guid(dr["GOperID"].ToString()), modelInv.GInvID, false, SqlCon, SqlTran, DatabaseName);
                                if (Price > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    Article.GAccID = GV.GFactServiceCostAccID;
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = Guid.Empty;
                                    Article.GSubDetailID5 = Guid.Empty;
                                    Article.GSubDetailID6 = Guid.Empty;
                                    if (GV.FactServiceCostSubDetail4 == 1)
                                        Article.GSubDetailID = GV.GFactServiceCostSubDetailID;
                                    else if (GV.FactServiceCostSubDetail4 == 2)
                                        Article.GSubDetailID = new Guid(dr["GSubDetailID"].ToString());

                                    if (GV.FactServiceCostSubDetail5 == 1)
                                        Article.GSubDetailID5 = GV.GFactServiceCostSubDetailId5;
                                    else if (GV.FactServiceCostSubDetail5 == 2)
                                        Article.GSubDetailID5 = new Guid(dr["GSubDetailID"].ToString());

                                    if (GV.FactServiceCostSubDetail6 == 1)
                                        Article.GSubDetailID6 = GV.GFactServiceCostSubDetailId6;
                                    else if (GV.FactServiceCostSubDetail6 == 2)
                                        Article.GSubDetailID6 = new Guid(dr["GSubDetailID"].ToString());

                                    Article.Credit = 0;
                                    Article.Debit = Price;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده کالای فاکتور سرویس " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);

                                    Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = Price;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده کالای فاکتور سرویس " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }
                            else if (int.Parse(dr["OperKindCode"].ToString()) == 10)//حواله (انتقال صادره)
                            {
                                // Outgoing transfers post nothing when OrderSadere is false.
                                if (OrderSadere)
                                {
                                    // Each item row gives one debit on the GV.GKalaInWayAccID
                                    // account. They are followed by a single credit to the store
                                    // for the total of those items.
                                    IDataReader dr1 = CalculateCostDAL.SelectOrderStockItems(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                    SanadradModel Article = new SanadradModel();
                                    while (dr1.Read())
                                    {
                                        decimal Qfiprice = decimal.Parse(dr1["QfiPrice"].ToString());

                                        // Items priced below 1 are skipped and left out of the
                                        // total. Prices 0.5, 120 and 80 give two debits, of 120
                                        // and 80, and a store credit of 200.
                                        if (Qfiprice < 1)
                                            continue;
                                        else
                                            Price += Qfiprice;
                                        Article = new SanadradModel();
                                        if (dr1["GAccID"] != null)
                                            Article.GAccID = GV.GKalaInWayAccID;
                                        Article.GSerialID = Guid.Empty;
                                        // Sub-detail 4 falls back to the item row's GTafzilID when
                                        // GSubDetailID4 is null. Sub-details 5 and 6 are left
                                        // unset when null.
                                        if (dr1["GSubDetailID4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr1["GSubDetailID4"].ToString());
                                        else
                                            Article.GSubDetailID = new Guid(dr1["GTafzilID"].ToString());
                                        if (dr1["GSubDetailID5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr1["GSubDetailID5"].ToString());
                                        if (dr1["GSubDetailID6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr1["GSubDetailID6"].ToString());
                                        Article.Credit = 0;
                                        Article.Debit = Qfiprice;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده حواله (انتقال صادره) " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                    // The reader is closed before any further command runs on the
                                    // shared connection.
                                    dr1.Close();

                                    // The store credit equals the sum of the debits posted above,
                                    // so the transfer lines balance.
                                    if (Price > 0)
                                    {
                                        Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده حواله (انتقال صادره) " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                            }
                            else if (int.Parse(dr["OperKindCode"].ToString()) == 2) // حواله برگشت خرید
                            {
                                // A purchase return posts no lines here. Only the first row of the
                                // reader is read. When its MasterQFiPrice differs from its
                                // QfiPrice, OrderStockDAL.ChangeRetBuySanad is called with both
                                // values. An empty reader leaves both at 0, so nothing is changed.
                                IDataReader dr1 = CalculateCostDAL.SelectOrderStockItems_RetBuy(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                Decimal MasterQFiPrice=0;
                                Decimal DetailQFiPrice=0;
                                if (dr1.Read())
                                {
                                    MasterQFiPrice = decimal.Parse(dr1["MasterQFiPrice"].ToString());
                                    DetailQFiPrice = decimal.Parse(dr1["QfiPrice"].ToString());
                                }
                                dr1.Close();

                                if (MasterQFiPrice != DetailQFiPrice)
                                    OrderStockDAL.ChangeRetBuySanad(new Guid(dr["GOperID"].ToString()), MasterQFiPrice, DetailQFiPrice,SqlCon,SqlTran,DatabaseName);
                            }
                            else
                            {
                                // Any other issue code posts like an outgoing transfer, but
                                // without depending on OrderSadere. Each debit uses the item row's
                                // own GAccID and sub-details, with no fallback for sub-detail 4.
                                IDataReader dr1 = CalculateCostDAL.SelectOrderStockItems(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                SanadradModel Article = new SanadradModel();
                                while (dr1.Read())
                                {
                                    // As above, items below 1 are skipped, and the store credit
                                    // equals the sum of the posted debits, so the pair balances.
                                    decimal Qfiprice = decimal.Parse(dr1["QfiPrice"].ToString());
                                    if (Qfiprice < 1)
                                        continue;
                                    else
                                        Price += Qfiprice;

                                    Article = new SanadradModel();
                                    if (dr1["GAccID"] != null)
                                        Article.GAccID = new Guid(dr1["GAccID"].ToString());
                                    Article.GSerialID = Guid.Empty;
                                    if (dr1["GSubDetailID4"] != DBNull.Value)
                                        Article.GSubDetailID = new Guid(dr1["GSubDetailID4"].ToString());
                                    if (dr1["GSubDetailID5"] != DBNull.Value)
                                        Article.GSubDetailID5 = new Guid(dr1["GSubDetailID5"].ToString());
                                    if (dr1["GSubDetailID6"] != DBNull.Value)
                                        Article.GSubDetailID6 = new Guid(dr1["GSubDetailID6"].ToString());
                                    Article.Credit = 0;
                                    Article.Debit = Qfiprice;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده حواله " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                                dr1.Close();

                                if (Price > 0)
                                {
                                    Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = Price;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده حواله " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }
                        }
                        //---------------------------------------------------------------------------کالای امانی
                        else if (int.Parse(dr["OperKind"].ToString()) == 147)
                        {
                            // Consignment rows read prices line by line. A positive vp marks the
                            // line as incoming, with vp as its amount. Otherwise sp is used, and
                            // the line counts as outgoing.
                            decimal Price = 0;
                            bool isVP = true;


                            // GetSanadKalaPrice is queried for each operation and store, and each
                            // returned price row is handled on its own.
                            DataSet res = CalculateCostDAL.GetSanadKalaPrice(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    if (decimal.Parse(dr1["vp"].ToString()) > 0)
                                    {
                                        isVP = true;
                                        Price = decimal.Parse(dr1["vp"].ToString());
                                    }
                                    else
                                    {
                                        isVP = false;
                                        Price = decimal.Parse(dr1["sp"].ToString());
                                    }

                                    // The lookup uses the outer row's GInvID, so it repeats the
                                    // same search for each price row and finds the same store.
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    // The direction comes from this price row and the kind code
                                    // is read from dr. Incoming consignment lines only debit
                                    // the store, with no opposite line.
                                    int rowKindCode = int.Parse(dr["OperKindCode"].ToString());
                                    // When OperKindCode is not 1, neither branch runs and the
                                    // price row posts nothing. A row with vp and sp both 0 counts
                                    // as outgoing with Price 0, and the Price check drops it.
                                    if (isVP && rowKindCode == 1)//ورودی کالای امانی
                                    {
                                        if (isVP && Price > 0)
                                        {
                                            SanadradModel Article = new SanadradModel();
                                            Article.GAccID = modelInv.GAccID;
                                            Article.GSerialID = Guid.Empty;
                                            Article.GSubDetailID = modelInv.GTafzilID;
                                            Article.GSubDetailID5 = modelInv.GTafzilID5;
                                            Article.GSubDetailID6 = modelInv.GTafzilID6;
                                            Article.Credit = 0;
                                            Article.Debit = Price;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "قیمت تمام شده ورودی کالای امانی" + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                        }
                                    }


                                    else if (!isVP && rowKindCode == 1)//خروجی کالای امانی
                                    {
                                        // An outgoing line credits the same store account, also
                                        // without an opposite line.
                                        if (!isVP && Price > 0)
                                        {
                                            SanadradModel Article = new SanadradModel();
                                            Article.GAccID = modelInv.GAccID;
                                            Article.GSubDetailID = modelInv.GTafzilID;
                                            Article.GSubDetailID5 = modelInv.GTafzilID5;
                                            Article.GSubDetailID6 = modelInv.GTafzilID6;
                                            Article.Credit = Price;
                                            Article.Debit = 0;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "قیمت تمام شده خروجی کالای امانی" + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                        }
                                    }
                                }
                            }
                        }
                        //-----------------------------------------------------------------------------کالای امانی
                        else if (int.Parse(dr["OperKind"].ToString()) == 148)
                        {
                            #region برون سپاری

                            if (int.Parse(dr["OperKindCode"].ToString()) == 1)//برون سپاری
                            {
                            }
                            #endregion
                        }
                        #region ارسال به پیمانکار

                        else if (int.Parse(dr["OperKind"].ToString()) == 149)
                        {
                            // Kind 149 rows use the same vp/sp choice as consignment goods, but
                            // without any OperKindCode test. A positive vp debits the store;
                            // otherwise a positive sp credits it.
                            decimal Price = 0;
                            bool isVP = true;

                            DataSet res = CalculateCostDAL.GetSanadKalaPrice(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    if (decimal.Parse(dr1["vp"].ToString()) > 0)
                                    {
                                        isVP = true;
                                        Price = decimal.Parse(dr1["vp"].ToString());
                                    }
                                    else
                                    {
                                        isVP = false;
                                        Price = decimal.Parse(dr1["sp"].ToString());
                                    }

                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    // The two checks exclude each other, because isVP was set from
                                    // the same price row just above.
                                    if (isVP && Price > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده ارسال کالا به پیمانکار " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                    if (!isVP && Price > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده ارسال کالا به پیمانکار " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                            }
                        }
                        #endregion
                        else if (int.Parse(dr["OperKind"].ToString()) == 140)
                        {
                            // Kind 140 can post both sides from one price row. A positive vp
                            // debits the store and a positive sp credits it, each on its own. A
                            // row with vp 300 and sp 120 gives a debit of 300 and a credit of 120
                            // on the same account.
                            decimal Price = 0, Price1 = 0;
                            DataSet res = CalculateCostDAL.GetSanadKalaPrice(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    if (decimal.Parse(dr1["vp"].ToString()) > 0)
                                    {
                                        Price = decimal.Parse(dr1["vp"].ToString());
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده مونتاژ و برش " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                    if (decimal.Parse(dr1["sp"].ToString()) > 0)
                                    {
                                        Price1 = decimal.Parse(dr1["sp"].ToString());
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price1;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده مونتاژ و برش " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                            }
                        }
                        else if (int.Parse(dr["OperKind"].ToString()) == 141)
                        {
                            // Kind 141 follows the same pattern as kind 140, with its own
                            // description text. Price and Price1 are reassigned from each price
                            // row.
                            decimal Price = 0, Price1 = 0;
                            DataSet res = CalculateCostDAL.GetSanadKalaPrice(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    if (decimal.Parse(dr1["vp"].ToString()) > 0)
                                    {
                                        Price = decimal.Parse(dr1["vp"].ToString());
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده بسته بندی و پک " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                    if (decimal.Parse(dr1["sp"].ToString()) > 0)
                                    {
                                        Price1 = decimal.Parse(dr1["sp"].ToString());
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price1;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده بسته بندی و پک " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                            }
                        }
                        else if (int.Parse(dr["OperKind"].ToString()) == 139)
                        {
                            // Kind 139 posts balanced pairs against the store's GKasrAccID
                            // account. vp debits the store and credits GKasrAccID; sp debits
                            // GKasrAccID and credits the store. Both can occur on one row, so vp
                            // 50 and sp 20 give four lines.
                            decimal Price, Price1 = 0;
                            DataSet res = CalculateCostDAL.GetSanadKalaPrice(new Guid(dr["GOperID"].ToString()), new Guid(dr["GInvID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    // Both values are read as they are, and either may be 0, which
                                    // skips its pair.
                                    Price = decimal.Parse(dr1["vp"].ToString());
                                    Price1 = decimal.Parse(dr1["sp"].ToString());
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    if (Price > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده انبار گردانی " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        Article = new SanadradModel();
                                        // The opposite account and its sub-details come from the
                                        // same InvModel, so each store uses its own GKasr
                                        // accounts.
                                        Article.GAccID = modelInv.GKasrAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GKasrTafzilID;
                                        Article.GSubDetailID5 = modelInv.GKasrTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GKasrTafzilID6;
                                        Article.Credit = Price;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده انبار گردانی " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                    if (Price1 > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GKasrAccID;
                                        Article.GSubDetailID = modelInv.GKasrTafzilID;
                                        Article.GSubDetailID5 = modelInv.GKasrTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GKasrTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price1;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده انبار گردانی " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price1;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده انبار گردانی " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                            }
                        }


                    }
                    // After the per-row lines, the voucher receives the transfer lines for
                    // FromDate..ToDate, the assembly line when it has an account, and the
                    // contractor-goods lines. All of them carry the same MonthName.
                    modelSanad.lstSanadrad.AddRange(GetInvTransferArticle(FromDate, ToDate, MonthName, SqlCon, SqlTran, DatabaseName));
                    SanadradModel KalaAssemblyArticle = GetKalaAssemblyArticle(FinancialYear, FromDate, ToDate, MonthName, SqlCon, SqlTran, DatabaseName);
                    if (KalaAssemblyArticle.GAccID != Guid.Empty)
                        modelSanad.lstSanadrad.Add(KalaAssemblyArticle);
                    List<SanadradModel> lstSanadrad = GetKalaFromPymankarArticle(FromDate, ToDate, MonthName, SqlCon, SqlTran, DatabaseName);
                    foreach (SanadradModel mSanadrad in lstSanadrad)
                        modelSanad.lstSanadrad.Add(mSanadrad);
                    //---------------------------------------------------------------------------تولید
                    DataSet ds1 = CalculateCostDAL.SelectForSanadProduction(FromDate, ToDate, SqlCon, SqlTran, DatabaseName);
                    // These are the production operations of the voucher's range. Tables[0] is
                    // read without checking the DataSet.
                    DataTable dt1 = ds1.Tables[0];
                    foreach (DataRow dr in dt1.Rows)
                    {

                        // Price and Price1 are declared for each production row and reassigned
                        // from each price row before use.
                        decimal Price = 0, Price1 = 0;
                        // IsKala selects between two forms. When it is true, the produced goods
                        // are valued in the store named by the row's PGInvID, and no balancing
                        // line is added. When it is false, each price row names its own store, and
                        // the method keeps debit and credit totals so it can add a balancing line
                        // on the production row's account.
                        if (bool.Parse(dr["IsKala"].ToString()))
                        {

                            // GetProductionPrice returns vp and sp per row. A positive vp debits
                            // the store and a positive sp credits it, each on its own.
                            DataSet res = CalculateCostDAL.GetProductionPrice(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    Price = decimal.Parse(dr1["vp"].ToString());
                                    Price1 = decimal.Parse(dr1["sp"].ToString());
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        // Every price row of this operation uses the production
                                        // row's PGInvID store.
                                        if (item2.GInvID == new Guid(dr["PGInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    if (Price > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }

                                    if (Price1 > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price1;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }

                                // The cost of materials and the absorbed wage, overhead and
                                // contractor amounts are computed for this operation. The month
                                // passed comes from FromDate, for example 5 for 1402/05/01.
                                decimal AbsPayment = 0, AbsHead = 0, AbsContractor = 0;
                                bool isSipasariPymankar = false;

                                decimal SumPrice = CalculateCostDAL.GetSumMaterialsForProduct(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                // The DAL fills the out parameters. isSipasariPymankar then
                                // decides whether the wage credit below goes to the contractor
                                // account, for AbsContractor, or to the wage account, for
                                // AbsPayment; the two never both post.
                                CalculateCostDAL.CalculatePaymentForProduct(new Guid(dr["GOperID"].ToString()), out AbsPayment, out AbsHead, out isSipasariPymankar, out AbsContractor, FinancialYear, int.Parse(FromDate.Substring(5, 2)), SqlCon, SqlTran, DatabaseName);

                                // Account settings come from the first row of
                                // SelectIndustrySanadSetting. If it returns no row, none of the
                                // wage, overhead or materials lines are posted. Each account or
                                // sub-detail is set only when its column is not null.
                                IDataReader dr2 = CalculateCostDAL.SelectIndustrySanadSetting(SqlCon, SqlTran, DatabaseName);
                                if (dr2.Read())
                                {
                                    // The contractor wage is credited using the GAbsPaymankar
                                    // settings, and only when AbsContractor is positive.
                                    if (isSipasariPymankar)
                                    {
                                        if (AbsContractor > 0)
                                        {

                                            SanadradModel Article = new SanadradModel();
                                            if (dr2["GAbsPaymankarAccId"] != DBNull.Value)
                                                Article.GAccID = new Guid(dr2["GAbsPaymankarAccId"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId4"] != DBNull.Value)
                                                Article.GSubDetailID = new Guid(dr2["GAbsPaymankarSubDetailId4"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId5"] != DBNull.Value)
                                                Article.GSubDetailID5 = new Guid(dr2["GAbsPaymankarSubDetailId5"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId6"] != DBNull.Value)
                                                Article.GSubDetailID6 = new Guid(dr2["GAbsPaymankarSubDetailId6"].ToString());
                                            Article.Credit = AbsContractor;
                                            Article.Debit = 0;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "دستمزد جذب شده پیمانکار در تولید " + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise AbsPayment is credited using the GAbsPayment
                                        // settings, when it is positive.
                                        if (AbsPayment > 0)
                                        {

                                            SanadradModel Article = new SanadradModel();
                                            if (dr2["GAbsPaymentAccId"] != DBNull.Value)
                                                Article.GAccID = new Guid(dr2["GAbsPaymentAccId"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId4"] != DBNull.Value)
                                                Article.GSubDetailID = new Guid(dr2["GAbsPaymentSubDetailId4"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId5"] != DBNull.Value)
                                                Article.GSubDetailID5 = new Guid(dr2["GAbsPaymentSubDetailId5"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId6"] != DBNull.Value)
                                                Article.GSubDetailID6 = new Guid(dr2["GAbsPaymentSubDetailId6"].ToString());
                                            Article.Credit = AbsPayment;
                                            Article.Debit = 0;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "دستمزد جذب شده در تولید " + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                        }
                                    }

                                    // Overhead is credited whatever isSipasariPymankar says.
                                    if (AbsHead > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        if (dr2["GAbsHeadAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GAbsHeadAccId"].ToString());
                                        if (dr2["GAbsHeadSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GAbsHeadSubDetailId4"].ToString());
                                        if (dr2["GAbsHeadSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GAbsHeadSubDetailId5"].ToString());
                                        if (dr2["GAbsHeadSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GAbsHeadSubDetailId6"].ToString());
                                        Article.Credit = AbsHead;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "سربار جذب شده در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }


                                    // Materials post as a balanced pair: SumPrice is debited to
                                    // the GIngCostAccId account and credited to the
                                    // GAbsMaterialAccId account.
                                    if (SumPrice > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        if (dr2["GIngCostAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GIngCostAccId"].ToString());
                                        if (dr2["GIngCostSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GIngCostSubDetailId4"].ToString());
                                        if (dr2["GIngCostSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GIngCostSubDetailId5"].ToString());
                                        if (dr2["GIngCostSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GIngCostSubDetailId6"].ToString());
                                        Article.Credit = 0;
                                        Article.Debit = SumPrice;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "هزینه مواد مصرفی در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);

                                        Article = new SanadradModel();
                                        if (dr2["GAbsMaterialAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GAbsMaterialAccId"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GAbsMaterialSubDetailId4"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GAbsMaterialSubDetailId5"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GAbsMaterialSubDetailId6"].ToString());
                                        Article.Credit = SumPrice;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "مواد جذب شده در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                    }
                                }
                                // The settings reader is opened and closed again for every
                                // production row.
                                dr2.Close();
                            }
                        }
                        else
                        {
                            // For production that is not goods, the store comes from each price
                            // row's GInvID instead of the production row's PGInvID.
                            DataSet res = CalculateCostDAL.GetProductionPrice(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                            if (res != null && res.Tables.Count > 0)
                            {
                                // These are running totals of every line this production row adds.
                                // They decide the balancing line at the end.
                                decimal SDebitAdd = 0, SCreditAdd = 0;
                                DataTable tbl = res.Tables[0];
                                foreach (DataRow dr1 in tbl.Rows)
                                {
                                    Price = decimal.Parse(dr1["vp"].ToString());
                                    Price1 = decimal.Parse(dr1["sp"].ToString());
                                    foreach (InvModel item2 in InvLst)
                                    {
                                        if (item2.GInvID == new Guid(dr1["GInvID"].ToString()))
                                        {
                                            modelInv = item2;
                                            break;
                                        }
                                    }

                                    if (Price > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSerialID = Guid.Empty;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = 0;
                                        Article.Debit = Price;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        // Both sides are added even though one is 0, so each total
                                        // stays a plain sum of the posted lines.
                                        SDebitAdd += Article.Debit;
                                        SCreditAdd += Article.Credit;
                                    }

                                    if (Price1 > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        Article.GAccID = modelInv.GAccID;
                                        Article.GSubDetailID = modelInv.GTafzilID;
                                        Article.GSubDetailID5 = modelInv.GTafzilID5;
                                        Article.GSubDetailID6 = modelInv.GTafzilID6;
                                        Article.Credit = Price1;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "قیمت تمام شده تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        SDebitAdd += Article.Debit;
                                        SCreditAdd += Article.Credit;
                                    }
                                }


                                decimal AbsPayment = 0, AbsHead = 0, AbsContractor = 0;
                                bool isSipasariPymankar = false;

                                decimal SumPrice = CalculateCostDAL.GetSumMaterialsForProduct(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                                CalculateCostDAL.CalculatePaymentForProduct(new Guid(dr["GOperID"].ToString()), out AbsPayment, out AbsHead, out isSipasariPymankar, out AbsContractor, FinancialYear, int.Parse(FromDate.Substring(5, 2)), SqlCon, SqlTran, DatabaseName);
                                // These are the same settings and the same wage, overhead and
                                // materials rules as the goods form above. The only difference is
                                // that every line here also feeds the totals.
                                IDataReader dr2 = CalculateCostDAL.SelectIndustrySanadSetting(SqlCon, SqlTran, DatabaseName);
                                if (dr2.Read())
                                {
                                    if (isSipasariPymankar)
                                    {

                                        if (AbsContractor > 0)
                                        {

                                            SanadradModel Article = new SanadradModel();
                                            if (dr2["GAbsPaymankarAccId"] != DBNull.Value)
                                                Article.GAccID = new Guid(dr2["GAbsPaymankarAccId"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId4"] != DBNull.Value)
                                                Article.GSubDetailID = new Guid(dr2["GAbsPaymankarSubDetailId4"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId5"] != DBNull.Value)
                                                Article.GSubDetailID5 = new Guid(dr2["GAbsPaymankarSubDetailId5"].ToString());
                                            if (dr2["GAbsPaymankarSubDetailId6"] != DBNull.Value)
                                                Article.GSubDetailID6 = new Guid(dr2["GAbsPaymankarSubDetailId6"].ToString());
                                            Article.Credit = AbsContractor;
                                            Article.Debit = 0;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "دستمزد جذب شده پیمانکار در تولید " + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                            SDebitAdd += Article.Debit;
                                            SCreditAdd += Article.Credit;
                                        }


                                    }
                                    else
                                    {

                                        if (AbsPayment > 0)
                                        {

                                            SanadradModel Article = new SanadradModel();
                                            if (dr2["GAbsPaymentAccId"] != DBNull.Value)
                                                Article.GAccID = new Guid(dr2["GAbsPaymentAccId"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId4"] != DBNull.Value)
                                                Article.GSubDetailID = new Guid(dr2["GAbsPaymentSubDetailId4"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId5"] != DBNull.Value)
                                                Article.GSubDetailID5 = new Guid(dr2["GAbsPaymentSubDetailId5"].ToString());
                                            if (dr2["GAbsPaymentSubDetailId6"] != DBNull.Value)
                                                Article.GSubDetailID6 = new Guid(dr2["GAbsPaymentSubDetailId6"].ToString());
                                            Article.Credit = AbsPayment;
                                            Article.Debit = 0;
                                            Article.CurrencyPrice = 0;
                                            Article.CurrencyRate = 0;
                                            Article.GCurrencyTypeID = Guid.Empty;
                                            Article.CurrencyTypeName = "";
                                            Article.Description = "دستمزد جذب شده در تولید " + MonthName;
                                            Article.PriceType = 0;
                                            Article.GSanadID = Guid.Empty;
                                            modelSanad.lstSanadrad.Add(Article);
                                            SDebitAdd += Article.Debit;
                                            SCreditAdd += Article.Credit;
                                        }
                                    }

                                    if (AbsHead > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        if (dr2["GAbsHeadAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GAbsHeadAccId"].ToString());
                                        if (dr2["GAbsHeadSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GAbsHeadSubDetailId4"].ToString());
                                        if (dr2["GAbsHeadSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GAbsHeadSubDetailId5"].ToString());
                                        if (dr2["GAbsHeadSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GAbsHeadSubDetailId6"].ToString());
                                        Article.Credit = AbsHead;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "سربار جذب شده در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        SDebitAdd += Article.Debit;
                                        SCreditAdd += Article.Credit;
                                    }

                                    if (SumPrice > 0)
                                    {
                                        SanadradModel Article = new SanadradModel();
                                        if (dr2["GIngCostAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GIngCostAccId"].ToString());
                                        if (dr2["GIngCostSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GIngCostSubDetailId4"].ToString());
                                        if (dr2["GIngCostSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GIngCostSubDetailId5"].ToString());
                                        if (dr2["GIngCostSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GIngCostSubDetailId6"].ToString());
                                        Article.Credit = 0;
                                        Article.Debit = SumPrice;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "هزینه مواد مصرفی در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        // The materials pair adds SumPrice to both totals, so it
                                        // never changes the balance.
                                        SDebitAdd += Article.Debit;
                                        SCreditAdd += Article.Credit;
                                        Article = new SanadradModel();
                                        if (dr2["GAbsMaterialAccId"] != DBNull.Value)
                                            Article.GAccID = new Guid(dr2["GAbsMaterialAccId"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId4"] != DBNull.Value)
                                            Article.GSubDetailID = new Guid(dr2["GAbsMaterialSubDetailId4"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId5"] != DBNull.Value)
                                            Article.GSubDetailID5 = new Guid(dr2["GAbsMaterialSubDetailId5"].ToString());
                                        if (dr2["GAbsMaterialSubDetailId6"] != DBNull.Value)
                                            Article.GSubDetailID6 = new Guid(dr2["GAbsMaterialSubDetailId6"].ToString());
                                        Article.Credit = SumPrice;
                                        Article.Debit = 0;
                                        Article.CurrencyPrice = 0;
                                        Article.CurrencyRate = 0;
                                        Article.GCurrencyTypeID = Guid.Empty;
                                        Article.CurrencyTypeName = "";
                                        Article.Description = "مواد جذب شده در تولید " + MonthName;
                                        Article.PriceType = 0;
                                        Article.GSanadID = Guid.Empty;
                                        modelSanad.lstSanadrad.Add(Article);
                                        SDebitAdd += Article.Debit;
                                        SCreditAdd += Article.Credit;
                                    }
                                }
                                dr2.Close();
                                // When this row's lines do not balance, one more line on the
                                // production row's own GAccId and sub-details covers the gap. For
                                // example, a vp debit of 500 with wage and overhead credits of 200
                                // and 100 gives debits of 500 and credits of 300, so the extra
                                // line is a credit of 200.
                                if (SDebitAdd - SCreditAdd != 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    // The balancing account and sub-details come from the
                                    // production row. new Guid throws if any of those columns is
                                    // null.
                                    Article.GAccID = new Guid(dr["GAccId"].ToString());
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = new Guid(dr["GSubDetailId"].ToString());
                                    Article.GSubDetailID5 = new Guid(dr["GSubDetailId5"].ToString());
                                    Article.GSubDetailID6 = new Guid(dr["GSubDetailId6"].ToString());
                                    // The credit takes the difference when credits trail debits,
                                    // and the debit takes it when debits trail credits; the other
                                    // side is 0. Debits of 300 against credits of 450 give a debit
                                    // of 150.
                                    Article.Credit = SCreditAdd - SDebitAdd < 0 ? Math.Abs(SCreditAdd - SDebitAdd) : 0;
                                    Article.Debit = SDebitAdd - SCreditAdd < 0 ? Math.Abs(SDebitAdd - SCreditAdd) : 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده خدمات تولید " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                    SDebitAdd += Article.Debit;
                                    SCreditAdd += Article.Credit;

                                }


                            }
                        }
                    }
                    //---------------------------------------------------------------------------تکمیل
                    DataSet ds2 = CalculateCostDAL.SelectForSanadPinpProduct(FromDate, ToDate, SqlCon, SqlTran, DatabaseName);
                    // These are the product-completion operations of the range. Each is priced
                    // with GetProductionPrice, taking stores from the price rows as in non-goods
                    // production.
                    DataTable dt2 = ds2.Tables[0];
                    foreach (DataRow dr in dt2.Rows)
                    {
                        decimal Price, Price1;
                        Price1 = 0;
                        DataSet res = CalculateCostDAL.GetProductionPrice(new Guid(dr["GOperID"].ToString()), SqlCon, SqlTran, DatabaseName);
                        if (res != null && res.Tables.Count > 0)
                        {
                            DataTable tbl = res.Tables[0];
                            foreach (DataRow dr1 in tbl.Rows)
                            {
                                Price = decimal.Parse(dr1["vp"].ToString());
                                Price1 = decimal.Parse(dr1["sp"].ToString());
                                foreach (InvModel item2 in InvLst)
                                {
                                    // The store is looked up from each price row's GInvID.
                                    if (item2.GInvID == new Guid(dr1["GInvID"].ToString()))
                                    {
                                        modelInv = item2;
                                        break;
                                    }
                                }

                                if (Price > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSerialID = Guid.Empty;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = 0;
                                    Article.Debit = Price;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                                if (Price1 > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    Article.GAccID = modelInv.GAccID;
                                    Article.GSubDetailID = modelInv.GTafzilID;
                                    Article.GSubDetailID5 = modelInv.GTafzilID5;
                                    Article.GSubDetailID6 = modelInv.GTafzilID6;
                                    Article.Credit = Price1;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "قیمت تمام شده تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }

                            decimal AbsPayment = 0, AbsHead = 0;

                            // GetSumPriceForPinpProduct returns the materials sum and fills
                            // AbsPayment and AbsHead. Completion has no contractor branch and no
                            // balancing line.
                            decimal SumPrice = CalculateCostDAL.GetSumPriceForPinpProduct(new Guid(dr["GOperID"].ToString()), out AbsPayment, out AbsHead, SqlCon, SqlTran, DatabaseName);
                            // Settings come from the first row, as in production. Without a row,
                            // no wage, overhead or materials lines are posted.
                            IDataReader dr2 = CalculateCostDAL.SelectIndustrySanadSetting(SqlCon, SqlTran, DatabaseName);
                            if (dr2.Read())
                            {
                                // Completion credits wage and overhead to the same settings
                                // accounts as production, with its own description text.
                                if (AbsPayment > 0)
                                {

                                    SanadradModel Article = new SanadradModel();
                                    if (dr2["GAbsPaymentAccId"] != DBNull.Value)
                                        Article.GAccID = new Guid(dr2["GAbsPaymentAccId"].ToString());
                                    if (dr2["GAbsPaymentSubDetailId4"] != DBNull.Value)
                                        Article.GSubDetailID = new Guid(dr2["GAbsPaymentSubDetailId4"].ToString());
                                    if (dr2["GAbsPaymentSubDetailId5"] != DBNull.Value)
                                        Article.GSubDetailID5 = new Guid(dr2["GAbsPaymentSubDetailId5"].ToString());
                                    if (dr2["GAbsPaymentSubDetailId6"] != DBNull.Value)
                                        Article.GSubDetailID6 = new Guid(dr2["GAbsPaymentSubDetailId6"].ToString());
                                    Article.Credit = AbsPayment;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "دستمزد جذب شده در تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }

                                if (AbsHead > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    if (dr2["GAbsHeadAccId"] != DBNull.Value)
                                        Article.GAccID = new Guid(dr2["GAbsHeadAccId"].ToString());
                                    if (dr2["GAbsHeadSubDetailId4"] != DBNull.Value)
                                        Article.GSubDetailID = new Guid(dr2["GAbsHeadSubDetailId4"].ToString());
                                    if (dr2["GAbsHeadSubDetailId5"] != DBNull.Value)
                                        Article.GSubDetailID5 = new Guid(dr2["GAbsHeadSubDetailId5"].ToString());
                                    if (dr2["GAbsHeadSubDetailId6"] != DBNull.Value)
                                        Article.GSubDetailID6 = new Guid(dr2["GAbsHeadSubDetailId6"].ToString());
                                    Article.Credit = AbsHead;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "سربار جذب شده در تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }


                                // Materials post the same balanced pair as in production.
                                if (SumPrice > 0)
                                {
                                    SanadradModel Article = new SanadradModel();
                                    if (dr2["GIngCostAccId"] != DBNull.Value)
                                        Article.GAccID = new Guid(dr2["GIngCostAccId"].ToString());
                                    if (dr2["GIngCostSubDetailId4"] != DBNull.Value)
                                        Article.GSubDetailID = new Guid(dr2["GIngCostSubDetailId4"].ToString());
                                    if (dr2["GIngCostSubDetailId5"] != DBNull.Value)
                                        Article.GSubDetailID5 = new Guid(dr2["GIngCostSubDetailId5"].ToString());
                                    if (dr2["GIngCostSubDetailId6"] != DBNull.Value)
                                        Article.GSubDetailID6 = new Guid(dr2["GIngCostSubDetailId6"].ToString());
                                    Article.Credit = 0;
                                    Article.Debit = SumPrice;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "هزینه مواد مصرفی در تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);

                                    Article = new SanadradModel();
                                    if (dr2["GAbsMaterialAccId"] != DBNull.Value)
                                        Article.GAccID = new Guid(dr2["GAbsMaterialAccId"].ToString());
                                    if (dr2["GAbsMaterialSubDetailId4"] != DBNull.Value)
                                        Article.GSubDetailID = new Guid(dr2["GAbsMaterialSubDetailId4"].ToString());
                                    if (dr2["GAbsMaterialSubDetailId5"] != DBNull.Value)
                                        Article.GSubDetailID5 = new Guid(dr2["GAbsMaterialSubDetailId5"].ToString());
                                    if (dr2["GAbsMaterialSubDetailId6"] != DBNull.Value)
                                        Article.GSubDetailID6 = new Guid(dr2["GAbsMaterialSubDetailId6"].ToString());
                                    Article.Credit = SumPrice;
                                    Article.Debit = 0;
                                    Article.CurrencyPrice = 0;
                                    Article.CurrencyRate = 0;
                                    Article.GCurrencyTypeID = Guid.Empty;
                                    Article.CurrencyTypeName = "";
                                    Article.Description = "مواد جذب شده در تکمیل محصول " + MonthName;
                                    Article.PriceType = 0;
                                    Article.GSanadID = Guid.Empty;
                                    modelSanad.lstSanadrad.Add(Article);
                                }
                            }
                            dr2.Close();
                        }
                    }

                    // A voucher is written only if it has at least one line. A date without lines
                    // still reaches ChaneSanadByKardex below.
                    if (modelSanad.lstSanadrad.Count > 0)
                    {
                        // Rounding happens before the check and the insert, so both see whole
                        // amounts.
                        RoundSanad(modelSanad, GV);
                        // CheckCredSanad runs only when AHelper.SystemType is Aplus.All, with 1 as
                        // its second argument.
                        if (AHelper.SystemType == Aplus.All)
                            SanadData.CheckCredSanad(modelSanad, 1, SqlCon, SqlTran, DatabaseName);
                        // Insert returns the new voucher's GSanadID, which the conversion call and
                        // the year-month record below both need.
                        modelSanad.GSanadID = SanadData.Insert(modelSanad, SqlCon, SqlTran, DatabaseName);
                        SanadData.ConvertTajmieSanadByGuid(modelSanad.GSanadID, SqlCon, SqlTran, DatabaseName);
                        // Blocks the thread for one second after each inserted voucher, so a
                        // twelve-month run spends at least twelve seconds here.
                        System.Threading.Thread.Sleep(1000);
                        // The year-month record links the voucher to its year and month with type
                        // code 1, the code that DeleteSanad selects, so a later run over this
                        // range deletes it. Month comes from FromDate, for example 5 for
                        // 1402/05/01. For single-day dates it is that day's month.
                        YearMonthSanadModel modelYearSanad = new YearMonthSanadModel();
                        modelYearSanad.FinancialYear = FinancialYear;
                        modelYearSanad.GSanadID = modelSanad.GSanadID;
                        modelYearSanad.Month = byte.Parse(FromDate.Substring(5, 2));
                        modelYearSanad.YearMonthSanadTypeCode = 1;
                        modelYearSanad.SanadDate = item;
                        CalculateCostDAL.InsertYearMonthSanad(modelYearSanad, SqlCon, SqlTran, DatabaseName);
                    }
                    // This runs for every voucher date, including dates that produced no lines.
                    InternalSaleDAL.ChaneSanadByKardex(FromDate, ToDate, SqlCon, SqlTran, DatabaseName);
                }
                // With OrderOK, receipt and issue statuses are updated once for the whole range,
                // after all vouchers are written.
                if (OrderOK)
                    CalculateCostDAL.Update_Resid_Havale_Status(fromDate, toDate, FinancialYear, SqlCon, SqlTran, DatabaseName);
            }
            catch (Exception ex)
            {
                // Before voucher building, the message lists the last operation read: date, goods
                // number and name, store, operation kind, GOperID, operation number, SefareshNo
                // and RadyabiNo. After that point it is a fixed text saying pricing succeeded but
                // the voucher could not be posted.
                string ostrException;
                if (!IsPricing)
                    ostrException = "تاریخ = '" + Desc + "'" + "\r\n" + "کد کالا = '" + KalaNo + "'" + "\r\n" + "نام کالا = '" + KalaName + "'" + "\r\n" + "انبار = '" + InvName + "'" + "\r\n" + "عملیات = " + OperKindName + "\r\n" + "GOperID = '" + GOperID + "'" + "\r\n" + "شماره عملیات = '" + OperNo + "'" + "\r\n" + "سفارش = '" + SefareshNo + "'"
                            + "\r\n" + "ردیابی = '" + RadyabiNo + "'";
                else
                    ostrException = "قیمت گذاری با موفقیت انجام شد، اما ثبت سند با مشکل مواجه شده است.";
                // A new Exception carries the context and ex.Message joined by a line break. The
                // original exception is not attached, so its type and stack trace do not reach the
                // caller.
                throw new Exception(ostrException + "\r\n" + ex.Message);
            }
            finally
            {
                // Runs on both success and failure, closing the connection with the null
                // transaction.
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }

            // Reached only when no exception escaped. The list holds the unique pricing errors and
            // is empty when every stored ECode was empty.
            return lstEror;
        }
    }
}
