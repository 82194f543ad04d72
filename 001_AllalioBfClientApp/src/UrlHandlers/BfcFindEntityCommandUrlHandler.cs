/*
 * Handles findentity URLs that carry an entity code. It resolves the code into the entity's
 * metaname, item id and archive flag, then brings that entity into focus in the client views.
 * DoHandle first asks the user to turn archive mode on when the entity is archived and the mode is
 * off, and stops if the user refuses. DoHandleInternal then, inside a callback passed to
 * MvcCheckTopViewIsMainView.BeginInvoke, reaches the entity's general list view through
 * ProcessEntityView and ProcessView. It tries ever stronger ways to focus the row: direct focus,
 * an entity-item focus service, template mode and finally a code filter, asserting at the end that
 * the row is focused.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.App.Mvc.Controllers;
using Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Templates.MessageBroker;
using Allalio.Bf.Client.Mvc.Templates.Views;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.Templates;
using Allalio.Bf.Client.Mvc.Views.Templates.MessageBroker;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.Reports.Templates;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.UrlHandlers
{
    /// <summary>
    /// Only URLs whose code part is one to five Latin letters followed by at least one digit match;
    /// the named group code carries that part.
    /// </summary>
    [MvcUrlHandler(@"^pritenex://findentity/(?<code>[a-zA-Z]{1,5}[0-9]+)$")]
    public class BfcFindEntityCommandUrlHandler : BfcBaseUrlEntityCommandHandler
    {
        private static readonly string pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName
            (i => i.Template);

        /// <summary>
        /// Name of the Code property of IBfEntityCodeSupport, compared with filter item names to
        /// decide whether the view can be filtered by entity code.
        /// </summary>
        private static readonly string propertyCode = ReflectOn<IBfEntityCodeSupport>.GetPropertyName
            (i => i.Code);

        [Inject]
        public IKernel Kernel { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        /// <summary>
        /// Only the general list view for the entity behind the URL's code is needed here, so the
        /// resolved id and archive flag are discarded.
        /// </summary>
        protected override ICfgView DoFindTargetView(string url)
        {
            string metaname;
            Guid entityItemId;
            bool иsArchive;

            GetEntityId(GetCode(GetMatchResults(url)), out metaname, out entityItemId, out иsArchive);
            ICfgView view = FindGeneralListView(ClientViewsConfiguration, metaname);
            return view;
        }

        protected override void DoHandle(Match match)
        {
            string metaname;
            Guid entityItemId;
            bool иsArchive;
            string code = GetCode(match);

            GetEntityId(code, out metaname, out entityItemId, out иsArchive);

            // When the entity is archived and archive mode is off, the user must confirm switching
            // the mode on; declining ends handling without looking for the entity.
            if (
                (иsArchive
                 && !ClientViewsConfiguration.UserOptions().GeneralUserOptions().ArchMode))
            {
                if (MessagingService.ShowConfirmation
                        ("To find the entity need to change acrhive mode. \nDo you want to continue?"))
                {
                    // Assigns the archive flag, which is true in this branch, so archive mode ends
                    // up on.
                    ClientViewsConfiguration.UserOptions().GeneralUserOptions().ArchMode = иsArchive;
                }
                else
                {
                    return;
                }
            }

            DoHandleInternal(metaname, entityItemId, code);
        }

        private void DoHandleInternal(string metaname, Guid entityItemId, string code)
        {
            MvcCheckTopViewIsMainView.BeginInvoke
                (() =>
                     {
                         // If the list view is already shown, TryFindEntity selects and focuses
                         // the row at once; if a switch is needed, the next-focus provider is
                         // primed instead, with the id as next focus and as the only selected
                         // value.
                         IMvcBaseView view = ProcessEntityView
                             (
                                 ClientViewsConfiguration,
                                 metaname,
                                 false,
                                 (v) => TryFindEntity(v, entityItemId),
                                 (v) =>
                                 v.FindService<IMvcViewNextFocusAndSelectValueProvider>().With
                                     (
                                         i =>
                                             {
                                                 i.NextFocusId = entityItemId;

                                                 i.SelectionClear();
                                                 i.SelectionAddValue(entityItemId);
                                             }));

                         view.With(i => i.MakeViewFocused());

                         IMvcViewFocuseSupport focuseSupport = view as IMvcViewFocuseSupport;

                         // The later checks need a view that answers focus queries, since IsFound
                         // reads focuseSupport directly.
                         MvcBaseUrlHandler.Assert(focuseSupport != null, string.Empty);

                         // Each following step runs only if the earlier ones left the entity
                         // unfocused; any success returns at once.
                         if (IsFound(focuseSupport, entityItemId))
                         {
                             return;
                         }

                         if (view.FindService<IBfcEntityItemViewFocuseSupport>().With
                                 (i => i.SetFocuseByEntityItemId(entityItemId)))
                         {
                             return;
                         }

                         // For template-supporting views, the template item storage is queried by
                         // Id with security checks off. The first column of the first result row
                         // becomes the template id, and tid stays Guid.Empty when no row comes
                         // back.
                         if (view.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>())
                         {
                             Guid tid = Guid.Empty;
                             IAllalioConfiguration configuration = view.ViewInfo.Configuration;
                             DevExpress.Data.Filtering.CriteriaOperator f;

                             f = DevExpress.Data.Filtering.Criteria.Build<IBfBaseEntityItem>
                                 (i => i.Property(j => j.Id).Eq(entityItemId));

                             Connection
                                 .WrapSendCommand(configuration.DatabaseId(), p =>
                                 {
                                     var storage = new BfdDalStorageFactory(p).
                                         CreateStorage(ReflectOn<IBfEntityTemplateItem>.Type);

                                     tid = storage.ExecuteSelectQuery(f, false, BfdExecuteOptions.SecurityCheckOff).Table.
                                         FirstOrDefault().With(j => j[0].As<Guid>());
                                 }, false);

                             IBfcEntityListTemplateModeController controller = view.FindService<IBfcEntityListTemplateModeController>();

                             if (controller != null)
                             {
                                 // A known template id switches the list into that template's
                                 // mode, focuses the row and stops; otherwise an active template
                                 // mode (non-null TemplateId) is closed so the plain list shows,
                                 // and handling stops only if the row is then focused.
                                 if (tid != Guid.Empty)
                                 {
                                     controller.SetupTemplateMode(tid);
                                     (view as IMvcTableView).With(i => i.SetFocuseWithSelect(entityItemId));
                                     return;
                                 }
                                 else if (controller.TemplateId != null)
                                 {
                                     controller.CloseTemplateMode(true);
                                     (view as IMvcTableView).With(i => i.SetFocuseWithSelect(entityItemId));

                                     if (IsFound(focuseSupport, entityItemId))
                                     {
                                         return;
                                     }
                                 }
                             }
                         }

                         // Last attempt: if the view's filter items, base ones included, offer the
                         // Code property, a user filter on the upper-cased code is applied and the
                         // view is updated before the final check.
                         ICfgFilterItem[] filterItems = view.ViewInfo.FilterItems().ItemsWithBase(true);

                         if (filterItems.Any(i => i.Name == propertyCode))
                         {
                             CriteriaOperator filter = Criteria.Build<IBfEntityCodeSupport>
                                 (i => i.Property(j => j.Code).Eq(code.ToUpperInvariant()));
                             ((IMvcTableView)view).SetViewUserFilter(filter, true);
                             ViewUpdatingStrategy.Update(view);
                         }

                         // If the entity is still not focused, the assertion fails with the
                         // localized EntityWithCodeDoesntExist text formatted with the code.
                         MvcBaseUrlHandler.Assert(IsFound(focuseSupport, entityItemId),
                                                  ClientViewsConfiguration.GetStringValueOrDefault
                                                      ("EntityWithCodeDoesntExist").FormatEx(code));
                     });
        }

        /// <summary>
        /// Looks up the entity's general list view by metaname, asserts that it exists and hands it
        /// to ProcessView, returning whichever view ends up current.
        /// </summary>
        public static IMvcBaseView ProcessEntityView
            (
            IBfcDatabaseClientViewsConfiguration clientViewsConfiguration,
            string metaname,
            bool forceSwitchToMainView,
            Action<IMvcBaseView> actionWithoutSwitch,
            Action<IMvcBaseView> actionOnSwitch)
        {
            ICfgView generalListView = FindGeneralListView(clientViewsConfiguration, metaname);
            MvcBaseUrlHandler.Assert(generalListView != null, string.Empty);

            return ProcessView
                (generalListView, forceSwitchToMainView, actionWithoutSwitch, actionOnSwitch);
        }

        public static IMvcBaseView ProcessView
            (
            ICfgView generalListView,
            bool forceSwitchToMainView,
            Action<IMvcBaseView> actionWithoutSwitch,
            Action<IMvcBaseView> actionOnSwitch)
        {
            // A view not available for the main form cannot be switched to, so forcing is dropped
            // and only an already visible sub view or additional view can be used.
            if (!generalListView.AvailableForMainForm)
            {
                forceSwitchToMainView = false;
            }

            // The view in the main form's template control is the starting point; if it already is
            // the target, actionWithoutSwitch runs on it directly.
            IMvcBaseView currentView = MvcFormService.MainForm.TemplateControl.With(i => i.Template.View);

            if (currentView.ViewInfo != generalListView)
            {
                IMvcBaseView subView = (currentView as IMvcSubViewSupport).With
                    (i => i.SubViews.FirstOrDefault(j => j.ViewInfo == generalListView));

                IMvcAdditionalViewService additionalViewService =
                    currentView.FindService<IMvcAdditionalViewService>();
                IMvcAdditionalView additionalView = additionalViewService.With
                    (i => i.Views.FirstOrDefault(j => j.ViewInfo == generalListView));

                // Order of preference when the target is not current: a visible sub view, then a
                // visible additional view (activated by name first), then switching the main form,
                // where actionOnSwitch gets the new view and only data is updated. Forcing skips
                // the first two. If none applies, the starting view is returned and neither action
                // runs.
                if ((!forceSwitchToMainView
                     && (subView != null && subView.IsVisible())))
                {
                    currentView = subView;

                    actionWithoutSwitch(currentView);
                }
                else if ((!forceSwitchToMainView
                          && (additionalView != null && additionalView.AdditionalViewVisible)))
                {
                    additionalViewService.ActivateAdditionalView(additionalView.ViewInfo.ViewName);

                    currentView = additionalView.View;
                    actionWithoutSwitch(currentView);
                }
                else if (generalListView.AvailableForMainForm)
                {
                    currentView = currentView.SwitchToView
                        (
                            generalListView,
                            false, 
                            v => 
                                {
                                actionOnSwitch(v);
                                },
                            MvcCreatingStrategyUpdateKind.OnlyData);
                }

            }
            else
            {
                actionWithoutSwitch(currentView);
            }

            return currentView;
        }

        /// <summary>
        /// Selects, focuses and scrolls to the row with the given id, each step only on views that
        /// implement the matching interface.
        /// </summary>
        private static void TryFindEntity(IMvcBaseView view, Guid entityItemId)
        {
            (view as IMvcViewSelectSupport).With(i => i.SetSelection(new[] { entityItemId }));
            (view as IMvcViewFocuseSupport).With(i => i.SetFocus(entityItemId));
            (view as IMvcViewFocuseSupport).With(i => i.MakeFocusedVisible());
        }

        /// <summary>
        /// True only when a row is focused and its Guid key equals the id; with no focused row the
        /// key is not read.
        /// </summary>
        private static bool IsFound(IMvcViewFocuseSupport focuseSupport, Guid entityItemId)
        {
            return focuseSupport.HasFocusedValue() &&
                   focuseSupport.GetFocusedKeyValue<Guid>() == entityItemId;
        }

        /// <summary>
        /// Maps the metaname to its table configuration and returns that entity's general list
        /// view, which can be null, as ProcessEntityView asserts.
        /// </summary>
        public static ICfgView FindGeneralListView
            (IBfcDatabaseClientViewsConfiguration clientViewsConfiguration, string metaname)
        {
            ICfgTable cfgEntityInfo = clientViewsConfiguration.GetEntityInfoByMetaName(metaname);
            ICfgView generalListView = cfgEntityInfo.FindGeneralListView();

            return generalListView;
        }
    }
}
