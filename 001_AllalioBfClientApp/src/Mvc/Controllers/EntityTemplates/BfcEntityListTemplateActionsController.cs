/*
 * Offers entity templates as extra choices on the Add action of grid and tree views and turns a
 * chosen template into new entities. Each ViewDataUpdated reads the templates that apply to the
 * view's entity and refills the Add items only when that list changed. Picking a template looks up
 * the original entities linked to it. One source lets the normal add go on, and its id is handed
 * to the new detail view. Several sources are duplicated in one call, and none leaves the click
 * handled with nothing done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
    [MvcController]
    public partial class BfcEntityListTemplateActionsController : MvcBaseController
    {
        /// <summary>
        /// Name of the Template property, used by TemplateSourceQuery.GetCriteria to match source
        /// entities to the chosen template id.
        /// </summary>
        private static readonly string pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName(i => i.Template);

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Only grid and tree views qualify; other view kinds are rejected before their
                // view info is inspected.
                if (!view.IsGridView() && !view.IsTreeView())
                {
                    return false;
                }

                // The view must show root items of a template-supporting entity that has at least
                // one duplicate field.
                return view.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>() &&
                    view.ViewInfo.EntityItemInfo().IsRoot() &&
                    view.ViewInfo.EntityItemInfo().EntityInfo().DuplicateFields().Any();
            }
        }

        private sealed partial class TemplateSourceQuery
        {
            public Guid tid;
            public Guid[] sourceIds;
            public BfcEntityListTemplateActionsController owner;

            public void GetSourceIds(BfdSelectQueryResult i)
            {
                // Column 0 of the result holds the source ids; empty Guids are dropped, so a
                // result of only empty ids gives a zero-length array.
                sourceIds = i
                    .Table
                    .Select(j => j[0].As<Guid>())
                    .Where(j => j != Guid.Empty)
                    .ToArray();
            }

            public CriteriaOperator GetCriteria(IAllalioCriteriaProvider<IBfBaseEntityItem> i)
            {
                // Matches only original items whose Template property equals tid, which
                // DoEdit_DoAdd sets before the query is sent.
                return i.IsOriginal() & i.Property(pTemplate).Eq(tid);
            }

            private static CriteriaOperator GetIdProperty(IAllalioCriteriaProvider<IBfBaseEntityItem> i)
            {
                return i.Property(j => j.Id);
            }
        }

        [Optional, Inject]
        public IBfcEntityListTemplateModeController EntityListTemplateModeController { get; set; }

        [Optional, Inject]
        public IMvcViewEditActionsController ViewEditActionsController { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IBfcDuplicateEntityActionController DuplicateEntityActionController { get; set; }

        private readonly List<AllalioLookupValue> templates = new List<AllalioLookupValue>();
        private bool needUpdate = true;

        [Subscribe(MvcEventKeys.ViewDataUpdated)]
        void DoView_DataUpdated(object sender, EventArgs ea)
        {
            // The entity's templates are read again on every data update; UpdateTemplates sets
            // needUpdate only when they changed.
            Connection.WrapSendCommand(Configuration.DatabaseId(), ctx =>
                ctx.SendSelectData(Guid.Empty, new BfdSelectQuery(Configuration.GetEntityInfo<IDBfEntityTemplate>().RootEntityItemInfo().TableInfo.Name,
                    new object[]
                    {
                        (Func<IAllalioCriteriaProvider<IDBfEntityTemplate>, object>)GetIdProperty,
                        (Func<IAllalioCriteriaProvider<IDBfEntityTemplate>, object>)GetNameProperty
                    })
                {
                    // Rows are limited by GetTemplatesCriteria to original, non-empty templates of
                    // this view's entity, and UpdateTemplates receives the result.
                    Criteria = (Func<IAllalioCriteriaProvider<IDBfEntityTemplate>, object>)GetTemplatesCriteria
                }, UpdateTemplates), false);

            // Skipping the refill when nothing changed keeps the Add action's items stable across
            // repeated data updates.
            if (!needUpdate)
            {
                return;
            }
            needUpdate = false;
            ViewEditActionsController
                .With(i =>
                      {
                          // The view edit actions controller is optional, so With runs this only
                          // when one is injected.
                          i.ActionAdd.ActAsDropDown = false;
                          i.FillAddActionItems();
                      });
        }

        [Subscribe(MvcEventKeys.ViewActionsControllerActionAddItemsFilling)]
        void DoEdit_ActionAddItemsFilling(object sender, MvcActionUpdateEventArgs ea)
        {
            // Each template object itself is the item value, which DoEdit_DoAdd later reads back
            // as an AllalioLookupValue.
            var act = (MvcChoiceAction)ea.Action;
            foreach (var template in templates)
            {
                act.AddItem(template, template.DisplayText, null);
            }
        }

        public Guid SourceId { get; set; }

        void UpdateTemplates(BfdSelectQueryResult i)
        {
            // Column 0 is read as the id and column 1 as the display text, matching the order of
            // the selected properties.
            var newTemplates = i
                .Table
                .Select(j => new AllalioLookupValue(j[0].As<Guid>(), j[1].As<string>()))
                .Where(j => !j.IsEmpty)
                .ToArray();

            // Both ids and texts are compared in order. For example, the same two ids with one
            // template renamed, or the same templates in swapped order, still replaces the list
            // and sets needUpdate.
            lock (templates)
            {
                if (!newTemplates.Select(k => k.Id).SequenceEqual(templates.Select(k => k.Id)) ||
                    !newTemplates.Select(k => k.DisplayText).SequenceEqual(templates.Select(k => k.DisplayText)))
                {
                    templates.Clear();
                    templates.AddRange(newTemplates);
                    needUpdate = true;
                }
            }
        }

        CriteriaOperator GetTemplatesCriteria(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            // Only original templates with ItemsCount above zero whose EntityMetaName equals the
            // view entity's meta name are listed.
            return i.IsOriginal() &
                i.Property(j => j.ItemsCount).Greater(0) &
                i.Property(j => j.EntityMetaName).Eq(((ICfgNamingNode)View.ViewInfo.EntityItemInfo().EntityInfo()).MetaName);
        }

        static CriteriaOperator GetFollowProperty(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            return i.Property(j => j.Follow);
        }

        static CriteriaOperator GetNameProperty(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            return i.Property(j => j.Name);
        }

        static CriteriaOperator GetIdProperty(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            return i.Property(j => j.Id);
        }

        [Subscribe(MvcEventKeys.ViewActionsControllerDoAdd)]
        void DoEdit_DoAdd(object sender, MvcChoiceActionHandledEventArgs ea)
        {
            var query = new TemplateSourceQuery { owner = this };

            // Cleared on every add, so a source id left from an earlier template add never reaches
            // a plain add.
            SourceId = Guid.Empty;

            if (ea.Item == null)
            {
                return;
            }

            // When no template mode controller is injected the default true applies, so this add
            // is left to the normal handling, as it is in template mode.
            if (EntityListTemplateModeController.With(i => i.TemplateMode, true))
            {
                return;
            }

            // From here the click counts as handled, so an empty template id or a template without
            // sources ends the add with nothing created.
            ea.Handled = true;

            query.tid = ea.Item.Value.As<AllalioLookupValue>().Id.As<Guid>();

            if (query.tid == Guid.Empty)
            {
                return;
            }

            query.sourceIds = null;

            Connection.WrapSendCommand(Configuration.DatabaseId(), query.ExecuteSelect, false);

            // With maps a null array to 0, so an unfilled result and an empty one both stop here.
            // The check reads sourceIds right after the call, so it depends on ExecuteSelect
            // having filled them by then.
            if (query.sourceIds.With(i => i.Length, 0) == 0)
            {
                return;
            }

            if (query.sourceIds.Length == 1)
            {
                //  Add as Duplicate
                ea.Handled = false;
                // Kept for DoEditActionsController_AddEditActionInitializeView, which passes it to
                // the new detail view.
                SourceId = query.sourceIds[0];
                return;
            }

            // Two or more sources are duplicated together rather than opening one add view per
            // source.
            DuplicateEntityActionController
                .DuplicateEntities(query.sourceIds, "STR_Creating", default(Guid?), BfcDuplicateContextKind.ActionAdd);
        }

        [Subscribe(MvcEventKeys.ViewActionsControllerActionAddEditInitializeView)]
        void DoEditActionsController_AddEditActionInitializeView(object sender, MvcAddEditActionInitializeViewEventArgs ea)
        {
            if (SourceId == Guid.Empty)
            {
                return;
            }
            // The source id reaches the detail view only if it offers the general entity item
            // controller service.
            ea.DetailView
                .FindService<IBfcDetailViewGeneralEntityItemController>()
                .With(i => i.SourceId = SourceId);
        }
    }
}
