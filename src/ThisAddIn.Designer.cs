using Excel = Microsoft.Office.Interop.Excel;

namespace TabWeaver
{
    /// <summary>
    /// The add-in's host item: the runtime constructs it with its factory and a service provider
    /// that hands in the Excel application, then calls Initialize and FinishInitialization.
    /// </summary>
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        internal Excel.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Excel.ApplicationFactory factory, System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            Globals.Factory = factory;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Excel.Application>(typeof(Excel.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection();
        }

        public override void FinishInitialization()
        {
            this.InternalStartup();
            base.FinishInitialization();
        }

        public override void OnShutdown()
        {
            base.OnShutdown();
            if (this.CustomTaskPanes != null)
            {
                this.CustomTaskPanes.Dispose();
            }
        }
    }
}
