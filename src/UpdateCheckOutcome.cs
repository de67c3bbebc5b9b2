/*
 * Holds the three results an update check can report, from up to date to forced.
 */
namespace TabWeaver
{
    internal enum UpdateCheckOutcome
    {
        UpToDate,
        UpdateAvailable,
        ForcedUpdate
    }
}
