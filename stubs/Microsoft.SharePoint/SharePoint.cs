// Stand-in for Microsoft.SharePoint: SharePoint Server is a host program that can't be had here.
// It keeps one site, its root web, users, groups and lists in memory and does the list work for
// real: items kept by field type, IDs given on the first Update, CAML <Where> (Eq, And, Or) and
// <OrderBy> evaluated against the items. Only the members SPCommon calls, plus a plain setup
// surface for the host's part (new SPSite(), new SPUser, new SPGroup, settable CurrentUser and
// SPContext.Current).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;

// SPCommon only names these namespaces in using lines; a namespace reaches another assembly
// only through a type in it, so each holds an empty internal one.
namespace Microsoft.SharePoint.Administration { static class Namespace { } }
namespace Microsoft.SharePoint.WebPartPages { static class Namespace { } }
namespace Microsoft.SharePoint.Utilities { static class Namespace { } }
namespace Microsoft.SharePoint.Security { static class Namespace { } }

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        /// <summary>The site of the current context; the HttpContext is not needed in memory.</summary>
        public static SPSite GetContextSite(HttpContext context)
        {
            // Ignores the HttpContext argument and returns SPContext.Current's site, unlike
            // SharePoint, which takes the site from that context.
            return SPContext.Current.Site;
        }
    }
}

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { Announcements }

    public enum SPFieldType { Counter, Text, Number, Boolean }

    public class SPQuery
    {
        public string Query { get; set; } = "";
        public string ViewFields { get; set; } = "";
    }

    public class SPContext
    {
        public SPContext(SPSite site) { Site = site; }
        /// <summary>
        /// Settable here, unlike SharePoint, where Current is read-only and comes from the request.
        /// </summary>
        public static SPContext Current { get; set; }
        public SPSite Site { get; private set; }
        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public class SPSite
    {
        public SPWeb RootWeb { get; } = new SPWeb();
    }

    public class SPWeb
    {
        public SPListCollection Lists { get; } = new SPListCollection();
        public SPUserCollection Users { get; } = new SPUserCollection();
        /// <summary>
        /// Settable here, unlike SharePoint, where CurrentUser is read-only.
        /// </summary>
        public SPUser CurrentUser { get; set; }
        public bool AllowUnsafeUpdates { get; set; }
    }

    public class SPUser
    {
        public SPUser(string loginName, string name) { LoginName = loginName; Name = name; }
        public string LoginName { get; private set; }
        public string Name { get; private set; }
        public bool IsSiteAdmin { get; set; }
        public SPGroupCollection Groups { get; } = new SPGroupCollection();
    }

    public class SPGroup
    {
        public SPGroup(int id, string name) { ID = id; Name = name; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public void AddUser(SPUser user) { user.Groups.groups.Add(this); }
    }

    public class SPGroupCollection
    {
        internal readonly List<SPGroup> groups = new List<SPGroup>();
        public int Count { get { return groups.Count; } }
        public SPGroup this[int index] { get { return groups[index]; } }
    }

    public class SPUserCollection
    {
        readonly List<SPUser> users = new List<SPUser>();
        public int Count { get { return users.Count; } }
        public SPUser this[int index] { get { return users[index]; } }

        public void Add(string loginName, string email, string name, string notes)
        {
            // Email and notes are dropped, unlike SharePoint, which stores them with the user.
            users.Add(new SPUser(loginName, name));
        }

        public SPUserCollection GetCollection(string[] loginNames)
        {
            SPUserCollection found = new SPUserCollection();
            found.users.AddRange(users.Where(u => loginNames.Any(n => u.LoginName.Equals(n, StringComparison.OrdinalIgnoreCase))));
            return found;
        }
    }

    public class SPListCollection : IEnumerable
    {
        readonly List<SPList> lists = new List<SPList>();

        public SPList this[string title]
        {
            get { return lists.FirstOrDefault(l => l.Title.Equals(title, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("List '" + title + "' does not exist."); }
        }

        public SPList this[Guid id] { get { return lists.First(l => l.ID == id); } }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            // Description and template type are ignored; the list starts with only the ID and
            // Title fields.
            SPList list = new SPList(title);
            lists.Add(list);
            return list.ID;
        }

        public IEnumerator GetEnumerator() { return lists.GetEnumerator(); }
    }

    public class SPList
    {
        internal readonly List<SPListItem> items = new List<SPListItem>();
        internal int lastId;

        internal SPList(string title)
        {
            Title = title;
            Fields.Add(new SPField("ID", SPFieldType.Counter));
            Fields.Add(new SPField("Title", SPFieldType.Text));
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public bool OnQuickLaunch { get; set; }
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public SPListItemCollection Items { get { return new SPListItemCollection(this, items); } }

        public SPListItemCollection GetItems(SPQuery query)
        {
            // ViewFields is ignored, so every field comes back, unlike SharePoint, which limits
            // the item's fields to them.
            return new SPListItemCollection(this, Caml.Run(this, query.Query));
        }

        /// <summary>
        /// Empty body, unlike SharePoint, where Update saves changed list properties.
        /// </summary>
        public void Update() { }
    }

    public class SPField
    {
        internal SPField(string name, SPFieldType type) { Name = name; Type = type; }
        internal string Name { get; private set; }
        internal SPFieldType Type { get; private set; }
        public bool Hidden { get; set; }
    }

    public class SPFieldCollection
    {
        internal readonly List<SPField> fields = new List<SPField>();

        public SPField CreateNewField(string typeName, string displayName)
        {
            return new SPField(displayName, (SPFieldType)Enum.Parse(typeof(SPFieldType), typeName));
        }

        public string Add(SPField field)
        {
            fields.Add(field);
            return field.Name;
        }

        internal SPField Get(string name)
        {
            return fields.FirstOrDefault(f => f.Name == name) ?? throw new ArgumentException("Column '" + name + "' does not exist.");
        }
    }

    public class SPListItem
    {
        readonly SPList list;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list) { this.list = list; }

        public int ID { get; private set; }

        /// <summary>Number is kept as a double, Boolean as "1" or "0", Text as text; empty is null.</summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                if (list.Fields.Get(fieldName).Type == SPFieldType.Counter)
                    return ID;
                values.TryGetValue(fieldName, out value);
                return value;
            }
            set
            {
                SPFieldType type = list.Fields.Get(fieldName).Type;
                if (type == SPFieldType.Counter)
                    throw new ArgumentException("The field '" + fieldName + "' is read only.");
                string text = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                bool flag;
                if (text == "")
                    values[fieldName] = null;
                else if (type == SPFieldType.Number)
                    values[fieldName] = double.Parse(text, CultureInfo.InvariantCulture);
                else if (type == SPFieldType.Boolean)
                    values[fieldName] = text == "1" || bool.TryParse(text, out flag) && flag ? "1" : "0";
                else
                    values[fieldName] = text;
            }
        }

        public void Update()
        {
            // Only the first call does anything: it assigns the next ID and adds the item to the
            // list. Field values are already stored when set, whereas SharePoint saves them only
            // on Update.
            if (ID != 0)
                return;
            ID = ++list.lastId;
            list.items.Add(this);
        }

        public void Delete() { list.items.Remove(this); }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly SPList list;
        readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<SPListItem> items)
        {
            this.list = list;
            this.items = items.ToList();
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

        /// <summary>The new item joins the list when it is first updated.</summary>
        public SPListItem Add() { return new SPListItem(list); }

        public void Delete(int index)
        {
            items[index].Delete();
            items.RemoveAt(index);
        }

        public DataTable GetDataTable()
        {
            DataTable dt = new DataTable();
            foreach (SPField field in list.Fields.fields)
                dt.Columns.Add(field.Name, field.Type == SPFieldType.Counter ? typeof(int) : field.Type == SPFieldType.Number ? typeof(double) : typeof(string));
            foreach (SPListItem item in items)
                dt.Rows.Add(list.Fields.fields.Select(f => item[f.Name] ?? DBNull.Value).ToArray());
            return dt;
        }
    }

    /// <summary>Evaluates a CAML query's Where and OrderBy against a list's items.</summary>
    static class Caml
    {
        internal static List<SPListItem> Run(SPList list, string query)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Query>" + query + "</Query>");
            foreach (XmlElement fieldRef in doc.GetElementsByTagName("FieldRef"))
                list.Fields.Get(fieldRef.GetAttribute("Name"));

            XmlElement where = doc.DocumentElement["Where"];
            List<SPListItem> result = list.items.Where(item => where == null || Matches(item, (XmlElement)where.SelectSingleNode("*"))).ToList();

            XmlElement orderBy = doc.DocumentElement["OrderBy"];
            if (orderBy == null)
                return result;
            Comparer<object> comparer = Comparer<object>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1
                : a is string ? string.CompareOrdinal((string)a, (string)b) : ((IComparable)a).CompareTo(b));
            foreach (XmlElement key in orderBy.SelectNodes("FieldRef").Cast<XmlElement>().Reverse())
            {
                string name = key.GetAttribute("Name");
                result = key.GetAttribute("Ascending").Equals("False", StringComparison.OrdinalIgnoreCase)
                    ? result.OrderByDescending(i => i[name], comparer).ToList()
                    : result.OrderBy(i => i[name], comparer).ToList();
            }
            return result;
        }

        static bool Matches(SPListItem item, XmlElement node)
        {
            XmlNodeList children = node.SelectNodes("*");
            switch (node.Name)
            {
                case "And":
                    return Matches(item, (XmlElement)children[0]) && Matches(item, (XmlElement)children[1]);
                case "Or":
                    return Matches(item, (XmlElement)children[0]) || Matches(item, (XmlElement)children[1]);
                case "Eq":
                    object stored = item[node["FieldRef"].GetAttribute("Name")];
                    string type = node["Value"].GetAttribute("Type");
                    string text = node["Value"].InnerText;
                    if (stored == null)
                        return false;
                    if (type != "Counter" && type != "Number" && type != "Integer")
                        return Convert.ToString(stored, CultureInfo.InvariantCulture) == text;
                    double left, right;
                    return double.TryParse(Convert.ToString(stored, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out right) && left == right;
            }
            // Only Eq, And and Or are evaluated here; SharePoint's other CAML elements, such as
            // Neq, Lt or Contains, throw.
            throw new ArgumentException("CAML element <" + node.Name + "> is not supported.");
        }
    }
}
