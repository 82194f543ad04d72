// Stand-in for the maker's framework: the calendar view (a SchedulerControl showing the view's rows on their dates).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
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
            scheduler.AppointmentDrop += (o, e) => MoveAppointment(e);
            scheduler.MouseDoubleClick += (o, e) => Publish(MvcEventKeys.MouseDoubleClick, e);
            scheduler.KeyDown += (o, e) => Publish(MvcEventKeys.ProcessKey, e);
            return scheduler;
        }

        /// <summary>A record moved to another time gets the new start (and finish) written by the view's data edit service.</summary>
        private void MoveAppointment(AppointmentDragEventArgs e)
        {
            AttachManualControllers<Allalio.Bf.Client.Mvc.Controllers.NewDataSource.IMvcDataEditService>();
            var service = Controllers.OfType<Allalio.Bf.Client.Mvc.Controllers.NewDataSource.IMvcDataEditService>().FirstOrDefault();
            var row = e.SourceAppointment.SourceObject;
            if (service == null || row == null) { e.Allow = false; return; }
            var mappings = scheduler.Storage.Appointments.Mappings;
            var properties = TypeDescriptor.GetProperties(row);
            var changes = new Dictionary<string, object>();
            var old = new Dictionary<string, object>();
            foreach (var field in new[] { Tuple.Create(mappings.Start, e.EditedAppointment.Start), Tuple.Create(mappings.End, e.EditedAppointment.End) })
            {
                if (string.IsNullOrEmpty(field.Item1) || changes.ContainsKey(field.Item1)) continue;
                old[field.Item1] = properties[field.Item1].GetValue(row);
                changes[field.Item1] = field.Item2;
                properties[field.Item1].SetValue(row, field.Item2);
            }
            Action cancel = () => { foreach (var value in old) properties[value.Key].SetValue(row, value.Value); scheduler.Refresh(); };
            try { service.DoEdit(row, changes, cancel); }
            catch (Exception ex)
            {
                ReportError(ex);
                cancel();
            }
            scheduler.Refresh();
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
