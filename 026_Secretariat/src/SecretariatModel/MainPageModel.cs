/*
 * Holds one MainPage row as MainPageDAL fills it, with the same column names. The value-typed
 * members keep their defaults when a column is NULL.
 */
using System;

namespace SecretariatModel
{
    /// <summary>
    /// One item of a user's secretariat main page.
    /// </summary>
    public class MainPageModel
    {
        public Guid GMainPageID { get; set; }
        public Guid GUserID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int OrderNo { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public DateTime LastUpdatedDate { get; set; }
    }
}
