// Stand-in for DevExpress XtraScheduler: time intervals and interval collections (TimeIntervalCollectionEx merges
// and subtracts), a SchedulerStorage that raises FetchAppointments for the range being shown and maps appointments
// from a data source, a SchedulerControl painting day / week / month views, and a DateNavigator calendar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraScheduler
{
    public enum SchedulerViewType { Day, Week, Month, Timeline, WorkWeek, FullWeek, Gantt, Agenda }

    /// <summary>A span of time from Start (inclusive) to End (exclusive); compared by value.</summary>
    public class TimeInterval
    {
        public static readonly TimeInterval Empty = new TimeInterval(DateTime.MinValue, TimeSpan.Zero);

        public TimeInterval() : this(DateTime.MinValue, TimeSpan.Zero) { }
        public TimeInterval(DateTime start, DateTime end) { Start = start; End = end < start ? start : end; }
        public TimeInterval(DateTime start, TimeSpan duration) : this(start, duration < TimeSpan.Zero ? start : start + duration) { }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Duration { get { return End - Start; } set { End = Start + value; } }
        public bool AllDay { get; set; }

        public bool Contains(DateTime date) { return Start <= date && date < End; }
        public bool Contains(TimeInterval interval) { return interval != null && interval.Start >= Start && interval.End <= End; }
        public bool IntersectsWith(TimeInterval interval) { return interval != null && Start <= interval.End && interval.Start <= End; }
        public bool IntersectsWithExcludingBounds(TimeInterval interval) { return interval != null && Start < interval.End && interval.Start < End; }
        public TimeInterval Intersect(TimeInterval interval)
        {
            if (!IntersectsWith(interval)) return Empty;
            return new TimeInterval(Start > interval.Start ? Start : interval.Start, End < interval.End ? End : interval.End);
        }
        public TimeInterval Merge(TimeInterval interval)
        {
            return new TimeInterval(Start < interval.Start ? Start : interval.Start, End > interval.End ? End : interval.End);
        }
        public TimeInterval Clone() { return new TimeInterval(Start, End) { AllDay = AllDay }; }

        public override bool Equals(object obj) { var o = obj as TimeInterval; return o != null && o.Start == Start && o.End == End; }
        public override int GetHashCode() { return Start.GetHashCode() ^ End.GetHashCode(); }
        public static bool operator ==(TimeInterval a, TimeInterval b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(TimeInterval a, TimeInterval b) { return !(a == b); }
        public override string ToString() { return Start.ToString(CultureInfo.CurrentCulture) + " - " + End.ToString(CultureInfo.CurrentCulture); }
    }

    /// <summary>A time of day range (e.g. the work time).</summary>
    public class TimeOfDayInterval
    {
        public TimeOfDayInterval() : this(TimeSpan.Zero, TimeSpan.FromDays(1)) { }
        public TimeOfDayInterval(TimeSpan start, TimeSpan end) { Start = start; End = end < start ? start : end; }
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
        public TimeSpan Duration { get { return End - Start; } }
        public override bool Equals(object obj) { var o = obj as TimeOfDayInterval; return o != null && o.Start == Start && o.End == End; }
        public override int GetHashCode() { return Start.GetHashCode() ^ End.GetHashCode(); }
    }

    /// <summary>A list of intervals; Start and End span all of them.</summary>
    public class TimeIntervalCollection : IEnumerable<TimeInterval>, ICollection
    {
        protected readonly List<TimeInterval> Items = new List<TimeInterval>();

        public int Count { get { return Items.Count; } }
        public TimeInterval this[int index] { get { return Items[index]; } }
        public DateTime Start { get { return Items.Count == 0 ? DateTime.MinValue : Items.Min(i => i.Start); } }
        public DateTime End { get { return Items.Count == 0 ? DateTime.MinValue : Items.Max(i => i.End); } }
        public TimeSpan Duration { get { return End - Start; } }
        public TimeInterval Interval { get { return new TimeInterval(Start, End); } }

        public virtual int Add(TimeInterval interval) { Items.Add(interval); return Items.Count - 1; }
        public void AddRange(ICollection intervals) { foreach (TimeInterval i in intervals.Cast<TimeInterval>().ToList()) Add(i); }
        public virtual void Remove(TimeInterval interval) { Items.Remove(interval); }
        public virtual bool Contains(TimeInterval interval) { return Items.Contains(interval); }
        public void Clear() { Items.Clear(); }
        public void SetContent(TimeInterval interval) { Clear(); Add(interval); }

        public IEnumerator<TimeInterval> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return Items; } }
    }

    /// <summary>
    /// Intervals kept as disjoint, ordered ranges: Add merges overlapping or touching ranges, Remove cuts the interval out
    /// (splitting ranges), Contains tells whether one range covers the whole interval.
    /// </summary>
    public class TimeIntervalCollectionEx : TimeIntervalCollection
    {
        public override int Add(TimeInterval interval)
        {
            if (interval == null) return -1;
            var merged = interval.Clone();
            foreach (var existing in Items.Where(i => i.Start <= merged.End && merged.Start <= i.End).ToList())
            {
                merged = merged.Merge(existing);
                Items.Remove(existing);
            }
            int index = Items.FindIndex(i => i.Start > merged.Start);
            if (index < 0) { Items.Add(merged); return Items.Count - 1; }
            Items.Insert(index, merged);
            return index;
        }

        public override void Remove(TimeInterval interval)
        {
            if (interval == null) return;
            foreach (var existing in Items.Where(i => i.IntersectsWithExcludingBounds(interval)).ToList())
            {
                Items.Remove(existing);
                if (existing.Start < interval.Start) Items.Add(new TimeInterval(existing.Start, interval.Start));
                if (existing.End > interval.End) Items.Add(new TimeInterval(interval.End, existing.End));
            }
            Items.Sort((a, b) => a.Start.CompareTo(b.Start));
        }

        public override bool Contains(TimeInterval interval) { return interval != null && Items.Any(i => i.Contains(interval)); }
    }

    public class FetchAppointmentsEventArgs : EventArgs
    {
        public FetchAppointmentsEventArgs(TimeInterval interval) { Interval = interval; }
        public TimeInterval Interval { get; private set; }
        /// <summary>
        /// Nothing here reads this flag: appointments are read again from the storage on every
        /// paint, whatever it holds. In DevExpress, setting it makes the scheduler reload its
        /// appointments.
        /// </summary>
        public bool ForceReloadAppointments { get; set; }
    }
    public delegate void FetchAppointmentsEventHandler(object sender, FetchAppointmentsEventArgs e);

    public class Appointment
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool AllDay { get; set; }
        public object Id { get; set; }
        public object SourceObject { get; set; }
    }

    /// <summary>An appointment dropped at another time: EditedAppointment has the new times; Allow = false takes it back.</summary>
    public class AppointmentDragEventArgs : EventArgs
    {
        public AppointmentDragEventArgs(Appointment source, Appointment edited) { SourceAppointment = source; EditedAppointment = edited; Allow = true; }
        public Appointment SourceAppointment { get; private set; }
        public Appointment EditedAppointment { get; private set; }
        public bool Allow { get; set; }
    }

    /// <summary>Which data source fields hold the appointment values.</summary>
    public class AppointmentMappingInfo
    {
        public string Start { get; set; }
        public string End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string AllDay { get; set; }
        public string AppointmentId { get; set; }
    }

    public class AppointmentStorage
    {
        readonly AppointmentMappingInfo mappings = new AppointmentMappingInfo();
        readonly List<Appointment> manual = new List<Appointment>();
        public object DataSource { get; set; }
        public AppointmentMappingInfo Mappings { get { return mappings; } }
        public void Add(Appointment appointment) { manual.Add(appointment); }

        /// <summary>The appointments: those added directly plus one per data source row (by the mappings).</summary>
        public IList<Appointment> Items
        {
            get
            {
                var result = new List<Appointment>(manual);
                var list = DataSource == null ? null : DevExpress.Data.DataListHelper.GetList(DataSource) as IList;
                if (list == null) return result;
                var props = DevExpress.Data.DataListHelper.GetProperties(DataSource);
                Func<object, string, object> read = (row, name) =>
                {
                    var pd = string.IsNullOrEmpty(name) ? null : props.Find(name, true);
                    var v = pd != null ? pd.GetValue(row) : null;
                    return v is DBNull ? null : v;
                };
                foreach (var row in list)
                {
                    var start = read(row, mappings.Start);
                    if (!(start is DateTime)) continue;
                    var end = read(row, mappings.End) as DateTime? ?? (DateTime)start;
                    result.Add(new Appointment
                    {
                        Start = (DateTime)start, End = end, Subject = Convert.ToString(read(row, mappings.Subject)),
                        Description = Convert.ToString(read(row, mappings.Description)), Location = Convert.ToString(read(row, mappings.Location)),
                        AllDay = read(row, mappings.AllDay) as bool? ?? false, Id = read(row, mappings.AppointmentId), SourceObject = row
                    });
                }
                return result;
            }
        }
    }

    public class SchedulerStorage : Component
    {
        readonly AppointmentStorage appointments = new AppointmentStorage();
        public SchedulerStorage() { }
        public SchedulerStorage(IContainer container) { if (container != null) container.Add(this); }
        public AppointmentStorage Appointments { get { return appointments; } }
        public event FetchAppointmentsEventHandler FetchAppointments;
        public event EventHandler AppointmentsChanged;
        internal void RaiseFetchAppointments(TimeInterval interval) { if (FetchAppointments != null) FetchAppointments(this, new FetchAppointmentsEventArgs(interval)); }
        public void RefreshData() { if (AppointmentsChanged != null) AppointmentsChanged(this, EventArgs.Empty); }
    }

    public abstract class SchedulerViewBase
    {
        protected SchedulerViewBase(SchedulerControl control) { Control = control; Enabled = true; }
        public SchedulerControl Control { get; private set; }
        public abstract SchedulerViewType Type { get; }
        public bool Enabled { get; set; }
        public string MenuCaption { get { return Type.ToString(); } }

        internal abstract DateTime FirstDay(DateTime start);
        internal abstract int VisibleDayCount { get; }
        internal virtual bool IsMonth { get { return false; } }

        /// <summary>One interval per shown day.</summary>
        public TimeIntervalCollection GetVisibleIntervals()
        {
            var result = new TimeIntervalCollection();
            var first = FirstDay(Control.Start.Date);
            for (int i = 0; i < VisibleDayCount; i++) result.Add(new TimeInterval(first.AddDays(i), first.AddDays(i + 1)));
            return result;
        }

        protected void Changed() { if (Control != null) Control.Invalidate(); }

        /// <summary>
        /// Weeks always start on Monday here, whatever the culture, and WorkWeekView always shows
        /// Monday to Friday; in DevExpress the first day of the week and the work days come from
        /// the scheduler's options, which by default follow the system settings.
        /// </summary>
        internal static DateTime Monday(DateTime d) { return d.AddDays(-(((int)d.DayOfWeek + 6) % 7)); }
    }

    public class DayView : SchedulerViewBase
    {
        int dayCount = 1;
        bool showWorkTimeOnly;
        TimeOfDayInterval workTime = new TimeOfDayInterval(TimeSpan.FromHours(9), TimeSpan.FromHours(18));
        public DayView(SchedulerControl control) : base(control) { }
        public override SchedulerViewType Type { get { return SchedulerViewType.Day; } }
        public int DayCount { get { return dayCount; } set { dayCount = Math.Max(1, value); Changed(); } }
        public bool ShowWorkTimeOnly { get { return showWorkTimeOnly; } set { showWorkTimeOnly = value; Changed(); } }
        public TimeOfDayInterval WorkTime { get { return workTime; } set { workTime = value ?? new TimeOfDayInterval(); Changed(); } }
        internal override DateTime FirstDay(DateTime start) { return start; }
        internal override int VisibleDayCount { get { return dayCount; } }
    }

    public class WorkWeekView : DayView
    {
        public WorkWeekView(SchedulerControl control) : base(control) { }
        public override SchedulerViewType Type { get { return SchedulerViewType.WorkWeek; } }
        internal override DateTime FirstDay(DateTime start) { return Monday(start); }
        internal override int VisibleDayCount { get { return 5; } }
    }

    public class WeekView : SchedulerViewBase
    {
        public WeekView(SchedulerControl control) : base(control) { }
        public override SchedulerViewType Type { get { return SchedulerViewType.Week; } }
        internal override DateTime FirstDay(DateTime start) { return Monday(start); }
        internal override int VisibleDayCount { get { return 7; } }
        internal override bool IsMonth { get { return true; } }
    }

    public class MonthView : SchedulerViewBase
    {
        int weekCount = 5;
        public MonthView(SchedulerControl control) : base(control) { }
        public override SchedulerViewType Type { get { return SchedulerViewType.Month; } }
        public int WeekCount { get { return weekCount; } set { weekCount = Math.Max(1, value); Changed(); } }
        internal override DateTime FirstDay(DateTime start) { return Monday(new DateTime(start.Year, start.Month, 1)); }
        internal override int VisibleDayCount { get { return weekCount * 7; } }
        internal override bool IsMonth { get { return true; } }
    }

    /// <summary>
    /// Shows the appointments of its storage in the active view (day, work week, week or month). Whenever the shown
    /// range changes it raises the storage's FetchAppointments for that range before painting.
    /// </summary>
    public class SchedulerControl : Control
    {
        readonly DayView dayView;
        readonly WorkWeekView workWeekView;
        readonly WeekView weekView;
        readonly MonthView monthView;
        SchedulerStorage storage;
        SchedulerViewBase activeView;
        DateTime start = DateTime.Today;
        TimeInterval lastFetched;
#pragma warning disable 414
        bool isDisposing;
#pragma warning restore 414

        public SchedulerControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            dayView = new DayView(this);
            workWeekView = new WorkWeekView(this);
            weekView = new WeekView(this);
            monthView = new MonthView(this);
            activeView = dayView;
            Storage = new SchedulerStorage();
        }

        public SchedulerStorage Storage
        {
            get { return storage; }
            set
            {
                if (storage != null) storage.AppointmentsChanged -= OnAppointmentsChanged;
                storage = value;
                if (storage != null) storage.AppointmentsChanged += OnAppointmentsChanged;
                lastFetched = null;
                Invalidate();
            }
        }

        void OnAppointmentsChanged(object sender, EventArgs e) { Invalidate(); }

        public DayView DayView { get { return dayView; } }
        public WorkWeekView WorkWeekView { get { return workWeekView; } }
        public WeekView WeekView { get { return weekView; } }
        public MonthView MonthView { get { return monthView; } }
        public SchedulerViewBase ActiveView { get { return activeView; } }

        public SchedulerViewType ActiveViewType
        {
            get { return activeView.Type; }
            set
            {
                // Timeline, Gantt, Agenda and Day all fall to the day view here, and FullWeek to
                // the week view, while DevExpress has a separate view for each of these types.
                var view = value == SchedulerViewType.Month ? monthView : value == SchedulerViewType.Week || value == SchedulerViewType.FullWeek ? weekView
                    : value == SchedulerViewType.WorkWeek ? (SchedulerViewBase)workWeekView : dayView;
                if (view == activeView) return;
                activeView = view;
                if (ActiveViewChanged != null) ActiveViewChanged(this, EventArgs.Empty);
                OnVisibleIntervalChanged();
            }
        }

        public DateTime Start { get { return start; } set { if (start == value.Date) return; start = value.Date; OnVisibleIntervalChanged(); } }
        public TimeInterval SelectedInterval { get; set; }

        public event EventHandler ActiveViewChanged;
        public event EventHandler VisibleIntervalChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler<AppointmentDragEventArgs> AppointmentDrop;

        // where the last paint put each appointment and each day
        readonly List<Tuple<Rectangle, Appointment>> shown = new List<Tuple<Rectangle, Appointment>>();
        readonly List<Tuple<Rectangle, DateTime>> dayCells = new List<Tuple<Rectangle, DateTime>>();
        readonly List<Appointment> selected = new List<Appointment>();
        Appointment dragged;

        public IList<Appointment> SelectedAppointments { get { return selected; } }

        /// <summary>The appointment painted at a point of the control (null if none).</summary>
        public Appointment AppointmentAt(Point point) { return shown.Where(i => i.Item1.Contains(point)).Select(i => i.Item2).LastOrDefault(); }

        /// <summary>A press selects the appointment under the mouse; releasing it over another day moves it there.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var source = dragged;
            dragged = null;
            var cell = dayCells.FirstOrDefault(c => c.Item1.Contains(e.Location));
            if (source == null || cell == null || cell.Item2 == source.Start.Date || AppointmentDrop == null) return;
            var shift = cell.Item2 - source.Start.Date;
            var args = new AppointmentDragEventArgs(source, new Appointment { Start = source.Start + shift, End = source.End + shift, Subject = source.Subject, Id = source.Id, SourceObject = source.SourceObject });
            // The source appointment is never changed here, whatever Allow holds after the
            // handlers run, and only whole-day moves raise the event; in DevExpress a drop that
            // stays allowed moves the appointment. The edited copy also lacks Description,
            // Location and AllDay.
            AppointmentDrop(this, args);
            Invalidate();
        }

        public void GoToToday() { Start = DateTime.Today; }
        public void RefreshData() { lastFetched = null; Invalidate(); }

        void OnVisibleIntervalChanged()
        {
            if (VisibleIntervalChanged != null) VisibleIntervalChanged(this, EventArgs.Empty);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int step = activeView.IsMonth && activeView is MonthView ? 28 : activeView.VisibleDayCount;
            if (e.KeyCode == Keys.PageDown || e.KeyCode == Keys.Right) Start = start.AddDays(step);
            else if (e.KeyCode == Keys.PageUp || e.KeyCode == Keys.Left) Start = start.AddDays(-step);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            dragged = AppointmentAt(e.Location);
            selected.Clear();
            if (dragged != null) selected.Add(dragged);
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var interval = activeView.GetVisibleIntervals().Interval;
            if (storage != null && interval != lastFetched)
            {
                lastFetched = interval;
                storage.RaiseFetchAppointments(interval.Clone());
            }
            shown.Clear();
            dayCells.Clear();
            var appointments = storage != null ? storage.Appointments.Items.Where(a => a.Start < interval.End && a.End >= interval.Start).ToList() : new List<Appointment>();
            if (activeView.IsMonth) PaintDays(e.Graphics, appointments);
            else PaintTimeline(e.Graphics, appointments);
        }

        void PaintTimeline(Graphics g, List<Appointment> appointments)
        {
            var view = (DayView)activeView;
            var days = view.GetVisibleIntervals().ToList();
            TimeSpan from = view.ShowWorkTimeOnly ? view.WorkTime.Start : TimeSpan.Zero, to = view.ShowWorkTimeOnly ? view.WorkTime.End : TimeSpan.FromDays(1);
            int hours = Math.Max(1, (int)Math.Ceiling((to - from).TotalHours));
            int header = Font.Height + 8, gutter = 48;
            float colWidth = (ClientSize.Width - gutter) / (float)days.Count;
            float hourHeight = Math.Max(4, (ClientSize.Height - header) / (float)hours);
            using (var pen = new Pen(SystemColors.ControlLight))
            {
                for (int h = 0; h <= hours; h++)
                {
                    float y = header + h * hourHeight;
                    g.DrawLine(pen, 0, y, ClientSize.Width, y);
                    if (h < hours) TextRenderer.DrawText(g, (from + TimeSpan.FromHours(h)).ToString(@"hh\:mm"), Font, new Point(2, (int)y + 1), SystemColors.GrayText);
                }
                for (int d = 0; d < days.Count; d++)
                {
                    float x = gutter + d * colWidth;
                    g.DrawLine(pen, x, 0, x, ClientSize.Height);
                    TextRenderer.DrawText(g, days[d].Start.ToString("ddd d MMM", CultureInfo.CurrentCulture), Font, new Rectangle((int)x, 2, (int)colWidth, header), ForeColor, TextFormatFlags.HorizontalCenter);
                }
            }
            for (int d = 0; d < days.Count; d++)
            {
                float x = gutter + d * colWidth;
                dayCells.Add(Tuple.Create(new Rectangle((int)x, 0, (int)colWidth, ClientSize.Height), days[d].Start));
                foreach (var a in appointments.Where(a => a.Start < days[d].End && a.End >= days[d].Start))
                {
                    var s = a.Start < days[d].Start ? from : a.Start.TimeOfDay;
                    var en = a.End >= days[d].End ? to : a.End.TimeOfDay;
                    if (a.AllDay) { s = from; en = from + TimeSpan.FromMinutes(30); }
                    float top = header + (float)((s - from).TotalHours * hourHeight);
                    float bottom = header + (float)((en - from).TotalHours * hourHeight);
                    if (bottom < header || top > ClientSize.Height) continue;
                    var r = new RectangleF(x + 2, Math.Max(header, top), colWidth - 4, Math.Max(Font.Height + 2, bottom - Math.Max(header, top)));
                    DrawAppointment(g, a, Rectangle.Round(r));
                }
            }
        }

        void PaintDays(Graphics g, List<Appointment> appointments)
        {
            var days = activeView.GetVisibleIntervals().ToList();
            int cols = 7, rows = Math.Max(1, (days.Count + 6) / 7);
            float w = ClientSize.Width / (float)cols, h = ClientSize.Height / (float)rows;
            using (var pen = new Pen(SystemColors.ControlLight))
                for (int i = 0; i < days.Count; i++)
                {
                    var cell = new Rectangle((int)((i % cols) * w), (int)((i / cols) * h), (int)w, (int)h);
                    dayCells.Add(Tuple.Create(cell, days[i].Start));
                    g.DrawRectangle(pen, cell);
                    TextRenderer.DrawText(g, days[i].Start.ToString("d MMM", CultureInfo.CurrentCulture), Font, new Point(cell.Left + 2, cell.Top + 2), days[i].Start.Date == DateTime.Today ? Color.SteelBlue : ForeColor);
                    int y = cell.Top + Font.Height + 4;
                    foreach (var a in appointments.Where(a => a.Start < days[i].End && a.End >= days[i].Start).OrderBy(a => a.Start))
                    {
                        if (y + Font.Height > cell.Bottom) break;
                        DrawAppointment(g, a, new Rectangle(cell.Left + 2, y, cell.Width - 4, Font.Height + 2));
                        y += Font.Height + 4;
                    }
                }
        }

        void DrawAppointment(Graphics g, Appointment a, Rectangle r)
        {
            shown.Add(Tuple.Create(r, a));
            using (var back = new SolidBrush(selected.Any(i => Equals(i.SourceObject, a.SourceObject)) ? Color.FromArgb(180, 205, 235) : Color.FromArgb(220, 232, 245))) g.FillRectangle(back, r);
            g.DrawRectangle(Pens.SteelBlue, r);
            TextRenderer.DrawText(g, a.Subject ?? string.Empty, Font, r, Color.Black, TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak);
        }

        protected override void Dispose(bool disposing)
        {
            isDisposing = true;
            base.Dispose(disposing);
        }
    }

    /// <summary>A month calendar; StartDate / EndDate give the dates it shows. Picking a date moves the linked scheduler.</summary>
    public class DateNavigator : MonthCalendar
    {
        public SchedulerControl SchedulerControl { get; set; }
        public DateTime StartDate { get { return GetDisplayRange(false).Start; } }
        public DateTime EndDate { get { return GetDisplayRange(false).End; } }

        protected override void OnDateChanged(DateRangeEventArgs drevent)
        {
            base.OnDateChanged(drevent);
            if (SchedulerControl != null) SchedulerControl.Start = drevent.Start;
        }

        private Tuple<Size, DateTime> laidOut;
        private readonly Dictionary<DateTime, Rectangle> days = new Dictionary<DateTime, Rectangle>();
        private Rectangle dayNames;

        /// <summary>Mono's month calendar draws no day names and days (its hit test knows where they are): they are drawn
        /// here, in the cells its hit test finds.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var key = Tuple.Create(Size, GetDisplayRange(false).Start);
            if (!key.Equals(laidOut))
            {
                laidOut = key;
                days.Clear();
                dayNames = Rectangle.Empty;
                for (var y = 0; y < Height; y += 2)
                    for (var x = 0; x < Width; x += 2)
                    {
                        var hit = HitTest(x, y);
                        var cell = new Rectangle(x, y, 2, 2);
                        Rectangle known;
                        if (hit.HitArea == HitArea.Date) days[hit.Time.Date] = days.TryGetValue(hit.Time.Date, out known) ? Rectangle.Union(known, cell) : cell;
                        else if (hit.HitArea == HitArea.DayOfWeek) dayNames = dayNames.IsEmpty ? cell : Rectangle.Union(dayNames, cell);
                    }
            }
            var bold = new HashSet<DateTime>(BoldedDates.Select(i => i.Date));
            using (var boldFont = new Font(Font, FontStyle.Bold))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                var names = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                if (!dayNames.IsEmpty) e.Graphics.FillRectangle(SystemBrushes.Window, dayNames);
                // a day name above each column of days (the days of a week in the middle of a month)
                foreach (var column in days.Where(i => i.Key.Day >= 8 && i.Key.Day <= 14))
                    if (!dayNames.IsEmpty)
                        e.Graphics.DrawString(names[(int)column.Key.DayOfWeek].Substring(0, Math.Min(2, names[(int)column.Key.DayOfWeek].Length)), Font, SystemBrushes.ControlText, new Rectangle(column.Value.X, dayNames.Y, column.Value.Width, dayNames.Height), format);
                foreach (var day in days)
                {
                    var selected = day.Key >= SelectionStart.Date && day.Key <= SelectionEnd.Date;
                    e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, day.Value);
                    var color = selected ? SystemColors.HighlightText : ForeColor;
                    using (var brush = new SolidBrush(color))
                        e.Graphics.DrawString(day.Key.Day.ToString(CultureInfo.CurrentCulture), bold.Contains(day.Key) ? boldFont : Font, brush, day.Value, format);
                    if (day.Key == TodayDate.Date && ShowTodayCircle)
                        e.Graphics.DrawRectangle(Pens.Red, day.Value.X, day.Value.Y, day.Value.Width - 1, day.Value.Height - 1);
                }
            }
        }
    }
}
