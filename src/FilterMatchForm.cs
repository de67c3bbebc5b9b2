using System.Collections.Generic;
using System.Windows.Forms;

namespace TabWeaver
{
    /// <summary>
    /// Dialog for a match filter: starts with, ends with and contains, with an exclude flag.
    /// The host calls BuildFilterResult itself.
    /// </summary>
    public partial class FilterMatchForm : Form
    {
        public FilterMatchForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            InitializeComponent();
            lblFieldCaption.Text = fieldCaption ?? "";

            if (state != null)
            {
                // The keys are the ones BuildFilterResult writes, so a result can be passed back in.
                if (state.TryGetValue("StartsWith", out var starts)) txtStartsWith.Text = starts?.ToString() ?? "";
                if (state.TryGetValue("EndsWith", out var ends)) txtEndsWith.Text = ends?.ToString() ?? "";
                if (state.TryGetValue("Contains", out var contains)) txtContains.Text = contains?.ToString() ?? "";
                if (state.TryGetValue("Exclude", out var exclude)) chkExclude.Checked = exclude as bool? == true;
            }
        }

        /// <summary>
        /// Blank match texts are left out of the result. Exclude is always present, as a bool.
        /// </summary>
        public Dictionary<string, object> BuildFilterResult()
        {
            var result = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(txtStartsWith.Text))
            {
                result["StartsWith"] = txtStartsWith.Text;
            }
            if (!string.IsNullOrWhiteSpace(txtEndsWith.Text))
            {
                result["EndsWith"] = txtEndsWith.Text;
            }
            if (!string.IsNullOrWhiteSpace(txtContains.Text))
            {
                result["Contains"] = txtContains.Text;
            }
            result["Exclude"] = chkExclude.Checked;
            return result;
        }
    }
}
