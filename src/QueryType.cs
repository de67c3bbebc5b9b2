namespace TabWeaver
{
    /// <summary>
    /// Shape of a query result: a full table, a list of values, or one scalar value.
    /// </summary>
    public enum QueryType
    {
        Table,
        List,
        SingleValue,

        /// <summary>
        /// Older definitions let the field count decide; read as List in single-field mode, else Table.
        /// </summary>
        [System.Obsolete("Resolve to Table or List by SingleFieldMode.")]
        Auto
    }
}
