// Stand-in for the maker's framework: reading and writing the views model (see CfgViews.cs for the layout of the nodes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf
{
	using Allalio.Bf.Configuration;

	/// <summary>The stand-in's view data (values kept on the view node without interface properties).</summary>
	public static partial class CfgViewModel
	{
		public const string DefaultLayoutName = "[default_context]";

		/// <summary>The row interface the view shows.</summary>
		public static Type RowType(this ICfgView view) { return view.GetNodeValue<Type>("RowType"); }
		public static void SetRowType(this ICfgView view, Type rowType) { view.SetNodeValue("RowType", rowType); }

		public static BfViewKind ViewKind(this ICfgView view) { return view.GetNodeValue<BfViewKind>("ViewKind"); }
		public static void SetViewKind(this ICfgView view, BfViewKind kind) { view.SetNodeValue("ViewKind", kind); }

		public static int ViewVersion(this ICfgView view) { return view.GetNodeValue<int>("ViewVersion"); }
		public static void SetViewVersion(this ICfgView view, int version) { view.SetNodeValue("ViewVersion", version); }

		/// <summary>The row property shown as the preview line of a grid.</summary>
		public static string PreviewColumn(this ICfgView view) { return view.GetNodeValue<string>("PreviewColumn"); }

		/// <summary>Name of the detail view a grid opens for its rows.</summary>
		public static string DetailViewName(this ICfgView view) { return view.GetNodeValue<string>("DetailViewName"); }

		/// <summary>Uses the named bar layout (BarManagerBuilder(name)) for the view shown with these flags.</summary>
		public static void SetDefaultBarManagerLayoutName(this ICfgView view, BfViewFlags flags, string layoutName)
		{
			view.SetNodeValue("BarLayout." + flags, layoutName);
		}

		public static string DefaultBarManagerLayoutName(this ICfgView view, BfViewFlags flags)
		{
			return view.GetNodeValue<string>("BarLayout." + flags) ?? view.GetNodeValue<string>("BarLayout." + BfViewFlags.None);
		}

		/// <summary>The display settings node of the view.</summary>
		public static ICfgViewContext Context(this ICfgView view) { return view.GetChild<ICfgViewContext>(false); }

		/// <summary>The follow sorting settings of the view's context (created when missing: off).</summary>
		public static ICfgFollowSortingContext FollowSorting(this ICfgViewContext context) { return context.GetChild<ICfgFollowSortingContext>(false); }

		/// <summary>The views below this view.</summary>
		public static IEnumerable<ICfgView> SubViews(this ICfgView view) { return view.ChildNodes.OfType<ICfgView>(); }

		/// <summary>The view's owner view (for sub views), else null.</summary>
		public static ICfgView OwnerView(this ICfgView view) { return view.ParentNode() as ICfgView; }

		/// <summary>True when the view shows rows of T (the row type is T or implements it).</summary>
		public static bool IsViewOf<T>(this ICfgView view)
		{
			var rowType = view == null ? null : view.RowType();
			return rowType != null && typeof(T).IsAssignableFrom(rowType);
		}

		/// <summary>The items container of the view.</summary>
		public static ICfgViewItems Items(this ICfgView view)
		{
			if (view is ICfgDetailView) return ((ICfgDetailView)view).Items();
			if (view is ICfgTableView) return ((ICfgTableView)view).Items();
			return view.GetChild<ICfgViewItems>(false);
		}

		/// <summary>The items container of a table view.</summary>
		public static ICfgTableViewItems Items(this ICfgTableView view) { return view.GetChild<ICfgTableViewItems>(false); }

		public static IEnumerable<ICfgTableViewItem> Items(this ICfgTableViewItems items) { return items.ChildNodes.OfType<ICfgTableViewItem>(); }

		/// <summary>The items container of a detail view.</summary>
		public static ICfgDetailViewItems Items(this ICfgDetailView view) { return view.GetChild<ICfgDetailViewItems>(false); }

		public static IEnumerable<ICfgDetailViewItem> Items(this ICfgDetailViewItems items) { return items.ChildNodes.OfType<ICfgDetailViewItem>(); }

		public static IEnumerable<ICfgDetailViewItem> Items(this ICfgViewItems items) { return items.ChildNodes.OfType<ICfgDetailViewItem>(); }

		/// <summary>The item of the row property, else null.</summary>
		public static ICfgDetailViewItem Item(this ICfgView view, string name)
		{
			return view.Items().Items().FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public static ICfgTableViewItem Item(this ICfgTableView view, string name)
		{
			return view.Items().Items().OfType<ICfgTableViewItem>().FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public static ICfgDetailViewItem Item<TRow>(this ICfgView view, System.Linq.Expressions.Expression<Func<TRow, object>> property)
		{
			var body = property.Body is System.Linq.Expressions.UnaryExpression ? ((System.Linq.Expressions.UnaryExpression)property.Body).Operand : property.Body;
			var member = body as System.Linq.Expressions.MemberExpression;
			return member == null ? null : view.Item(member.Member.Name);
		}

		/// <summary>The table view an item belongs to.</summary>
		public static ICfgTableView TableView(this ICfgTableViewItem item) { return item.ParentNode() == null ? null : item.ParentNode().ParentNode() as ICfgTableView; }

		/// <summary>The current (default) layout of a table view, created when missing (a grid layout for grids).</summary>
		/// <summary>The layout of the context (the default context is the current layout).</summary>
		public static ICfgTableViewLayout CurrentTableLayout(this ICfgTableView view, string contextName)
		{
			return contextName == null || contextName == DefaultLayoutName ? view.CurrentTableLayout() : view.GetChild<ICfgTableViewLayout>(true, contextName) ?? view.CurrentTableLayout();
		}

		public static ICfgTableViewLayout CurrentTableLayout(this ICfgTableView view)
		{
			var layout = view.ChildNodes.OfType<ICfgTableViewLayout>().FirstOrDefault();
			if (layout != null) return layout;
			return (ICfgTableViewLayout)((AllalioConfigurationNode)view).GetChild(LayoutTypeOf(view), false, new object[] { DefaultLayoutName });
		}

		/// <summary>The node type of a new layout of the view: grid layouts for grids, pivot layouts for pivot grids, else
		/// plain table layouts.</summary>
		static Type LayoutTypeOf(ICfgView view)
		{
			if (view is ICfgGridView) return typeof(ICfgGridViewLayout);
			if (view is Allalio.Bf.Configuration.Views.PivotGridView.ICfgPivotGridView) return typeof(Allalio.Bf.Client.Mvc.Views.PivotGridView.ICfgPivotGridViewLayout);
			return typeof(ICfgTableViewLayout);
		}

		public static IEnumerable<ICfgTableViewColumn> Columns(this ICfgTableViewLayout layout) { return layout.ChildNodes.OfType<ICfgTableViewColumn>(); }

		/// <summary>The filter node of the layout (created empty when missing).</summary>
		public static ICfgTableViewFilter GetViewFilter(this ICfgTableViewLayout layout)
		{
			var filter = layout.GetChild<ICfgTableViewFilter>(false);
			// the filter itself is kept in files as the layout's Filter text
			if (ReferenceEquals(filter.Filter, null) && !string.IsNullOrEmpty(layout.Filter))
				filter.Filter = DevExpress.Data.Filtering.CriteriaOperator.Parse(layout.Filter);
			return filter;
		}

		/// <summary>The filter of the view's layout of the context.</summary>
		public static ICfgTableViewFilter GetViewFilter(this ICfgTableView view, object layoutContext)
		{
			return view.CurrentTableLayout(layoutContext as string).GetViewFilter();
		}

		/// <summary>The navigator filters of the layout filter.</summary>
		public static IEnumerable<ICfgTableViewFilterItem> Items(this ICfgTableViewFilter filter) { return filter.ChildNodes.OfType<ICfgTableViewFilterItem>(); }

		/// <summary>Sets the user's filter of the layout (also its text in the layout's Filter); with addToHistory the
		/// filter's text is appended to the history.</summary>
		public static void SetViewUserFilter(this ICfgTableViewFilter filter, DevExpress.Data.Filtering.CriteriaOperator criteria, bool addToHistory)
		{
			filter.Filter = criteria;
			var text = ReferenceEquals(criteria, null) ? null : criteria.ToString();
			var layout = filter.ParentNode() as ICfgTableViewLayout;
			if (layout != null) layout.Filter = text;
			if (addToHistory && !string.IsNullOrEmpty(text))
				filter.History = (filter.History ?? new string[0]).Where(i => i != text).Concat(new[] { text }).ToArray();
		}

		/// <summary>The user's filter of the layout, null when none is set.</summary>
		public static DevExpress.Data.Filtering.CriteriaOperator GetViewUserFilter(this ICfgTableViewLayout layout)
		{
			return layout.GetViewFilter().Filter;
		}

		/// <summary>Sets the user's filter of the layout.</summary>
		public static void SetFilter(this ICfgTableViewLayout layout, DevExpress.Data.Filtering.CriteriaOperator criteria)
		{
			layout.GetViewFilter().SetViewUserFilter(criteria, false);
		}

		/// <summary>The analytics layout of a chart view's layout (its dimensions and measures), created when missing.</summary>
		public static Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor.ICfgChartViewAnalyticsLayout AnalyticsLayout(this ICfgTableViewLayout layout)
		{
			return layout.GetChild<Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor.ICfgChartViewAnalyticsLayout>(false);
		}

		/// <summary>The column of the row property in the layout, created (hidden, unsorted, ungrouped) when missing.</summary>
		public static ICfgTableViewColumn Column(this ICfgTableViewLayout layout, string name)
		{
			var column = layout.Columns().FirstOrDefault(i => string.Equals(i.ItemName, name, StringComparison.OrdinalIgnoreCase));
			if (column != null) return column;
			column = layout is ICfgGridViewLayout ? (ICfgTableViewColumn)layout.GetChild<ICfgGridViewColumn>(false, name) : layout.GetChild<ICfgTableViewColumn>(false, name);
			column.VisibleIndex = -1;
			column.GroupIndex = -1;
			column.SortIndex = -1;
			return column;
		}

		/// <summary>The layout of a detail view, created when missing.</summary>
		public static ICfgDetailViewLayout CurrentDetailLayout(this ICfgDetailView view)
		{
			return view.ChildNodes.OfType<ICfgDetailViewLayout>().FirstOrDefault() ?? view.GetChild<ICfgDetailViewLayout>(false, DefaultLayoutName);
		}

		/// <summary>The row property the rows are identified by: the [AllalioKey] property of the row type, else "Id".</summary>
		public static string KeyFieldName(this ICfgTableView view)
		{
			var rowType = view.RowType();
			if (rowType == null) return null;
			var key = RowProperties(rowType).FirstOrDefault(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "AllalioKeyAttribute"));
			if (key != null) return key.Name;
			return RowProperties(rowType).Any(p => p.Name == "Id") ? "Id" : null;
		}

		/// <summary>Name of the table the view's rows come from (set by whoever builds entity views), else null.</summary>
		public static string TableMetaName(this ICfgView view) { return view.GetNodeValue<string>("TableMetaName"); }

		/// <summary>The readable properties of a row interface and its base interfaces (declaration order, no duplicates).</summary>
		public static IEnumerable<PropertyInfo> RowProperties(Type rowType)
		{
			var types = rowType.IsInterface ? new[] { rowType }.Concat(rowType.GetInterfaces()) : new[] { rowType };
			return types.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				.Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
				.GroupBy(p => p.Name).Select(g => g.First()).ToList();
		}

		/// <summary>The first view (anywhere in the tree) matching the predicate.</summary>
		public static T FindView<T>(this IAllalioConfiguration configuration, Func<T, bool> predicate) where T : class, ICfgView
		{
			return configuration.Root.FindDescendant(predicate);
		}

		/// <summary>The view with this name.</summary>
		public static ICfgView FindView(this IAllalioConfiguration configuration, string viewName)
		{
			return configuration.Root.FindDescendant<ICfgView>(i => string.Equals(i.ViewName, viewName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The view with this name when it is a TView, else null.</summary>
		public static TView FindView<TView>(this IAllalioConfiguration configuration, string viewName) where TView : class, ICfgView
		{
			return configuration.FindView(viewName) as TView;
		}

		/// <summary>The first view of rows of TRow shown as the kind (for Default: else any view of TRow), else null.</summary>
		public static ICfgView FindView<TRow>(this IAllalioConfiguration configuration, BfViewKind kind)
		{
			var views = configuration.Views().Where(v => v.IsViewOf<TRow>()).ToList();
			return views.FirstOrDefault(v => v.ViewKind() == kind) ?? (kind == BfViewKind.Default ? views.FirstOrDefault() : null);
		}

		/// <summary>All views of the configuration (sub views included).</summary>
		public static IEnumerable<ICfgView> Views(this IAllalioConfiguration configuration)
		{
			return configuration.Root.Descendants().OfType<ICfgView>();
		}

	/// <summary>A grid view of rows of T.</summary>
		public static bool IsViewGrid<T>(this ICfgView view) { return view is ICfgGridView && view.IsViewOf<T>(); }

		/// <summary>A detail view of rows of T.</summary>
		public static bool IsViewDetail<T>(this ICfgView view) { return view is ICfgDetailView && view.IsViewOf<T>(); }
	}
}

namespace Allalio.Bf.Configuration
{
	public static class CfgCustomObjectViewConfigurationExtensions
	{
		/// <summary>A grid view of rows of T.</summary>
		public static bool IsViewGrid<T>(this ICfgView view) { return Allalio.Bf.CfgViewModel.IsViewGrid<T>(view); }

		/// <summary>A detail view of rows of T.</summary>
		public static bool IsViewDetail<T>(this ICfgView view) { return Allalio.Bf.CfgViewModel.IsViewDetail<T>(view); }
	}
}

namespace Allalio.Bf.Configuration.Views
{
	/// <summary>How a view is shown.</summary>
	public enum BfViewKind
	{
		Default = 0,
		GridView = 1,
		Grid = GridView,
		DetailView = 2,
		TreeView = 3,
		PivotGridView = 4,
		ChartView = 5,
		CalendarView = 6,
		PopupWindow = 7,
	}

	[Flags]
	public enum BfViewFlags
	{
		None = 0,
		IsMainView = 1,
		IsMaster = 2,
		Follower = 4,
		CanAddEntities = 8,
		CanEditEntities = 16,
		CanDeleteEntities = 32,
		CanCopyEntities = 64,
	}
}
