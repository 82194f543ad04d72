// Stand-in for DevExpress XtraCharts: a ChartControl that reads its series points from the DataSource
// (ArgumentDataMember / ValueDataMembers) or from Series.Points and paints bar, line, area, point, pie and funnel
// charts with axes and a legend, raising CustomDrawSeries, CustomDrawSeriesPoint and CustomDrawAxisLabel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Bar, StackedBar, FullStackedBar, SideBySideStackedBar, SideBySideFullStackedBar, Pie, Doughnut, Funnel, Point, Bubble,
        Line, StepLine, StackedLine, FullStackedLine, Spline, ScatterLine, Area, StepArea, SplineArea, StackedArea, FullStackedArea,
        Bar3D, StackedBar3D, FullStackedBar3D, ManhattanBar, Pie3D, Doughnut3D, Funnel3D, Line3D, StepLine3D, Area3D, StackedArea3D, Spline3D, SplineArea3D
    }
    public enum ResolveOverlappingMode { None, Default, HideOverlapped, JustifyAroundPoint, JustifyAllAroundPoint }
    public enum NumericFormat { General, Scientific, FixedPoint, Currency, Percent, Number }
    public enum PointView { Argument, Values, ArgumentAndValues, SeriesName, SeriesNameAndValues, Undefined }

    public class NumericOptions
    {
        public NumericOptions() { Format = NumericFormat.General; Precision = 2; }
        public NumericFormat Format { get; set; }
        public int Precision { get; set; }

        public string FormatValue(double value)
        {
            var c = CultureInfo.CurrentCulture;
            switch (Format)
            {
                case NumericFormat.Number: return value.ToString("N" + Precision, c);
                case NumericFormat.FixedPoint: return value.ToString("F" + Precision, c);
                case NumericFormat.Currency: return value.ToString("C" + Precision, c);
                case NumericFormat.Percent: return value.ToString("P" + Precision, c);
                case NumericFormat.Scientific: return value.ToString("E" + Precision, c);
                default: return value.ToString("G", c);
            }
        }
    }

    /// <summary>What a point label or legend entry shows: a pattern with {A} argument, {V} value and {S} series name.</summary>
    public class PointOptions
    {
        readonly NumericOptions valueNumericOptions = new NumericOptions();
        readonly NumericOptions argumentNumericOptions = new NumericOptions();
        public PointOptions() : this("{V}") { }
        internal PointOptions(string pattern) { Pattern = pattern; PointView = PointView.Undefined; }
        public string Pattern { get; set; }
        public PointView PointView { get; set; }
        public NumericOptions ValueNumericOptions { get { return valueNumericOptions; } }
        public NumericOptions ArgumentNumericOptions { get { return argumentNumericOptions; } }

        internal string Format(SeriesPoint point, string seriesName)
        {
            string value = point.Values.Length > 0 ? valueNumericOptions.FormatValue(point.Values[0]) : string.Empty;
            return (Pattern ?? "{V}").Replace("{A}", point.Argument ?? string.Empty).Replace("{V}", value).Replace("{S}", seriesName ?? string.Empty);
        }
    }

    public abstract class SeriesViewBase
    {
        internal abstract ViewType ViewType { get; }
        public Color Color { get; set; }
    }
    public class SideBySideBarSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Bar; } } }
    public class StackedBarSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.StackedBar; } } }
    public class LineSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Line; } } }
    public class SplineSeriesView : LineSeriesView { internal override ViewType ViewType { get { return ViewType.Spline; } } }
    public class AreaSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Area; } } }
    public class PointSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Point; } } }
    public class PieSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Pie; } } }
    public class Pie3DSeriesView : PieSeriesView { internal override ViewType ViewType { get { return ViewType.Pie3D; } } }
    public class DoughnutSeriesView : PieSeriesView { internal override ViewType ViewType { get { return ViewType.Doughnut; } } }
    public class FunnelSeriesView : SeriesViewBase { internal override ViewType ViewType { get { return ViewType.Funnel; } } }
    public class Funnel3DSeriesView : FunnelSeriesView { internal override ViewType ViewType { get { return ViewType.Funnel3D; } } }

    /// <summary>A view of a type without its own class here; it draws like the nearest basic kind.</summary>
    internal sealed class GenericSeriesView : SeriesViewBase
    {
        readonly ViewType type;
        public GenericSeriesView(ViewType type) { this.type = type; }
        internal override ViewType ViewType { get { return type; } }
    }

    public class SeriesLabelBase
    {
        public SeriesLabelBase() { Visible = true; ResolveOverlappingMode = ResolveOverlappingMode.None; }
        /// <summary>
        /// Stored but never read in this stub, so labels are drawn where they fall even when they
        /// overlap. DevExpress moves or hides them by this mode.
        /// </summary>
        public ResolveOverlappingMode ResolveOverlappingMode { get; set; }
        public bool Visible { get; set; }
    }

    public class SeriesPoint
    {
        public SeriesPoint() : this(null, new double[0]) { }
        public SeriesPoint(object argument, params double[] values)
        {
            Argument = argument == null ? string.Empty : Convert.ToString(argument, CultureInfo.CurrentCulture);
            Values = values ?? new double[0];
        }
        public string Argument { get; set; }
        public double[] Values { get; set; }
        public object Tag { get; set; }
    }

    public class SeriesPointCollection : System.Collections.ObjectModel.Collection<SeriesPoint>
    {
        public void AddRange(SeriesPoint[] points) { foreach (var p in points) Add(p); }
        public SeriesPoint AddPoint(object argument, double value) { var p = new SeriesPoint(argument, value); Add(p); return p; }
    }

    public class ValueDataMemberCollection : System.Collections.ObjectModel.Collection<string>
    {
        public void AddRange(params string[] members) { foreach (var m in members) Add(m); }
    }

    public class Series
    {
        readonly ValueDataMemberCollection valueDataMembers = new ValueDataMemberCollection();
        readonly SeriesPointCollection points = new SeriesPointCollection();
        readonly SeriesLabelBase label = new SeriesLabelBase();
        readonly PointOptions pointOptions = new PointOptions("{V}");
        readonly PointOptions legendPointOptions = new PointOptions("{A}");

        public Series() : this(string.Empty, ViewType.Bar) { }
        public Series(string name, ViewType viewType)
        {
            Name = name;
            View = DevExpress.XtraCharts.Native.SeriesViewFactory.CreateInstance(viewType);
            Visible = true;
        }

        public string Name { get; set; }
        public SeriesViewBase View { get; set; }
        public SeriesLabelBase Label { get { return label; } }
        public string ArgumentDataMember { get; set; }
        public ValueDataMemberCollection ValueDataMembers { get { return valueDataMembers; } }
        public SeriesPointCollection Points { get { return points; } }
        public PointOptions PointOptions { get { return pointOptions; } }
        public PointOptions LegendPointOptions { get { return legendPointOptions; } }
        public string LegendText { get; set; }
        public bool Visible { get; set; }
        public object Tag { get; set; }
        public override string ToString() { return Name; }
    }

    public class SeriesCollection : System.Collections.ObjectModel.Collection<Series>
    {
        internal event EventHandler Changed;
        public void AddRange(Series[] series) { foreach (var s in series) Add(s); }
        protected override void InsertItem(int index, Series item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
        protected override void SetItem(int index, Series item) { base.SetItem(index, item); OnChanged(); }
        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    public abstract class AxisBase
    {
        public string Title { get; set; }
        public bool Visible { get; set; }
    }
    public class AxisX : AxisBase { }
    public class AxisY : AxisBase { }

    public class XYDiagram
    {
        readonly AxisX axisX = new AxisX { Visible = true };
        readonly AxisY axisY = new AxisY { Visible = true };
        public AxisX AxisX { get { return axisX; } }
        public AxisY AxisY { get { return axisY; } }
        public bool Rotated { get; set; }
    }

    public class Legend
    {
        public Legend() { Visible = true; }
        public bool Visible { get; set; }
    }

    /// <summary>An axis label about to be drawn; Text may be replaced.</summary>
    public class AxisLabelItem
    {
        internal AxisLabelItem(AxisBase axis, object axisValue, string text) { Axis = axis; AxisValue = axisValue; Text = text; }
        public AxisBase Axis { get; private set; }
        public object AxisValue { get; private set; }
        public string Text { get; set; }
        public Color TextColor { get; set; }
    }

    public class CustomDrawAxisLabelEventArgs : EventArgs
    {
        public CustomDrawAxisLabelEventArgs(AxisLabelItem item) { Item = item; }
        public AxisLabelItem Item { get; private set; }
    }
    public delegate void CustomDrawAxisLabelEventHandler(object sender, CustomDrawAxisLabelEventArgs e);

    public class CustomDrawSeriesEventArgs : EventArgs
    {
        public CustomDrawSeriesEventArgs(Series series, string legendText) { Series = series; LegendText = legendText; }
        public Series Series { get; private set; }
        public string LegendText { get; set; }
    }
    public delegate void CustomDrawSeriesEventHandler(object sender, CustomDrawSeriesEventArgs e);

    public class CustomDrawSeriesPointEventArgs : EventArgs
    {
        public CustomDrawSeriesPointEventArgs(Series series, SeriesPoint seriesPoint, string labelText, string legendText)
        {
            Series = series; SeriesPoint = seriesPoint; LabelText = labelText; LegendText = legendText;
        }
        public Series Series { get; private set; }
        public SeriesPoint SeriesPoint { get; private set; }
        public string LabelText { get; set; }
        public string LegendText { get; set; }
    }
    public delegate void CustomDrawSeriesPointEventHandler(object sender, CustomDrawSeriesPointEventArgs e);

    public class ChartControl : Control, ISupportInitialize
    {
        static readonly Color[] palette = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Chocolate, Color.CadetBlue, Color.OliveDrab, Color.Orchid, Color.SlateGray };
        readonly SeriesCollection series = new SeriesCollection();
        readonly XYDiagram diagram = new XYDiagram();
        readonly Legend legend = new Legend();
        object dataSource;
        IBindingList bindingList;

        public ChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            series.Changed += (s, e) => Invalidate();
        }

        public SeriesCollection Series { get { return series; } }
        /// <summary>
        /// Always the XYDiagram in this stub, even for pie and funnel series, where DevExpress
        /// gives a diagram of another kind. Its Rotated flag and the axes' Title and Visible
        /// settings are never read when drawing, unlike DevExpress, which swaps the axes of a
        /// rotated diagram and shows visible axis titles.
        /// </summary>
        public object Diagram { get { return diagram; } }
        public Legend Legend { get { return legend; } }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (bindingList != null) bindingList.ListChanged -= OnListChanged;
                dataSource = value;
                bindingList = value == null ? null : DevExpress.Data.DataListHelper.GetList(value) as IBindingList;
                if (bindingList != null) bindingList.ListChanged += OnListChanged;
                Invalidate();
            }
        }

        void OnListChanged(object sender, ListChangedEventArgs e) { Invalidate(); }

        public event CustomDrawAxisLabelEventHandler CustomDrawAxisLabel;
        public event CustomDrawSeriesEventHandler CustomDrawSeries;
        public event CustomDrawSeriesPointEventHandler CustomDrawSeriesPoint;

        public void RefreshData() { Invalidate(); }
        public void BeginInit() { }
        public void EndInit() { Invalidate(); }

        /// <summary>The points of a series: read from the data source when it has data members, else its own Points.</summary>
        List<SeriesPoint> PointsOf(Series s)
        {
            if (dataSource == null || string.IsNullOrEmpty(s.ArgumentDataMember) || s.ValueDataMembers.Count == 0) return s.Points.ToList();
            var result = new List<SeriesPoint>();
            var list = DevExpress.Data.DataListHelper.GetList(dataSource) as IList;
            if (list == null) return result;
            var props = DevExpress.Data.DataListHelper.GetProperties(dataSource);
            foreach (var row in list)
            {
                object arg = Read(props, row, s.ArgumentDataMember);
                var values = new List<double>();
                foreach (var member in s.ValueDataMembers)
                {
                    var v = Read(props, row, member);
                    if (v == null || v is DBNull) { values = null; break; }
                    try { values.Add(Convert.ToDouble(v, CultureInfo.CurrentCulture)); } catch (Exception) { values = null; break; }
                }
                if (values != null) result.Add(new SeriesPoint(arg, values.ToArray()));
            }
            return result;
        }

        static object Read(PropertyDescriptorCollection props, object row, string member)
        {
            var pd = props != null ? props.Find(member, true) : null;
            if (pd == null) pd = TypeDescriptor.GetProperties(row).Find(member, true);
            return pd != null ? pd.GetValue(row) : null;
        }

        static bool IsCircular(ViewType t) { return t == ViewType.Pie || t == ViewType.Pie3D || t == ViewType.Doughnut || t == ViewType.Doughnut3D || t == ViewType.Funnel || t == ViewType.Funnel3D; }
        static bool IsLine(ViewType t) { return t.ToString().Contains("Line") || t.ToString().Contains("Spline") && !t.ToString().Contains("Area"); }
        static bool IsArea(ViewType t) { return t.ToString().Contains("Area"); }

        string PointLabel(Series s, SeriesPoint p, out string legendText)
        {
            var args = new CustomDrawSeriesPointEventArgs(s, p, s.PointOptions.Format(p, s.Name), s.LegendPointOptions.Format(p, s.Name));
            if (CustomDrawSeriesPoint != null) CustomDrawSeriesPoint(this, args);
            legendText = args.LegendText;
            return args.LabelText;
        }

        string AxisText(AxisBase axis, object value, string text)
        {
            var item = new AxisLabelItem(axis, value, text);
            if (CustomDrawAxisLabel != null) CustomDrawAxisLabel(this, new CustomDrawAxisLabelEventArgs(item));
            return item.Text;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var shown = series.Where(s => s.Visible).Select(s => Tuple.Create(s, PointsOf(s))).ToList();
            var area = ClientRectangle;
            area.Inflate(-8, -8);
            if (shown.Count == 0 || area.Width < 40 || area.Height < 40) return;
            var legendEntries = new List<Tuple<string, Color>>();
            var first = shown[0];
            var firstType = first.Item1.View != null ? first.Item1.View.ViewType : ViewType.Bar;
            int legendWidth = legend.Visible ? Math.Min(160, area.Width / 3) : 0;
            var plot = new Rectangle(area.Left, area.Top, area.Width - legendWidth, area.Height);
            // In this stub only the first visible series is drawn when it is a pie, doughnut or
            // funnel kind, and 3D kinds are drawn flat. DevExpress draws every pie series of the
            // chart and renders the 3D views in 3D.
            if (IsCircular(firstType)) DrawCircular(g, plot, first.Item1, first.Item2, firstType, legendEntries);
            else DrawXY(g, plot, shown, legendEntries);
            if (legendWidth > 0) DrawLegend(g, new Rectangle(plot.Right + 4, area.Top, legendWidth - 4, area.Height), legendEntries);
        }

        void DrawCircular(Graphics g, Rectangle plot, Series s, List<SeriesPoint> points, ViewType type, List<Tuple<string, Color>> legendEntries)
        {
            double total = points.Sum(p => Math.Abs(p.Values.FirstOrDefault()));
            bool funnel = type == ViewType.Funnel || type == ViewType.Funnel3D;
            int size = Math.Min(plot.Width, plot.Height) - 20;
            var box = new Rectangle(plot.Left + (plot.Width - size) / 2, plot.Top + (plot.Height - size) / 2, size, size);
            float angle = -90f;
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                var color = palette[i % palette.Length];
                string legendText;
                string label = PointLabel(s, p, out legendText);
                legendEntries.Add(Tuple.Create(legendText, color));
                double v = Math.Abs(p.Values.FirstOrDefault());
                using (var brush = new SolidBrush(color))
                {
                    if (funnel)
                    {
                        int h = box.Height / Math.Max(1, points.Count);
                        float w = total <= 0 ? box.Width : (float)(box.Width * (0.3 + 0.7 * v / points.Max(x => Math.Abs(x.Values.FirstOrDefault())).ToNonZero()));
                        var r = new RectangleF(box.Left + (box.Width - w) / 2, box.Top + i * h, w, h - 2);
                        g.FillRectangle(brush, r);
                        if (s.Label.Visible) TextRenderer.DrawText(g, label, Font, Rectangle.Round(r), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    }
                    else
                    {
                        float sweep = total <= 0 ? 0 : (float)(360 * v / total);
                        g.FillPie(brush, box, angle, sweep);
                        if (type == ViewType.Doughnut || type == ViewType.Doughnut3D)
                        {
                            var hole = box; hole.Inflate(-size / 4, -size / 4);
                            using (var bg = new SolidBrush(BackColor)) g.FillEllipse(bg, hole);
                        }
                        if (s.Label.Visible && sweep > 0)
                        {
                            double mid = (angle + sweep / 2) * Math.PI / 180;
                            var c = new PointF(box.Left + box.Width / 2f + (float)(Math.Cos(mid) * size * 0.35), box.Top + box.Height / 2f + (float)(Math.Sin(mid) * size * 0.35));
                            var ts = TextRenderer.MeasureText(label, Font);
                            TextRenderer.DrawText(g, label, Font, new Point((int)c.X - ts.Width / 2, (int)c.Y - ts.Height / 2), Color.Black);
                        }
                        angle += sweep;
                    }
                }
            }
        }

        void DrawXY(Graphics g, Rectangle plot, List<Tuple<Series, List<SeriesPoint>>> shown, List<Tuple<string, Color>> legendEntries)
        {
            var arguments = new List<string>();
            // In this stub every argument is a text category, laid out in evenly spaced slots in
            // order of first appearance. DevExpress places numeric and date arguments on a scale
            // by their value.
            foreach (var s in shown) foreach (var p in s.Item2) if (!arguments.Contains(p.Argument)) arguments.Add(p.Argument);
            var allValues = shown.SelectMany(s => s.Item2).SelectMany(p => p.Values.Take(1)).ToList();
            double min = Math.Min(0, allValues.DefaultIfEmpty(0).Min()), max = Math.Max(0, allValues.DefaultIfEmpty(1).Max());
            if (max - min < 1e-9) max = min + 1;
            const int ticks = 5;
            var yLabels = Enumerable.Range(0, ticks + 1).Select(i => min + (max - min) * i / ticks).Select(v => Tuple.Create(v, AxisText(diagram.AxisY, v, v.ToString("G4", CultureInfo.CurrentCulture)))).ToList();
            int left = plot.Left + yLabels.Max(l => TextRenderer.MeasureText(l.Item2 ?? string.Empty, Font).Width) + 6;
            int bottom = plot.Bottom - Font.Height - 8;
            var inner = new Rectangle(left, plot.Top + 4, Math.Max(10, plot.Right - left - 4), Math.Max(10, bottom - plot.Top - 4));
            Func<double, float> y = v => (float)(inner.Bottom - (v - min) / (max - min) * inner.Height);
            using (var axisPen = new Pen(SystemColors.ControlDark))
            using (var gridPen = new Pen(Color.FromArgb(40, SystemColors.ControlDark)))
            {
                foreach (var l in yLabels)
                {
                    float yy = y(l.Item1);
                    g.DrawLine(gridPen, inner.Left, yy, inner.Right, yy);
                    var ts = TextRenderer.MeasureText(l.Item2 ?? string.Empty, Font);
                    TextRenderer.DrawText(g, l.Item2, Font, new Point(inner.Left - ts.Width - 4, (int)yy - ts.Height / 2), ForeColor);
                }
                g.DrawLine(axisPen, inner.Left, inner.Top, inner.Left, inner.Bottom);
                g.DrawLine(axisPen, inner.Left, y(0), inner.Right, y(0));
            }
            float slot = inner.Width / (float)Math.Max(1, arguments.Count);
            for (int i = 0; i < arguments.Count; i++)
            {
                string text = AxisText(diagram.AxisX, arguments[i], arguments[i]);
                var r = new Rectangle((int)(inner.Left + i * slot), bottom + 2, (int)slot, Font.Height + 4);
                TextRenderer.DrawText(g, text, Font, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
            }
            // In this stub every kind that is not a line, area or point counts as a bar, and all
            // bars share each slot side by side. Stacked and full-stacked bars are therefore not
            // stacked, and a Bubble series draws as bars. DevExpress stacks the former and sizes
            // bubbles by their second value.
            var bars = shown.Where(s => !IsLine(TypeOf(s.Item1)) && !IsArea(TypeOf(s.Item1)) && TypeOf(s.Item1) != ViewType.Point).ToList();
            for (int si = 0; si < shown.Count; si++)
            {
                var s = shown[si].Item1;
                var color = s.View != null && !s.View.Color.IsEmpty ? s.View.Color : palette[si % palette.Length];
                var legendArgs = new CustomDrawSeriesEventArgs(s, s.LegendText ?? s.Name);
                if (CustomDrawSeries != null) CustomDrawSeries(this, legendArgs);
                legendEntries.Add(Tuple.Create(legendArgs.LegendText, color));
                var type = TypeOf(s);
                var pts = new List<Tuple<PointF, SeriesPoint>>();
                int barIndex = bars.FindIndex(b => b.Item1 == s);
                foreach (var p in shown[si].Item2)
                {
                    int ai = arguments.IndexOf(p.Argument);
                    double v = p.Values.FirstOrDefault();
                    float cx = inner.Left + ai * slot + slot / 2;
                    string legendText;
                    string label = PointLabel(s, p, out legendText);
                    using (var brush = new SolidBrush(color))
                    {
                        if (barIndex >= 0)
                        {
                            float bw = slot * 0.8f / Math.Max(1, bars.Count);
                            float bx = inner.Left + ai * slot + slot * 0.1f + barIndex * bw;
                            float top = Math.Min(y(v), y(0)), h = Math.Abs(y(v) - y(0));
                            g.FillRectangle(brush, bx, top, Math.Max(1, bw - 1), Math.Max(1, h));
                            if (s.Label.Visible) DrawLabel(g, label, bx + bw / 2, top - 2);
                        }
                        else
                        {
                            pts.Add(Tuple.Create(new PointF(cx, y(v)), p));
                            if (s.Label.Visible) DrawLabel(g, label, cx, y(v) - 4);
                        }
                    }
                }
                if (pts.Count == 0) continue;
                using (var pen = new Pen(color, 2))
                using (var brush = new SolidBrush(Color.FromArgb(IsArea(type) ? 110 : 255, color)))
                {
                    var line = pts.Select(t => t.Item1).ToArray();
                    // In this stub stacked and full-stacked areas overlap instead of stacking.
                    // Step and spline kinds join their points with straight segments, where
                    // DevExpress draws steps and smooth curves.
                    if (IsArea(type) && line.Length > 1)
                        g.FillPolygon(brush, new[] { new PointF(line[0].X, y(0)) }.Concat(line).Concat(new[] { new PointF(line[line.Length - 1].X, y(0)) }).ToArray());
                    else if (IsLine(type) && line.Length > 1) g.DrawLines(pen, line);
                    foreach (var pt in line) g.FillEllipse(brush, pt.X - 3, pt.Y - 3, 6, 6);
                }
            }
        }

        static ViewType TypeOf(Series s) { return s.View != null ? s.View.ViewType : ViewType.Bar; }

        void DrawLabel(Graphics g, string text, float centerX, float bottomY)
        {
            if (string.IsNullOrEmpty(text)) return;
            var ts = TextRenderer.MeasureText(text, Font);
            TextRenderer.DrawText(g, text, Font, new Point((int)centerX - ts.Width / 2, (int)bottomY - ts.Height), ForeColor);
        }

        void DrawLegend(Graphics g, Rectangle box, List<Tuple<string, Color>> entries)
        {
            int y = box.Top;
            foreach (var entry in entries)
            {
                if (y + Font.Height > box.Bottom) break;
                using (var brush = new SolidBrush(entry.Item2)) g.FillRectangle(brush, box.Left, y + 2, 10, 10);
                TextRenderer.DrawText(g, entry.Item1 ?? string.Empty, Font, new Rectangle(box.Left + 14, y, box.Width - 14, Font.Height + 2), ForeColor, TextFormatFlags.EndEllipsis);
                y += Font.Height + 4;
            }
        }
    }

    internal static class ChartMath
    {
        public static double ToNonZero(this double value) { return Math.Abs(value) < 1e-12 ? 1 : value; }
    }
}

namespace DevExpress.XtraCharts.Native
{
    public static class SeriesViewFactory
    {
        public static ViewType GetViewType(SeriesViewBase view) { return view == null ? ViewType.Bar : view.ViewType; }

        public static SeriesViewBase CreateInstance(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Bar: return new SideBySideBarSeriesView();
                case ViewType.StackedBar: return new StackedBarSeriesView();
                case ViewType.Line: return new LineSeriesView();
                case ViewType.Spline: return new SplineSeriesView();
                case ViewType.Area: return new AreaSeriesView();
                case ViewType.Point: return new PointSeriesView();
                case ViewType.Pie: return new PieSeriesView();
                case ViewType.Pie3D: return new Pie3DSeriesView();
                case ViewType.Doughnut: return new DoughnutSeriesView();
                case ViewType.Funnel: return new FunnelSeriesView();
                case ViewType.Funnel3D: return new Funnel3DSeriesView();
                default: return new GenericSeriesView(viewType);
            }
        }
    }
}
