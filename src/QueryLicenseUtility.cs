/*
 * Keeps license and machine metadata on saved query definitions and decides from it which queries
 * are listed, edited or refreshed. NormalizeMetadata fills each blank creator field from its saved
 * counterpart and the reverse, with "Free" as the last fallback for the license type. Every check
 * calls it first, so callers may pass records saved before these fields existed. Ownership is a
 * case-insensitive match of the creator fingerprint against the current machine's.
 * ShouldHideFromList and CanPerform combine ownership with LicenseCapabilities flags, and
 * FilterQueriesForAction applies CanPerform to a whole list and collects the reasons for each
 * refusal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TabWeaver
{
    internal static class QueryLicenseUtility
    {
        /// <summary>
        /// The creator fields are filled before the saved fields are back-filled from them, so
        /// after the call both fields of a pair hold the same value when only one was set. For
        /// example, Creator blank and Saved "Pro" give "Pro" for both, and both blank give "Free"
        /// for both. Fingerprints that are both blank stay null.
        /// </summary>
        internal static void NormalizeMetadata(QueryBuilderForm.QueryDefinition def)
        {
            if (def == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(def.CreatorLicenseType))
            {
                def.CreatorLicenseType = !string.IsNullOrWhiteSpace(def.SavedWithLicenseType)
                    ? def.SavedWithLicenseType
                    : "Free";
            }

            if (string.IsNullOrWhiteSpace(def.CreatorMachineFingerprint))
            {
                def.CreatorMachineFingerprint = !string.IsNullOrWhiteSpace(def.MachineFingerprint)
                    ? def.MachineFingerprint
                    : null;
            }

            if (string.IsNullOrWhiteSpace(def.MachineFingerprint))
            {
                def.MachineFingerprint = def.CreatorMachineFingerprint;
            }

            if (string.IsNullOrWhiteSpace(def.SavedWithLicenseType))
            {
                def.SavedWithLicenseType = def.CreatorLicenseType;
            }
        }

        /// <summary>
        /// Normalizing first means that when the cached status has no license type, the existing
        /// creator type (or "Free") survives. The fingerprint is always overwritten with this
        /// machine's. The last-validated time keeps its old value when the status, or its value, is
        /// null.
        /// </summary>
        internal static void StampWithCurrentLicense(QueryBuilderForm.QueryDefinition def)
        {
            NormalizeMetadata(def);

            var status = LicenseManager.GetCachedStatus();
            var fingerprint = LicenseManager.GetMachineFingerprint();

            def.CreatorMachineFingerprint = fingerprint;
            def.MachineFingerprint = fingerprint;
            def.CreatorLicenseType = string.IsNullOrWhiteSpace(status?.LicenseType)
                ? def.CreatorLicenseType ?? "Free"
                : status.LicenseType;
            def.SavedWithLicenseType = def.CreatorLicenseType;
            def.CreatorLicenseLastValidatedUtc = status?.LastValidatedUtc ?? def.CreatorLicenseLastValidatedUtc;
        }

        /// <summary>
        /// A null definition, or one with no creator fingerprint, counts as owned, so unstamped
        /// queries are never treated as foreign. A blank fingerprint argument falls back to the
        /// current machine's fingerprint.
        /// </summary>
        internal static bool IsOwnedByCurrentMachine(QueryBuilderForm.QueryDefinition def, string machineFingerprint)
        {
            NormalizeMetadata(def);

            if (def == null)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(machineFingerprint))
            {
                machineFingerprint = LicenseManager.GetMachineFingerprint();
            }

            if (string.IsNullOrWhiteSpace(def.CreatorMachineFingerprint))
            {
                return true;
            }

            return string.Equals(def.CreatorMachineFingerprint, machineFingerprint, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Owned queries are never hidden, and null capabilities hide nothing.
        /// RestrictToOwnedQueries hides every foreign query, while FilterOutFreeQueries hides only
        /// foreign queries whose creator license is "Free".
        /// </summary>
        internal static bool ShouldHideFromList(QueryBuilderForm.QueryDefinition def, LicenseCapabilities capabilities, string machineFingerprint)
        {
            NormalizeMetadata(def);

            var owned = IsOwnedByCurrentMachine(def, machineFingerprint);
            var isFree = string.Equals(def.CreatorLicenseType, "Free", StringComparison.OrdinalIgnoreCase);

            if ((capabilities?.RestrictToOwnedQueries ?? false) && !owned)
            {
                return true;
            }

            if ((capabilities?.FilterOutFreeQueries ?? false) && isFree && !owned)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The Allow flags are compared with == false, so a null capabilities object blocks no
        /// action on that ground. Actions outside the switch are allowed with a null message. Every
        /// refusal sets a non-empty message.
        /// </summary>
        internal static bool CanPerform(QueryBuilderForm.QueryDefinition def, LicenseCapabilities capabilities, string machineFingerprint, QueryLicenseAction action, out string message)
        {
            NormalizeMetadata(def);
            message = null;

            var owned = IsOwnedByCurrentMachine(def, machineFingerprint);
            var isFree = string.Equals(def.CreatorLicenseType, "Free", StringComparison.OrdinalIgnoreCase);
            // A query created under a Free license is locked to its creating machine even when the
            // current capabilities do not restrict foreign queries. For example, a Free-created
            // query from machine A opened on machine B with RestrictToOwnedQueries false is
            // refused for Edit with the "another machine" message.
            var restrictForeign = (capabilities?.RestrictToOwnedQueries ?? false) || isFree;

            switch (action)
            {
                case QueryLicenseAction.Edit:
                    if (capabilities?.AllowManageEdits == false)
                    {
                        message = "Editing this query is not available for the current license.";
                        return false;
                    }

                    if (restrictForeign && !owned)
                    {
                        message = "This query was created on another machine and cannot be edited with the current license.";
                        return false;
                    }

                    break;
                case QueryLicenseAction.Refresh:
                    if (capabilities?.AllowRefreshAll == false)
                    {
                        message = "Refreshing queries is unavailable for the current license.";
                        return false;
                    }

                    if (restrictForeign && !owned)
                    {
                        message = "This query was created on another machine and cannot be refreshed with the current license.";
                        return false;
                    }

                    break;
                case QueryLicenseAction.RefreshOnOpen:
                    if (capabilities?.AllowRefreshOnOpen == false)
                    {
                        message = "Automatic refresh on open is unavailable for the current license.";
                        return false;
                    }

                    if (restrictForeign && !owned)
                    {
                        message = "This query was created on another machine and cannot be refreshed with the current license.";
                        return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// A null sequence counts as empty, and null entries are skipped without a message. Each
        /// refused query adds "name: message" to blocked, using "(unnamed)" when the name is null.
        /// A refusal with a blank message would be left out of both lists.
        /// </summary>
        internal static List<QueryBuilderForm.QueryDefinition> FilterQueriesForAction(
            IEnumerable<QueryBuilderForm.QueryDefinition> queries,
            LicenseCapabilities capabilities,
            string machineFingerprint,
            QueryLicenseAction action,
            out List<string> blocked)
        {
            blocked = new List<string>();
            var allowed = new List<QueryBuilderForm.QueryDefinition>();

            foreach (var def in queries ?? Enumerable.Empty<QueryBuilderForm.QueryDefinition>())
            {
                if (def == null)
                {
                    continue;
                }

                if (CanPerform(def, capabilities, machineFingerprint, action, out var message))
                {
                    allowed.Add(def);
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(message))
                {
                    blocked.Add($"{def.QueryName ?? "(unnamed)"}: {message}".Trim());
                }
            }

            return allowed;
        }
    }
}
