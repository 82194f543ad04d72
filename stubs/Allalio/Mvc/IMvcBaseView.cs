// Stand-in for the maker's framework: the view contract controllers work with, its template and its scope.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Ninject.Core;
using Ninject.Core.Infrastructure;

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>A view: a configuration item shown by a WinForms control, with the controllers attached to it.</summary>
    public interface IMvcBaseView
    {
        ICfgView ViewInfo { get; }
        IMvcTemplate Template { get; }
        IMvcBaseView ParentView { get; }
        IMvcBaseView OwnerView { get; }
        MvcViewScope Scope { get; }
        /// <summary>The rows the view shows (a detail view: its one data row).</summary>
        System.Collections.IEnumerable DataSource { get; }
        MvcBoolList EnabledValue { get; }
        string ViewName { get; }
        bool IsDisposed { get; }
        bool IsInitialized { get; }
        /// <summary>Name of the context the view was created in (CreateView's viewContext).</summary>
        string ContextName { get; }
        /// <summary>The name of the key property of the view's data objects.</summary>
        string KeyFieldName { get; }
        /// <summary>The caption of the view's configuration item.</summary>
        string DefaultViewCaption { get; }
        Control ViewControl { get; }
        /// <summary>The controls of the view (editors of a detail view included).</summary>
        IEnumerable<Control> Controls { get; }
        Allalio.Bf.Client.Mvc.Services.IMvcViewSpace ViewSpace { get; }
        Allalio.Bf.Configuration.ICfgViewContext Context { get; }
        Allalio.Bf.Client.Mvc.Controllers.MvcViewState ViewState { get; }
        /// <summary>True while the view reloads its data.</summary>
        bool IsViewUpdating { get; }
        /// <summary>The grid of a grid view; null for the other kinds of views.</summary>
        DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView ControlGridView { get; }

        T GetService<T>() where T : class;
        T FindService<T>() where T : class;

        bool IsGridView();
        bool IsTreeView();
        bool IsDetailView();
        bool IsTableView();
        bool IsCalendarView();
        bool IsPivotGridView();
        bool IsChartView();
        bool IsNavigatorView();
        bool IsDateNavigatorView();
        bool IsCalendarDateNavigatorView();
        bool IsNavigatorInfoDefined();
        bool IsAdditionalView();
        bool IsLookupView();
        bool IsNormalView();
        bool IsMainView();
        bool IsNotInLayoutEditMode();
        bool IsDetailViewSingleEdit();
        bool IsDetailViewMultipleEdit();
        bool IsVisible();
        bool IsActive();
        bool IsInLayoutEditMode();
        bool IsDashboardSafe();
        void MakeViewFocused();
        void SaveSettings();
        /// <summary>The item drawn inside a cell at the point; null when there is none.</summary>
        Allalio.Bf.Client.Mvc.Views.MvcListItemViewInfo FindListItemViewInfo(int x, int y);
        /// <summary>This view followed by its sub views (and theirs).</summary>
        IEnumerable<IMvcBaseView> WithSubViews();
        /// <summary>The data row of the outermost detail view this view is part of, when it is a T.</summary>
        T GetRootDetailViewDataRow<T>(bool required) where T : class;

        IMvcDetailView FindRootDetailView();
        MvcViewInputParameters InputParameters();
        void SaveControlLayout();

        IMvcBaseView SwitchToView(string viewName);
        IMvcBaseView SwitchToView(string viewName, bool newViewSpace, Action<IMvcBaseView> beforeShowing);
        IMvcBaseView SwitchToView(ICfgView viewInfo, bool newViewSpace, Action<IMvcBaseView> beforeShowing,
            MvcCreatingStrategyUpdateKind updateKind = MvcCreatingStrategyUpdateKind.None, IMvcBaseView masterView = null, string viewContext = "");

        void Show();
        void Show(MvcTargetWindow target);
        void Close(bool saveSettings);
        void Close();
        void BeginInvoke(Action action);
    }

    /// <summary>The window or control a view is shown in, with its services.</summary>
    public interface IMvcTemplate : Allalio.Components.ServiceProvider.IAllalioServiceProviderHolder
    {
        MvcGeneralTemplateComponents TemplateContext { get; }
        MvcTemplateControl TemplateControl { get; }
        IMvcBaseView View { get; }
        bool IsClientApp();
        bool IsServerManager();
        void AttachTo(Control parent);
    }

    /// <summary>The services of one template, looked up by type.</summary>
    public class MvcTemplateServices
    {
        private readonly List<object> services = new List<object>();

        public void Add(object service) { if (service != null && !services.Contains(service)) services.Add(service); }
        public void Remove(object service) { services.Remove(service); }

        public T Service<T>() where T : class
        {
            for (int i = services.Count - 1; i >= 0; i--)
            {
                var s = services[i] as T;
                if (s != null) return s;
            }
            return null;
        }

        public IEnumerable<object> All { get { return services; } }
    }

    /// <summary>The control that hosts a template's view.</summary>
    public class MvcTemplateControl : UserControl
    {
        public IMvcTemplate Template { get; set; }
    }

    /// <summary>The controllers of one view and the kernel they were injected from.</summary>
    public class MvcViewScope : ILocator
    {
        private readonly List<object> services = new List<object>();

        public MvcViewScope(IKernel kernel, IMvcBaseView view)
        {
            Kernel = kernel;
            View = view;
        }

        public IKernel Kernel { get; private set; }
        public IMvcBaseView View { get; private set; }
        public IEnumerable<object> Services { get { return services; } }

        public void Add(object service) { if (!services.Contains(service)) services.Add(service); }
        public void Remove(object service) { services.Remove(service); }

        /// <summary>A controller of this scope implementing T, else the kernel's T.</summary>
        public T Get<T>()
        {
            foreach (var s in services)
                if (s is T) return (T)s;
            return Kernel.Get<T>();
        }
    }

    /// <summary>Input values handed to a view before it is shown.</summary>
    public class MvcViewInputParameters
    {
        private readonly List<object> parameters = new List<object>();

        public void Add(object parameter) { parameters.Add(parameter); }

        /// <summary>Calls the action for every parameter of type T.</summary>
        public void ProcessParameter<T>(Action<T> action)
        {
            foreach (var p in parameters.ToArray())
                if (p is T) action((T)p);
        }

        public IEnumerable<object> Parameters { get { return parameters; } }
    }
}
