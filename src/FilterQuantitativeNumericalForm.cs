using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace TabWeaver
{
    /// <summary>
    /// Dialog for a quantitative filter on numbers: a range, at least, at most, only null or only
    /// non-null, with an optional aggregation. The host calls CollectFilterResult itself.
    /// </summary>
    public partial class FilterQuantitativeNumericalForm : Form
    {
        /// <summary>
        /// The first aggregation choice: the filter applies to the field's own values.
        /// </summary>
        private const string NoAggregation = "(None)";

        /// <summary>Populated when CollectFilterResult succeeds; null until then.</summary>
        public Dictionary<string, object> FilterResult { get; private set; }

        public FilterQuantitativeNumericalForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            InitializeComponent();
            lblFieldCaption.Text = fieldCaption ?? "";
            FilterResult = null;

            // Each option carries the QFilterType value it stands for. "Only Null" and
            // "Only Non-Null" are the values the summaries name.
            rdoRange.Tag = "Range";
            rdoAtLeast.Tag = "At Least";
            rdoAtMost.Tag = "At Most";
            rdoOnlyNull.Tag = "Only Null";
            rdoOnlyNonNull.Tag = "Only Non-Null";

            cmbQNAggregation.SelectedItem = NoAggregation;
            state = state ?? new Dictionary<string, object>();

            if (state.TryGetValue("QNAggregation", out var agg) && cmbQNAggregation.Items.Contains(agg?.ToString() ?? ""))
            {
                cmbQNAggregation.SelectedItem = agg.ToString();
            }
            // Bounds are stored as invariant text and shown in the current culture. Text that is
            // not a number is left out.
            if (state.TryGetValue("Min", out var min) && TryReadStoredNumber(min, out double minValue))
            {
                txtMin.Text = minValue.ToString(CultureInfo.CurrentCulture);
            }
            if (state.TryGetValue("Max", out var max) && TryReadStoredNumber(max, out double maxValue))
            {
                txtMax.Text = maxValue.ToString(CultureInfo.CurrentCulture);
            }
            if (state.TryGetValue("IncludeNulls", out var includeNulls))
            {
                chkIncludeNulls.Checked = includeNulls as bool? == true;
            }

            // Without a stored type, the bounds that are present choose it.
            var option = TypeOptions().FirstOrDefault(r => state.TryGetValue("QFilterType", out var type) && (string)r.Tag == type?.ToString());
            if (option == null)
            {
                option = txtMin.Text.Length > 0 && txtMax.Text.Length == 0 ? rdoAtLeast
                    : txtMin.Text.Length == 0 && txtMax.Text.Length > 0 ? rdoAtMost
                    : rdoRange;
            }
            option.Checked = true;

            foreach (var typeOption in TypeOptions())
            {
                typeOption.CheckedChanged += (s, e) => UpdateEnabledInputs();
            }
            UpdateEnabledInputs();
        }

        /// <summary>
        /// Captures the inputs into FilterResult. Returns false, and says why in the form, when a
        /// bound the type needs is empty or not a number, or when Min is above Max.
        /// </summary>
        public bool CollectFilterResult()
        {
            lblError.Text = "";
            var type = (string)TypeOptions().First(r => r.Checked).Tag;
            bool usesMin = type == "Range" || type == "At Least";
            bool usesMax = type == "Range" || type == "At Most";

            double min = 0, max = 0;
            if (usesMin && !TryReadInput(txtMin.Text, "minimum", out min))
            {
                return false;
            }
            if (usesMax && !TryReadInput(txtMax.Text, "maximum", out max))
            {
                return false;
            }
            if (usesMin && usesMax && min > max)
            {
                lblError.Text = "The minimum value is greater than the maximum value.";
                return false;
            }

            var result = new Dictionary<string, object> { { "QFilterType", type } };
            if (cmbQNAggregation.SelectedItem != null && cmbQNAggregation.SelectedItem.ToString() != NoAggregation)
            {
                result["QNAggregation"] = cmbQNAggregation.SelectedItem.ToString();
            }
            if (usesMin)
            {
                result["Min"] = min;
            }
            if (usesMax)
            {
                result["Max"] = max;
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
            txtMin.Enabled = rdoRange.Checked || rdoAtLeast.Checked;
            txtMax.Enabled = rdoRange.Checked || rdoAtMost.Checked;
            chkIncludeNulls.Enabled = txtMin.Enabled || txtMax.Enabled;
        }

        /// <summary>
        /// Typed bounds are read in the current culture.
        /// </summary>
        private bool TryReadInput(string text, string boundName, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                lblError.Text = $"Enter a {boundName} value.";
                return false;
            }
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
            {
                lblError.Text = $"The {boundName} value is not a number.";
                return false;
            }
            return true;
        }

        private static bool TryReadStoredNumber(object stored, out double value)
        {
            return double.TryParse(Convert.ToString(stored, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }
    }
}
