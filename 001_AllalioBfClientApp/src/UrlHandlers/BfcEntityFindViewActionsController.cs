/*
 * Attaches the find and open entity actions to suitable views, binds their execute and update
 * handlers at initialization, and maps Enter and double-click on an item to them. Plain Enter or
 * double-click opens the entity, while adding Control finds it. Both actions take the entity code
 * from the first code-provider service in the view's scope that has a non-empty code.
 */
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.FullTextSearch;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.UsageMonitor;

#region ALLALIO_ADDSPACE_ON_1_9 "<<>>"
namespace Allalio.Bf.Client.App.UrlHandlers
{
				/// <summary>
				/// Actions for View: Open Entity, Find Entity
				/// </summary>
    [MvcControllerAttribute()]
    public partial class BfcEntityFindViewActionsController : MvcBaseController
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                var viewInfo = view.ViewInfo;
                // Search result grids, notification records and entity link grids always get the
                // actions; other views need an enabled entity navigation setting in their view
                // info.
                if (    viewInfo.IsViewGrid<IBfdViewSearchResultRow>() ||
                        viewInfo.IsViewOf<IDBfNotificationRecord>() ||
                        viewInfo.IsViewOf<IDBfEntityLinkGridView>())
                {
                    return true;
                }
                return view.ViewInfo.Find<ICfgViewEntityNavigationSupport>().With(i => i.Enabled);
            }
        }
        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionFindEntity, DoActionFindEntityExecute , DoActionFindEntityUpdate);
            SetupSimpleAction(ActionViewEntity, DoActionViewEntityExecute , DoActionViewEntityUpdate);
        }
        /// <summary>
        /// Find entity code in reference or href cell
        /// </summary>
        private string FindEntityCode()
        {
            // Takes the first provider with a non-empty code in the order the scope lists its
            // services; when none qualifies, ei is null.
            var ei = this.View.Scope.Services.OfType<IBfcEntityCodeProvider>().Where(i => i.Code.IsNotEmpty()).FirstOrDefault();
            return ei.With(i => i.Code);
        }
        [Subscribe(MvcEventKeys.ProcessKey)]
        private void DoView_ProcessKey(object sender, KeyEventArgs ea)
        {

            // Whenever an edit-actions controller was injected, keys are left unhandled here.
            if (ViewEditActionsController != null) return;
            if (ea.KeyCode != Keys.Return) return;
            if (ea.Modifiers == Keys.None)
            {
                ActionViewEntity.DoExecute(AllalioActionExecuteSource.ShortKey);
                ea.Handled = true;
                return;
            }
            // Ctrl+Enter finds the entity; Enter with Shift, Alt or combined modifiers is left
            // unhandled.
            if (ea.Modifiers == Keys.Control)
            {
                ActionFindEntity.DoExecute(AllalioActionExecuteSource.ShortKey);
                ea.Handled = true;
                return;
            }
        }
        [Subscribe(MvcEventKeys.ProcessDblClick)]
        private void DoMouseDblClick(object sender, MouseEventArgs ea)
        {
            if ((View is IMvcViewHitTestSupport) == false) return;
            if (((IMvcViewHitTestSupport)View).IsItem(ea.X, ea.Y) == false) return;
            // This handler does nothing while the edit controller's edit action is enabled.
            if (ViewEditActionsController != null)
            {
                if (ViewEditActionsController.ActionEdit.Enabled) return;
            }
            // Modifiers are read from the live keyboard state because MouseEventArgs carries none;
            // any other combination does nothing.
            if (Control.ModifierKeys == Keys.None)
            {
                ActionViewEntity.DoExecute(AllalioActionExecuteSource.MouseClick);
            }
            if (Control.ModifierKeys == Keys.Control)
            {
                ActionFindEntity.DoExecute(AllalioActionExecuteSource.MouseClick);
            }
        }
    }
}
#endregion ALLALIO_ADDSPACE_ON_1_9
