// Stand-in for the maker's framework: the admin window's model (tree rows, node kinds, event keys, right-pane switching).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Allalio.Bf.Client.AdminView.Controllers.DetailView.DataObjects;
using Allalio.Bf.Configuration.LoggerView;

namespace Allalio.Bf.Client.AdminView.Controllers.AdminView
{
    /// <summary>Event keys of the admin window.</summary>
    public static class BfcAdminEventKeys
    {
        /// <summary>Published to collect the rows of the admin tree (BfcAdminViewRefreshDataEventArgs).</summary>
        public const string RefreshData = "BfcAdminEventKeys.RefreshData";
        /// <summary>Published before the edited configurations are saved.</summary>
        public const string SavingConfigurationChanges = "BfcAdminEventKeys.SavingConfigurationChanges";
    }

    /// <summary>Node kinds the framework itself puts in the admin tree.</summary>
    public enum BfcAdminViewNodesKind
    {
        DatabaseOptions,
        ObjectProperties,
        ViewEditing,
    }

    /// <summary>A row of the admin tree: its id, its parent's id, its text, its kind and the view shown on the right for it.</summary>
    public class BfcAdminViewDataRow : IBfcAdminViewDataRow
    {
        public BfcAdminViewDataRow(object id, object parentId, string caption, object nodeKind, BfRightViewInfo rightViewInfo, bool expanded = true)
        {
            Id = id;
            ParentId = parentId;
            Caption = caption;
            NodeKind = nodeKind;
            RightViewInfo = rightViewInfo;
            Expanded = expanded;
        }

        public object Id { get; private set; }
        public object ParentId { get; private set; }
        public string Caption { get; private set; }
        [Browsable(false)]
        public object NodeKind { get; private set; }
        [Browsable(false)]
        public BfRightViewInfo RightViewInfo { get; private set; }
        [Browsable(false)]
        public bool Expanded { get; set; }

        public override string ToString()
        {
            return Caption;
        }
    }

    /// <summary>
    /// Arguments of BfcAdminEventKeys.RefreshData: subscribers add rows to DataSource; ParentId is the node rows added
    /// later in the same refresh hang under when they give none.
    /// </summary>
    public class BfcAdminViewRefreshDataEventArgs : EventArgs
    {
        public BfcAdminViewRefreshDataEventArgs()
        {
            DataSource = new List<BfcAdminViewDataRow>();
        }

        public List<BfcAdminViewDataRow> DataSource { get; private set; }
        public object ParentId { get; set; }
    }

    /// <summary>Shows on the right of the admin window the view of the focused tree node.</summary>
    public interface IBfcAdminRightViewSwitcher
    {
        /// <summary>The view shown on the right (null when none).</summary>
        Allalio.Bf.Client.Mvc.IMvcBaseView RightView { get; }
        /// <summary>Node kind of the focused node.</summary>
        object Kind { get; }
        /// <summary>While true, focus changes of the tree do not switch the right view.</summary>
        bool ManualFocusChanged { get; set; }
        /// <summary>The view (by name) shown for nodes of kind nodeKind whose row has no view info.</summary>
        void RegisterRightView(object nodeKind, string viewName);
        void DoSwitchRightViewForFocusedItem();
    }

    /// <summary>A configuration that belongs to one database of the server.</summary>
    public interface IBfcBaseDatabaseConfiguration
    {
        /// <summary>Setting it loads the configuration of that database (Guid.Empty unloads).</summary>
        Guid CurrentDatabaseId { get; set; }
        bool IsInitialized { get; }
        void Unload();
    }
}

namespace Allalio.Bf.Client.AdminView.Controllers.DetailView.DataObjects
{
    /// <summary>A row of the admin tree (the data object of the admin window's main view).</summary>
    public interface IBfcAdminViewDataRow
    {
    }
}
