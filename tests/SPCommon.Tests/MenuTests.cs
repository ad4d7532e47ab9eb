/*
 * Drives SPMainMenu and SPMenuRight. They keep the navigation list plus two rights lists, one
 * keyed by login (tbl_navigation_powers) and one by role id (tbl_navigation_role_powers). Open
 * adds five entries as site admin before switching the current user, so entries are always added
 * with admin rights; Grant then writes rights for that user. An admin sees every All or Left
 * entry. Other users see only entries granted to their login, to an id in their tbl_user_info row
 * or to their group id.
 */
using System.Data;
using System.Linq;
using Microsoft.SharePoint;
using SPCommon.Menu;
using Xunit;

namespace SPCommon.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Only this login is made site admin in Open; Eve is the login with a tbl_user_info row.
        /// </summary>
        const string Admin = "dom\\root";
        const string Eve = "dom\\eve";

        /// <summary>
        /// The navigation lists made through SPMainMenu and SPMenuRight, entries added by the site
        /// admin: 1 Desk (top, All), 2 Tickets and 3 Queue under Desk (Left), 4 Reports (top,
        /// Left, sorted first), 5 Banner (top, Top). The current user is login, in group 9.
        /// </summary>
        static SPMainMenu Open(string login)
        {
            // Opening as admin lets CreateTable and AddData run with admin rights before the user
            // changes.
            SPWeb web = Site.Open(Admin, true);
            SPMainMenu menu = new SPMainMenu();
            menu.CreateTable();
            new SPMenuRight().CreateTable();
            // IDs 1 to 5 follow call order. Parent 0 marks a top entry, and sort orders siblings:
            // Reports (1) comes before Desk (2).
            Add(menu, "Desk", 0, 2, "All");
            Add(menu, "Tickets", 1, 1, "Left");
            Add(menu, "Queue", 1, 2, "Left");
            Add(menu, "Reports", 0, 1, "Left");
            Add(menu, "Banner", 0, 0, "Top");
            web.CurrentUser = new SPUser(login, login) { IsSiteAdmin = login == Admin };
            // Group 9 is the role id that ShowTreeForUsers grants rights to.
            new SPGroup(9, "Desk").AddUser(web.CurrentUser);
            // Eve's ids C1, F1, J1, O1 and R1 are keys role rights can be granted to; department
            // and office stay empty.
            web.NewList("tbl_user_info", "user_id", "company", "filiale", "department", "office", "JobId", "OrganizationId", "RoleId")
                .Add("user_id", Eve, "company", "C1", "filiale", "F1", "JobId", "J1", "OrganizationId", "O1", "RoleId", "R1");
            return menu;
        }

        static string Add(SPMainMenu menu, string name, int parentId, int sort, string position)
        {
            DataTable dt = new DataTable();
            menu.CreateTableForIns(dt);
            // Values follow the seven columns CreateTableForIns makes: type, name, link, parent
            // id, an empty value, sort and position.
            dt.Rows.Add("type-" + name, name, "/" + name, parentId, "", sort, position);
            // Returns the new entry's ID as a string; the first test shows it also grants the
            // creator a shown user right to that entry.
            return menu.AddData(dt, Admin);
        }

        /// <summary>
        /// Adds a right to the user list (for a login) or the role list (for a role id).
        /// </summary>
        static void Grant(string list, string key, string navigationId, bool isshow)
        {
            SPMenuRight rights = new SPMenuRight();
            // The key column follows the list: user_id for the login list, role_id for the role
            // list.
            DataTable dt = Site.Table(list == rights.listpowersName ? "user_id" : "role_id", "navigation_id", "isshow");
            dt.Rows.Add(key, navigationId, isshow);
            rights.AddData(dt, list);
        }

        static string Ids(DataTable dt, string column)
        {
            // Joins one column in row order, so assertions check order as well as content.
            return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()));
        }

        [Fact]
        public void NavigationListIsCreatedAddedToAndDeletedFrom()
        {
            SPMainMenu menu = Open(Admin);
            // A second CreateTable on an existing list returns a message instead of throwing.
            Assert.Equal("tbl_navigation  已经存在！", menu.CreateTable());
            // Adding Desk again returns ID 1 and the count stays 5, so a matching entry is not
            // added twice.
            Assert.Equal("1", Add(menu, "Desk", 0, 7, "All"));
            Assert.Equal(5, menu.SearchAllData().Rows.Count);
            DataTable creatorRights = new SPMenuRight().SearchAll("tbl_navigation_powers");
            // The creator got a user right per entry, with isshow stored as "1".
            Assert.Equal("1,2,3,4,5", Ids(creatorRights, "navigation_id"));
            Assert.Equal("1", creatorRights.Rows[0]["isshow"]);

            // DelData returns the deleted ID, then 0 once it is gone.
            Assert.Equal(3, menu.DelData("3"));
            Assert.Equal(0, menu.DelData("3"));
            Assert.Equal("1,2,4,5", Ids(menu.SearchAllData(), "ID"));

            // A row the list has no column for is rejected, and AddData says so.
            DataTable rejected = Site.Table("parent_id", "slink", "colour");
            rejected.Rows.Add("0", "/x", "red");
            Assert.ThrowsAny<System.Exception>(() => menu.AddData(rejected, Admin));

            DataTable dt = new DataTable();
            menu.CreateTable(dt);
            // CreateTable(dt) gives eight columns; CreateTableForIns gives the seven without ID.
            Assert.Equal(8, dt.Columns.Count);
            menu.CreateTableForIns(dt);
            Assert.Equal(7, dt.Columns.Count);
            Assert.False(dt.Columns.Contains("ID"));
        }

        [Fact]
        public void AdminTreeHasEveryAllOrLeftEntry()
        {
            SPMainMenu menu = Open(Admin);
            // Entries are split by ';'. Top entries are "id,parent,name" in sort order; each child
            // adds its link, an empty field and "blank". Banner (Top only) is left out.
            Assert.Equal("4,0,Reports;1,0,Desk;2,1,Tickets,/Tickets,,blank;3,1,Queue,/Queue,,blank", menu.GetTreeData());
            Assert.Equal("1,2,3,4", Ids(menu.GetShowTreeData(), "ID"));
            // An admin has a right to any entry, even the Top-only Banner.
            Assert.True(menu.GetThisRightForCurrUser("", "5"));
        }

        [Fact]
        public void AdminTreeAndMenuAreEmptyOnANewNavigationList()
        {
            Site.Open(Admin, true);
            SPMainMenu menu = new SPMainMenu();
            menu.CreateTable();
            new SPMenuRight().CreateTable();
            // A new list gives an empty tree string and a DataSet with no tables.
            Assert.Equal("", menu.GetTreeData());
            Assert.Equal(0, menu.GetShowMenuData().Tables.Count);
        }

        [Fact]
        public void UserTreeHasGrantedEntriesAndTheirGrantedChildren()
        {
            SPMainMenu menu = Open(Eve);
            Assert.Equal("", menu.GetTreeData());
            Grant("tbl_navigation_role_powers", "C1", "1", true);
            Grant("tbl_navigation_role_powers", "C1", "2", true);
            Grant("tbl_navigation_role_powers", "C1", "5", true);
            // A false login right hides Reports. Banner is Top-only, and Queue has no grant, so
            // neither shows.
            Grant("tbl_navigation_powers", Eve, "4", false);
            Assert.Equal("1,0,Desk;2,1,Tickets,/Tickets,,blank", menu.GetTreeData());
            // A grant through Eve's organisation id adds Queue.
            Grant("tbl_navigation_role_powers", "O1", "3", true);
            Assert.Equal("1,0,Desk;2,1,Tickets,/Tickets,,blank;3,1,Queue,/Queue,,blank", menu.GetTreeData());
        }

        [Fact]
        public void ShowTreeForUsersHasTheirGrantedTopEntries()
        {
            SPMainMenu menu = Open(Eve);
            Grant("tbl_navigation_role_powers", "9", "1", true);
            Grant("tbl_navigation_role_powers", "9", "2", true);
            Grant("tbl_navigation_powers", Eve, "4", true);
            Grant("tbl_navigation_powers", Eve, "5", true);
            // Only granted top entries appear, in ID order: Desk through group 9 and Reports
            // through the login. Tickets is a child, and Banner is Top-only.
            Assert.Equal("1,4", Ids(menu.GetShowTreeData(), "ID"));
        }

        [Fact]
        public void MenuMarkupAndBreadcrumbFollowTheEntries()
        {
            SPMainMenu menu = Open(Admin);
            Add(menu, "Q&A", 1, 3, "Left");
            DataTable markup = menu.GetShowMenuData().Tables[0];
            // Each top entry opens a Group row closed by a </Group> row, with its children as Item
            // rows in between; Reports has no children.
            Assert.Equal("<Group id='4' Caption='Reports' >", markup.Rows[0]["name"]);
            Assert.Equal("</Group>", markup.Rows[1]["name"]);
            Assert.Equal("<Group id='1' Caption='Desk' >", markup.Rows[2]["name"]);
            Assert.Contains("URL='AddOneTag[2;Tickets;/Tickets] '", (string)markup.Rows[3]["name"]);
            Assert.Contains("<Item id='3'", (string)markup.Rows[4]["name"]);
            // & is escaped as &amp; in both name and link; Q&A got ID 6.
            Assert.Contains("URL='AddOneTag[6;Q&amp;A;/Q&amp;A] '", (string)markup.Rows[5]["name"]);
            Assert.Equal(7, markup.Rows.Count);

            // Runs from the top entry down to the given one, with an escaped > between them and
            // the last marked current; an unknown ID gives "".
            Assert.Equal("<li>Desk</li><li> &gt; </li><li class='current'>Tickets</li>", menu.SearchMeunSubToMainByid("2", 0));
            Assert.Equal("<li class='current'>Desk</li>", menu.SearchMeunSubToMainByid("1", 0));
            Assert.Equal("", menu.SearchMeunSubToMainByid("9", 0));
        }

        [Fact]
        public void RightsAnswerForTheUsersEntries()
        {
            SPMainMenu menu = Open(Eve);
            Grant("tbl_navigation_role_powers", "C1", "1", true);
            Assert.True(menu.GetThisRightForCurrUser("", "1"));
            Assert.False(menu.GetThisRightForCurrUser("", "2"));

            Grant("tbl_navigation_powers", Eve, "1", false);
            // A false login right beats the company grant for the same entry.
            Assert.False(menu.GetThisRightForCurrUser("", "1"));
            Grant("tbl_navigation_role_powers", "C1", "2", true);
            // One row per entry: isshow from the login right, else from a role right, else empty.
            DataTable menus = menu.GetAuthoryMenus(Eve, new[] { "C1", "" });
            Assert.Equal("0,1,,,", Ids(menus, "isshow"));

            // Rights through the user's branch and through each of job, organisation and role.
            Grant("tbl_navigation_role_powers", "F1", "3", true);
            Grant("tbl_navigation_role_powers", "R1", "4", true);
            Assert.True(menu.GetThisRightForCurrUser("", "3"));
            Assert.True(menu.GetThisRightForCurrUser("", "4"));
        }

        [Fact]
        public void PowerMergesUserAndRoleRights()
        {
            SPMainMenu menu = Open(Eve);
            Grant("tbl_navigation_powers", Eve, "5", true);
            Grant("tbl_navigation_powers", Eve, "2", false);
            Grant("tbl_navigation_role_powers", "A", "1", true);
            Grant("tbl_navigation_role_powers", "A", "3", false);
            Grant("tbl_navigation_role_powers", "B", "1", true);
            Grant("tbl_navigation_role_powers", "B", "4", true);
            Grant("tbl_navigation_role_powers", "B", "3", true);
            // Only true rights count, login ones first and each entry once. Entry 3 is false for A
            // but true for B, so it is kept; 2 is dropped.
            Assert.Equal("5,1,4,3", Ids(menu.SearchMeunByPower(Eve, new[] { "A", "B" }).Tables[0], "navigation_id"));
            // An empty login leaves only the role rights.
            Assert.Equal("1", Ids(menu.SearchMeunByPower("", new[] { "A" }).Tables[0], "navigation_id"));
        }

        [Fact]
        public void LookupsFindEntries()
        {
            SPMainMenu menu = Open(Admin);
            // The match is returned as "ID,name,link", or "" when none.
            Assert.Equal("2,Tickets,/Tickets", menu.SearchOneMeunByType("type-Tickets"));
            Assert.Equal("", menu.SearchOneMeunByType("type-None"));
            // Parent id and link must both match; a wrong parent gives false, and an empty one
            // null.
            Assert.True(menu.IsExistOneMeun("1", "/Queue"));
            Assert.False(menu.IsExistOneMeun("0", "/Queue"));
            Assert.Equal(3, menu.GetOneMeun("1", "/Queue")["ID"]);
            Assert.Null(menu.GetOneMeun("", "/Queue"));
            // Lists children of an entry; a non-empty type narrows them, and a non-numeric parent
            // gives no table.
            Assert.Equal("2,3", Ids(menu.SearchMeunByParentId("1", "").Tables[0], "ID"));
            Assert.Equal("3", Ids(menu.SearchMeunByParentId("1", "type-Queue").Tables[0], "ID"));
            Assert.Empty(menu.SearchMeunByParentId("x", "").Tables);
            Assert.Equal(5, menu.SearchAllData().Rows.Count);
        }

        [Fact]
        public void MenuRightsAreSearchedAndKeptUp()
        {
            Site.Open(Admin, true);
            SPMenuRight rights = new SPMenuRight();
            // One message per list, joined by CRLF.
            Assert.Equal("tbl_navigation_powers  创建成功！\r\ntbl_navigation_role_powers  创建成功！", rights.CreateTable());
            Grant(rights.listpowersName, Eve, "1", true);
            Grant(rights.listrolepowersName, "9", "1", true);
            Grant(rights.listrolepowersName, "9", "2", false);

            Assert.Equal(1, rights.SearchByUserIdAndMenuId(Eve, "1", rights.listpowersName).Rows[0]["ID"]);
            Assert.Equal(2, rights.SearchByUserIdAndMenuId("9", "2", rights.listrolepowersName).Rows[0]["ID"]);
            Assert.Equal(2, rights.SearchById("9", rights.listrolepowersName).Rows.Count);
            Assert.Equal(2, rights.SearchAll(rights.listrolepowersName).Rows.Count);

            DataTable upsert = Site.Table("role_id", "navigation_id", "isshow");
            upsert.Rows.Add("9", "2", true);
            // A matching (role, entry) row is updated and its ID 2 returned; with entry 3 nothing
            // matches, so a row with ID 3 is added.
            Assert.Equal(2, rights.UpdAddData(upsert, rights.listrolepowersName));
            upsert.Rows[0]["navigation_id"] = "3";
            Assert.Equal(3, rights.UpdAddData(upsert, rights.listrolepowersName));
            // Every update or add stored true as "1".
            Assert.Equal("1,1,1", Ids(rights.SearchAll(rights.listrolepowersName), "isshow"));

            DataTable update = new DataTable();
            update.Columns.Add("ID", typeof(int));
            update.Columns.Add("isshow", typeof(bool));
            update.Rows.Add(1, false);
            // UpdData finds its row by the ID column.
            Assert.True(rights.UpdData(update, rights.listpowersName));
            Assert.Equal("0", rights.SearchAll(rights.listpowersName).Rows[0]["isshow"]);

            // Deleting by key and entry returns the removed ID.
            Assert.Equal(1, rights.DelDataByUseridAndMenuid(Eve, "1", rights.listpowersName));
            Assert.Empty(rights.SearchAll(rights.listpowersName).Rows);
            Assert.Equal(3, rights.DelData("3", rights.listrolepowersName));
            Assert.Equal("1,2", Ids(rights.SearchAll(rights.listrolepowersName), "ID"));
            Assert.Equal(2, rights.DelDataByUseridAndMenuid("9", "2", rights.listrolepowersName));
            Assert.Equal("1", Ids(rights.SearchAll(rights.listrolepowersName), "ID"));

            DataTable dt = new DataTable();
            rights.CreateTable(dt);
            Assert.True(dt.Columns.Contains("user_id"));
            // CreateTableRole resets the columns, so user_id is gone, not kept alongside role_id.
            rights.CreateTableRole(dt);
            Assert.True(dt.Columns.Contains("role_id"));
            Assert.False(dt.Columns.Contains("user_id"));
        }
    }
}
