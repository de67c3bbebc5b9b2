/*
 * Enumerates four load destinations: table, pivot table, pivot chart, or connection only.
 */
namespace TabWeaver.PowerQuery
{
    public enum LoadToOption
    {
        Table,
        PivotTable,
        PivotChart,
        ConnectionOnly
    }
}
