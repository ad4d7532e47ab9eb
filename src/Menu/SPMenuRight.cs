/*
 * Reads and writes menu permission entries kept in two SharePoint lists, one keyed by user id and
 * one keyed by role id, where each entry pairs that id with a navigation id and an isshow flag.
 * Query and delete methods build a CAML Where clause with string.Format and escape each value with
 * SecurityElement.Escape. Methods that filter by owner compare the list name with listpowersName
 * to choose user_id as the key field, and any other name gets role_id. Reads go through
 * SPSearchManager, and writes go through UpdCommandOne, AddCommandOne and DelCommandOne.
 * CreateTable builds both lists when they are absent, and the DataTable overloads shape tables
 * whose column names match the list fields used when writing.
 */
using System;
using System.Text;
using System.Data;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Security;
using CodeArt.SharePoint.CamlQuery;

namespace SPCommon.Menu
{
    /// <summary>
    /// Overrides CreateList from SPUpdateManager and relies on it for Context, GetListByName and
    /// the CommandOne write methods called below.
    /// </summary>
    public class SPMenuRight : SPUpdateManager
    {
        /// <summary>
        /// Read from the tbl_navigation_powers appSettings key when the object is built; if the key
        /// is missing the indexer yields null and ToString throws, so construction fails. This name
        /// is the only one that selects user_id as the key field.
        /// </summary>
        public string listpowersName = System.Configuration.ConfigurationSettings.AppSettings["tbl_navigation_powers"].ToString();
        /// <summary>
        /// Read from the tbl_navigation_role_powers key under the same missing-key rule. It is
        /// never compared directly, because any list name other than listpowersName is treated as
        /// role-keyed.
        /// </summary>
        public string listrolepowersName = System.Configuration.ConfigurationSettings.AppSettings["tbl_navigation_role_powers"].ToString();
        /// <summary>
        /// Passed as the description argument of web.Lists.Add for both lists that CreateTable
        /// creates.
        /// </summary>
        private string listShowName = "快速导航权限表";
        private SPWeb web = null;

        //以下是和SharePoint对应的列名
        #region  表里面的列名称
        public const string strID = "ID";
        /// <summary>
        /// These names are shared by the CAML queries, the fields made in CreateList and
        /// CreateListRole, and the DataTable columns from the CreateTable overloads, so changing
        /// one breaks the match between them.
        /// </summary>
        public const string struser_id = "user_id";
        public const string strnavigation_id = "navigation_id";
        public const string strisshow = "isshow";
        public const string strrole_id = "role_id";
        #endregion

        #region 根据条件查询

        #region 根据用户id和 菜单的ID 查询是否 有权限
        /// <summary>
        /// 根据用户id和 菜单的ID 查询是否 有权限
        /// 返回 1条记录
        /// </summary>
        /// <param name="suserid"></param>
        /// <param name="smenuid"></param>
        /// <returns></returns>
        public DataTable SearchByUserIdAndMenuId(string suserid, string smenuid,string listName)
        {
            // Starts as an empty table with no columns, which is what the caller gets when any
            // argument is blank; a null suserid throws from Trim and is rethrown.
            DataTable ret = new DataTable();
            try
            {
                ///查询传入的参数
                if (suserid.Trim() != "" && smenuid != "" && listName!="")
                {
                    SPQuery spquery = new SPQuery();
                    StringBuilder caml = new StringBuilder();
                    // {0} and {2} take escaped values and {1} and {3} take field names, with both
                    // comparisons as Text. For example, suserid "5" and smenuid "12" on the powers
                    // list give user_id = 5 AND navigation_id = 12.
                    caml.Append(@"<Where>
                                <And>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Text'>{0}</Value>
                                 </Eq>
                                 <Eq>
                                    <FieldRef Name='{3}' />
                                    <Value Type='Text'>{2}</Value>
                                 </Eq>
                                </And>
                           </Where>");

                    // An exact match on listpowersName selects user_id, and every other list name
                    // falls through to role_id.
                    if (listName == listpowersName)
                    {
                        // SecurityElement.Escape turns &, <, >, quotes and apostrophes into XML
                        // entities, so a value cannot end the Value element early.
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(suserid), struser_id, SecurityElement.Escape(smenuid), strnavigation_id);
                    }
                    else
                    {
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(suserid), strrole_id, SecurityElement.Escape(smenuid), strnavigation_id);
                    }

                    SPSearchManager spSearch = new SPSearchManager();
                    // Gives the matching items, or an empty table when the list is missing or
                    // nothing matches.
                    ret = spSearch.SearchListToTable(listName,spquery);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        #endregion

        #region 根据id查询
        /// <summary>
        /// 根据ID 查询
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public DataTable SearchById(string sid,string listName)
        {
            DataTable ret = new DataTable();
            try
            {
                ///查询传入的参数
                if (sid.Trim() != "" && listName!="")
                {
                    SPQuery spquery = new SPQuery();
                    StringBuilder caml = new StringBuilder();
                    caml.Append(@"<Where>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Number'>{0}</Value>
                                 </Eq>
                           </Where>");

                    // The id is matched against user_id or role_id as a Number, not against the
                    // item ID, so the result is selected by owner rather than by item.
                    if(listName == listpowersName)
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(sid), struser_id);
                    else
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(sid), strrole_id);

                    SPSearchManager spSearch = new SPSearchManager();
                    ret = spSearch.SearchListToTable(listName,spquery);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        #endregion

        #region 查询所有信息

        /// <summary>
        /// 查询所有信息
        /// </summary>
        /// <returns></returns>
        public DataTable SearchAll(string listName)
        {
            DataTable ret = new DataTable();
            try
            {
                ///查询传入的参数
                if (listName!="")
                {
                    SPSearchManager spSearch = new SPSearchManager();
                    // Unfiltered read of every item; a blank list name returns the empty table
                    // without any SharePoint call.
                    ret = spSearch.GetAllDataToTable(listName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        #endregion
        #endregion

        #region 更新 新增 删除
        /// <summary>
        /// 根据 用户id(或角色id)和菜单id 更新数据
        /// 不存在时新增
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="lstname"></param>
        /// <returns></returns>
        public int UpdAddData(DataTable dt, string lstname)
        {
            int ret = 0;
            // Null or row-less input returns 0 before any query is built.
            if (dt == null || dt.Rows.Count == 0)
                return ret;

            StringBuilder caml = new StringBuilder();
            // The template is built once and formatted again for each row.
            caml.Append(@"<Where>
                                <And>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Text'>{0}</Value>
                                 </Eq>
                                 <Eq>
                                    <FieldRef Name='{3}' />
                                    <Value Type='Text'>{2}</Value>
                                 </Eq>
                                </And>
                           </Where>");

            // Each row is handled as an upsert keyed by owner id plus navigation id: the matching
            // items are updated, and when there are none an item is added.
            foreach (DataRow tempdr in dt.Rows)
            {
                try
                {
                    SPQuery spquery = new SPQuery();
                    // The row must hold user_id or role_id and navigation_id columns; a missing
                    // column makes the DataRow indexer throw, which the catch below turns into 0
                    // for that row.
                    if (lstname == listpowersName)
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(tempdr[struser_id].ToString()), struser_id, SecurityElement.Escape(tempdr[strnavigation_id].ToString()), strnavigation_id);
                    else
                        spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(tempdr[strrole_id].ToString()), strrole_id, SecurityElement.Escape(tempdr[strnavigation_id].ToString()), strnavigation_id);

                    DataTable _ParamTables = new DataTable();
                    // A fresh table is filled by SPDataTableCopy.CopyTableData from this row and
                    // dt, and that table, not dt, is what the update and add calls receive.
                    SPDataTableCopy.CopyTableData(_ParamTables, tempdr, dt);
                    ret = UpdCommandOne(spquery, _ParamTables, lstname);
                    // An update result of 0 or less is read as no matching item, which triggers
                    // the add.
                    if (!(ret > 0))
                    {
                        ret = AddCommandOne(_ParamTables, lstname);
                    }
                }
                catch
                {
                    // A failure on one row is swallowed, and the loop continues with the next row.
                    ret = 0;
                }
            }
            // ret holds only the last row's outcome; for example, row A updated (1) followed by
            // row B failing (0) returns 0.
            return ret;
        }

        /// <summary>
        /// 增加一条数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="listName"></param>
        /// <returns></returns>
        public string AddData(DataTable dt, string listName)
        {
            // An empty string, not "0", is returned for null or row-less input.
            string ret = "";
            if (dt == null || dt.Rows.Count == 0)
                return ret;

            // The whole table goes to AddCommandOne in one call, and its numeric result is
            // returned as text.
            ret = AddCommandOne(dt, listName).ToString();
            return ret;
        }
        /// <summary>
        /// 更新数据 根据 ID 作为唯一键
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool UpdData(DataTable dt,string listName)
        {
            bool ret = false;
            if (dt == null || dt.Rows.Count == 0)
                return ret;


            StringBuilder caml = new StringBuilder();

            // Counter is the type of the built-in ID field, so each row targets the item whose ID
            // equals the row's ID column.
            caml.Append(@"<Where>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Counter'>{0}</Value>
                                 </Eq>
                           </Where>");

            foreach (DataRow tempdr in dt.Rows)
            {
                SPQuery spquery = new SPQuery();
                // Every row needs an ID column. There is no try block here, so a bad row or a
                // failing update propagates and skips the remaining rows.
                spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(tempdr[strID].ToString()),strID);

                DataTable _ParamTables = new DataTable();
                // The per-row table built by CopyTableDataNoID supplies the values for the update.
                SPDataTableCopy.CopyTableDataNoID(_ParamTables, tempdr, dt);
                // Becomes true once any row's update reports more than 0 items, and later rows
                // that match nothing do not reset it.
                if (UpdCommandOne(spquery, _ParamTables, listName) > 0)
                {
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// 删除一条数据 根据 ID 作为唯一键
        /// 操作一条数据
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        public int DelData(string sid,string listName)
        {
            int ret = 0;

            SPQuery spquery = new SPQuery();
            StringBuilder caml = new StringBuilder();

            caml.Append(@"<Where>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Counter'>{0}</Value>
                                 </Eq>
                           </Where>");

            // The query is formatted before the list-name check, so a blank listName still builds
            // it but deletes nothing and returns 0.
            spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(sid), strID);
            try
            {
                if (listName != "")
                {
                    // Returns the count reported by DelCommandOne for items whose ID matches sid.
                    ret = DelCommandOne(spquery, listName);
                }
            }
            catch (Exception ex)
            {
                ret = 0;
                throw ex;
            }

            return ret;

        }
        /// <summary>
        /// 删除数据 根据 用户id和菜单id
        /// </summary>
        /// <param name="suserid"></param>
        /// <param name="smenuid"></param>
        /// <returns></returns>
        public int DelDataByUseridAndMenuid(string suserid,string smenuid,string listName)
        {
            int ret = 0;

            ///查询传入的参数
            SPQuery spquery = new SPQuery();
            StringBuilder caml = new StringBuilder();
            caml.Append(@"<Where>
                                <And>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Text'>{0}</Value>
                                 </Eq>
                                <Eq>
                                    <FieldRef Name='{3}' />
                                    <Value Type='Text'>{2}</Value>
                                 </Eq>
                                </And>
                           </Where>");

            // Uses the same user_id-or-role_id choice as SearchByUserIdAndMenuId. Unlike that
            // search, blank ids are not rejected here and are sent as empty comparisons.
            spquery.Query = string.Format(caml.ToString(), SecurityElement.Escape(suserid), listName == listpowersName ? struser_id : strrole_id, SecurityElement.Escape(smenuid), strnavigation_id);
            try
            {
                if (listName != "")
                {
                    ret = DelCommandOne(spquery, listName);
                }
            }
            catch (Exception ex)
            {
                ret = 0;
                throw ex;
            }
            return ret;

        }
        #endregion

        #region 表操作 --- 创建 创建MOSS的列表 创建一个DataTable对象

        /// <summary>
        /// 创建MOSS的列表
        /// </summary>
        /// <returns></returns>
        protected override SPList CreateList(string slistName)
        {
            // Works on the root web of the site collection taken from the current request's
            // Context.
            SPWeb web = SPControl.GetContextSite(Context).RootWeb;

            // Lets the following list and field changes be saved without the request's form-digest
            // check.
            web.AllowUnsafeUpdates = true;
            // Lists.Add creates the list from the Announcements template with slistName as the
            // title and listShowName as the description, and returns the new list's Guid, which is
            // used to fetch it.
            Guid teamGuid = web.Lists.Add(slistName, listShowName, SPListTemplateType.Announcements);
            SPList teamList = web.Lists[teamGuid];
            teamList.OnQuickLaunch = true;

            // user_id and navigation_id are created as Text fields, matching the Text comparisons
            // in the queries, and isshow is created as a Boolean.
            SPField usercolumn = teamList.Fields.CreateNewField(SPFieldType.Text.ToString(), struser_id);
            teamList.Fields.Add(usercolumn);
            usercolumn.Hidden = false;

            SPField navigation_idcolumn = teamList.Fields.CreateNewField(SPFieldType.Text.ToString(), strnavigation_id);
            teamList.Fields.Add(navigation_idcolumn);
            navigation_idcolumn.Hidden = false;

            SPField isshowcolumn = teamList.Fields.CreateNewField(SPFieldType.Boolean.ToString(), strisshow);
            teamList.Fields.Add(isshowcolumn);
            isshowcolumn.Hidden = false;

            // Update saves list-level settings such as OnQuickLaunch, which otherwise would not
            // persist.
            teamList.Update();
            return teamList;
        }

        /// <summary>
        /// 创建MOSS的列表
        /// </summary>
        /// <returns></returns>
        protected  SPList CreateListRole(string slistName)
        {
            SPWeb web = SPControl.GetContextSite(Context).RootWeb;

            web.AllowUnsafeUpdates = true;
            Guid teamGuid = web.Lists.Add(slistName, listShowName, SPListTemplateType.Announcements);
            SPList teamList = web.Lists[teamGuid];
            teamList.OnQuickLaunch = true;

            // Same steps as CreateList, with role_id in place of user_id.
            SPField rolecolumn = teamList.Fields.CreateNewField(SPFieldType.Text.ToString(), strrole_id);
            teamList.Fields.Add(rolecolumn);
            rolecolumn.Hidden = false;

            SPField navigation_idcolumn = teamList.Fields.CreateNewField(SPFieldType.Text.ToString(), strnavigation_id);
            teamList.Fields.Add(navigation_idcolumn);
            navigation_idcolumn.Hidden = false;

            SPField isshowcolumn = teamList.Fields.CreateNewField(SPFieldType.Boolean.ToString(), strisshow);
            teamList.Fields.Add(isshowcolumn);
            isshowcolumn.Hidden = false;

            teamList.Update();
            // Turns unsafe updates back off after the list is saved.
            web.AllowUnsafeUpdates = false;
            return teamList;
        }
        /// <summary>
        /// 创建MOSS的列表
        /// </summary>
        /// <returns></returns>
        public string CreateTable()
        {
            string ret = "";
            try
            {
                // The powers list is handled first and then the role list; each appends one
                // status, and the two are separated by a line break.
                if (GetListByName(listpowersName) != null)
                {
                    ret = listpowersName + "  已经存在！";
                }
                else
                    if (CreateList(listpowersName) != null)
                    {
                        ret = listpowersName + "  创建成功！";
                    }
                    else
                    {
                        ret = listpowersName + "  创建失败！";
                    }

                ret += "\r\n";

                if (GetListByName(listrolepowersName) != null)
                {

                    ret += listrolepowersName + "  已经存在！";
                }
                else
                    if (CreateListRole(listrolepowersName) != null)
                    {
                        ret += listrolepowersName + "  创建成功！";
                    }
                    else
                    {
                        ret += listrolepowersName + "  创建失败！";
                    }


            }
            catch
            {
                // An exception from either list replaces the whole message with an error that
                // names only the powers list, so an earlier success is not reported.
                ret = listpowersName + "  发生错误！";
            }

            return ret;
        }
        /// <summary>
        /// 传进去 的 DataTable不返回
        /// 二次开发注意 
        /// </summary>
        /// <param name="dt"></param>
        public void CreateTable(DataTable dt)
        {
            // The caller's table is reset in place, and any existing rows and columns are dropped;
            // a null table throws.
            dt.Rows.Clear();
            dt.Columns.Clear();
            #region 列
            // These columns match the powers list fields, so a table shaped here can be filled and
            // passed to AddData, UpdData or UpdAddData with listpowersName.
            dt.Columns.Add(strID, typeof(int));
            dt.Columns.Add(struser_id, typeof(string));
            dt.Columns.Add(strnavigation_id, typeof(string));
            dt.Columns.Add(strisshow, typeof(bool));
            #endregion
        }
        /// <summary>
        /// 传进去 的 DataTable不返回
        /// 二次开发注意 
        /// </summary>
        /// <param name="dt"></param>
        public void CreateTableRole(DataTable dt)
        {
            dt.Rows.Clear();
            dt.Columns.Clear();
            #region 列
            // Role version, with role_id in place of user_id, for use with the role list.
            dt.Columns.Add(strID, typeof(int));
            dt.Columns.Add(strrole_id, typeof(string));
            dt.Columns.Add(strnavigation_id, typeof(string));
            dt.Columns.Add(strisshow, typeof(bool));
            #endregion
        }
        #endregion

    }
}
