/*
 * Declares a query for cheques due between two Persian-calendar dates, filtered by a minimum
 * amount and capped at maxRows.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Treasury
{
    public interface IChequeDueRepository
    {
        IReadOnlyList<ChequeDueItem> GetDueCheques(
            string databaseName,
            string fromPersianDate,
            string toPersianDate,
            decimal minimumAmount,
            int maxRows);
    }
}
