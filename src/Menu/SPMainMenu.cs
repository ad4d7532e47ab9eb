/*
 * Builds the site's navigation menus from a SharePoint list and maintains that list. The list name
 * comes from the "tbl_navigation" app setting, and every query and table shares the field-name
 * constants. GetShowTreeData, GetTreeData and GetShowMenuData read entries by parent_id. For
 * callers that are not site admins, GetShowTreeData and GetTreeData keep only the entries whose
 * IDs SearchMeunByPower returns; that method merges per-role and per-user rights into one table of
 * navigation_id values. GetTreeData walks descendants recursively, either with one list query per
 * parent (GetTreeChildNode) or over one preloaded table (InitTreeChildNode). The write side
 * inserts an entry unless one with the same parent and link already exists, then grants the
 * creating login a shown right on it; it also deletes by ID and creates the list with its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Configuration;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace SPCommon.Menu
{
    /// <summary>
    /// Derives from SPUpdateManager, overriding CreateList and relying on the inherited
    /// GetListByName, AddCommandOne, DelCommandOne and Context. Each instance reads the list name
    /// once, at construction.
    /// </summary>
    public class SPMainMenu : SPUpdateManager
    {
        /// <summary>
        /// 各字段名称 
        /// </summary>
        public const string strID = "ID";//自增ID
        public const string strtype = "type"; //菜单类型
        public const string strname = "name"; //菜单名称
        public const string strslink = "slink";//链接地址 
        public const string strparent_id = "parent_id";//父节点ID
        public const string strsrc = "src";//图片分类
        /// <summary>
        /// The list column is named "ssort", not "sort". Every Select sort argument and every CAML
        /// field reference uses this value.
        /// </summary>
        public const string strsort = "ssort";//排序
        /// <summary>
        /// Only the position values 'All' and 'Left' pass strPositionFilter. Entries with any other
        /// position are dropped wherever that filter is applied.
        /// </summary>
        public const string strPosition = "position";//位置
     
        /// <summary>
        /// Read once per instance. If the "tbl_navigation" key is missing, ToString on the null
        /// setting throws while the object is being built. If the setting is empty, the query
        /// methods that check listName skip their query and return empty results.
        /// </summary>
        private string listName = System.Configuration.ConfigurationSettings.AppSettings["tbl_navigation"].ToString();
        /// <summary>
        /// Passed as the second argument of web.Lists.Add in CreateList, which is the list's
        /// description, not its title.
        /// </summary>
        private string listShowName = "快速导航表";
        /// <summary>
        /// Uses DataTable.Select expression syntax. When it is combined with "parent_id=0 and", it
        /// is wrapped in parentheses because And binds tighter than Or; without them, every 'Left'
        /// entry at any level would match regardless of parent_id.
        /// </summary>
        private string strPositionFilter = "position = 'All' Or position= 'Left'";
        

        /// <summary>
        /// Returns a flat table with a fixed eight-column schema. Site admins get every entry whose
        /// position is All or Left, at any depth. Other users get only top-level (parent_id 0)
        /// entries that their rights permit. The ref arguments filled by the admin check supply the
        /// user id and roles that the non-admin path passes on.
        /// </summary>
        public DataTable GetShowTreeData()
        {
            DataTable dtreturn = new DataTable();
            dtreturn.Columns.Add(strID, typeof(int));
            dtreturn.Columns.Add(strname, typeof(string));
            dtreturn.Columns.Add(strslink, typeof(string));
            dtreturn.Columns.Add(strtype, typeof(string));
            dtreturn.Columns.Add(strparent_id, typeof(int));
            dtreturn.Columns.Add(strsort, typeof(int));
            dtreturn.Columns.Add(strsrc, typeof(string));
            dtreturn.Columns.Add(strPosition, typeof(string));
            try
            {
                string struserid = "";
                string[] arrRoles = null;
                SPCheckList gCheck = new SPCheckList();
                if (gCheck.IsSiteAdmin(ref struserid, ref arrRoles))
                {
                    DataTable dt = SearchAllData();
                    // A null or empty list still returns the empty eight-column table, so callers
                    // can always bind to the schema.
                    if (dt == null || dt.Rows.Count == 0) return dtreturn;

                    // No sort argument is passed, so rows keep the order of the source table
                    // rather than the ssort order.
                    DataRow[] drs = dt.Select(strPositionFilter);

                    foreach (DataRow dr in drs)
                    {
                        // Values are copied by column name into the typed columns. The source must
                        // contain all eight columns, or the indexer throws, and each value must
                        // convert to the declared int or string type.
                        DataRow newrow = dtreturn.NewRow();
                        newrow[strID] = dr[strID];
                        newrow[strname] = dr[strname];
                        newrow[strslink] = dr[strslink];
                        newrow[strtype] = dr[strtype];
                        newrow[strparent_id] = dr[strparent_id];
                        newrow[strsort] = dr[strsort];
                        newrow[strsrc] = dr[strsrc];
                        newrow[strPosition] = dr[strPosition];
                        dtreturn.Rows.Add(newrow);
                    }
                }
                else
                {
                    // Non-admin path: the rights table holds only navigation_id values. Their
                    // values are turned into an OR query on the list's ID (Counter) field, so only
                    // permitted entries are loaded.
                    DataSet dsright = SearchMeunByPower(struserid, arrRoles);
                    if (dsright != null && dsright.Tables.Count > 0 && dsright.Tables[0].Rows.Count > 0)
                    {
                        DataTable dtright = dsright.Tables[0];
                        SPSearchManager gspsm = new SPSearchManager();
                        DataTable dtpermitted = gspsm.SearchListToTable(listName, SPCommon.SPMgrQuery.RetSPQueryForOr(dtright, "navigation_id", strID, "Counter"));
                        // Only top-level permitted entries are returned. Permitted children are
                        // loaded in dtpermitted but are not copied into the result.
                        DataRow[] drs = dtpermitted.Select("parent_id=0 and (" + strPositionFilter + ")");
                        if (drs == null || drs.Length == 0) return dtreturn;

                        foreach (DataRow dr in drs)
                        {
                            DataRow newrow = dtreturn.NewRow();
                            newrow[strID] = dr[strID];
                            newrow[strname] = dr[strname];
                            newrow[strslink] = dr[strslink];
                            newrow[strtype] = dr[strtype];
                            newrow[strparent_id] = dr[strparent_id];
                            newrow[strsort] = dr[strsort];
                            newrow[strsrc] = dr[strsrc];
                            newrow[strPosition] = dr[strPosition];
                            dtreturn.Rows.Add(newrow);
                        }

                    }
                }

            }
            catch (Exception gex)
            {
                // Any failure in the admin check, the list queries or the copy propagates to the
                // caller. No partial table is returned.
                throw gex;
            }
            return dtreturn;
        }
        /// <summary>
        /// Produces a one-column table whose rows, read in order, form markup. Each top-level entry
        /// opens a Group row, each of its direct children follows as an Item row, and a closing row
        /// ends the group. Only two levels are emitted and no rights are checked. Because
        /// strmenutype is empty, SearchMeunByParentId filters by parent only.
        /// </summary>
        public DataSet GetShowMenuData()//获取可用菜单dataset数据
        {
            string strmenutype = "";
            DataSet dsreturn = new DataSet();
            DataTable dtreturn = new DataTable();
            dtreturn.Columns.Add(strname, typeof(string));
            try
            {
                DataSet dstop = SearchMeunByParentId("0", strmenutype);     
                // When there are no top-level entries, the returned DataSet has no tables at all.
                // On every other path it holds exactly one table, so callers must check
                // Tables.Count.
                if (dstop == null || dstop.Tables.Count == 0 || dstop.Tables[0].Rows.Count == 0) return dsreturn;
                // Top-level groups are filtered by position and sorted by ssort. The children
                // selected below are sorted by ssort but not filtered by position.
                DataRow[] drstop = dstop.Tables[0].Select(strPositionFilter, strsort);
                foreach (DataRow drtop in drstop)
                {
                    DataRow grouprow = dtreturn.NewRow();
                    // The name is XML-escaped so that quotes or ampersands cannot end the Caption
                    // attribute. The ID is numeric and goes in unescaped.
                    grouprow[strname] = "<Group id='" + drtop[strID].ToString() + "' Caption='" + SecurityElement.Escape(drtop[strname].ToString()) + "' >";
                    dtreturn.Rows.Add(grouprow);
                    DataSet dschild = SearchMeunByParentId(drtop[strID].ToString(), strmenutype);
                    if (dschild != null && dschild.Tables.Count > 0 && dschild.Tables[0].Rows.Count > 0)
                    {
                        DataRow[] drchilds = dschild.Tables[0].Select("", strsort);
                        foreach (DataRow childdr in drchilds)
                        {
                            // The URL attribute carries the entry as "AddOneTag[id;name;link]",
                            // name and link escaped. Example: id 12, name Mail, link /mail gives
                            // AddOneTag[12;Mail;/mail].
                            string strthisurl = "AddOneTag[" + childdr[strID].ToString() + ";" + SecurityElement.Escape(childdr[strname].ToString()) + ";" + SecurityElement.Escape(childdr[strslink].ToString()) + "]";
                            // The name is HTML-encoded and then XML-escaped, so one XML parse
                            // still leaves it HTML-encoded, which matches the escaped img markup
                            // beside it. Example: "A&B" becomes "A&amp;B" and then "A&amp;amp;B".
                            string strcaptionname = SecurityElement.Escape(HttpUtility.HtmlEncode(childdr[strname].ToString()));
                            DataRow itemrow = dtreturn.NewRow();
                            // After XML parsing, the Caption value becomes an img tag followed by
                            // two non-breaking spaces and the name. Both the Caption and URL
                            // values end in a space before their closing quote.
                            itemrow[strname] = "<Item id='" + childdr[strID].ToString() + "' Caption='&lt;img alt =&quot;" + strcaptionname + "&quot; onclick=&quot;&quot;height=&quot;7&quot;width=&quot;8&quot; src=&quot;/_layouts/TORDETO_Resources/login/icon_left.gif&quot; style=&quot;cursor: hand;border-style: none&quot; /&gt;&nbsp;&nbsp;" + strcaptionname + " ' URL='" + strthisurl + " ' />";
                            dtreturn.Rows.Add(itemrow);
                        }
                    }

                    // The closing row is added even when the group has no children, so every Group
                    // row has a matching end row.
                    DataRow enddr = dtreturn.NewRow();
                    enddr[strname] = "</Group>";
                    dtreturn.Rows.Add(enddr);
                }
            }
            catch (Exception gex)
            {
                throw gex;
            }
            dsreturn.Tables.Add(dtreturn);
            return dsreturn;
        }
        /// <summary>
        /// 用程序构造左侧树的xml数据
        /// </summary>
        public string GetTreeData()
        {
            // Returns records separated by ";". A node with children is written as
            // "id,parent,name"; a leaf is written as "id,parent,name,link,,blank". Top-level nodes
            // are always written as three fields, and a node's descendants are appended before the
            // node itself. Example: Home (1, parent 0) → Mid (2) → Sub (3, link /s) gives
            // "1,0,Home;3,2,Sub,/s,,blank;2,1,Mid".
            StringBuilder sb = new StringBuilder();
            string strmenutype = "";
            try
            {
                string struserid = "";
                string strRoles = "";
                string[] arrRoles = null;
                // Site admins and the SHAREPOINT\system account take the unfiltered path: every
                // top-level All/Left entry, then all descendants through per-parent list queries.
                // This admin check returns roles as a string, unlike the SPCheckList check in
                // GetShowTreeData.
                if (Common.CommonMethods.IsSiteAdmin(ref struserid, ref strRoles) || struserid.Equals("SHAREPOINT\\system"))
                {
                    DataSet dstop = SearchMeunByParentId("0", strmenutype);
                    if (dstop == null || dstop.Tables.Count == 0 || dstop.Tables[0].Rows.Count == 0) return sb.ToString();
                    DataRow[] drstop = dstop.Tables[0].Select(strPositionFilter, strsort);
                    int inode = 0;
                    foreach (DataRow drtop in drstop)
                    {
                        if (inode != 0)
                            sb.Append(";");
                        inode++;
                        sb.Append(drtop[strID].ToString() + "," + drtop[strparent_id].ToString() + "," + drtop[strname].ToString());
                        // Descendants at every depth come from fresh list queries, and below the
                        // top level no position filter is applied.
                        GetTreeChildNode(ref sb, drtop[strID].ToString(), strmenutype, 1);
                    }
                }
                else
                {
                    // A caller without a resolved user id gets an empty tree rather than an error.
                    if (struserid == null || struserid.Trim() == "") return sb.ToString();

                    // The first profile row supplies the group ids that the user's rights are
                    // inherited from. Without a profile row, the tree is empty.
                    DataTable dtuser = new Common.UserInfo.UserInfo().getUserInfoByUserIDToTable(struserid);
                    if (dtuser == null || dtuser.Rows.Count == 0)
                        return sb.ToString();
                    DataRow druser = dtuser.Rows[0];
                    // Each non-empty profile field adds its value followed by ";". Example:
                    // company "C1" and department "D2", with the rest empty, give "C1;D2;". Split
                    // then yields "C1", "D2" and a trailing "", and that empty element is passed
                    // on as a role id too.
                    String strroleids = "";
                    string strcompany = druser["company"].ToString();
                    strroleids = strcompany == "" ? "" : strcompany + ";";
                    string strfiliale = druser["filiale"].ToString();
                    strroleids += strfiliale == "" ? "" : strfiliale + ";";
                    string strdepartment = druser["department"].ToString();
                    strroleids += strdepartment == "" ? "" : strdepartment + ";";
                    string stroffice = druser["office"].ToString();
                    strroleids += stroffice == "" ? "" : stroffice + ";";
                    string strjobid = druser["JobId"].ToString();
                    strroleids += strjobid == "" ? "" : strjobid + ";";
                    strroleids += druser["OrganizationId"].ToString() == "" ? "" : druser["OrganizationId"] + ";";
                    strroleids += druser["RoleId"].ToString() == "" ? "" : druser["RoleId"] + ";";

                    // When every field is empty, arrRoles stays null, so only the user's own
                    // rights count.
                    if (strroleids.Trim().Length > 0)
                        arrRoles = strroleids.Split(';');

                    DataSet dsright = SearchMeunByPower(struserid, arrRoles);
                    if (dsright != null && dsright.Tables.Count > 0 && dsright.Tables[0].Rows.Count > 0)
                    {
                        DataTable dtright = dsright.Tables[0];
                        SPSearchManager gspsm = new SPSearchManager();
                        // All permitted entries are loaded in one query, and the tree is then
                        // built in memory from that table. A permitted entry whose parent is not
                        // permitted never appears, because the walk starts only at permitted
                        // top-level entries.
                        DataTable dtpermitted = gspsm.SearchListToTable(listName, SPCommon.SPMgrQuery.RetSPQueryForOr(dtright, "navigation_id", strID, "Counter"));
                        // Top-level entries are sorted by ssort so that sibling order matches the
                        // admin path.
                        DataRow[] drstop = dtpermitted.Select("parent_id=0 and (" + strPositionFilter + ")", strsort);
                        if (drstop == null || drstop.Length == 0) return sb.ToString();
                        int inode = 0;
                        foreach (DataRow drtop in drstop)
                        {
                            if (inode != 0)
                                sb.Append(";");
                            inode++;
                            sb.Append(drtop[strID].ToString() + "," + drtop[strparent_id].ToString() + "," + drtop[strname].ToString());
                            // The same table is passed down the recursion, so no further list
                            // queries are made for the children.
                            InitTreeChildNode(ref sb, drtop[strID].ToString(), dtpermitted, 1);
                        }

                    }
                }
            }
            catch (Exception gex)
            {
                throw gex;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 迭代树的子节点
        /// </summary>
        /// <param name="retsb"></param>
        /// <param name="classParentID"></param>
        /// <param name="vtype"></param>
        /// <param name="Iconidx"></param>
        private bool GetTreeChildNode(ref StringBuilder retsb, string classParentID, string vtype, int Iconidx)
        {

            // Returns true when classParentID has at least one child. The caller uses that result
            // to write each child either as a branch or as a leaf with its link. Each visited node
            // costs one list query, and parent_id values must not form a cycle, or the recursion
            // never ends.
            bool bresult = false;
            DataSet ds = SearchMeunByParentId(classParentID, vtype);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                bresult = true;
                // An empty filter selects all rows sorted by ssort. Unlike InitTreeChildNode,
                // there is no position filter here.
                DataRow[] drs = ds.Tables[0].Select("", strsort);
                foreach (DataRow dr in drs)
                {
                    // The child's own subtree is written before the child's record. This is why
                    // descendants precede their parent in the output string.
                    if (!GetTreeChildNode(ref retsb, dr[strID].ToString(), vtype, 2))
                    {
                        retsb.Append(";" + dr[strID].ToString() + "," + classParentID + "," + dr[strname].ToString() + "," + dr[strslink].ToString() + ",,blank");
                    }
                    else
                    {
                        retsb.Append(";" + dr[strID].ToString() + "," + classParentID + "," + dr[strname].ToString());
                    }

                }
            }

            return bresult;


        }
        /// <summary>
        /// 迭代树的子节点
        /// </summary>
        /// <param name="retsb"></param>
        /// <param name="classParentID"></param>
        /// <param name="dtmenu"></param>
        /// <param name="Iconidx"></param>
        private bool InitTreeChildNode(ref StringBuilder retsb, string classParentID, DataTable dtmenu, int Iconidx)
        {
            // Same traversal as GetTreeChildNode, but it selects from the preloaded table and
            // applies the position filter at every level. classParentID is concatenated into the
            // expression unquoted, which works because it always comes from an ID value.
            bool bresult = false;
            DataRow[] drs = dtmenu.Select("parent_id=" + classParentID + " and (" + strPositionFilter + ")", strsort);
            if (drs != null && drs.Length != 0)
            {
                bresult = true;
                foreach (DataRow dr in drs)
                {
                    if (!InitTreeChildNode(ref retsb, dr[strID].ToString(), dtmenu, 2))
                    {
                        retsb.Append(";" + dr[strID].ToString() + "," + classParentID + "," + dr[strname].ToString() + "," + dr[strslink].ToString() + ",,blank");
                    }
                    else
                    {
                        retsb.Append(";" + dr[strID].ToString() + "," + classParentID + "," + dr[strname].ToString());
                    }
                }
            }
            return bresult;
        }

        /// <summary>
        /// 查看用户是否具有 对应模块的权限
        /// </summary>
        /// <param name="struser"></param>
        /// <param name="vid"></param>
        /// <returns></returns>
        public bool GetThisRightForCurrUser(string struser, string vid)
        {
            // Site admins and the system account always pass. An empty user id or a missing
            // profile fails. Otherwise the same profile-derived role list as in GetTreeData goes
            // through SearchMeunByPower, and access is granted only if vid is among the
            // navigation_ids returned.
            bool blreturn = false;
            try
            {
                string struserid = "";
                string strRoles = "";
                string[] arrRoles = null;

                if (Common.CommonMethods.IsSiteAdmin(ref struserid, ref strRoles) || struserid.Equals("SHAREPOINT\\system"))
                {
                    return true;
                }
                if (struserid == null || struserid.Trim() == "") return false;
                Common.UserInfo.UserInfo userinfo = new Common.UserInfo.UserInfo();

                DataTable dt = userinfo.getUserInfoByUserIDToTable(struserid);
                if (dt == null || dt.Rows.Count == 0) return false;
                DataRow druser = dt.Rows[0];
                String strroleids = "";
                string strcompany = druser["company"].ToString();
                strroleids = strcompany == "" ? "" : strcompany + ";";
                string strfiliale = druser["filiale"].ToString();
                strroleids += strfiliale == "" ? "" : strfiliale + ";";
                string strdepartment = druser["department"].ToString();
                strroleids += strdepartment == "" ? "" : strdepartment + ";";
                string stroffice = druser["office"].ToString();
                strroleids += stroffice == "" ? "" : stroffice + ";";
                strroleids += druser["JobId"].ToString() == "" ? "" : druser["JobId"] + ";";
                strroleids += druser["OrganizationId"].ToString() == "" ? "" : druser["OrganizationId"] + ";";
                strroleids += druser["RoleId"].ToString() == "" ? "" : druser["RoleId"] + ";";

                if (strroleids.Trim().Length > 0)
                    arrRoles = strroleids.Split(';');
                DataSet dsright = SearchMeunByPower(struserid, arrRoles);
                if (dsright != null && dsright.Tables.Count > 0 && dsright.Tables[0].Rows.Count > 0)
                {
                    // Single quotes are doubled so that vid stays inside the filter literal.
                    // Example: "5" gives navigation_id='5'.
                    string strvid = vid == null ? vid : vid.Replace("'", "''");
                    DataRow[] drs = dsright.Tables[0].Select("navigation_id='" + strvid + "'");
                    if (drs != null && drs.Length > 0)
                        blreturn = true;
                }


            }
            catch (Exception gex)
            {
                throw gex;
            }
            return blreturn;
        }
        /// <summary>
        /// 登陆后  查看该用户  各角色对应的菜单信息
        /// </summary>
        /// <param name="sUserId"></param>
        /// <param name="arrRoleIds"></param>
        /// <returns></returns>
        public DataSet SearchMeunByPower(string sUserId, string[] arrRoleIds)
        {
            // Merges rights into a single table of visible navigation_id values. A user row with
            // isshow=1 grants an entry. A role grant with isshow "1" counts unless one of the
            // user's own rows for that entry has isshow other than 1. Example: user {5:1, 7:0} and
            // roles {7:1, 9:1} give {5, 9}. sUserId must not be null, because Equals is called on
            // it.
            DataSet dsreturn = new DataSet();
            DataTable dtrightuser = new DataTable();
            if (!sUserId.Equals(""))
            {
                Common.User.SPCMDUser cmduser = new Common.User.SPCMDUser();
                dtrightuser = cmduser.SearchByUserId(sUserId);               
            }

            DataTable dtroleright = new DataTable();
            // The isshow column is stored as a string so that the "1".Equals comparisons below
            // match whatever type the source rows use.
            CreatePowerTable2(dtroleright);
            Common.User.SPCMDRole cmdrole = new Common.User.SPCMDRole();          
            if (arrRoleIds != null && arrRoleIds.Length > 0)
            {
                foreach (string strroleid in arrRoleIds)
                {
                    DataTable dtright = cmdrole.SearchByRoleId(strroleid);
                    if (dtright != null && dtright.Rows.Count > 0)
                    {
                        foreach (DataRow drw in dtright.Rows)
                        {
                            // Deduplicates across roles by navigation_id with a linear scan,
                            // keeping the first shown grant. A hidden grant is never stored, so a
                            // later role can still grant the same entry.
                            bool bexist = false;
                            foreach (DataRow dr in dtroleright.Rows)
                            {
                                if (dr["navigation_id"].ToString().Equals(drw["navigation_id"].ToString()))
                                {
                                    bexist = true;
                                    break;
                                }
                            }
                            if (bexist == false)
                            {
                                if ("1".Equals(drw["isshow"].ToString()))
                                {
                                    DataRow newrow = dtroleright.NewRow();
                                    newrow["navigation_id"] = drw["navigation_id"];
                                    newrow["isshow"] = drw["isshow"];
                                    dtroleright.Rows.Add(newrow);
                                }
                            }

                        }
                    }
                }
            }
            DataTable dtmenuids = new DataTable();
            CreatPowerTable(dtmenuids);
            DataRow[] drsshown = null;
            DataRow[] drshidden = null;
            if (dtrightuser != null && dtrightuser.Rows.Count > 0)
            {
              // Only user rows with isshow=1 grant visibility; the other user rows deny the entry
              // even where a role grants it.
              drsshown = dtrightuser.Select("isshow=1");
              // The user's non-shown rows are kept as a deny list, which is checked against each
              // role grant below.
              drshidden = dtrightuser.Select("isshow<>1");
            }
            if (drsshown != null && drsshown.Length > 0)
            {
                foreach (DataRow druser in drsshown)
                {
                    // The id is inserted unquoted into the expression, so navigation_id values
                    // must be numeric. This check keeps each id only once in the result.
                    if (dtmenuids.Select("navigation_id =" + druser["navigation_id"].ToString()).Length == 0)
                    {
                        DataRow newrow = dtmenuids.NewRow();
                        newrow["navigation_id"] = druser["navigation_id"];
                        dtmenuids.Rows.Add(newrow);
                    }
                }
            }
            if (dtroleright != null && dtroleright.Rows.Count > 0)
            {
                foreach (DataRow drrole in dtroleright.Rows)
                {
                    if (dtmenuids.Select("navigation_id =" + drrole["navigation_id"].ToString()).Length == 0)
                    {
                        // The role grant is added only if the user has no hidden row for the same
                        // navigation_id. The user's own setting therefore overrides all of the
                        // roles.
                        if ("1".Equals(drrole["isshow"].ToString()) && (drshidden == null || !drshidden.Any(d => d["navigation_id"].ToString().Equals(drrole["navigation_id"].ToString()))))
                        {
                            DataRow newrow = dtmenuids.NewRow();
                            newrow["navigation_id"] = drrole["navigation_id"];
                            dtmenuids.Rows.Add(newrow);
                        }
                    }
                }
            }
            // The result is always one table with a single int column, and it is empty when
            // nothing is granted.
            dsreturn.Tables.Add(dtmenuids);
            return dsreturn;

        }
        /// <summary>
        /// 查询用户拥有的显示菜单信息
        /// </summary>
        /// <param name="strmyparentid"></param>
        /// <param name="strmytype"></param>
        /// <returns></returns>
        public DataSet SearchMeunByParentId(string strmyparentid, string strmytype)
        {
            // Returns the list's entries whose parent_id equals strmyparentid, additionally
            // matching type when strmytype is not blank. A non-integer parent id or an empty list
            // name returns a DataSet with no tables.
            DataSet dsReturn = new DataSet();
            try
            {
                int intparentid = 0;
                if (int.TryParse(strmyparentid, out intparentid) && listName != "")
                {
                    SPQuery spquery = new SPQuery();
                    // Requests only the eight mapped fields, so the returned rows carry the
                    // columns that the callers index by name.
                    spquery.ViewFields = string.Format(@"<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/>", strID, strtype, strname, strslink, strparent_id, strsrc, strsort, strPosition);

                    StringBuilder sbwhere = new StringBuilder();
                    if (strmytype.Trim() != "")
                    {

                        // Placeholders: {0} is the parent value, {1} the type value, {2} the
                        // parent field name and {3} the type field name. The parent value is
                        // inserted unescaped because TryParse has already proved it to be an
                        // integer.
                        sbwhere.Append(@"<Where>
                              <And>
                                 <Eq>
                                    <FieldRef Name='{2}' />
                                    <Value Type='Number'>{0}</Value>
                                 </Eq>
                                 <Eq>
                                    <FieldRef Name='{3}' />
                                    <Value Type='Text'>{1}</Value>
                                 </Eq>
                              </And>
                           </Where>");
                        spquery.Query = string.Format(sbwhere.ToString(), strmyparentid, SecurityElement.Escape(strmytype), strparent_id, strtype);
                    }
                    else
                    {
                        sbwhere.Append(@"<Where>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Number'>{0}</Value>
                                 </Eq>
                           </Where>");
                        // Only the parent condition is used here. It is a Number comparison, so
                        // "0" selects the top-level entries.
                        spquery.Query = string.Format(sbwhere.ToString(), strmyparentid, strparent_id);
                    }
                    SPSearchManager spsm = new SPSearchManager();
                    dsReturn = spsm.SearchListToDataSet(listName, spquery);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dsReturn;
        }
        /// <summary>
        /// 根据类型查询对应的菜单
        /// </summary>
        /// <param name="vType"></param>
        /// <returns></returns>
        public string SearchOneMeunByType(string vType)
        {
            // Returns "id,name,link" for the first entry whose type equals vType, or "" when vType
            // is blank or nothing matches. The type is XML-escaped before it goes into the CAML
            // text.
            string strreturn = "";
            if (vType == null || vType.Trim().Equals("")) return strreturn;
            try
            {

                SPQuery spquery = new SPQuery();
                spquery.ViewFields = string.Format(@"<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/>", strID, strtype, strname, strslink, strparent_id, strsrc, strsort, strPosition);

                StringBuilder sbwhere = new StringBuilder();

                sbwhere.Append(@"<Where>
                             <Eq>
                                <FieldRef Name='{1}' />
                                <Value Type='Text'>{0}</Value>
                             </Eq>
                       </Where>");
                // {0} is the escaped type value and {1} the type field name.
                spquery.Query = string.Format(sbwhere.ToString(), SecurityElement.Escape(vType), strtype);
                SPSearchManager spsm = new SPSearchManager();
                DataTable dt = spsm.SearchListToTable(listName, spquery);
                if (dt != null && dt.Rows.Count > 0)
                    strreturn = dt.Rows[0][strID].ToString() + "," + dt.Rows[0][strname].ToString() + "," + dt.Rows[0][strslink].ToString();

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return strreturn;
        }
        /// <summary>
        /// 查询是否存在 一个菜单ID
        /// </summary>
        /// <param name="vParentID"></param>
        /// <param name="vsLink"></param>
        /// <returns></returns>
        public bool IsExistOneMeun(string vParentID, string vsLink)
        {

            bool bolreturn = false;
            // True when at least one entry has exactly this parent_id and this link. A blank
            // parent id returns false without querying. Only the ID field is requested, because
            // just the row count matters.
            if (vParentID == null || vParentID.Trim().Equals("")) return bolreturn;
            try
            {

                SPQuery spquery = new SPQuery();
                spquery.ViewFields = string.Format(@"<FieldRef Name='{0}'/>", strID);
                StringBuilder sbwhere = new StringBuilder();

                sbwhere.Append(@"<Where>
                            <And>
                             <Eq>
                                <FieldRef Name='{1}' />
                                <Value Type='Number'>{0}</Value>
                             </Eq>
                            <Eq>
                                <FieldRef Name='{3}' />
                                <Value Type='Text'>{2}</Value>
                             </Eq>
                            </And>
                       </Where>");
                // Both values are XML-escaped. The parent is compared as a Number and the link as
                // Text.
                spquery.Query = string.Format(sbwhere.ToString(), SecurityElement.Escape(vParentID), strparent_id, SecurityElement.Escape(vsLink), strslink);
                SPSearchManager spsm = new SPSearchManager();
                DataTable dt = spsm.SearchListToTable(listName, spquery);
                if (dt != null && dt.Rows.Count > 0)
                    bolreturn = true;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return bolreturn;
        }
        /// <summary>
        /// 查询指定ID的DataRow
        /// </summary>
        /// <param name="vParentID"></param>
        /// <param name="vsLink"></param>
        /// <returns></returns>
        public DataRow GetOneMeun(string vParentID, string vsLink)
        {

            // Runs the same parent-plus-link query as IsExistOneMeun but returns the first
            // matching row with all eight fields, or null. AddData relies on it to avoid inserting
            // a duplicate entry.
            DataRow drreturn = null;
            if (vParentID == null || vParentID.Trim().Equals("")) return drreturn;
            try
            {

                SPQuery spquery = new SPQuery();
                spquery.ViewFields = string.Format(@"<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/>", strID, strtype, strname, strslink, strparent_id, strsrc, strsort, strPosition);

                StringBuilder sbwhere = new StringBuilder();

                sbwhere.Append(@"<Where>
                            <And>
                             <Eq>
                                <FieldRef Name='{1}' />
                                <Value Type='Number'>{0}</Value>
                             </Eq>
                            <Eq>
                                <FieldRef Name='{3}' />
                                <Value Type='Text'>{2}</Value>
                             </Eq>
                            </And>
                       </Where>");
                spquery.Query = string.Format(sbwhere.ToString(), SecurityElement.Escape(vParentID), strparent_id, SecurityElement.Escape(vsLink), strslink);
                SPSearchManager spsm = new SPSearchManager();
                DataTable dt = spsm.SearchListToTable(listName, spquery);
                if (dt != null && dt.Rows.Count > 0)
                    drreturn = dt.Rows[0];
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return drreturn;
        }
        /// <summary>
        /// 查询菜单对应的 隶属关系  递归
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="nindex"></param>
        /// <returns></returns>
        public string SearchMeunSubToMainByid(string vid, int nindex)
        {
            // Builds a breadcrumb as li elements by walking from entry vid up through its parents.
            // The recursion stops at parent_id 0, at a non-numeric parent, or at an ID that no
            // longer exists. Callers pass nindex 0 so that only the starting entry gets class
            // 'current'.
            string strreturn = "";
            if (vid == null || vid.Trim().Equals("")) return strreturn;
            try
            {

                SPQuery spquery = new SPQuery();
                spquery.ViewFields = string.Format(@"<FieldRef Name='{0}'/><FieldRef Name='{1}'/><FieldRef Name='{2}'/><FieldRef Name='{3}'/><FieldRef Name='{4}'/><FieldRef Name='{5}'/><FieldRef Name='{6}'/><FieldRef Name='{7}'/>", strID, strtype, strname, strslink, strparent_id, strsrc, strsort, strPosition);

                StringBuilder sbwhere = new StringBuilder();

                sbwhere.Append(@"<Where>
                             <Eq>
                                <FieldRef Name='{1}' />
                                <Value Type='Counter'>{0}</Value>
                             </Eq>
                       </Where>");
                // ID is compared as a Counter, the list's auto-numbered field.
                spquery.Query = string.Format(sbwhere.ToString(), SecurityElement.Escape(vid), strID);
                SPSearchManager spsm = new SPSearchManager();
                DataTable dt = spsm.SearchListToTable(listName, spquery);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // nindex counts depth from the starting entry. Example: Docs (4, parent 1)
                    // under Home (1, parent 0), called with (4, 0), gives "<li>Home</li><li> &gt;
                    // </li><li class='current'>Docs</li>".
                    nindex++;
                    string strparentid = dt.Rows[0][strparent_id].ToString();
                    string strparentpath = "";
                    int iparentid = 0;
                    if (int.TryParse(strparentid, out iparentid) && iparentid != 0)
                    {
                        strparentpath = SearchMeunSubToMainByid(strparentid, nindex);
                    }
                    // Names are HTML-encoded because they are written straight into the li markup.
                    string strnodename = HttpUtility.HtmlEncode(dt.Rows[0][strname].ToString());
                    if (strparentpath != "")
                    {
                        // The parent path goes first, so ancestors read left to right, ending with
                        // this entry.
                        if (nindex == 1)
                            strreturn = strparentpath + "<li> &gt; </li><li class='current'>" + strnodename + "</li>";
                        else
                            strreturn = strparentpath + "<li> &gt; </li><li>" + strnodename + "</li>";
                    }
                    else
                    {
                        if (nindex == 1)
                            strreturn = "<li class='current'>" + strnodename + "</li>";
                        else
                            strreturn = "<li>" + strnodename + "</li>";
                    }

                }

            }
            catch (Exception ex)
            {

                throw ex;
            }

            return strreturn;
        }

        /// <summary>
        /// 查询菜单表 所有的数据
        /// </summary>
        /// <returns></returns>
        public DataTable SearchAllData()
        {
            // Returns every row of the list, or an empty table with no columns when the list name
            // is empty.
            DataTable dtReturn = new DataTable();
            try
            {
                if (listName != "")
                {
                    SPSearchManager spsm = new SPSearchManager();
                    dtReturn = spsm.GetAllDataToTable(listName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dtReturn;
        }

        /// <summary>
        /// 获取所有菜单的维护权限信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetAuthoryMenus(string sUserId, string[] ArrRoles)
        {
            // Returns every entry with an added "isshow" column. Role rights are applied first and
            // the user's own rights after them, so the user's setting wins for any entry both
            // cover. Among role rows, a later row overwrites an earlier one. Entries with no
            // rights keep DBNull in isshow.
            DataTable dtMenus = SearchAllData();
            dtMenus.Columns.Add("isshow");

            try
            {

                DataTable dtUserRights = null;
                if (sUserId != null && !sUserId.Equals(""))
                {
                    Common.User.SPCMDUser cmduser = new Common.User.SPCMDUser();
                    dtUserRights = cmduser.SearchByUserId(sUserId);
                }
                if (ArrRoles != null && ArrRoles.Length > 0)
                {
                    DataTable dtRoles = new DataTable();
                    dtRoles.Columns.Add("role_id");
                    foreach (string strroleid in ArrRoles)
                    {
                        // Skips blank role ids, such as the trailing empty element that results
                        // from splitting a ";"-terminated role string.
                        if (strroleid == null || strroleid.Equals("")) continue;
                        DataRow rolerow = dtRoles.NewRow();
                        rolerow["role_id"] = strroleid;
                        dtRoles.Rows.Add(rolerow);
                    }
                    SPSearchManager spsm = new SPSearchManager();
                    // One OR query fetches all role rights at once, matching role_id as Text. This
                    // list name is fixed, unlike listName, which comes from configuration.
                    DataTable dtRoleRights = spsm.SearchListToTable("tbl_navigation_role_powers", SPCommon.SPMgrQuery.RetSPQueryForOr(dtRoles, "role_id", "role_id", "Text"));
                    if (dtRoleRights != null && dtRoleRights.Rows.Count > 0)
                    {
                        foreach (DataRow dra in dtRoleRights.Rows)
                        {
                            string strrolemenuid = dra["navigation_id"].ToString();
                            foreach (DataRow drmenu in dtMenus.Rows)
                            {
                                if (strrolemenuid.Equals(drmenu[strID].ToString()))
                                {
                                    drmenu["isshow"] = dra["isshow"].ToString();
                                }
                            }
                        }
                    }
                }
                // User rights are applied after role rights so that they override them.
                if (dtUserRights != null && dtUserRights.Rows.Count > 0)
                {
                    foreach (DataRow dr1 in dtUserRights.Rows)
                    {
                        string strusermenuid = dr1["navigation_id"].ToString();
                        foreach (DataRow drmenu in dtMenus.Rows)
                        {
                            if (strusermenuid.Equals(drmenu[strID].ToString()))
                            {
                                drmenu["isshow"] = dr1["isshow"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dtMenus;
        }

        /// <summary>
        /// 添加菜单*
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="strloginname"></param>
        /// <returns></returns>
        public string AddData(DataTable dt, string strloginname)
        {

            // Uses only the first row of dt. If an entry with the same parent_id and link already
            // exists, its ID is returned and nothing is inserted. In either case the login then
            // gets a right on that ID with isshow true. Returns "" for a null or empty table.
            string strRetID = "";
            if (dt == null || dt.Rows.Count == 0) return strRetID;
            try
            {
                DataRow dr = GetOneMeun(dt.Rows[0][strparent_id].ToString(), dt.Rows[0][strslink].ToString());
                if (dr == null)
                {
                    strRetID = AddCommandOne(dt, listName).ToString();
                }
                else
                {
                    strRetID = dr[strID].ToString();
                }


                SPMenuRight gmr = new SPMenuRight();
                // Looks up an existing right for this login and entry, so a repeated add updates
                // that right instead of creating a second one.
                DataTable dtuserright = gmr.SearchByUserIdAndMenuId(strloginname, strRetID, gmr.listpowersName);
                if (dtuserright !=null && dtuserright.Rows.Count>0)
                {
                    DataTable dtparam = new DataTable();
                    dtparam.Columns.Add(strID, typeof(int));
                    dtparam.Columns.Add("isshow", typeof(bool));
                    DataRow newrow = dtparam.NewRow();
                    // The update is keyed by the right row's own ID, not by the menu entry's ID.
                    newrow[strID] = dtuserright.Rows[0][strID].ToString();
                    newrow["isshow"] = true;
                    dtparam.Rows.Add(newrow);
                    gmr.UpdData(dtparam, gmr.listpowersName);
                }
                else
                {
                    DataTable dtparam = new DataTable();
                    gmr.CreateTable(dtparam);
                    // The ID column comes from the rights schema built by CreateTable. It is
                    // removed so that the added row carries no ID value.
                    dtparam.Columns.Remove(strID);

                    DataRow newrow = dtparam.NewRow();
                    newrow["user_id"] = strloginname;
                    newrow["navigation_id"] = strRetID;
                    newrow["isshow"] = true;
                    dtparam.Rows.Add(newrow);
                    gmr.AddData(dtparam, gmr.listpowersName);
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRetID;

        }
        /// <summary>
        /// 删除菜单
        /// </summary>
        /// <param name="sLid"></param>
        /// <returns></returns>
        public int DelData(string sLid)
        {
            // Deletes the entries whose ID equals sLid and returns DelCommandOne's result, or 0
            // when the list name is empty. Entries whose parent_id points to the deleted ID are
            // not touched.
            int iret = 0;
            SPQuery spquery = new SPQuery();
            StringBuilder sbwhere = new StringBuilder();
            sbwhere.Append(@"<Where>
                                 <Eq>
                                    <FieldRef Name='{1}' />
                                    <Value Type='Counter'>{0}</Value>
                                 </Eq>
                           </Where>");
            // The value is XML-escaped before going into the CAML, and ID is compared as a
            // Counter.
            spquery.Query = string.Format(sbwhere.ToString(), SecurityElement.Escape(sLid), strID);
            try
            {
                if (listName != "")
                {
                    iret = DelCommandOne(spquery, listName);
                }

            }
            catch (Exception ex)
            {
                iret = 0;
                throw ex;
            }

            return iret;
        }



        /// <summary>  
        /// 创建列表;参数:slistName:要创建列表的名称
        /// </summary> 
        protected override SPList CreateList(string slistName)
        {
            // Creates the list on the root web of the current site, with unsafe updates allowed
            // while the list and its fields are added.
            SPWeb web = SPControl.GetContextSite(Context).RootWeb;
            web.AllowUnsafeUpdates = true;

            //设置列表的Guid.  
            Guid listInstanceId = web.Lists.Add(slistName, listShowName, SPListTemplateType.Announcements);
            // The list is opened by the Guid that Add returns, rather than by name. It is shown on
            // the quick launch.
            SPList list = web.Lists[listInstanceId];
            list.OnQuickLaunch = true;

            //菜单类型
            SPField Typefield = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strtype);
            list.Fields.Add(Typefield);
            Typefield.Hidden = false;
            //菜单名称
            SPField namefield = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strname);
            list.Fields.Add(namefield);
            namefield.Hidden = false;
            //链接地址
            SPField slinkfield = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strslink);
            list.Fields.Add(slinkfield);
            slinkfield.Hidden = false;
            //父菜单id
            SPField topfield = list.Fields.CreateNewField(SPFieldType.Number.ToString(), strparent_id);
            list.Fields.Add(topfield);
            topfield.Hidden = false;
            //图片分类
            SPField srcfield = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strsrc);
            list.Fields.Add(srcfield);
            srcfield.Hidden = false;
            //排序
            SPField ssortfield = list.Fields.CreateNewField(SPFieldType.Number.ToString(), strsort);
            list.Fields.Add(ssortfield);
            ssortfield.Hidden = false;
            //位置
            SPField positionfield = list.Fields.CreateNewField(SPFieldType.Text.ToString(), strPosition);
            list.Fields.Add(positionfield);
            positionfield.Hidden = false;

            // Update persists the list settings changed above.
            list.Update();

            web.AllowUnsafeUpdates = false;

            return list;
        }
        /// <summary>
        /// 创建表
        /// </summary>
        /// <returns></returns>
        public string CreateTable()
        {
            // Returns a status message built from the list name: already exists, created, failed,
            // or an error. Exceptions are caught and turned into the error message instead of
            // being thrown.
            string strmsg = "";
            try
            {

                if (GetListByName(listName) != null)
                {
                    strmsg += listName + "  已经存在！";
                }
                else if (CreateList(listName) != null)
                {
                    strmsg += listName + "  创建成功！";
                }
                else
                {
                    strmsg += listName + "  创建失败！";
                }
            }
            catch
            {
                strmsg += listName + "  发生错误！";
            }
            return strmsg;
        }
        /// <summary>
        /// 创建表结构
        /// </summary>
        public void CreateTable(DataTable dt)
        {
            // Clears any existing rows and columns, then builds the full eight-column schema,
            // including ID, in the list's field order.
            dt.Rows.Clear();
            dt.Columns.Clear();

            dt.Columns.Add(strID, typeof(int));
            dt.Columns.Add(strtype, typeof(string));
            dt.Columns.Add(strname, typeof(string));
            dt.Columns.Add(strslink, typeof(string));
            dt.Columns.Add(strparent_id, typeof(int));
            dt.Columns.Add(strsrc, typeof(string));
            dt.Columns.Add(strsort, typeof(int));
            dt.Columns.Add(strPosition, typeof(string));

        }
        /// <summary>
        /// 用于新增数据 创建表
        /// </summary>
        public void CreateTableForIns(DataTable dt)
        {
            // Same schema as CreateTable without ID, for rows being inserted.
            dt.Rows.Clear();
            dt.Columns.Clear();

            dt.Columns.Add(strtype, typeof(string));
            dt.Columns.Add(strname, typeof(string));
            dt.Columns.Add(strslink, typeof(string));
            dt.Columns.Add(strparent_id, typeof(int));
            dt.Columns.Add(strsrc, typeof(string));
            dt.Columns.Add(strsort, typeof(int));
            dt.Columns.Add(strPosition, typeof(string));

        }
        /// <summary>
        /// Single int column, used for the merged result of SearchMeunByPower.
        /// </summary>
        public void CreatPowerTable(DataTable dt)
        {
            dt.Rows.Clear();
            dt.Columns.Clear();
            dt.Columns.Add("navigation_id", typeof(int));
        }
        /// <summary>
        /// Holds role grants during the merge. isshow is kept as a string, as the role rows provide
        /// it.
        /// </summary>
        public void CreatePowerTable2(DataTable dt)
        {
            dt.Rows.Clear();
            dt.Columns.Clear();
            dt.Columns.Add("navigation_id", typeof(int));
            dt.Columns.Add("isshow", typeof(string));
        }
    }
}
