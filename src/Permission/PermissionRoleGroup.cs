/*
 * Returns the RoleGroupName value of every tbl_permission_rolegroup row whose wf_id equals the
 * given id, in the order the search returns them. Any exception while querying or reading rows is
 * swallowed and the names gathered so far are returned. An error can therefore yield an empty or
 * partial list instead of a throw.
 */
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Net.Mail;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using SPCommon;
using CodeArt.SharePoint.CamlQuery;
namespace SPCommon.Permission
{
    class PermissionRoleGroup
    {
        static readonly string listName = "tbl_permission_rolegroup";

        public static readonly string strwf_id = "wf_id";
        public static readonly string strrole_name = "RoleGroupName";

        ///<summary>
        ///根据ID获取小组列表
        ///</summary>
        public static List<string> GetRoleGroupName(string wfId)
        {

            List<string> arr_role_name = new List<string>();

            try
            {

                SPSearchManager spsearchmanage = new SPSearchManager();

                CamlExpression where = null;
                QueryField qwf = new QueryField(strwf_id);

                #region 查询条件
                //条件1
                where = qwf.Equal(wfId); //选择的服务ID
                #endregion

                SPQuery spqq = new SPQuery();
                spqq.Query = where.ToString();

                DataTable dataTable = spsearchmanage.SearchListToTable(listName, spqq); //根据流程ID获取小组

                int len = dataTable.Rows.Count;

                for (int i = 0; i < len; i++)
                {
                    // A DBNull cell becomes an empty string through ToString, so rows with a blank
                    // name still add an entry.
                    arr_role_name.Add(dataTable.Rows[i][strrole_name].ToString());

                }

                return arr_role_name;
            }
            catch
            {
                return arr_role_name;
            }
        }
    }

}
