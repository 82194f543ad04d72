/*
 * Keeps an EntityItemEditComplete flag for the view, exposed through
 * IBfcInitialEntityItemEditModeParameter. The flag is cleared on both activation and deactivation,
 * so a value set while the view is active never carries into its next activation.
 */
using System;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Components.Notifiers;
using Allalio.Components.Typing;
using Allalio.Dtl.Primitives;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController(MvcControllerFlags.AttachConditional)]
    public class BfcInitialEntityItemEditModeParameterController : MvcBaseController, 
            IBfcInitialEntityItemEditModeParameter
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // The Checker accepts every view.
                return true;
            }
        }
        private void Reset()
        {
            EntityItemEditComplete = false;
        }

        /// <summary>
        /// Clears any value left from a previous activation before the view is used again.
        /// </summary>
        [Subscribe(MvcEventKeys.Activate, int.MinValue)]
        private void DoView_Activate(object o, MvcFirstEventEventArgs e)
        {
            Reset();
        }

        [Subscribe(MvcEventKeys.Deactivate)]
        private void DoView_Deactivate(object o, EventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Plain auto-property that raises no notification. It reads false after every Activate or
        /// Deactivate until someone sets it.
        /// </summary>
        public bool EntityItemEditComplete
        {
            get;
            set;
        }

    }
}
