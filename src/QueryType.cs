namespace TabWeaver
{
    /// <summary>
    /// Shape of a query result: a full table, a list of values, or one scalar value.
    /// </summary>
    public enum QueryType
    {
        Table,
        List,
        SingleValue
    }
}
