/*
 * Exercises PowerQueryManager's naming and matching rules directly on a fresh active workbook.
 * Queries get the 'TW ' prefix and a sanitised name, and carry a '// TabWeaver-Id:' marker line
 * above their M. They are found first by that marker, then by name, and take ' (2)', ' (3)'
 * suffixes when their name is already used. The file also checks that PowerQueryLoader keeps the
 * artifacts of two queries apart when one name begins the other. Queries and Name read
 * Workbook.Queries through dynamic, and NewDef makes a definition with only an Id and a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TabWeaver;
using TabWeaver.PowerQuery;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.Tests
{
    public class PowerQueryManagerTests
    {
        /// <summary>
        /// Copies the queries into a list in workbook order, so tests can index them and compare
        /// name sequences.
        /// </summary>
        private static List<dynamic> Queries(Excel.Workbook workbook)
        {
            var list = new List<dynamic>();
            foreach (dynamic q in ((dynamic)workbook).Queries) list.Add(q);
            return list;
        }

        private static string Name(dynamic q) => (string)q.Name;

        /// <summary>
        /// A fresh hyphenated GUID for each definition keeps Ids distinct.
        /// </summary>
        private static Def NewDef(string name) => new Def { Id = Guid.NewGuid().ToString("D"), QueryName = name };

        [Fact]
        public void Upsert_creates_a_prefixed_sanitised_query_carrying_the_id_marker()
        {
            var workbook = StandIn.NewActiveWorkbook();
            // Spaces at both ends are trimmed, '/', ':', '[' and ']' become '_', and inner runs of
            // spaces shrink to one: 'Sales/West:  [Q1]' becomes 'Sales_West_ _Q1_'.
            var def = NewDef("  Sales/West:  [Q1]  ");

            PowerQueryManager.UpsertPowerQuery(workbook, def, "let x = 1 in x");

            var query = Queries(workbook).Single();
            Assert.Equal("TW Sales_West_ _Q1_", Name(query));
            // The marker line and CRLF go in front of the given M, which is kept unchanged.
            Assert.Equal("// TabWeaver-Id: " + def.Id + "\r\nlet x = 1 in x", (string)query.Formula);
        }

        [Fact]
        public void Upsert_finds_its_query_by_id_after_an_excel_rename_then_an_untagged_one_by_name_and_numbers_a_clash()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var sales = NewDef("Sales");
            PowerQueryManager.UpsertPowerQuery(workbook, sales, "m1");
            // Renaming in Excel leaves the marker, so the later upsert of sales still finds this
            // query by Id.
            Queries(workbook).Single().Name = "Renamed in Excel";
            var revenue = NewDef("Revenue");
            PowerQueryManager.UpsertPowerQuery(workbook, revenue, "m2");
            ((dynamic)workbook).Queries.Add("TW Legacy", "let a = 1 in a");

            // sales now wants 'TW Revenue', which revenue's query holds, so sales's own query
            // becomes 'TW Revenue (2)' instead.
            sales.QueryName = "Revenue";
            PowerQueryManager.UpsertPowerQuery(workbook, sales, "m3");
            var legacy = NewDef("Legacy");
            // No query carries legacy's Id, so the untagged 'TW Legacy' is matched by name and
            // given the marker.
            PowerQueryManager.UpsertPowerQuery(workbook, legacy, "m4");
            // Another definition's query under the same name is left to it.
            var another = NewDef("Revenue");
            PowerQueryManager.UpsertPowerQuery(workbook, another, "m5");

            var queries = Queries(workbook);
            // The names follow creation order. sales's query stays first though renamed twice, and
            // another's new query takes the next free number, (3).
            Assert.Equal(new[] { "TW Revenue (2)", "TW Revenue", "TW Legacy", "TW Revenue (3)" }, queries.Select(q => Name(q)));
            Assert.Equal("// TabWeaver-Id: " + sales.Id + "\r\nm3", (string)queries[0].Formula);
            Assert.Equal("// TabWeaver-Id: " + revenue.Id + "\r\nm2", (string)queries[1].Formula);
            Assert.Equal("// TabWeaver-Id: " + legacy.Id + "\r\nm4", (string)queries[2].Formula);
            Assert.Equal("// TabWeaver-Id: " + another.Id + "\r\nm5", (string)queries[3].Formula);
        }

        [Fact]
        public void A_query_whose_name_begins_another_ones_loads_through_its_own_connection_table_pivot_and_model_table()
        {
            var workbook = StandIn.NewActiveWorkbook();
            foreach (var name in new[] { "TW Sales West", "TW Sales" })
            {
                // 'TW Sales West' is loaded first, so a lookup of 'TW Sales' that matched by
                // prefix would find it. The asserts check that each artifact names its own query.
                PowerQueryLoader.EnsureQueryInDataModel(workbook, name);
                PowerQueryLoader.LoadQueryTo(workbook, name, LoadToOption.Table, listObjectName: name);
                PowerQueryLoader.LoadQueryTo(workbook, name, LoadToOption.PivotTable, pivotTableName: name);
            }

            var sheets = workbook.Worksheets.Cast<Excel.Worksheet>().ToList();
            var tables = sheets.SelectMany(ws => ws.ListObjects.Cast<Excel.ListObject>()).Select(t => (string)t.QueryTable.Connection).ToList();
            var pivots = sheets.SelectMany(ws => ((Excel.PivotTables)ws.PivotTables(Type.Missing)).Cast<Excel.PivotTable>())
                .Select(p => (string)p.PivotCache().Connection).ToList();
            var models = workbook.Model.ModelTables.Cast<Excel.ModelTable>().Select(t => t.SourceWorkbookConnection.Name);
            // Each query gets one connection named 'Query - ' plus its name, and the data model
            // tables use those same connections.
            Assert.Equal(new[] { "Query - TW Sales West", "Query - TW Sales" }, workbook.Connections.Cast<Excel.WorkbookConnection>().Select(c => c.Name));
            Assert.Equal(new[] { "Query - TW Sales West", "Query - TW Sales" }, models);
            foreach (var name in new[] { "TW Sales West", "TW Sales" })
            {
                // The trailing semicolon in 'Location=' + name + ';' tells 'TW Sales' apart from
                // 'TW Sales West'.
                Assert.Single(tables, c => c.Contains("Location=" + name + ";"));
                Assert.Single(pivots, c => c.Contains("Location=" + name + ";"));
            }
        }

        [Fact]
        public void Rename_targets_the_id_and_marks_an_unmarked_query_found_by_its_previous_name()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var def = NewDef("Sales");
            PowerQueryManager.UpsertPowerQuery(workbook, def, "m1");
            ((dynamic)workbook).Queries.Add("TW Legacy", "let a = 1 in a");
            ((dynamic)workbook).Queries.Add("TW Taken", "");

            // 'TW Taken' already exists, so renaming def to 'Taken' yields 'TW Taken (2)'.
            PowerQueryManager.RenamePowerQuery(workbook, def.Id, "Taken");
            string legacyId = Guid.NewGuid().ToString("D");
            // The Id is new and no query carries it, so the previous name 'Legacy' finds the
            // untagged 'TW Legacy', which is renamed and marked with that Id.
            dynamic legacy = PowerQueryManager.RenamePowerQuery(workbook, legacyId, "Modern", "Legacy");

            Assert.Equal(new[] { "TW Taken (2)", "TW Modern", "TW Taken" }, Queries(workbook).Select(q => Name(q)));
            Assert.Equal("// TabWeaver-Id: " + legacyId + "\r\nlet a = 1 in a", (string)legacy.Formula);
            // With an unknown Id and no previous name, nothing is found and null is returned.
            Assert.Null(PowerQueryManager.RenamePowerQuery(workbook, Guid.NewGuid().ToString("D"), "Nothing"));
        }

        [Fact]
        public void Delete_removes_by_id_then_by_name_and_reports_what_it_found()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var byId = NewDef("One");
            PowerQueryManager.UpsertPowerQuery(workbook, byId, "m1");
            PowerQueryManager.UpsertPowerQuery(workbook, NewDef("Two"), "m2");

            // Found by Id, only 'TW One' is removed; 'TW Two' survives until the next call.
            Assert.True(PowerQueryManager.DeletePowerQuery(workbook, byId.Id, "Two", out bool found));
            Assert.True(found);
            // An Id that matches nothing falls back to the name, which removes 'TW Two'.
            Assert.True(PowerQueryManager.DeletePowerQuery(workbook, Guid.NewGuid().ToString("D"), "Two", out found));
            Assert.True(found);
            Assert.Empty(Queries(workbook));
            // Nothing is left, yet the call returns true with found false, so the return value
            // does not mean something was removed.
            Assert.True(PowerQueryManager.DeletePowerQuery(workbook, null, "Two", out found));
            Assert.False(found);
        }
    }
}
