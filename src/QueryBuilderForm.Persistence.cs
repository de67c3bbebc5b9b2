/*
 * Stores query definitions as JSON inside the workbook's custom XML config part, reads them back
 * into the builder form's grids, and turns a stored query into a Power Query M script. Saving
 * stamps the license and save time, drops null values, then upserts a Query element's Json child.
 * Loading reads that Json child, or the Query node's own text, decodes it and deserializes it.
 * LoadExistingQueryIntoUI matches each stored field and filter to a FieldRecord from allFields, or
 * builds a new one, copies the filter settings onto it and adds grid rows with summary text.
 * BuildPowerQueryMScript rereads the stored JSON by id, strips every "meta" property, applies key
 * and value rewrites, and embeds the result as escaped M text literals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        // ----------------------------
        // Workbook XML persistence
        // ----------------------------

        private QueryDefinition GetQueryById_FromXml(string id)
        {
            // An unknown id returns null, and LoadExistingQueryIntoUI treats that as nothing to
            // load.
            CustomXMLNode queryNode = WorkbookConfigXml.FindQueryNodeById(WorkbookConfigXml.GetOrCreateConfigPart(), id);
            if (queryNode == null) return null;

            string json = null;
            // The Json child written by SaveOrUpsertQuery_ToXml is preferred; whitespace-only text
            // counts as absent, so the fallback below applies.
            CustomXMLNode jsonNode = WorkbookConfigXml.GetDirectChildElement(queryNode, "Json");
            if (!string.IsNullOrWhiteSpace(jsonNode?.Text))
                json = jsonNode.Text;

            // Fall back to the query node's own text
            if (string.IsNullOrWhiteSpace(json))
                json = queryNode.Text;

            // Stored text goes through DecodeStoredJson, the read side of EncodeJsonForStorage
            // used on save; a blank result returns null instead of reaching the deserializer.
            json = WorkbookConfigXml.DecodeStoredJson(json);
            if (string.IsNullOrWhiteSpace(json)) return null;

            try
            {
                // Any failure while deserializing or normalizing is swallowed and reported as
                // null, so a corrupt entry looks the same to callers as a missing one.
                var def = JsonConvert.DeserializeObject<QueryDefinition>(json);
                QueryLicenseUtility.NormalizeMetadata(def);
                return def;
            }
            catch
            {
                return null;
            }
        }

        private void SaveOrUpsertQuery_ToXml(QueryDefinition qdef)
        {
            // A null definition, a missing part or a missing Queries node each end the call
            // without writing anything.
            if (qdef == null) return;

            CustomXMLPart part = WorkbookConfigXml.GetOrCreateConfigPart();
            if (part == null) return;

            CustomXMLNode queriesNode = WorkbookConfigXml.EnsureQueriesNode(part);
            if (queriesNode == null) return;

            QueryLicenseUtility.StampWithCurrentLicense(qdef);
            // SavedAtUtc is set on the caller's own object, so the caller sees the new save time
            // after the call.
            qdef.SavedAtUtc = DateTime.UtcNow;

            // Null-valued properties are removed at every depth before writing; a null token is
            // stored as an empty object "{}".
            JToken token = JsonUtility.RemoveNullsDeepToToken(qdef);
            string json = token != null ? token.ToString(Formatting.Indented) : "{}";

            // Upsert: a Query node already holding this id gets its Json child replaced, otherwise
            // a new Query element is appended under Queries.
            CustomXMLNode queryNode = WorkbookConfigXml.FindQueryNodeById(part, qdef.Id);
            if (queryNode == null)
                queryNode = WorkbookConfigXml.AppendElement(queriesNode, "Query");

            WorkbookConfigXml.EnsureChildElement(queryNode, "Json").Text = WorkbookConfigXml.EncodeJsonForStorage(json);
        }

        private void SaveWorkbookConfig_ToXml(WorkbookConfig cfg)
        {
            CustomXMLPart part = WorkbookConfigXml.GetOrCreateConfigPart();
            CustomXMLNode queriesNode = WorkbookConfigXml.EnsureQueriesNode(part);
            // Replaces the whole set of stored queries: every child of the Queries node is deleted
            // first, so any query not in cfg is dropped.
            if (part == null || queriesNode == null) return;

            // Clear existing queries (child nodes are 1-based)
            for (int i = queriesNode.ChildNodes.Count; i >= 1; i--)
                queriesNode.ChildNodes[i].Delete();

            // A null cfg or null Queries list leaves the Queries node empty rather than untouched,
            // because the clearing above has already run.
            if (cfg?.Queries == null) return;

            // Each query goes through the single-query upsert, so each one is stamped again and
            // gets a fresh SavedAtUtc.
            foreach (QueryDefinition q in cfg.Queries)
                SaveOrUpsertQuery_ToXml(q);
        }

        private WorkbookConfig LoadWorkbookConfig_FromXml()
        {
            // Version comes from the form's TabWeaverVersion rather than from anything stored, and
            // the query list is rebuilt from the XML on each call.
            return new WorkbookConfig
            {
                Version = TabWeaverVersion,
                Queries = ListAllQueries_FromXml()
            };
        }

        // ----------------------------
        // Load an existing query into the UI
        // ----------------------------

        private void LoadExistingQueryIntoUI(string queryId)
        {
            // Cleared before the lookup so a failed load does not leave a previous query's load-to
            // option behind; the early return below leaves every other control as it was.
            _originalLoadToOption = null;

            QueryDefinition def = GetQueryById_FromXml(queryId);
            if (def == null) return;

            // _loadedDefinition is read again by ApplyLicenseCapabilities at the end, and any
            // non-default query type switches to single-field mode before rows are added, since
            // that mode limits how many fields load.
            _loadedDefinition = def;
            _queryType = DetermineQueryType(def);
            SetSingleFieldMode(_queryType != default(QueryType));
            ApplyQueryTypeSettings();

            _originalQueryName = def.QueryName;
            SetQueryNameFromFull(def.QueryName);

            // For a single-value query the aggregate box is always checked, whatever
            // AggregateResults holds.
            chkAggResults.Checked = _queryType == QueryType.SingleValue || def.AggregateResults;
            chkRefreshOnOpen.Checked = def.RefreshOnOpen;
            chkAddToDataModel.Checked = def.AddToDataModel;

            // The stored LoadTo is kept as the original even when null, while the UI is given the
            // enum's default value in that case.
            _originalLoadToOption = def.LoadTo;
            SetLoadToUI(def.LoadTo.GetValueOrDefault());

            // Single-value queries carry a target worksheet and cell, kept both as current and as
            // original values; the text box is only filled when both parts are present.
            if (_queryType == QueryType.SingleValue)
            {
                _singleValueWorksheetName = def.SingleValueWorksheetName;
                _singleValueCellAddress = def.SingleValueCellAddress;
                _originalSingleValueWorksheetName = def.SingleValueWorksheetName;
                _originalSingleValueCellAddress = def.SingleValueCellAddress;

                if (!string.IsNullOrWhiteSpace(_singleValueWorksheetName) && !string.IsNullOrWhiteSpace(_singleValueCellAddress))
                    txtSingleValueCell.Text = FormatSheetQualifiedAddress(_singleValueWorksheetName, _singleValueCellAddress);
            }
            else
            {
                // Other query types clear all four target values and the text box, so nothing
                // carries over from a single-value query loaded earlier.
                _singleValueWorksheetName = null;
                _singleValueCellAddress = null;
                _originalSingleValueWorksheetName = null;
                _originalSingleValueCellAddress = null;
                txtSingleValueCell.Text = string.Empty;
            }

            // Selected fields, ordered by stored FieldOrder
            dgvSelectedFields.Rows.Clear();

            // Fields without a parsable FieldOrder sort last through int.MaxValue, and OrderBy is
            // stable so ties keep stored order. Example: stored A(2), B(missing), C(0) load as C,
            // A, B.
            IEnumerable<QueryField> orderedFields = def.SelectedFields
                .Select(sf => new { sf, ord = MetaInt(sf.meta, "FieldOrder") ?? int.MaxValue })
                .OrderBy(x => x.ord)
                .Select(x => x.sf);

            // In single-field mode only the first field after sorting gets a row; the others stay
            // in the stored definition.
            if (_singleFieldMode)
                orderedFields = orderedFields.Take(1);

            foreach (QueryField qf in orderedFields)
            {
                FieldRecord rec = FindFieldRecordForSelected(qf);
                // A blank alias is stored as null; a matched record is the shared instance from
                // allFields, so the alias is set on that shared object.
                rec.Alias = string.IsNullOrWhiteSpace(qf.fieldAlias) ? null : qf.fieldAlias;

                // AddFieldToSelected may return null, in which case no aggregation is set; a
                // missing function is applied as an empty string.
                DataGridViewRow row = AddFieldToSelected(rec);
                if (row != null)
                    SetSelectedFieldAggregation(row, string.IsNullOrWhiteSpace(qf.function) ? string.Empty : qf.function);
            }

            // Filters
            dgvFilters.Rows.Clear();

            // A null Filters list is treated as no filters.
            foreach (QueryFilter flt in def.Filters ?? Enumerable.Empty<QueryFilter>())
            {
                FieldRecord rec = FindFieldRecordForFilter(flt);

                // Only these five filterType strings copy settings; any other value leaves the
                // record's filter properties as they were, gives an empty summary, and still adds
                // a row.
                switch (flt.filterType)
                {
                    case "List":
                        // A null or empty values list becomes null; each value is turned into
                        // text, with a null value staying null.
                        rec.FilterListSelected = flt.values != null && flt.values.Count > 0
                            ? flt.values.Select(v => v?.ToString()).ToList()
                            : null;
                        rec.FilterListExclude = flt.exclude;
                        break;

                    case "Match":
                        rec.FilterMatchStartsWith = string.IsNullOrWhiteSpace(flt.startsWith) ? null : flt.startsWith;
                        rec.FilterMatchEndsWith = string.IsNullOrWhiteSpace(flt.endsWith) ? null : flt.endsWith;
                        rec.FilterMatchContains = string.IsNullOrWhiteSpace(flt.contains) ? null : flt.contains;
                        rec.FilterMatchExclude = flt.exclude;
                        break;

                    case "Quantitative - Numerical":
                        // The numerical aggregation comes from the filter's field dictionary, and
                        // min and max are turned into strings by FmtNum.
                        rec.FilterQNAggregation = DictString(flt.field, "function");
                        rec.FilterQMin = FmtNum(flt.min);
                        rec.FilterQMax = FmtNum(flt.max);
                        rec.FilterQType = string.IsNullOrWhiteSpace(flt.quantitativeFilterType) ? null : flt.quantitativeFilterType;
                        rec.FilterQIncludeNulls = flt.includeNulls;
                        break;

                    case "Quantitative - Date":
                        // Date bounds share FilterQMin and FilterQMax with the numerical case and
                        // are kept as the stored strings.
                        rec.FilterQMin = string.IsNullOrWhiteSpace(flt.minDate) ? null : flt.minDate;
                        rec.FilterQMax = string.IsNullOrWhiteSpace(flt.maxDate) ? null : flt.maxDate;
                        rec.FilterQType = string.IsNullOrWhiteSpace(flt.quantitativeFilterType) ? null : flt.quantitativeFilterType;
                        rec.FilterQIncludeNulls = flt.includeNulls;
                        break;

                    case "Relative Date":
                        rec.FilterRelPeriodType = string.IsNullOrWhiteSpace(flt.periodType) ? null : flt.periodType;
                        rec.FilterRelDateRangeType = string.IsNullOrWhiteSpace(flt.dateRangeType) ? null : flt.dateRangeType;
                        rec.FilterRelRange = flt.rangeN;
                        rec.FilterRelAnchorDate = string.IsNullOrWhiteSpace(flt.anchorDate) ? null : flt.anchorDate;
                        rec.FilterRelIncludeNulls = flt.includeNulls;
                        break;

                    case "Top/Bottom N":
                        // Top/Bottom N reads the measured field's caption and function from
                        // fieldToMeasure, not from field.
                        rec.FilterTBFieldToMeasure = DictString(flt.fieldToMeasure, "fieldCaption");
                        rec.FilterTBAggregation = DictString(flt.fieldToMeasure, "function");
                        rec.FilterTBHowMany = flt.howMany;
                        rec.FilterTBDirection = string.IsNullOrWhiteSpace(flt.direction) ? null : flt.direction;
                        break;
                }

                // Caption falls back from the record's caption, to the filter's field dictionary,
                // to the record's name, and finally to the literal "(field)".
                string caption = rec.FieldCaption ?? DictString(flt.field, "fieldCaption") ?? rec.FieldName ?? "(field)";
                string summary = string.Empty;

                // The list summary is built here from the record, while the other types use the
                // Summary helpers, which read the filter itself. Example: values A and B with
                // exclude set give "(Exclude) A, B".
                switch (flt.filterType)
                {
                    case "List":
                        if (rec.FilterListSelected != null && rec.FilterListSelected.Any())
                        {
                            string prefix = rec.FilterListExclude.GetValueOrDefault() ? "(Exclude) " : string.Empty;
                            summary = prefix + string.Join(", ", rec.FilterListSelected);
                        }
                        break;
                    case "Match":
                        summary = SummaryForMatch(flt);
                        break;
                    case "Quantitative - Numerical":
                        summary = SummaryForQuantNum(flt, rec);
                        break;
                    case "Quantitative - Date":
                        summary = SummaryForQuantDate(flt);
                        break;
                    case "Relative Date":
                        summary = SummaryForRelativeDate(flt);
                        break;
                    case "Top/Bottom N":
                        summary = SummaryForTopBottom(flt);
                        break;
                }

                // An alias is cleared before the record goes into the filter grid, unless the
                // record is also a selected field's: that alias is the one the query saves.
                if (!IsFieldSelected(rec)) rec.Alias = null;

                // The new row's cells are then set to the stored caption, data type, filter type
                // and summary, row.Tag holds the record, and UpdateFilterRowDisplay runs last on
                // the filled row.
                DataGridViewRow row = AddFieldToFilters(rec, false);
                if (row != null)
                {
                    row.Cells[FilterColumnIndex_Field].Value = caption;
                    row.Cells[FilterColumnIndex_DataType].Value = rec.DataType ?? string.Empty;
                    row.Cells[FilterColumnIndex_Type].Value = flt.filterType ?? string.Empty;
                    row.Cells[FilterColumnIndex_Values].Value = summary ?? string.Empty;
                    row.Tag = rec;
                    UpdateFilterRowDisplay(row);
                }
            }

            // These run once, after every row exists, so capabilities, visibility and the continue
            // button reflect the fully loaded query.
            ApplyLicenseCapabilities(_licenseCapabilities, _loadedDefinition);
            UpdateSelectedFieldsVisibility();
            ValidateContinueButtonEnabled();
        }

        // ----------------------------
        // JSON helpers for stored queries
        // ----------------------------

        private static void RemoveMetaRecursive(JToken token)
        {
            // Removes every property named "meta", in any letter case, from objects at any depth,
            // including those inside arrays; a null token or a scalar is left as it is.
            if (token == null) return;

            if (token.Type == JTokenType.Object)
            {
                var obj = (JObject)token;

                // Matches are copied with ToList before removal, because removing a property while
                // enumerating Properties() would break the enumeration; the loop below then
                // recurses into what remains.
                foreach (JProperty metaProp in obj.Properties()
                    .Where(p => string.Equals(p.Name, "meta", StringComparison.OrdinalIgnoreCase))
                    .ToList())
                {
                    metaProp.Remove();
                }

                foreach (JProperty prop in obj.Properties())
                    RemoveMetaRecursive(prop.Value);
            }
            else if (token.Type == JTokenType.Array)
            {
                foreach (JToken item in (JArray)token)
                    RemoveMetaRecursive(item);
            }
        }

        /// <summary>
        /// Returns a meta-free deep copy of SelectedFields, so the caller's JObject is not changed;
        /// a missing or non-array property yields an empty array.
        /// </summary>
        public static JArray BuildSelectedFieldsArray(JObject queryObj)
        {
            if (queryObj == null) return new JArray();

            var arr = (JArray)((queryObj["SelectedFields"] as JArray) ?? new JArray()).DeepClone();
            RemoveMetaRecursive(arr);
            return arr;
        }

        /// <summary>
        /// Same as the selected-fields version, for the Filters array.
        /// </summary>
        public static JArray BuildFiltersArray(JObject queryObj)
        {
            if (queryObj == null) return new JArray();

            var arr = (JArray)((queryObj["Filters"] as JArray) ?? new JArray()).DeepClone();
            RemoveMetaRecursive(arr);
            return arr;
        }

        /// <summary>
        /// The string overloads parse first: blank input gives an empty array, while malformed JSON
        /// throws from JObject.Parse.
        /// </summary>
        private static JArray BuildSelectedFieldsArray(string queryJson)
        {
            if (string.IsNullOrWhiteSpace(queryJson)) return new JArray();
            return BuildSelectedFieldsArray(JObject.Parse(queryJson));
        }

        private static JArray BuildFiltersArray(string queryJson)
        {
            if (string.IsNullOrWhiteSpace(queryJson)) return new JArray();
            return BuildFiltersArray(JObject.Parse(queryJson));
        }

        /// <summary>
        /// Blank stored JSON gives null; parse errors are not caught and reach the caller.
        /// </summary>
        private static JObject LoadQueryObjectById(string queryId)
        {
            string json = WorkbookConfigXml.LoadQueryJsonById(queryId);
            if (string.IsNullOrWhiteSpace(json)) return null;
            return JObject.Parse(json);
        }

        /// <summary>
        /// These read the stored JSON by query id and reuse the string overloads, so the same blank
        /// and parse rules apply.
        /// </summary>
        private static JArray BuildSelectedFieldsArray_FromXml(string queryId)
        {
            return BuildSelectedFieldsArray(WorkbookConfigXml.LoadQueryJsonById(queryId));
        }

        private static JArray BuildFiltersArray_FromXml(string queryId)
        {
            return BuildFiltersArray(WorkbookConfigXml.LoadQueryJsonById(queryId));
        }

        // Compact JSON, escaped for use inside an M string literal
        private static string ToMJsonLiteral(JToken token)
        {
            // Quotes are doubled because that is how M escapes a quote inside a text literal; a
            // null token becomes an empty array. Example: [{"a":1}] becomes [{""a"":1}].
            return (token?.ToString(Formatting.None) ?? "[]").Replace("\"", "\"\"");
        }

        // ----------------------------
        // Power Query M generation
        // ----------------------------

        public static string BuildPowerQueryMScript(QueryDefinition q, string authToken)
        {
            // Fields, filters, data source and aggregation come from the stored JSON found by
            // q.Id, not from q's own properties; q supplies only the id, pod and API version.
            if (q == null) throw new ArgumentNullException("q");

            JObject queryObj = LoadQueryObjectById(q.Id);
            if (queryObj == null)
                throw new InvalidOperationException("No stored JSON found for query " + q.Id);

            JArray selectedFields = BuildSelectedFieldsArray(queryObj);
            JArray filters = BuildFiltersArray(queryObj);

            // Each array is wrapped under a single key so ApplyRewrites receives an object, and
            // the rewritten array is read back from that same key.
            var fieldsWrapper = new JObject(new JProperty("fields", selectedFields.DeepClone()));
            var filtersWrapper = new JObject(new JProperty("filters", filters.DeepClone()));

            JToken rewrittenFields = JsonRewrite.ApplyRewrites(fieldsWrapper, KeyRenameMap, ValueMapByKey)["fields"];
            JToken rewrittenFilters = JsonRewrite.ApplyRewrites(filtersWrapper, KeyRenameMap, ValueMapByKey)["filters"];

            string fieldsLiteral = ToMJsonLiteral(rewrittenFields);
            string filtersLiteral = ToMJsonLiteral(rewrittenFilters);

            // A missing DataSourceLuid, a blank pod or a blank API version each throw
            // InvalidOperationException before any script text is built.
            string dsLuid = (string)queryObj["DataSourceLuid"] ?? throw new InvalidOperationException("Missing Data Source LUID");
            // AggregateResults defaults to true when absent, so disaggregation is requested only
            // when the stored value is explicitly false.
            bool aggregate = ((bool?)queryObj["AggregateResults"]).GetValueOrDefault(true);

            if (string.IsNullOrWhiteSpace(q.TableauCloudPod))
                throw new InvalidOperationException("Missing Tableau Cloud Pod");
            // Pod and API version are trimmed and have their quotes doubled before they are placed
            // in the URL text literal.
            string pod = q.TableauCloudPod.Trim().Replace("\"", "\"\"");

            if (string.IsNullOrWhiteSpace(q.TableauVQAPIVersion))
                throw new InvalidOperationException("Missing Tableau VQAPI Version");
            string apiVersion = q.TableauVQAPIVersion.Trim().Replace("\"", "\"\"");

            bool disaggregate = !aggregate;

            // The emitted let-expression assembles the JSON request body in M by concatenating the
            // two literals, posts it with Web.Contents and the auth header, and builds the table
            // from response[data] with Table.FromRecords.
            var sb = new StringBuilder();
            sb.AppendLine("let");
            sb.AppendLine("    dsLUID = \"" + dsLuid.Replace("\"", "\"\"") + "\"");
            sb.AppendLine("    ,selectedFields = \"" + fieldsLiteral + "\"");
            sb.AppendLine("    ,filters = \"" + filtersLiteral + "\"");
            sb.AppendLine();
            sb.AppendLine("    ,url = \"https://" + pod + ".online.tableau.com/api/" + apiVersion + "/vizql-data-service/query-datasource\"");
            // The doubled quotes are M escapes: the M value starts with {"datasource":
            // {"datasourceLuid": " followed by dsLUID and a closing quote.
            sb.AppendLine("    ,webContentCompiled = \"{\"\"datasource\"\": {\"\"datasourceLuid\"\": \"\"\" & dsLUID & \"\"\"},");
            sb.AppendLine("      \"\"query\"\": {");
            sb.AppendLine("      \"\"fields\"\": \" & selectedFields & \" ,");
            sb.AppendLine("      \"\"filters\"\": \" & filters & \" },");
            // The options object always asks for returnFormat OBJECTS with debug false; only
            // disaggregate changes with the stored setting.
            sb.AppendLine("      \"\"options\"\": {\"\"returnFormat\"\": \"\"OBJECTS\"\", \"\"debug\"\": false, \"\"disaggregate\"\": " + (disaggregate ? "true" : "false") + "}}\",");
            sb.AppendLine();
            sb.AppendLine("    response = Json.Document(Web.Contents(url, [");
            sb.AppendLine("        Headers = [");
            // A null authToken becomes an empty header value.
            sb.AppendLine("            #\"X-Tableau-Auth\" = \"" + (authToken ?? "").Replace("\"", "\"\"") + "\",");
            sb.AppendLine("            #\"Content-Type\" = \"application/json\",");
            sb.AppendLine("            #\"Accept\" = \"application/json\"");
            sb.AppendLine("        ],");
            sb.AppendLine("        Content = Text.ToBinary(webContentCompiled)");
            sb.AppendLine("    ])),");
            sb.AppendLine();
            sb.AppendLine("    table = Table.FromRecords(response[data])");
            sb.AppendLine("in");
            sb.AppendLine("    table");
            return sb.ToString();
        }

        // ----------------------------
        // Value conversion / meta helpers
        // ----------------------------

        private static List<object> ConvertListValuesByDataType(string dataType, IEnumerable<string> rawValues)
        {
            // Null input returns null, and so does input whose values are all null, rather than an
            // empty list.
            if (rawValues == null) return null;

            var result = new List<object>();
            // The type is matched after trimming and upper-casing. Each value is trimmed and
            // parsed with the invariant culture; a value that fails to parse, or whose type is not
            // listed, is kept as its trimmed text. Example: REAL with "1,234.5" gives 1234.5,
            // while "abc" stays "abc".
            string type = (dataType ?? "").Trim().ToUpperInvariant();

            foreach (string raw in rawValues.Where(v => v != null))
            {
                string s = raw.Trim();

                switch (type)
                {
                    case "INTEGER":
                        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                        {
                            result.Add(i);
                            continue;
                        }
                        break;

                    case "REAL":
                        if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double d))
                        {
                            result.Add(d);
                            continue;
                        }
                        break;

                    // Besides true/false in any case, 1/0 and yes/no are accepted; a value such as
                    // "2" stays text.
                    case "BOOLEAN":
                        if (bool.TryParse(s, out bool b))
                        {
                            result.Add(b);
                            continue;
                        }
                        if (s.Equals("1")) { result.Add(true); continue; }
                        if (s.Equals("0")) { result.Add(false); continue; }
                        if (s.Equals("yes", StringComparison.OrdinalIgnoreCase)) { result.Add(true); continue; }
                        if (s.Equals("no", StringComparison.OrdinalIgnoreCase)) { result.Add(false); continue; }
                        break;

                    // SPATIAL values are parsed as numbers with the same rules as REAL.
                    case "SPATIAL":
                        if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double sp))
                        {
                            result.Add(sp);
                            continue;
                        }
                        break;
                }

                // Unparsed or untyped values are kept as text
                result.Add(s);
            }

            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Null dictionary, missing key and null value all give null; non-string values are
        /// returned in their ToString form.
        /// </summary>
        private static string MetaString(IDictionary<string, object> meta, string key)
        {
            if (meta == null) return null;
            if (!meta.TryGetValue(key, out object value) || value == null) return null;
            return value as string ?? value.ToString();
        }

        /// <summary>
        /// The value's text is parsed with the current culture; text that is not an integer gives
        /// null, so a FieldOrder of "x" sorts last.
        /// </summary>
        private static int? MetaInt(IDictionary<string, object> meta, string key)
        {
            if (meta == null) return null;
            if (meta.TryGetValue(key, out object value) && value != null && int.TryParse(value.ToString(), out int n))
                return n;
            return null;
        }

        /// <summary>
        /// Same lookup as MetaString, used for the field and fieldToMeasure dictionaries of
        /// filters.
        /// </summary>
        private static string DictString(IDictionary<string, object> dict, string key)
        {
            if (dict == null) return null;
            if (!dict.TryGetValue(key, out object value) || value == null) return null;
            return value as string ?? value.ToString();
        }

        // ----------------------------
        // Field lookup
        // ----------------------------

        private FieldRecord FindFieldRecordForSelected(QueryField qf)
        {
            // Matching tries the meta FieldName first, then the caption, both ignoring case, so a
            // name match wins even if the caption differs. With neither, a new record is built
            // from the stored name, caption and data type, so the field still shows when it is
            // absent from allFields.
            string fieldName = MetaString(qf.meta, "FieldName");
            string dataType = MetaString(qf.meta, "DataType");
            string caption = qf.fieldCaption;

            FieldRecord rec = allFields.FirstOrDefault(x =>
                !string.IsNullOrWhiteSpace(fieldName) && string.Equals(x.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));

            if (rec == null && !string.IsNullOrWhiteSpace(caption))
                rec = allFields.FirstOrDefault(x => string.Equals(x.FieldCaption, caption, StringComparison.OrdinalIgnoreCase));

            if (rec == null)
                rec = new FieldRecord { FieldName = fieldName, FieldCaption = caption, DataType = dataType };

            return rec;
        }

        private FieldRecord FindFieldRecordForFilter(QueryFilter flt)
        {
            // Same lookup as for selected fields, except the caption comes from the filter's field
            // dictionary, falling back to the meta FieldCaption.
            string fieldName = MetaString(flt.meta, "FieldName");
            string dataType = MetaString(flt.meta, "DataType");
            string caption = DictString(flt.field, "fieldCaption") ?? MetaString(flt.meta, "FieldCaption");

            FieldRecord rec = allFields.FirstOrDefault(x =>
                !string.IsNullOrWhiteSpace(fieldName) && string.Equals(x.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));

            if (rec == null && !string.IsNullOrWhiteSpace(caption))
                rec = allFields.FirstOrDefault(x => string.Equals(x.FieldCaption, caption, StringComparison.OrdinalIgnoreCase));

            if (rec == null)
                rec = new FieldRecord { FieldName = fieldName, FieldCaption = caption, DataType = dataType };

            return rec;
        }

        // ----------------------------
        // Filter summaries
        // ----------------------------

        internal static string SummaryForMatch(QueryFilter f)
        {
            // Example: startsWith "ab" and contains "x" with exclude true give (Exclude) Starts:
            // "ab", Contains: "x". With no parts the result is empty even when exclude is set.
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(f.startsWith))
                parts.Add("Starts: \"" + f.startsWith + "\"");
            if (!string.IsNullOrWhiteSpace(f.endsWith))
                parts.Add("Ends: \"" + f.endsWith + "\"");
            if (!string.IsNullOrWhiteSpace(f.contains))
                parts.Add("Contains: \"" + f.contains + "\"");

            string prefix = f.exclude.GetValueOrDefault() ? "(Exclude) " : "";

            if (parts.Count <= 0) return string.Empty;
            return prefix + string.Join(", ", parts);
        }

        internal static string SummaryForQuantNum(QueryFilter f, FieldRecord fr)
        {
            var parts = new List<string>();

            // The aggregation part is added only when both the function and the record's FieldName
            // are present, giving text such as "SUM of Sales".
            string function = DictString(f.field, "function");
            if (!string.IsNullOrWhiteSpace(function) && !string.IsNullOrWhiteSpace(fr?.FieldName))
                parts.Add(function + " of " + fr.FieldName);

            string min = FmtNum(f.min);
            string max = FmtNum(f.max);

            if (!string.IsNullOrWhiteSpace(min))
                parts.Add("Min: " + min);
            if (!string.IsNullOrWhiteSpace(max))
                parts.Add("Max: " + max);

            // Only the Only Null and Only Non-Null types are shown; any other quantitative type
            // adds no part.
            if (!string.IsNullOrWhiteSpace(f.quantitativeFilterType)
                && (f.quantitativeFilterType == "Only Null" || f.quantitativeFilterType == "Only Non-Null"))
                parts.Add(f.quantitativeFilterType);

            if (f.includeNulls.GetValueOrDefault())
                parts.Add("Incl. Nulls");

            // A filter with nothing to show still gets a non-empty placeholder, unlike the match
            // summary, which returns empty text.
            if (parts.Count <= 0) return "Numerical Filter Set";
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Same layout as the numerical summary, using the stored date strings unchanged and with
        /// no aggregation part.
        /// </summary>
        internal static string SummaryForQuantDate(QueryFilter f)
        {
            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(f.minDate))
                parts.Add("Min: " + f.minDate);
            if (!string.IsNullOrWhiteSpace(f.maxDate))
                parts.Add("Max: " + f.maxDate);

            if (!string.IsNullOrWhiteSpace(f.quantitativeFilterType)
                && (f.quantitativeFilterType == "Only Null" || f.quantitativeFilterType == "Only Non-Null"))
                parts.Add(f.quantitativeFilterType);

            if (f.includeNulls.GetValueOrDefault())
                parts.Add("Incl. Nulls");

            if (parts.Count <= 0) return "Date Filter Set";
            return string.Join(", ", parts);
        }
    }
}
