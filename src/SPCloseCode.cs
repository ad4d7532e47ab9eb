/*
 * Wraps the tbl_close_code SharePoint list of close codes. Static readers load the whole list into
 * a DataTable and filter it in memory. CreateTable provisions the list through the inherited
 * GetListByName lookup and the overridden CreateList. A second CreateTable overload reshapes a
 * caller's DataTable to the two text columns that list creation adds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Net.Mail;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace SPCommon
{
    /// <summary>
    /// tbl_close_code
    /// </summary>
    public class SPCloseCode : SPUpdateManager
    {
        public const string strID = "ID";
        public const string strclose_id = "close_id";

        public const string strclose_name = "close_name";
        public const string strwf_id = "wf_id";
        public const string strstatus_id = "status_id";

        public const string listName = "tbl_close_code";
        public const string listShowName = "关闭代码表";

        /// <summary>
        /// 获取所有数据
        /// </summary>
        public static DataTable GetAllCloseCode()
        {
            DataTable dt = new DataTable();
            try
            {
                SPSearchManager spSeachMag;

                spSeachMag = new SPSearchManager();

                dt = spSeachMag.GetAllDataToTable(listName);
            }
            catch (Exception e)
            {
                throw e;
            }

            return dt;
        }

        /// <summary>
        /// 根据字段获取数据
        /// </summary>
        public static DataTable GetCloseCodeByField(string fieldName, string fieldValue)
        {
            // Filters in memory after loading every row, so the cost grows with the whole list,
            // not with the number of matches.
            DataTable dt = GetAllCloseCode();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string tempValue = dt.Rows[i][fieldName].ToString();

                // The comparison is exact and case-sensitive on the cell's string form; a null
                // fieldValue throws, and a fieldName that is not a column throws when the cell is
                // read.
                if (!fieldValue.Equals(tempValue))
                {
                    dt.Rows.Remove(dt.Rows[i]);
                    // Removing a row shifts the next one into index i, so stepping back makes the
                    // loop test it. With rows A, B, A and value A, B is removed at i = 1, i drops
                    // to 0, then returns to 1 to test the second A.
                    i--;
                }

            }

            return dt;
        }

        protected override SPList CreateList(String slistName)
        {
            // Builds the list from the Announcements template on the root web of the current site
            // collection, allowing unsafe updates only until the list is saved.
            SPWeb web = SPControl.GetContextSite(Context).RootWeb;
            web.AllowUnsafeUpdates = true;
            Guid guid = web.Lists.Add(slistName, listShowName, SPListTemplateType.Announcements);
            SPList list = web.Lists[guid];
            list.OnQuickLaunch = true;

            // Only close_id and close_name are added as text fields; the wf_id and status_id
            // constants get no columns here.
            SPField fieldclose_id = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strclose_id);
            list.Fields.Add(fieldclose_id);
            fieldclose_id.Hidden = false;
            SPField fieldclose_name = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strclose_name);
            list.Fields.Add(fieldclose_name);
            fieldclose_name.Hidden = false;

            // Update saves the new fields to the list before unsafe updates are switched back off.
            list.Update();
            web.AllowUnsafeUpdates = false;
            return list;
        }

        public string CreateTable()
        {
            string strReturn = "";

            try
            {
                //获取
                if (GetListByName(listName) != null)
                {
                    strReturn = listName + "  已经存在！";
                }
                else if (CreateList(listName) != null)
                {
                    strReturn = listName + "  创建成功！";
                }
                else
                {
                    strReturn = listName + "  创建失败！";
                }

            }
            catch
            {
                // Any exception is turned into an error message string, so callers get text back
                // and never an exception.
                strReturn = listName + "  发生错误！";
            }

            return strReturn;
        }
        public void CreateTable(DataTable dt)
        {
            // Existing rows and columns are discarded, leaving exactly the close_id and close_name
            // string columns that CreateList gives the list.
            dt.Rows.Clear();
            dt.Columns.Clear();

            dt.Columns.Add(strclose_id, typeof(System.String));
            dt.Columns.Add(strclose_name, typeof(System.String));

        }


    }
}
