/*
 * Checks the permission classes against lists made by Open. The role-group list ties the current
 * user's group Desk to workflows S, W and K. The item list names item 10 with the Save text at
 * stages 0 and 2, and the content list holds each grant. Writeable and Visiblable look up the
 * function's content row for the user's role groups and are true only where the stored text is
 * "1". Rows with the asked close code win; close code 0 is the fallback. Query failures are logged
 * to tbl_site_log and answer false.
 */
using System.Data;
using Microsoft.SharePoint;
using SPCommon.Permission;
using Xunit;

namespace SPCommon.Tests
{
    public class PermissionTests
    {
        /// <summary>
        /// The function text stored as item_name, so lookups by it resolve to item 10.
        /// </summary>
        static readonly string Save = FunctionService.Save.GetText();

        /// <summary>
        /// The permission lists a site admin makes, with the current user in the role group Desk
        /// of workflow S; Managers is S's other role group. Save is item 10 at stages 0 and 2. Each
        /// grant is "wf status closeCode role writeable visiblable" for item 10.
        /// </summary>
        static SPList Open(params string[] grants)
        {
            SPWeb web = Site.Open();
            // Joining Desk is what lets Desk content rows apply to the current user.
            new SPGroup(3, "Desk").AddUser(web.CurrentUser);
            web.NewList("tbl_permission_rolegroup", "wf_id", "RoleGroupName").Add("wf_id", "S", "RoleGroupName", "Desk")
                .Add("wf_id", "S", "RoleGroupName", "Managers").Add("wf_id", "W", "RoleGroupName", "Desk").Add("wf_id", "K", "RoleGroupName", "Desk");
            SPList items = web.NewList("tbl_permission_item", "wf_id", "status_id", "item_id", "item_name");
            foreach (string wf in new[] { "S", "W", "K" })
                items.Add("wf_id", wf, "status_id", "2", "item_id", "10", "item_name", Save).Add("wf_id", wf, "status_id", "0", "item_id", "10", "item_name", Save);
            SPList content = web.NewList("tbl_permission_content", "wf_id", "status_id", "close_code", "role_name", "item_id", "writeable", "visiblable");
            foreach (string grant in grants)
            {
                string[] v = grant.Split(' ');
                // Fields in grant order: workflow, stage, close code, role, writeable, visiblable;
                // item_id is always 10.
                content.Add("wf_id", v[0], "status_id", v[1], "close_code", v[2], "role_name", v[3], "item_id", "10", "writeable", v[4], "visiblable", v[5]);
            }
            return content;
        }

        [Fact]
        public void ServiceAnswersForItsCloseCode()
        {
            Open("S 2 5 Desk 1 0");
            PermissionService permission = new PermissionService("S", "F1", "2", "5");
            Assert.True(permission.Writeable(Save));
            Assert.False(permission.Visiblable(Save));
            // Stage 3 has no row, so the answer is false.
            Assert.False(new PermissionService("S", "F1", "3", "5").Writeable(Save));
        }

        [Fact]
        public void WorkOrderKBAndTaskAnswer()
        {
            Open("W 2 0 Desk 0 1", "K 2 0 Desk 1 1");
            // KB with close code 8 has no rows of its own and falls back to the code 0 row.
            Assert.True(new PermissionWorkOrder("W", "F1", "2").Visiblable(Save));
            Assert.False(new PermissionWorkOrder("W", "F1", "2").Writeable(Save));
            Assert.True(new PermissionKB("K", "F1", "2").Writeable(Save));
            Assert.True(new PermissionKB("K", "F1", "2", "8").Visiblable(Save));
            // PermissionTask answers true for any function name, with no lists made for T.
            Assert.True(new PermissionTask("T", "F1").Writeable("anything"));
            Assert.True(new PermissionTask("T", "F1").Visiblable("anything"));
        }

        [Fact]
        public void AnotherRoleGroupsRowGrantsNothing()
        {
            Open("S 2 0 Managers 1 1");
            // A Managers row gives a Desk member nothing.
            Assert.False(new PermissionService("S", "F1", "2", "0").Visiblable(Save));
            Assert.False(new PermissionService("S", "F1", "2", "0").Writeable(Save));
        }

        [Fact]
        public void AUserInNoRoleGroupOfTheWorkflowGetsNothing()
        {
            Open("S 2 0 Managers 1 1");
            // Bob is in no group, so no role group applies.
            SPContext.Current.Web.CurrentUser = new SPUser("dom\\bob", "Bob");
            Assert.False(new PermissionService("S", "F1", "2", "0").Visiblable(Save));
            Assert.False(new PermissionService("S", "F1", "2", "0").Writeable(Save));
        }

        [Fact]
        public void CloseCodeZeroIsTriedOnlyWhenTheCodeHasNoRows()
        {
            Open("S 2 5 Desk 0 0", "S 2 0 Desk 1 1");
            // Code 5 has a row, so its zeros stand; code 6 has none, so the code 0 row grants.
            Assert.False(new PermissionService("S", "F1", "2", "5").Writeable(Save));
            Assert.True(new PermissionService("S", "F1", "2", "6").Writeable(Save));
        }

        [Fact]
        public void OnlyTheTextOneCountsAndUnknownFunctionsAreFalse()
        {
            Open("S 2 0 Desk True 1");
            PermissionService permission = new PermissionService("S", "F1", "2", "0");
            // "True" is not "1", so Writeable is false; Close has no item row, so it is false too.
            Assert.False(permission.Writeable(Save));
            Assert.True(permission.Visiblable(Save));
            Assert.False(permission.Visiblable(FunctionService.Close.GetText()));
        }

        [Fact]
        public void QueryErrorsAreLoggedToTheSiteLogAndAnswerFalse()
        {
            SPWeb web = Site.Open();
            web.NewList("tbl_permission_content", "wf_id", "status_id");
            SPList log = web.NewList("tbl_site_log", "source", "content");
            // The content list lacks fields, so GetData then ConventToEntity each log an entry, in
            // that order.
            Assert.False(new PermissionService("S", "F1", "2", "0").Visiblable(Save));
            Assert.Equal("PermissionBase: GetData", log.Items[0]["source"]);
            Assert.Equal("PermissionBase: ConventToEntity", log.Items[1]["source"]);
        }

        [Fact]
        public void ContentSaveAddsThenUpdates()
        {
            SPList content = Open();
            PermissionContent permissionContent = new PermissionContent("S", "2", "0", "Desk");
            // No content rows gives an empty dictionary.
            Assert.Empty(permissionContent.PermissionContentDict);
            permissionContent.Save("10", "0", "1");
            Assert.True(new PermissionService("S", "F1", "2", "0").Visiblable(Save));

            // The dictionary is keyed by item id, with writeable "0" and visiblable "1" read back
            // as bools.
            PermissionOptionEntity saved = new PermissionContent("S", "2", "0", "Desk").PermissionContentDict["10"];
            Assert.True(saved.Visiblable);
            Assert.False(saved.Writeable);
            new PermissionContent("S", "2", "0", "Desk").Save("10", "1", "0");
            // The second Save updated the item's row rather than adding one.
            Assert.Equal(1, content.Items.Count);
            Assert.True(new PermissionService("S", "F1", "2", "0").Writeable(Save));
            Assert.False(new PermissionService("S", "F1", "2", "0").Visiblable(Save));
        }

        [Fact]
        public void ItemsAndRolesAreReadForTheirStage()
        {
            Open();
            SPContext.Current.Web.NewList("tbl_permission_role", "wf_id", "status_id", "role_name")
                .Add("wf_id", "S", "status_id", "2", "role_name", "Desk").Add("wf_id", "S", "status_id", "3", "role_name", "Managers");
            // Only workflow S at stage 2 matches; the stage 0 row and other workflows are left
            // out.
            DataTable items = PermissionItem.GetItems("S", "2");
            Assert.Equal(1, items.Rows.Count);
            Assert.Equal("10", items.Rows[0]["item_id"]);
            DataTable roles = PermissionRole.GetRoles("S", "3");
            Assert.Equal(1, roles.Rows.Count);
            Assert.Equal("Managers", roles.Rows[0]["role_name"]);
        }
    }
}
