/*
 * Ties a sub-view listing related entities to the parent detail view that edits one root entity.
 * The nested Checker decides whether the controller attaches to a view. Once attached, the
 * controller turns the sub-view on or off from the state of the root detail view's entity
 * controller. It narrows the sub-view's data to records related to the parent entity, and it fills
 * the parent reference into entities created through the add action. For entities created by
 * duplication, it links them to the parent or writes the parent reference on the server. Every
 * path resolves the parent entity id through FindParentViewEntityId and the relation kind through
 * RelationInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.XtraBars;
using Ninject.Core;
using System.Reflection;
using Allalio;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityRelatedSubViews;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.EntityRelatedSubViews;
using Allalio.Bf.Configuration.Mvc;
using Allalio.Bf.Configuration.Widgets.Dashboard;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityRelatedSubViews
{
    using Allalio.Bf.Client.Mvc.Controllers.Parameters;
    using Allalio.Components.MessageBroker;
    using Allalio.Configuration;

    /// <summary>
    /// Event handlers below run through Subscribe attributes keyed by MVC event names, so none of
    /// them is called directly from this class.
    /// </summary>
    [MvcController]
    public class BfEntityRelatedSubViewController : MvcBaseController
    {
        /// <summary>
        /// Receives the hard filter that the data-refresh handler narrows to the parent's related
        /// records.
        /// </summary>
        [Inject]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

        /// <summary>
        /// Sends the server command batch that links or updates duplicated entities.
        /// </summary>
        [Inject]
        public IBfcConnection Connection { get; set; }

        #region ENABLING VIEW

        /// <summary>
        /// The sub-view counts as usable only when the parent entity is already saved (not new) and
        /// its detail view has loaded data or started editing.
        /// </summary>
        private static bool IsVisible(IMvcBaseView view)
        {
            return view.FindRootDetailView()
                .With(i => i.FindService<IBfcDetailViewGeneralEntityItemController>())
                .With(i => i.IsNew == false &&
                           (i.State == MvcDetailViewState.DataInitialized || i.State == MvcDetailViewState.EditingStarted));
        }

        /// <summary>
        /// Both the enabled flag and the overlay text item are keyed by this controller's type
        /// name, so each call overwrites this controller's previous entry instead of adding a new
        /// one.
        /// </summary>
        public static void CheckViewVisibility(IMvcBaseView view)
        {
            var on = IsVisible(view);
            view.EnabledValue.SetItemValue(typeof(BfEntityRelatedSubViewController).Name, on);
            view.Template.Services.Service<IMvcUnderControlTextService>()
                .SetControlVisibleItem(typeof(BfEntityRelatedSubViewController).Name, on, 0, view.ViewInfo.Configuration.GetStringValue("STR_Size12ViewIsNotAvailablenYouNeedToClickApply"));
        }

        /// <summary>
        /// Runs each time the sub-view is shown, before its view info loads, so availability
        /// follows the parent's current state.
        /// </summary>
        [Subscribe(MvcEventKeys.SubViewShowedBeforeLoadViewInfo)]
        private void DoView_Idle(Object sender, EventArgs ea)
        {
            CheckViewVisibility(this.View);
        }

        /// <summary>
        /// Grouping by operator precedence: the parent must be a single-edit detail view of a root
        /// entity item that lists this view among its related sub-views. This view must then show a
        /// root entity of a different entity than the parent's, or have a storage registry and be a
        /// chart or pivot grid view.
        /// </summary>
        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return
                    //PARENT VIEW
                    view.ParentView != null
                        && view.ParentView.ViewInfo.IsDetailViewSingleEdit()
                        && view.ParentView.ViewInfo.IsEntityItemDefined()
                        && view.ParentView.ViewInfo.EntityItemInfo().IsRoot()
                        && view.ParentView.ViewInfo.EntityItemViewInfo().RelatedSubViews().Any(i => i.RelatedView == view.ViewInfo)
                        &&
                        (view.ViewInfo.IsEntityItemDefined()
                        && view.ViewInfo.EntityItemInfo().IsRoot()
                        && view.ViewInfo.EntityItemInfo().EntityInfo() != view.ParentView.ViewInfo.EntityItemInfo().EntityInfo()
                        || view.ViewInfo.StorageRegistry() != null && (view.ViewInfo.IsChartView() || view.IsPivotGridView()));
            }
        }

        #endregion

        #region LIST VIEW

        /// <summary>
        /// Setting Cancel on every ExecutingDetailViewController event stops the sub-view's list
        /// from running its detail-view controller.
        /// </summary>
        [Subscribe(MvcEventKeys.ExecutingDetailViewController)]
        private void DoDetailView_EditingBySubView(Object sender, CancelEventArgs ea)
        {
            ea.Cancel = true;
        }

        #endregion

        #region EDIT ACTIONS CONTROLLER

        [Subscribe(MvcEventKeys.EditActionsController_AddActionInitialValuesCustomization)]
        private void DoEditActionsController_AddActionInitialValuesCustomization(Object sender, MvcAddActionInitialValuesCustomizationEventArgs ea)
        {
            // Only single-edit additions of a new entity receive the parent reference.
            if (ea.DetailViewInfo.IsDetailViewMultipleEdit() || !ea.IsNew)
                return;

            var relationInfo = this.RelationInfo;
            // When the caller has already supplied the relation key ("InitLinks" for Link,
            // otherwise the relation property name), that value is kept.
            if (ea.InitialFieldValues.Keys.Any(i => relationInfo.Kind == BfdEntityRelatedSubViewKind.Link
                    ? "InitLinks".Equals(i)
                    : relationInfo.PropertyInfo.Name.Equals(i)))
                return;

            // Guid.Empty means the parent has no single editable entity yet, so no reference is
            // written.
            var parentId = FindParentViewEntityId(this.View);
            if (parentId == Guid.Empty)
                return;

            // Example: a Link relation with parent id P stores InitLinks = P, while an Arrayed
            // relation on property Owner stores Owner = P.
            if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Link)
            {
                ea.InitialFieldValues["InitLinks"] = parentId;
            }
            else
            {
                ea.InitialFieldValues[relationInfo.PropertyInfo.Name] = parentId;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Matches a related sub-view definition by checking whether the tag of the parent's layout
        /// item contains its key formatted as 32 hex digits. That layout item is the one whose id
        /// equals this template control's name.
        /// </summary>
        private ICfgEntityRelatedSubView RelationInfo
        {
            get
            {
                // Returns null when there is no parent view or the item tag is empty.
                if (this.View.ParentView == null)
                    return null;
                var id = this.View.Template.TemplateControl.Name;
                var tag = ((IMvcDetailView) this.View.ParentView).ViewInfo.Item(id).Tag;
                if (tag.IsNullOrEmpty())
                    return null;
                return this.View.ParentView.ViewInfo.EntityItemViewInfo().RelatedSubViews().FirstOrDefault(j => tag.Contains(j.Key.ToString("N")));
            }
        }

        /// <summary>
        /// Runs before the data source updates and ANDs a kind-specific condition onto the hard
        /// filter.
        /// </summary>
        [Subscribe(MvcEventKeys.ViewDataRefreshingController_PrepareUpdateDataSource)]
        private void DoViewDataRefreshingController_PrepareUpdateDataSource(Object sender, EventArgs ea)
        {
            var parentId = FindParentViewEntityId(this.View);
            var relationInfo = RelationInfo;
            // Arrayed filters on the relation property equal to the parent id. Link filters on
            // LinksEntityCodes equal to the root entity code. Any other kind filters on the
            // storage registry's mapped field equal to the parent id.
            if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Arrayed)
            {
                this.RefreshingFilterParameters.HardFilter &= new BinaryOperator(relationInfo.PropertyInfo.Name, parentId); 
            }
            else if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Link)
                {
                    var code = GetCode(this.View);

                    var linkToFilter = Criteria.Build<IDBfEntityLinks>(i => i.Property(j => j.LinksEntityCodes).Eq(code));
                    this.RefreshingFilterParameters.HardFilter &= linkToFilter;
                }
                else
                    this.RefreshingFilterParameters.HardFilter &=
                        new BinaryOperator(relationInfo.StorageRegistryField.MappedField.Name, parentId);
        }

        /// <summary>
        /// The code starts as the Code of the root detail view's first entity item info.
        /// </summary>
        public static String GetCode(IMvcBaseView view)
        {
            var code = view.FindRootDetailView()
                .With(i => i.FindService<IBfcBaseDetailViewGeneralEntityItemController>())
                .With(i => i.EntityItemInfos)
                .With(i => i.FirstOrDefault())
                .Code;
            // When the parent template offers dock-panel support, the code is instead read from
            // the server. A select query on the parent entity by its id returns the Code column,
            // and the first column of the first row replaces the initial value.
            if (view.ParentView != null && view.ParentView.Template.Services.Service<IMvcDockPanelSupport>() != null)
            {
                Ninject.Core.Infrastructure.ILocator locator = AllalioAppKernel.Kernel;
                locator.Get<IBfcConnection>().WrapSendCommand(view.ViewInfo.Configuration.DatabaseId(), (i) =>
                {
                    i.AddCommand(BfdCommandSelectQuery.Build(q => q.In(view.ParentView.ViewInfo.EntityInfo())
                        .Where((IAllalioCriteriaProvider<IBfEntityCodeSupport> j) => j.Property("Id").Eq(BfEntityRelatedSubViewController.FindParentViewEntityId(view)))
                        .AddResultItem(arg => arg.Add((IAllalioCriteriaProvider<IBfEntityCodeSupport> j) => j.Property(x => x.Code)))
                    ).ToCommand(), d =>
                    {
                        var items = ((BfdSelectQueryResult)d).Table;
                        code = items
                            .FirstOrDefault().With(f => f[0].As<string>());
                    });
                },false);
            }
            return code;
        }

        /// <summary>
        /// Returns Guid.Empty while the root detail view's controller is in NothingInitialized.
        /// </summary>
        public static Guid FindParentViewEntityId(IMvcBaseView view)
        {
            Guid parentId = Guid.Empty;
            IBfcDetailViewGeneralEntityItemController parent = view.FindRootDetailView().With(i => i.FindService<IBfcDetailViewGeneralEntityItemController>());
            if (parent.With(i => i.State != MvcDetailViewState.NothingInitialized))
            {
                // SingleOrDefault gives Guid.Empty when no entity is being edited and throws when
                // more than one is.
                parentId = parent.EditableEntityIds.SingleOrDefault();
            }
            return parentId;
        }

        #endregion LIST VIEW

        #region DETAIL VIEW

        /// <summary>
        /// Handles duplicates made through the add action, so the copies belong to the current
        /// parent like newly added entities do.
        /// </summary>
        [Subscribe("AfterDuplicateEntities")]
        private void DoAfterDuplicateEntities(Object sender, BfcAfterDuplicateEntitiesEventArgs ea)
        {
            // Stops when the duplication produced no new ids, when it came from another context,
            // or when the parent id is unknown.
            if (ea.Data.NewIds.With(i => i.Count) == 0)
                return;
            if (ea.DuplicateParams.Context != BfcDuplicateContextKind.ActionAdd)
                return;
            var parentId = FindParentViewEntityId(this.View);
            if (parentId == Guid.Empty)
                return;
            var relationInfo = this.RelationInfo;
            // Only Link and Arrayed relations need server-side follow-up, so the loop below
            // handles just those two kinds.
            if (relationInfo.Kind != BfdEntityRelatedSubViewKind.Link && relationInfo.Kind != BfdEntityRelatedSubViewKind.Arrayed)
            {
                return;
            }
            // One dictionary holding relation property = parent id is built once and reused for
            // every new entity's edit command.
            Dictionary<String, Object> data = new Dictionary<String, object>();
            if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Arrayed)
            {
                data[relationInfo.PropertyInfo.Name] = parentId;
            }

            // All commands for all new ids go out in a single batch through WrapSendCommand.
            this.Connection.WrapSendCommand(this.Configuration.DatabaseId(), (ctx) =>
                       {
                           foreach (var newId in ea.Data.NewIds)
                           {
                               if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Link)
                               {
                                   // Link kind: creates a link from each new entity to the parent,
                                   // with an empty string as the last argument.
                                   ctx.AddCommand(new BfdCommandCreateEntityLink(newId, parentId, string.Empty));
                               }
                               else if (relationInfo.Kind == BfdEntityRelatedSubViewKind.Arrayed)
                               {
                                   // Arrayed kind: each new entity is opened for editing, its
                                   // relation property is set to the parent id, and editing is
                                   // ended, in that order within the batch.
                                   ctx.AddCommand(new BfdCommandSetupEditEntity(newId, BfdEntityEditViewMode.PreviousViewSetupMode));
                                   ctx.AddCommand(new BfdCommandEditEntityItem(relationInfo.PropertyInfo.EntityItemInfo().MetaName, data, false, newId));
                                   ctx.AddCommand(new BfdCommandEndEditEntity(newId));
                               }
                           }
                       }, false);
        }

        #endregion DETAIL VIEW
    }
}
