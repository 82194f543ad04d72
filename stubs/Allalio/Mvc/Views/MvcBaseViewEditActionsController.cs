// Stand-in for the maker's framework: base of the add / edit / delete actions of table views. Add and edit open
// the view's detail view in a dialog (edit, also by a double-click or Enter on a row, shows the focused row to view
// first); delete asks, then removes the selected rows through DoDeleteRecords.
using System;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration.Views.DetailView;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Views.TreeView
{
    public abstract class MvcBaseViewEditActionsController : MvcBaseController, Allalio.Bf.Client.Mvc.Controllers.IMvcViewEditActionsController
    {
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [MvcAction("Edit", "Add"), Inject]
        public MvcChoiceAction ActionAdd { get; set; }

        [MvcAction("Edit", "Add Sub Item"), Inject]
        public MvcSimpleAction ActionAddSubItem { get; set; }

        [MvcAction("Edit", "Edit", Keys.F4), Inject]
        public MvcSimpleAction ActionEdit { get; set; }

        [MvcAction("Edit", "Delete", Keys.Delete), Inject]
        public MvcSimpleAction ActionDelete { get; set; }

        private IMvcTableView Table { get { return View as IMvcTableView; } }

        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionAdd, (o, e) => DoAdd(e.Item), (o, e) => UpdateAction(o, MvcEventKeys.ActionEdit_CanEdit, true));
            SetupSimpleAction(ActionAddSubItem, (o, e) => DoAddOrEdit(MvcEditActionKind.AddNew, null, true), (o, e) => UpdateAction(o, MvcEventKeys.ActionEdit_CanAddSubItem, Table != null && Table.HasFocusedValue()));
            SetupSimpleAction(ActionEdit, (o, e) => DoAddOrEdit(MvcEditActionKind.Edit), (o, e) => UpdateAction(o, MvcEventKeys.ActionEdit_CanEdit, Table != null && Table.HasFocusedValue()));
            SetupSimpleAction(ActionDelete, (o, e) => DoDelete(), (o, e) => UpdateAction(o, MvcEventKeys.CanDelete, Table != null && Table.HasSelectedValues()));
            ActionAdd.ButtonMode = true;
            MvcControllerEvents.Subscribe<MouseEventArgs>(this, MvcEventKeys.MouseDoubleClick, (o, e) => ActionEdit.DoExecute(Allalio.Components.UsageMonitor.AllalioActionExecuteSource.MouseDoubleClick));
            MvcControllerEvents.Subscribe<KeyEventArgs>(this, MvcEventKeys.ProcessKey, (o, e) =>
            {
                if (e.KeyCode != Keys.Return || e.Modifiers != Keys.None) return;
                e.Handled = true;
                ActionEdit.DoExecute(Allalio.Components.UsageMonitor.AllalioActionExecuteSource.ShortKey);
            });
        }

        private void UpdateAction(object action, MvcEventKeys key, bool possible)
        {
            var args = new MvcCanActionEventArgs();
            if (possible) Publish(key, args);
            UpdateActionEnable(action, possible && (args.CanAction ?? true));
        }

        private void Publish(object key, object args)
        {
            var view = View as MvcBaseView;
            if (view != null) view.Publish(key, args);
        }

        /// <summary>Asks the controllers to fill the items of the Add action again.</summary>
        public void FillAddActionItems()
        {
            ActionAdd.Clear();
            Publish(MvcEventKeys.ActionAddItemsFilling, new MvcActionUpdateEventArgs(ActionAdd));
        }

        /// <summary>Called for the detail view before it is shown.</summary>
        protected virtual void InitializeDetailView(IMvcBaseView detailView)
        {
            Publish(MvcEventKeys.ViewActionsControllerActionAddEditInitializeView, new MvcAddEditActionInitializeViewEventArgs(detailView));
        }

        protected virtual string GetMessageForDelteAction(object[] dataObjects)
        {
            return GetString("DoYouWantToDeleteSelectedObjects", dataObjects.Length);
        }

        /// <summary>Deletes the rows with the given keys.</summary>
        protected virtual void DoDeleteRecords(object[] selectedIds) { }

        /// <summary>The detail view an add / edit opens: the one a controller names (asked by the list's key, then by the
        /// subscription list's), else the view's edit detail view.</summary>
        protected virtual ICfgDetailView GetDefaultDetailViewInfo(object actionKind, object focusedDataObject, object[] selectedDataObjects)
        {
            var args = new MvcGetDetailViewInfoEventArgs(actionKind, focusedDataObject, selectedDataObjects);
            Publish(MvcEventKeys.GetDetailViewInfo, args);
            if (!args.Handled && args.DetailViewInfo == null)
            {
                args = new MvcGetDetailViewInfoEventArgs(MvcEditActionKind.Edit.Equals(actionKind) ? MvcEditActionKind.EditFocused : actionKind, focusedDataObject, selectedDataObjects);
                Publish(MvcEventKeys.BfcSubscriptionListViewActionsController_GetDetailViewInfo, args);
            }
            if (args.Handled || args.DetailViewInfo != null) return args.DetailViewInfo as ICfgDetailView;
            return View.ViewInfo.HasEditDetailViews() ? View.ViewInfo.EditDetailViews().DetailView : null;
        }

        /// <summary>A chosen item of Add is offered to the controllers first (DoAdd); else it opens the detail view its value names.</summary>
        private void DoAdd(MvcChoiceActionItem item)
        {
            if (item != null)
            {
                var args = new MvcChoiceActionHandledEventArgs(item);
                Publish(MvcEventKeys.DoAdd, args);
                if (args.Handled) return;
            }
            DoAddOrEdit(MvcEditActionKind.AddNew, item == null ? null : item.Value);
        }

        private void DoAddOrEdit(MvcEditActionKind kind, object itemKind = null, bool subItem = false)
        {
            var focused = kind == MvcEditActionKind.AddNew ? null : Table.GetFocusedDataObject();
            var selected = Table.GetSelectedDataObjects();
            var detail = GetDefaultDetailViewInfo(itemKind ?? kind, focused, selected);
            if (detail == null) return;
            Action<IMvcBaseView> initialize = kind == MvcEditActionKind.AddNew ? (Action<IMvcBaseView>)InitializeDetailView : v =>
            {
                v.InputParameters().ProcessParameter<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputDetailInitialStateParameter>(i => i.InitialState = MvcDetailViewState.View);
                v.InputParameters().ProcessParameter<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputFocusedSelectedParameter>(i => i.SelectedObjects = selected);
            };
            // the controllers of the list give the new record its first values
            var values = new MvcAddActionInitialValuesCustomizationEventArgs(itemKind ?? kind, detail, kind == MvcEditActionKind.AddNew, new System.Collections.Generic.Dictionary<object, object>());
            // a sub item of a tree is the focused node's child
            if (subItem && View.ViewInfo.ParentItem != null) values.InitialFieldValues[View.ViewInfo.ParentItem.FieldName] = MvcBaseView.KeyOf(Table.GetFocusedDataObject());
            Publish(MvcEventKeys.EditActionsController_AddActionInitialValuesCustomization, values);
            if (ViewCreatingStrategy.ShowModalView(View, detail, kind, false, null, focused, null, values.InitialFieldValues, initialize))
                ViewUpdatingStrategy.Update(View);
        }

        private void DoDelete()
        {
            var selected = Table.GetSelectedDataObjects();
            if (selected.Length == 0) return;
            if (!MessagingService.ShowLocalizedWarningQuery(GetMessageForDelteAction(selected))) return;
            var ids = new MvcGetSelectedObjectsForDeleteEventArgs { SelectedIds = selected.Select(MvcBaseView.KeyOf).ToArray() };
            Publish(MvcEventKeys.ActionEdit_GetSeletedObjectsForDelete, ids);
            ViewUpdatingStrategy.Update(View, () => DoDeleteRecords(ids.SelectedIds));
        }
    }
}
