/*
 * Base controller for a detail view that edits several entity items at once: a subclass names the
 * managed items in DoSetupItems and supplies the refresh and save steps. The base class works out
 * which managed items were changed or cleared. Changed values come from the tracked changed
 * object, plus any item marked cleaned, which is sent as null. For each entity id these values are
 * filtered by per-item valid-id lists and the AllowEditingProperty event before an edit command is
 * queued. Each managed editor gets revert and clear buttons, whose state is recomputed on idle
 * through a frequency-limited caller and after each click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Components.Utils;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView {
    public abstract class BfcBaseDetailViewMultipleEditItemsProcessorController : MvcBaseDetailViewController, IBfcMultipleEditItemsProcessor {
        [Inject]
        public IBfcConnection Connection {
            get;
            set;
        }

        [Inject]
        public IBfcBaseDetailViewGeneralEntityItemController DetailViewGeneralController {
            get;
            set;
        }

        [Inject]
        public IBfcMultipleEditDataProcessService DataProcessService {
            get;
            set;
        }

        [Inject]
        public IMvcDataObjectTrackingService TrackingService {
            get;
            set;
        }

        [Subscribe(MvcEventKeys.Idle)]
        void Application_Idle(object sender, EventArgs e) {
            // Button updates are skipped while the layout customization form is open.
            if(View.IsCustomizationFormOpen()) return;
            updateButtonsCaller.Raise(UpdateButtons);
        }

        public virtual Boolean IsModified {
            // True when at least one managed item is cleaned or reported changed by the tracked
            // object.
            get { return ManagedViewItems.Any(i => GetModified(i.Name)); }
        }

        public virtual Boolean IsModifiedForId(Guid originalEntityItemId) {
            // Counts only values that AllowChangeItem accepts for this id, so an item refused for
            // that entity does not make it modified.
            return GetChangedValues(originalEntityItemId).Any();
        }

        private Dictionary<String, CriteriaOperator> itemFilters;
        protected Dictionary<String, CriteriaOperator> ItemFilters {
            get {
                // Built once from every IBfcMultipleEditItemFilters service in the view scope,
                // keeping only managed item names. Several criteria for the same name are combined
                // with AND. Filters registered after the first read are not picked up.
                if(itemFilters == null) itemFilters = View.Scope.Services.OfType<IBfcMultipleEditItemFilters>().SelectMany(i => i.ItemFilters).GroupBy(i => i.Item1).Where(i => ItemNames.Contains(i.Key)).ToDictionary(i => i.Key, i => CriteriaOperator.And(i.Select(c => c.Item2)));
                return itemFilters;
            }
        }

        private String[] itemNames;
        public IEnumerable<String> ItemNames {
            get {
                // DoSetupItems runs once, on first access, and its result is cached for the
                // controller's lifetime.
                if(itemNames == null) itemNames = DoSetupItems();
                return itemNames;
            }
        }

        protected IEnumerable<ICfgDetailViewItem> ManagedViewItems {
            // Cast throws InvalidCastException if a managed name resolves to an item that is not
            // an ICfgDetailViewItem.
            get { return ItemNames.Select(i => View.ViewInfo.Item(i)).Cast<ICfgDetailViewItem>(); }
        }

        protected IBfcMultipleEditPropertyOptions GetPropertyOptions(String name) {
            // First throws when no options exist for the name, so every managed item needs an
            // entry in PropertyOptionsList.
            return DataProcessService.PropertyOptionsList.First(i => i.PropertyName == name);
        }

        protected abstract String[] DoSetupItems();

        public void Save(IBfcCommandsSupport context, Guid originalEntityItemId) {
            DoSave(context, originalEntityItemId);
        }

        protected abstract void DoSave(IBfcCommandsSupport context, Guid originalEntityItemId);

        protected Dictionary<String, Object> GetChangedValues() {
            // Reads the first tracked changed object, or an empty dictionary when none exists, and
            // keeps only managed item keys.
            var changedValues = TrackingService.Tracker.ChangedObjects.FirstOrDefault().With(i => (Dictionary<String, Object>)i.ChangedValues, () => new Dictionary<String, Object>()).Where(i => ItemNames.Contains(i.Key)).ToDictionary(i => i.Key, i => i.Value);
            // A cleaned item is forced to null even if it was also edited. For example, Price
            // edited to 5 and then cleared is sent as Price: null.
            ManagedViewItems.Select(i => GetPropertyOptions(i.Name)).Where(i => i.IsCleaned).ForEach(i => {
                changedValues[i.PropertyName] = null;
            });
            return changedValues;
        }

        Dictionary<String, Object> GetChangedValues(Guid originalEntityItemId, Dictionary<String, Object> changedValues = null) {
            // A caller-supplied dictionary is filtered instead of reading the tracker again.
            return (changedValues ?? GetChangedValues()).Where(i => AllowChangeItem(originalEntityItemId, i.Key)).ToDictionary(i => i.Key, i => i.Value);
        }

        Boolean AllowChangeItem(Guid id, String name) {
            Guid[] validIds;
            // An item with a non-null valid-id list refuses ids outside it. A missing entry or a
            // null list means no restriction, and the event then decides.
            if(itemValidIds.TryGetValue(name, out validIds) && validIds != null) if(!validIds.Any(i => i == id)) return false;
            return OnAllowEditingProperty(id, name);
        }

        protected void SendEntityEditCommand(IBfcCommandsSupport context, Guid originalEntityItemId, Dictionary<String, Object> changedValues) {
            changedValues = GetChangedValues(originalEntityItemId, changedValues);
            // No command is queued when every value is refused for this id.
            if(changedValues.Any()) context.AddCommand(new BfdCommandEditEntityItem(View.ViewInfo.EntityItemInfo().MetaName, changedValues, true, originalEntityItemId));
        }

        readonly Dictionary<String, Guid[]> itemValidIds = new Dictionary<String, Guid[]>();

        public void Refresh() {
            DoRefresh();
        }

        protected abstract void DoRefresh();

        protected void DefaultSetupItem(String name, BfdSelectQueryResult result, Int32 valueColumnIndex = 0) {
            // Distinct values of one result column feed the generic overload. For example, rows 3,
            // 3, 7 give [3, 7], so Setup(3, 2).
            DefaultSetupItem(name, result.Table.Select(i => i.GetValue(valueColumnIndex)).Distinct().ToArray());
        }

        protected void DefaultSetupItem<T>(String name, T[] values) {
            // Setup gets the first value, or default(T) when the array is empty, plus the number
            // of values.
            GetPropertyOptions(name).Setup(values.FirstOrDefault(), values.Length);
        }

        private IAllalioChangedObjectItem ChangedObjectData {
            // SingleOrDefault returns null when nothing is tracked and throws when more than one
            // object is tracked.
            get { return TrackingService.Tracker.ChangedObjects.SingleOrDefault(); }
        }

        [Publish(BfcEventKeys.MultipleEdit_AllowEditingProperty)]
        public event EventHandler<BfcAllowEditingPropertyEventArgs> AllowEditingProperty;
        protected virtual Boolean OnAllowEditingProperty(Guid id, String name) {
            var args = new BfcAllowEditingPropertyEventArgs(id, name);
            // Editing is allowed unless a handler sets CancelEdit.
            if(AllowEditingProperty != null) AllowEditingProperty(this, args);
            return !args.CancelEdit;
        }

        [Subscribe(MvcEventKeys.DetailView_ControlsCreated)]
        void DoDetailView_ControlsCreated(object sender, EventArgs ea) {
            foreach(var i in ItemNames.Select(i => View.ViewInfo.Item(i))) {
                var item = i as ICfgDetailViewItem;
                if(item != null) {
                    // Every managed detail-view item gets a revert button. The clear button is
                    // added only for nullable items that are not read-only.
                    View.DefineEditorButton(item, "revert", ButtonPredefines.Plus, i => i.ToolTip = GetString("RevertToolTip"), DoRevertClick);
                    if(item.AllowNull && !item.ReadOnly) View.DefineEditorButton(item, "clear", ButtonPredefines.Right, i => i.ToolTip = GetString("ClearToolTip"), DoClearClick);
                }
            }
            UpdateButtons();
        }

        private readonly AllalioFrequencyLimitCalling updateButtonsCaller = new AllalioFrequencyLimitCalling(200);
        void UpdateButtons() {
            Ensure.NotDisposed(this);
            if(View != null && View.DataSource != null) {
                foreach(var buttonEdit in View.Controls.OfType<ButtonEdit>().Where(i => ItemNames.Contains(i.Name))) {
                    var revert = buttonEdit.GetButton("revert");
                    // Revert is shown only on writable editors whose item is modified.
                    revert.Visible = revert.Enabled = !buttonEdit.Properties.ReadOnly && GetModified(buttonEdit.Name);

                    buttonEdit.GetButton("clear").With(i => {
                        // The clear button is visible exactly when it is enabled.
                        i.Enabled = !buttonEdit.Properties.IsReadOnlyEx() && CanClear(buttonEdit.Name);
                        i.Visible = i.Enabled;
                    });
                }
            }
        }

        protected virtual Boolean GetModified(String itemName) {
            // Cleaning counts as a modification even when the tracker reports no change.
            return GetPropertyOptions(itemName).IsCleaned || ChangedObjectData.With(i => i.IsChanged(itemName));
        }

        protected virtual Boolean CanClear(String itemName) {
            var options = GetPropertyOptions(itemName);
            // An already cleaned item cannot be cleared again.
            if(options.IsCleaned) return false;
            // A shared non-null value can always be cleared.
            if(options.Value != null) return true;
            // When the items hold differing values, clearing is offered only until the user edits
            // the field.
            if(options.IsDiff) return !ChangedObjectData.With(i => i.IsChanged(itemName));
            return false;
        }

        protected virtual void DoRevertClick(BaseEdit editor, ICfgRepositoryItem item) {
            GetPropertyOptions(item.Name).IsCleaned = false;
            // Tracked changes are undone before the binding re-reads, so the editor shows the
            // restored value and not the edited one.
            ChangedObjectData.With(i => i.UndoChanges(editor.Name));
            editor.DataBindings["EditValue"].With(i => i.ReadValue());
            UpdateButtons();
            // The layout is refreshed after the buttons are updated, so their new visibility is
            // drawn.
            View.LayoutControl.Refresh();
            if(RevertValue != null) RevertValue(this, new BfcPropertyEventArgs(editor.Name));
        }

        protected virtual void DoClearClick(BaseEdit editor, ICfgRepositoryItem item) {
            // Clearing only sets the flag. The tracker is left untouched, and GetChangedValues
            // turns the flag into a null value.
            GetPropertyOptions(item.Name).IsCleaned = true;
            UpdateButtons();
        }

        [Publish(BfcEventKeys.MultipleEdit_RevertValue)]
        public event EventHandler<BfcPropertyEventArgs> RevertValue;
    }
}
