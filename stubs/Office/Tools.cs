// Stand-in for the VSTO runtime (Microsoft.Office.Tools), written from the add-in's calls: the
// add-in base class that a host starts and shuts down, and custom task panes. A host hands the
// Excel application in through the IServiceProvider given to the add-in's constructor, as the
// VSTO runtime does, and shows the panes that the add-in adds (ApplicationFactory.CustomTaskPaneAdded).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>A pane beside the workbook holding one user control.</summary>
    public sealed class CustomTaskPane : IDisposable
    {
        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
            Width = control.Width;
        }

        public UserControl Control { get; }
        public string Title { get; }
        public int Width { get; set; }
        public bool Visible { get; set; }

        public void Dispose()
        {
            Control.Dispose();
        }
    }

    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();
        private readonly Excel.ApplicationFactory _factory;

        internal CustomTaskPaneCollection(Excel.ApplicationFactory factory)
        {
            _factory = factory;
        }

        public CustomTaskPane Add(UserControl control, string title)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            var pane = new CustomTaskPane(control, title);
            _panes.Add(pane);
            _factory.OnCustomTaskPaneAdded(pane);
            return pane;
        }

        public void Dispose()
        {
            foreach (var pane in _panes)
            {
                pane.Dispose();
            }

            _panes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The base of an add-in's ThisAddIn. The host calls, in order: Initialize, LoadRibbons,
    /// FinishInitialization (raises Startup); at the end OnShutdown (raises Shutdown).
    /// </summary>
    public abstract class AddInBase
    {
        private readonly IServiceProvider _serviceProvider;

        protected AddInBase(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public virtual void Initialize()
        {
        }

        public virtual void FinishInitialization()
        {
            OnStartup();
        }

        public virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Creates the add-in's ribbons and raises each one's Load, as Office does when it shows them.</summary>
        public IReadOnlyList<RibbonBase> LoadRibbons()
        {
            var ribbons = CreateRibbonObjects();
            foreach (var ribbon in ribbons)
            {
                ribbon.PerformLoad();
            }

            return ribbons;
        }

        protected void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The host object (e.g. the Excel application) the host registered for the type.</summary>
        protected T GetHostItem<T>(Type type, string cookie)
        {
            var item = _serviceProvider?.GetService(type);
            if (item == null)
            {
                throw new InvalidOperationException("The host provides no " + type.FullName + " for '" + cookie + "'.");
            }

            return (T)item;
        }

        /// <summary>By default one instance of every public ribbon class in the add-in's assembly.</summary>
        protected virtual RibbonBase[] CreateRibbonObjects()
        {
            return GetType().Assembly.GetTypes()
                .Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (RibbonBase)Activator.CreateInstance(t))
                .ToArray();
        }
    }
}
