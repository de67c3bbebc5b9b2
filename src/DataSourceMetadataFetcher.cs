using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    /// <summary>
    /// Reads a data source's fields from the VizQL Data Service and merges in the fields a saved
    /// query names that the server no longer lists.
    /// </summary>
    public static class DataSourceMetadataFetcher
    {
        /// <summary>
        /// Posts read-metadata for the data source and maps each entry of "data" to a FieldRecord.
        /// The site LUID is not part of the request: the session token already names the site.
        /// </summary>
        public static async Task<List<FieldRecord>> GetFieldsFromDataSourceViaHttp(string token, string siteLuid, string dataSourceLuid)
        {
            var body = new JObject
            {
                ["datasource"] = new JObject { ["datasourceLuid"] = dataSourceLuid }
            };

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("X-Tableau-Auth", token);
                client.DefaultRequestHeaders.Add("Accept", "application/json");
                var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

                var url = $"https://{AuthorizationService.CurrentPod()}.online.tableau.com/api/{Properties.Settings.Default.tVQAPIVer}/vizql-data-service/read-metadata";
                var response = await client.PostAsync(url, content);
                string json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"read-metadata failed ({(int)response.StatusCode}): {json}");

                var data = JObject.Parse(json)["data"] as JArray;
                return data?.ToObject<List<FieldRecord>>() ?? new List<FieldRecord>();
            }
        }

        /// <summary>
        /// Appends a FieldRecord for each saved field that matches no listed field by name or
        /// caption (case-insensitive), so the saved selections still have a row to match.
        /// </summary>
        public static void AddMissingFieldsFromXml(List<FieldRecord> fields, IEnumerable<QueryBuilderForm.QueryField> savedFields)
        {
            if (fields == null || savedFields == null) return;

            foreach (var saved in savedFields)
            {
                string fieldName = saved.meta != null && saved.meta.TryGetValue("FieldName", out var n) ? n?.ToString() : null;
                string dataType = saved.meta != null && saved.meta.TryGetValue("DataType", out var t) ? t?.ToString() : null;
                string caption = saved.fieldCaption;

                bool listed = fields.Any(f =>
                    (!string.IsNullOrWhiteSpace(fieldName) && string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrWhiteSpace(caption) && string.Equals(f.FieldCaption, caption, StringComparison.OrdinalIgnoreCase)));

                if (!listed && !(string.IsNullOrWhiteSpace(fieldName) && string.IsNullOrWhiteSpace(caption)))
                    fields.Add(new FieldRecord { FieldName = fieldName ?? caption, FieldCaption = caption ?? fieldName, DataType = dataType });
            }
        }
    }
}
