using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TabWeaver
{
    /// <summary>
    /// Dialog for a relative date filter: a period (Years ... Days), a range relative to now or to
    /// an anchor date, and whether nulls are kept. The host calls BuildFilterResult itself.
    /// </summary>
    public partial class FilterRelativeDateForm : Form
    {
        public FilterRelativeDateForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            InitializeComponent();
            lblFieldCaption.Text = fieldCaption ?? "";

            // Each option carries the DateRangeType value it stands for. The plural period
            // values and these range types are what the summaries and the saved query read.
            rdoLast.Tag = "Last";
            rdoCurrent.Tag = "Current";
            rdoNext.Tag = "Next";
            rdoLastN.Tag = "LastN";
            rdoNextN.Tag = "NextN";
            rdoToDate.Tag = "ToDate";

            cmbPeriodType.SelectedItem = "Years";
            rdoCurrent.Checked = true;

            if (state != null)
            {
                // An unknown period or range type keeps the default above.
                if (state.TryGetValue("PeriodType", out var period) && cmbPeriodType.Items.Contains(period?.ToString() ?? ""))
                {
                    cmbPeriodType.SelectedItem = period.ToString();
                }
                if (state.TryGetValue("DateRangeType", out var rangeType))
                {
                    var option = RangeOptions().FirstOrDefault(r => (string)r.Tag == rangeType?.ToString());
                    if (option != null) option.Checked = true;
                }
                if (state.TryGetValue("Range", out var range) && int.TryParse(Convert.ToString(range, CultureInfo.InvariantCulture), out int n))
                {
                    // Capped to the control's bounds because setting Value outside them throws.
                    nudRange.Value = Math.Max(nudRange.Minimum, Math.Min(n, nudRange.Maximum));
                }
                if (state.TryGetValue("AnchorDate", out var anchor) && TryReadDate(anchor, out var anchorDate))
                {
                    chkAnchorDate.Checked = true;
                    dtpAnchorDate.Value = anchorDate;
                }
                if (state.TryGetValue("IncludeNulls", out var includeNulls))
                {
                    chkIncludeNulls.Checked = includeNulls as bool? == true;
                }
            }

            cmbPeriodType.SelectedIndexChanged += (s, e) => UpdateOptionTexts();
            foreach (var option in RangeOptions())
            {
                option.CheckedChanged += (s, e) => UpdateEnabledInputs();
            }
            chkAnchorDate.CheckedChanged += (s, e) => UpdateEnabledInputs();
            UpdateOptionTexts();
            UpdateEnabledInputs();
        }

        /// <summary>
        /// Range is present only for LastN and NextN, and AnchorDate (a DateTime) only when
        /// "Relative to" is ticked. IncludeNulls is always present, as a bool.
        /// </summary>
        public Dictionary<string, object> BuildFilterResult()
        {
            var rangeType = (string)RangeOptions().First(r => r.Checked).Tag;
            var result = new Dictionary<string, object>
            {
                { "PeriodType", cmbPeriodType.SelectedItem?.ToString() },
                { "DateRangeType", rangeType }
            };
            if (rangeType == "LastN" || rangeType == "NextN")
            {
                result["Range"] = (int)nudRange.Value;
            }
            if (chkAnchorDate.Checked)
            {
                result["AnchorDate"] = dtpAnchorDate.Value.Date;
            }
            result["IncludeNulls"] = chkIncludeNulls.Checked;
            return result;
        }

        private IEnumerable<RadioButton> RangeOptions()
        {
            return new[] { rdoLast, rdoCurrent, rdoNext, rdoLastN, rdoNextN, rdoToDate };
        }

        private void UpdateOptionTexts()
        {
            // "Years" gives "Previous year", "This year", "Next year", "Last N years",
            // "Next N years" and "Year to date".
            string plural = (cmbPeriodType.SelectedItem?.ToString() ?? "Years").ToLowerInvariant();
            string single = plural.TrimEnd('s');
            rdoLast.Text = "Previous " + single;
            rdoCurrent.Text = "This " + single;
            rdoNext.Text = "Next " + single;
            rdoLastN.Text = "Last N " + plural;
            rdoNextN.Text = "Next N " + plural;
            rdoToDate.Text = char.ToUpperInvariant(single[0]) + single.Substring(1) + " to date";
            if (single == "day")
            {
                // The same words the summaries use for these three.
                rdoLast.Text = "Yesterday";
                rdoCurrent.Text = "Today";
                rdoNext.Text = "Tomorrow";
            }
        }

        private void UpdateEnabledInputs()
        {
            nudRange.Enabled = rdoLastN.Checked || rdoNextN.Checked;
            dtpAnchorDate.Enabled = chkAnchorDate.Checked;
        }

        /// <summary>
        /// Reads a DateTime as is, or text as yyyy-MM-dd first and then in the current culture.
        /// </summary>
        private static bool TryReadDate(object value, out DateTime date)
        {
            if (value is DateTime dateValue)
            {
                date = dateValue;
                return true;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, out date);
        }
    }
}
