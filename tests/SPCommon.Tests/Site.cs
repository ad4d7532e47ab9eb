using System.Data;
using Microsoft.SharePoint;
using SPCommon;
using Xunit;

// The stand-in's context is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPCommon.Tests
{
    /// <summary>
    /// Sets up a stand-in site as the host does: a root web, its current user and SPContext.Current.
    /// </summary>
    static class Site
    {
        public static SPWeb Open(string login = "dom\\ann", bool isSiteAdmin = false)
        {
            SPSite site = new SPSite();
            site.RootWeb.CurrentUser = new SPUser(login, "Ann") { IsSiteAdmin = isSiteAdmin };
            SPContext.Current = new SPContext(site);
            return site.RootWeb;
        }

        /// <summary>
        /// A list as a site admin makes it; each field is "name" (Text) or "name:Type".
        /// </summary>
        public static SPList NewList(this SPWeb web, string title, params string[] fields)
        {
            SPList list = web.Lists[web.Lists.Add(title, "", SPListTemplateType.Announcements)];
            foreach (string field in fields)
            {
                string[] parts = field.Split(':');
                list.Fields.Add(list.Fields.CreateNewField(parts.Length > 1 ? parts[1] : "Text", parts[0]));
            }
            return list;
        }

        /// <summary>
        /// Adds one item from name, value pairs.
        /// </summary>
        public static SPList Add(this SPList list, params object[] pairs)
        {
            SPListItem item = list.Items.Add();
            for (int i = 0; i < pairs.Length; i += 2)
                item[(string)pairs[i]] = pairs[i + 1];
            item.Update();
            return list;
        }

        public static DataTable Table(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
                dt.Columns.Add(column);
            return dt;
        }
    }
}
