/*
 * Stores and reads query definitions in a custom XML part of an Excel workbook: one root element
 * in a fixed namespace holding a Queries list of Query elements. The part and node helpers find or
 * create the part, its root and its Queries node, and replace a part whose root is missing with a
 * fresh one. Each Query keeps its JSON either in a Json child or as its own text, written by
 * EncodeJsonForStorage and read back only through DecodeStoredJson. Lookup by id and listing both
 * decode and parse every Query. Listing also filters entries through license checks and sorts them
 * by name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabWeaver
{
    internal static class WorkbookConfigXml
    {
        /// <summary>
        /// Used both when creating the part and when selecting it, while the XPath strings below
        /// repeat the same URI as a literal, so a change here must be made there too.
        /// </summary>
        internal const string TabWeaverXmlNs = "urn:TabWeaver:WorkbookConfig:v1";
        /// <summary>
        /// Marks stored text as encoded; DecodeStoredJson returns null for any text without it, so
        /// plain JSON in a node is never read.
        /// </summary>
        private const string EncryptedPrefix = "enc:";

        // ─────────────────────────────
        // XML PART + ROOT HELPERS
        // ─────────────────────────────

        internal static Office.CustomXMLPart GetOrCreateConfigPart()
        {
            // This overload throws when there is no active workbook, whereas LoadAllQueries()
            // returns an empty list in the same case.
            var wb = TaskPaneController.GetActiveWorkbook();
            if (wb == null)
                throw new InvalidOperationException("No active workbook available.");

            return GetOrCreateConfigPart(wb);
        }

        internal static Office.CustomXMLPart GetOrCreateConfigPart(Excel.Workbook workbook)
        {
            if (workbook == null)
                throw new ArgumentNullException(nameof(workbook));

            // Office collections are 1-based, so existing[1] is the first match; if several parts
            // share the namespace, only the first is ever used.
            var existing = workbook.CustomXMLParts.SelectByNamespace(TabWeaverXmlNs);
            if (existing != null && existing.Count > 0)
                return existing[1];

            // Empty config: root element with an empty <Queries/> list.
            var xml = @"<TabWeaverConfig xmlns=""" + TabWeaverXmlNs + @""" version=""1.0""><Queries/></TabWeaverConfig>";

            // Disambiguate: use Type.Missing for the schema collection argument of Add.
            return ((Office._CustomXMLParts)workbook.CustomXMLParts)
                .Add(xml, Type.Missing);
        }

        internal static Office.CustomXMLNode GetRootNode(Office.CustomXMLPart part)
        {
            if (part == null) return null;

            // Matching on local-name() and namespace-uri() avoids registering a prefix mapping; a
            // part whose root is anything else yields null, which EnsureQueriesNode treats as
            // corrupt.
            var nodes = part.SelectNodes(
                "/*[local-name()='TabWeaverConfig' and namespace-uri()='urn:TabWeaver:WorkbookConfig:v1']");
            return (nodes != null && nodes.Count > 0) ? nodes[1] : null;
        }

        internal static Office.CustomXMLNode GetQueriesNode(Office.CustomXMLPart part)
        {
            var root = GetRootNode(part);
            if (root == null) return null;

            // Only the first Queries child of the root is returned, even if there are several.
            var nodes = part.SelectNodes(
                "/*[local-name()='TabWeaverConfig' and namespace-uri()='urn:TabWeaver:WorkbookConfig:v1']/*[local-name()='Queries']");
            return (nodes != null && nodes.Count > 0) ? nodes[1] : null;
        }

        internal static Office.CustomXMLNode EnsureQueriesNode(Office.CustomXMLPart part, Excel.Workbook workbook = null)
        {
            var q = GetQueriesNode(part);
            if (q != null) return q;

            var root = GetRootNode(part);
            if (root == null)
            {
                // Corrupt part – reset, in the given workbook or else the active one. The new
                // part already holds its empty <Queries/>.
                part.Delete();
                // The old part is already deleted, so GetOrCreateConfigPart finds none and builds
                // a new one.
                part = workbook != null ? GetOrCreateConfigPart(workbook) : GetOrCreateConfigPart();
                return GetQueriesNode(part);
            }

            // The element is created in the config namespace so that the namespace-uri() test in
            // GetQueriesNode matches it; the node is then fetched again by XPath.
            root.AppendChildNode(
                "Queries",
                TabWeaverXmlNs,
                Office.MsoCustomXMLNodeType.msoCustomXMLNodeElement,
                "");

            return GetQueriesNode(part);
        }

        public static Office.CustomXMLNode GetDirectChildElement(Office.CustomXMLNode parent, string localName)
        {
            // A null parent or a blank name gives null rather than an exception.
            if (parent == null || string.IsNullOrWhiteSpace(localName)) return null;

            var children = parent.ChildNodes;
            // Loops from 1 because the collection is 1-based. The match ignores namespace and node
            // type and is case-insensitive, so "json" matches a Json element, and the first
            // matching child wins.
            for (int i = 1; i <= children.Count; i++)
            {
                var c = children[i];
                // Compare by local name only.
                if (string.Equals(c.BaseName, localName, StringComparison.OrdinalIgnoreCase))
                    return c;
            }
            return null;
        }

        public static Office.CustomXMLNode EnsureChildElement(Office.CustomXMLNode parent, string localName)
        {
            var existing = GetDirectChildElement(parent, localName);
            if (existing != null) return existing;

            // Creates the element only when it is missing, so repeated calls do not add
            // duplicates.
            return AppendElement(parent, localName);
        }

        public static Office.CustomXMLNode AppendElement(Office.CustomXMLNode parent, string localName)
        {
            if (parent == null) return null;

            // The second attempt is not wrapped, so if it also fails the exception reaches the
            // caller.
            try
            {
                parent.AppendChildNode(
                    localName,
                    TabWeaverXmlNs,
                    Office.MsoCustomXMLNodeType.msoCustomXMLNodeElement,
                    string.Empty);
            }
            catch
            {
                // Retry once if the first append fails.
                parent.AppendChildNode(
                    localName,
                    TabWeaverXmlNs,
                    Office.MsoCustomXMLNodeType.msoCustomXMLNodeElement,
                    string.Empty);
            }

            // After AppendChildNode, the new node is the last child.
            return parent.LastChild;
        }

        internal static Office.CustomXMLNodes GetAllQueryNodes(Office.CustomXMLPart part)
        {
            if (part == null)
                return null;

            // Selects Query elements under every matching Queries node, whereas LoadAllQueries
            // walks only the node returned by EnsureQueriesNode.
            return part.SelectNodes(
                "/*[local-name()='TabWeaverConfig' and namespace-uri()='urn:TabWeaver:WorkbookConfig:v1']" +
                "/*[local-name()='Queries']/*[local-name()='Query']");
        }

        internal static Office.CustomXMLNode FindQueryNodeById(Office.CustomXMLPart part, string queryId)
        {
            if (part == null || string.IsNullOrWhiteSpace(queryId))
                return null;

            var nodes = GetAllQueryNodes(part);
            if (nodes == null || nodes.Count == 0)
                return null;

            for (int i = 1; i <= nodes.Count; i++)
            {
                var node = nodes[i];
                var jsonChild = GetDirectChildElement(node, "Json");
                // Uses the Json child's text when it is non-blank, otherwise the Query's own text;
                // text without the prefix decodes to null and the node is skipped.
                string candidate = jsonChild?.Text;
                if (string.IsNullOrWhiteSpace(candidate))
                    candidate = node?.Text;

                string json = DecodeStoredJson(candidate);
                if (string.IsNullOrWhiteSpace(json))
                    continue;

                try
                {
                    JObject obj = JObject.Parse(json);
                    // A missing Id gives null and never matches. The comparison ignores case, and
                    // the first match is returned, so with duplicate ids the earliest node wins.
                    string id = (string)obj["Id"];
                    if (string.Equals(id, queryId, StringComparison.OrdinalIgnoreCase))
                        return node;
                }
                catch
                {
                    // Skip malformed nodes.
                }
            }

            return null;
        }

        // ─────────────────────────────
        // LOAD / DELETE HELPERS
        // ─────────────────────────────

        internal static List<QueryBuilderForm.QueryDefinition> LoadAllQueries()
        {
            var wb = TaskPaneController.GetActiveWorkbook();
            if (wb == null)
                return new List<QueryBuilderForm.QueryDefinition>();

            return LoadAllQueries(wb);
        }

        internal static List<QueryBuilderForm.QueryDefinition> LoadAllQueries(Excel.Workbook workbook)
        {
            var list = new List<QueryBuilderForm.QueryDefinition>();
            if (workbook == null) return list;

            // Loading can write to the workbook: if no part or Queries node exists, it is created
            // here.
            var part = GetOrCreateConfigPart(workbook);
            var queriesNode = EnsureQueriesNode(part, workbook);
            if (queriesNode == null) return list;

            // Hide queries that the current license or machine may not list.
            LicenseCapabilities caps = LicenseManager.GetCachedCapabilities();
            string machineFp = LicenseManager.GetMachineFingerprint();

            // Enumerate only direct children of <Queries>.
            var qChildren = queriesNode.ChildNodes;
            for (int i = 1; i <= qChildren.Count; i++)
            {
                var node = qChildren[i];
                if (!string.Equals(node.BaseName, "Query", StringComparison.OrdinalIgnoreCase))
                    continue;

                var jsonChild = GetDirectChildElement(node, "Json");
                string candidate = jsonChild?.Text;
                if (string.IsNullOrWhiteSpace(candidate))
                    candidate = node?.Text;

                string json = DecodeStoredJson(candidate);
                if (string.IsNullOrWhiteSpace(json))
                    continue;

                try
                {
                    var def = JsonConvert.DeserializeObject<QueryBuilderForm.QueryDefinition>(json);
                    QueryLicenseUtility.NormalizeMetadata(def);
                    if (def == null)
                        continue;
                    if (QueryLicenseUtility.ShouldHideFromList(def, caps, machineFp))
                        continue;
                    list.Add(def);
                }
                catch
                {
                    // Skip bad node.
                }
            }

            // QueryName is compared ignoring case, and a null name counts as empty, so it sorts
            // first; List.Sort is not stable, so equal names may come out in any order.
            list.Sort((a, b) => string.Compare(a?.QueryName ?? string.Empty, b?.QueryName ?? string.Empty,
                StringComparison.OrdinalIgnoreCase));
            return list;
        }

        public static void DeleteQueryById_FromXml(string id)
        {
            // Throws if there is no active workbook and creates the part if it is absent; an
            // unknown id leaves the part unchanged.
            var part = GetOrCreateConfigPart();
            var node = FindQueryNodeById(part, id);
            node?.Delete();
        }

        internal static string LoadQueryJsonById(string queryId)
        {
            var part = GetOrCreateConfigPart();
            var node = FindQueryNodeById(part, queryId);
            if (node == null) return null;

            // Json child is primary; fall back to the node text.
            var jsonChild = GetDirectChildElement(node, "Json");
            // Repeats the Json-child-then-node-text choice that FindQueryNodeById used for
            // matching, so it returns the same decoded text.
            if (jsonChild != null && !string.IsNullOrWhiteSpace(jsonChild.Text))
                return DecodeStoredJson(jsonChild.Text);

            return DecodeStoredJson(node.Text);
        }

        internal static JObject LoadQueryObjectById(string queryId)
        {
            var json = LoadQueryJsonById(queryId);
            if (string.IsNullOrWhiteSpace(json)) return null;

            // The node was already parsed as an object during lookup, so this parse normally
            // succeeds; it is not wrapped in try, so a failure propagates.
            return JObject.Parse(json);
        }

        // NOTE: Simple XOR obfuscation key, NOT DPAPI.
        private static readonly byte[] EncryptionKey =
            Encoding.UTF8.GetBytes("TabWeaver:WorkbookConfig:v1");

        internal static string EncodeJsonForStorage(string json)
        {
            // Blank input comes back unchanged with no prefix, so DecodeStoredJson would read it
            // as null.
            if (string.IsNullOrWhiteSpace(json)) return json;
            // XOR the UTF-8 bytes, then base64 with a prefix; keeps the XML text safe and hides config from casual view.
            byte[] encrypted = XorWithKey(Encoding.UTF8.GetBytes(json), EncryptionKey);
            // For example, "{}" is 2 UTF-8 bytes; each is XORed with the matching key byte, and
            // the 2 result bytes become 4 base64 characters after the prefix.
            return EncryptedPrefix + Convert.ToBase64String(encrypted);
        }

        // NOTE: prefix + base64 of XOR-obfuscated UTF-8 JSON; anything else yields null.
        internal static string DecodeStoredJson(string stored)
        {
            if (string.IsNullOrWhiteSpace(stored)) return null;
            // The prefix check is ordinal and case-sensitive.
            if (!stored.StartsWith(EncryptedPrefix, StringComparison.Ordinal)) return null;

            string base64 = stored.Substring(EncryptedPrefix.Length);
            try
            {
                // Malformed base64 throws FormatException, which is caught so that the text is
                // treated the same as missing config.
                byte[] encrypted = Convert.FromBase64String(base64);
                byte[] plain = XorWithKey(encrypted, EncryptionKey);
                return Encoding.UTF8.GetString(plain);
            }
            catch
            {
                return null;
            }
        }

        private static byte[] XorWithKey(byte[] data, byte[] key)
        {
            // Empty or null data gives an empty array; the key must be non-empty, or the modulo
            // below divides by zero.
            if (data == null || data.Length == 0) return Array.Empty<byte>();

            var result = new byte[data.Length];
            // The key repeats over the data: with a 3-byte key, data index 5 uses key[5 % 3] =
            // key[2]. XOR undoes itself, so the same method both encodes and decodes.
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)(data[i] ^ key[i % key.Length]);

            return result;
        }
    }
}
