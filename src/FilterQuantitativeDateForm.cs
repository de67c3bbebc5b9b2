using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TabWeaver
{
    /// <summary>
    /// Dialog for a quantitative filter on dates: a range of dates, a starting date, an ending
    /// date, only null or only non-null. The host calls CollectFilterResult itself.
    /// </summary>
    public partial class FilterQuantitativeDateForm : Form
    {
        /// <summary>Populated when CollectFilterResult succeeds; null until then.</summary>
        public Dictionary<string, object> FilterResult { get; private set; }

        public FilterQuantitativeDateForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            InitializeComponent();
            lblFieldCaption.Text = fieldCaption ?? "";
            FilterResult = null;

            // The same QFilterType values as the numerical form, since both tabs share the
            // field's type property.
            rdoRange.Tag = "Range";
            rdoAtLeast.Tag = "At Least";
            rdoAtMost.Tag = "At Most";
            rdoOnlyNull.Tag = "Only Null";
            rdoOnlyNonNull.Tag = "Only Non-Null";

            state = state ?? new Dictionary<string, object>();
            // Bounds that are not dates are left out, and the picker keeps today.
            var minDate = DateTime.Today;
            bool hasMin = state.TryGetValue("Min", out var min) && TryReadDate(min, out minDate);
            if (hasMin)
            {
                dtpMin.Value = minDate;
            }
            var maxDate = DateTime.Today;
            bool hasMax = state.TryGetValue("Max", out var max) && TryReadDate(max, out maxDate);
            if (hasMax)
            {
                dtpMax.Value = maxDate;
            }
            if (state.TryGetValue("IncludeNulls", out var includeNulls))
            {
                chkIncludeNulls.Checked = includeNulls as bool? == true;
            }

            // Without a stored type, the bounds that are present choose it.
            var option = TypeOptions().FirstOrDefault(r => state.TryGetValue("QFilterType", out var type) && (string)r.Tag == type?.ToString());
            if (option == null)
            {
                option = hasMin && !hasMax ? rdoAtLeast : !hasMin && hasMax ? rdoAtMost : rdoRange;
            }
            option.Checked = true;

            foreach (var typeOption in TypeOptions())
            {
                typeOption.CheckedChanged += (s, e) => UpdateEnabledInputs();
            }
            UpdateEnabledInputs();
        }

        /// <summary>
        /// Captures the inputs into FilterResult, with Min and Max as dates (no time). Returns
        /// false, and says why in the form, when the start date is after the end date.
        /// </summary>
        public bool CollectFilterResult()
        {
            lblError.Text = "";
            var type = (string)TypeOptions().First(r => r.Checked).Tag;
            bool usesMin = type == "Range" || type == "At Least";
            bool usesMax = type == "Range" || type == "At Most";

            if (usesMin && usesMax && dtpMin.Value.Date > dtpMax.Value.Date)
            {
                lblError.Text = "The start date is after the end date.";
                return false;
            }

            var result = new Dictionary<string, object> { { "QFilterType", type } };
            if (usesMin)
            {
                result["Min"] = dtpMin.Value.Date;
            }
            if (usesMax)
            {
                result["Max"] = dtpMax.Value.Date;
            }
            // Keeping nulls only means something next to a bound.
            if (usesMin || usesMax)
            {
                result["IncludeNulls"] = chkIncludeNulls.Checked;
            }
            FilterResult = result;
            return true;
        }

        private IEnumerable<RadioButton> TypeOptions()
        {
            return new[] { rdoRange, rdoAtLeast, rdoAtMost, rdoOnlyNull, rdoOnlyNonNull };
        }

        private void UpdateEnabledInputs()
        {
            dtpMin.Enabled = rdoRange.Checked || rdoAtLeast.Checked;
            dtpMax.Enabled = rdoRange.Checked || rdoAtMost.Checked;
            chkIncludeNulls.Enabled = dtpMin.Enabled || dtpMax.Enabled;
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
