/*
 * Checks the licence rules that QueryLicenseUtility applies to saved query definitions. These
 * rules fill in missing creator metadata, decide whether the current machine owns a query, hide
 * queries from lists, and refuse actions with a message. Each test builds definitions with Foreign
 * or an empty Def and passes the fixed fingerprint Here as the current machine, so the results
 * depend only on the definition and the capabilities given. Some calls pass null capabilities to
 * show which rules still hold when no licence is known.
 */
using System.Collections.Generic;
using TabWeaver;
using Xunit;
using Def = TabWeaver.QueryBuilderForm.QueryDefinition;

namespace TabWeaver.Tests
{
    public class QueryLicenseUtilityTests
    {
        /// <summary>
        /// The current machine's fingerprint for every call; the ownership test writes it in lower
        /// case to show that matching ignores case.
        /// </summary>
        private const string Here = "MACHINE-HERE";

        /// <summary>
        /// Builds a definition created on a different machine with the given creator licence; the
        /// name lets the FilterQueriesForAction test find it in refusal messages.
        /// </summary>
        private static Def Foreign(string licenseType, string name = "Q") =>
            new Def { QueryName = name, CreatorLicenseType = licenseType, CreatorMachineFingerprint = "MACHINE-OTHER" };

        /// <summary>
        /// Capabilities with every action flag on, so a test can switch off one flag and see that
        /// flag alone cause a refusal; RestrictToOwnedQueries and FilterOutFreeQueries are left
        /// unset here.
        /// </summary>
        private static LicenseCapabilities AllowAll() => new LicenseCapabilities
        {
            AllowNewQueries = true, AllowRefreshAll = true, AllowRefreshOnOpen = true, AllowManageEdits = true
        };

        [Fact]
        public void NormalizeMetadata_fills_each_pair_from_the_other_and_defaults_to_free()
        {
            // A definition carrying only SavedWithLicenseType and MachineFingerprint gets both
            // values copied into the Creator pair.
            var old = new Def { SavedWithLicenseType = "Pro", MachineFingerprint = "M1" };
            QueryLicenseUtility.NormalizeMetadata(old);
            Assert.Equal("Pro", old.CreatorLicenseType);
            Assert.Equal("M1", old.CreatorMachineFingerprint);

            // With neither pair set, both licence types become "Free" while the fingerprint stays
            // null, as there is no value to copy from.
            var blank = new Def();
            QueryLicenseUtility.NormalizeMetadata(blank);
            Assert.Equal("Free", blank.CreatorLicenseType);
            Assert.Equal("Free", blank.SavedWithLicenseType);
            Assert.Null(blank.CreatorMachineFingerprint);
        }

        [Fact]
        public void Ownership_matches_fingerprints_ignoring_case_and_counts_unrecorded_creators_as_owned()
        {
            Assert.True(QueryLicenseUtility.IsOwnedByCurrentMachine(new Def { CreatorMachineFingerprint = "machine-here" }, Here));
            // A definition with no creator fingerprint counts as owned by whichever machine asks.
            Assert.True(QueryLicenseUtility.IsOwnedByCurrentMachine(new Def(), Here));
            Assert.False(QueryLicenseUtility.IsOwnedByCurrentMachine(Foreign("Pro"), Here));
        }

        [Fact]
        public void ShouldHideFromList_hides_foreign_queries_by_licence_rule()
        {
            // RestrictToOwnedQueries hides any query the current machine does not own, whatever
            // its creator licence, and leaves owned ones listed.
            var restrict = new LicenseCapabilities { RestrictToOwnedQueries = true };
            Assert.True(QueryLicenseUtility.ShouldHideFromList(Foreign("Pro"), restrict, Here));
            Assert.False(QueryLicenseUtility.ShouldHideFromList(new Def { CreatorMachineFingerprint = Here }, restrict, Here));

            // FilterOutFreeQueries hides only foreign queries whose creator licence is Free; a
            // foreign Pro query stays listed.
            var noFree = new LicenseCapabilities { FilterOutFreeQueries = true };
            Assert.True(QueryLicenseUtility.ShouldHideFromList(Foreign("Free"), noFree, Here));
            Assert.False(QueryLicenseUtility.ShouldHideFromList(Foreign("Pro"), noFree, Here));

            // With null capabilities nothing is hidden, not even a foreign Free query.
            Assert.False(QueryLicenseUtility.ShouldHideFromList(Foreign("Free"), null, Here));
        }

        [Fact]
        public void CanPerform_refuses_by_capability_before_ownership()
        {
            // An empty Def is owned here, so this refusal and its message can only come from
            // AllowManageEdits being off, which shows capabilities are checked on their own.
            var noEdits = AllowAll();
            noEdits.AllowManageEdits = false;
            Assert.False(QueryLicenseUtility.CanPerform(new Def(), noEdits, Here, QueryLicenseAction.Edit, out var message));
            Assert.Equal("Editing this query is not available for the current license.", message);

            var noRefreshOnOpen = AllowAll();
            noRefreshOnOpen.AllowRefreshOnOpen = false;
            Assert.False(QueryLicenseUtility.CanPerform(new Def(), noRefreshOnOpen, Here, QueryLicenseAction.RefreshOnOpen, out message));
            Assert.Equal("Automatic refresh on open is unavailable for the current license.", message);
            // Turning off refresh on open leaves plain Refresh allowed, because each action is
            // checked against its own flag.
            Assert.True(QueryLicenseUtility.CanPerform(new Def(), noRefreshOnOpen, Here, QueryLicenseAction.Refresh, out _));
        }

        [Fact]
        public void CanPerform_keeps_free_created_queries_to_their_machine_whatever_the_licence()
        {
            // A Free-created query from another machine is refused even with every flag on, and
            // the message names the action; a Pro-created one is allowed, with full or null
            // capabilities.
            Assert.False(QueryLicenseUtility.CanPerform(Foreign("Free"), AllowAll(), Here, QueryLicenseAction.Edit, out var message));
            Assert.Equal("This query was created on another machine and cannot be edited with the current license.", message);
            Assert.True(QueryLicenseUtility.CanPerform(Foreign("Pro"), AllowAll(), Here, QueryLicenseAction.Edit, out _));
            Assert.True(QueryLicenseUtility.CanPerform(Foreign("Pro"), null, Here, QueryLicenseAction.Refresh, out _));

            // RestrictToOwnedQueries extends the ownership refusal to Pro-created queries from
            // other machines.
            var restrict = AllowAll();
            restrict.RestrictToOwnedQueries = true;
            Assert.False(QueryLicenseUtility.CanPerform(Foreign("Pro"), restrict, Here, QueryLicenseAction.Refresh, out _));
        }

        [Fact]
        public void FilterQueriesForAction_skips_nulls_and_reports_each_refused_query_by_name()
        {
            var owned = new Def { QueryName = "Mine", CreatorMachineFingerprint = Here };
            // The null entry is dropped without a message; each refused query yields "name:
            // message" with the message worded for the action, here "refreshed", and allowed ones
            // keep their order.
            var allowed = QueryLicenseUtility.FilterQueriesForAction(
                new List<Def> { owned, null, Foreign("Free", "Theirs") }, AllowAll(), Here, QueryLicenseAction.Refresh, out var blocked);

            Assert.Equal(new[] { owned }, allowed);
            Assert.Equal(new[] { "Theirs: This query was created on another machine and cannot be refreshed with the current license." }, blocked);
        }
    }
}
