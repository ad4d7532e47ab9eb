/*
 * Reads and writes the permission list rows for one combination of workflow, stage, close code and
 * role name, fixed by the constructor. Construction queries the list for that combination and
 * caches each item id's flags. Save then updates the item when its id is cached and adds a new
 * item otherwise. Both paths go through the SPUpdateManager helpers with a one-row table built
 * from the fixed fields plus the item's values. Flags travel as text, with "1" meaning true, and
 * PermissionOptionEntity holds the two flags as read.
 */
using System;
using System.Collections.Generic;
using CodeArt.SharePoint.CamlQuery;
using Microsoft.SharePoint;
using System.Data;

namespace SPCommon.Permission
{
    /// <summary>
    /// table: 權限流程表
    /// </summary>
    public class PermissionContent : SPUpdateManager
    {
        protected internal static readonly string listName = "tbl_permission_content";

        /// <summary>
        /// Flags are stored as text, and only a value equal to TrueString reads as true, both here
        /// and in PermissionBase.
        /// </summary>
        protected internal static readonly string TrueString = "1";
        protected internal static readonly string FalseString = "0";

        /// <summary>
        /// Field names of the permission list. They are used both in CAML queries and as DataTable
        /// column names copied into list items, so each must match a field of the list.
        /// </summary>
        protected internal static readonly string strwf_id = "wf_id";
        protected internal static readonly string strstatus_id = "status_id";
        protected internal static readonly string strclose_code = "close_code";
        protected internal static readonly string strrole_name = "role_name";
        protected internal static readonly string stritem_id = "item_id";
        protected internal static readonly string strwriteable = "writeable";
        protected internal static readonly string strvisiblable = "visiblable";

        /// <summary>
        /// Maps item id to flags. Add records what it writes, while Update leaves the cached entry
        /// as it was.
        /// </summary>
        private readonly Dictionary<string, PermissionOptionEntity> _PermissionContentDict;
        private string _strwf_id;
        private string _strstatus_id;
        private string _strclose_code;
        private string _strrole_name;

        public Dictionary<string, PermissionOptionEntity> PermissionContentDict { get { return this._PermissionContentDict; } }

        /// <summary>
        /// roleName is a single role name, and every query and every row written by this instance
        /// uses it.
        /// </summary>
        public PermissionContent(string wfId, string statusId, string closeCode, string roleName)
        {
            _strwf_id = wfId;
            _strstatus_id = statusId;
            _strclose_code = closeCode;
            _strrole_name = roleName;

            // This is a snapshot taken here. Save decides add or update from it; items this
            // instance adds join it, while an item added elsewhere after construction is added
            // again rather than updated.
            _PermissionContentDict = GetContentDict();
        }

        /// <summary>
        /// 根據 itemId add or update writeable,visiblable
        /// </summary>
        public void Save(string itemId, string writeable, string visiblable)
        {
            // The choice uses the cache, not a fresh query. For example, item 12 loaded at
            // construction is updated, while item 15 not loaded is added and recorded, so a second
            // Save of 15 updates it.
            if (PermissionContentDict.ContainsKey(itemId))
            {
                Update(itemId, writeable, visiblable);
            }
            else
            {
                Add(itemId, writeable, visiblable);
            }
        }

        /// <summary>
        /// 產生 DataTable content
        /// </summary>
        private DataTable GetContentTable(string itemId, string writeable, string visiblable)
        {
            // The helpers read only row 0, so exactly one row is built.
            DataTable dt = BuildTable();            
            DataRow row = AddNewRow(dt.NewRow(), itemId, writeable, visiblable);
            dt.Rows.Add(row);

            return dt;
        }

        /// <summary>
        /// add content
        /// </summary>
        private void Add(string itemId, string writeable, string visiblable)
        {
            DataTable dt = GetContentTable(itemId, writeable, visiblable);

            AddCommandOne(dt, PermissionContent.listName);
            // The cached flags follow the same rule as GetContentDict: only "1" becomes true.
            PermissionContentDict[itemId] = new PermissionOptionEntity() { Writeable = TrueString.Equals(writeable), Visiblable = TrueString.Equals(visiblable) };
        }

        /// <summary>
        /// update content
        /// </summary>
        private void Update(string itemId, string writeable, string visiblable)
        {
            SPQuery query = new SPQuery();
            // The query pins workflow, stage, close code, role and item id. UpdCommandOne writes
            // all seven columns into the first match only, and writes nothing when none matches.
            query.Query = BuildCaml(itemId);

            DataTable dt = GetContentTable(itemId, writeable, visiblable);

            UpdCommandOne(query, dt, PermissionContent.listName);
        }

        /// <summary>
        /// add new DataRow
        /// </summary>
        private DataRow AddNewRow(DataRow row, string itemId, string writeable, string visiblable)
        {
            // The key fields come from the constructor, so every row one instance writes shares
            // them and only the item id and flags vary.
            row[strwf_id] = _strwf_id;
            row[strstatus_id] = _strstatus_id;
            row[strclose_code] = _strclose_code;
            row[strrole_name] = _strrole_name;
            row[stritem_id] = itemId;        
            row[strwriteable] = writeable;
            row[strvisiblable] = visiblable;

            return row;
        }

        /// <summary>
        /// 產生 caml
        /// </summary>
        private string BuildCaml(string itemId)
        {
            // All conditions are joined with AND. For example, item 12 gives wf_id = W AND
            // status_id = S AND close_code = C AND role_name = R AND item_id = 12.
            CamlExpression exp = null;

            #region wf_id

            QueryField fld_wfid = new QueryField(strwf_id);
            exp = fld_wfid.Equal(_strwf_id);

            #endregion

            #region status_id

            QueryField fld_statusId = new QueryField(strstatus_id);
            exp = exp & fld_statusId.Equal(_strstatus_id);

            #endregion

            #region close_code

            QueryField fld_closeCode = new QueryField(strclose_code);
            exp = exp & fld_closeCode.Equal(_strclose_code);

            #endregion

            #region Role

            QueryField fld_RoleId = new QueryField(strrole_name);
            exp = exp & fld_RoleId.Equal(_strrole_name);
                        
            #endregion

            #region item_id

            // An empty or null item id drops the item clause, and GetContent relies on this to
            // read all items of the combination.
            if(!string.IsNullOrEmpty(itemId))
            {
                QueryField fld_itemId = new QueryField(stritem_id);
                exp = exp & fld_itemId.Equal(itemId);
            }            

            #endregion

            return exp.ToString();
        }

        /// <summary>
        /// 產生 DataTable
        /// </summary>
        private DataTable BuildTable()
        {
            // Title is not among the columns, so AddCommandOne sets Title to "0" on each item this
            // class adds.
            DataTable dt = new DataTable()
            {
                Columns = {
                    new DataColumn(strwf_id, typeof(string)),
                    new DataColumn(strstatus_id, typeof(string)),
                    new DataColumn(strclose_code, typeof(string)),
                    new DataColumn(strrole_name, typeof(string)),
                    new DataColumn(stritem_id, typeof(string)),
                    new DataColumn(strwriteable, typeof(string)),
                    new DataColumn(strvisiblable, typeof(string))
                }
            };
            return dt;
        }

        /// <summary>
        /// 查詢表單允許功能列表
        /// </summary>
        private DataTable GetContent()
        {
            SPSearchManager search = new SPSearchManager();

            #region query by wf_id, status_id, role_name, close_code

            SPQuery query = new SPQuery();
            // With the item clause left out, the result holds every row of the combination, one or
            // more per item.
            query.Query = BuildCaml(string.Empty);
            
            DataTable data = search.SearchListToTable(PermissionContent.listName, query);

            #endregion           

            return data;
        }

        /// <summary>
        /// DataTable 轉換為 Entity
        /// </summary>
        private Dictionary<string, PermissionOptionEntity> GetContentDict()
        {
            Dictionary<string, PermissionOptionEntity> dict = new Dictionary<string, PermissionOptionEntity>();
            
            DataTable dt = GetContent();

            string item_id;
            bool writeable, visiblable;
            
            foreach (DataRow row in dt.Rows)
            {
                item_id = row[stritem_id].ToString();
                // If the list holds several rows for one item id, the first row's flags are cached
                // and the rest are ignored.
                if (!dict.ContainsKey(item_id))
                {
                    #region writeable

                    writeable = false;
                    if (row[strwriteable].ToString().Equals(TrueString))
                    {
                        writeable = true;
                    }

                    #endregion

                    #region visiblable

                    visiblable = false;
                    if (row[strvisiblable].ToString().Equals(TrueString))
                    {
                        visiblable = true;
                    }
                    
                    #endregion

                    dict.Add(item_id,
                        new PermissionOptionEntity()
                        {
                            Writeable = writeable,
                            Visiblable = visiblable
                        }
                    );
                }
            }

            return dict;
        }
    }

    /// <summary>
    /// Entity: 權限流程表, Writeable表單可寫選項, Visiblable表單可讀選項
    /// </summary>
    [Serializable()]
    public class PermissionOptionEntity
    {
        bool _Writeable = false;
        bool _Visiblable = false;

        public bool Writeable
        {
            get { return _Writeable; }
            set { _Writeable = value; }
        }

        public bool Visiblable
        {
            get { return _Visiblable; }
            set { _Visiblable = value; }
        }
    }
}
