/*
 * A configuration updater registered under the "UserOptions" key with 0 as its second argument. It
 * sets up the database options view as an options view named "DatabaseOptionsView". It then gives
 * that view, shown as a popup window, a "General" toolbar with save, reset and refresh actions.
 */
using Allalio.Bf.Configuration.Controllers;
using Allalio.Bf.Configuration.DefaultBarLayout;
using Allalio.Bf.Server;
using Allalio.Components;
using Allalio.Configuration;
using Ninject.Core;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Mvc.DefaultBarLayout;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Configuration.DefaultBarLayout;
using Allalio.Bf.Client.Configuration.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Components.WindowsForms;
using Allalio.Configuration.Common;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.Mvc.AdminView;
using Allalio.Bf.Client.Mvc.AdminView.Views.AdminView;
using Allalio.Bf.Client.AdminView.Controllers.Actions;

namespace Allalio.Bf.ServerManager.Mvc.Configuration
{
    [AllalioConfigurationUpdater("UserOptions", 0)]
    public class BfcDatabaseOptionsViewConfigurationUpdater : IAllalioConfigurationUpdater
    {
        /// <summary>
        /// Filled by Ninject property injection; it must be set before UpdateConfiguration runs,
        /// because it is passed straight into SetupOptionsView.
        /// </summary>
        [Inject]
        public IMvcModuleManager ModuleManager
        {
            get;
            set;
        }
        
        public void  UpdateConfiguration(IAllalioConfiguration configuration)
        {
            // The view is registered before its bar layout is built, and both refer to it through
            // the same IBfDatabaseOptionsView type.
            configuration.SetupOptionsView<IBfDatabaseOptionsView>(ModuleManager, "DatabaseOptionsView");
            
            configuration.BarManagerBuilder<IBfDatabaseOptionsView>(Allalio.Bf.Configuration.Views.BfViewKind.PopupWindow)
            .Toolbar("General"
                , tb =>
                {
                    // Save and reset come from the admin detail view controller, while refresh
                    // comes from the generic data-refreshing controller, so one toolbar mixes
                    // actions from two controllers.
                    tb.AddActions<BfcAdminDetailViewActionsController>(true
                            , c => c.ActionSave
                            , c => c.ActionReset
                            )

                    .AddActions<MvcViewDataRefreshingActionController>(true
                            , c => c.ActionRefresh
                            );
                });
        }
    }
}
