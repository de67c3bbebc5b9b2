using System.Collections.Generic;
using System.Windows.Forms;

namespace TabWeaver
{
    public partial class FilterQuantitativeNumericalForm : Form
    {
        private readonly bool _embedMode;

        public Dictionary<string, object> FilterResult { get; private set; }

        public FilterQuantitativeNumericalForm(string fieldCaption, Dictionary<string, object> state, bool embedded)
        {
            _embedMode = embedded;
        }

        public bool CollectFilterResult()
        {
            FilterResult = new Dictionary<string, object>();
            return true;
        }
    }
}
