/*
 * Turns relative-date and top/bottom filter settings into short readable summaries, formats
 * numbers in the invariant culture, and maps between the load-to radio buttons and
 * PowerQuery.LoadToOption values in both directions. The summary helpers are static and read only
 * the QueryFilter passed in. The load-to methods share the four radio buttons as their only state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TabWeaver
{
    public partial class QueryBuilderForm : System.Windows.Forms.Form, ITaskPanePage
    {
        #region Summary Helpers

        /// <summary>
        /// Builds the period phrase from dateRangeType and periodType, then appends the anchor date
        /// and the null note. For example, "Last" with "Days" becomes "Last Day", which the word
        /// table then turns into "Yesterday".
        /// </summary>
        internal static string SummaryForRelativeDate(QueryFilter f)
        {
            string span = "";
            if (!string.IsNullOrWhiteSpace(f.periodType))
            {
                switch (f.dateRangeType)
                {
                    case "Last":
                    case "Next":
                    case "Current":
                        span = $"{f.dateRangeType} {f.periodType.TrimEnd('s')}";
                        break;
                    case "LastN":
                        span = $"Last {f.rangeN} {f.periodType}";
                        // With rangeN 1, "Last 1 Months" loses its plural to become "Last 1
                        // Month".
                        if(f.rangeN == 1) span = span.TrimEnd('s');
                        break;
                    case "NextN":
                        span = $"Next {f.rangeN} {f.periodType}";
                        if (f.rangeN == 1) span = span.TrimEnd('s');
                        break;
                    case "To-Date":
                    case "ToDate":
                    case "TODATE":
                        span = $"{f.periodType.TrimEnd('s')} to date";
                        break;
                }
            }

            // Replace simple periods with words
            switch (span)
            {
                case "Last Day": span = "Yesterday"; break;
                case "Current Day": span = "Today"; break;
                case "Next Day": span = "Tomorrow"; break;
            }
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(span)) parts.Add(span);
            // DateTime.Parse reads the text with the current culture and throws if it is not a
            // date.
            if (!string.IsNullOrWhiteSpace(f.anchorDate))
                parts.Add("relative to: " + DateTime.Parse(f.anchorDate).ToShortDateString());
            if (f.includeNulls == true) parts.Add("(Incl. Nulls)");
            // If there is no known range type, no anchor date and no null flag, the caller gets
            // the "not set" text instead of an empty string.
            if (parts.Count > 0)
                return string.Join(" ", parts);
            else
                return "Relative Date Filter NOT Set";
        }

        /// <summary>
        /// With direction "Top", howMany 10, function "SUM" and caption "Sales", this gives "Top 10
        /// by SUM of Sales".
        /// </summary>
        internal static string SummaryForTopBottom(QueryFilter f)
        {
            string caption = DictString(f.fieldToMeasure, "fieldCaption");
            string func = DictString(f.fieldToMeasure, "function");
            return $"{f.direction} {f.howMany} by {func} of {caption}";
        }

        /// <summary>
        /// A null value stays null. Otherwise up to 15 decimals are kept, trailing zeros are
        /// dropped and the separator is always a dot, so 2.50 gives "2.5".
        /// </summary>
        private static string FmtNum(double? v)
        {
            if (v == null) return null;
            return v.Value.ToString("0.###############", CultureInfo.InvariantCulture);
        }
        #endregion
        #region Load-To options

        private PowerQuery.LoadToOption GetLoadToFromUI()
        {
            // Map the radio buttons back to the load option
            if (rdoLoadToPivotChart.Checked)
                return PowerQuery.LoadToOption.PivotChart;
            // Checks run in this order, and Table is returned when none of these three is checked.
            if (rdoLoadToPivotTable.Checked)
                return PowerQuery.LoadToOption.PivotTable;
            if (rdoLoadToConnectionOnly.Checked)
                return PowerQuery.LoadToOption.ConnectionOnly;

            // fallback
            return PowerQuery.LoadToOption.Table;
        }

        private void SetLoadToUI(PowerQuery.LoadToOption opt)
        {
            rdoLoadToTable.Checked = (opt == PowerQuery.LoadToOption.Table);
            rdoLoadToPivotTable.Checked = (opt == PowerQuery.LoadToOption.PivotTable);
            rdoLoadToPivotChart.Checked = (opt == PowerQuery.LoadToOption.PivotChart);
            rdoLoadToConnectionOnly.Checked = (opt == PowerQuery.LoadToOption.ConnectionOnly);

            // Covers an option value outside the four known ones, so exactly one button ends up
            // checked.
            if (!rdoLoadToTable.Checked && !rdoLoadToPivotTable.Checked &&
                !rdoLoadToPivotChart.Checked && !rdoLoadToConnectionOnly.Checked)
            {
                // default if none
                rdoLoadToTable.Checked = true;
            }
        }
        #endregion

        private void rdoLoadToTable_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void btnCancel_Click(object sender, EventArgs e)
        {

        }

        private void btnContinue_Click(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not from the
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
