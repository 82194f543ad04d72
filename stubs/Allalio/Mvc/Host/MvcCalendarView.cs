// Stand-in for the maker's framework: the calendar view (a SchedulerControl showing the view's rows on their dates).
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Views.CalendarView;
using Allalio.Bf.Configuration;
using DevExpress.XtraScheduler;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcCalendarView : MvcTableViewBase, IMvcCalendarView
    {
        private SchedulerControl scheduler;
        private object focused;

        public MvcCalendarView(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Calendar) { }

        public SchedulerControl SchedulerControl { get { var c = Control; return scheduler; } }

        protected override Control CreateControl()
        {
            scheduler = new SchedulerControl { Dock = DockStyle.Fill, ActiveViewType = SchedulerViewType.Month };
            var mappings = scheduler.Storage.Appointments.Mappings;
            mappings.Subject = ViewInfo.ItemSubject == null ? null : ViewInfo.ItemSubject.FieldName;
            mappings.Start = ViewInfo.ItemStart == null ? null : ViewInfo.ItemStart.FieldName;
            mappings.End = ViewInfo.ItemFinish == null ? null : ViewInfo.ItemFinish.FieldName;
            mappings.AppointmentId = KeyFieldName;
            scheduler.SelectionChanged += (o, e) =>
            {
                focused = scheduler.SelectedAppointments.Select(a => a.SourceObject).FirstOrDefault();
                RaiseFocusChanged();
                Publish(MvcEventKeys.ViewSelectionChanged, EventArgs.Empty);
            };
            scheduler.MouseDoubleClick += (o, e) => Publish(MvcEventKeys.MouseDoubleClick, e);
            scheduler.KeyDown += (o, e) => Publish(MvcEventKeys.ProcessKey, e);
            return scheduler;
        }

        protected override void OnDataSourceChanged()
        {
            var c = Control;
            scheduler.Storage.Appointments.DataSource = DataSource;
            scheduler.Storage.RefreshData();
        }

        protected override void OnDataRefreshed() { if (scheduler != null) scheduler.Storage.RefreshData(); base.OnDataRefreshed(); }

        public override object GetFocusedDataObject() { return focused; }

        public override object[] GetSelectedDataObjects() { return focused == null ? new object[0] : new[] { focused }; }

        public override void SetFocus(object keyValue) { focused = GetDataObjectByKey(keyValue) ?? focused; }

        public override void SetSelection(IEnumerable keys) { }

        public override bool IsItem(int x, int y) { return GetDataObject(x, y) != null; }

        public override object GetDataObject(int x, int y)
        {
            var appointment = SchedulerControl.AppointmentAt(new System.Drawing.Point(x, y));
            return appointment == null ? null : appointment.SourceObject;
        }
    }
}
