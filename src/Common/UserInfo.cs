using System.Data;
using SPCommon;

namespace Common.UserInfo
{
    /// <summary>
    /// tbl_user_info: one row per user, with the organisation values the menu rights read.
    /// </summary>
    public class UserInfo
    {
        public const string listName = "tbl_user_info";

        /// <summary>
        /// The rows whose user_id is userId, compared as text.
        /// </summary>
        public DataTable getUserInfoByUserIDToTable(string userId)
        {
            return SearchByText(listName, "user_id", userId);
        }

        /// <summary>
        /// The rows of the list whose field equals the value, compared as text.
        /// </summary>
        internal static DataTable SearchByText(string listName, string field, string value)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(field, typeof(string));
            dt.Rows.Add(value);
            return new SPSearchManager().SearchListToTable(listName, SPMgrQuery.RetSPQuery(dt));
        }
    }
}
