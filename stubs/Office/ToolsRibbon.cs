// Stand-in for the VSTO runtime's ribbon (Microsoft.Office.Tools.Ribbon), written from the add-in's
// calls. Ribbons, tabs, groups and buttons keep what the add-in sets on them; a host raises a
// ribbon's Load (PerformLoad) and a button's Click (PerformClick) and reads the rest to show it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.Office.Core
{
    /// <summary>Office's RibbonControlSize values.</summary>
    public enum RibbonControlSize
    {
        RibbonControlSizeLarge = 1
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public enum RibbonControlIdType
    {
        Office = 1
    }

    public sealed class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    /// <summary>Where a tab or group sits relative to Office's own (a host shows no Office groups to place it among).</summary>
    public sealed class RibbonPosition
    {
        public RibbonPosition AfterOfficeId(string officeId)
        {
            return new RibbonPosition();
        }

        public RibbonPosition BeforeOfficeId(string officeId)
        {
            return new RibbonPosition();
        }
    }

    /// <summary>Creates the ribbon's parts and keeps every ribbon built with it.</summary>
    public class RibbonFactory
    {
        private readonly List<RibbonBase> _ribbons = new List<RibbonBase>();

        public RibbonPosition RibbonPosition { get; } = new RibbonPosition();

        /// <summary>The ribbons built with this factory, in creation order.</summary>
        public IReadOnlyList<RibbonBase> Ribbons => _ribbons;

        public RibbonTab CreateRibbonTab() => new RibbonTab();

        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();

        public RibbonButton CreateRibbonButton() => new RibbonButton();

        internal void Register(RibbonBase ribbon)
        {
            _ribbons.Add(ribbon);
        }
    }

    public abstract class RibbonComponent
    {
        public string Name { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public Collection<RibbonGroup> Groups { get; } = new Collection<RibbonGroup>();
        public string Label { get; set; }
        public RibbonPosition Position { get; set; }
    }

    public class RibbonGroup : RibbonControl
    {
        public Collection<RibbonControl> Items { get; } = new Collection<RibbonControl>();
        public RibbonPosition Position { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public Core.RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }

        public event RibbonControlEventHandler Click;

        /// <summary>What Office does when the user clicks the button.</summary>
        public void PerformClick()
        {
            if (Enabled)
            {
                Click?.Invoke(this, new RibbonControlEventArgs());
            }
        }
    }

    /// <summary>A ribbon (a designer class derives from it); built with a factory that keeps it.</summary>
    public class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
            factory.Register(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        public event RibbonUIEventHandler Load;

        /// <summary>What Office does when it has loaded the ribbon's UI.</summary>
        public void PerformLoad()
        {
            Load?.Invoke(this, new RibbonUIEventArgs());
        }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    /// <summary>The add-in's ribbons (a generated ThisRibbonCollection derives from it).</summary>
    public class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        protected T GetRibbon<T>() where T : RibbonBase
        {
            foreach (var ribbon in _factory.Ribbons)
            {
                if (ribbon is T typed)
                {
                    return typed;
                }
            }

            return null;
        }
    }
}
