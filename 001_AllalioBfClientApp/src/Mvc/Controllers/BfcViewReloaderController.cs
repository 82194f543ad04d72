using System;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraScheduler;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.CalendarView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Dtl.Processing;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    /// <summary>
    /// Контроллер для перезагрузки View.
    /// </summary>
    [MvcController]
    public class BfcViewReloaderController : MvcBaseController, IBfcViewReloaderController
    {
        /// <summary>
        /// Обработчик Action "Перезагрузить View".
        /// </summary>
        [MvcAction("General view commands", "Reload View")]
        [Inject]
        public MvcSimpleAction ReloadViewAction { get; set; }

        /// <summary>
        /// Инициализация контроллера.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            this.SetupSimpleAction(ReloadViewAction,
                reloadViewAction_Execute, reloadViewAction_Update);
        }

        /// <summary>
        /// Доступность
        /// </summary>
        private Boolean IsEnabled
        {
            get 
            { 
                // Enabled only when the view has neither an owner nor a parent, so both the action
                // state and ViewReload follow the same rule.
                return View.OwnerView == null && View.ParentView == null;
            }
        }

        void reloadViewAction_Update(Object o, EventArgs ea)
        {
            // Enable and visibility use the same flag, so the action is hidden outright on nested
            // views rather than shown greyed out.
            UpdateActionEnable(o, IsEnabled);
            UpdateActionVisible(o, IsEnabled);
        }

        void reloadViewAction_Execute(Object o, EventArgs ea)
        {
            ViewReload();
        }

        /// <summary>
        /// Запуск перезагрузки View.
        /// </summary>
        public void ViewReload()
        {
            // Only a top-level view can be reloaded; a view owned by or nested in another one
            // returns here without closing anything.
            if (!IsEnabled) return;

            // Перезагружаем View через IMvcViewCreatingStrategy.
            if (View == null || View.IsDisposed) return;
            IMvcTemplate template = View.Template;
            IKernel kernel = View.Scope.Kernel;
            ICfgView viewInfo = View.ViewInfo;
            // Template, kernel and view info are read before Close because the view may be torn
            // down by it; they are all CreateView needs to build a fresh instance of the same
            // view.
            View.Close(false);

            kernel.Get<IMvcViewCreatingStrategy>()
                .CreateView(viewInfo, template, null, null, MvcCreatingStrategyUpdateKind.Start, null, BfViewFlags.None, "");
        }

        /// <summary>
        /// Проверка подключения контроллера к View и Template.
        /// </summary>
        protected new class Checker : IChecker
        {
            /// <summary>
            /// Вспомогательный класс, проверяющий подходит ли данный контроллер... 
            /// </summary>
            /// <param name="view">... для данного View?</param>
            /// <param name="template">... для данного шаблона?</param>        
            /// <returns>
            /// <c>True</c> - подключение контроллера корректно,
            /// <c>False</c> - неверный тип View или Template.
            /// </returns>        
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches to every normal view; the template is not consulted.
                return view.IsNormalView();
            }
        }
    }
}
