/*
 * Puts an entity grid or tree view into a mode that shows only the records of one template, and
 * takes it back out. SetupTemplateMode stores the template id, which saves and clears the user's
 * filter. It then fetches the template's name and entity info and refreshes the view.
 * CloseTemplateMode and view deactivation restore the saved filter. While the mode is on, the
 * subscribed handlers narrow the hard filter to that template, prefill the template field of new
 * records, add a caption suffix, set permission flags from the fetched entity info and veto single
 * detail in-place editing.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
    [MvcController]
    public class BfcEntityListTemplateModeController : MvcBaseController, IBfcEntityListTemplateModeController
    {
        [Inject]
        public IMvcRefreshingFilterParameters FilterParameters { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IBfcEntityViewPermissionController EntityViewPermissionController { get; set; }

        [MvcAction("General view commands", "Close template edit mode")]
        [Inject]
        [AllalioImage("Close")]
        public MvcSimpleAction ActionCloseTemplateMode { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            SetupSimpleAction(ActionCloseTemplateMode, DoActionCloseTemplateModeExecute, DoActionCloseTemplateModeUpdate);
        }

        public bool CanActionCloseTemplateMode { get { return TemplateMode; } }

        /// <summary>
        /// The close action is enabled and visible only while template mode is on, keyed by this
        /// class's id; the execute handler checks the same condition again.
        /// </summary>
        void DoActionCloseTemplateModeUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionCloseTemplateMode);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, CanActionCloseTemplateMode);
        }

        void DoActionCloseTemplateModeExecute(object sender, EventArgs ea)
        {
            if (!CanActionCloseTemplateMode) return;

            CloseTemplateMode();
        }

        [Subscribe(MvcEventKeys.View_Mvc_Controllers_BfcEntityViewInplaceEditorController_AllowSingleDetailViewInplaceMode)]
        void DoEdit_AllowSingleDetailViewInplaceMode(object sender, MvcAllowSingleDetailViewInplaceModeEventArgs ea)
        {
            // Combined with &= so this controller can only refuse in-place mode, never grant it
            // after another subscriber has refused.
            ea.Allow &= !TemplateMode;
        }

        [Subscribe(MvcEventKeys.Method_Mvc_MvcBaseView_Deactivate)]
        void DoView_Deactivate(object sender, EventArgs ea)
        {
            // The filter is restored before the id is cleared, because assigning null to
            // TemplateId never touches the filter itself.
            if (TemplateMode) RestoreFilter();

            TemplateId = null;
            TemplateName = String.Empty;
        }

        public Guid? TemplateId 
        {
            get 
            {
                return templateId;
            }
            private set
            {
                // Reassigning the same id returns here, so the saved filter is not overwritten and
                // the user filter is not cleared again.
                if (templateId == value) return;

                if (value.HasValue && value.Value != Guid.Empty)
                {
                    (View as IMvcTableView).With(i =>
                    {
                        // Only the filter from before template mode is kept. Switching straight
                        // from template A to B leaves oldFilter as the pre-A filter while clearing
                        // the user filter again. Assigning null or Guid.Empty skips this block, so
                        // callers restore the filter themselves.
                        if ((this.templateId ?? Guid.Empty) == Guid.Empty)
                            oldFilter = i.CurrentLayout().GetViewUserFilter();
                        i.SetViewUserFilter(null);
                    });
                }

                templateId = value;
            }
        }

        public String TemplateName { get; private set; }

        void RestoreFilter()
        {
            (View as IMvcTableView).With(i => i.SetViewUserFilter(oldFilter, !oldFilter.IsNullReference()));
            oldFilter = null;
        }

        public void CloseTemplateMode(Boolean withUpdate = true)
        {
            // Clearing the id first makes TemplateMode false. The update below then loads rows
            // without a template, and the template permission handler no longer sets the flags.
            TemplateId = null;
            RestoreFilter();

            // With withUpdate false, the refresh and focus are skipped, but the permission flags
            // are still reset.
            if (withUpdate)
                ViewUpdatingStrategy.Update();

            EntityViewPermissionController.InitPermissionsFlags();

            if (withUpdate)
                View.MakeViewFocused();
        }

        public void SetupTemplateMode(Guid id)
        {
            TemplateId = id;

            // The template's name (for the caption) and its entity info (for the permission
            // flags) are read before the update that uses them.
            Connection.WrapSendCommand(Configuration.DatabaseId(), ctx =>
            {
                // Selects only the name column from the template table, filtered by
                // TemplateByIdCriteria; SetupTemplates reads the result into TemplateName.
                ctx.SendSelectData(Guid.Empty, new BfdSelectQuery(Configuration.GetEntityInfo<IDBfEntityTemplate>().RootEntityItemInfo().TableInfo.Name,
                    new object[] { (Func<IAllalioCriteriaProvider<IDBfEntityTemplate>, object>)TemplateNameColumn })
                {
                    Criteria = (Func<IAllalioCriteriaProvider<IDBfEntityTemplate>, object>)TemplateByIdCriteria
                }, SetupTemplates);
                // DoEntityInfo stores the returned entity info, which
                // DoSetupEntityViewPermissionFlags reads when the flags are initialised below.
                ctx.AddCommand(new BfdCommandGetEntityInfo(id), DoEntityInfo);
            }, false);

            ViewUpdatingStrategy.Update();
            
            EntityViewPermissionController.InitPermissionsFlags();

            View.MakeViewFocused();
        }

        /// <summary>
        /// A Guid.Empty id counts as off, matching the check in the setter.
        /// </summary>
        public Boolean TemplateMode { get { return TemplateId != null && TemplateId.Value != Guid.Empty; } }

        [Subscribe(MvcEventKeys.View_Mvc_Controllers_BfcEntityEditActionsController_AddActionInitialValuesCustomization)]
        void DoEditActionsController_AddActionInitialValuesCustomization(object sender, MvcAddActionInitialValuesCustomizationEventArgs ea)
        {
            if (!TemplateMode) return;

            // Multiple edit and existing records are left alone; only a single new record gets the
            // template.
            if (ea.DetailViewInfo.IsDetailViewMultipleEdit() || !ea.IsNew) return;

            if (ea.DetailViewInfo.Items().Items().All(i => i.Name != pTemplate)) return;

            // A key may be the property name itself or a BfdQueryField whose Name matches. In
            // either case a value already present is kept.
            if (ea.InitialFieldValues.Keys.Any(i => pTemplate.Equals(i) || pTemplate.Equals(i.As<BfdQueryField>().With(j => j.Name))))
                return;

            ea.InitialFieldValues[pTemplate] = TemplateId.Value;
        }

        /// <summary>
        /// Name of the Template property, used both as a detail view item name and as an
        /// initial-value key.
        /// </summary>
        static readonly String pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName(i => i.Template);

        private Nullable<Guid> templateId;
        private DevExpress.Data.Filtering.CriteriaOperator oldFilter;

        [Subscribe(MvcEventKeys.View_Mvc_Controllers_BfcViewDataRefreshingController_PrepareUpdateDataSource)]
        void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, EventArgs ea)
        {
            if (TemplateMode)
            {
                // Only rows of the active template are shown, ANDed into whatever hard filter is
                // already set.
                FilterParameters.HardFilter &= Criteria.Build<IDBfEntityTemplateSupport>(i => i.Property(j => j.Template).Eq(TemplateId.Value));
                return;
            }

            // Outside template mode, rows tied to any template are hidden by default.
            var f = Criteria.Build<IDBfEntityTemplateSupport>(i => i.Property(j => j.Template).IsNull());

            var rootRow = View.GetRootDetailViewDataRow<AllalioBaseDataObject>(false);

            // A lookup opened from a record that belongs to a template shows that template's rows
            // instead. For example, a root row whose Template lookup id is G gives Template = G,
            // while an empty id keeps the IsNull filter.
            if (View.IsLookupView() && rootRow != null && rootRow is IDBfEntityTemplateSupport)
            {
                var tmpl = rootRow.Get<AllalioLookupValue>(pTemplate);

                if (tmpl.Id.As<Guid>() != Guid.Empty)
                {
                    var tid = rootRow.Get<AllalioLookupValue>(pTemplate).Id.As<Guid>();

                    f = Criteria.Build<IDBfEntityTemplateSupport>(i => i.Property(j => j.Template).Eq(tid));
                }
            }

            FilterParameters.HardFilter &= f;
        }

        [Subscribe(MvcEventKeys.View_Mvc_Controllers_BfcViewCaptionController_GetCaption)]
        void DoView_GetCaption(object sender, GetCaptionEventArgs ea)
        {
            if (!TemplateMode) return;

            // Marks the caption as handled and adds a suffix built from the localized STR_Template
            // format and the fetched template name.
            ea.HandledViewCaption = true;

            ea.ViewCaptionSufixes[BfcViewSufixes.ENTITY_TEMPLATE] = GetString("STR_Template").FormatEx(TemplateName);
        }

        [Subscribe(MvcEventKeys.View_Mvc_Controllers_BfcEntityViewPermissionController_SetupEntityViewPermissionFlags)]
        void DoSetupEntityViewPermissionFlags(object sender, BfcSetupEntityViewPermissionFlagsEventArgs ea)
        {
            if (!TemplateMode) return;

            // Create, edit and delete all follow whether the template's entity is editable, while
            // viewing stays allowed. templateInfo is the value that DoEntityInfo stored during
            // SetupTemplateMode.
            ea.AllowCreate = templateInfo.IsEntityEditable;
            ea.AllowEdit = templateInfo.IsEntityEditable;
            ea.AllowDelete = templateInfo.IsEntityEditable;
            ea.AllowView = true;
        }

        class Checker : IChecker
        {
            /// <summary>
            /// Attaches this controller only to grid or tree views whose entity supports templates.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return (view.IsGridView() || view.IsTreeView())
                    && view.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>();
            }
        }

        void SetupTemplates(BfdSelectQueryResult i)
        {
            // The name is column 0 of the first row, since name is the only column the query
            // requested.
            TemplateName = i.Table.FirstOrDefault().With(j => j[0] as String);
        }

        DevExpress.Data.Filtering.CriteriaOperator TemplateByIdCriteria(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            // Relies on TemplateId having a value, which SetupTemplateMode assigns before sending
            // the query.
            return i.Property(j => j.Id).Eq(TemplateId.Value);
        }

        static DevExpress.Data.Filtering.CriteriaOperator TemplateNameColumn(IAllalioCriteriaProvider<IDBfEntityTemplate> i)
        {
            return i.Property(j => j.Name);
        }

        private BfdEntityInfo templateInfo;

        void DoEntityInfo(object r)
        {
            templateInfo = (BfdEntityInfo)r;
        }
    }
}
