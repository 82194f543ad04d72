// Stand-in for the maker's framework: small shared controller-side types (states, kinds, event arguments, service interfaces).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;

namespace Allalio.Bf.Client.Mvc.Controllers
{
    /// <summary>Life cycle of a view, in order.</summary>
    public enum MvcViewState
    {
        NotInitialized,
        Creating,
        Empty,
        ReadyForUse,
        Edit,
        ViewControlUsedForOtherView,
        ViewControlClosing,
        Closed,
    }

    public enum MvcEditActionKind
    {
        AddNew,
        Edit,
        EditCurrent,
        EditFocused,
    }

    /// <summary>Event keys published when permissions change.</summary>
    public static class BfcPermissionUpdateEventKind
    {
        public const string Changed = "BfcPermissionUpdateEventKind.Changed";
        public const string PermissionsChanged = "BfcPermissionUpdateEventKind.PermissionsChanged";
        public const string PermissionsUpdated = "BfcPermissionUpdateEventKind.PermissionsUpdated";
        public const string AppPermissionsUpdated = "BfcPermissionUpdateEventKind.AppPermissionsUpdated";
        public const string ClearCacheOnly = "BfcPermissionUpdateEventKind.ClearCacheOnly";
    }

    public interface IBfcEntityViewPermissionController
    {
        bool AllowCreate { get; }
        bool AllowEdit { get; }
        bool AllowDelete { get; }
        void InitPermissionsFlags();
    }

    public interface IMvcPermissionsProvider
    {
        bool IsAllowShowView(ICfgView view);
    }

    /// <summary>The add/edit actions of a table view.</summary>
    public interface IMvcViewEditActionsController
    {
        MvcChoiceAction ActionAdd { get; }
        MvcSimpleAction ActionEdit { get; }
        /// <summary>Fills the items of the add action again.</summary>
        void FillAddActionItems();
    }

    /// <summary>Which row a table view focuses and selects after its next refresh.</summary>
    public interface IMvcViewNextFocusAndSelectValueProvider
    {
        object NextFocusId { get; set; }
        void SelectionClear();
        void SelectionAddValue(object value);
        void FocuseTo(object id);
    }

    public class BfcDeletingEntityEventArgs : EventArgs
    {
        public BfcDeletingEntityEventArgs(IEnumerable<Guid> selectedIds)
        {
            SelectedIds = (selectedIds ?? new Guid[0]).ToArray();
        }

        public Guid[] SelectedIds { get; private set; }
        public bool Handled { get; set; }
    }

    public class BfcGetDeleteCommandsEventArgs : EventArgs
    {
        public BfcGetDeleteCommandsEventArgs(IEnumerable<Guid> selectedIds)
        {
            SelectedIds = (selectedIds ?? new Guid[0]).ToArray();
            Commands = new List<IDtlCommand>();
        }

        public Guid[] SelectedIds { get; private set; }
        public List<IDtlCommand> Commands { get; private set; }
        public bool Handled { get; set; }
    }

    public class MvcAddActionInitialValuesCustomizationEventArgs : EventArgs
    {
        public MvcAddActionInitialValuesCustomizationEventArgs(object actionKind, ICfgView detailViewInfo, bool isNew, Dictionary<object, object> initialFieldValues)
        {
            ActionKind = actionKind;
            DetailViewInfo = detailViewInfo;
            IsNew = isNew;
            InitialFieldValues = initialFieldValues ?? new Dictionary<object, object>();
        }

        public object ActionKind { get; private set; }
        public ICfgView DetailViewInfo { get; private set; }
        public bool IsNew { get; private set; }
        public Dictionary<object, object> InitialFieldValues { get; private set; }
    }

    public class MvcCustomDeleteMessageEventArgs : EventArgs
    {
        public MvcCustomDeleteMessageEventArgs(object[] selectedObjects, string text)
        {
            SelectedObjects = selectedObjects ?? new object[0];
            Text = text;
        }

        public object[] SelectedObjects { get; private set; }
        public string Text { get; set; }
        public bool Handled { get; set; }
    }

    public class MvcHyperLinkClickEventArgs : EventArgs
    {
        public MvcHyperLinkClickEventArgs(object dataObject, string itemName, string url)
        {
            DataObject = dataObject;
            ItemName = itemName;
            Url = url;
        }

        public object DataObject { get; private set; }
        public string ItemName { get; private set; }
        public string Url { get; private set; }
        public bool Handle { get; set; }
    }

    /// <summary>Opens hyperlink cells.</summary>
    public class MvcHyperLinkColumnsController
    {
        /// <summary>Opens a link (url, mail address or file) with the program the system associates with it.</summary>
        public static void StartProcess(string link)
        {
            if (string.IsNullOrEmpty(link))
                return;
            try
            {
                Process.Start(link);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, link, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>File path editor helper.</summary>
    public class MvcRepositoryItemFilePathEdit
    {
        /// <summary>Shows an open-file dialog starting at path until accept takes the chosen file. False when cancelled.</summary>
        public static bool ShowOpenFileDialog(string path, IWin32Window owner, Func<string, bool> accept, string filter = null, int filterIndex = 0, bool showFileName = false)
        {
            using (var dlg = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(filter))
                {
                    dlg.Filter = filter;
                    dlg.FilterIndex = filterIndex;
                }
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        dlg.InitialDirectory = System.IO.Path.GetDirectoryName(path);
                        if (showFileName)
                            dlg.FileName = System.IO.Path.GetFileName(path);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                while (dlg.ShowDialog(owner) == DialogResult.OK)
                {
                    // as the Windows dialog does, the chosen file's folder becomes the current one
                    Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(dlg.FileName);
                    if (accept == null || accept(dlg.FileName))
                        return true;
                }
                return false;
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers
{
    using Allalio.Bf.Client.Mvc.Host;
    using Allalio.Bf.Client.Mvc.Views;

    /// <summary>
    /// Create/edit/delete permissions of a view: everything is allowed until the view's controllers restrict it when
    /// SetupEntityViewPermissionFlags is published (InitPermissionsFlags asks them again).
    /// </summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class BfcEntityViewPermissionController : MvcBaseController, IBfcEntityViewPermissionController
    {
        public bool AllowCreate { get; private set; }
        public bool AllowEdit { get; private set; }
        public bool AllowDelete { get; private set; }
        public bool AllowView { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            InitPermissionsFlags();
            MvcControllerEvents.Subscribe<EventArgs>(this, BfcPermissionUpdateEventKind.PermissionsChanged, (s, e) => InitPermissionsFlags());
        }

        public void InitPermissionsFlags()
        {
            var ea = new BfcSetupEntityViewPermissionFlagsEventArgs { AllowCreate = true, AllowEdit = true, AllowDelete = true, AllowView = true };
            var view = View as MvcBaseView;
            if (view != null)
                view.Publish(MvcEventKeys.SetupEntityViewPermissionFlags, ea);
            AllowCreate = ea.AllowCreate;
            AllowEdit = ea.AllowEdit;
            AllowDelete = ea.AllowDelete;
            AllowView = ea.AllowView;
        }
    }
}
