// Stand-in for the VSTO runtime's Excel part (Microsoft.Office.Tools.Excel and
// Microsoft.VisualStudio.Tools.Applications.Runtime), written from the add-in's calls: the factory
// behind Globals.Factory, which a host creates and hands to the add-in.
using System;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        /// <summary>Raised when the add-in adds a custom task pane, so the host can place it.</summary>
        public event Action<CustomTaskPane> CustomTaskPaneAdded;

        public RibbonFactory GetRibbonFactory()
        {
            return _ribbonFactory;
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection()
        {
            return new CustomTaskPaneCollection(this);
        }

        internal void OnCustomTaskPaneAdded(CustomTaskPane pane)
        {
            CustomTaskPaneAdded?.Invoke(pane);
        }
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in's startup class.</summary>
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }
}
