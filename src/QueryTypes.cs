namespace TabWeaver
{
    /// <summary>
    /// Static home for query-type helpers, imported with <c>using static</c>; the query types
    /// themselves are the <see cref="QueryType"/> values.
    /// </summary>
    internal static class QueryTypes
    {
    }
}
