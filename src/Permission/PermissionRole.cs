/*
 * Looks up rows in the SharePoint list tbl_permission_role that match both a workflow id and a
 * status id, and returns them as a DataTable.
 */
using CodeArt.SharePoint.CamlQuery;
using Microsoft.SharePoint;
using System.Data;

namespace SPCommon.Permission
{
    public class PermissionRole
    {
        private static readonly string listName = "tbl_permission_role";

        /// <summary>
        /// Field names that GetRoles filters on.
        /// </summary>
        public static readonly string strwf_id = "wf_id";
        public static readonly string strstatus_id = "status_id";
        public static readonly string strrole_name = "role_name";

        public static DataTable GetRoles(string wfId, string statusId)
        {
            SPSearchManager sps = new SPSearchManager();
            CamlExpression where = null;

            var qf = new QueryField(strwf_id);
            where = qf.Equal(wfId);

            qf = new QueryField(strstatus_id);
            where = where && qf.Equal(statusId);

            // The combined CAML expression is rendered to text for the SPQuery.
            var query = new SPQuery() { Query = where.ToString() };

            DataTable dt = sps.SearchListToTable(listName, query);

            return dt;
        }
    }
}
