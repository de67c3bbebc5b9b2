namespace TabWeaver
{
    /// <summary>
    /// What the current licence lets the user do; the forms and the ribbon read these as plain bools.
    /// </summary>
    public sealed class LicenseCapabilities
    {
        public string LicenseType { get; set; }

        public bool AllowNewQueries { get; set; }

        public bool AllowRefreshAll { get; set; }

        public bool AllowRefreshOnOpen { get; set; }

        public bool AllowManageEdits { get; set; }

        /// <summary>Only queries created on this machine may be listed, edited or refreshed.</summary>
        public bool RestrictToOwnedQueries { get; set; }

        /// <summary>Queries created under a free licence on another machine are hidden.</summary>
        public bool FilterOutFreeQueries { get; set; }

        /// <summary>Queries open in the builder without being editable.</summary>
        public bool LoadQueriesAsReadOnly { get; set; }
    }
}
