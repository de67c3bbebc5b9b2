/*
 * Saves query definitions into an Excel workbook's custom XML part through ManageQueriesForm's
 * private save and reads them back through WorkbookConfigXml. The save and some lookups work on
 * whichever workbook TaskPaneController.Instance holds, so each test first makes a new workbook
 * active with StandIn.NewActiveWorkbook; LoadAllQueries takes its workbook explicitly. The tests
 * cover the creator metadata stamped on save, the encoded form of the stored text, overwriting by
 * id, recovery of a damaged part and deletion by id.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using TabWeaver;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver.Tests
{
    /// <summary>
    /// A blank stand-in workbook made the add-in's active one, the way Excel's activation hands it
    /// to TaskPaneController.UpdateWorkbook; and the save the Manage page uses.
    /// </summary>
    internal static class StandIn
    {
        internal static Excel.Workbook NewActiveWorkbook()
        {
            var workbook = new Excel.Application().Workbooks.Add();
            if (TaskPaneController.Instance == null)
            {
                // With no controller yet, one is made without running its constructor and placed
                // in the static Instance property, enough for UpdateWorkbook to record the
                // workbook.
                var controller = (TaskPaneController)FormatterServices.GetUninitializedObject(typeof(TaskPaneController));
                typeof(TaskPaneController).GetProperty(nameof(TaskPaneController.Instance)).SetValue(null, controller);
            }
            TaskPaneController.Instance.UpdateWorkbook(workbook);
            return workbook;
        }

        /// <summary>
        /// The save is private and static, so it is invoked by reflection with the definition as
        /// its only argument.
        /// </summary>
        internal static void Save(Def definition) =>
            typeof(ManageQueriesForm).GetMethod("SaveOrUpsertQuery_ToXml", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { definition });

        /// <summary>
        /// A fresh Guid gives each definition a distinct id, so several can be saved into one
        /// workbook.
        /// </summary>
        internal static Def NewDefinition(string name) =>
            new Def { Id = Guid.NewGuid().ToString("D"), QueryName = name, DataSourceLuid = "ds-1", AggregateResults = true };
    }

    public class WorkbookStoreTests
    {
        [Fact]
        public void Saved_definition_loads_back_by_id_stamped_and_without_nulls()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var def = StandIn.NewDefinition("Sales");

            StandIn.Save(def);

            // The id is passed in upper case and still finds the query, so lookup by id ignores
            // case.
            JObject stored = WorkbookConfigXml.LoadQueryObjectById(def.Id.ToUpperInvariant());
            Assert.Equal(def.Id, (string)stored["Id"]);
            Assert.Equal("ds-1", (string)stored["DataSourceLuid"]);
            // A property left null is not written to the stored JSON at all.
            Assert.Null(stored.Property("SingleValueCellAddress"));
            // A definition saved with no creator metadata is stamped Free and with this machine's
            // fingerprint.
            Assert.Equal("Free", (string)stored["CreatorLicenseType"]);
            Assert.Equal(LicenseManager.GetMachineFingerprint(), (string)stored["CreatorMachineFingerprint"]);
            Assert.Equal("Sales", WorkbookConfigXml.LoadAllQueries(workbook).Single().QueryName);
        }

        [Fact]
        public void Stored_text_is_prefixed_base64_of_the_obfuscated_json()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var def = StandIn.NewDefinition("Secret Sales");
            StandIn.Save(def);

            var part = WorkbookConfigXml.GetOrCreateConfigPart(workbook);
            var node = WorkbookConfigXml.FindQueryNodeById(part, def.Id);
            string text = WorkbookConfigXml.GetDirectChildElement(node, "Json").Text;

            // The stored text starts with "enc:" and does not show the query name in plain text;
            // DecodeStoredJson turns it back into readable JSON.
            Assert.StartsWith("enc:", text);
            Assert.DoesNotContain("Secret", text);
            Assert.Equal("Secret Sales", (string)JObject.Parse(WorkbookConfigXml.DecodeStoredJson(text))["QueryName"]);
        }

        [Fact]
        public void Saving_an_existing_id_rewrites_its_node_and_loads_sorted_by_name()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var first = StandIn.NewDefinition("beta");
            StandIn.Save(first);
            StandIn.Save(StandIn.NewDefinition("Alpha"));
            // Saving again with the same id replaces that node, so the workbook keeps one part
            // with two nodes, and loading returns the names in alphabetical order.
            first.QueryName = "Gamma";
            StandIn.Save(first);

            var part = WorkbookConfigXml.GetOrCreateConfigPart(workbook);
            Assert.Equal(1, workbook.CustomXMLParts.SelectByNamespace(WorkbookConfigXml.TabWeaverXmlNs).Count);
            Assert.Equal(2, WorkbookConfigXml.GetAllQueryNodes(part).Count);
            Assert.Equal(new[] { "Alpha", "Gamma" }, WorkbookConfigXml.LoadAllQueries(workbook).Select(q => q.QueryName));
        }

        [Fact]
        public void Loading_another_workbook_resets_its_own_damaged_part_and_leaves_the_active_one()
        {
            var other = new Excel.Application().Workbooks.Add();
            // Adds a part in the add-in's namespace whose root is not one the add-in writes, so
            // that workbook's store is damaged.
            other.CustomXMLParts.Add("<Damaged xmlns=\"" + WorkbookConfigXml.TabWeaverXmlNs + "\"/>");
            var active = StandIn.NewActiveWorkbook();
            StandIn.Save(StandIn.NewDefinition("Active"));

            // Loading the damaged workbook returns nothing and gives its part a valid root again,
            // while the active workbook's query stays loadable.
            Assert.Empty(WorkbookConfigXml.LoadAllQueries(other));

            Assert.NotNull(WorkbookConfigXml.GetRootNode(WorkbookConfigXml.GetOrCreateConfigPart(other)));
            Assert.Equal(new[] { "Active" }, WorkbookConfigXml.LoadAllQueries(active).Select(q => q.QueryName));
        }

        [Fact]
        public void Delete_removes_only_that_query()
        {
            var workbook = StandIn.NewActiveWorkbook();
            var keep = StandIn.NewDefinition("Keep");
            var drop = StandIn.NewDefinition("Drop");
            StandIn.Save(keep);
            StandIn.Save(drop);

            // Deletion takes only an id and works on the active workbook, leaving the other query
            // in place.
            WorkbookConfigXml.DeleteQueryById_FromXml(drop.Id);

            Assert.Null(WorkbookConfigXml.LoadQueryJsonById(drop.Id));
            Assert.NotNull(WorkbookConfigXml.LoadQueryJsonById(keep.Id));
            Assert.Equal(new[] { "Keep" }, WorkbookConfigXml.LoadAllQueries(workbook).Select(q => q.QueryName));
        }
    }
}
