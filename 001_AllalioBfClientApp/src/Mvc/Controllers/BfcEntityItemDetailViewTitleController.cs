/*
 * Builds the caption of a top-level entity detail view by handling the GetCaption event. In
 * multiple edit it writes the entity name followed by the sorted codes of all edited items. For a
 * single edited row it fills suffix slots for edit lock, template and archive state. These go to
 * the view suffixes when the view is the main view and to the template suffixes otherwise. When
 * the view is not the main view, it also sets the template caption from the view caption and the
 * item's code or title. The handler marks the template caption as handled on every path that does
 * not return early.
 */
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components;
using Allalio.Components.DataObject;
using Allalio.Bf.Configuration;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController]
    public class BfcEntityItemDetailViewTitleController : MvcBaseController
    {
        /// <summary>
        /// Name of the Template property, resolved once in the static constructor and used to read
        /// the template value from the data object by name.
        /// </summary>
        private static readonly string pTemplate;

        static BfcEntityItemDetailViewTitleController()
        {
            pTemplate = ReflectOn<IDBfEntityTemplateSupport>.GetPropertyName(k => k.Template);
        }

        #region Checker
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Only detail views with an entity item defined and no parent view get this
                // controller.
                return view.ViewInfo.IsEntityItemDefined() && view.IsDetailView() && view.ParentView == null;
            }
        }
        #endregion

        [Inject]
        public IMvcDetailViewGeneralController DetailViewGeneralController { get; set; }

        /// <summary>
        /// Optional, so this can be null; the multiple-edit branch returns early when it is
        /// missing.
        /// </summary>
        [Optional]
        [Inject]
        public IBfcBaseDetailViewGeneralEntityItemController DetailViewGeneralEntityItemController { get; set; }

        private string modeLockedString;

        private IMvcDetailView DetailView { get { return (IMvcDetailView)View; } }

        public override void Initialize()
        {
            base.Initialize();

            // Localized lock label, read once at initialization and reused for every caption
            // request.
            modeLockedString = GetString("EditMode_Lock");
        }

        /// <summary>
        /// Each index is a slot constant from BfcViewSufixes, so each kind of suffix writes only
        /// its own slot.
        /// </summary>
        private void AddSuffix(GetCaptionEventArgs ea, int index, string val)
        {
            if (View.IsMainView())
            {
                ea.ViewCaptionSufixes[index] = val;
            }
            else
            {
                ea.TemplateCaptionSufixes[index] = val;
            }
        }

        [Subscribe(MvcEventKeys.GetCaption)]
        private void DoGetCaption(object o, GetCaptionEventArgs ea)
        {
            if (View.IsDetailViewMultipleEdit())
            {
                if (DetailViewGeneralEntityItemController == null)
                    return;

                var s = GetString("MultipleEditOfEntity").FormatEx(View.ViewInfo.EntityItemInfo().DisplayName);
                // Codes are sorted before joining, e.g. items coded B and A give "A,B".
                ea.TemplateCaption = "{0} - {1}".FormatEx(s, DetailViewGeneralEntityItemController.EntityItemInfos.Select(i => i.Code).OrderBy(i => i).JoinStrings(",").Cut(100));
                ea.HandledTemplateCaption = true;
            }
            else
            {
                // These early returns leave HandledTemplateCaption unset, so no caption is claimed
                // outside edit state, without a row, or when the general controller found on the
                // view is in Create state.
                if (View.ViewState != MvcViewState.Edit ||
                    DetailView.DataRow == null ||
                    DetailView.FindService<IMvcDetailViewGeneralController>().With(i => i.State == MvcDetailViewState.Create))
                    return;

                if (DetailViewGeneralController.State == MvcDetailViewState.Edit && !DetailViewGeneralController.IsNew)
                {
                    // The lock suffix is added only while editing an existing item whose
                    // EditPriority is at most 100.
                    if ((DetailView.DataRow as IBfBaseEntityItem).With(i => i.EditPriority <= 100))
                    {
                        AddSuffix(ea, BfcViewSufixes.ENTITY_LOCK, "[{0}]".FormatEx(modeLockedString));
                    }
                }

                var cfgEntityItemInfo = View.ViewInfo.EntityItemInfo();

                string eCode = (DetailView.DataRow as IBfEntityCodeSupport).With(i => i.Code);
                // When the row has no code of its own, the code of the first edited entity info is
                // used instead.
                if (eCode.IsNullOrEmpty())
                {
                    eCode = DetailViewGeneralEntityItemController.With(i => i.EntityItemInfos.FirstOrDefault().Code);
                }

                if (DetailView.DataRow is IDBfEntityTemplateSupport)
                {
                    // Reads the template lookup through the property name cached in pTemplate.
                    var template = ((AllalioBaseDataObject)(object)DetailView.DataRow).Get<AllalioLookupValue>(pTemplate);
                    if (!template.IsEmpty)
                    {
                        AddSuffix(ea, BfcViewSufixes.ENTITY_TEMPLATE, GetString("STR_TemplateDVCaption").FormatEx(template));
                    }
                }

                if (View.IsDetailViewSingleEdit())
                {
                    // The archived mark applies only to single edit of a root entity whose first
                    // info is archived.
                    if (DetailViewGeneralEntityItemController.With(i => i.EntityItemInfos.FirstOrDefault().Archive) && cfgEntityItemInfo.IsRoot())
                    {
                        AddSuffix(ea, BfcViewSufixes.ENTITY_ARCHIVED, GetString("STR_Archived"));
                    }
                }

                if (!View.IsMainView())
                {
                    if (DetailViewGeneralEntityItemController != null && !DetailViewGeneralEntityItemController.IsNew && !cfgEntityItemInfo.IsRoot())
                    {
                        // An owner that is the main view, or that shows a different entity item,
                        // gives "Caption - Title"; otherwise the code is shown in brackets.
                        if (View.OwnerView.With(i => i.IsMainView() || (i.ViewInfo.IsEntityItemDefined() && i.ViewInfo.EntityItemInfo() != cfgEntityItemInfo), true))
                        {
                            var title = DetailViewGeneralEntityItemController.With(i => i.EntityItemInfos.FirstOrDefault().Title);
                            ea.TemplateCaption = string.Format("{0} - {1}", View.ViewInfo.Caption, title);
                        }
                        else
                        {
                            ea.TemplateCaption = string.Format("{0} [{1}]", View.ViewInfo.Caption, eCode);
                        }
                    }
                    else
                    {
                        // With caption "Order" and code "A1", a root entity gives "Order - A1" and
                        // a non-root one gives "Order [A1]".
                        ea.TemplateCaption = cfgEntityItemInfo.IsRoot()
                            ? string.Format("{0} - {1}", View.ViewInfo.Caption, eCode)
                            : string.Format("{0} [{1}]", View.ViewInfo.Caption, eCode);
                    }
                }
            }

            ea.HandledTemplateCaption = true;
        }
    }
}
