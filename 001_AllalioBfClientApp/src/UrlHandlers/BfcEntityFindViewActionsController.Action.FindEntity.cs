/*
 * Provides the Find Entity and Open Entity commands for a view. Each action is enabled only while
 * the view reports a focused value and no CanFindEntity or CanViewEntity subscriber cancels. On
 * execution, a FindEntity or ViewEntity subscriber can take over first. Otherwise the action reads
 * an entity code from the view's services and passes a URL built from it to the kernel. Both
 * actions follow the same check, update and execute pattern.
 */
using System;
using System.ComponentModel;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

#region ALLALIO_ADDSPACE_ON_1_9 "<<>>"
  namespace Allalio.Bf.Client.App.UrlHandlers
  {
    public partial class BfcEntityFindViewActionsController
    {
        #region ActionFindEntity(Action)
        /// <summary>
        /// Represent 'Find entity' action
        /// </summary>
        [AllalioImage("entity_find")]
        [MvcActionAttribute("General view commands", "Find Entity")]
        [Inject]
        public MvcSimpleAction ActionFindEntity { get; set; }
        [Publish(BfcEntityActionEventKind.CanFindEntity)]
        public event CancelEventHandler CanFindEntity;
        /// <summary>
        /// Raised before <see cref="ActionFindEntity" /> opens the entity.
        /// This event subject to shared events routing
        /// </summary>
        [Publish(BfcEntityActionEventKind.FindEntity)]
        public event HandledEventHandler FindEntity;
        /// <summary>
        /// Check action enabled state
        /// </summary>
        public bool CanActionFindEntity
        {
            get
            {
                // A view that does not implement IMvcViewFocuseSupport casts to null here, and the
                // action is disabled only when the focus check comes back false.
                if ((View as IMvcViewFocuseSupport).With(i => i.HasFocusedValue()) == false) return false;
                if (CanFindEntity == null) return true;
                var ea = new CancelEventArgs(false);
                // All subscribers share one CancelEventArgs, so the Cancel value left after the
                // last handler runs decides the result; with no subscribers the action stays
                // enabled.
                CanFindEntity(this, ea);
                return ea.Cancel == false;
            }
        }
        /// <summary>
        /// Stores this controller's enabled value on the action keyed by ThisClassId, rather than
        /// assigning a single Enabled flag.
        /// </summary>
        private void DoActionFindEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionFindEntity);
        }
        private void DoActionFindEntityExecute(object sender, EventArgs ea)
        {
            // Execution re-evaluates the enabled rules itself instead of relying on the last
            // stored Enabled value.
            if (CanActionFindEntity == false) return;
            if (FindEntity != null)
            {
                var ev = new HandledEventArgs(false);
                FindEntity(this, ev);
                // A subscriber that sets Handled replaces the default navigation entirely.
                if (ev.Handled) return;
            }
            var code = FindEntityCode();
            // No view service supplied a non-empty code, so there is nothing to open.
            if (code.IsNullOrEmpty()) return;
            Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code));
        }
        #endregion ActionFindEntity
        #region ActionViewEntity(Action)
        [Publish(BfcEntityActionEventKind.CanViewEntity)]
        public event CancelEventHandler CanViewEntity;
        /// <summary>
        /// Raised before <see cref="ActionViewEntity" /> opens the entity.
        /// This event subject to shared events routing
        /// </summary>
        [Publish(BfcEntityActionEventKind.ViewEntity)]
        public event HandledEventHandler ViewEntity;
        [Inject]
        [MvcActionAttribute("General view commands", "Open Entity")]
        [AllalioImage("entity_view")]
        public MvcSimpleAction ActionViewEntity { get; set; }
        /// <summary>
        /// Check action enabled state
        /// </summary>
        public bool CanActionViewEntity
        {
            get
            {
                if ((View as IMvcViewFocuseSupport).With(i => i.HasFocusedValue()) == false) return false;
                if (CanViewEntity == null) return true;
                var ea = new CancelEventArgs(false);
                CanViewEntity(this, ea);
                return ea.Cancel == false;
            }
        }
        private void DoActionViewEntityUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionViewEntity);
        }
        private void DoActionViewEntityExecute(object sender, EventArgs ea)
        {
            if (CanActionViewEntity == false) return;
            if (ViewEntity != null)
            {
                var ev = new HandledEventArgs(false);
                ViewEntity(this, ev);
                if (ev.Handled) return;
            }
            var code = FindEntityCode();
            if (code.IsNullOrEmpty()) return;
            // Same flow as Find Entity, differing only in the URL built from the code.
            Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(code));
        }
        #endregion ActionViewEntity
    }
  }
#endregion ALLALIO_ADDSPACE_ON_1_9
