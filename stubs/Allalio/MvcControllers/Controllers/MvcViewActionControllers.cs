// Stand-in for the maker's framework: action controllers of particular view kinds (additional views, calendar, chart,
// pivot, navigator, tree, quick filters, lookups) and their event arguments.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Configuration;
using Allalio.Components.MessageBroker;
using DevExpress.Data.Filtering;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers.AdditionalView
{
    /// <summary>
    /// Asks the server for the user's permissions again; the controllers of the main view hear that the permissions are
    /// known when the view first shows (activated) and after each refresh (changed, updated).
    /// </summary>
    [MvcController]
    public class BfcPermissionsUpdateRequestActionConttroller : MvcBaseController
    {
        [Inject, MvcAction("General", "RefreshPermissions")]
        public MvcSimpleAction ActionRefreshPermissions { get; set; }

        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionRefreshPermissions, (s, e) =>
            {
                Allalio.Bf.Client.Connection.BfcDatabaseConfigurationLoader.LoadPermissions(Configuration, Configuration.DatabaseId());
                Publish(false);
                ViewUpdatingStrategy.Update(View);
            });
            MvcControllerEvents.Subscribe<MvcFirstEventEventArgs>(this, MvcEventKeys.ViewActivate, (s, e) => { if (e.FirstEvent) Publish(true); });
        }

        void Publish(bool activate)
        {
            var view = (Allalio.Bf.Client.Mvc.Host.MvcBaseView)View;
            view.Publish(BfcPermissionUpdateEventKind.ClearCacheOnly, new Allalio.Bf.Configuration.Permissions2.BfcPermissionsChangedEventArgs(activate));
            view.Publish(BfcPermissionUpdateEventKind.PermissionsChanged, EventArgs.Empty);
            if (activate) return;
            view.Publish(BfcPermissionUpdateEventKind.PermissionsUpdated, EventArgs.Empty);
            view.Publish(BfcPermissionUpdateEventKind.AppPermissionsUpdated, EventArgs.Empty);
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    /// <summary>Shows and hides the additional (side) views of a view.</summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class MvcAdditionalViewsController : MvcBaseController
    {
        [Inject, MvcAction("View", "SubViews")]
        public MvcChoiceAction ActionSubViews { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionSubViews, (s, e) => Show(e.Item), (s, e) => List());
        }

        /// <summary>The sub views of a detail view (the shown one checked), else the additional views of the view (the visible
        /// ones checked).</summary>
        void List()
        {
            ActionSubViews.BeginUpdate();
            ActionSubViews.Clear();
            var detail = View as Allalio.Bf.Client.Mvc.Host.MvcDetailViewBase;
            if (detail != null)
                foreach (var sub in detail.SubViews)
                    ActionSubViews.AddItem(sub, sub.ViewInfo.Caption ?? sub.ViewName).Checked = detail.IsSubViewShown(sub);
            var additional = detail == null ? View.FindService<IMvcAdditionalViewService>() : null;
            if (additional != null)
                foreach (var view in additional.Views)
                    ActionSubViews.AddItem(view, view.ViewInfo.Caption ?? view.View.ViewName).Checked = view.AdditionalViewVisible;
            ActionSubViews.EndUpdate();
        }

        /// <summary>Shows the chosen sub view; an additional view is shown or hidden.</summary>
        void Show(MvcChoiceActionItem item)
        {
            var detail = View as Allalio.Bf.Client.Mvc.Host.MvcDetailViewBase;
            var additional = item == null ? null : item.Value as IMvcAdditionalView;
            if (detail != null && item != null) detail.ShowSubView(item.Value as IMvcBaseView);
            else if (additional != null) additional.AdditionalViewVisible = !additional.AdditionalViewVisible;
        }
    }

    /// <summary>Chooses the view shown in the main window (views and dashboards).</summary>
    [MvcController]
    public class MvcChoiceMainViewController : MvcBaseController, Allalio.Bf.Client.Mvc.Controllers.TableView.IMvcChoiceMainViewController
    {
        [Inject, MvcAction("View", "CreateDashboard")]
        public MvcSimpleAction ActionCreateDashboard { get; set; }

        [Inject, MvcAction("View", "EditDashboard")]
        public MvcSimpleAction ActionEditDashboard { get; set; }

        [Inject, MvcAction("View", "DeleteDashboard")]
        public MvcSimpleAction ActionDeleteDashboard { get; set; }

        [Inject, MvcAction("View", "GoBack", Keys.Alt | Keys.Left)]
        public MvcSimpleAction ActionGoBack { get; set; }

        /// <summary>Raised for each view to ask whether it is listed.</summary>
        [Publish(MvcEventKeys.GetClientViewVisible)]
        public event EventHandler<Allalio.Bf.Client.Mvc.Controllers.TableView.MvcGetViewVisibleEventArgs> GetViewVisible;

        readonly List<ICfgView> visibleViews = new List<ICfgView>();

        /// <summary>The views listed for choosing.</summary>
        public IEnumerable<ICfgView> VisibleViews
        {
            get { return visibleViews; }
        }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionCreateDashboard, (sender, e) => CreateDashboard());
            SetupSimpleAction(ActionEditDashboard, EditDashboard, () => IsDashboard);
            SetupSimpleAction(ActionDeleteDashboard, DeleteDashboard, () => IsDashboard);
            SetupSimpleAction(ActionGoBack, GoBack, () => Window != null && Window.ShownBefore.Count > 0);
        }

        /// <summary>The main window showing the view.</summary>
        Allalio.Bf.Client.Mvc.Common.MvcRibbonForm Window
        {
            get { return View.Template == null ? null : ((Allalio.Bf.Client.Mvc.Host.MvcTemplate)View.Template).FormService as Allalio.Bf.Client.Mvc.Common.MvcRibbonForm; }
        }

        /// <summary>Shows the view in the main window.</summary>
        public void ShowView(ICfgView view)
        {
            if (view != View.ViewInfo) View.SwitchToView(view, false, null);
        }

        /// <summary>Shows the view shown before this one; the view left is not one to go back to.</summary>
        void GoBack()
        {
            var window = Window;
            if (window == null || window.ShownBefore.Count == 0) return;
            var before = window.ShownBefore.Pop();
            if (View.SwitchToView(before, false, null) != null && window.ShownBefore.Count > 0) window.ShownBefore.Pop();
        }

        /// <summary>Adds a new dashboard view to the configuration, offered in the main window, and shows it there.</summary>
        void CreateDashboard()
        {
            var number = Configuration.Views().Count(v => v.IsViewOf<Allalio.Bf.Configuration.Dashboard.IDBfDashboardView>()) + 1;
            var dashboard = Configuration.ViewBuilder().CreateView<Allalio.Bf.Configuration.Views.DetailView.ICfgDetailView>(typeof(Allalio.Bf.Configuration.Dashboard.IDBfDashboardView), Allalio.Bf.Configuration.Views.BfViewKind.DetailView, "Dashboard" + number);
            dashboard.Caption = "Dashboard " + number;
            dashboard.AvailableForMainForm = true;
            View.SwitchToView(dashboard.ViewName);
        }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        bool IsDashboard { get { return View.ViewInfo != null && View.ViewInfo.IsViewOf<Allalio.Bf.Configuration.Dashboard.IDBfDashboardView>(); } }

        /// <summary>Renames the shown dashboard.</summary>
        void EditDashboard()
        {
            var caption = View.ViewInfo.Caption;
            if (Scope.Kernel.InputBox(Configuration, ref caption, "EditDashboard", "DashboardName") && !string.IsNullOrWhiteSpace(caption))
                View.ViewInfo.Caption = caption;
        }

        /// <summary>Deletes the shown dashboard (once the user agrees) from the user's views and shows the view shown before it,
        /// else the start view.</summary>
        void DeleteDashboard()
        {
            var dashboard = View.ViewInfo;
            if (!MessagingService.ShowLocalizedConfirmation("DoYouWantToDeleteDashboard", dashboard.Caption)) return;
            var window = Window;
            var next = (window == null ? null : window.ShownBefore.FirstOrDefault(i => i != dashboard))
                ?? Configuration.Views().OfType<Allalio.Bf.Configuration.Views.GridView.ICfgGridView>().FirstOrDefault(i => i.DefaultStartView);
            if (next != null) View.SwitchToView(next, false, null);
            if (window != null)
            {
                var kept = window.ShownBefore.Where(i => i != dashboard).Reverse().ToList();
                window.ShownBefore.Clear();
                kept.ForEach(window.ShownBefore.Push);
            }
            dashboard.RemoveNode();
        }

        /// <summary>Asks again which of the configured views are listed.</summary>
        public void UpdateViewsVisible()
        {
            visibleViews.Clear();
            var configuration = Configuration;
            if (configuration == null)
                return;
            foreach (var view in configuration.Views().Where(i => i.AvailableForMainForm))
            {
                var ea = new Allalio.Bf.Client.Mvc.Controllers.TableView.MvcGetViewVisibleEventArgs(view);
                if (GetViewVisible != null)
                    GetViewVisible(this, ea);
                if (ea.Visible)
                    visibleViews.Add(view);
            }
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    /// <summary>Exports the rows of a table view to a file.</summary>
    [MvcController]
    public class MvcTableViewExportController : MvcBaseController
    {
        [Inject, MvcAction("View", "Export")]
        public MvcChoiceAction ActionExport { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionExport, (s, e) => Export());
            ActionExport.AddItem("csv", GetString("ExportToCsv"));
        }

        /// <summary>Writes the view's rows as comma-separated text to a file the user chooses.</summary>
        void Export()
        {
            var table = View as IMvcTableView;
            if (table == null)
                return;
            using (var dlg = new SaveFileDialog { Filter = "CSV|*.csv" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                var props = table.PropertyDescriptors.Cast<System.ComponentModel.PropertyDescriptor>().ToArray();
                var lines = new List<string> { string.Join(";", props.Select(p => p.DisplayName)) };
                var data = table.DataSource as System.Collections.IEnumerable;
                if (data != null)
                    foreach (var row in data)
                        lines.Add(string.Join(";", props.Select(p => Convert.ToString(p.GetValue(row)))));
                System.IO.File.WriteAllLines(dlg.FileName, lines);
            }
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }

    /// <summary>Prints a view.</summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class MvcViewPrintingController : MvcBaseController, IMvcViewPrintingController
    {
        [Inject, MvcAction("View", "Print", Keys.Control | Keys.P)]
        public MvcSimpleAction ActionPrint { get; set; }

        [Inject, MvcAction("View", "PrintPreview")]
        public MvcSimpleAction ActionPrintPreview { get; set; }

        [Inject, MvcAction("View", "PrintPageSettings")]
        public MvcSimpleAction ActionPrintPageSettings { get; set; }

        public bool IsInPrint { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionPrint, (s, e) => Print(false));
            SetupSimpleAction(ActionPrintPreview, (s, e) => Print(true));
            SetupSimpleAction(ActionPrintPageSettings, (s, e) =>
            {
                using (var dlg = new PageSetupDialog { PageSettings = new System.Drawing.Printing.PageSettings() })
                    dlg.ShowDialog();
            });
        }

        /// <summary>Prints the view's control as it is shown.</summary>
        void Print(bool preview)
        {
            var control = View == null || View.Template == null ? null : View.Template.TemplateControl;
            if (control == null)
                return;
            IsInPrint = true;
            try
            {
                using (var bitmap = new Bitmap(Math.Max(1, control.Width), Math.Max(1, control.Height)))
                using (var doc = new System.Drawing.Printing.PrintDocument())
                {
                    control.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    doc.PrintPage += (s, e) => e.Graphics.DrawImage(bitmap, e.MarginBounds.Location);
                    if (preview)
                        using (var dlg = new PrintPreviewDialog { Document = doc })
                            dlg.ShowDialog();
                    else
                        using (var dlg = new PrintDialog { Document = doc })
                            if (dlg.ShowDialog() == DialogResult.OK)
                                doc.Print();
                }
            }
            finally
            {
                IsInPrint = false;
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.TableView
{
    /// <summary>The chooser of the main window's view.</summary>
    public interface IMvcChoiceMainViewController
    {
        void UpdateViewsVisible();
    }

    /// <summary>Asks whether a view is listed for choosing.</summary>
    public class MvcGetViewVisibleEventArgs : EventArgs
    {
        public MvcGetViewVisibleEventArgs(ICfgView view)
        {
            View = view;
            Visible = true;
        }

        public ICfgView View { get; private set; }
        public bool Visible { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.EntityListController
{
    /// <summary>The popup menu of a view is about to open.</summary>
    public class MvcPopupMenuShowingEventArgs : EventArgs
    {
        public MvcPopupMenuShowingEventArgs(Point location)
        {
            Location = location;
        }

        public Point Location { get; private set; }
        public bool Cancel { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.GenericListSelector
{
    /// <summary>A controller that offers a list of T (a lookup source) to the views.</summary>
    public class MvcBaseBindingSourceController<T> : MvcBaseController
    {
        readonly MvcBindingSource<T> dataSource = new MvcBindingSource<T>();

        public MvcBindingSource<T> DataSource
        {
            get { return dataSource; }
        }

        protected void SetupDataSource(IEnumerable<T> items)
        {
            dataSource.SetupDataSource(items);
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.CalendarView
{
    /// <summary>Navigation and layout actions of a calendar view.</summary>
    [MvcController]
    public class MvcCalendarViewActionController : MvcBaseController
    {
        [Inject, MvcAction("Calendar", "Back")] public MvcSimpleAction ActionBack { get; set; }
        [Inject, MvcAction("Calendar", "Next")] public MvcSimpleAction ActionNext { get; set; }
        [Inject, MvcAction("Calendar", "Today")] public MvcSimpleAction ActionToday { get; set; }
        [Inject, MvcAction("Calendar", "ZoomIn")] public MvcSimpleAction ActionZoomIn { get; set; }
        [Inject, MvcAction("Calendar", "ZoomOut")] public MvcSimpleAction ActionZoomOut { get; set; }
        [Inject, MvcAction("Calendar", "CalendarView")] public MvcChoiceAction ActionChoiceCalendarView { get; set; }
        [Inject, MvcAction("Calendar", "GroupType")] public MvcChoiceAction ActionGroupType { get; set; }
        [Inject, MvcAction("Calendar", "Resources")] public MvcChoiceAction ActionResourceSelect { get; set; }
        [Inject, MvcAction("Calendar", "DateNavigatorPosition")] public MvcChoiceAction ActionDateNaviagtorPosition { get; set; }

        // the scheduler's views, from the one showing least to the one showing most
        static readonly DevExpress.XtraScheduler.SchedulerViewType[] Zoom =
        {
            DevExpress.XtraScheduler.SchedulerViewType.Day, DevExpress.XtraScheduler.SchedulerViewType.WorkWeek,
            DevExpress.XtraScheduler.SchedulerViewType.Week, DevExpress.XtraScheduler.SchedulerViewType.Month
        };

        DevExpress.XtraScheduler.SchedulerControl Scheduler { get { return ((Allalio.Bf.Client.Mvc.Views.CalendarView.IMvcCalendarView)View).SchedulerControl; } }

        int ZoomLevel { get { return Array.IndexOf(Zoom, Scheduler.ActiveViewType); } }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionBack, () => Move(-1), null);
            SetupSimpleAction(ActionNext, () => Move(1), null);
            SetupSimpleAction(ActionToday, () => Scheduler.GoToToday(), null);
            SetupSimpleAction(ActionZoomIn, () => Scheduler.ActiveViewType = Zoom[ZoomLevel - 1], () => ZoomLevel > 0);
            SetupSimpleAction(ActionZoomOut, () => Scheduler.ActiveViewType = Zoom[ZoomLevel + 1], () => ZoomLevel < Zoom.Length - 1);
            SetupChoiceAction(ActionChoiceCalendarView, (s, e) => { if (e.Item != null) Scheduler.ActiveViewType = e.Item.ValueAs<DevExpress.XtraScheduler.SchedulerViewType>(); }, (s, e) =>
            {
                ActionChoiceCalendarView.BeginUpdate();
                ActionChoiceCalendarView.Clear();
                foreach (var type in Zoom)
                    ActionChoiceCalendarView.AddItem(type, GetString(type.ToString())).Checked = type == Scheduler.ActiveViewType;
                ActionChoiceCalendarView.EndUpdate();
            });
            // the calendar has no resources to group by or choose, and no date navigator of its own
            foreach (var action in new[] { ActionGroupType, ActionResourceSelect, ActionDateNaviagtorPosition })
                SetupChoiceAction(action, null, (s, e) => UpdateActionEnable(s, false));
        }

        /// <summary>Shows the period of the active view before (-1) or after (1) the one shown.</summary>
        void Move(int direction)
        {
            var scheduler = Scheduler;
            var dayView = scheduler.ActiveView as DevExpress.XtraScheduler.DayView;
            scheduler.Start = scheduler.ActiveViewType == DevExpress.XtraScheduler.SchedulerViewType.Month ? scheduler.Start.AddMonths(direction)
                : scheduler.Start.AddDays(direction * (scheduler.ActiveViewType == DevExpress.XtraScheduler.SchedulerViewType.Day ? dayView.DayCount : 7));
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsCalendarView();
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor
{
    /// <summary>The analytics layout of a chart view: its data settings and its items (dimensions and measures).</summary>
    public interface ICfgChartViewAnalyticsLayout : IAllalioConfigurationNode
    {
        Allalio.Bf.Configuration.Views.PivotGridView.BfdAnalyticsDataSettings AnalyticSettings { get; set; }
    }

    public static class CfgChartViewAnalyticsLayoutExtensions
    {
        public static IEnumerable<Allalio.Bf.Configuration.Views.ChartView.ICfgChartViewAnalyticsItem> Items(this ICfgChartViewAnalyticsLayout layout)
        {
            return layout.ChildNodes.OfType<Allalio.Bf.Configuration.Views.ChartView.ICfgChartViewAnalyticsItem>();
        }
    }

    /// <summary>Layout actions of a chart view.</summary>
    [MvcController]
    public class MvcChartViewLayoutActionController : MvcBaseController
    {
        [Inject, MvcAction("Chart", "ChartWizard")]
        public MvcSimpleAction ActionChartWizard { get; set; }

        /// <summary>True for the pie-like chart kinds.</summary>
        public static bool IsPieView<TViewType>(TViewType viewType)
        {
            var name = Convert.ToString(viewType);
            return name.IndexOf("Pie", StringComparison.Ordinal) >= 0 || name.IndexOf("Doughnut", StringComparison.Ordinal) >= 0;
        }

        /// <summary>Applies the chart options of the layout to the chart control (the plain chart has none).</summary>
        public static void UpdateChartViewOptions(object chartControl, object options)
        {
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo != null && view.ViewInfo.GetType().GetInterfaces().Any(i => i.Name.IndexOf("ChartView", StringComparison.Ordinal) >= 0);
            }
        }
    }

    /// <summary>Saved layouts (presets) of table views.</summary>
    [MvcController]
    public class MvcTableLayoutsActionsController : MvcBaseController
    {
        [Inject, MvcAction("View", "Presets")] public MvcChoiceAction ActionChoicePresets { get; set; }
        [Inject, MvcAction("View", "CustomizeView")] public MvcSimpleAction ActionCustomizeView { get; set; }
        [Inject, MvcAction("View", "SaveLayout")] public MvcSimpleAction ActionSaveLayout { get; set; }
        [Inject, Optional] public Allalio.Bf.Client.Mvc.Configuration.IMvcAutoSaveConfigurationService AutoSave { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // the saved layout is written with the configuration at once
            SetupSimpleAction(ActionSaveLayout, (s, e) =>
            {
                View.SaveControlLayout();
                if (AutoSave != null) AutoSave.ForceSave();
            });
            // the view's presets (its layouts beside the current one); a counter preset shows its count, choosing one filters the view
            SetupChoiceAction(ActionChoicePresets, (s, e) =>
            {
                var preset = (Allalio.TableManager.Configuration.ICfgTableViewLayout)e.Item.Value;
                ((IMvcTableView)View).SetViewUserFilterWithHystoryUpdate(CriteriaOperator.Parse(preset.Filter), true);
            }, (s, e) =>
            {
                var counters = Scope == null ? null : Scope.Services.OfType<Allalio.Bf.Client.Mvc.Services.Reports.Model.IMvcPresetsCounterInfoProvider>().FirstOrDefault();
                var presets = View.ViewInfo.ChildNodes.OfType<Allalio.TableManager.Configuration.ICfgTableViewLayout>().Where(i => i != View.CurrentLayout())
                    .Select(i => Tuple.Create(i, i.IsCounter && counters != null ? i.Name + " (" + counters.GetCount(i.Name) + ")" : i.Name)).ToList();
                if (presets.Select(i => i.Item2).SequenceEqual(ActionChoicePresets.Items.Select(i => i.Caption))) return;
                ActionChoicePresets.BeginUpdate();
                ActionChoicePresets.Clear();
                foreach (var preset in presets) ActionChoicePresets.AddItem(preset.Item1, preset.Item2);
                ActionChoicePresets.EndUpdate();
            });
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.PivotGridView
{
    [MvcController]
    public class MvcCheckListActionController : MvcBaseController
    {
        [Inject, MvcAction("View", "CheckAll")] public MvcSimpleAction ActionCheckAll { get; set; }
        [Inject, MvcAction("View", "UncheckAll")] public MvcSimpleAction ActionUncheckAll { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionCheckAll, (s, e) => CheckAll(true));
            SetupSimpleAction(ActionUncheckAll, (s, e) => CheckAll(false));
        }

        void CheckAll(bool value)
        {
            if (Scope != null)
                foreach (var c in Scope.Services.OfType<IMvcCheckAllSupport>().ToArray())
                    c.CheckAll(value);
        }

        /// <summary>A list with check boxes: one a check-box controller (that can check all its rows) goes to.</summary>
        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsGridView() && Allalio.Bf.Client.Mvc.Host.MvcControllerFactory.ControllerTypes
                    .Any(t => typeof(IMvcCheckAllSupport).IsAssignableFrom(t) && Allalio.Bf.Client.Mvc.Host.MvcControllerFactory.Accepts(t, view, template));
            }
        }
    }

    [MvcController]
    public class MvcNavigatorActionController : MvcBaseController
    {
        [Inject, MvcAction("Navigator", "Active")] public MvcSimpleAction ActionActiveCheck { get; set; }
        [Inject, MvcAction("Navigator", "IncludeNulls")] public MvcSimpleAction ActionIncludeNullsCheck { get; set; }
        [Inject, MvcAction("Navigator", "Reset")] public MvcSimpleAction ActionReset { get; set; }
        [Inject, MvcAction("Navigator", "Set")] public MvcSimpleAction ActionSet { get; set; }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsNavigatorView() || view.IsDateNavigatorView();
            }
        }
    }

    [MvcController]
    public class MvcNavigatorBarDockPanelController : MvcBaseController
    {
        [Inject, MvcAction("View", "NavigatorBar")] public MvcSimpleAction ActionViewNavigatorBar { get; set; }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    [MvcController]
    public class MvcNotifyIconAndMinimizeToTrayController : MvcBaseController
    {
        [Inject, MvcAction("General", "ShowHide")] public MvcSimpleAction ShowHideTrayMenuAction { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ShowHideTrayMenuAction, (s, e) =>
            {
                var form = View == null || View.Template == null || View.Template.TemplateControl == null ? null : View.Template.TemplateControl.FindForm();
                if (form == null)
                    return;
                if (form.Visible && form.WindowState != FormWindowState.Minimized)
                    form.Hide();
                else
                {
                    form.Show();
                    form.WindowState = FormWindowState.Normal;
                    form.Activate();
                }
            });
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    [MvcController]
    public class MvcPivotChartAppearanceController : MvcBaseController
    {
        [Inject, MvcAction("Chart", "ChartKind")] public MvcChoiceAction ActionChoiceChartView { get; set; }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsPivotGridView();
            }
        }
    }

    /// <summary>Select action of a lookup (choosing) view.</summary>
    [MvcController]
    public class MvcTableViewLookupActionsController : MvcBaseController
    {
        [Inject, MvcAction("Lookup", "Select", Keys.Enter)] public MvcSimpleAction ActionSelect { get; set; }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsLookupView();
            }
        }
    }

    [MvcController]
    public class MvcUserFilterController : MvcBaseController
    {
        [Inject, MvcAction("View", "Filter")] public MvcSimpleAction ActionFilter { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionFilter, (s, e) => EditFilter());
        }

        /// <summary>The filter editor: the view's user filter as a criteria text; OK filters the view by the text. A list the
        /// program fills itself (no table its data source reads with the user filter) is filtered by its grid's own filter.</summary>
        void EditFilter()
        {
            var view = (Allalio.Bf.Client.Mvc.Host.MvcTableViewBase)View;
            var grid = string.IsNullOrEmpty(View.ViewInfo.TableMetaName()) ? view.ControlGridView : null;
            var current = grid != null ? grid.ActiveFilterCriteria : view.ViewUserFilter;
            using (var form = new Form { Text = GetString("FilterEditor"), Size = new Size(520, 160), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var text = new TextBox { Dock = DockStyle.Top, Name = "Filter", Text = ReferenceEquals(current, null) ? string.Empty : current.ToString() };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                var ok = new Button { Text = "OK" };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                form.Controls.Add(text);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                ok.Click += (o, a) =>
                {
                    try
                    {
                        var criteria = string.IsNullOrWhiteSpace(text.Text) ? null : CriteriaOperator.Parse(text.Text);
                        if (grid != null) grid.ActiveFilterCriteria = criteria;
                        else view.SetViewUserFilterWithHystoryUpdate(criteria, true);
                        form.DialogResult = DialogResult.OK;
                    }
                    catch (Exception ex) { MessageBox.Show(form, ex.Message, form.Text); }
                };
                form.ShowDialog(Allalio.Bf.Client.Mvc.Host.MvcServicesLocator.OwnerForm);
            }
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }

    [MvcController]
    public class MvcViewInplaceEditActionController : MvcBaseController
    {
        [Inject, MvcAction("View", "InplaceEdit")] public MvcSimpleAction ActionInplaceEditMode { get; set; }

        /// <summary>The mode lets the grid's cells be edited; the view's data edit service (attached then) writes each change.</summary>
        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionInplaceEditMode, (s, e) =>
            {
                UpdateActionCheck(s, !ActionInplaceEditMode.Checked);
                var view = (Allalio.Bf.Client.Mvc.Host.MvcBaseView)View;
                view.AttachManualControllers<Allalio.Bf.Client.Mvc.Controllers.NewDataSource.IMvcDataEditService>();
                if (view.ControlGridView != null) view.ControlGridView.OptionsBehavior.Editable = ActionInplaceEditMode.Checked;
            });
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.QuickFilters
{
    /// <summary>Asks for the criteria of "filter by this value" on an item (column) of a view.</summary>
    public class MvcGettingFilterByValueCriteriaEventArgs : EventArgs
    {
        public MvcGettingFilterByValueCriteriaEventArgs(string itemName, string filterItemName, object value)
        {
            ItemName = itemName;
            FilterItemName = filterItemName;
            Value = value;
            Criteria = new BinaryOperator(filterItemName, value);
        }

        public string ItemName { get; private set; }
        public string FilterItemName { get; private set; }
        public object Value { get; set; }
        public CriteriaOperator Criteria { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>Quick filters of table views (filter by the focused value, reset the column filter).</summary>
    [MvcController]
    public class MvcQuickFilterGeneralController : MvcBaseController
    {
        [Inject, MvcAction("Filter", "FilterByValue")] public MvcSimpleAction ActionFilterByValue { get; set; }
        [Inject, MvcAction("Filter", "ResetColumnFilter")] public MvcSimpleAction ActionResetColumnFilter { get; set; }

        DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView Grid { get { return ((Allalio.Bf.Client.Mvc.Host.MvcBaseView)View).ControlGridView; } }

        /// <summary>Filter by value shows the rows with the focused cell's value in its column; reset shows all rows again.</summary>
        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionFilterByValue,
                (s, e) => Grid.ActiveFilterCriteria = new BinaryOperator(Grid.FocusedColumn.FieldName, Grid.GetFocusedRowCellValue(Grid.FocusedColumn)),
                (s, e) => UpdateActionEnable(s, Grid != null && Grid.FocusedColumn != null && Grid.FocusedRowHandle >= 0));
            SetupSimpleAction(ActionResetColumnFilter, (s, e) => Grid.ActiveFilterCriteria = null,
                (s, e) => UpdateActionEnable(s, Grid != null && !ReferenceEquals(Grid.ActiveFilterCriteria, null)));
        }

        /// <summary>The name of the item (column) of view at point (screen coordinates); empty when none.</summary>
        public static string GetItemName(IMvcTableView view, Point point)
        {
            var control = view == null || view.Template == null ? null : view.Template.TemplateControl;
            var grid = control == null ? null : FindGrid(control);
            if (grid == null)
                return string.Empty;
            // the point is on the screen
            var client = grid.PointToClient(point);
            var hit = grid.HitTest(client.X, client.Y);
            if (hit.ColumnIndex < 0)
                return string.Empty;
            // the field of the grid's column, else the property the column shows
            var column = grid.Columns[hit.ColumnIndex].Tag as DevExpress.XtraGrid.Columns.GridColumn;
            return column != null ? column.FieldName : grid.Columns[hit.ColumnIndex].DataPropertyName ?? string.Empty;
        }

        static DataGridView FindGrid(Control control)
        {
            var grid = control as DataGridView;
            if (grid != null)
                return grid;
            foreach (Control c in control.Controls)
            {
                grid = FindGrid(c);
                if (grid != null)
                    return grid;
            }
            return null;
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }
}
