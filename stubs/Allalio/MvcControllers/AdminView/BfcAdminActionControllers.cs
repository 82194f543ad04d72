// Stand-in for the maker's framework: action controllers of the admin window (save/reset of the right pane, configuration mode,
// add/remove actions of the object-model nodes, validation results).
using System;
using System.Windows.Forms;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;
using Allalio.Bf.Client.AdminView.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.AdminView.Controllers.DetailView
{
    /// <summary>Stores the data of a detail view shown on the right of the admin window.</summary>
    public interface IBfcAdminDetailViewStoreService
    {
        /// <summary>False stops saving.</summary>
        bool Saving();
        void Save();
        /// <summary>False when the data has errors.</summary>
        bool Validate();
        void Cancel();
        bool Modified { get; set; }
    }
}

namespace Allalio.Bf.Client.AdminView.Controllers
{
    /// <summary>Save and reset of the detail view shown on the right of the admin window.</summary>
    public interface IBfcAdminDetailViewActionsController
    {
        bool Modified { get; }
        /// <summary>Asks whether to save unsaved changes; false when the user cancels.</summary>
        bool CheckForUnsavedData();
        void Reset();
    }
}

namespace Allalio.Bf.Client.AdminView.Controllers.Actions
{
    using Allalio.Bf.Client.AdminView.Controllers;

    /// <summary>Save and Reset of a detail view shown on the right of the admin window; the view's store service does the work.</summary>
    [MvcController]
    public class BfcAdminDetailViewActionsController : MvcBaseController, IBfcAdminDetailViewActionsController
    {
        [Inject, Optional]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject, MvcAction("Admin view", "Save", Keys.Control | Keys.S)]
        public MvcSimpleAction ActionSave { get; set; }

        [Inject, MvcAction("Admin view", "Reset")]
        public MvcSimpleAction ActionReset { get; set; }

        IBfcAdminDetailViewStoreService Store
        {
            get { return View == null ? null : View.FindService<IBfcAdminDetailViewStoreService>(); }
        }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionSave, (s, e) => Save(), (s, e) => UpdateActionEnable(s, Modified));
            SetupSimpleAction(ActionReset, (s, e) => Reset(), (s, e) => UpdateActionEnable(s, Modified));
        }

        public bool Modified
        {
            get { return Store != null && Store.Modified; }
        }

        /// <summary>Validates and saves; false when nothing was saved (a refused check or a failed save is shown).</summary>
        public bool Save()
        {
            var store = Store;
            try
            {
                if (store == null || !store.Saving() || !store.Validate())
                    return false;
                store.Save();
            }
            catch (Exception ex)
            {
                if (MessagingService == null)
                    throw;
                MessagingService.ShowError(ex);
                return false;
            }
            store.Modified = false;
            if (ViewUpdatingStrategy != null)
                ViewUpdatingStrategy.Update(View);
            return true;
        }

        public void Reset()
        {
            var store = Store;
            if (store == null)
                return;
            store.Cancel();
            store.Modified = false;
            if (ViewUpdatingStrategy != null)
                ViewUpdatingStrategy.Update(View);
        }

        public bool CheckForUnsavedData()
        {
            if (!Modified)
                return true;
            var answer = MessagingService == null ? 1 : MessagingService.ShowMessage(GetString("SaveChangesQuery"), 0, 2, GetString("Yes"), GetString("No"), GetString("Cancel"));
            if (answer == 2)
                return false;
            if (answer == 0)
                return Save();
            return true;
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsDetailView() && !(view.ViewInfo is Allalio.Bf.Configuration.Views.AdminView.ICfgAdminView);
            }
        }
    }

    /// <summary>Switches the admin window between the application-server and the local configuration mode.</summary>
    [MvcController]
    public class BfcAdminViewEditDatabaseConfigurationModeActionController : MvcBaseController
    {
        [Inject, MvcAction("Admin view", "ConfigurationMode")]
        public MvcSimpleAction ActionConfigurationMode { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionConfigurationMode, (s, e) =>
            {
                var on = !ActionConfigurationMode.Checked;
                UpdateActionCheck(ActionConfigurationMode, on);
            });
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo is Allalio.Bf.Configuration.Views.AdminView.ICfgAdminView;
            }
        }
    }

    /// <summary>Add and Remove of one kind of object-model node in the admin tree; enabled while the object model is loaded.</summary>
    public abstract class BfcAdminViewBaseNodeActionsController : MvcBaseController
    {
        [Inject, Optional]
        public IBfcObjectDataEditDatabaseConfiguration ObjectDataEditDatabaseConfiguration { get; set; }

        [Inject, MvcAction("Admin view", "Add")]
        public MvcSimpleAction ActionAdd { get; set; }

        [Inject, MvcAction("Admin view", "Remove", Keys.Delete)]
        public MvcSimpleAction ActionRemove { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionAdd, null, DoUpdate);
            SetupSimpleAction(ActionRemove, null, DoUpdate);
        }

        protected virtual void DoUpdate(object sender, EventArgs e)
        {
            // shown on the tree's nodes of its kind (entities, enums, workflows, ...), which this stand-in's tree does not hold
            UpdateActionVisible(sender, false);
            UpdateActionEnable(sender, ObjectDataEditDatabaseConfiguration != null && ObjectDataEditDatabaseConfiguration.IsInitialized);
        }

        protected class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo is Allalio.Bf.Configuration.Views.AdminView.ICfgAdminView;
            }
        }
    }

    [MvcController]
    public class BfcAdminViewActionsOfDashboardsController : BfcAdminViewBaseNodeActionsController
    {
        [Inject, MvcAction("Admin view", "Edit")]
        public MvcSimpleAction ActionEdit { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionEdit, null, DoUpdate);
        }
    }

    [MvcController] public class BfcAdminViewActionsOfEntityController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfEntityPropertyController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfEntityTableController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfEnumController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfEnumValueController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfRegistryFieldController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfRegistryPostingController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfStorageRegistryController : BfcAdminViewBaseNodeActionsController { }
}

namespace Allalio.Bf.Client.AdminView.Controllers.EntityWorkflow
{
    using Allalio.Bf.Client.AdminView.Controllers.Actions;

    [MvcController] public class BfcAdminViewActionsOfWorkflowController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfWorkflowStateController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfWorkflowReasonController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfWorkflowTransitionController : BfcAdminViewBaseNodeActionsController { }
    [MvcController] public class BfcAdminViewActionsOfWorkflowActionController : BfcAdminViewBaseNodeActionsController { }
}

namespace Allalio.Bf.Client.AdminView.Controllers.ValidationResultsView
{
    /// <summary>What the validation results view shows: a validation result or the server's validation items.</summary>
    public interface IBfcValidationResultsViewInputParameters
    {
        object ValidationResult { get; set; }
    }

    /// <summary>Finds in the admin tree the node a validation result points to.</summary>
    [MvcController]
    public class BfcValidationResultsViewActionController : MvcBaseController, IBfcValidationResultsViewInputParameters
    {
        [Inject, Optional]
        public IBfcAdminRightViewSwitcher RightViewSwitcher { get; set; }

        [Inject, MvcAction("Validation", "FindNode")]
        public MvcSimpleAction ActionFindNode { get; set; }

        public object ValidationResult { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionFindNode, (s, e) =>
            {
                if (RightViewSwitcher != null)
                    RightViewSwitcher.DoSwitchRightViewForFocusedItem();
            }, (s, e) => UpdateActionEnable(s, ValidationResult != null));
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<Allalio.Bf.Configuration.ValidationResultsView.IBfcValidationResultsView>();
            }
        }
    }
}
