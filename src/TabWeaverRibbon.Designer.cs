using Microsoft.Office.Tools.Ribbon;

namespace TabWeaver
{
    partial class TabWeaverRibbon : RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public TabWeaverRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabWeaverRibbon));

            this.TabWeaverTab = this.Factory.CreateRibbonTab();
            this.grpGetDataTableau = this.Factory.CreateRibbonGroup();
            this.grpTabWeaver = this.Factory.CreateRibbonGroup();
            this.btnNewQuerySingle = this.Factory.CreateRibbonButton();
            this.btnNewQueryList = this.Factory.CreateRibbonButton();
            this.btnNewQueryTable = this.Factory.CreateRibbonButton();
            this.btnRefreshAll = this.Factory.CreateRibbonButton();
            this.btnManageQueries = this.Factory.CreateRibbonButton();
            this.btnSetCreds = this.Factory.CreateRibbonButton();
            this.btnAbout = this.Factory.CreateRibbonButton();

            this.TabWeaverTab.SuspendLayout();
            this.grpGetDataTableau.SuspendLayout();
            this.grpTabWeaver.SuspendLayout();
            this.SuspendLayout();

            // 
            // TabWeaverTab
            // 
            this.TabWeaverTab.ControlId.ControlIdType = Microsoft.Office.Tools.Ribbon.RibbonControlIdType.Office;
            this.TabWeaverTab.ControlId.OfficeId = "TabData";
            this.TabWeaverTab.Groups.Add(this.grpGetDataTableau);
            this.TabWeaverTab.Groups.Add(this.grpTabWeaver);
            this.TabWeaverTab.Label = "TabData";
            this.TabWeaverTab.Name = "TabWeaverTab";
            this.TabWeaverTab.Position = this.Factory.RibbonPosition.AfterOfficeId("GroupQueries");
            // 
            // grpGetDataTableau
            // 
            this.grpGetDataTableau.Items.Add(this.btnNewQuerySingle);
            this.grpGetDataTableau.Items.Add(this.btnNewQueryList);
            this.grpGetDataTableau.Items.Add(this.btnNewQueryTable);
            this.grpGetDataTableau.Label = "Get Data from Tableau";
            this.grpGetDataTableau.Name = "grpGetDataTableau";
            this.grpGetDataTableau.Position = this.Factory.RibbonPosition.BeforeOfficeId("GroupQueries");
            // 
            // grpTabWeaver
            // 
            this.grpTabWeaver.Items.Add(this.btnRefreshAll);
            this.grpTabWeaver.Items.Add(this.btnManageQueries);
            this.grpTabWeaver.Items.Add(this.btnSetCreds);
            this.grpTabWeaver.Items.Add(this.btnAbout);
            this.grpTabWeaver.Label = "TabWeaver";
            this.grpTabWeaver.Name = "grpTabWeaver";
            // 
            // btnNewQuerySingle
            // 
            this.btnNewQuerySingle.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnNewQuerySingle.Image = ((System.Drawing.Image)(resources.GetObject("btnNewQuerySingle.Image")));
            this.btnNewQuerySingle.Label = "Single Value";
            this.btnNewQuerySingle.Name = "btnNewQuerySingle";
            this.btnNewQuerySingle.ShowImage = true;
            this.btnNewQuerySingle.SuperTip = "Get a new single value from Tableau ";
            this.btnNewQuerySingle.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnNewQuerySingle_Click);
            //
            // btnNewQueryList
            //
            this.btnNewQueryList.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnNewQueryList.Image = ((System.Drawing.Image)(resources.GetObject("btnNewQueryList.Image")));
            this.btnNewQueryList.Label = "List";
            this.btnNewQueryList.Name = "btnNewQueryList";
            this.btnNewQueryList.ShowImage = true;
            this.btnNewQueryList.SuperTip = "Get a new list of data from Tableau (1 column, 1+ rows)";
            this.btnNewQueryList.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnNewQueryList_Click);
            // 
            // btnNewQueryTable
            // 
            this.btnNewQueryTable.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnNewQueryTable.Image = ((System.Drawing.Image)(resources.GetObject("btnNewQueryTable.Image")));
            this.btnNewQueryTable.Label = "Table";
            this.btnNewQueryTable.Name = "btnNewQueryTable";
            this.btnNewQueryTable.ShowImage = true;
            this.btnNewQueryTable.SuperTip = "Get a new table of data from Tableau (1+ columns, 1+ rows)";
            this.btnNewQueryTable.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnNewQueryTable_Click);
            // 
            // btnRefreshAll
            // 
            this.btnRefreshAll.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRefreshAll.Image = ((System.Drawing.Image)(resources.GetObject("btnRefreshAll.Image")));
            this.btnRefreshAll.Label = "Refresh All";
            this.btnRefreshAll.Name = "btnRefreshAll";
            this.btnRefreshAll.ShowImage = true;
            this.btnRefreshAll.SuperTip = "Refresh all of your data from Tableau";
            this.btnRefreshAll.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnRefreshAll_Click);
            // 
            // btnManageQueries
            // 
            this.btnManageQueries.Image = ((System.Drawing.Image)(resources.GetObject("btnManageQueries.Image")));
            this.btnManageQueries.Label = "Manage";
            this.btnManageQueries.Name = "btnManageQueries";
            this.btnManageQueries.ShowImage = true;
            this.btnManageQueries.SuperTip = "View & modify your connections to Tableau";
            this.btnManageQueries.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnManageQueries_Click);
            // 
            // btnSetCreds
            // 
            this.btnSetCreds.Image = ((System.Drawing.Image)(resources.GetObject("btnSetCreds.Image")));
            this.btnSetCreds.Label = "Credentials";
            this.btnSetCreds.Name = "btnSetCreds";
            this.btnSetCreds.ShowImage = true;
            this.btnSetCreds.SuperTip = "Enter or modify your connection method & information";
            this.btnSetCreds.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSetCreds_Click);
            // 
            // btnAbout
            // 
            this.btnAbout.Image = ((System.Drawing.Image)(resources.GetObject("btnAbout.Image")));
            this.btnAbout.Label = "About";
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.ShowImage = true;
            this.btnAbout.SuperTip = "Manage your license & get support";
            this.btnAbout.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAbout_Click);
            // 
            // TabWeaverRibbon
            // 
            this.Name = "TabWeaverRibbon";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.TabWeaverTab);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.TabWeaverRibbon_Load);
            this.TabWeaverTab.ResumeLayout(false);
            this.TabWeaverTab.PerformLayout();
            this.grpGetDataTableau.ResumeLayout(false);
            this.grpGetDataTableau.PerformLayout();
            this.grpTabWeaver.ResumeLayout(false);
            this.grpTabWeaver.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab TabWeaverTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpGetDataTableau;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpTabWeaver;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnNewQuerySingle;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnNewQueryList;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnNewQueryTable;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRefreshAll;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnManageQueries;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSetCreds;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAbout;
    }
}
