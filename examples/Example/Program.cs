// The host's part, as the SharePoint site would do it: a stand-in site (stubs/) with its current
// user in the group Desk and the permission lists a site admin would have made; then SPCommon.
using System;
using System.Data;
using Microsoft.SharePoint;
using SPCommon.Menu;
using SPCommon.Permission;

static class Program
{
    /// <summary>
    /// Adds a list, fetches it again by the Guid that Add returns, and gives it one Text field per
    /// name.
    /// </summary>
    static SPList NewList(SPWeb web, string title, params string[] fields)
    {
        SPList list = web.Lists[web.Lists.Add(title, "", SPListTemplateType.Announcements)];
        foreach (string field in fields)
            list.Fields.Add(list.Fields.CreateNewField("Text", field));
        return list;
    }

    static void Main()
    {
        SPSite site = new SPSite();
        SPWeb web = site.RootWeb;
        // The web's current user, which CommonMethods.IdentityName reads through
        // SPContext.Current.
        web.CurrentUser = new SPUser("dom\\ann", "Ann") { IsSiteAdmin = true };
        // Membership in Desk ties Ann to the role-group row written below, whose RoleGroupName is
        // also Desk.
        new SPGroup(1, "Desk").AddUser(web.CurrentUser);
        // This has to come before any SPCommon call, since CommonMethods reads the user through
        // SPContext.Current.Web.
        SPContext.Current = new SPContext(site);

        // The permission item below is named by this label, the same text later passed to
        // Visiblable and Writeable.
        string save = FunctionService.Save.GetText();
        SPListItem roleGroup = NewList(web, "tbl_permission_rolegroup", "wf_id", "RoleGroupName").Items.Add();
        roleGroup["wf_id"] = "S";
        roleGroup["RoleGroupName"] = "Desk";
        roleGroup.Update();
        SPListItem item = NewList(web, "tbl_permission_item", "wf_id", "status_id", "item_id", "item_name").Items.Add();
        item["wf_id"] = "S";
        item["status_id"] = "1";
        item["item_id"] = "10";
        item["item_name"] = save;
        item.Update();
        // Created with its fields only and no items.
        NewList(web, "tbl_permission_content", "wf_id", "status_id", "close_code", "role_name", "item_id", "writeable", "visiblable");

        SPMainMenu menu = new SPMainMenu();
        menu.CreateTable();
        new SPMenuRight().CreateTable();
        DataTable entry = new DataTable();
        menu.CreateTableForIns(entry);
        // Values follow the column order CreateTableForIns set up. The fourth is where the child's
        // row below puts its parent's id.
        entry.Rows.Add("desk", "Service desk", "/desk", 0, "", 1, "All");
        // Returns the new entry's id as text; it is parsed back to int for the child.
        string parentId = menu.AddData(entry, web.CurrentUser.LoginName);
        // Reuses the one-row table by replacing its values, so the second AddData also gets a
        // single row.
        entry.Rows[0].ItemArray = new object[] { "tickets", "Tickets", "/desk/tickets", int.Parse(parentId), "", 1, "Left" };
        string childId = menu.AddData(entry, web.CurrentUser.LoginName);
        Console.WriteLine("Tree: " + menu.GetTreeData());
        Console.WriteLine("Breadcrumb: " + menu.SearchMeunSubToMainByid(childId, 0));

        // The wf_id "S", status_id "1" and item_id "10" match the permission item row made above.
        new PermissionContent("S", "1", "0", "Desk").Save("10", "0", "1");
        PermissionService permission = new PermissionService("S", "F1", "1", "0");
        Console.WriteLine(save + ": visible " + permission.Visiblable(save) + ", writeable " + permission.Writeable(save));
    }
}
