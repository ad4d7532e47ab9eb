/*
 * Counts the entries in the tbl_relation list whose dest_form_id equals a given form id.
 * SPUseCount builds the query with SPQueryUseCount, runs it through a separate SPSearchManager
 * instance, and returns the number of rows that come back.
 */
using System;
using System.Text;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Security;

namespace SPCommon.relation
{
    public class SPRelation : SPSearchManager
    {
        private const string TBL_RELATION = "tbl_relation";
        private const string TBL_RELATION_RULE = "tbl_relation_rule";
        private const string SOURCE_WF_ID = "source_wf_id";
        private const string SOURCE_FORM_ID = "source_form_id";
        private const string DEST_WF_ID = "dest_wf_id";
        private const string DEST_FORM_ID = "dest_form_id";
        private const string FLAG = "flag";
        private const string URL = "URL";

        /// <summary>
        /// 查询表单是否被引用 返回值 表单被引用的个数
        /// </summary>
        /// <param name="dest_form_id">表单id</param>
        /// <returns></returns>
        public int SPUseCount(string dest_form_id)
        {

            SPSearchManager spSearch = new SPSearchManager();
            DataTable dt = spSearch.SearchListToTable(TBL_RELATION, SPQueryUseCount(dest_form_id));
            
            int count=0;
            // Every matching item is fetched and then counted; for example, three relation items
            // with dest_form_id "F1" give 3, and a missing list or no match gives 0.
            count = dt.Rows.Count;

            return count;
        }

        /// <summary>
        /// 查询关系表 关于模版是否被引用的query 对象
        /// </summary>
        /// <param name="dest_form_id"></param>
        /// <returns></returns>
        private SPQuery SPQueryUseCount(string dest_form_id)
        {
            SPQuery spquery = new SPQuery();
            StringBuilder caml = new StringBuilder();
            caml.Append(@"            <Where>                                          
                                             <Eq>
                                                <FieldRef Name='dest_form_id' />
                                                <Value Type='Text'>{0}</Value>
                                             </Eq>
                                       </Where>");
            // Only the value is a placeholder, because the field name is fixed in the text; the
            // value is escaped so XML characters cannot break the CAML.
            spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(dest_form_id));
            return spquery;
        }
    }
}
