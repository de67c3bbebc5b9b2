using System.Linq;

namespace TabWeaver
{
    /// <summary>
    /// Reads a saved filter back into the text its row in the query builder shows.
    /// </summary>
    internal static class FilterExtractor
    {
        /// <summary>
        /// The summary of a saved filter, by its filter type, built as the builder builds it when it
        /// loads a query; an unknown type gives an empty summary.
        /// </summary>
        internal static string BuildFilterSummary(QueryBuilderForm.QueryFilter f)
        {
            if (f == null) return string.Empty;

            switch (f.filterType)
            {
                case "List":
                    if (f.values == null || f.values.Count == 0) return string.Empty;
                    return (f.exclude.GetValueOrDefault() ? "(Exclude) " : string.Empty)
                        + string.Join(", ", f.values.Select(v => v?.ToString()));
                case "Match":
                    return QueryBuilderForm.SummaryForMatch(f);
                case "Quantitative - Numerical":
                    // The field name for "SUM of <field>" comes from the filter's own meta.
                    object fieldName = null;
                    f.meta?.TryGetValue("FieldName", out fieldName);
                    return QueryBuilderForm.SummaryForQuantNum(f, new FieldRecord { FieldName = fieldName?.ToString() });
                case "Quantitative - Date":
                    return QueryBuilderForm.SummaryForQuantDate(f);
                case "Relative Date":
                    return QueryBuilderForm.SummaryForRelativeDate(f);
                case "Top/Bottom N":
                    return QueryBuilderForm.SummaryForTopBottom(f);
                default:
                    return string.Empty;
            }
        }
    }
}
