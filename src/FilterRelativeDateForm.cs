using System.Collections.Generic;
using System.Windows.Forms;

namespace TabWeaver
{
    public partial class FilterRelativeDateForm : Form
    {
        private readonly bool _embedMode;

        public FilterRelativeDateForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            _embedMode = embedded;
        }

        public Dictionary<string, object> BuildFilterResult()
        {
            return new Dictionary<string, object>();
        }
    }
}
