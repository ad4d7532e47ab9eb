using System;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Security;

namespace SPCommon
{
    public class SPMgrQuery
    {
        #region 利用 dt 作为 or 条件
        /// <summary>
        /// 利用 dt 作为 or 条件
        /// 表字段 和 表的类型 
        /// sfield="sfieldtype" or "sfieldtype"
        /// sfield 为 Name="sfield" 的 Name值
        /// => 实际的sql 为 sfield=''
        /// sfieldtype 是 sfield类型 主要是 <Value Type='sfieldtype' />类型 的值
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static SPQuery RetSPQueryForOr(DataTable dt, string sfield,string sfieldtype)
        {
            SPQuery spquery = new SPQuery();
            // Any empty input returns a query with no Where, which matches every item; a null
            // sfield or sfieldtype throws.
            if (dt == null || dt.Rows.Count == 0 || sfield.Equals("") || sfieldtype.Equals(""))
                return spquery;

            string _where = "";
            string caml = "";
            //求出or需要的查询
            foreach (DataRow dr in dt.Rows)
            {
                caml = "<Eq><FieldRef Name='{1}' /><Value Type='"+sfieldtype+"'>{0}</Value></Eq>";
                caml = string.Format(caml, SecurityElement.Escape(CamlValue(dr[sfield])),sfield);
                if (_where.Equals(""))
                    _where = caml;
                else
                    _where = "<Or>" + _where + caml + "</Or>";
            }
            if (!_where.Equals(""))
            {
                _where = "<Where>" + _where + "</Where>";
                spquery.Query = _where;
            }
            return spquery;
        }
        /// <summary>
        /// 利用 dt 作为 or 条件
        /// 表字段 和 表的类型 
        /// sfield="sfieldtype" or "sfieldtype"
        /// sfield 为 Name="sfield" 的 Name值
        /// => 实际的sql 为 sfield=''
        /// sfieldtype 是 sfield类型 主要是 <Value Type='sfieldtype' />类型 的值
        /// 添加 传入字段 来判断 查询传出字段 用来测试表中文本类型字段做为 or 条件
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static SPQuery RetSPQueryForOr(DataTable dt, string svaluefield, string sfield, string sfieldtype)
        {
            SPQuery spquery = new SPQuery();
            if (dt == null || dt.Rows.Count == 0 || sfield.Equals("") || sfieldtype.Equals(""))
                return spquery;

            string _where = "";
            string caml = "";
            //求出or需要的查询
            foreach (DataRow dr in dt.Rows)
            {
                caml = "<Eq><FieldRef Name='{1}' /><Value Type='" + sfieldtype + "'>{0}</Value></Eq>";
                // Values come from svaluefield while the filter names sfield, so a table column
                // can feed a differently named list field.
                caml = string.Format(caml, SecurityElement.Escape(CamlValue(dr[svaluefield])), sfield);
                if (_where.Equals(""))
                    _where = caml;
                else
                    _where = "<Or>" + _where + caml + "</Or>";
            }
            if (!_where.Equals(""))
            {
                _where = "<Where>" + _where + "</Where>";
                spquery.Query = _where;
            }
            return spquery;
        }
        #endregion
        #region 利用 dt 作为 and 查询
        /// <summary>
        /// 利用 dt 作为 and 查询
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static SPQuery RetSPQuery(DataTable dt)
        {
            SPQuery spquery = new SPQuery();
            if (dt == null || dt.Rows.Count == 0)
                return spquery;

            string _where = "";
            string caml = "";
            string vtype = "";
            //求出and需要的查询
            foreach (DataRow dr in dt.Rows)
            {
                // Every column of every row is ANDed, so with two rows all values of both must
                // hold at once.
                foreach (DataColumn dc in dt.Columns)
                {

                    vtype = "";
                    // The ID column is forced to Counter because its Int32 type would otherwise
                    // map to Number.
                    if (dc.ColumnName.Equals("ID"))
                        vtype = "Counter";
                    else
                        vtype = GetCamlTypeOf(dc.DataType);

                    // Column types outside the mapping produce an empty Type attribute in the
                    // Value element.
                    caml = "<Eq><FieldRef Name='{1}' /><Value Type='" + vtype + "'>{0}</Value></Eq>";
                    caml = string.Format(caml, SecurityElement.Escape(CamlValue(dr[dc.ColumnName])), dc.ColumnName);
                    if (_where.Equals(""))
                        _where = caml;
                    else
                        _where = "<And>" + _where + caml + "</And>";
                }
            }
            if (!_where.Equals(""))
            {
                _where = "<Where>" + _where + "</Where>";
                spquery.Query = _where;
            }
            return spquery;
        }
        /// <summary>
        /// A table value as CAML text: a date in ISO 8601, as CAML reads it, anything else as its
        /// own string.
        /// </summary>
        private static string CamlValue(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("s") : value.ToString();
        }
        /// <summary>
        /// 返回 caml查询中对应的 类型名称
        /// </summary>
        /// <param name="vtype"></param>
        /// <returns></returns>
        public static string GetCamlTypeOf(Type vtype)
        {
            string ret = "";
            // Unmapped types return an empty string, e.g. Boolean or Double give "".
            if (vtype == null || vtype.Name=="")
                return ret;

            string stype = vtype.Name;

            switch (stype)
            {
                case "String":
                    ret = "Text";
                    break;
                case "Int32":
                    ret = "Number";
                    break;
                case "DateTime":
                    ret = "DateTime";
                    break;
                default:
                    ret = "";
                    break;
            }

            return ret;

        }
        #endregion
    }
}
