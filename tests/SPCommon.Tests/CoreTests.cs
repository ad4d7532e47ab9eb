/*
 * Runs SPCommon's helpers against the in-memory SharePoint. The tests cover function labels, close
 * codes, relation counts, restraint and CAML query builders, and DataTable copies. Each data test
 * calls Site.Open() first, builds lists and adds rows, then checks which rows a built SPQuery
 * finds through SPSearchManager. Joined concatenates one column of the found rows in order, so an
 * expected "ab" checks both which rows match and their order.
 */
using System.Data;
using Microsoft.SharePoint;
using SPCommon.Permission;
using SPCommon.relation;
using SPCommon.Restraint;
using Xunit;

namespace SPCommon.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The column's values of the rows the query finds, joined.
        /// </summary>
        static string Joined(string listName, SPQuery query, string column)
        {
            string found = "";
            foreach (DataRow row in new SPSearchManager().SearchListToTable(listName, query).Rows)
                found += row[column];
            return found;
        }

        [Fact]
        public void FunctionLabelsAreTheirAttachedText()
        {
            Assert.Equal("关闭服务", FunctionService.Close.GetText());
            Assert.Equal("暂缓", FunctionTask.Suspend.GetText());
            Assert.Equal("查看日志附件", FunctionWorkOrder.ViewAttachment.GetText());
            Assert.Equal("修改", FunctionKB.Mofidy.GetText());
        }

        [Fact]
        public void CloseCodesAreCreatedReadAndFiltered()
        {
            Site.Open();
            SPCloseCode closeCode = new SPCloseCode();
            Assert.Equal("tbl_close_code  创建成功！", closeCode.CreateTable());
            // A second CreateTable reports the list as existing rather than creating it again.
            Assert.Equal("tbl_close_code  已经存在！", closeCode.CreateTable());

            SPList list = closeCode.SearchListByName(SPCloseCode.listName);
            // Close_id 2 appears twice and close_name "fixed" appears twice, so duplicates on
            // either field are kept.
            list.Add("close_id", "1", "close_name", "fixed").Add("close_id", "2", "close_name", "moved")
                .Add("close_id", "2", "close_name", "gone").Add("close_id", "3", "close_name", "fixed");
            Assert.Equal(4, SPCloseCode.GetAllCloseCode().Rows.Count);

            // Adjacent matches that are removed one after the other are all checked.
            DataTable fixedCodes = SPCloseCode.GetCloseCodeByField(SPCloseCode.strclose_name, "fixed");
            // The first and fourth rows are the "fixed" ones, and they come back in insertion
            // order.
            Assert.Equal(new object[] { "1", "3" }, new[] { fixedCodes.Rows[0]["close_id"], fixedCodes.Rows[1]["close_id"] });
            Assert.Equal(2, fixedCodes.Rows.Count);
            // A value no row has gives an empty table, not null.
            Assert.Empty(SPCloseCode.GetCloseCodeByField(SPCloseCode.strclose_id, "9").Rows);

            DataTable dt = new DataTable();
            dt.Columns.Add("x");
            dt.Rows.Add("y");
            // CreateTable on a passed table drops its own column "x" and its row, leaving exactly
            // the close-code columns.
            closeCode.CreateTable(dt);
            Assert.Equal(new[] { "close_id", "close_name" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(2, dt.Columns.Count);
            Assert.Empty(dt.Rows);
        }

        [Fact]
        public void UseCountCountsOnlyThatForm()
        {
            SPWeb web = Site.Open();
            SPRelation relation = new SPRelation();
            // Before tbl_relation exists the count is 0 rather than an error.
            Assert.Equal(0, relation.SPUseCount("F1"));

            web.NewList("tbl_relation", "source_wf_id", "source_form_id", "dest_wf_id", "dest_form_id", "flag")
                .Add("dest_form_id", "F1").Add("dest_form_id", "F2").Add("dest_form_id", "F1").Add("source_form_id", "F1");
            // Only dest_form_id is counted: two of the four rows have F1 there, and the row with
            // F1 in source_form_id is not counted.
            Assert.Equal(2, relation.SPUseCount("F1"));
            // A value holding ' and < still forms a valid query and matches nothing.
            Assert.Equal(0, relation.SPUseCount("F1'<"));
        }

        [Fact]
        public void RestraintQueriesFindOnlyTheirRows()
        {
            SPWeb web = Site.Open();
            SPWFRestraint restraint = new SPWFRestraint();
            SPSearchManager search = new SPSearchManager();
            web.NewList(SPWFRestraint.listNameForm, "form_name", "wf_id", "form_en_name")
                .Add("wf_id", "S").Add("wf_id", "W").Add("wf_id", "S");
            // An empty first argument matches on wf_id alone: items 1 and 3 have S.
            Assert.Equal(2, search.SearchListToTable(SPWFRestraint.listNameForm, restraint.RetSPQueryForForm("", "S")).Rows.Count);
            // With "2" the first row found is the second item, whose wf_id is W.
            Assert.Equal("W", search.SearchListToTable(SPWFRestraint.listNameForm, restraint.RetSPQueryForForm("2", "S")).Rows[0]["wf_id"]);

            web.NewList(SPWFRestraint.listName, "current_wf_id", "current_status_id", "restrict_type", "affect_status_id", "relation_type",
                    "affect_wf_id", "affect_next_status_id", "auto_change", "next_action", "remark")
                .Add("current_wf_id", "S", "current_status_id", "1", "affect_next_status_id", "2", "remark", "a")
                .Add("current_wf_id", "S", "current_status_id", "1", "affect_next_status_id", "3", "remark", "b")
                .Add("affect_wf_id", "S", "affect_status_id", "1", "affect_next_status_id", "2", "relation_type", "上", "remark", "c")
                .Add("affect_wf_id", "S", "affect_status_id", "4", "affect_next_status_id", "2", "relation_type", "上", "remark", "d");
            System.Func<SPQuery, string> remarks = query => Joined(SPWFRestraint.listName, query, "remark");
            // Empty type matches current_wf_id S with current_status_id 1, giving rows a and b in
            // insertion order.
            Assert.Equal("ab", remarks(restraint.RetSPQueryForStatus("", "S", "1")));
            // With "3" the match moves to the affect fields: only row c has affect_wf_id S and
            // affect_status_id 1, while d has 4.
            Assert.Equal("c", remarks(restraint.RetSPQueryForStatus("3", "S", "1")));
            // The next status "3" narrows a and b to b, the row whose affect_next_status_id is 3.
            Assert.Equal("b", remarks(restraint.RetSPQueryForStatusCheck("", "S", "1", "3")));
            Assert.Equal("d", remarks(restraint.RetSPQueryForStatusCheck("4", "S", "1", "3")));
            Assert.Equal("a", remarks(restraint.RetSPQueryForStatusCheck("2", "S", "1")));
            // With "下" rows a and b match on current_wf_id and current_status_id, though neither
            // has affect_next_status_id 9.
            Assert.Equal("ab", remarks(restraint.RetSPQueryForStatusCheckAt("", "下", "S", "1", "9")));
            // With "上" and an empty status, rows c and d both match: affect_wf_id S, relation_type
            // 上, next status 2.
            Assert.Equal("cd", remarks(restraint.RetSPQueryForStatusCheckAt("", "上", "S", "", "2")));
            // Adding status "1" drops d, whose affect_status_id is 4.
            Assert.Equal("c", remarks(restraint.RetSPQueryForStatusCheckAt("", "上", "S", "1", "2")));
            Assert.Equal("a", remarks(restraint.RetSPQueryForStatusCheckAt("1", "上", "S", "1", "2")));

            web.NewList(SPWFRestraint.listNamelink, "source_wf_id", "source_form_id", "dest_wf_id", "dest_form_id", "flag")
                .Add("source_wf_id", "S", "source_form_id", "F1", "dest_wf_id", "W", "dest_form_id", "F2", "flag", "up")
                .Add("source_wf_id", "W", "source_form_id", "F2", "dest_wf_id", "S", "dest_form_id", "F9", "flag", "down")
                .Add("source_wf_id", "S", "source_form_id", "F1", "dest_wf_id", "K", "dest_form_id", "F3", "flag", "kb");
            System.Func<SPQuery, string> flags = query => Joined(SPWFRestraint.listNamelink, query, "flag");
            // With "上", S/F1 → W/F2 is found as the row whose source is S and whose destination is
            // W with F2.
            Assert.Equal("up", flags(restraint.RetSPQueryForLink("S", "F2", "W", "上")));
            // With "下" the sides swap: the row whose source is W with F2 and whose destination is
            // S.
            Assert.Equal("down", flags(restraint.RetSPQueryForLink("S", "F2", "W", "下")));
            // Every row with source S and form F1 is found whatever its destination, in insertion
            // order: up then kb.
            Assert.Equal("upkb", flags(restraint.RetSPQueryForLinkAllDestID("S", "F1")));

            web.NewList("tbl_item", "lid", "affect_status_id").Add("lid", "7", "affect_status_id", "1").Add("lid", "7", "affect_status_id", "2").Add("lid", "07");
            // Lid is compared as text, so "07" does not match "7".
            Assert.Equal(2, search.SearchListToTable("tbl_item", restraint.RetSPQueryForList("7")).Rows.Count);
            // A blank second argument filters nothing: both lid 7 rows are found.
            Assert.Equal(2, search.SearchListToTable("tbl_item", restraint.RetSPQueryForList("7", " ")).Rows.Count);
            // With "2" the row found is item 2, whose affect_status_id is 2.
            Assert.Equal(2, search.SearchListToTable("tbl_item", restraint.RetSPQueryForList("7", "2")).Rows[0]["ID"]);

            DataTable dt = new DataTable();
            restraint.CreateTable(dt);
            Assert.Equal(11, dt.Columns.Count);
            // strLinkToWord is the relation word 上 stored in relation_type.
            dt.Rows.Add()[SPWFRestraint.strrelation_type] = SPWFRestraint.strLinkToWord;
            Assert.Equal("上", dt.Rows[0][SPWFRestraint.strrelation_type]);
        }

        [Fact]
        public void QueryHelpersBuildOrAndQueries()
        {
            // "size:Number" makes size a Number field, so 1 and 2 are stored as numbers.
            SPList list = Site.Open().NewList("tbl_ticket", "lid", "size:Number").Add("lid", "A", "size", 1).Add("lid", "B", "size", 2).Add("lid", "C", "size", 2);
            SPSearchManager search = new SPSearchManager();

            DataTable ids = Site.Table("ID", "key");
            ids.Rows.Add("1", "A");
            ids.Rows.Add("3", "C");
            // Counter values "1" and "3" are compared as numbers and match items A and C.
            Assert.Equal(2, search.SearchListToTable("tbl_ticket", SPMgrQuery.RetSPQueryForOr(ids, "ID", "Counter")).Rows.Count);
            // The values come from the table's key column and are matched against the list's lid
            // field.
            Assert.Equal(2, search.SearchListToTable("tbl_ticket", SPMgrQuery.RetSPQueryForOr(ids, "key", "lid", "Text")).Rows.Count);

            DataTable and = new DataTable();
            and.Columns.Add("lid", typeof(string));
            and.Columns.Add("size", typeof(int));
            and.Rows.Add("B", 2);
            DataTable found = search.SearchListToTable("tbl_ticket", SPMgrQuery.RetSPQuery(and));
            // The int 2 in the query matches the stored number 2, so item B (ID 2) is found.
            Assert.Equal(2, found.Rows[0]["ID"]);
            Assert.Equal(1, found.Rows.Count);
            and.Rows.Add("C", 2);
            // Rows of the input are combined so that an item must fit both: no item is both B and
            // C. An Or would have found two.
            Assert.Empty(search.SearchListToTable("tbl_ticket", SPMgrQuery.RetSPQuery(and)).Rows);

            // Empty input gives a query with no Where, which matches every item.
            Assert.Equal("", SPMgrQuery.RetSPQueryForOr(new DataTable(), "ID", "Counter").Query);
            // An empty CAML type also leaves the Query empty.
            Assert.Equal("", SPMgrQuery.RetSPQueryForOr(ids, "key", "lid", "").Query);
            // A null table yields no Where, so all three items are found.
            Assert.Equal(3, search.SearchListToTable("tbl_ticket", SPMgrQuery.RetSPQuery(null)).Rows.Count);

            // A date goes into the query as ISO 8601, whatever the culture.
            DataTable dates = new DataTable();
            dates.Columns.Add("due", typeof(System.DateTime));
            dates.Rows.Add(new System.DateTime(2026, 12, 14, 8, 30, 0));
            Assert.Contains(">2026-12-14T08:30:00<", SPMgrQuery.RetSPQuery(dates).Query);
            Assert.Contains(">2026-12-14T08:30:00<", SPMgrQuery.RetSPQueryForOr(dates, "due", "DateTime").Query);
            Assert.Contains(">2026-12-14T08:30:00<", SPMgrQuery.RetSPQueryForOr(dates, "due", "due", "DateTime").Query);

            // The CAML type follows the .NET type.
            Assert.Equal("Text", SPMgrQuery.GetCamlTypeOf(typeof(string)));
            Assert.Equal("Number", SPMgrQuery.GetCamlTypeOf(typeof(int)));
            Assert.Equal("DateTime", SPMgrQuery.GetCamlTypeOf(typeof(System.DateTime)));
            // A bool gives "", which, as the empty-type case above shows, leaves the Query empty.
            Assert.Equal("", SPMgrQuery.GetCamlTypeOf(typeof(bool)));
        }

        [Fact]
        public void DataTableCopiesTakeColumnsAndRows()
        {
            DataTable old = new DataTable();
            old.Columns.Add("ID", typeof(int));
            old.Columns.Add("name", typeof(string));
            old.Rows.Add(1, "a");
            old.Rows.Add(2, "b");

            DataTable columns = new DataTable();
            // Only the columns are copied, keeping their data types.
            SPDataTableCopy.CopyTableColumns(columns, old.Columns);
            Assert.Equal(typeof(int), columns.Columns["ID"].DataType);
            Assert.Empty(columns.Rows);

            DataTable all = new DataTable();
            SPDataTableCopy.CopyTableData(all, old);
            Assert.Equal("b", all.Rows[1]["name"]);

            DataTable picked = new DataTable();
            // Copies just the rows picked by Select, onto the given column set.
            SPDataTableCopy.CopyTableData(picked, old.Select("ID = 2"), old.Columns);
            Assert.Equal(2, picked.Rows[0]["ID"]);
            Assert.Equal(1, picked.Rows.Count);

            DataTable one = new DataTable();
            // Copies a single row along with the source table's columns.
            SPDataTableCopy.CopyTableData(one, old.Rows[0], old);
            Assert.Equal("a", one.Rows[0]["name"]);
            Assert.Equal(1, one.Rows.Count);

            DataTable noId = new DataTable();
            // Copies the row but leaves out the ID column.
            SPDataTableCopy.CopyTableDataNoID(noId, old.Rows[1], old);
            Assert.False(noId.Columns.Contains("ID"));
            Assert.Equal("b", noId.Rows[0]["name"]);
        }
    }
}
