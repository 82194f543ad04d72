/*
 * Decides whether the additional detail view for users or roles may be shown, by checking the kind
 * of the selected or focused role against the view type. Initialize records whether the host view
 * shows users or roles, and the CanActivate handler uses those flags to choose the rule. GetKind
 * reads each role's kind through a property name resolved once in the static constructor. When the
 * view is initialized, the template socket is set up with captions shown when mixed kinds are
 * selected.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Permissions;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
    [MvcController]
    class BfcRolesAndUrersAdditionalDetailViewActivationController : MvcBaseController
    {
        /// <summary>
        /// Set once in Initialize from the host view's type; the CanActivate handler relies on
        /// them, so it must not run before Initialize.
        /// </summary>
        bool isRoleView;
        bool isUserView;
        /// <summary>
        /// Name of the role-kind property, filled by the static constructor before any instance or
        /// GetKind call can use it.
        /// </summary>
        static readonly string pKind;

        public override void Initialize()
        {
            base.Initialize();

            isUserView = View.ViewInfo.IsViewOf<IDBfUser>();
            isRoleView = View.ViewInfo.IsViewOf<IDBfRole>();
        }

        [Subscribe(MvcEventKeys.DoAdditionalView_CanActivate2)]
        void DoAdditionalView_CanActivate(object sender, MvcAdditionalViewCanActivateEventArgs ea)
        {
            // In multiple-edit mode, the handler returns without setting CanActivate unless the
            // check reports more than one selected object.
            if (View.IsDetailViewMultipleEdit())
                if (!
                        ((object[])ea.SelectedDataObjects)
                        .With(i => i.Count() > 1)
                    )
                    return;

            if (isUserView)
            {
                // User views accept several selected roles only if every one is a Group, while a
                // single focused role only needs to not be Composite. Any non-role object yields
                // false.
                if (View.IsDetailViewMultipleEdit())
                    ea.CanActivate.SetItemValue(ThisClassId,
                            ((object[])(ea.SelectedDataObjects)).All(i =>
                                    (i is IDBfRole) ?
                                        GetKind(i) == BfRoleKind.Group
                                    :
                                        false
                                )
                        );
                else
                    ea.CanActivate.SetItemValue(ThisClassId,
                            (ea.FocusedDataObject is IDBfRole) ?
                                GetKind(ea.FocusedDataObject) != BfRoleKind.Composite
                            :
                                false
                        );
            }
            else if (isRoleView)
            {
                // Role views accept the selection only if every selected or focused object is a
                // Composite role. For example, selecting one Group role and one Composite role
                // gives false.
                if (View.IsDetailViewMultipleEdit())
                    ea.CanActivate.SetItemValue(ThisClassId,
                            ((object[])(ea.SelectedDataObjects)).All(i =>
                                    (i is IDBfRole) ?
                                        GetKind(i) == BfRoleKind.Composite
                                    :
                                        false
                                )
                        );
                else
                    ea.CanActivate.SetItemValue(ThisClassId,
                            (ea.FocusedDataObject is IDBfRole) ?
                                GetKind(ea.FocusedDataObject) == BfRoleKind.Composite
                            :
                                false
                        );
            }
        }

        /// <summary>
        /// A null object gives a null kind, which never equals a BfRoleKind, so the comparisons
        /// above treat it as not matching.
        /// </summary>
        static BfRoleKind? GetKind(object i)
        {
            return ((i == null) ?
                    default(BfRoleKind?)
                :
                    ((AllalioBaseDataObject)i).Get<AllalioEnumValue>(pKind).ToValue<BfRoleKind>()
                );
        }

        [Subscribe(MvcEventKeys.DoView_Initialized2)]
        void DoView_Initialized(object sender, EventArgs ea)
        {
            // The under text warns that different kinds of objects were selected. The image is
            // hidden when empty.
            View.Template.Services.Service<IMvcMultipleTemplateControlSocket>()
                .With(i =>
                    {
                        i.HideImageIfEmpty = true;

                        i.DefaultCaption = GetString("DetailInformation");
                        i.UnderText = GetString("YouHaveSelectedDifferentKindOfObjects");
                    }
                );
        }

        static BfcRolesAndUrersAdditionalDetailViewActivationController()
        {
            // Resolved through a property expression, so renaming RoleKind keeps this name in
            // step.
            pKind = ReflectOn<IDBfRole>.GetPropertyName(j => j.RoleKind);
        }

        class Checker : IChecker
        {
            /// <summary>
            /// Attaches only to additional detail views whose view info is of users or roles.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsDetailView() &&
                        view.IsAdditionalView() &&
                            (
                                view.ViewInfo.IsViewOf<IDBfUser>() ||
                                view.ViewInfo.IsViewOf<IDBfRole>()
                            )
                        ;
            }
        }
    }
}
