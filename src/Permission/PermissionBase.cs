/*
 * Decides whether the current user may see or edit each named function of a workflow form at one
 * stage. The constructor loads everything in order: the account, the workflow role groups the user
 * belongs to, a map from function name to item id for the stage, and the permission rows queried
 * by workflow, stage, roles and close code. Subclasses answer Visiblable and Writeable per
 * function name, and GetOptionValue finds the function's item id and checks whether any loaded row
 * grants the option. Failures while loading permission rows go to the site log instead of being
 * thrown, which leaves the list empty or partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CodeArt.SharePoint.CamlQuery;
using Microsoft.SharePoint;
using Common;

namespace SPCommon.Permission
{
    /// <summary>
    /// 判断表單模式基底
    /// </summary>
    public abstract class PermissionBase
    {
        #region Field and Property

        //defult value
        internal static readonly string StatusId_Default = "0";
        /// <summary>
        /// The shorter constructors pass "0" as status and close code. GetData also falls back to
        /// CloseCode_Default when the given close code matches no rows.
        /// </summary>
        internal static readonly string CloseCode_Default = "0";

        /// <summary>
        /// Holds one entity per permission row loaded in the constructor, so one item can appear
        /// several times, once per matching role. ConventToEntity always returns a list, so this is
        /// empty rather than null when loading fails.
        /// </summary>
        protected readonly List<PermissionEntity> entity;
        /// <summary>
        /// Maps function name to item id for the workflow stage and is filled by GetItem. When two
        /// items share a name, the first one read keeps it.
        /// </summary>
        protected readonly Dictionary<string, string> itemsDict;

        readonly string formId;
        readonly string currentUserId;
        readonly string wfId;
        string statusId;
        string closeCode;
        /// <summary>
        /// The workflow's role group names (tbl_permission_rolegroup) that the current user is a
        /// member of, set in the constructor before GetData reads it.
        /// </summary>
        readonly List<string> roleList;

        /// <summary>
        /// 表單編號
        /// </summary>
        protected string FormId { get { return this.formId; } }

        /// <summary>
        /// 使用者帳號
        /// </summary>
        protected string CurrentUserId { get { return this.currentUserId; } }

        /// <summary>
        /// 流程編號 wf_num
        /// </summary>
        protected string WfId { get { return this.wfId; } }

        /// <summary>
        /// 流程階段編號 status_id
        /// </summary>
        protected string StatusId { get { return this.statusId; } }

        /// <summary>
        /// 當前簽核者簽核碼 close_code
        /// </summary>
        protected string CloseCode { get { return this.closeCode; } }

        /// <summary>
        /// 當前使用者角色
        /// </summary>
        protected List<string> RoleList { get { return this.roleList; } }

        /// <summary>
        /// 權限表單
        /// </summary>
        protected List<PermissionEntity> PermissionList { get { return this.entity; } }

        /// <summary>
        /// 表單功能項目
        /// </summary>        
        public Dictionary<string, string> ItemsDict { get { return itemsDict; } }

        /// <summary>
        /// 預設 CamlExpression, where [WfId] and [StatusId] and Role
        /// </summary>
        private CamlExpression BuildBasicCaml
        {
            // Builds wf_id AND status_id AND (role1 OR role2 ...); with no roles the role clause
            // is left out, and GetOptionValue answers false for a user with no role.
            get
            {
                // Each read builds a new expression, so GetData can read the property again to
                // start its fallback query without the first close-code clause.
                CamlExpression exp = null;

                #region 流程編號

                QueryField fld_wfid = new QueryField(PermissionContent.strwf_id);
                exp = fld_wfid.Equal(WfId);

                #endregion

                #region 流程階段編號

                QueryField fld_statusId = new QueryField(PermissionContent.strstatus_id);
                exp = exp & fld_statusId.Equal(StatusId);

                #endregion

                #region Role

                CamlExpression expRole = null;
                QueryField fld_RoleId = new QueryField(PermissionContent.strrole_name);

                foreach (string role in RoleList)
                {
                    if (expRole == null)
                        expRole = fld_RoleId.Equal(role);
                    else
                        expRole = expRole | fld_RoleId.Equal(role);
                }
                if (expRole != null)
                    exp = exp & expRole;

                #endregion

                return exp;
            }
        }

        #endregion


        /// <summary>
        /// 權限表單        
        /// </summary>        
        /// <param name="wfId">流程編號</param>        
        /// <param name="formId">表單編號</param>        
        public PermissionBase(string wfId, string formId)
            : this(wfId, formId, StatusId_Default)
        {
        }

        /// <summary>
        /// 權限表單        
        /// </summary>        
        /// <param name="wfId">流程編號</param>
        /// <param name="formId">表單編號</param>
        /// <param name="statusId">流程階段編號</param>
        public PermissionBase(string wfId, string formId, string statusId)
            : this(wfId, formId, statusId, CloseCode_Default)
        {
        }

        /// <summary>
        /// 權限表單        
        /// </summary>        
        /// <param name="wfId">流程編號</param>
        /// <param name="formId">表單編號</param>
        /// <param name="statusId">流程階段編號</param>
        /// <param name="closeCode">簽核編號</param>
        public PermissionBase(string wfId, string formId, string statusId, string closeCode)
        {
            this.wfId = wfId;
            this.formId = formId;
            this.statusId = statusId;
            this.closeCode = closeCode;

            currentUserId = CommonMethods.IdentityName();
            SPGroupCollection groups = SPContext.Current.Web.CurrentUser.Groups;
            // Keeps the workflow's role group names that exactly equal a name among the user's
            // SharePoint groups, in the order GetRoleGroupName returns them. For example, workflow
            // groups [Reviewer, Approver] and user groups [Approver, Staff] give [Approver].
            // SPContext.Current must be set before this runs.
            roleList = PermissionRoleGroup.GetRoleGroupName(wfId).FindAll(name => Enumerable.Range(0, groups.Count).Any(i => groups[i].Name == name));
            // itemsDict depends only on wfId and statusId, so it is filled even when the user has
            // no role.
            itemsDict = GetItem(wfId, statusId);
            // GetData must run last, because its query reads WfId, StatusId, CloseCode and
            // RoleList, all assigned above.
            entity = ConventToEntity(GetData());                    
        }

        #region 抽象方法

        /// <summary>
        /// The function argument is a function name as keyed in ItemsDict, not an item id.
        /// </summary>
        public abstract bool Visiblable(string function);

        public abstract bool Writeable(string function);

        /// <summary>
        /// 取得權限判斷值
        /// </summary>
        /// <param name="function">功能名稱</param>
        /// <param name="option">功能選項</param>
        /// <returns>true or false</returns>
        protected virtual bool GetOptionValue(string function, PermissionOption option)
        {
            bool flag = false;            
            IEnumerable<PermissionEntity> ie;            
            string itemId = string.Empty;
            
            #region 檢查值
            
            // A function name absent from ItemsDict leaves itemId empty, and the check below turns
            // that into false. A user with no role or an empty permission list gives false as
            // well.
            if (ItemsDict.ContainsKey(function))
                itemId = ItemsDict[function];             

            //無任何角色資訊和權限資料
            if (RoleList.Any() == false || PermissionList == null || PermissionList.Any() == false || string.IsNullOrEmpty(itemId))
                return flag;
            
            #endregion

            // Rows from all of the user's roles are pooled, so one granting row is enough. For
            // example, item 5 with visible false for role A and true for role B gives true. Any
            // option other than these two cases returns false.
            switch (option)
            {
                case PermissionOption.Visiblable:
                    ie = PermissionList.Where(list => list.ItemId == itemId && list.Visiblable == true);
                    if (ie.Any())
                        flag = true;

                    break;
                case PermissionOption.Writeable:
                    ie = PermissionList.Where(list => list.ItemId == itemId && list.Writeable == true);
                    if (ie.Any())
                        flag = true;
                    
                    break;
            }
            
            return flag;
        }

        #endregion

        //CamlExpression, where CloseCode = value
        private CamlExpression BuildCloseCodeCaml(string value)
        {
            QueryField fld_CloseCode = new QueryField(PermissionContent.strclose_code);                         
            return fld_CloseCode.Equal(value);
        }

        /// <summary>
        /// 查詢權限表單
        /// </summary>
        private DataTable GetData()
        {
            DataTable data = null;            
            SPSearchManager search = new SPSearchManager();
            
            try
            {                
                #region 查詢sharepoint list item

                // The first query uses the close code given to the constructor.
                CamlExpression exp = BuildBasicCaml;
                exp = exp & BuildCloseCodeCaml(CloseCode);                
                               
                SPQuery query = new SPQuery();
                query.Query = exp.ToString();

                data = search.SearchListToTable(PermissionContent.listName, query);                

                #endregion

                #region query by default close code
                // A second query runs only when the first found nothing and the close code differs
                // from the default. For example, close code "3" with no rows is retried with "0",
                // whose rows then supply the permissions. With close code "0" there is no retry.
                if (data == null || data.Rows.Count == 0)
                {
                    if (!CloseCode_Default.Equals(CloseCode))
                    {
                        exp = BuildBasicCaml;  //reset exp
                        exp = exp & BuildCloseCodeCaml(CloseCode_Default);
                        
                        query = new SPQuery();
                        query.Query = exp.ToString();
                
                        data = search.SearchListToTable(PermissionContent.listName, query);  
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // On failure data stays null, or keeps the first query's empty result if only the
                // retry failed. ConventToEntity then logs its own error for a null table and
                // returns an empty list.
                WriteError("PermissionBase: GetData", ex.Message, ex.StackTrace);
            }
                        
            return data;
        }

        /// <summary>
        /// 查詢表單功能一覽
        /// </summary>
        /// <param name="wfId">流程編號</param>
        /// <param name="statusId">流程階段編號</param>
        private Dictionary<string, string> GetItem(string wfId, string statusId)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            DataTable table = PermissionItem.GetItems(wfId, statusId);

            string itemId, itemName;
            foreach (DataRow row in table.Rows)
            {
                itemId = row[PermissionItem.stritem_id].ToString();
                itemName = row[PermissionItem.stritem_name].ToString();

                // Duplicate names keep the first row's id. For example, rows (7, Save) then (9,
                // Save) map Save to 7.
                if (!list.ContainsKey(itemName))
                    list.Add(itemName, itemId);
            }

            return list;
        }

        /// <summary>
        /// convert DataTable to PermissionEntity List
        /// </summary>
        private List<PermissionEntity> ConventToEntity(DataTable dt)
        {
            List<PermissionEntity> list = new List<PermissionEntity>();

            try
            {
                #region 轉換權限表單

                bool writable;
                bool visiblable;
                string item_id;
                // Each row becomes one entity, with no merging by item id. An error inside the
                // loop is logged, and the entities built so far are returned.
                foreach (DataRow row in dt.Rows)
                {
                    #region writeable

                    writable = false;
                    // A flag is set only when the column text equals TrueString ("1"). Any other
                    // text, an empty value or DBNull reads as false.
                    if (PermissionContent.TrueString.Equals(row[PermissionContent.strwriteable].ToString()))
                    {
                        writable = true;
                    }

                    #endregion

                    #region Visiblable

                    visiblable = false;
                    if (PermissionContent.TrueString.Equals(row[PermissionContent.strvisiblable].ToString()))
                    {
                        visiblable = true;
                    }

                    #endregion

                    #region ItemId

                    item_id = row[PermissionContent.stritem_id].ToString();

                    #endregion

                    list.Add(
                        new PermissionEntity() 
                        { 
                            ItemId = item_id,
                            Visiblable = visiblable,
                            Writeable = writable
                        }
                    );
                }

                #endregion
            }            
            catch (Exception ex)
            {
                WriteError("PermissionBase: ConventToEntity", ex.Message, ex.StackTrace);
            }

            return list;
        }

        protected void WriteError(string source, string title, string content)
        {
            // Without a SharePoint context the error is not recorded anywhere.
            if (SPContext.Current != null)
            {
                SiteLogManager manager = SiteLogManager.GetSiteLogManager(SPContext.Current.Web);
                manager.Write(source, title, content);
            }
        }
    }
}
