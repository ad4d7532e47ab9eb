/*
 * Checks the list-access layer against a site built by Site. SPSearchManager reads lists into
 * DataTables and DataSets. The Tickets subclass reaches SPUpdateManager's protected add, update,
 * delete, existence and numbering members. SPCheckList answers for users and lists. Each test
 * first calls Site.Open, so it works on a new site and context, and Where builds every query from
 * a one-row table.
 */
using System.Data;
using Microsoft.SharePoint;
using Xunit;

namespace SPCommon.Tests
{
    /// <summary>
    /// A subclass, as the list classes are, reaching SPUpdateManager's and SPCheckList's protected members.
    /// </summary>
    class Tickets : SPUpdateManager
    {
        /// <summary>
        /// Every wrapper passes this title, so all Tickets calls act on the list each test creates
        /// with NewList.
        /// </summary>
        public const string listName = "tbl_ticket";

        /// <summary>
        /// The One forms return an int that the tests read as the ID of the item touched, or 0 when
        /// nothing matched; the others return a bool.
        /// </summary>
        public int AddOne(DataTable dt) { return AddCommandOne(dt, listName); }
        public bool AddMany(DataTable dt) { return AddCommand(dt, listName); }
        public int UpdOne(SPQuery q, DataTable dt) { return UpdCommandOne(q, dt, listName); }
        public bool UpdMany(SPQuery q, DataTable dt) { return UpdCommand(q, dt, listName); }
        public int DelOne(SPQuery q) { return DelCommandOne(q, listName); }
        public bool DelMany(SPQuery q) { return DelCommand(q, listName); }
        public bool Exists(SPQuery q) { return CheckData(q, listName); }
        /// <summary>
        /// Numbers the lid field; the last test shows the prefix followed by the highest existing
        /// number plus one, padded to nine digits.
        /// </summary>
        public string NewLid(string prefix = "KB") { return GetNewLid(listName, "lid", "", prefix); }
    }

    public class ListTests
    {
        /// <summary>
        /// A one-column, one-row table naming field and value becomes an SPQuery that the tests use
        /// as an equality match on that field.
        /// </summary>
        static SPQuery Where(string field, string value)
        {
            DataTable dt = Site.Table(field);
            dt.Rows.Add(value);
            return SPMgrQuery.RetSPQuery(dt);
        }

        static DataTable All()
        {
            return new SPSearchManager().GetAllDataToTable(Tickets.listName);
        }

        [Fact]
        public void SearchManagerReadsListsIntoTables()
        {
            // Items A and B get IDs 1 and 2.
            Site.Open().NewList("tbl_ticket", "lid", "state").Add("lid", "A", "state", "open").Add("lid", "B", "state", "done");
            SPSearchManager search = new SPSearchManager();

            // The upper-case title still finds the list, so list lookup ignores case.
            DataTable found = search.SearchListToTable("TBL_TICKET", Where("state", "done"));
            Assert.Equal(1, found.Rows.Count);
            Assert.Equal("B", found.Rows[0]["lid"]);
            Assert.Equal(2, found.Rows[0]["ID"]);
            Assert.Equal("A", search.SearchListToDataSet("tbl_ticket", Where("lid", "A")).Tables[0].Rows[0]["lid"]);
            Assert.Equal(2, search.GetAllDataToTable("tbl_ticket").Rows.Count);
            Assert.Equal(2, search.GetAllDataToDataSet("tbl_ticket").Tables[0].Rows.Count);

            // A missing list: no table from a search, one empty table from a full read.
            Assert.Empty(search.SearchListToDataSet("tbl_none", new SPQuery()).Tables);
            Assert.Empty(search.GetAllDataToDataSet("tbl_none").Tables[0].Rows);
            // A search with no match gives a table with no columns, not the list's columns with no
            // rows.
            Assert.Empty(search.SearchListToTable("tbl_ticket", Where("state", "lost")).Columns);
        }

        [Fact]
        public void SearchManagerPassesOnQueryErrors()
        {
            Site.Open().NewList("tbl_ticket", "lid");
            // owner is not a field of the list, so the query fails and the error reaches the
            // caller instead of an empty result.
            Assert.ThrowsAny<System.Exception>(() => new SPSearchManager().SearchListToTable("tbl_ticket", Where("owner", "x")));
        }

        [Fact]
        public void UpdateManagerAddsUpdatesAndDeletes()
        {
            Site.Open().NewList("tbl_ticket", "lid", "state");
            Tickets tickets = new Tickets();
            DataTable rows = Site.Table("lid", "state");
            rows.Rows.Add("A", "open");
            rows.Rows.Add("B", "open");

            // AddOne adds only the first row (A, ID 1); AddMany then adds both, giving A, A, B
            // with IDs 1, 2, 3.
            Assert.Equal(1, tickets.AddOne(rows));
            Assert.True(tickets.AddMany(rows));
            DataTable all = All();
            Assert.Equal(new object[] { "A", "A", "B" }, new[] { all.Rows[0]["lid"], all.Rows[1]["lid"], all.Rows[2]["lid"] });
            // The rows carry no Title column, yet the first item's Title reads "0".
            Assert.Equal("0", all.Rows[0]["Title"]);

            DataTable done = Site.Table("state");
            done.Rows.Add("done");
            Assert.Equal(1, tickets.UpdOne(Where("lid", "A"), done));
            Assert.True(tickets.Exists(Where("state", "done")));
            Assert.True(tickets.UpdMany(Where("lid", "A"), done));
            Assert.Equal(2, new SPSearchManager().SearchListToTable(Tickets.listName, Where("state", "done")).Rows.Count);
            Assert.False(tickets.UpdMany(Where("lid", "Z"), done));
            // Several rows: each matched item takes its own row.
            DataTable openDone = Site.Table("state");
            openDone.Rows.Add("open");
            openDone.Rows.Add("done");
            Assert.True(tickets.UpdMany(Where("lid", "A"), openDone));
            // Row 0 (open) went to item 1 and row 1 (done) to item 2, so item 2 is the one done
            // item.
            Assert.Equal(2, new SPSearchManager().SearchListToTable(Tickets.listName, Where("state", "done")).Rows[0]["ID"]);
            Assert.Equal("open", All().Rows[0]["state"]);

            DataTable closed = Site.Table("state");
            closed.Rows.Add("closed");
            // B is item 3, the ID UpdDataOne returns.
            Assert.Equal(3, tickets.UpdDataOne(Where("lid", "B"), closed, Tickets.listName));

            // DelOne removes item 1 and DelMany removes done item 2. ClearListData empties the
            // rest, so the last DelOne finds nothing and returns 0.
            Assert.Equal(1, tickets.DelOne(Where("lid", "A")));
            Assert.True(tickets.DelMany(Where("state", "done")));
            Assert.False(tickets.Exists(Where("lid", "A")));
            Assert.True(tickets.ClearListData(Tickets.listName));
            Assert.Empty(All().Rows);
            Assert.Equal(0, tickets.DelOne(Where("lid", "B")));
        }

        [Fact]
        public void CheckListAnswersForSiteUsers()
        {
            SPWeb web = Site.Open("dom\\bob", true);
            web.Users.Add("dom\\bob", "", "Bob Li", "");
            new SPGroup(7, "Desk").AddUser(web.CurrentUser);
            SPCheckList check = new SPCheckList();

            // Login matching ignores case; an unknown or empty login gives "" rather than null.
            Assert.Equal("Bob Li", check.GetUserName("DOM\\bob"));
            Assert.Equal("", check.GetUserName("dom\\eve"));
            Assert.Equal("", check.GetUserName(""));

            string user = "";
            string[] roles = null;
            // Both ref arguments are filled: the current login and the user's group ids as
            // strings.
            Assert.True(check.IsSiteAdmin(ref user, ref roles));
            Assert.Equal("dom\\bob", user);
            Assert.Equal(new[] { "7" }, roles);

            web.NewList("tbl_ticket", "lid");
            Assert.Equal("tbl_ticket", check.SearchListByName("Tbl_Ticket").Title);
            Assert.Null(check.SearchListByName("tbl_none"));
        }

        [Fact]
        public void NewLidFollowsTheHighestWithPrefixAndPadding()
        {
            SPList list = Site.Open().NewList("tbl_ticket", "lid");
            Tickets tickets = new Tickets();
            // An empty list starts at 1; an empty prefix gives the bare nine digits.
            Assert.Equal("000000001", tickets.NewLid(""));
            Assert.Equal("KB000000001", tickets.NewLid());

            list.Add("lid", "KB000000041").Add("lid", "KB000000007");
            // The highest number wins whatever the item order: 41 and 7 give 42.
            Assert.Equal("KB000000042", tickets.NewLid());

            list.Add("lid", "KB1234567890");
            // A number past nine digits is neither padded nor cut: 1234567890 gives 1234567891.
            Assert.Equal("KB1234567891", tickets.NewLid());
        }
    }
}
