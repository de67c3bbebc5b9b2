/*
 * Each test builds a FilterEditorForm on a fresh FieldRecord, sets controls on the selected tab,
 * and calls the private OK handler by reflection. It then copies the result into the record with
 * ApplyToField and checks the record's filter properties and the editor's SummaryText. Reopen
 * feeds a saved record into a second editor and OKs it unchanged, so the round-trip tests show
 * which settings come back on edit. The error tests expect OK to leave DialogResult unset, write a
 * message into lblError and leave the summary empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TabWeaver;
using Xunit;

namespace TabWeaver.Tests
{
    /// <summary>
    /// The filter editor's six tabs, each taken into a FieldRecord through ApplyToField as the query
    /// builder does after OK, and the error paths of the forms. Inputs are set on the embedded
    /// forms' controls by name. OK is pressed through the editor's own handler on a dialog that is
    /// never shown (only the test of the shown editor shows it), so the List tab does not fetch
    /// values from the server: its rows are put in as the server would list them.
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// Tests pass one of these names as the starting type and then read controls from the
        /// selected tab, so the name given must match an entry here exactly.
        /// </summary>
        private static readonly List<string> AllTypes = new List<string>
        {
            "List", "Match", "Quantitative - Numerical", "Quantitative - Date", "Relative Date", "Top/Bottom N"
        };

        /// <summary>
        /// Name and caption are both "Sales", which is where the summaries' "of Sales" comes from;
        /// only the data type varies between tests.
        /// </summary>
        private static FieldRecord Field(string dataType) =>
            new FieldRecord { FieldName = "Sales", FieldCaption = "Sales", DataType = dataType };

        /// <summary>
        /// Sales and Profit are the fields the Top/Bottom tab lists as measures, which is why that
        /// test can select "Profit".
        /// </summary>
        private static FilterEditorForm Editor(FieldRecord field, string type) =>
            new FilterEditorForm("ds-luid", field, new[] { new ListViewItem("Sales"), new ListViewItem("Profit") }, AllTypes, type);

        /// <summary>Finds a control of the form on the tab shown, since the forms share control names.</summary>
        private static T Find<T>(FilterEditorForm editor, string name) where T : Control =>
            (T)((TabControl)editor.Controls.Find("tabFilterTypes", false).Single()).SelectedTab.Controls.Find(name, true).Single();

        /// <summary>
        /// The handler is private, so it is reached by reflection with a null sender. The editor's
        /// DialogResult becomes OK only when the form on the tab accepts its input, which is how
        /// the error tests get false back.
        /// </summary>
        private static bool PressOk(FilterEditorForm editor)
        {
            typeof(FilterEditorForm).GetMethod("btnOk_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(editor, new object[] { null, EventArgs.Empty });
            return editor.DialogResult == DialogResult.OK;
        }

        /// <summary>Lists the values in the List tab as its fetch does once the server answers.</summary>
        private static ListView ListValues(FilterEditorForm editor, params string[] values)
        {
            // The three members are filled in the order the fetch would: the full value list and
            // item count first, then PopulateList builds the rows from its own separate copy of
            // the values.
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var form = (FilterListForm)typeof(FilterEditorForm).GetField("_listForm", Private).GetValue(editor);
            typeof(FilterListForm).GetField("allValues", Private).SetValue(form, values.ToList());
            typeof(FilterListForm).GetField("originalItemCt", Private).SetValue(form, values.Length);
            typeof(FilterListForm).GetMethod("PopulateList", Private).Invoke(form, new object[] { values.ToList() });
            // The List tab must be the selected tab here, since Find only searches the selected
            // tab.
            return Find<ListView>(editor, "lvListFilterFields");
        }

        /// <summary>
        /// Only rows currently in the list are read, in display order, so rows hidden by a search
        /// never appear in this result even when they are ticked.
        /// </summary>
        private static IEnumerable<string> Ticked(ListView list) => list.CheckedItems.Cast<ListViewItem>().Select(i => i.Text);

        /// <summary>Opens the editor again on the saved field and OKs it unchanged, as editing again does.</summary>
        private static FieldRecord Reopen(FieldRecord saved, string type)
        {
            // A fresh record of the same data type receives the result, so any setting the editor
            // fails to load from saved stays unset on the returned record.
            var again = Field(saved.DataType);
            using (var editor = Editor(saved, type))
            {
                Assert.True(PressOk(editor));
                editor.ApplyToField(again);
            }
            return again;
        }

        [Fact]
        public void EditorShownAsTheBuilderShowsItKeepsItsEmbeddedFormsEnabled() => UiThread.Run(() =>
        {
            // Without List, whose values are fetched from the server once it shows.
            var types = AllTypes.Where(t => t != "List").ToList();
            // The editor starts on the Match tab with a DATE field, and the tab list leaves out
            // List so that showing the dialog starts no server fetch.
            using (var editor = new FilterEditorForm("ds-luid", Field("DATE"), new[] { new ListViewItem("Sales") }, types, "Match"))
            {
                // Each tab holds its host panel, which holds the embedded form.
                var enabled = new List<bool>();
                // The handler records the flags and closes the dialog, so ShowDialog returns as
                // soon as the form has been shown once.
                editor.Shown += (s, e) =>
                {
                    var tabs = (TabControl)editor.Controls.Find("tabFilterTypes", false).Single();
                    // One flag is collected per tab page, read from the first child of the first
                    // child.
                    enabled.AddRange(tabs.TabPages.Cast<TabPage>().Select(t => t.Controls[0].Controls[0].Enabled));
                    editor.Close();
                };
                editor.ShowDialog();
                // A count equal to the number of types shows every tab page was visited, not only
                // the selected one.
                Assert.Equal(types.Count, enabled.Count);
                Assert.All(enabled, Assert.True);
            }
        });

        [Fact]
        public void ListTabTakesTheTickedValuesAndExclude()
        {
            var field = Field("STRING");
            // A Match setting is preset so the final assert can show that saving as a List filter
            // clears it to null.
            field.FilterMatchContains = "old";
            using (var editor = Editor(field, "List"))
            {
                // The rows are East then West, so item 0 is East.
                var list = ListValues(editor, "East", "West");
                list.Items[0].Checked = true;
                Find<CheckBox>(editor, "chkExclude").Checked = true;

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // The summary reads "(Exclude)" followed by the ticked values.
                Assert.Equal("(Exclude) East", editor.SummaryText);
            }
            Assert.Equal(new[] { "East" }, field.FilterListSelected);
            Assert.True(field.FilterListExclude);
            Assert.Null(field.FilterMatchContains);
        }

        [Fact]
        public void ListTabKeepsTicksThroughASearchAndTakesTheOnesItHides()
        {
            var field = Field("STRING");
            // Central is preset as selected, so it comes up ticked once the rows are listed.
            field.FilterListSelected = new List<string> { "Central" };
            using (var editor = Editor(field, "List"))
            {
                var list = ListValues(editor, "Central", "East", "North", "West");
                var search = Find<TextBox>(editor, "txtSearch");
                // Index 3 is West.
                list.Items[3].Checked = true;
                // The search keeps Central, East and West, so it is not case sensitive. East is in
                // the list but unticked, which leaves Central and West as the ticked rows.
                search.Text = "e";
                Assert.Equal(new[] { "Central", "West" }, Ticked(list));
                // After the search, index 1 is East, so this ticks a value that was never ticked
                // before.
                list.Items[1].Checked = true;
                // Clearing the search brings North back, and all earlier ticks survive the change
                // of rows.
                search.Text = "";
                Assert.Equal(new[] { "Central", "East", "West" }, Ticked(list));

                // Every value ticked, then a search that shows one of them.
                Find<CheckBox>(editor, "chkSelectAll").Checked = true;
                // Only West contains a "w", so after Select All the list shows one ticked row
                // while the other three stay ticked but hidden.
                search.Text = "w";
                Assert.Equal(new[] { "West" }, Ticked(list));

                // OK takes the hidden ticked values as well, which the final assert checks: all
                // four come back in their listed order.
                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
            }
            Assert.Equal(new[] { "Central", "East", "North", "West" }, field.FilterListSelected);
        }

        [Fact]
        public void MatchTabTakesItsTextsAndComesBackOnEdit()
        {
            var field = Field("STRING");
            // The preset starts-with text must appear in its box, which shows the editor loads
            // existing settings into the Match form.
            field.FilterMatchStartsWith = "A";
            using (var editor = Editor(field, "Match"))
            {
                Assert.Equal("A", Find<TextBox>(editor, "txtStartsWith").Text);
                Find<TextBox>(editor, "txtContains").Text = "b";
                Find<CheckBox>(editor, "chkExclude").Checked = true;

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // Exclude is prefixed, then each non-empty text is listed in quotes; the empty
                // ends-with box leaves no part.
                Assert.Equal("(Exclude) Starts: \"A\", Contains: \"b\"", editor.SummaryText);
            }
            // The untouched ends-with box comes out as null, not as an empty string.
            Assert.Equal(("A", (string)null, "b", (bool?)true),
                (field.FilterMatchStartsWith, field.FilterMatchEndsWith, field.FilterMatchContains, field.FilterMatchExclude));
            var again = Reopen(field, "Match");
            Assert.Equal(("A", "b", (bool?)true), (again.FilterMatchStartsWith, again.FilterMatchContains, again.FilterMatchExclude));
        }

        [Fact]
        public void NumericalTabTakesARangeAndComesBackOnEdit()
        {
            var field = Field("REAL");
            using (var editor = Editor(field, "Quantitative - Numerical"))
            {
                Find<ComboBox>(editor, "cmbQNAggregation").SelectedItem = "SUM";
                Find<TextBox>(editor, "txtMin").Text = "10";
                Find<TextBox>(editor, "txtMax").Text = "250";
                Find<CheckBox>(editor, "chkIncludeNulls").Checked = true;

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // The summary names the aggregation and caption, then the bounds, then "Incl.
                // Nulls" when that box is ticked.
                Assert.Equal("SUM of Sales, Min: 10, Max: 250, Incl. Nulls", editor.SummaryText);
            }
            // No range option was chosen, yet the type stored is "Range", so it is the tab's
            // starting choice.
            Assert.Equal(("SUM", "10", "250", "Range", (bool?)true),
                (field.FilterQNAggregation, field.FilterQMin, field.FilterQMax, field.FilterQType, field.FilterQIncludeNulls));
            var again = Reopen(field, "Quantitative - Numerical");
            Assert.Equal(("SUM", "10", "250", "Range", (bool?)true),
                (again.FilterQNAggregation, again.FilterQMin, again.FilterQMax, again.FilterQType, again.FilterQIncludeNulls));
        }

        [Fact]
        public void NumericalOnlyNullDropsTheBounds()
        {
            var field = Field("REAL");
            // A lower bound and include-nulls are preset so the assert can show that Only Null
            // clears both to null.
            field.FilterQMin = "5";
            field.FilterQIncludeNulls = true;
            using (var editor = Editor(field, "Quantitative - Numerical"))
            {
                Find<RadioButton>(editor, "rdoOnlyNull").Checked = true;
                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                Assert.Equal("Only Null", editor.SummaryText);
            }
            Assert.Equal(((string)null, (bool?)null, "Only Null"), (field.FilterQMin, field.FilterQIncludeNulls, field.FilterQType));
        }

        [Fact]
        public void DateTabTakesARangeAsIsoDates()
        {
            var field = Field("DATE");
            using (var editor = Editor(field, "Quantitative - Date"))
            {
                // The pickers hold whole dates; the record and the summary both carry them as
                // yyyy-MM-dd.
                Find<DateTimePicker>(editor, "dtpMin").Value = new DateTime(2024, 1, 1);
                Find<DateTimePicker>(editor, "dtpMax").Value = new DateTime(2024, 3, 31);

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                Assert.Equal("Min: 2024-01-01, Max: 2024-03-31", editor.SummaryText);
            }
            // Include-nulls comes out false, not null, when its box stays unticked.
            Assert.Equal(("2024-01-01", "2024-03-31", "Range", (bool?)false),
                (field.FilterQMin, field.FilterQMax, field.FilterQType, field.FilterQIncludeNulls));
            var again = Reopen(field, "Quantitative - Date");
            Assert.Equal(("2024-01-01", "2024-03-31", "Range"), (again.FilterQMin, again.FilterQMax, again.FilterQType));
        }

        [Fact]
        public void RelativeDateTabTakesLastNWithAnchorAndComesBackOnEdit()
        {
            var field = Field("DATE");
            using (var editor = Editor(field, "Relative Date"))
            {
                Find<ComboBox>(editor, "cmbPeriodType").SelectedItem = "Months";
                Find<RadioButton>(editor, "rdoLastN").Checked = true;
                Find<NumericUpDown>(editor, "nudRange").Value = 3;
                Find<CheckBox>(editor, "chkAnchorDate").Checked = true;
                Find<DateTimePicker>(editor, "dtpAnchorDate").Value = new DateTime(2024, 6, 30);
                Find<CheckBox>(editor, "chkIncludeNulls").Checked = true;

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // The summary shows the anchor in the current culture's short date form, while the
                // record keeps it as 2024-06-30.
                Assert.Equal("Last 3 Months relative to: " + new DateTime(2024, 6, 30).ToShortDateString() + " (Incl. Nulls)", editor.SummaryText);
            }
            Assert.Equal(("Months", "LastN", (int?)3, "2024-06-30", (bool?)true),
                (field.FilterRelPeriodType, field.FilterRelDateRangeType, field.FilterRelRange, field.FilterRelAnchorDate, field.FilterRelIncludeNulls));
            var again = Reopen(field, "Relative Date");
            Assert.Equal(("Months", "LastN", (int?)3, "2024-06-30", (bool?)true),
                (again.FilterRelPeriodType, again.FilterRelDateRangeType, again.FilterRelRange, again.FilterRelAnchorDate, again.FilterRelIncludeNulls));
        }

        [Fact]
        public void RelativeDateWithoutNLeavesTheRangeOut()
        {
            var field = Field("DATE");
            // A range of 3 is preset so the test can show that a choice without N clears it to
            // null.
            field.FilterRelRange = 3;
            using (var editor = Editor(field, "Relative Date"))
            {
                Find<ComboBox>(editor, "cmbPeriodType").SelectedItem = "Days";
                Find<RadioButton>(editor, "rdoLast").Checked = true;
                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // Last with Days is summarised as "Yesterday" rather than as a count.
                Assert.Equal("Yesterday", editor.SummaryText);
            }
            Assert.Equal(("Days", "Last", (int?)null), (field.FilterRelPeriodType, field.FilterRelDateRangeType, field.FilterRelRange));
        }

        [Fact]
        public void TopBottomTabTakesTheChosenMeasure()
        {
            var field = Field("STRING");
            using (var editor = Editor(field, "Top/Bottom N"))
            {
                var fields = Find<ListView>(editor, "lvTBFieldToMeasure");
                // Mono's ListView reports selected items only once its window exists.
                Assert.NotEqual(IntPtr.Zero, fields.Handle);
                fields.Items.Cast<ListViewItem>().Single(i => i.Text == "Profit").Selected = true;
                Find<ComboBox>(editor, "cmbTBAggregation").SelectedItem = "SUM";
                Find<NumericUpDown>(editor, "nudHowMany").Value = 5;
                Find<RadioButton>(editor, "rdoBottom").Checked = true;

                Assert.True(PressOk(editor));
                editor.ApplyToField(field);
                // The summary gives the direction, the count, then the aggregation of the chosen
                // measure.
                Assert.Equal("Bottom 5 by SUM of Profit", editor.SummaryText);
            }
            Assert.Equal(("Profit", "SUM", (int?)5, "Bottom"),
                (field.FilterTBFieldToMeasure, field.FilterTBAggregation, field.FilterTBHowMany, field.FilterTBDirection));
        }

        /// <summary>
        /// The three cases: min 100 above max 10; At Least with no minimum; At Most with a maximum
        /// that does not parse.
        /// </summary>
        [Theory]
        [InlineData("rdoRange", "100", "10", "The minimum value is greater than the maximum value.")]
        [InlineData("rdoAtLeast", "", "10", "Enter a minimum value.")]
        [InlineData("rdoAtMost", "", "ten", "The maximum value is not a number.")]
        public void NumericalTabRefusesABadRange(string option, string min, string max, string message)
        {
            var field = Field("REAL");
            // A max of 1 is preset, and the final assert shows that applying a refused editor
            // still overwrites it with null.
            field.FilterQMax = "1";
            using (var editor = Editor(field, "Quantitative - Numerical"))
            {
                Find<RadioButton>(editor, option).Checked = true;
                Find<TextBox>(editor, "txtMin").Text = min;
                Find<TextBox>(editor, "txtMax").Text = max;

                Assert.False(PressOk(editor));
                Assert.Equal(message, Find<Label>(editor, "lblError").Text);
                // A refused OK produces no summary.
                Assert.Equal("", editor.SummaryText);
                editor.ApplyToField(field);
            }
            Assert.Null(field.FilterQMax);
        }

        [Fact]
        public void DateTabRefusesAStartAfterTheEnd()
        {
            using (var editor = Editor(Field("DATE"), "Quantitative - Date"))
            {
                // The start, 2 May, is one day after the end, 1 May, so OK must refuse it.
                Find<DateTimePicker>(editor, "dtpMin").Value = new DateTime(2024, 5, 2);
                Find<DateTimePicker>(editor, "dtpMax").Value = new DateTime(2024, 5, 1);

                Assert.False(PressOk(editor));
                Assert.Equal("The start date is after the end date.", Find<Label>(editor, "lblError").Text);
            }
        }
    }
}
