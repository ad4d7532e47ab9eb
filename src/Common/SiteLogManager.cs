using System.Data;
using Microsoft.SharePoint;
using SPCommon;

namespace Common
{
    /// <summary>
    /// Writes error entries to the site log list tbl_site_log (Title, source, content).
    /// </summary>
    public class SiteLogManager : SPUpdateManager
    {
        public const string listName = "tbl_site_log";

        /// <summary>
        /// The manager writes through SPUpdateManager, on the root web of the current site, which
        /// is the web SPContext hands in.
        /// </summary>
        public static SiteLogManager GetSiteLogManager(SPWeb web)
        {
            return new SiteLogManager();
        }

        /// <summary>
        /// Adds one log item; nothing is written when the list is missing.
        /// </summary>
        public void Write(string source, string title, string content)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Title");
            dt.Columns.Add("source");
            dt.Columns.Add("content");
            dt.Rows.Add(title, source, content);
            AddCommandOne(dt, listName);
        }
    }
}
