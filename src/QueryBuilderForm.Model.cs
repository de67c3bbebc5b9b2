using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    public partial class QueryBuilderForm : Form, ITaskPanePage
    {
        /// <summary>
        /// The characters of AllowedQueryNameCharacters, for per-character lookups.
        /// </summary>
        internal static readonly HashSet<char> AllowedQueryNameCharacterSet = new HashSet<char>(AllowedQueryNameCharacters);

        /// <summary>
        /// Aggregations offered for a selected field, by the service's data type. The values are the
        /// VizQL Data Service function names, so they are stored and sent as they are.
        /// </summary>
        private static readonly Dictionary<string, string[]> AggregationOptionsByDataType =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                { "INTEGER", new[] { "SUM", "AVG", "MEDIAN", "COUNT", "COUNTD", "MIN", "MAX", "STDEV", "VAR" } },
                { "REAL", new[] { "SUM", "AVG", "MEDIAN", "COUNT", "COUNTD", "MIN", "MAX", "STDEV", "VAR" } },
                { "STRING", new[] { "COUNT", "COUNTD", "MIN", "MAX" } },
                { "BOOLEAN", new[] { "COUNT", "COUNTD", "MIN", "MAX" } },
                { "DATE", new[] { "YEAR", "QUARTER", "MONTH", "WEEK", "DAY", "TRUNC_YEAR", "TRUNC_QUARTER", "TRUNC_MONTH", "TRUNC_WEEK", "TRUNC_DAY", "COUNT", "COUNTD", "MIN", "MAX" } },
                { "DATETIME", new[] { "YEAR", "QUARTER", "MONTH", "WEEK", "DAY", "TRUNC_YEAR", "TRUNC_QUARTER", "TRUNC_MONTH", "TRUNC_WEEK", "TRUNC_DAY", "COUNT", "COUNTD", "MIN", "MAX" } },
                { "SPATIAL", new[] { "COUNT", "COUNTD", "COLLECT" } },
                { "UNKNOWN", new[] { "COUNT", "COUNTD", "MIN", "MAX" } }
            };

        /// <summary>
        /// Keys renamed on the way from the stored definition to the query-datasource request. The
        /// stored fields and filters already use the service's key names, so none is renamed.
        /// </summary>
        private static readonly Dictionary<string, string> KeyRenameMap =
            new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// What the values stored from the builder and the filter forms become in the
        /// query-datasource request, by key. A value mapped to null drops its key (an empty
        /// aggregation means none); a value not listed, such as an aggregation the forms already
        /// name as the service does, is sent as stored.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> ValueMapByKey =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal)
            {
                {
                    "filterType", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "List", "SET" },
                        { "Match", "MATCH" },
                        { "Quantitative - Numerical", "QUANTITATIVE_NUMERICAL" },
                        { "Quantitative - Date", "QUANTITATIVE_DATE" },
                        { "Relative Date", "DATE" },
                        { "Top/Bottom N", "TOP" }
                    }
                },
                {
                    "quantitativeFilterType", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "Range", "RANGE" },
                        { "At Least", "MIN" },
                        { "At Most", "MAX" },
                        { "Only Null", "ONLY_NULL" },
                        { "Only Non-Null", "ONLY_NON_NULL" }
                    }
                },
                {
                    "periodType", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "Days", "DAYS" },
                        { "Weeks", "WEEKS" },
                        { "Months", "MONTHS" },
                        { "Quarters", "QUARTERS" },
                        { "Years", "YEARS" }
                    }
                },
                {
                    "dateRangeType", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "Current", "CURRENT" },
                        { "Last", "LAST" },
                        { "LastN", "LASTN" },
                        { "Next", "NEXT" },
                        { "NextN", "NEXTN" },
                        { "ToDate", "TODATE" },
                        { "To-Date", "TODATE" }
                    }
                },
                {
                    "direction", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "Top", "TOP" },
                        { "Bottom", "BOTTOM" }
                    }
                },
                {
                    "function", new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "", null }
                    }
                }
            };

        /// <summary>
        /// A saved query. Its JSON is what the workbook stores; "Id", "DataSourceLuid",
        /// "SelectedFields", "Filters" and "AggregateResults" are also read from the raw JSON.
        /// </summary>
        public class QueryDefinition
        {
            public string Id { get; set; }
            public string QueryName { get; set; }
            public string DataSourceLuid { get; set; }
            public bool AggregateResults { get; set; }
            public bool RefreshOnOpen { get; set; }
            public bool AddToDataModel { get; set; }
            public PowerQuery.LoadToOption? LoadTo { get; set; }
            public bool SingleFieldMode { get; set; }
            public QueryType QueryType { get; set; }
            public string SingleValueWorksheetName { get; set; }
            public string SingleValueCellAddress { get; set; }

            public string TableauCloudPod { get; set; }
            public string TableauSiteName { get; set; }
            public string TableauSiteAddress { get; set; }
            public string TableauRSAPIVersion { get; set; }
            public string TableauVQAPIVersion { get; set; }
            public string AuthSiteId { get; set; }

            public string MachineFingerprint { get; set; }
            public string SavedWithLicenseType { get; set; }
            public string CreatorMachineFingerprint { get; set; }
            public string CreatorLicenseType { get; set; }
            public DateTime? CreatorLicenseLastValidatedUtc { get; set; }
            public DateTime SavedAtUtc { get; set; }

            public List<QueryField> SelectedFields { get; set; } = new List<QueryField>();
            public List<QueryFilter> Filters { get; set; } = new List<QueryFilter>();
        }

        /// <summary>
        /// A selected field, named as the query-datasource request names it; meta holds what only
        /// the builder needs (FieldName, DataType, FieldOrder) and is stripped before sending.
        /// </summary>
        public class QueryField
        {
            public string fieldCaption { get; set; }
            public string fieldAlias { get; set; }
            public string function { get; set; }
            public Dictionary<string, object> meta { get; set; } = new Dictionary<string, object>();
        }

        /// <summary>
        /// A filter, named as the query-datasource request names it. filterType holds the builder's
        /// filter type, which ValueMapByKey turns into the service's.
        /// </summary>
        public class QueryFilter
        {
            public string filterType { get; set; }
            public Dictionary<string, object> field { get; set; } = new Dictionary<string, object>();
            public Dictionary<string, object> meta { get; set; } = new Dictionary<string, object>();

            public List<object> values { get; set; }
            public bool? exclude { get; set; }

            public string startsWith { get; set; }
            public string endsWith { get; set; }
            public string contains { get; set; }

            public double? min { get; set; }
            public double? max { get; set; }
            public string minDate { get; set; }
            public string maxDate { get; set; }
            public string quantitativeFilterType { get; set; }
            public bool? includeNulls { get; set; }

            public string periodType { get; set; }
            public string dateRangeType { get; set; }
            public int? rangeN { get; set; }
            public string anchorDate { get; set; }

            public Dictionary<string, object> fieldToMeasure { get; set; } = new Dictionary<string, object>();
            public int? howMany { get; set; }
            public string direction { get; set; }

            // Only a Top/Bottom N filter fills fieldToMeasure; the other filter types leave it out.
            public bool ShouldSerializefieldToMeasure() => fieldToMeasure != null && fieldToMeasure.Count > 0;
        }

        /// <summary>
        /// The queries of one workbook.
        /// </summary>
        public class WorkbookConfig
        {
            public string Version { get; set; }
            public List<QueryDefinition> Queries { get; set; } = new List<QueryDefinition>();
        }

        internal static class JsonUtility
        {
            /// <summary>
            /// Serializes the object and drops every property whose value is null, at every depth.
            /// A null object gives null.
            /// </summary>
            internal static JToken RemoveNullsDeepToToken(object value)
            {
                if (value == null) return null;

                JToken token = JToken.FromObject(value);
                RemoveNulls(token);
                return token;
            }

            private static void RemoveNulls(JToken token)
            {
                if (token is JObject obj)
                {
                    foreach (JProperty prop in obj.Properties().ToList())
                    {
                        if (prop.Value.Type == JTokenType.Null)
                            prop.Remove();
                        else
                            RemoveNulls(prop.Value);
                    }
                }
                else if (token is JArray arr)
                {
                    foreach (JToken item in arr)
                        RemoveNulls(item);
                }
            }
        }

        internal static class JsonRewrite
        {
            /// <summary>
            /// Renames keys by keyRenameMap and maps string values by valueMapByKey (looked up by the
            /// renamed key), at every depth, in place. A value mapped to null removes its property.
            /// Returns the token it was given.
            /// </summary>
            internal static JToken ApplyRewrites(JToken token, Dictionary<string, string> keyRenameMap, Dictionary<string, Dictionary<string, string>> valueMapByKey)
            {
                if (token is JObject obj)
                {
                    foreach (JProperty prop in obj.Properties().ToList())
                    {
                        JProperty current = prop;
                        if (keyRenameMap != null && keyRenameMap.TryGetValue(prop.Name, out string newName) && newName != prop.Name)
                        {
                            current = new JProperty(newName, prop.Value);
                            prop.Replace(current);
                        }

                        if (current.Value.Type == JTokenType.String
                            && valueMapByKey != null
                            && valueMapByKey.TryGetValue(current.Name, out var valueMap)
                            && valueMap.TryGetValue((string)current.Value, out string mapped))
                        {
                            if (mapped == null)
                                current.Remove();
                            else
                                current.Value = mapped;
                            continue;
                        }

                        ApplyRewrites(current.Value, keyRenameMap, valueMapByKey);
                    }
                }
                else if (token is JArray arr)
                {
                    foreach (JToken item in arr)
                        ApplyRewrites(item, keyRenameMap, valueMapByKey);
                }

                return token;
            }
        }
    }
}
