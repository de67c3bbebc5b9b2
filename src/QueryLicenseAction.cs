namespace TabWeaver
{
    /// <summary>
    /// What is about to be done with a saved query, for the licence checks of QueryLicenseUtility.
    /// </summary>
    internal enum QueryLicenseAction
    {
        Edit,
        Refresh,
        RefreshOnOpen
    }
}
