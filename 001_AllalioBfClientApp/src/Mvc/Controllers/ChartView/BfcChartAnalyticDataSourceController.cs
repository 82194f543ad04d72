/*
 * Feeds an analytics chart view with data taken from its pivot grid's storage registry. On each
 * timer action it fills the query parameters with up to two dimension grouping fields, an optional
 * history date field and the measures. When data arrives directly, it groups the rows into one
 * series per measure and per combination of the remaining dimension values, keyed by argument
 * value. ApplyPoints then rebuilds a flat table with one "Data{n}" column per series plus an
 * "Arguments" column, keeps chart series whose names still occur, and rebinds the chart. The
 * per-series formats and the Y-axis formatter collected there are read later by the chart's
 * custom-draw handlers, and the caches are cleared when the view deactivates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Native;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.PivotGridView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.ChartView;
using Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.ChartView;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Server;
using Allalio.Bf.Configuration.Views.ChartView;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components;
using Allalio.Components.Controls;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.Duration;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.ChartView
{
  /// <summary>
  /// The controller attaches only where the nested Checker accepts the view, that is, chart views
  /// for which IsChartViewAnalytics holds.
  /// </summary>
  [MvcController(MvcControllerFlags.UseChecker)]
  public class BfcChartAnalyticDataSourceController : MvcBaseDataSourceController, IMvcDataObjectOptionsProvider
  {
    /// <summary>
    /// Decides attachment from the view's info alone; the template argument is not consulted.
    /// </summary>
    private class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.ViewInfo.IsChartViewAnalytics();
      }
    }

    /// <summary>
    /// Maximum number of dimension items sent as grouping fields. AdditionalProperties declares
    /// exactly this many GroupingField properties, and DoRefreshingDataSource throws when the
    /// layout holds more dimensions.
    /// </summary>
    private const int INT_MaxGroupingFields = 2;

    /// <summary>
    /// One chart series under construction: its name, the measure it came from, how its values are
    /// formatted, and its points in row order.
    /// </summary>
    private class SeriesData
    {
      public SeriesData(
        string name, FormatInfo formatInfo, AllalioDurationEditorMode? durationMode,
        ICfgChartViewAnalyticsItem measureItem)
      {
        Name = name;
        FormatInfo = formatInfo;
        DurationMode = durationMode;
        MeasureItem = measureItem;
      }

      public string Name { get; private set; }
      public ICfgChartViewAnalyticsItem MeasureItem { get; private set; }
      public FormatInfo FormatInfo { get; private set; }
      public AllalioDurationEditorMode? DurationMode { get; private set; }
      /// <summary>
      /// Set from the first non-null value seen for the series and used as the type of its Data
      /// column; it stays null if every value is null.
      /// </summary>
      public Type Type { get; set; }

      public readonly List<PointData> Points = new List<PointData>();
    }

    /// <summary>
    /// One distinct X value shared by all series. ApplyPoints assigns Row, and every series writes
    /// its value for this argument into that row.
    /// </summary>
    private class ArgumentData
    {
      public ArgumentData(object argument)
      {
        Argument = argument;
      }

      public object Argument { get; set; }
      public AllalioDataRow Row { get; set; }
    }

    /// <summary>
    /// Pairs a measure value with its argument, so that ApplyPoints can write the value into the
    /// argument's row.
    /// </summary>
    private class PointData
    {
      public PointData(ArgumentData argument, object pointValue)
      {
        Argument = argument;
        PointValue = pointValue;
      }

      public ArgumentData Argument { get; set; }
      public object PointValue { get; set; }
    }

    /// <summary>
    /// Formatting kept per series name for ChartControl_CustomDrawSeriesPoint, where a duration
    /// mode other than None takes precedence over FormatInfo.
    /// </summary>
    private class SeriesFormatInfo
    {
      public SeriesFormatInfo(FormatInfo formatInfo, AllalioDurationEditorMode? durationMode)
      {
        FormatInfo = formatInfo;
        DurationMode = durationMode;
      }

      public FormatInfo FormatInfo { get; set; }
      public AllalioDurationEditorMode? DurationMode { get; set; }
    }

    /// <summary>
    /// The cast holds because Checker only lets this controller attach to chart views.
    /// </summary>
    private IMvcChartView ChartView
    {
      get { return (IMvcChartView)View; }
    }

    [Inject]
    public IMvcTimerManager TimerManager { get; set; }

    [Inject]
    public IMvcRefreshingFieldsParameters FieldsParameters { get; set; }

    [Inject]
    public IMvcRefreshingFilterParameters FilterParameters { get; set; }

    [Inject]
    public IMvcRefreshingTableMetaNameParameters TableMetaNameParameters { get; set; }

    [Inject]
    public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

    [Inject]
    public IBfcStorageRegistryDataRefreshingController StorageRegistryDataRefreshingController { get; set; }

    /// <summary>
    /// Both the query fields and the declared row properties are drawn from this registry.
    /// </summary>
    private ICfgStorageRegistry GetStorageRegistry()
    {
      return ChartView.ViewInfo.ChartViewAnalytics().PivotGridView.StorageRegistry;
    }

    public override void Initialize()
    {
      base.Initialize();

      // The handlers read state built in DoView_DataUpdateDirect, so they leave the default
      // drawing in place until data has been applied.
      ChartView.ChartControl.CustomDrawAxisLabel += ChartControl_CustomDrawAxisLabel;
      ChartView.ChartControl.CustomDrawSeriesPoint += ChartControl_CustomDrawSeriesPoint;
      ChartView.ChartControl.CustomDrawSeries += ChartControl_CustomDrawSeries;
    }

    protected override bool OnlyCustomProperties
    {
      get { return true; }
    }

    /// <summary>
    /// Schema of the incoming rows. It lists GroupingField0 and GroupingField1 typed as object,
    /// then each default-kind DateTimeOffset registry field followed by the pivot items whose
    /// ParentItemName is that field, then every measure item. These names must match the accessors
    /// looked up in GetItems and DoView_DataUpdateDirect.
    /// </summary>
    public IEnumerable<AllalioPropertyInfo> AdditionalProperties
    {
      get
      {
        for (int i = 0; i < INT_MaxGroupingFields; ++i)
        {
          yield return new AllalioPropertyInfo("GroupingField" + i, typeof(object));
        }

        IEnumerable<ICfgPivotGridViewItem> items = ChartView.ViewInfo.ChartViewAnalytics().PivotGridView.Items().Items().OfType<ICfgPivotGridViewItem>();
        ICfgStorageRegistry registry = GetStorageRegistry();

        const string fullName = "System.DateTimeOffset";

        using (IEnumerator<ICfgStorageRegistryField> dateFields =
          registry.Fields().Where(i => i.Kind == BfStorageRegistryFieldKind.Default && i.NonNullableTypeName == fullName).GetEnumerator())
        {
          while (dateFields.MoveNext())
          {
            ICfgStorageRegistryField dateField = dateFields.Current;
            yield return new AllalioPropertyInfo(dateField.Name, dateField.RepositoryItem().ValueType);
            foreach (ICfgPivotGridViewItem pivotGridViewItem in items.Where(i => i.ParentItemName == dateField.Name))
            {
              yield return new AllalioPropertyInfo(pivotGridViewItem.Name, pivotGridViewItem.ValueType);
            }
          }
        }

        foreach (ICfgPivotGridViewItem pivotGridViewItem in items.Where(i => i.IsMeasure()))
        {
          yield return new AllalioPropertyInfo(pivotGridViewItem.Name, pivotGridViewItem.ValueType);
        }
      }
    }

    public IEnumerable<Type> AdditionalViewInterfaces
    {
      get
      {
        yield return typeof(IBfcChartViewEmptyInterface);
      }
    }

    public IEnumerable<Type> AdditionalDataInterfaces
    {
      get
      {
        yield break;
      }
    }

    /// <summary>
    /// Created on first use. The same table is reused for every update and emptied by
    /// SetupDataSourceColumns and on deactivation.
    /// </summary>
    private AllalioDataTable PointsDataSource
    {
      get
      {
        if (pointsDataSource == null)
        {
          pointsDataSource = new AllalioDataTable();
        }
        return pointsDataSource;
      }
    }
    private AllalioDataTable pointsDataSource;
    /// <summary>
    /// Caches each pivot item's FormatInfo for FormatPivotItemValue, so GetFormatInfo runs once per
    /// item until deactivation.
    /// </summary>
    private readonly Dictionary<ICfgPivotGridViewItem, FormatInfo> itemFormatInfos = new Dictionary<ICfgPivotGridViewItem, FormatInfo>();
    /// <summary>
    /// Keyed by series name and refilled on every ApplyPoints, so stale names from earlier data are
    /// dropped.
    /// </summary>
    private readonly Dictionary<string, SeriesFormatInfo> seriesFormatInfos = new Dictionary<string, SeriesFormatInfo>();

    /// <summary>
    /// Drops cached formats and chart rows so that the next activation rebuilds them from fresh
    /// data.
    /// </summary>
    [Subscribe(MvcEventKeys.ViewDeactivate)]
    private void DoView_Deactivate(object sender, EventArgs ea)
    {
      itemFormatInfos.Clear();
      PointsDataSource.Clear();
      seriesFormatInfos.Clear();
    }

    /// <summary>
    /// Builds the query parameters before a refresh. It does nothing in layout edit mode or while
    /// the parent detail view's state is None.
    /// </summary>
    [Subscribe(MvcEventKeys.TimerAction)]
    protected virtual void DoRefreshingDataSource(object o, EventArgs ea)
    {
      if (View.IsInLayoutEditMode() || IsParentDetailViewHasStateNone)
      {
        return;
      }

      ICfgStorageRegistry registry = GetStorageRegistry();
      TableMetaNameParameters.TableMetaName = registry.Table.MetaName;

      // The field list is rebuilt from scratch on every tick.
      FieldsParameters.Clear();

      ICfgChartViewAnalyticsLayout layout = ChartView.CurrentLayout().AnalyticsLayout();

      // Dimensions in layout Index order become GroupingField0 and GroupingField1, numbered by
      // their position in that sorted sequence. A third dimension throws after the first two have
      // already been added.
      layout.
        Items().
          Where(i => i.Item.IsDimension()).
          OrderBy(i => i.Index).
          ForEach(
          (i, n) =>
          {
            if (n >= INT_MaxGroupingFields)
            {
              throw new InvalidOperationException("Too many dimension fields");
            }
            FieldsParameters.AddSafe(i.Item.ToQueryField("GroupingField" + n));
          });

      BfdAnalyticsDataSettings settings = layout.AnalyticSettings;
      // In history mode, the base date field at the chosen scale is also queried;
      // DoView_DataUpdateDirect later uses it as the X argument.
      if (settings.HystoryMode)
      {
        string fieldName = registry.GetBaseDateField(settings).GetFieldDateByScale(settings.ScaleKind);
        ICfgTableViewItem item = ChartView.ViewInfo.ChartViewAnalytics().PivotGridView.Item(fieldName);
        FieldsParameters.AddSafe(item.ToQueryField());
      }

      IEnumerable<ICfgChartViewAnalyticsItem> measures = layout.Items().Where(i => i.Item.IsMeasure());
      foreach (ICfgChartViewAnalyticsItem measure in measures)
      {
        FieldsParameters.AddSafe(measure.Item.ToQueryField());
      }

      // DoView_DataUpdateDirect reads these settings back, so that its history-mode check matches
      // the query that produced the data.
      StorageRegistryDataRefreshingController.AnalyticsDataSettings = settings;
    }

    /// <summary>
    /// Any DurationMode other than None makes the item a duration.
    /// </summary>
    private static bool IsDuration(ICfgChartViewAnalyticsItem item)
    {
      return item.Item.DurationMode != AllalioDurationEditorMode.None;
    }

    /// <summary>
    /// Reads the state of the parent detail view's general controller; both handlers skip their
    /// work when it is None.
    /// </summary>
    private bool IsParentDetailViewHasStateNone
    {
      get
      {
        return (View.ParentView as IMvcDetailView).With(i => i.FindService<IMvcDetailViewGeneralController>()).With(
          i => i.State == MvcDetailViewState.None);
      }
    }

    /// <summary>
    /// Turns the rows of DataSource into series and points and passes them to ApplyPoints. Nothing
    /// changes when the layout has no measure.
    /// </summary>
    [Subscribe(MvcEventKeys.ViewDataUpdateDirect)]
    private void DoView_DataUpdateDirect(object sender, EventArgs ea)
    {
      if (View.IsInLayoutEditMode() || IsParentDetailViewHasStateNone)
      {
        return;
      }

      Tuple<ICfgChartViewAnalyticsItem, AllalioPropertyAccessor>[] dimensions;
      Tuple<ICfgChartViewAnalyticsItem, AllalioPropertyAccessor>[] measures;

      dimensions = GetItems(i => i.Item.IsDimension());
      measures = GetItems(i => i.Item.IsMeasure());
      if (measures.IsEnumerableEmpty())
      {
        return;
      }

      bool hystoryMode = StorageRegistryDataRefreshingController.AnalyticsDataSettings.HystoryMode;
      ICfgStorageRegistry registry = GetStorageRegistry();
      ICfgChartViewAnalyticsLayout layout = ChartView.CurrentLayout().AnalyticsLayout();
      string fieldName = registry.GetBaseDateField(layout.AnalyticSettings).GetFieldDateByScale(
        layout.AnalyticSettings.ScaleKind);

      // Reset first, so that an earlier update's Y-axis format cannot carry over.
      axisYFormatFunc = null;
      axisYFormatInfo = null;
      // If any measure is a duration, the Y axis shows durations in the first such measure's mode.
      // Otherwise it uses the first measure's field format, or no FormatInfo when that format is
      // empty.
      ICfgChartViewAnalyticsItem firstYItem = measures.
        Select(i => i.Item1).
        FirstOrDefault(IsDuration);

      if (firstYItem != null)
      {
        axisYFormatFunc = DurationFormat;
        axisYDurationMode = firstYItem.Item.DurationMode;
      }
      else
      {
        axisYFormatFunc = i => CustomFormatY(i, GetString);
        firstYItem = measures[0].Item1;
        if (firstYItem.Item.FieldFormat.IsNotEmpty())
        {
          axisYFormatInfo = firstYItem.Item.GetFormatInfo();
        }
      }

      ICfgPivotGridViewItem argumentItem;
      // The X item is the history date field, or otherwise the layout dimension with Index 0; it
      // may be null when no such dimension exists.
      if (hystoryMode)
      {
        argumentItem = (ICfgPivotGridViewItem)ChartView.ViewInfo.ChartViewAnalytics().PivotGridView.Item(fieldName);
      }
      else
      {
        argumentItem =
          ChartView.CurrentLayout().AnalyticsLayout().Items().Where(i => i.Index == 0 && i.Item.IsDimension()).
            Select(i => i.Item).FirstOrDefault();
      }

      var points = new Dictionary<string, SeriesData>();
      var arguments = new Dictionary<object, ArgumentData>();

      IEnumerable<AllalioBaseDataObject> dataSource = DataSource.OfType<AllalioBaseDataObject>();

      // Aligned by index with measures: duration items get only a mode and others only a
      // FormatInfo, and series creation later picks entries by measureIndex.
      var formats = new List<Tuple<FormatInfo, AllalioDurationEditorMode?>>();
      foreach (ICfgChartViewAnalyticsItem item in measures.Select(i => i.Item1))
      {
        FormatInfo info = null;
        AllalioDurationEditorMode? duration = null;
        if (IsDuration(item))
        {
          duration = item.Item.DurationMode;
        }
        else
        {
          info = item.Item.GetFormatInfo();
        }
        formats.Add(Tuple.Create(info, duration));
      }

      // A null X value becomes DBNull.Value, so it can serve as a dictionary key and sorts first
      // in ApplyPoints.
      AllalioPropertyAccessor argumentAccessor = GetDataObjectInfo()[hystoryMode ? fieldName : "GroupingField0"];
      foreach (AllalioBaseDataObject row in dataSource)
      {
        ArgumentData arg = arguments.GetCacheValue(argumentAccessor.Get(row, false) ?? DBNull.Value, i => new ArgumentData(i));

        // The series suffix joins, with " - ", the values of the dimensions not used as X: all
        // dimensions in history mode, otherwise those with Index above 0.
        string seriesBaseName = "";

        dimensions.Where(i => hystoryMode || i.Item1.Index > 0).
          ForEach(i => AddName(ref seriesBaseName, FormatPivotItemValue(i.Item1.Item, i.Item2.Get(row, false))));

        for (int measureIndex = 0; measureIndex < measures.Length; measureIndex++)
        {
          ICfgChartViewAnalyticsItem measureItem = measures[measureIndex].Item1;

          // For example, measure "Sales" with the remaining value "North" gives "Sales, North",
          // and with no remaining dimensions just "Sales". Rows producing the same name add points
          // to the same series.
          string name;
          if (seriesBaseName.IsNullOrEmpty())
          {
            name = measureItem.Item.DisplayName;
          }
          else
          {
            name = "{0}, {1}".FormatEx(measureItem.Item.DisplayName, seriesBaseName);
          }
          SeriesData pointData = points.GetCacheValue(name, k =>
          {
            Tuple<FormatInfo, AllalioDurationEditorMode?> format = formats[measureIndex];

            return new SeriesData(k, format.Item1, format.Item2, measureItem);
          });

          // Each row adds one point per measure, to the series selected by that row's dimension
          // values.
          object value = measures[measureIndex].Item2.Get(row, false);
          if (pointData.Type == null && value != null)
          {
            pointData.Type = value.GetType();
          }
          pointData.Points.Add(new PointData(arg, value));
        }
      }

      // Arguments arrive in first-seen order; ApplyPoints sorts them.
      ApplyPoints(points, arguments.Values.ToList(), argumentItem, hystoryMode);
    }

    /// <summary>
    /// One column per series ("Data0", "Data1", and so on) in the enumeration order of points, then
    /// a string "Arguments" column last. ApplyPoints relies on column n belonging to the nth series
    /// and on the last index holding the argument text.
    /// </summary>
    private List<AllalioColumnDescriptor> SetupDataSourceColumns(Dictionary<string, SeriesData> points)
    {
      PointsDataSource.Clear();
      List<AllalioColumnDescriptor> columns = points.Select((i, n) => new AllalioColumnDescriptor("Data" + n, i.Value.Type, true)).ToList();
      columns.Add(new AllalioColumnDescriptor("Arguments", typeof(string), true));
      PointsDataSource.SetColumnList(columns.ToArray());
      return columns;
    }

    /// <summary>
    /// Formats the lookup's Guid id as 32 hex characters with no dashes and parses what follows the
    /// first run of zeros. For example, thirty-one zeros followed by "5" gives 5. A string with no
    /// such run gives 0.
    /// </summary>
    public static long GetEnumValue(object val)
    {
      AllalioLookupValue lookupValue = val.As<AllalioLookupValue>();
      Guid uid = lookupValue.Id.As<Guid>();

      Match match = rg.Match(uid.ToString("N"));
      if (!match.Success)
      {
        return 0;
      }

      return Convert.ToInt64(match.Groups["dig"].Value);
    }

    private static readonly Regex rg = new Regex("0+(?<dig>[^0][0-9]*)", RegexOptions.Compiled);

    /// <summary>
    /// When every enum value has Follow 0, it compares the numeric values directly. Otherwise it
    /// compares the Follow of the matching entries; for example, values 1 and 2 with Follow 20 and
    /// 10 put 2 first.
    /// </summary>
    public static int CompareEnums(object v1, object v2, ICfgEnum enumInfo)
    {
      long val1 = GetEnumValue(v1);
      long val2 = GetEnumValue(v2);
      if (enumInfo.With(i => i.Values().All(j => j.Follow == 0)))
      {
        return Comparer<long>.Default.Compare(val1, val2);
      }

      return Comparer<long>.Default.Compare(
        enumInfo.Values().FirstOrDefault(i => i.IntValue == val1).With(i => i.Follow),
        enumInfo.Values().FirstOrDefault(i => i.IntValue == val2).With(i => i.Follow));
    }

    /// <summary>
    /// A dimension table meta name of the form "Dim_Enum_X" yields the enum name X.
    /// </summary>
    private static readonly Regex rEnumName = new Regex("^Dim_Enum_(?<name>.*)$", RegexOptions.Compiled);

    /// <summary>
    /// Runs in this order: unbind, keep matching series, rebuild the columns, sort the arguments,
    /// add one row per argument, write the values, then rebind the table.
    /// </summary>
    private void ApplyPoints(
      Dictionary<string, SeriesData> points, List<ArgumentData> arguments,
      ICfgPivotGridViewItem xAxisItem, bool hystoryMode)
    {
      if (points.Count == 0)
      {
        // binding to modified data source cause an exception
        ChartView.ChartControl.DataSource = null;
        return;
      }

      // New series take the view type of the chart's first existing series.
      ViewType viewType = ChartView.ChartControl.Series.OfType<Series>().FirstOrDefault().With(
        i => i.View).With(i => SeriesViewFactory.GetViewType(i));

      ChartView.ChartControl.DataSource = null;
      seriesFormatInfos.Clear();

      var series = new Dictionary<string, Series>();

      // Existing series whose names still occur keep their settings; the rest disappear when
      // Series is cleared.
      foreach (Series s in ChartView.ChartControl.Series)
      {
        if (points.ContainsKey(s.Name))
        {
          series.Add(s.Name, s);
        }
      }
      ChartView.ChartControl.Series.Clear();

      List<AllalioColumnDescriptor> columnArray = SetupDataSourceColumns(points);

      // The enum used for X ordering is found by the X item's registry field type name, or else
      // through the dimension storage registry whose table is the item's data source table.
      ICfgEnum enumInfo = xAxisItem == null ? null : xAxisItem.Configuration.FindEnum(xAxisItem.SourceRegistryField.NonNullableTypeName);

      if (enumInfo == null && xAxisItem != null)
      {
        ICfgTableInfo tableInfo = xAxisItem.Configuration.FindTableInfoByName(xAxisItem.DataSourceName, false);
        string enumName = tableInfo.With(
          i => xAxisItem.Configuration.StorageRegistries().Dimensions().FirstOrDefault(k => k.Table == i)).With(
            i => i.MetaName);

        if (enumName.IsNotEmpty())
        {
          Match m = rEnumName.Match(enumName);
          if (m.Success)
          {
            enumInfo = xAxisItem.Configuration.FindEnum(m.Groups["name"].Value);
          }
        }
      }

      // DBNull arguments sort first, then arguments follow enum order when an enum was found, and
      // otherwise the default object comparison.
      arguments.Sort((v1, v2) =>
      {
        bool i1 = v1.Argument is DBNull;
        bool i2 = v2.Argument is DBNull;

        if (i1 && i2)
        {
          return 0;
        }
        if (i1)
        {
          return -1;
        }
        if (i2)
        {
          return 1;
        }
        if (enumInfo == null)
        {
          return Comparer<object>.Default.Compare(v1.Argument, v2.Argument);
        }
        return CompareEnums(v1.Argument, v2.Argument, enumInfo);
      });

      // Each argument gets its own row; the last column holds its text, with the localized empty
      // caption used when the text is empty or there is no X item.
      foreach (ArgumentData arg in arguments)
      {
        arg.Row = PointsDataSource.AddNew();

        string dimensionValue = xAxisItem == null ? null : FormatPivotItemValue(xAxisItem, arg.Argument);

        if (dimensionValue.IsNullOrEmpty())
        {
          dimensionValue = GetString("DimensionFieldValueEmptyCaption");
        }

        arg.Row[columnArray.Count - 1] = dimensionValue.CutCenter(30);
      }

      // row counts series, which matches the Data column index because the columns were built from
      // the same enumeration of points.
      int row = 0;
      var processedSeries = new HashSet<Series>();
      foreach (var result in points)
      {
        SeriesData resultItem = result.Value;

        // Reuses a kept series or creates one with the shared view type. The ArgumentException
        // some views raise when setting ResolveOverlappingMode is swallowed, so the series is
        // still created.
        Series curve = series.GetCacheValue(
          resultItem.Name,
          i =>
          {
            var s = new Series(i, viewType);
            try
            {
              s.Label.ResolveOverlappingMode = ResolveOverlappingMode.Default;
            }
            catch (ArgumentException)
            {
            }
            return s;
          });

        // Names are unique here because they are the keys of points and the dictionary was cleared
        // above.
        seriesFormatInfos.Add(curve.Name, new SeriesFormatInfo(resultItem.FormatInfo, resultItem.DurationMode));

        if (!processedSeries.Contains(curve))
        {
          processedSeries.Add(curve);

          // TopN settings come from the measure's options and also depend on history mode.
          curve.SetupTopN(resultItem.MeasureItem.TopNOptions(), hystoryMode);
        }

        curve.ArgumentDataMember = "Arguments";
        curve.ValueDataMembers.Clear();
        curve.ValueDataMembers.AddRange("Data" + row);

        // An argument that has no point in this series leaves its cell in that row unset.
        foreach (var pointData in resultItem.Points)
        {
          pointData.Argument.Row[row] = pointData.PointValue;
        }

        ++row;
      }

      // The chart is bound to the filled table only after the series and the chart options are in
      // place.
      ChartView.ChartControl.Series.AddRange(series.Values.ToArray());
      MvcChartViewLayoutActionController.UpdateChartViewOptions(ChartView.ChartControl, null);
      ChartView.ChartControl.DataSource = PointsDataSource;
    }

    /// <summary>
    /// Uses the item's own pivot formatting first; when that yields empty text, it falls back to
    /// CustomFormat with the item's cached FormatInfo.
    /// </summary>
    private string FormatPivotItemValue(ICfgPivotGridViewItem item, object value)
    {
      string res = item.FormatPivotField(value, (i, v) => string.Empty);
      if (res.IsNullOrEmpty())
      {
        res = CustomFormat(
          itemFormatInfos.GetCacheValue(item,
          i => i.GetFormatInfo()),
          value, GetString);
      }
      return res;
    }

    /// <summary>
    /// Returns the layout items that pass the filter, sorted by Index and paired with their row
    /// accessor: measures by item name, dimensions by "GroupingField" plus the item's Index.
    /// </summary>
    private Tuple<ICfgChartViewAnalyticsItem, AllalioPropertyAccessor>[] GetItems(Func<ICfgChartViewAnalyticsItem, bool> filter)
    {
      AllalioDataObjectInfo dataObjectInfo = GetDataObjectInfo();

      return
        ChartView.CurrentLayout().AnalyticsLayout().Items().
          OrderBy(i => i.Index).Where(filter).Select(
          i =>
            Tuple.Create(
              i,
              dataObjectInfo[i.Item.IsMeasure() ? i.Item.Name : "GroupingField" + i.Index])
          ).ToArray();
    }

    /// <summary>
    /// Example: "North" followed by "Retail" gives "North - Retail". The result is written through
    /// ref and also returned.
    /// </summary>
    private static string AddName(ref string name, string subName)
    {
      if (name.IsNotEmpty())
      {
        name = name + " - " + subName;
      }
      else
      {
        name = subName;
      }
      return name;
    }

    private ICfgDurationUserOptions durationUserOptions;

    /// <summary>
    /// Loaded from the configuration on first use and cached afterwards.
    /// </summary>
    public ICfgDurationUserOptions DurationUserOptions
    {
      get { return durationUserOptions ?? (durationUserOptions = Configuration.UserOptions().DurationUserOptions()); }
    }

    private ICfgDurationSettings durationSettings;

    public ICfgDurationSettings DurationSettings
    {
      get { return durationSettings ?? (durationSettings = Configuration.DurationSettings()); }
    }

    private AllalioDuration GetDurationValue(object value, AllalioDurationEditorMode durationMode)
    {
      return Configuration.CreateDurationValueByUserOptions(DurationUserOptions, DurationSettings, value, durationMode);
    }

    /// <summary>
    /// A zero duration yields empty text, so label callers fall back to the default value and the
    /// axis keeps its own text.
    /// </summary>
    private string GetDurationDisplayValue(object value, AllalioDurationEditorMode durationMode, bool shortFormat)
    {
      AllalioDuration duration = GetDurationValue(value, durationMode);
      if (duration.Value == 0)
      {
        return string.Empty;
      }
      return Configuration.FormatDuration(duration, shortFormat);
    }

    /// <summary>
    /// Set in DoView_DataUpdateDirect and read by ChartControl_CustomDrawAxisLabel; it stays null
    /// before the first update.
    /// </summary>
    private Func<object, string> axisYFormatFunc;
    private AllalioDurationEditorMode axisYDurationMode;
    private FormatInfo axisYFormatInfo;

    /// <summary>
    /// Only double values are formatted; null and any other type return null, so callers keep the
    /// default text.
    /// </summary>
    private string DurationFormat(object value, AllalioDurationEditorMode durationMode, bool shortFormat)
    {
      if (value == null)
      {
        return null;
      }

      double? dbl = value as double?;
      if (dbl != null)
      {
        return GetDurationDisplayValue(dbl.Value, durationMode, shortFormat);
      }

      return null;
    }

    /// <summary>
    /// The legend text is replaced only when the pattern contains {S}; the argument and value
    /// placeholders then receive null.
    /// </summary>
    private void ChartControl_CustomDrawSeries(object sender, CustomDrawSeriesEventArgs e)
    {
      if (e.Series.LegendPointOptions.Pattern.Contains("{S}"))
      {
        e.LegendText = GetFormat(e.Series.LegendPointOptions).FormatEx(null, null, e.Series.Name.CutCenter(30));
      }
    }

    /// <summary>
    /// Point text uses a short-format duration or the series FormatInfo. Pie and funnel legends are
    /// rewritten unless the numeric format is Number, and labels are rewritten for every view that
    /// is not a pie.
    /// </summary>
    private void ChartControl_CustomDrawSeriesPoint(object sender, CustomDrawSeriesPointEventArgs e)
    {
      SeriesFormatInfo formatInfo;
      if (!seriesFormatInfos.TryGetValue(e.Series.Name, out formatInfo) || formatInfo == null)
      {
        return;
      }

      string text = null;

      if (formatInfo.DurationMode != null && formatInfo.DurationMode != AllalioDurationEditorMode.None)
      {
        text = DurationFormat(e.SeriesPoint.Values[0], formatInfo.DurationMode.Value, true);
      }
      else if (formatInfo.FormatInfo != null)
      {
        text = formatInfo.FormatInfo.GetDisplayText(e.SeriesPoint.Values[0]);
      }

      ViewType viewType = SeriesViewFactory.GetViewType(e.Series.View);

      if (
        MvcChartViewLayoutActionController.IsPieView(viewType) ||
        viewType.AnyOf(ViewType.Funnel, ViewType.Funnel3D))
      {
        if (e.Series.LegendPointOptions.ValueNumericOptions.Format != NumericFormat.Number)
        {
          e.LegendText = GetFullText(e.Series.LegendPointOptions, e, text, e.LegendText);
        }
      }

      if (!MvcChartViewLayoutActionController.IsPieView(viewType))
      {
        e.LabelText = GetFullText(e.Series.PointOptions, e, text, e.LegendText);
      }
    }

    /// <summary>
    /// Turns chart placeholders into composite-format slots: {A} becomes {0}, {V} becomes {1} and
    /// {S} becomes {2}. For example, "{S}: {V}" becomes "{2}: {1}".
    /// </summary>
    private static string GetFormat(PointOptions pointOptions)
    {
      return pointOptions.Pattern.Replace("{A}", "{0}").Replace("{V}", "{1}").Replace("{S}", "{2}");
    }

    /// <summary>
    /// Uses defValue as the value text when the formatted text is empty; the series name is
    /// shortened with CutCenter and a limit of 30.
    /// </summary>
    private static string GetFullText(PointOptions pointOptions, CustomDrawSeriesPointEventArgs e, string text, string defValue)
    {
      // ReSharper disable UnusedVariable
      var pointView = pointOptions.PointView;
      // ReSharper restore UnusedVariable
      string format = GetFormat(pointOptions);

      return format.FormatEx(e.SeriesPoint.Argument, text.IsNotEmpty() ? text : defValue, e.Series.Name.CutCenter(30));
    }

    /// <summary>
    /// Changes only Y-axis labels with non-null values; X labels and empty formatter output keep
    /// the default text.
    /// </summary>
    private void ChartControl_CustomDrawAxisLabel(object sender, CustomDrawAxisLabelEventArgs e)
    {
      if (e.Item.AxisValue == null)
      {
        return;
      }
      if (IsAxisX(e.Item.Axis))
      {
        return;
      }
      if (IsAxisY(e.Item.Axis))
      {
        if (axisYFormatFunc == null)
        {
          return;
        }

        string text = axisYFormatFunc(e.Item.AxisValue);
        if (text.IsNotEmpty())
        {
          e.Item.Text = text;
        }
      }
    }

    private string DurationFormat(object value)
    {
      return DurationFormat(value, axisYDurationMode, false);
    }

    /// <summary>
    /// The axis kind is recognized by its runtime type name containing "AxisX" or "AxisY".
    /// </summary>
    private static bool IsAxisX(AxisBase axis)
    {
      return axis.GetType().Name.Contains("AxisX");
    }

    private static bool IsAxisY(AxisBase axis)
    {
      return axis.GetType().Name.Contains("AxisY");
    }

    private string CustomFormatY(object value, Func<string, string> localizer)
    {
      return CustomFormat(axisYFormatInfo, value, localizer);
    }

    /// <summary>
    /// Tries, in order: lookup display text, enum display name, the value's own formattable
    /// ToString, a non-empty FormatInfo, and finally ToStringSafe.
    /// </summary>
    private static string CustomFormat(FormatInfo formatInfo, object value, Func<string, string> localizer)
    {
      if (value == null)
      {
        return null;
      }

      AllalioLookupValue? lookupValue = value as AllalioLookupValue?;
      if (lookupValue != null)
      {
        return lookupValue.Value.DisplayText;
      }

      AllalioEnumValue? enumValue = value as AllalioEnumValue?;
      if (enumValue != null)
      {
        return enumValue.Value.EnumValueDisplayName;
      }

      var formatableValue = value as IAllalioFormatableValue;
      return formatableValue != null
               ? formatableValue.ToString(formatInfo, localizer)
               : (formatInfo != null && !formatInfo.IsEmpty
                    ? formatInfo.GetDisplayText(value)
                    : value.ToStringSafe());
    }
  }
}
