/*
 * Adds a "Go To Related" choice action to entity views that lists other root entity items whose
 * properties reference the current view's root entity item. When the view initializes, the
 * controller caches the candidate items for its entity item. Each time a table view's popup menu
 * opens, or a detail view's data updates, it turns up to 100 current objects into lookup values.
 * It then raises FillingGotoRelatedItems so subscribers can edit the items and values, and refills
 * the action with one URL and caption per item. Executing a choice hands its URL to the
 * application kernel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.App;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.EntityListController;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Code;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration.Images;
using Ninject.Core;


namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityReferenceNavigation
{
    /// <summary>
    /// Passed to FillingGotoRelatedItems subscribers, who may add or remove Items and replace
    /// Values before the action is filled.
    /// </summary>
    public class BfcFillingGotoRelatedItemsEventArgs : EventArgs
    {
        /// <summary>
        /// A new list per instance, so subscribers change this list rather than the controller's
        /// cached array.
        /// </summary>
        public readonly List<BfcGotoRelatedItem> Items = new List<BfcGotoRelatedItem>();

        public BfcFillingGotoRelatedItemsEventArgs(object[] dataObjects, AllalioLookupValue[] values, IEnumerable<BfcGotoRelatedItem> items)
        {
            DataObjects = dataObjects;

            if (items.AnySafe())
                Items.AddRange(items);

            Values = values;
        }

        public object[] DataObjects { get; private set; }
        public AllalioLookupValue[] Values { get; set; }
    }

    /// <summary>
    /// Контролер ссылочных действий View
    /// </summary>
    [MvcController]
    public class BfcGotoRelatedEntitiesActionController : MvcBaseController
    {
        /// <summary>
        /// Set once in View_Initialized and reused for every refill of the action.
        /// </summary>
        private BfcGotoRelatedItem[] relatedItems;

        [UsedImplicitly, Inject]
        [MvcAction("General view commands", "Go To Related")]
        [AllalioImage("goto_related")]
        public MvcChoiceAction ActionGotoRelatedEntities { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            SetupChoiceAction(ActionGotoRelatedEntities, DoActionGotoRelatedEntitiesExecute, DoActionGotoRelatedEntitiesUpdate);
        }

        /// <summary>
        /// Scans every property of every entity item in the configuration. It keeps properties that
        /// reference the given entity item and belong to another root entity item, then pairs each
        /// with its entity's general list view. It drops pairs with no view, views not available
        /// for the main form, or calendar views. It also requires a filter item named like the
        /// property, since the URL filters by that name. The result is ordered by view caption.
        /// </summary>
        public static BfcGotoRelatedItem[] GetRelatedItems(ICfgEntityItemInfo entityItemInfo)
        {
            return entityItemInfo.
                           Configuration.
                           EntityItemInfos().
                           SelectMany(i => i.EntityItemProperties()).
                           Where(i => i.EntityItemReferenceInfo == entityItemInfo).
                           Where(i => i.EntityItemInfo().IsRoot()).
                           Where(i => i.EntityItemInfo() != entityItemInfo).
                           Select(i => new BfcGotoRelatedItem(i, i.EntityInfo().FindGeneralListView())).
                           Where(i => i.View != null && i.View.AvailableForMainForm && !i.View.IsCalendarView()).
                           Where(i => i.View.FilterItems().ItemsWithBase().Any(j => j.Name == i.PropertyInfo.Name)).
                           OrderBy(i => i.View.Caption).
                           ToArray();
        }

        /// <summary>
        /// Groups by view and orders the groups by caption, using "ZZZ" as the sort key when a
        /// group has no view caption. Items inside a group keep their incoming order.
        /// </summary>
        private static void FillActionItems(MvcChoiceAction action, BfcGotoRelatedItem[] _relatedItems, AllalioLookupValue[] values)
        {
            _relatedItems.
                GroupBy(i => i.View).
                OrderBy(i => i.Key.With(j => j.Caption, "ZZZ")).
                ForEach(g => g.ForEach(i => action.AddItem(i.GetUrl(values), i.GetCaption(values), i.ImageHolder)));
        }

        [Subscribe(MvcEventKeys.View_Initialized)]
        private void DoView_Initialized(object sender, EventArgs ea)
        {
            // Views not bound to an entity item leave relatedItems unset.
            if (!View.ViewInfo.IsEntityItemView())
                return;

            var entityItemInfo = View.ViewInfo.EntityItemInfo();

            relatedItems = GetRelatedItems(entityItemInfo);
        }

        [Subscribe(MvcEventKeys.View_PopupMenuShowing)]
        private void DoView_PopupMenuShowing(object sender, MvcPopupMenuShowingEventArgs ea)
        {
            // Detail views are filled from View_DataUpdated instead.
            if (View.IsDetailView())
                return;

            // A view that is not a table view yields no data objects, so the action is only
            // cleared.
            var dataObjects = (View as IMvcTableView)
                              .With(i => i.GetSelectedDataObjects().Cast<object>().ToArray());

            FillActionItems(dataObjects);
        }

        [Subscribe(MvcEventKeys.View_DataUpdated)]
        private void DoView_DataUpdated(object sender, EventArgs ea)
        {
            if (!View.IsDetailView())
                return;

            object dataObject = ((IMvcDetailView)View).DataRow;
            // Objects that are not base entity items are treated like new ones, and both only
            // clear the action.
            var isNewObject = (dataObject as IBfBaseEntityItem).With(i => i.IsNew, true);

            if (isNewObject)
            {
                FillActionItems(null);
                return;
            }

            FillActionItems(new[] { dataObject });

        }

        private void FillActionItems(object[] dataObjects)
        {
            // BeginUpdate/EndUpdate bracket the clear and refill; the finally block ensures
            // EndUpdate runs even if a subscriber throws.
            ActionGotoRelatedEntities.BeginUpdate();

            try
            {
                ActionGotoRelatedEntities.Clear();

                if (dataObjects.With(i => i.Length) > 0)
                {
                    // Caps the selection at 100 objects, which bounds the size of the IN filter in
                    // every URL.
                    dataObjects = dataObjects.Take(100).ToArray();

                    // Each value pairs the object's Id with its EntityItemTitle.
                    var values = dataObjects.Select(i => (i as IBfBaseEntityItem)
                                  .With(k => new AllalioLookupValue(k.Id, k.EntityItemTitle))).ToArray();
                    var argEx = new BfcFillingGotoRelatedItemsEventArgs(dataObjects, values, relatedItems);

                    if (FillingGotoRelatedItems != null)
                        FillingGotoRelatedItems(this, argEx);

                    // Nothing is added when subscribers leave no values, no items, or only empty
                    // values; empty values are then dropped before URLs and captions are built.
                    if (argEx.Values.With(i => i.Length) == 0 || !argEx.Items.Any() || argEx.Values.All(i => i.IsEmpty))
                        return;

                    FillActionItems(ActionGotoRelatedEntities, argEx.Items.ToArray(), argEx.Values.Where(i => !i.IsEmpty).ToArray());
                }
            }
            finally
            {
                ActionGotoRelatedEntities.EndUpdate();
            }
        }

        [Publish("FillingGotoRelatedItems")]
        public event EventHandler<BfcFillingGotoRelatedItemsEventArgs> FillingGotoRelatedItems;

        private void DoActionGotoRelatedEntitiesUpdate(object sender, EventArgs ea)
        {
            var visible = true;

            // With the popup menu reported not visible on a plain table view (not detail, main or
            // calendar), the action stays visible even without items, because those views fill
            // items only when the menu opens. Otherwise it is visible only when it has items.
            if (!View.Template.
                            Services.
                            Service<IMvcPopupMenuService>().
                            With(i => i.PopupMenuVisble) && !View.IsDetailView() && !View.IsMainView() && !View.IsCalendarView())
            {
                visible = true;
            }
            else
            {
                visible = ActionGotoRelatedEntities.Items.Any();
            }

            // A detail view still creating its object hides and disables the action regardless of
            // items.
            if (View.FindService<IMvcDetailViewGeneralController>().With(i => i.State == MvcDetailViewState.Creating))
                visible = false;

            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, visible);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, visible);
        }

        private void DoActionGotoRelatedEntitiesExecute(object sender, MvcChoiceActionItemEventArgs ea)
        {
            // Choices without a non-empty string value do nothing.
            if (ea.Item.With(i => i.Value as string).IsNullOrEmpty())
                return;

            AllalioAppKernel.Kernel.HandleUrl(ea.Item.Value as string, false);
        }

        /// <summary>
        /// Rejects lookup views, area views, server-manager templates (the view's own or its
        /// owner's) and system database views. Because &amp;&amp; binds tighter than ||, any
        /// calendar view is then accepted, while tree and grid views need a root entity item.
        /// Single-edit detail views of a root entity item are also accepted.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                if (view.IsLookupView())
                    return false;

                if (view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.IsViewOf<IDBfArea>())
                    return false;

                if (template.IsServerManager() || view.OwnerView.With(i => i.Template).With(i => i.IsServerManager()))
                    return false;

                if (view.ViewInfo.Configuration.DatabaseId() == BfdDatabases.SystemDatabaseId)
                    return false;

                if (view.IsCalendarView() || (view.IsTreeView() || view.IsGridView()) &&
                    view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().IsRoot())
                {
                    return true;
                }

                if (view.IsDetailViewSingleEdit() && view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().IsRoot())
                    return true;

                return false;
            }
        }
    }

    /// <summary>
    /// Built either from a referencing property and target view, or from a fixed URL and caption
    /// that subscribers can add.
    /// </summary>
    public class BfcGotoRelatedItem
    {
        public BfcGotoRelatedItem(ICfgEntityItemPropertyInfo propertyInfo, ICfgView view)
        {
            PropertyInfo = propertyInfo;
            View = view;

            // Reference-based items show the target view's image.
            ImageHolder = View;
        }

        public BfcGotoRelatedItem(string url, string caption, ICfgImageHolder imageHolder = null)
        {
            Caption = caption;
            Url = url;
            ImageHolder = imageHolder;
        }

        public Allalio.Configuration.Images.ICfgImageHolder ImageHolder { get; set; }

        public ICfgView View { get; private set; }

        public ICfgEntityItemPropertyInfo PropertyInfo { get; private set; }

        protected string Url { get; private set; }

        protected string Caption { get; private set; }

        /// <summary>
        /// One value gives an equality test, for example Prop = A; two or more give Prop In (A, B).
        /// Callers return early on an empty array before this is reached.
        /// </summary>
        private DevExpress.Data.Filtering.CriteriaOperator GetCriteria(AllalioLookupValue[] values)
        {
            var criteria = values.Length == 1
                ? new DevExpress.Data.Filtering.BinaryOperator(PropertyInfo.Name, values[0])
                   : (DevExpress.Data.Filtering.CriteriaOperator)new DevExpress.Data.Filtering.InOperator(PropertyInfo.Name, values);

            return criteria;
        }

        public string GetCaption(AllalioLookupValue[] values)
        {
            // Both kinds of item return an empty caption when there are no values.
            if (values.With(i => i.Length) == 0)
                return "";

            if (View == null)
                return Caption;

            // Renders the criteria as text using the referencing entity item's filter items, then
            // formats it with the view caption into the configured STR_ShowEntitiesByProperty
            // string.
            var criteriaDescription = GetCriteria(values).ToString(PropertyInfo.EntityItemInfo().FilterItems());

            return View.Configuration.GetStringValue("STR_ShowEntitiesByProperty").FormatEx(View.Caption, criteriaDescription);
        }

        public string GetUrl(AllalioLookupValue[] values)
        {
            if (values.With(i => i.Length) == 0)
                return "";

            if (View == null)
                return Url;

            // Opens the referencing entity, by its MetaName, filtered to rows whose property
            // matches the selected values.
            return BfdUrlBuilder.ViewEntities(PropertyInfo.EntityItemInfo().EntityInfo().MetaName, GetCriteria(values));
        }
    }
}
