/*
 * Drives the options form shown before entities are duplicated. When the view activates, it
 * prepares the form's editors. It fills the row once per activation, from the owner view and from
 * options saved under the entity's meta name, and writes those options back on save. The caller
 * sets SourceIds, TargetTemplateId and ContextKind before the data loads; deactivation clears the
 * first two and the once-only flag. Changing the Folder property saves the options at once and
 * refreshes the options grid subview through that grid's data source controller.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration.DuplicateEntity;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc.Views.TreeView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    [MvcController]
    public class BfcDuplicateEntityOptionsDetailViewController : MvcBaseDetailViewGeneralController, IBfcDuplicateEntityOptionsDetailViewController
    {
        #region IBfcDuplicateEntityOptionsDetailViewController Members

        public Guid[] SourceIds { get; set; }

        public Guid? TargetTemplateId { get; set; }

        public BfcDuplicateContextKind ContextKind { get; set; }

        #endregion

        public override void Initialize()
        {
            base.Initialize();

            // Clears the "HardHide" item of the Apply action's visibility, so this form shows an
            // Apply button.
            this.BottomActionsController.With(i => i.ActionApply.Visible.SetItemValue("HardHide", false));
        }

        #region Activate/Deactivate control

        /// <summary>
        /// Property names are taken from the interfaces by expression, so the editors below can be
        /// matched by control name.
        /// </summary>
        private static readonly string property_Comment = ReflectOn<IDBfEntityComments>.GetPropertyName(i => i.Comment);

        private static readonly string property_TargetParent = ReflectOn<IDBfDuplicateEntityOptionsDetailView>.GetPropertyName(i => i.TargetParent);

        [SubscribeAttribute(MvcEventKeys.ActivateView)]
        private void DoView_Activate(object sender, EventArgs ea)
        {
            // The comment editor is limited to plain text, which matches the plain-text string
            // filled into Comment on data load.
            View.Controls
                .OfType<Components.Controls.RtfEditor.RtfEdit>()
                .FirstOrDefault(i => i.Name == property_Comment)
                .With(i =>
                      {
                          i.Properties.DisableFormats = true;
                          i.Properties.ShowToolbars = false;
                      });


            // The target parent editor gets the lookup view of the owner view's entity, so its
            // choices come from the entity being duplicated.
            View.Controls
                .OfType<DevExpress.XtraEditors.BaseEdit>()
                .FirstOrDefault(i => i.Name == property_TargetParent)
                .With(i => i.Properties as Allalio.Bf.Client.Mvc.Controls.IMvcRepositoryItemView)
                .With(i => i.ViewInfo = View.OwnerView.With(j => j.ViewInfo.EntityItemInfo().FindLookupView()));
        }

        [SubscribeAttribute(MvcEventKeys.DeactivateView)]
        private void DoView_Deactivate(object sender, EventArgs ea)
        {
            // Clearing the flag makes the next activation fill the row again; the ids must be set
            // again before the form is reused.
            initialized = false;
            this.SourceIds = null;
            this.TargetTemplateId = null;
        }

        private static readonly string pFolder = ReflectOn<IDBfAreaFieldSupport>.GetPropertyName(j =>j.Folder);
        private static readonly string pLinks = ReflectOn<IDBfEntityLinks<IDBfEntityLink>>.GetPropertyName(j => j.Links);

        private bool initialized;

        [SubscribeAttribute(MvcEventKeys.DataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            // The row is filled once per activation, so later direct data updates don't overwrite
            // what the user has changed.
            if (initialized) return;

            var r = View.ViewInfo.Find<ICfgDuplicateOptionsViewData>(View.OwnerView.ViewInfo.EntityItemInfo().EntityInfo().MetaName);
            var row = (BfcBaseDuplicateEntityDetailViewDataObject) DataRow;
            // The sub-items option is offered only when the owner view has an entity item and that
            // entity is a tree entity.
            row.DuplicateSubItemsVisible = View.OwnerView.With(i => i.ViewInfo.IsEntityItemDefined() && i.ViewInfo.EntityItemInfo().EntityInfo().IsTreeEntity());
            // An add action always duplicates sub-items: the option is forced on and locked.
            row.DuplicateSubItemsEnabled = !(ContextKind == BfcDuplicateContextKind.ActionAdd);
            if (ContextKind == BfcDuplicateContextKind.ActionAdd) row.DuplicateSubItems = true;
            row.TargetParentVisible = row.DuplicateSubItemsVisible;
            // With a target template given, the target parent can't be changed.
            row.TargetParentEnabled = !TargetTemplateId.HasValue;
            row.Comment = GetString("STR_CreatedByDuplicateAction").PlainTextToRtf();
            row.FodlerVisible = View.OwnerView.With(i => i.ViewInfo.IsEntityItemDefined() && i.ViewInfo.EntityItemInfo().EntityItemProperties().Any(k => k.Name == pFolder));
            // Link To is offered only if the entity allows links and its root entity item has a
            // sub-collection stored under the Links property.
            row.LinkToVisible = View.OwnerView.With(i => i.ViewInfo.IsEntityItemDefined() && !i.ViewInfo.EntityItemInfo().EntityInfo().DisableLinks && i.ViewInfo.EntityItemInfo().EntityInfo().RootEntityItemInfo().SubEntityItemInfos().Any(j => j.ParentCollectionPropertyName == pLinks));

            if (row.FodlerVisible)
            {
                row.Folder = r.With(i => i.Folder);
            }
            if (row.LinkToVisible)
            {
                row.LinkTo = r.With(i => i.LinkTo);
            }
            if (row.DuplicateSubItemsVisible)
            {
                // Saved settings may be absent, and an add action ignores them; then the value set
                // above for an add action, or the row default, stays.
                if (row.DuplicateSubItemsEnabled) r.With(i => row.DuplicateSubItems = i.DuplicateSubItems);
            }
            if (row.TargetParentVisible && View.OwnerView is IMvcTreeView)
            {
                // The default target parent is read from the selected tree nodes, so it is filled
                // only when the owner view is a tree view.
                var tree = ((IMvcTreeView) View.OwnerView);
                // Each selected node gives its parent's id and title. For example, two nodes under
                // the same parent give one value, and that parent becomes the default target;
                // nodes under two parents give two values and an empty target.
                var values =
                    tree.GetSelectedKeyValues<object>().Select(k => tree.GetNodeByKey(k).ParentNode.With(i => tree.GetDataObject(i) as IBfBaseEntityItem).With(i => new AllalioLookupValue(i.Id, i.EntityItemTitle))).Distinct().ToArray();

                row.TargetParent = values.Length == 1 ? values[0] : AllalioLookupValue.Empty;
            }
            initialized = true;
        }

        #endregion
        
        #region Save/Cancel button
        
        protected override void DoSave(bool continueEdit)
        {
            SaveSettings();
        }

        protected override void DoCancel(MvcDetailViewState fromState)
        {
        }

        #endregion

        private void SaveSettings()
        {
            // Settings are kept under the entity meta name, the same key DoView_DataUpdateDirect
            // reads with Find.
            var row = (BfcBaseDuplicateEntityDetailViewDataObject)DataRow;

            var r = View.ViewInfo.GetChild<ICfgDuplicateOptionsViewData>(false, View.OwnerView.ViewInfo.EntityItemInfo().EntityInfo().MetaName);

            // The sub-items choice is stored only when the user could see it. A hidden option
            // keeps whatever was saved before.
            if (row.DuplicateSubItemsVisible)
            {
                r.DuplicateSubItems = row.DuplicateSubItems;
            }
            // The chosen fields come from the duplicate action controller's reading of this view,
            // and each id is stored as a string.
            r.SelectedFields = BfcDuplicateEntityActionController.GetSelectedFields(View).Select(i => (string) i.Id).ToArray();
            r.Folder = row.Folder;
            r.LinkTo = row.LinkTo;
        }
        
        #region IBfcDuplicateEntityOptionsGridViewDataSourceController Members

        [Subscribe(MvcEventKeys.DataObjectTracking_PropertyChanged)]
        private void DoDataObjectTracking_PropertyChanged(object sender, AllalioObjectPropertyChangedEventArgs ea)
        {
            // Only a change of the Folder property triggers the save and the grid refresh below.
            if (ea.PropertyName != property_TargetFolder)
                return;
            // Acts only if an options grid subview exists and offers the grid data source
            // controller; its update flag is reset inside the view update.
            View.SubViews.FirstOrDefault(
                i =>i.ViewInfo.IsViewOf<IDBfDuplicateEntityOptionGridView>()).With(i => i.FindService<IBfcDuplicateEntityOptionsGridViewDataSourceController>()).With(i =>
                                                                                                                                                                 {
                                                                                                                                                                     SaveSettings();

                                                                                                                                                                     ViewUpdatingStrategy.Update(((MvcBaseController) i).View, () => i.ResetUpdateFlag());

                                                                                                                                                                 });

        }
        #endregion

        #region Folder

        private static readonly string property_TargetFolder = ReflectOn<IDBfDuplicateEntityOptionsDetailView>.GetPropertyName(i => i.Folder);

        #endregion

        private class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to detail views of the duplicate options detail view type.
                return view.IsDetailView() && view.ViewInfo.IsViewOf<IDBfDuplicateEntityOptionsDetailView>();
            }

            #endregion
        }
    }
}
