/*
 * Reads the rows of the tbl_permission_item SharePoint list whose wf_id and status_id columns both
 * equal the given values, and returns them as a DataTable. The static string fields hold the list
 * and column names used to build the CAML query.
 */
using System.Data;
using System.Web;
using System.Net.Mail;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using SPCommon;
using CodeArt.SharePoint.CamlQuery;

namespace SPCommon.Permission
{
    public class PermissionItem
    {
        protected internal static readonly string listName = "tbl_permission_item";

        protected internal static readonly string stritem_id = "item_id";
        protected internal static readonly string stritem_name = "item_name";

        protected internal static readonly string strwf_id = "wf_id";
        protected internal static readonly string strstatus_id = "status_id";

        #region 读取
        /// <summary>
        /// 获取属性
        /// </summary>
        public static DataTable GetItems(string wfId, string statusId)
        {
            SPSearchManager spsearchmanage = new SPSearchManager();

            CamlExpression where = null;
            CamlExpression twhere = null;
            QueryField qwf = new QueryField(strwf_id);

            #region 查询条件
            //条件1
            where = qwf.Equal(wfId); //服务类型

            //条件2
            QueryField status_id = new QueryField(strstatus_id);
            // Joining the two expressions with && means a row must match both the workflow id and
            // the status id; a row matching only one is left out.
            twhere = status_id.Equal(statusId);    //状态码

            where = where && twhere;

            //查询
            #endregion


            SPQuery spqq = new SPQuery();
            // The combined expression is turned into CAML text for the SPQuery, and the search
            // manager runs it against the list named by listName.
            spqq.Query = where.ToString();
            DataTable dataTable = spsearchmanage.SearchListToTable(listName, spqq);


            return dataTable;

        }
        #endregion
    }
}
