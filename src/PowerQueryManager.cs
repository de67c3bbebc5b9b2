using System;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace TabWeaver
{
    /// <summary>
    /// Helpers to create or update Excel Power Query (Workbook.Queries) objects used by TabWeaver.
    /// This class lets the add-in manage Power Query queries instead of WorkbookConnection instances.
    /// </summary>
    public static class PowerQueryManager
    {
        // Excel Power Query (Get & Transform) friendly prefix
        private const string ExcelQueryPrefix = "TW ";

        // Ensure a TabWeaver query name includes the Excel-facing prefix
        internal static string ApplyExcelQueryPrefix(string name)
        {
            // A blank name falls back to the default before prefixing, so the result is never
            // empty: "" gives "TW TabWeaver Query".
            string cleanName = string.IsNullOrWhiteSpace(name) ? "TabWeaver Query" : name.Trim();
            // The prefix check ignores case, so "tw Sales" is kept as is and not turned into "TW
            // tw Sales". "Sales" becomes "TW Sales".
            return cleanName.StartsWith(ExcelQueryPrefix, StringComparison.OrdinalIgnoreCase)
                ? cleanName
                : ExcelQueryPrefix + cleanName;
        }

        /// <summary>
        /// Build the M source with an embedded TabWeaver query ID marker so managed queries can be
        /// identified even if the Excel name is later changed by the user or drifts.
        /// </summary>
        private static string BuildMWithIdMarker(QueryBuilderForm.QueryDefinition qdef, string mFormula)
        {
            // A blank Id gets a fresh GUID on every call, so the marker written for such a
            // definition differs each time. TryFindQueryByTabWeaverId also returns null for a
            // blank Id, so those queries are matched by name only.
            string queryId = string.IsNullOrWhiteSpace(qdef?.Id) ? Guid.NewGuid().ToString("D") : qdef.Id;
            // The marker must be a line of its own for IdMarkerRegex, which anchors ^ and $ per
            // line. CRLF separates it from the script, and the comment line is ignored when M
            // evaluates.
            return "// TabWeaver-Id: " + queryId + "\r\n" + mFormula;
        }

        /// <summary>
        /// Compose M and locate/update a Power Query by QueryId, or create a new one.
        /// This upsert function uses a fallback chain: TabWeaver-Id lookup -> legacy (untagged) name fallback
        /// for migration -> optional idless rename reconciliation by previousName -> create new.
        /// </summary>
        /// <param name="workbook">Target Excel.Workbook.</param>
        /// <param name="qdef">Query definition (should contain Id and QueryName).</param>
        /// <param name="mFormula">Pre-composed M string (script only; no leading '=').</param>
        /// <param name="previousName">
        /// Optional previous Excel query name used only for rename reconciliation.
        /// Must be explicitly supplied by callers that rename an existing managed query.
        /// </param>
        public static dynamic UpsertPowerQuery(Excel.Workbook workbook, QueryBuilderForm.QueryDefinition qdef, string mFormula, string previousName = null)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (qdef == null) throw new ArgumentNullException(nameof(qdef));
            if (mFormula == null) throw new ArgumentNullException(nameof(mFormula));

            string mWithId = BuildMWithIdMarker(qdef, mFormula);

            // Generate a safe query name (Excel query names cannot contain certain characters)
            string desiredName = SanitizeQueryName(ApplyExcelQueryPrefix(string.IsNullOrWhiteSpace(qdef.QueryName) ? "TabWeaver Query" : qdef.QueryName.Trim()));

            // 1) Try to locate an existing Power Query by TabWeaver-Id in the M source
            dynamic existing = TryFindQueryByTabWeaverId(workbook, qdef.Id);

            // 2) Optional migration path for queries created before TabWeaver-Id existed
            if (existing == null)
            {
                // Check if a Power Query with this name already exists (legacy fallback). One that
                // carries a TabWeaver-Id belongs to another definition and is not taken over.
                existing = TryFindQueryByName(workbook, desiredName);
                if (existing != null && IdMarkerRegex.IsMatch(existing.Formula as string ?? string.Empty))
                    existing = null;
            }

            // 2b) Optional reconciliation for idless/legacy rename cases using previous known Excel name
            dynamic legacyByPreviousName = null;
            // previousName is only tried when both the Id and the desired name miss, so a query
            // already holding the new name wins over the old one.
            if (existing == null && !string.IsNullOrWhiteSpace(previousName))
            {
                string previousSanitized = SanitizeQueryName(ApplyExcelQueryPrefix(previousName.Trim()));
                legacyByPreviousName = TryFindQueryByName(workbook, previousSanitized);
            }

            if (existing != null)
            {
                // Existing path: refresh Name only when it actually changes, and always refresh Formula.
                // UpdateQuery keeps Name/Formula updates co-located to avoid drift between the two properties.
                UpdateQuery(existing, workbook, desiredName, mWithId);
                return existing; // WorkbookQuery
            }

            // If a legacy query matching the previous name was found, update and return it directly.
            if (legacyByPreviousName != null)
            {
                // Found a query by previous name — refresh Name (if needed) and Formula
                UpdateQuery(legacyByPreviousName, workbook, desiredName, mWithId);
                return legacyByPreviousName;
            }

            // 3) Create new Power Query and return it. Do not persist back into qdef because it may be temporary.
            string finalName = EnsureUniqueQueryName(workbook, desiredName);
            // Queries is reached through dynamic, so member errors surface at run time as binder
            // or COM exceptions, not at compile time.
            return ((dynamic)workbook).Queries.Add(finalName, mWithId); // WorkbookQuery
        }

        /// <summary>
        /// Create or update a Power Query using an already-stored query id.
        /// The function reads the stored JSON definition, rebuilds the M
        /// using the current auth token and then calls UpsertPowerQuery.
        /// </summary>
        public static dynamic UpsertPowerQueryFromStoredId(Excel.Workbook workbook, string queryId)
        {
            // A whitespace-only id is rejected with the same exception type as null.
            if (string.IsNullOrWhiteSpace(queryId)) throw new ArgumentNullException(nameof(queryId));

            string json = WorkbookConfigXml.LoadQueryJsonById(queryId);
            if (string.IsNullOrWhiteSpace(json)) throw new InvalidOperationException("No stored query found with Id '" + queryId + "'.");

            var qdef = JsonConvert.DeserializeObject<QueryBuilderForm.QueryDefinition>(json);
            if (qdef == null) throw new InvalidOperationException("Stored query JSON could not be deserialized.");

            // The M is rebuilt on each call, so the query always carries the current AuthContext
            // token at the time of the call.
            string mFormula = BuildPowerQueryMScript(qdef, AuthContext.AuthToken);

            // previousName is intentionally omitted in idless rename-reconciliation path.
            // The stored definition has not yet been updated to its new name at this point,
            // so the old Excel name (used for reconciliation) is unavailable from JSON alone.
            return UpsertPowerQuery(workbook, qdef, mFormula, null);
        }

        /// <summary>
        /// Delete a Power Query from the workbook by QueryId. Best-effort: if QueryId lookup fails, fall back to query name.
        /// Does not attempt to edit stored JSON.
        /// </summary>
        public static bool DeletePowerQuery(Excel.Workbook workbook, string queryId, string queryName, out bool found)
        {
            found = false;
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (string.IsNullOrWhiteSpace(queryId) && string.IsNullOrWhiteSpace(queryName)) throw new ArgumentException("Either queryId or queryName must be provided.");

            dynamic queryObj = null;
            if (!string.IsNullOrWhiteSpace(queryId))
            {
                queryObj = TryFindQueryByTabWeaverId(workbook, queryId);
            }

            if (queryObj == null && !string.IsNullOrWhiteSpace(queryName))
            {
                string sanitized = SanitizeQueryName(ApplyExcelQueryPrefix(queryName.Trim()));
                queryObj = TryFindQueryByName(workbook, sanitized);
            }

            // Returning true here means "nothing left to delete". The found flag lets callers tell
            // this apart from an actual removal.
            if (queryObj == null)
            {
                // Not found is not an error from the caller's perspective: nothing to delete.
                return true;
            }

            // found is set before Delete, so a failed Delete returns false with found still true.
            found = true;
            try
            {
                // Remove via the WorkbookQuery object only. Do not use a name-based Queries["..."].Delete() fallback.
                queryObj.Delete();
                return true;
            }
            catch
            {
                // This is the only false result; any exception from Delete lands here.
                return false;
            }
        }

        /// <summary>
        /// Rename a Power Query safely:
        /// - prefer lookup by TabWeaver-Id in the M header comment (stable across Excel UI renames)
        /// - avoid throwing when a query with the target name already exists by choosing a safe fallback name
        /// - rewrite the M header comment to include the canonical TabWeaver-Id so structured lookups
        ///   will find the query going forward
        /// This method is idempotent and does not persist user-visible Excel name changes back into the stored JSON.
        /// </summary>
        public static dynamic RenamePowerQuery(Excel.Workbook workbook, string queryId, string newName, string previousName = null)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (string.IsNullOrWhiteSpace(queryId)) throw new ArgumentNullException(nameof(queryId));
            if (string.IsNullOrWhiteSpace(newName)) throw new ArgumentNullException(nameof(newName));

            dynamic existing = TryFindQueryByTabWeaverId(workbook, queryId);

            // Resolve the sanitized target name
            string desiredSanitizedName = SanitizeQueryName(ApplyExcelQueryPrefix(newName.Trim()));

            // Try to find any existing query that already uses the desired name (legacy name)
            dynamic legacyByName = null;
            if (existing == null)
            {
                legacyByName = TryFindQueryByName(workbook, desiredSanitizedName);
            }

            // If not found by id or desired name, attempt to find a legacy candidate using the previousName
            dynamic legacyByPreviousName = null;
            if (existing == null && legacyByName == null && !string.IsNullOrWhiteSpace(previousName))
            {
                string previousSanitized = SanitizeQueryName(ApplyExcelQueryPrefix(previousName.Trim()));
                legacyByPreviousName = TryFindQueryByName(workbook, previousSanitized);
            }

            // The precedence is Id first, then the new name, then the previous name, the same
            // order UpsertPowerQuery uses.
            dynamic target = existing ?? legacyByName ?? legacyByPreviousName;
            if (target == null)
            {
                // Nothing to rename; no-op to preserve existing semantics.
                return null;
            }

            // Build final target name, avoiding collisions with other existing queries
            string finalName = desiredSanitizedName;
            // The same self-collision check as UpdateQuery. A rename to the query's current name,
            // ignoring case, keeps the name without a suffix.
            if (!IsThisQueryNamed(target, desiredSanitizedName) && QueryNameExists(workbook, desiredSanitizedName))
            {
                finalName = EnsureUniqueQueryName(workbook, desiredSanitizedName);
            }

            // Apply name update on the found query (ignore exceptions from setting Name)
            try
            {
                target.Name = finalName;
            }
            catch
            {
                // best-effort; continue to ensure M contains canonical id
            }

            // Update the M formula to include canonical TabWeaver-Id marker if not already present.
            try 
            {
                string currentFormula = target.Formula as string;
                // A formula that already has any marker line, even with another Id, is left
                // untouched. Only unmarked or empty formulas receive this queryId.
                if (!string.IsNullOrWhiteSpace(currentFormula) && !IdMarkerRegex.IsMatch(currentFormula)) 
                {
                    // prepend the id marker so future uniform lookups will find this query by id
                    target.Formula = "// TabWeaver-Id: " + queryId + "\r\n" + currentFormula;
                }
                else if (string.IsNullOrWhiteSpace(currentFormula))
                {
                    // if formula is empty, create a minimal M with only the id header
                    target.Formula = "// TabWeaver-Id: " + queryId + "\r\n";
                }
            }
            catch 
            {
                // ignore; best-effort to update M header so future structured lookups succeed
            }

            // The target is returned even if the Name or Formula assignment failed, because both
            // failures are swallowed.
            return target;
        }

        /// <summary>
        /// Replace managed TabWeaver Power Query formulas in the target workbook with empty formulas.
        /// Query names are preserved.
        /// </summary>
        public static void ClearManagedPowerQueries(Excel.Workbook workbook)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));

            foreach (dynamic query in ((dynamic)workbook).Queries)
            {
                try
                {
                    string formula = query.Formula as string;
                    // Empty formulas are skipped, so a second run is a no-op for queries already
                    // cleared.
                    if (string.IsNullOrWhiteSpace(formula)) continue;
                    // Only queries with a marker line are blanked. Clearing removes the marker
                    // too, so cleared queries can no longer be found by Id, only by name.
                    if (!IdMarkerRegex.IsMatch(formula)) continue; // only manage TabWeaver-managed queries

                    query.Formula = string.Empty;
                }
                catch
                {
                    // best-effort per-query cleanup
                }
            }
        }

        // Update a query's Name and Formula.
        // If the desired name differs from the current name, we ensure any name collision is resolved
        // via EnsureUniqueQueryName before assigning; the Formula is then replaced with mWithId.
        // This helper does not persist anything back to JSON.
        private static void UpdateQuery(dynamic query, Excel.Workbook workbook, string desiredSanitizedName, string mWithId)
        {
            string finalName = desiredSanitizedName;
            // Skipping the collision check when the query already has this name keeps it from
            // colliding with itself. Because the match ignores case, a case-only rename such as
            // "TW sales" to "TW Sales" is assigned without a suffix.
            if (!IsThisQueryNamed(query, desiredSanitizedName) && QueryNameExists(workbook, desiredSanitizedName))
            {
                finalName = EnsureUniqueQueryName(workbook, desiredSanitizedName);
            }

            // Name is set before Formula. If the Name assignment throws, the formula is left
            // unchanged and the exception reaches the caller.
            query.Name = finalName;
            query.Formula = mWithId;
        }

        // Returns true when the provided query already has the desired Name (case-insensitive).
        // This avoids attempting a Name assignment that Excel may reject on stored connections.
        private static bool IsThisQueryNamed(dynamic query, string name)
        {
            try
            {
                string currentName = query.Name as string;
                // The case-insensitive match mirrors QueryNameExists, so the collision check and
                // the self-check agree on what counts as the same name.
                return string.Equals(currentName, name, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // An unreadable Name counts as "not this name", which sends the caller into the
                // collision check.
                return false;
            }
        }

        // Try to find a workbook query by TabWeaver-Id marker comment in the M source. Best-effort match that
        // inspects the query Formula for a line like: // TabWeaver-Id: <guid>
        private static dynamic TryFindQueryByTabWeaverId(Excel.Workbook workbook, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            foreach (dynamic q in ((dynamic)workbook).Queries)
            {
                try
                {
                    string formula = q.Formula as string;
                    if (string.IsNullOrEmpty(formula)) continue;
                    // Match returns only the first marker line, so a formula with two markers is
                    // identified by the first one.
                    var m = IdMarkerRegex.Match(formula);
                    // Ids are compared case-insensitively, so upper and lower case GUID text find
                    // the same query.
                    if (m.Success && string.Equals(m.Groups["id"].Value, id, StringComparison.OrdinalIgnoreCase))
                    {
                        return q;
                    }
                }
                catch { }
            }
            return null;
        }

        // Try to find a legacy Power Query by exact (case-insensitive) name
        private static dynamic TryFindQueryByName(Excel.Workbook workbook, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            foreach (dynamic q in ((dynamic)workbook).Queries)
            {
                try
                {
                    string qname = q.Name as string;
                    if (string.Equals(qname, name, StringComparison.OrdinalIgnoreCase)) return q;
                }
                catch { }
            }
            return null;
        }

        // Return a unique query name using a numeric suffix when an existing query uses the requested base name.
        private static string EnsureUniqueQueryName(Excel.Workbook workbook, string baseName)
        {
            // The base is sanitized again so a raw name cannot produce a suffixed result with
            // invalid characters.
            string cleanBase = SanitizeQueryName(baseName);
            if (!QueryNameExists(workbook, cleanBase)) return cleanBase;
            // Numbering starts at 2, the first duplicate: "TW Sales" taken gives "TW Sales (2)",
            // then "TW Sales (3)". The loop ends as soon as a candidate is free; each test rescans
            // all queries.
            int suffix = 2;
            string candidate;
            do
            {
                candidate = string.Format("{0} ({1})", cleanBase, suffix++);
            } while (QueryNameExists(workbook, candidate));
            return candidate;
        }

        /// <summary>
        /// Checks whether a name is already used by an existing workbook query.
        /// Used to decide whether TabWeaver should generate a unique query name
        /// before assigning a Power Query object.
        /// </summary>
        private static bool QueryNameExists(Excel.Workbook workbook, string name)
        {
            foreach (dynamic q in ((dynamic)workbook).Queries)
            {
                try
                {
                    // The comparison ignores case, like the lookups, so "TW Sales" and "tw sales"
                    // count as the same name.
                    if (string.Equals(q.Name as string, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }

        // Replace characters not allowed in Excel query names and normalize whitespace/underscores.
        private static string SanitizeQueryName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "TabWeaver Query";

            string s = name.Trim();

            // Replace invalid characters for Excel query names: control chars, backslash, slash, colon, asterisk, question, brackets
            s = Regex.Replace(s, "[\\x00-\\x1F\\x7F\\\\/:\\*\\?\\[\\]]+", "_");

            // Collapse internal runs of whitespace into a single space
            s = Regex.Replace(s, "\\s{2,}", " ");

            // Collapse repeated underscores into a single underscore
            s = Regex.Replace(s, "_{2,}", "_");

            // A name made only of whitespace after trimming falls back to the default, the same as
            // a null input.
            return string.IsNullOrWhiteSpace(s) ? "TabWeaver Query" : s;
        }

        /// <summary>
        /// Builds the complete M parameter block for Excel Power Query from a QueryDefinition and an auth token.
        /// Delegates to QueryBuilderForm.BuildPowerQueryMScript.
        /// </summary>
        private static string BuildPowerQueryMScript(QueryBuilderForm.QueryDefinition qdef, string authToken)
        {
            return QueryBuilderForm.BuildPowerQueryMScript(qdef, authToken);
        }

        /// <summary>
        /// Regex that extracts a TabWeaver query ID from a M comment header.
        /// Expected format: // TabWeaver-Id: <guid>
        /// </summary>
        private static readonly Regex IdMarkerRegex = new Regex(@"^\s*//\s*TabWeaver-Id:\s*(?<id>[A-Fa-f0-9\-]+)\s*$", RegexOptions.Multiline);
    }
}
