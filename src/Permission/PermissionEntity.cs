/*
 * Extends the permission option entity with a string item identifier, kept in a private field and
 * read or written unchanged through the ItemId property.
 */
using System;
using System.Web;
using System.Net.Mail;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using SPCommon;
using CodeArt.SharePoint.CamlQuery;


namespace SPCommon.Permission
{
    /// <summary>
    /// 权限实体类
    /// </summary>
    [Serializable]
    public class PermissionEntity : PermissionOptionEntity
    {
        private string item_id;

        public string ItemId
        {
            get { return this.item_id; }
            set { this.item_id = value; }
        }


    }
}
