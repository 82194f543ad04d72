/*
 * Manages the grid of entity templates shown as an additional view under an owner view of
 * IDBfEntityTemplateSupport entities. Template edit mode belongs to an
 * IBfcEntityListTemplateModeController fetched from the owner view and cached until deactivation.
 * This controller enters edit mode after an add, on an action or on a double-click, and leaves it
 * on a double-click of the active row or when that template is deleted. Rows are styled from that
 * state: the active template is bold and templates with no items are grayed. Duplicating a
 * template asks the server for a new key and the template's original items, copies those items to
 * the new key, then focuses the new row and opens edit mode on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Ninject.Core;
using System.Windows.Forms;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.UsageMonitor;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Client.App.Mvc.Controllers;
using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
using System.Drawing;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Boards;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Dtl.Interfaces;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Connection.Packets.Config;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration.Data;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
    [MvcController]
    public class BfcEditTemplateActionController : MvcBaseGridViewController
    {
        // IDBfEntityTemplateSupport template
        private static readonly string pTemplate = ReflectOn<IDBfEntityTemplateSupport>.
            GetPropertyName(i => i.Template);
        // IDBfEntityTemplate entityMetaName
        private static readonly string pEntityMetaName = ReflectOn<IDBfEntityTemplate>.GetPropertyName(i =>
            i.EntityMetaName);
        
        /// <summary>
        /// Lazily filled by TemplateModeController and cleared on deactivation.
        /// </summary>
        private IBfcEntityListTemplateModeController templateModeController;

        [Inject, MvcAction("General view commands", "Open template edit mode"), AllalioImage("entity_template_open")]
        public MvcSimpleAction ActionEditTemplateContent { get; set; }
        [Inject, MvcAction("General view commands", "Duplicate Template...", Flags = MvcActionFlags.CanPlaceOnStrip),
            AllalioImage("duplicate_entity")]
        public MvcSimpleAction ActionDuplicateTemplate { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            // The update handlers recompute Enabled from the Can* properties, keyed by
            // ThisClassId.
            SetupSimpleAction(ActionEditTemplateContent, DoActionEditTemplateContentExecute, 
                DoActionEditTemplateContentUpdate);
            SetupSimpleAction(ActionDuplicateTemplate, DoActionDuplicateTemplateExecute,
                DoActionDuplicateTemplateUpdate);

            View.ControlGridView.OptionsView.ShowHorzLines = false;
            View.ControlGridView.OptionsView.ShowVertLines = false;
        }

        // Events support

        [Subscribe(MvcEventKeys.MvcViewGrid_RowCellStyle)]
        void DoGridView_RowCellStyle(object sender, RowCellStyleEventArgs ea)
        {
            // Negative handles are not data rows and have no template object.
            if (ea.RowHandle < 0)
            {
                return;
            }
            var rowObject = View.GetDataObject(ea.RowHandle) as IDBfEntityTemplate;
            // A row with no template object, or with an empty id, is left unstyled.
            var templateId = rowObject.With(i => i.Id);
            if (templateId == Guid.Empty)
            {
                return;
            }

            if (TemplateModeController.TemplateMode)
            {
                // TemplateId is read with Value here, so template mode being on is taken to mean
                // an id is set.
                if (templateId == TemplateModeController.TemplateId.Value)
                {
                    // Returning here keeps the active template bold even when it has no items, so
                    // it is never grayed.
                    ea.Appearance.Font = AllalioFontDictionary.GetBoldFontDef((Font)ea.Appearance.Font);
                    return;
                }
            }

            // A template with no items is grayed; CanActionDuplicateTemplate also refuses such
            // templates.
            if (rowObject.ItemsCount == 0)
            {
                ea.Appearance.ForeColor = AllalioColors.GrayedTextColor;
            }
        }

        [Subscribe(MvcEventKeys.MvcView_MouseDoubleClick)]
        void DoView_MouseDoubleClick(object sender, MouseEventArgs ea)
        {
            if (View.IsLookupView())
            {
                return;
            }
            // Double-clicks with Ctrl/Shift/Alt held, on empty grid space, or with no focused row
            // are ignored.
            if (Control.ModifierKeys != Keys.None || View.IsEmptySpace(ea.X, ea.Y) ||
                !View.HasFocusedValue())
            {
                return;
            }
            // Comparing the nullable TemplateId with the focused key is false when no template is
            // active, so the else branch runs.
            if (TemplateModeController.TemplateMode && TemplateModeController.TemplateId ==
                View.GetFocusedKeyValue<Guid>())
            {
                TemplateModeController.CloseTemplateMode(true);
            }
            else
            {
                // Going through the action keeps its enabled check and records a double-click as
                // the source.
                ActionEditTemplateContent.DoExecute(AllalioActionExecuteSource.MouseDoubleClick);
            }
        }

        [Subscribe(MvcEventKeys.MvcView_DoAfterAdd)]
        void DoEdit_DoAfterAdd(object sender, EventArgs ea)
        {
            // A newly added template is put straight into edit mode, provided a row has focus.
            GotoTemplateEditMode();
        }

        IBfcEntityListTemplateModeController TemplateModeController
        {
            get
            {
                // Resolved from the owner view on first use after each activation.
                return templateModeController ?? (templateModeController = View.OwnerView.
                    GetService<IBfcEntityListTemplateModeController>());
            }
        }

        [Subscribe(MvcEventKeys.MvcView_Deactivate)]
        void DoView_Deactivate(object sender, EventArgs ea)
        {
            // Forces the controller to be fetched again from the owner view after the next
            // activation.
            templateModeController = null;
        }

        void GotoTemplateEditMode()
        {
            if (!View.HasFocusedValue())
            {
                return;
            }
            TemplateModeController.SetupTemplateMode((View.GetFocusedDataObject() as IBfBaseEntityItem).With(i => i.Id));
        }

        [Subscribe(MvcEventKeys.MvcView_DeletingEntity)]
        void DoEdit_DeleteingEntity(object sender, BfcDeletingEntityEventArgs ea)
        {
            if (TemplateModeController.TemplateMode)
            {
                // Deleting the template that is in edit mode closes the mode with false, unlike
                // the double-click close, which passes true.
                if (ea.SelectedIds.Contains(TemplateModeController.TemplateId.Value))
                {
                    TemplateModeController.CloseTemplateMode(false);
                }
            }
        }

        // Actions

        public bool CanActionEditTemplateContent
        {
            get
            {
                if (!View.HasFocusedValue())
                {
                    return false;
                }
                var templateId = TemplateModeController.TemplateId;
                // With no active template any focused row may be opened; otherwise only a
                // different one. Example: active id A, focused A gives false; focused B gives
                // true.
                if (templateId == null || templateId == Guid.Empty)
                {
                    return true;
                }
                return templateId.Value != View.GetFocusedKeyValue<Guid>();
            }
        }

        private void DoActionEditTemplateContentUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionEditTemplateContent);
        }

        private void DoActionEditTemplateContentExecute(object sender, EventArgs ea)
        {
            // Rechecked because DoExecute can be reached from a double-click or a direct call, not
            // only from an enabled button.
            if (!CanActionEditTemplateContent)
            {
                return;
            }
            GotoTemplateEditMode();
        }

        public bool CanActionDuplicateTemplate
        {
            get
            {
                if (!View.HasFocusedValue())
                {
                    return false;
                }
                // Only templates that already hold items can be copied; for example, an ItemsCount
                // of 0 disables the action.
                return ((IDBfEntityTemplate)View.GetFocusedDataObject()).ItemsCount > 0;
            }
        }

        private void DoActionDuplicateTemplateUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionDuplicateTemplate);
        }

        private void DoActionDuplicateTemplateExecute(object sender, EventArgs ea)
        {
            if (!CanActionDuplicateTemplate)
            {
                return;
            }
            // Shows the template's name in a localized yes/no question; a negative answer stops
            // here.
            if (!MessagingService.ShowLocalizedQuery("STR_DoYouWantToCreateACopyOfTemplate",
                ((IDBfEntityTemplate)View.GetFocusedDataObject()).Name))
            {
                return;
            }
            string[] duplicatedFieds = View.ViewInfo.EntityItemInfo().EntityInfo().DuplicateFields().
                Select(i => i.Name).ToArray();
            var sourceEntityInfo = View.OwnerView.ViewInfo.EntityItemInfo().EntityInfo();
            var additionalParameters = new Dictionary<string, object>();
            additionalParameters[pEntityMetaName] = sourceEntityInfo.MetaName;
            Guid[] itemIds = null;
            Guid tid = Guid.Empty;
            // Both commands go out in one WrapSendCommand call, and their result callbacks fill
            // tid and itemIds before it returns.
            Connection.WrapSendCommand(Configuration.DatabaseId(), cntx =>
            {
                var keysCommand = cntx.AddCommand<BfdSelectTreeKeysByCriteriaPackageData>(
                    new BfdSelectTreeKeysByCriteriaPackageData
                {
                    ViewId = EditView.GetConfiguredViewId()
                });
                // The key result becomes the id of the new template: items are copied to it, then
                // it is focused.
                keysCommand.OnReadDataResult = r => tid = (Guid)r;
                var itemsCommand = cntx.AddCommand<BfdSelectDataByCriteriaPackageData<IBfBaseEntityItem>>(
                    new BfdSelectDataByCriteriaPackageData<IBfBaseEntityItem>
                    {
                        ViewId = EditView.GetConfiguredViewId(),
                        Criteria = i => i.Property(pTemplate).Eq(View.GetFocusedKeyValue<Guid>())
                            & i.IsOriginal()
                    });
                // Takes the first column of each row as a Guid and drops empty ids.
                itemsCommand.OnReadDataResult = i => itemIds = i.Table.Select(j => j[0].As<Guid>()).
                    Where(j => j != Guid.Empty).ToArray();
            }, false);
            // Stops when no item ids came back, whether itemIds is null or an empty array.
            if (itemIds.With(i => i.Length) == 0)
            {
                return;
            }
            // Duplicate fields and the tree flag come from the owner entity's info; the lookup
            // values are empty and the context kind is General.
            var duplicateParams = new BfcDuplicateParams(itemIds,
                sourceEntityInfo.DuplicateFields().Select(i => i.Name).ToArray(), sourceEntityInfo.IsTreeEntity(),
                AllalioLookupValue.Empty, AllalioLookupValue.Empty, AllalioEntityLookupValue.Empty, null,
                new Dictionary<object, object>(), BfcDuplicateContextKind.General);
            // Copies the selected items under the new key tid.
            View.OwnerView.GetService<IBfcDuplicateEntityActionController>().DuplicateEntities(duplicateParams, 
                null, tid);
            // Focuses the new template row so that GotoTemplateEditMode opens it.
            View.SetFocuseWithSelect((object)tid);
            GotoTemplateEditMode();
        }

        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to a template grid shown as an additional view whose owner shows
                // entities that support templates.
                if (view.ViewInfo.IsViewGrid<IDBfEntityTemplate>() && view.IsAdditionalView())
                {
                    return view.OwnerView.With(i => i.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>());
                }
                return false;
            }
        }

        #endregion
    }
}
