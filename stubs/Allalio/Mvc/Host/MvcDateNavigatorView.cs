// Stand-in for the maker's framework: the date navigator beside a list (a month calendar whose days with records of the list are bold; rows of the list dropped on a day get that date).
using System;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Controllers.Navigator;
using Allalio.Bf.Client.Mvc.Views.DateNavigatorView;
using Allalio.Bf.Configuration;
using Allalio.Configuration;
using DevExpress.XtraScheduler;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcDateNavigatorView : MvcBaseView, IMvcDateNavigatorView, ICfgNavigatorInfo, IMvcDataObjectTrackingService
    {
        private DateNavigator calendar;
        private Allalio.Components.DataObjectTracker.AllalioDataObjectTracker tracker;

        /// <summary>Tracks the changes of the records the navigator shows.</summary>
        public Allalio.Components.DataObjectTracker.AllalioDataObjectTracker Tracker { get { return tracker ?? (tracker = NewTracker()); } }

        public MvcDateNavigatorView(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.DateNavigator) { }

        public DateNavigator ControlDateNavigator { get { var c = Control; return calendar; } }
        public DateTime VisibleStart { get { return ControlDateNavigator.StartDate; } }
        public DateTime VisibleEnd { get { return ControlDateNavigator.EndDate; } }
        public ICfgNavigatorInfo NavigatorInfo() { return this; }

        /// <summary>The item of the list the dates are read from (view value "NavigatorStart").</summary>
        public ICfgTableViewItem NavigatorItemStart { get { return OwnerItem("NavigatorStart"); } }

        /// <summary>The item of the list its records end on (view value "NavigatorFinish"), null when none.</summary>
        public ICfgTableViewItem NavigatorItemFinish { get { return OwnerItem("NavigatorFinish"); } }

        private ICfgTableViewItem OwnerItem(string name)
        {
            var field = ViewInfo.GetNodeValue<string>(name);
            return string.IsNullOrEmpty(field) || OwnerView == null ? null : ((ICfgTableView)OwnerView.ViewInfo).Item(field);
        }

        protected override Control CreateControl()
        {
            calendar = new DateNavigator { MaxSelectionCount = 1, AllowDrop = true };
            calendar.DateChanged += (o, e) => Publish(MvcEventKeys.DateNavigatorView_VisibleIntervalChanged, EventArgs.Empty);
            calendar.DragOver += (o, e) => e.Effect = e.Data.GetDataPresent(typeof(MvcDragDropContext)) && DayAt(e.X, e.Y) != null ? DragDropEffects.Move : DragDropEffects.None;
            calendar.DragDrop += (o, e) =>
            {
                var context = e.Data.GetData(typeof(MvcDragDropContext)) as MvcDragDropContext;
                var day = DayAt(e.X, e.Y);
                var drop = OwnerView == null ? null : OwnerView.FindService<IMvcDropProcessService>() as MvcBaseDragDropMainViewController;
                if (context != null && day != null && drop != null)
                    drop.DropToDate(day.Value, context, NavigatorItemStart.Name, NavigatorItemFinish == null ? null : NavigatorItemFinish.Name);
            };
            return calendar;
        }

        /// <summary>The day under a screen point, null off the days.</summary>
        private DateTime? DayAt(int x, int y)
        {
            var hit = calendar.HitTest(calendar.PointToClient(new System.Drawing.Point(x, y)));
            return hit.HitArea == MonthCalendar.HitArea.Date ? hit.Time.Date : (DateTime?)null;
        }

        /// <summary>The days with records are bold.</summary>
        protected override void OnDataSourceChanged()
        {
            var start = NavigatorItemStart;
            if (start == null) return;
            calendar.BoldedDates = Rows.Cast<object>().Select(r => ValueOf(r, start.Name)).OfType<DateTime>().Select(d => d.Date).Distinct().ToArray();
        }
    }
}
