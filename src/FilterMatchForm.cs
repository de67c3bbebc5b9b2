using System.Collections.Generic;
using System.Windows.Forms;

namespace TabWeaver
{
    public partial class FilterMatchForm : Form
    {
        private readonly bool _embedMode;

        public FilterMatchForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            _embedMode = embedded;
        }

        public Dictionary<string, object> BuildFilterResult()
        {
            return new Dictionary<string, object>();
        }
    }
}
