/*
 * These tests check the M script that BuildPowerQueryMScript produces for a saved query
 * definition. SavedDefinition builds a definition with the values the builder's UI uses, one
 * filter of each type, and the tests save it through StandIn before building. Body recovers the
 * JSON request body from the script text with regexes, unquoting M string literals and
 * substituting the three variables, so the assertions compare parsed JSON with the service's
 * filter names and options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TabWeaver;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;
using Field = TabWeaver.QueryBuilderForm.QueryField;
using Filter = TabWeaver.QueryBuilderForm.QueryFilter;

namespace TabWeaver.Tests
{
    public class MScriptTests
    {
        private static Field SelectedField(string caption, string function, string alias, int order)
        {
            // Region is given an empty function and a null alias, and both are left out of the
            // output fields.
            var field = new Field { fieldCaption = caption, fieldAlias = alias, function = function };
            field.meta["FieldName"] = caption;
            field.meta["FieldOrder"] = order;
            return field;
        }

        private static Filter FilterOn(string caption, string filterType)
        {
            var filter = new Filter { filterType = filterType };
            filter.field["fieldCaption"] = caption;
            filter.meta["FieldName"] = caption;
            return filter;
        }

        /// <summary>A definition as the builder saves it: UI values, one filter of each type.</summary>
        private static Def SavedDefinition()
        {
            var def = StandIn.NewDefinition("Everything");
            def.TableauCloudPod = "10ax";
            def.TableauVQAPIVersion = "v1";
            // Turning aggregation off is expected to come out as disaggregate true.
            def.AggregateResults = false;
            def.SelectedFields.Add(SelectedField("Region", "", null, 0));
            def.SelectedFields.Add(SelectedField("Sales", "SUM", "Total Sales", 1));

            var list = FilterOn("Region", "List");
            list.values = new List<object> { "East", "West" };
            list.exclude = true;
            var match = FilterOn("Customer", "Match");
            match.startsWith = "A";
            match.contains = "co";
            var numerical = FilterOn("Sales", "Quantitative - Numerical");
            numerical.field["function"] = "SUM";
            numerical.min = 10;
            // Min and max are stored as doubles, so 10 and 2.5e3 reach the body as 10.0 and
            // 2500.0.
            numerical.max = 2.5e3;
            numerical.quantitativeFilterType = "Range";
            var date = FilterOn("Ship Date", "Quantitative - Date");
            // Only Non-Null is expected as ONLY_NON_NULL, the same way Range becomes RANGE.
            date.quantitativeFilterType = "Only Non-Null";
            date.includeNulls = false;
            var relative = FilterOn("Order Date", "Relative Date");
            relative.periodType = "Months";
            relative.dateRangeType = "LastN";
            relative.rangeN = 3;
            relative.anchorDate = "2024-01-31";
            var top = FilterOn("Product", "Top/Bottom N");
            top.fieldToMeasure["fieldCaption"] = "Sales";
            top.fieldToMeasure["function"] = "SUM";
            top.howMany = 5;
            top.direction = "Bottom";
            def.Filters.AddRange(new[] { list, match, numerical, date, relative, top });
            return def;
        }

        /// <summary>
        /// The outer quotes are dropped and each doubled quote, the M escape, becomes one; for
        /// example, the literal "a""b" yields a"b.
        /// </summary>
        private static string MString(string literal) => literal.Substring(1, literal.Length - 2).Replace("\"\"", "\"");

        /// <summary>
        /// The request body the script posts: the M text expression webContentCompiled, joined with
        /// &amp; from string literals and the script's dsLUID, selectedFields and filters.
        /// </summary>
        private static JObject Body(string script)
        {
            // Each variable sits on its own line, indented four spaces with an optional leading
            // comma. The optional \r at the end lets the match work with CRLF line endings.
            var vars = Regex.Matches(script, @"^    ,?(dsLUID|selectedFields|filters) = ("".*"")\r?$", RegexOptions.Multiline)
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => MString(m.Groups[2].Value));
            // Singleline lets the lazy match cross lines, from the expression's start to its last
            // quote before a comma, a blank line and "response".
            var expression = Regex.Match(script, @",webContentCompiled = (.*?""),\r?\n\s*\r?\n\s*response", RegexOptions.Singleline);
            // The script is passed as the message so that a failed match shows the whole text.
            Assert.True(expression.Success && vars.Count == 3, script);
            // Parts joined by " & " are either quoted literals, which are unquoted, or variable
            // names, which are replaced with their literal values.
            string body = string.Concat(expression.Groups[1].Value.Split(new[] { " & " }, StringSplitOptions.None)
                .Select(part => part.StartsWith("\"") ? MString(part) : vars[part]));
            return JObject.Parse(body);
        }

        [Fact]
        public void Script_sends_the_stored_fields_and_filters_in_the_services_terms()
        {
            StandIn.NewActiveWorkbook();
            var def = SavedDefinition();
            StandIn.Save(def);

            string script = QueryBuilderForm.BuildPowerQueryMScript(def, "tok");
            JObject body = Body(script);

            // "ds-1" is not set in SavedDefinition, so it arrives with the definition
            // StandIn.NewDefinition returns.
            Assert.Equal("ds-1", (string)body["datasource"]["datasourceLuid"]);
            Assert.Equal(JArray.Parse(@"[
                {""fieldCaption"":""Region""},
                {""fieldCaption"":""Sales"",""fieldAlias"":""Total Sales"",""function"":""SUM""}]").ToString(),
                body["query"]["fields"].ToString());
            // Expected mapping of filter types: List→SET, Match→MATCH, the two Quantitative
            // types→QUANTITATIVE_NUMERICAL/_DATE, Relative Date→DATE, Top/Bottom N→TOP. Option
            // values are upper-cased, and unset properties such as endsWith are left out.
            Assert.Equal(JArray.Parse(@"[
                {""filterType"":""SET"",""field"":{""fieldCaption"":""Region""},""values"":[""East"",""West""],""exclude"":true},
                {""filterType"":""MATCH"",""field"":{""fieldCaption"":""Customer""},""startsWith"":""A"",""contains"":""co""},
                {""filterType"":""QUANTITATIVE_NUMERICAL"",""field"":{""fieldCaption"":""Sales"",""function"":""SUM""},""min"":10.0,""max"":2500.0,""quantitativeFilterType"":""RANGE""},
                {""filterType"":""QUANTITATIVE_DATE"",""field"":{""fieldCaption"":""Ship Date""},""quantitativeFilterType"":""ONLY_NON_NULL"",""includeNulls"":false},
                {""filterType"":""DATE"",""field"":{""fieldCaption"":""Order Date""},""periodType"":""MONTHS"",""dateRangeType"":""LASTN"",""rangeN"":3,""anchorDate"":""2024-01-31""},
                {""filterType"":""TOP"",""field"":{""fieldCaption"":""Product""},""fieldToMeasure"":{""fieldCaption"":""Sales"",""function"":""SUM""},""howMany"":5,""direction"":""BOTTOM""}]").ToString(),
                body["query"]["filters"].ToString());
            Assert.True((bool)body["options"]["disaggregate"]);
            // The endpoint is built from the pod and the API version of the definition.
            Assert.Contains(",url = \"https://10ax.online.tableau.com/api/v1/vizql-data-service/query-datasource\"", script);
            Assert.Contains("#\"X-Tableau-Auth\" = \"tok\",", script);
        }

        [Fact]
        public void Script_is_built_from_the_stored_json_not_the_definition_in_hand()
        {
            StandIn.NewActiveWorkbook();
            var def = SavedDefinition();
            StandIn.Save(def);
            // These changes come after saving, so the script must still show both saved fields and
            // the saved datasource.
            def.SelectedFields.Clear();
            def.DataSourceLuid = "other";

            string script = QueryBuilderForm.BuildPowerQueryMScript(def, null);

            Assert.Equal(2, Body(script)["query"]["fields"].Count());
            Assert.Equal("ds-1", (string)Body(script)["datasource"]["datasourceLuid"]);
            // A null token gives an empty auth header, not an error.
            Assert.Contains("#\"X-Tableau-Auth\" = \"\",", script);
        }

        [Fact]
        public void Script_refuses_an_unsaved_definition_or_one_without_pod_or_api_version()
        {
            StandIn.NewActiveWorkbook();
            var def = SavedDefinition();
            // Building fails before StandIn.Save has been called for this definition.
            Assert.Throws<InvalidOperationException>(() => QueryBuilderForm.BuildPowerQueryMScript(def, "tok"));

            StandIn.Save(def);
            // A pod of whitespace counts as missing.
            def.TableauCloudPod = " ";
            Assert.Equal("Missing Tableau Cloud Pod",
                Assert.Throws<InvalidOperationException>(() => QueryBuilderForm.BuildPowerQueryMScript(def, "tok")).Message);
            def.TableauCloudPod = "10ax";
            def.TableauVQAPIVersion = null;
            Assert.Equal("Missing Tableau VQAPI Version",
                Assert.Throws<InvalidOperationException>(() => QueryBuilderForm.BuildPowerQueryMScript(def, "tok")).Message);
        }
    }
}
