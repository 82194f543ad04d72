// Stand-in for the maker's framework: the base of the plain WinForms views; it owns the view scope (controllers,
// their actions and the publish / subscribe bus) and the control that shows the view.
using System;
using Allalio.Bf;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public enum MvcViewKind { Grid, Tree, Detail, Admin, Pivot, Chart, Calendar, DateNavigator }

    public abstract class MvcBaseView : IMvcBaseView, IMvcUpdateActionsController
    {
        private readonly List<object> controllers = new List<object>();
        private readonly List<MvcBaseAction> actions = new List<MvcBaseAction>();
        private readonly MvcViewInputParameters inputParameters = new MvcViewInputParameters();
        private object dataSource;
        private Control control;
        private bool activated;

        protected MvcBaseView(ICfgView viewInfo, IKernel kernel, MvcViewKind kind)
        {
            ViewInfo = viewInfo;
            Kernel = kernel;
            Kind = kind;
            Scope = new MvcViewScope(kernel, this);
            Bus = new MvcEventBus();
            EnabledValue = new MvcBoolList();
            EnabledValue.Changed += (o, e) => { if (control != null) control.Enabled = EnabledValue; };
        }

        public IKernel Kernel { get; private set; }
        public MvcViewKind Kind { get; private set; }
        public ICfgView ViewInfo { get; private set; }
        public IMvcTemplate Template { get; internal set; }
        public IMvcBaseView ParentView { get; internal set; }
        public IMvcBaseView OwnerView { get; internal set; }
        public MvcViewScope Scope { get; private set; }
        public MvcEventBus Bus { get; private set; }
        public MvcBoolList EnabledValue { get; private set; }
        public IMvcViewSpace ViewSpace { get; internal set; }
        public MvcGeneralTemplateComponents TemplateContext { get; internal set; }
        public string ViewContext { get; internal set; }
        public bool IsDisposed { get; private set; }
        public bool IsAdditional { get; internal set; }
        public bool IsLookup { get; internal set; }
        public bool IsMain { get; internal set; }
        public IList<object> Controllers { get { return controllers; } }
        public IList<MvcBaseAction> Actions { get { return actions; } }
        IEnumerable<MvcBaseAction> IMvcUpdateActionsController.AllActions { get { return actions; } }
        public virtual string ViewName { get { return ViewInfo == null ? GetType().Name : ViewInfo.ViewName; } }
        public bool IsInitialized { get; private set; }
        public string ContextName { get { return ViewContext; } }
        public virtual string KeyFieldName { get { return "Id"; } }
        public string DefaultViewCaption { get { return ViewInfo == null ? ViewName : (ViewInfo.Caption ?? ViewName); } }
        public Control ViewControl { get { return Control; } }
        public IEnumerable<Control> Controls { get { return AllControls(Control); } }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }
        public Allalio.Bf.Configuration.ICfgViewContext Context { get { return ViewInfo == null ? null : Allalio.Bf.CfgViewModel.Context(ViewInfo); } }

        /// <summary>Where the view is in its life cycle.</summary>
        public Allalio.Bf.Client.Mvc.Controllers.MvcViewState ViewState { get; protected set; }

        /// <summary>The WinForms control that shows the view.</summary>
        public Control Control { get { return control ?? (control = CreateControl()); } }

        protected abstract Control CreateControl();

        public System.Collections.IEnumerable DataSource
        {
            get { return dataSource == null ? null : dataSource as System.Collections.IEnumerable ?? new[] { dataSource }; }
        }

        /// <summary>The object given to SetDataSource.</summary>
        public object RawDataSource { get { return dataSource; } }

        /// <summary>Sets the data the view shows (a list of data objects, or one object for a detail view).</summary>
        public virtual void SetDataSource(object value)
        {
            dataSource = value;
            OnDataSourceChanged();
            Publish(MvcEventKeys.DataSourceUpdated, EventArgs.Empty);
        }

        protected virtual void OnDataSourceChanged() { }

        /// <summary>Publishes an event to the controllers of this view.</summary>
        public void Publish(object key, object args)
        {
            try { Bus.Publish(key, this, args); }
            catch (Exception ex) { ReportError(ex); }
        }

        /// <summary>Reports a failure of a controller to the program's error handler (AllalioAppKernel.ShowErrorEvent).</summary>
        internal static void ReportError(Exception ex)
        {
            Trace.WriteLine(ex.ToString());
            var show = Allalio.Components.AllalioAppKernel.ShowErrorEvent;
            if (show != null) show(ex);
        }

        /// <summary>Creates, injects, wires and initializes the controllers whose checkers accept this view.</summary>
        internal void CreateControllers(Action<IMvcBaseView> onCreateControllers)
        {
            ViewState = Allalio.Bf.Client.Mvc.Controllers.MvcViewState.Creating;
            AddControllers(MvcControllerFactory.ControllerTypes.Where(t => MvcControllerFactory.Accepts(t, this, Template)).ToList(), onCreateControllers);
            IsInitialized = true;
            ViewState = Allalio.Bf.Client.Mvc.Controllers.MvcViewState.ReadyForUse;
            Publish(MvcEventKeys.ViewInitialized, EventArgs.Empty);
            // the controllers read the view's saved settings (kept in its configuration's context)
            Publish(MvcEventKeys.ViewSettingsLoading, EventArgs.Empty);
        }

        /// <summary>Attaches the controllers attached only on request (Manual) that implement T and whose checker accepts the view.</summary>
        public void AttachManualControllers<T>()
        {
            AddControllers(MvcControllerFactory.ControllerTypes.Where(t => typeof(T).IsAssignableFrom(t) && (MvcControllerFactory.FlagsOf(t) & MvcControllerFlags.Manual) != 0
                && controllers.All(c => c.GetType() != t) && (MvcControllerFactory.CheckerOf(t) == null || MvcControllerFactory.CheckerOf(t).IsAttachableToView(this, Template))).ToList(), null);
        }

        private void AddControllers(List<Type> types, Action<IMvcBaseView> onCreateControllers)
        {
            var created = new List<object>();
            foreach (var type in types)
            {
                try
                {
                    var c = MvcControllerFactory.Create(type, Kernel);
                    var bc = c as MvcBaseController;
                    if (bc != null) bc.Attach(this, Scope);
                    created.Add(c);
                    controllers.Add(c);
                    Scope.Add(c);
                }
                catch (Exception ex) { Trace.WriteLine("Cannot create " + type.FullName + ": " + ex); }
            }
            foreach (var c in created)
            {
                try { MvcControllerFactory.Inject(c, Scope); }
                catch (Exception ex) { Trace.WriteLine("Cannot inject " + c.GetType().FullName + ": " + ex); }
                foreach (var a in MvcControllerFactory.SetupActions(c))
                    if (!actions.Contains(a)) actions.Add(a);
                MvcControllerFactory.Wire(c, Bus);
            }
            if (onCreateControllers != null) onCreateControllers(this);
            foreach (var c in created)
            {
                var bc = c as MvcBaseController;
                if (bc == null) continue;
                try { bc.Initialize(); }
                catch (Exception ex) { Trace.WriteLine("Initialize of " + c.GetType().FullName + " failed: " + ex); }
            }
        }

        /// <summary>Tells the controllers the view became active (first time: FirstEvent set) and refreshes its data.</summary>
        public void Activate()
        {
            var first = !activated;
            activated = true;
            if (first) BeforeFirstActivate();
            // the main view of a window shows its navigators, template lists and detail panes beside it
            var additional = first && IsMain && Template != null ? Template.Services.Service<MvcAdditionalViewService>() : null;
            if (additional != null) { additional.ShowNavigators(); additional.ShowTemplateLists(); additional.ShowDetailPanes(); }
            Publish(MvcEventKeys.ViewActivate, new MvcFirstEventEventArgs(first));
            if (first) RefreshData(true);
        }

        protected virtual void BeforeFirstActivate() { }

        public void Deactivate() { Publish(MvcEventKeys.ViewDeactivate, EventArgs.Empty); }

        /// <summary>Asks the controllers to reload the data, then tells them the data is updated.</summary>
        public virtual void RefreshData(bool first = false)
        {
            IsViewUpdating = true;
            try { DoRefreshData(first); }
            finally { IsViewUpdating = false; }
        }

        /// <summary>True while RefreshData runs.</summary>
        public bool IsViewUpdating { get; private set; }

        /// <summary>The grid of a grid view; the other views have none.</summary>
        public virtual DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView ControlGridView { get { return null; } }

        private void DoRefreshData(bool first)
        {
            // the view shows its data source's list from the start, so that the controllers see the rows as they are filled
            if (dataSource == null) BindProvidedDataSource();
            // the controllers queue their edits and checks in one packet to the view's database, then their reads in a
            // second one, and fill the rows from the results
            InPacket(() =>
            {
                Publish(MvcEventKeys.PrepareDataUpdate, EventArgs.Empty);
                Publish(MvcEventKeys.ViewDataUpdateStart, EventArgs.Empty);
                AddItemFields();
                Publish(MvcEventKeys.ViewDataRefreshing, EventArgs.Empty);
                Publish(MvcEventKeys.PrepareUpdateDataSource, EventArgs.Empty);
                // a detail view tells its controllers that its data is being updated (grids and trees hear the same key's
                // quick filter requests)
                if (this is Allalio.Bf.Client.Mvc.Views.DetailView.IMvcDetailView) Publish(MvcEventKeys.DataUpdating, EventArgs.Empty);
            });
            var cancel = new CancelEventArgs();
            InPacket(() =>
            {
                Publish(MvcEventKeys.RefreshingDataSource, cancel);
                if (!cancel.Cancel) Publish(ViewInfo != null && ViewInfo.IsGridViewServerMode() ? MvcEventKeys.DataSourceMethodUpdateDataSource : MvcEventKeys.UpdateDataSource, EventArgs.Empty);
            });
            if (!cancel.Cancel) Publish(MvcEventKeys.ViewDataUpdateDirect, EventArgs.Empty);
            BindProvidedDataSource();
            Publish(MvcEventKeys.ViewDataUpdated, new MvcFirstEventEventArgs(first));
            Publish(MvcEventKeys.ViewUpdated, EventArgs.Empty);
            Publish(MvcEventKeys.NewViewInit, EventArgs.Empty);
            OnDataRefreshed();
        }

        protected virtual void OnDataRefreshed() { }

        /// <summary>Runs fill with a packet to the view's database open (the commands the controllers add go there), sent
        /// when fill ends.</summary>
        internal void InPacket(Action fill)
        {
            var connection = Kernel != null && Kernel.HasBinding(typeof(Allalio.Bf.Client.Connection.IBfcConnection))
                ? Kernel.Get<Allalio.Bf.Client.Connection.IBfcConnection>() : null;
            if (connection != null && connection.Connected)
                connection.WrapSendCommand(ViewInfo == null || ViewInfo.Configuration == null ? Guid.Empty : ViewInfo.Configuration.DatabaseId(), ctx => fill());
            else
                fill();
        }

        /// <summary>A tracker of data objects whose changes the view publishes to its controllers.</summary>
        protected Allalio.Components.DataObjectTracker.AllalioDataObjectTracker NewTracker()
        {
            var tracker = new Allalio.Components.DataObjectTracker.AllalioDataObjectTracker();
            tracker.PropertyChanged += (o, e) => Publish(MvcEventKeys.DataObjectTrackingPropertyChanged, e);
            tracker.ListChanged += (o, e) => Publish(MvcEventKeys.DataObjectTrackingListChanged, e);
            return tracker;
        }

        /// <summary>A view of a table of the database reads the table's fields its items show.</summary>
        private void AddItemFields()
        {
            var tableMetaName = ViewInfo == null ? null : ViewInfo.TableMetaName();
            var fields = GetService<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcRefreshingFieldsParameters>();
            var table = string.IsNullOrEmpty(tableMetaName) || ViewInfo.Configuration == null ? null : ViewInfo.Configuration.FindTableInfoByName(tableMetaName, false);
            if (table == null || fields == null) return;
            foreach (var item in ViewInfo.Items().ChildNodes.OfType<ICfgViewItem>().Where(i => table.FindFieldByName(i.FieldName ?? string.Empty) != null))
                fields.AddSafe(new Allalio.Bf.Dtl.Data.BfdQueryField(item.FieldName, table.FindFieldByName(item.FieldName).ValueType));
        }

        /// <summary>Shows the data of the scope's data source provider (the controller owning the view's rows), if any.</summary>
        protected void BindProvidedDataSource()
        {
            var provider = controllers.OfType<IMvcDataSourceProvider>().FirstOrDefault();
            if (provider == null) return;
            object data;
            try { data = provider.DataSource; }
            catch (Exception ex) { Trace.WriteLine(ex.ToString()); return; }
            if (!ReferenceEquals(data, dataSource)) SetDataSource(data);
            else
            {
                OnDataSourceChanged();
                Publish(MvcEventKeys.DataSourceUpdated, EventArgs.Empty);
            }
        }

        public T GetService<T>() where T : class { return FindService<T>(); }

        public T FindService<T>() where T : class
        {
            var self = this as T;
            foreach (var c in controllers)
                if (c is T) return (T)c;
            if (self != null) return self;
            return Template == null ? null : Template.Services.Service<T>();
        }

        public bool IsGridView() { return Kind == MvcViewKind.Grid; }
        public bool IsTreeView() { return Kind == MvcViewKind.Tree; }
        public bool IsDetailView() { return Kind == MvcViewKind.Detail; }
        public bool IsTableView() { return Kind == MvcViewKind.Grid || Kind == MvcViewKind.Tree; }
        public bool IsCalendarView() { return Kind == MvcViewKind.Calendar; }
        public bool IsPivotGridView() { return Kind == MvcViewKind.Pivot; }
        public bool IsChartView() { return Kind == MvcViewKind.Chart; }
        public bool IsNavigatorView() { return ViewInfo != null && Allalio.Configuration.AllalioConfigurationNodeExtensions.GetNodeValue<bool>(ViewInfo, "IsNavigator"); }
        public bool IsDateNavigatorView() { return Kind == MvcViewKind.DateNavigator; }
        public bool IsCalendarDateNavigatorView() { return false; }
        public bool IsNavigatorInfoDefined() { return this is Allalio.Bf.Client.Mvc.Views.DateNavigatorView.IMvcDateNavigatorView; }
        public bool IsAdditionalView() { return IsAdditional; }
        public bool IsLookupView() { return IsLookup; }
        public bool IsNormalView() { return !IsAdditional && !IsLookup; }
        public bool IsMainView() { return IsMain; }
        public bool IsNotInLayoutEditMode() { return true; }
        public bool IsDetailViewSingleEdit() { return Kind == MvcViewKind.Detail && !IsDetailViewMultipleEdit(); }
        public bool IsDetailViewMultipleEdit() { return Kind == MvcViewKind.Detail && ViewInfo.IsDetailViewMultipleEdit(); }
        public bool IsVisible() { return control != null && control.Visible && !control.IsDisposed; }
        public bool IsActive() { return activated && IsVisible(); }
        public bool IsInLayoutEditMode() { return false; }
        public bool IsDashboardSafe() { return ViewInfo != null && Allalio.Bf.CfgViewModel.IsDashboardSafe(ViewInfo); }
        public void MakeViewFocused() { if (Control.CanFocus) Control.Focus(); }
        public void SaveSettings() { SaveControlLayout(); }

        /// <summary>The plain views draw no items inside cells.</summary>
        public virtual Allalio.Bf.Client.Mvc.Views.MvcListItemViewInfo FindListItemViewInfo(int x, int y) { return null; }

        /// <summary>The views shown inside this one (sub views of a detail view, the right view of the admin view).</summary>
        protected virtual IEnumerable<IMvcBaseView> ChildViews { get { return new IMvcBaseView[0]; } }

        public IEnumerable<IMvcBaseView> WithSubViews()
        {
            yield return this;
            foreach (var child in ChildViews)
                foreach (var v in child.WithSubViews()) yield return v;
        }

        public T GetRootDetailViewDataRow<T>(bool required) where T : class
        {
            var root = FindRootDetailView();
            var row = root == null ? null : (object)root.DataRow as T;
            if (row == null && required) throw new InvalidOperationException("The view has no root detail data row of type " + typeof(T).Name + ".");
            return row;
        }

        public IMvcDetailView FindRootDetailView()
        {
            IMvcDetailView result = null;
            for (IMvcBaseView v = this; v != null; v = v.ParentView)
                if (v is IMvcDetailView) result = (IMvcDetailView)v;
            return result;
        }

        public MvcViewInputParameters InputParameters() { return inputParameters; }

        public void SaveControlLayout() { Publish(MvcEventKeys.ViewSettingsSaving, EventArgs.Empty); }

        public IMvcBaseView SwitchToView(string viewName) { return SwitchToView(viewName, false, null); }

        public IMvcBaseView SwitchToView(string viewName, bool newViewSpace, Action<IMvcBaseView> beforeShowing)
        {
            var info = MvcViewCreatingStrategy.FindView(ViewInfo, viewName);
            return info == null ? null : SwitchToView(info, newViewSpace, beforeShowing, MvcCreatingStrategyUpdateKind.None, null, string.Empty);
        }

        /// <summary>
        /// Opens the view: in the window of this view when it is the main window's view (replacing it), else in a new
        /// window. A new view space is used when asked.
        /// </summary>
        public IMvcBaseView SwitchToView(ICfgView viewInfo, bool newViewSpace, Action<IMvcBaseView> beforeShowing,
            MvcCreatingStrategyUpdateKind updateKind = MvcCreatingStrategyUpdateKind.None, IMvcBaseView masterView = null, string viewContext = "")
        {
            var strategy = (IMvcViewCreatingStrategy)Kernel.Get(typeof(IMvcViewCreatingStrategy));
            var formService = Template is MvcTemplate ? ((MvcTemplate)Template).FormService : null;
            var inMainWindow = formService != null && IsMain && !newViewSpace;
            // the main window's new view is main before its controllers are attached (their checkers ask)
            var created = inMainWindow ? ((MvcViewCreatingStrategy)strategy).CreateView(viewInfo, MvcGeneralTemplateComponents.Control, null, beforeShowing, null, viewContext, formService)
                : strategy.CreateView(viewInfo, MvcGeneralTemplateComponents.Control, newViewSpace ? new MvcViewSpace() : null, beforeShowing,
                updateKind, masterView ?? this, default(Allalio.Bf.Configuration.Views.BfViewFlags), viewContext);
            var view = (MvcBaseView)created.MainView;
            if (inMainWindow)
            {
                var window = formService as Allalio.Bf.Client.Mvc.Common.MvcRibbonForm;
                if (window != null && ViewInfo != null) window.ShownBefore.Push(ViewInfo);
                formService.TemplateControl = ((MvcTemplate)view.Template).TemplateControl;
                view.Activate();
                Close(true);
            }
            else view.Show();
            return view;
        }

        public void Show() { Show(default(MvcTargetWindow)); }

        public void Show(MvcTargetWindow target)
        {
            var template = Template as MvcTemplate;
            if (template != null) template.ShowWindow(Activate);
            else Activate();
        }

        public void Close() { Close(true); }

        public virtual void Close(bool saveSettings)
        {
            if (IsDisposed) return;
            if (saveSettings) SaveControlLayout();
            Publish(MvcEventKeys.ViewClosed, EventArgs.Empty);
            // a main view's window tells when it closes (MvcRibbonForm): a view replaced in the window or reloaded leaves it open
            if (!IsMain) Publish(MvcEventKeys.View_ActionDispostingBeforeDelete, EventArgs.Empty);
            IsDisposed = true;
            ViewState = Allalio.Bf.Client.Mvc.Controllers.MvcViewState.Closed;
            foreach (var c in controllers.OfType<IDisposable>().Reverse().ToArray())
            {
                try { c.Dispose(); } catch (Exception ex) { Trace.WriteLine(ex.ToString()); }
            }
            Bus.Clear();
            if (ViewSpace != null) ViewSpace.Remove(this);
            MvcViewRegistry.Remove(this);
            var template = Template as MvcTemplate;
            if (template != null) template.CloseWindow();
        }

        public void BeginInvoke(Action action)
        {
            var c = Control;
            if (c.IsHandleCreated) c.BeginInvoke(action);
            else MvcServicesLocator.Post(action);
        }

        /// <summary>The key of a data object: its Id property, else the object itself.</summary>
        public static object KeyOf(object row)
        {
            if (row == null) return null;
            var p = TypeDescriptor.GetProperties(row)["Id"];
            return p == null ? row : p.GetValue(row);
        }

        public static object ValueOf(object row, string propertyName)
        {
            if (row == null || string.IsNullOrEmpty(propertyName)) return null;
            var p = TypeDescriptor.GetProperties(row)[propertyName];
            return p == null ? null : p.GetValue(row);
        }

        public static T Convert<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T) return (T)value;
            // an enum value read as the framework's enum value (with its display name)
            if (typeof(T) == typeof(Allalio.Components.Data.AllalioEnumValue) && value is Enum) return (T)(object)new Allalio.Components.Data.AllalioEnumValue((Enum)value);
            try { return (T)System.Convert.ChangeType(value, typeof(T)); }
            catch { return default(T); }
        }

        /// <summary>The rows of the data source as a list.</summary>
        public IList Rows
        {
            get
            {
                var list = dataSource as IList;
                if (list != null) return list;
                var listSource = dataSource as IListSource;
                if (listSource != null) return listSource.GetList();
                var e = dataSource as IEnumerable;
                return e == null ? new object[0] : e.Cast<object>().ToList();
            }
        }

        public override string ToString() { return ViewName; }
    }

}
