/*
 * Refreshes a set of saved query definitions in a workbook within one signed-in session. It signs
 * in once and rebuilds each query from its stored id. It then refreshes the artifacts under the
 * query's resolved name and always signs out afterwards if sign-in succeeded. Failures are
 * collected in a RefreshResult rather than thrown, and each query's failure is recorded
 * separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TabWeaver.PowerQuery;
using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    internal static class QueryRefreshCoordinator
    {
        /// <summary>
        /// Success is true only when there is no authorization error, no query error and no
        /// sign-out error.
        /// </summary>
        internal sealed class RefreshResult
        {
            public bool HasAuthorizationError => !string.IsNullOrWhiteSpace(AuthorizationError);
            public bool HasQueryErrors => QueryErrors.Count > 0;
            public bool HasSignOutError => !string.IsNullOrWhiteSpace(SignOutError);
            public bool Success => !HasAuthorizationError && !HasQueryErrors && !HasSignOutError;
            public List<string> QueryErrors { get; } = new List<string>();
            public string AuthorizationError { get; set; }
            public string SignOutError { get; set; }
        }

        public static async System.Threading.Tasks.Task<RefreshResult> RefreshQueriesAsync(
            Excel.Workbook workbook,
            IEnumerable<QueryBuilderForm.QueryDefinition> queries)
        {
            var result = new RefreshResult();
            if (workbook == null)
            {
                result.QueryErrors.Add("No active workbook is available.");
                return result;
            }

            // Definitions without an Id are dropped. If none remain, the result reports success
            // without signing in.
            var queryList = queries?.Where(q => q != null && !string.IsNullOrWhiteSpace(q.Id)).ToList() ?? new List<QueryBuilderForm.QueryDefinition>();
            if (queryList.Count == 0)
            {
                return result;
            }

            var shouldSignOut = false;

            try
            {
                var authResult = await AuthorizationService.EnsureSignedInAsync(null, null);
                if (!authResult.Success)
                {
                    result.AuthorizationError = authResult.ErrorMessage;
                    return result;
                }

                // The flag is set only after sign-in succeeds, so a failed sign-in never triggers
                // a sign-out in the finally block.
                shouldSignOut = true;
                var refreshed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var def in queryList)
                {
                    try
                    {
                        var stored = PowerQueryManager.UpsertPowerQueryFromStoredId(workbook, def.Id);
                        string name = null;
                        try
                        {
                            // The returned object is read dynamically, and any failure reading
                            // Name falls back to the definition's QueryName and then to its Id.
                            name = (stored as dynamic)?.Name as string;
                        }
                        catch
                        {
                            name = null;
                        }
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            name = def.QueryName;
                        }
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            name = def.Id;
                        }
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            continue;
                        }
                        // Names are deduplicated case-insensitively, so two definitions that
                        // resolve to the same query refresh it once.
                        if (!refreshed.Add(name))
                        {
                            continue;
                        }
                        PowerQueryLoader.RefreshArtifactsForQuery(workbook, name);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one query is recorded under its name or Id, and the loop
                        // moves on to the next query.
                        var label = !string.IsNullOrWhiteSpace(def?.QueryName) ? def.QueryName : def?.Id ?? "(unknown)";
                        result.QueryErrors.Add($"{label}: {ex.Message}");
                    }
                }

                return result;
            }
            finally
            {
                // This runs after the return statements above, and the sign-out error is written
                // onto the same result object the caller receives.
                if (shouldSignOut)
                {
                    var signOutResult = await AuthorizationService.TrySignOutAsync();
                    if (!signOutResult.Success)
                    {
                        result.SignOutError = signOutResult.ErrorMessage;
                    }
                }
            }
        }
    }
}
