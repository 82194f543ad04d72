// Stand-in for the maker's framework: fluent builders that create view nodes (see CfgViews.cs for the stored model).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Server;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Configuration.Views.GridView
{
	/// <summary>Creates views below an owner (the configuration root, or a view for sub views).</summary>
	public interface IBfViewsBuilder
	{
		IBfViewBuilder<ICfgGridView, TRow, TRow, ICfgGridViewLayout> CreateGridView<TRow>();
		IBfViewBuilder<ICfgGridView, TRow, TRow, ICfgGridViewLayout> CreateGridView<TRow>(string viewName);
		IBfViewBuilder<ICfgDetailView, TRow, TRow, ICfgDetailViewLayout> CreateDetailView<TRow>();
		IBfViewBuilder<ICfgDetailView, TRow, TRow, ICfgDetailViewLayout> CreateDetailView<TRow>(string viewName);
	}

	/// <summary>Orders the rows of a view.</summary>
	public interface IBfSortBuilder<TRow>
	{
		IBfSortBuilder<TRow> AddSortAsc(Expression<Func<TRow, object>> column);
		IBfSortBuilder<TRow> AddSortDes(Expression<Func<TRow, object>> column);
	}
}

namespace Allalio.Bf.Configuration.Server
{
	/// <summary>Edits one view: TView the view node, TRow the row interface, TLayout the layout node.</summary>
	public interface IBfViewBuilder<TView, TRow, TDataObject, TLayout> where TView : class, ICfgView
	{
		TView ViewInfo { get; }
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> Set(params Action<TView>[] actions);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetContextProp(params Action<ICfgViewContext>[] actions);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetVisibleColumns(params Expression<Func<TRow, object>>[] columns);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetPreviewColumn(Expression<Func<TRow, object>> column);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetColumnProperties(Expression<Func<TRow, object>> column, params Action<ICfgGridViewColumn>[] actions);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetItemProperties(Expression<Func<TRow, object>> item, params Action<ICfgTableViewItem>[] actions);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetupCurrentLayout(params Action<TLayout>[] actions);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetGroupSort(Action<IBfSortBuilder<TRow>> action);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetupSubViews(params Func<IBfViewsBuilder, object>[] subViews);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetupDetailView(Func<IBfViewsBuilder, object> detailView);
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> SetViewVersion(int version);
		/// <summary>Makes the layout columns follow the view's items (visible ones first, in SetVisibleColumns order).</summary>
		IBfViewBuilder<TView, TRow, TDataObject, TLayout> LoadDefaultLayout();
	}

	/// <summary>Kinds of configuration an updater applies to.</summary>
	public enum BfConfigurationUpdaterKind
	{
		Client,
		Server,
	}

	/// <summary>Name rules of the views the builders make.</summary>
	public static class BfViewNameBuilderRules
	{
		public static string GridName(Type rowType) { return rowType.Name + ".Grid"; }
		public static string DetailName(Type rowType) { return rowType.Name + ".Detail"; }
	}
}

namespace Allalio.Bf.Configuration.LoggerView
{
	/// <summary>The names of the views the builders make for a row type.</summary>
	public static class BfViewNameBuilder
	{
		public static string ViewNameGrid<TRow>() { return BfViewNameBuilderRules.GridName(typeof(TRow)); }
		public static string ViewNameDetail<TRow>() { return BfViewNameBuilderRules.DetailName(typeof(TRow)); }
	}
}

namespace Allalio.Bf
{
	using Allalio.Configuration;
	public static class BfViewBuilderExtensions
	{
		/// <summary>A builder creating views at the root of the configuration.</summary>
		public static IBfViewsBuilder ViewBuilder(this IAllalioConfiguration configuration)
		{
			return new BfViewsBuilder(configuration.Root);
		}

		/// <summary>Creates (or finds) a view node of any view interface (e.g. ICfgAdminView) for the row type below the
		/// builder's owner, with one item per row property.</summary>
		public static TView CreateView<TView>(this IBfViewsBuilder builder, Type rowType, BfViewKind kind, string viewName) where TView : class, ICfgView
		{
			return ((BfViewsBuilder)builder).CreateView<TView>(rowType, kind, viewName);
		}

		/// <summary>A builder creating sub views below the view.</summary>
		public static IBfViewsBuilder ViewBuilder(this ICfgView view)
		{
			return new BfViewsBuilder(view);
		}
	}

	sealed class BfViewsBuilder : IBfViewsBuilder
	{
		readonly IAllalioConfigurationNode owner;

		public BfViewsBuilder(IAllalioConfigurationNode owner) { this.owner = owner; }

		public IAllalioConfigurationNode Owner { get { return owner; } }

		public IBfViewBuilder<ICfgGridView, TRow, TRow, ICfgGridViewLayout> CreateGridView<TRow>()
		{
			return CreateGridView<TRow>(BfViewNameBuilderRules.GridName(typeof(TRow)));
		}

		public IBfViewBuilder<ICfgGridView, TRow, TRow, ICfgGridViewLayout> CreateGridView<TRow>(string viewName)
		{
			var view = CreateView<ICfgGridView>(typeof(TRow), BfViewKind.GridView, viewName);
			view.CurrentTableLayout();
			return new BfViewBuilder<ICfgGridView, TRow, ICfgGridViewLayout>(view, () => (ICfgGridViewLayout)view.CurrentTableLayout());
		}

		public IBfViewBuilder<ICfgDetailView, TRow, TRow, ICfgDetailViewLayout> CreateDetailView<TRow>()
		{
			return CreateDetailView<TRow>(BfViewNameBuilderRules.DetailName(typeof(TRow)));
		}

		public IBfViewBuilder<ICfgDetailView, TRow, TRow, ICfgDetailViewLayout> CreateDetailView<TRow>(string viewName)
		{
			var view = CreateView<ICfgDetailView>(typeof(TRow), BfViewKind.DetailView, viewName);
			return new BfViewBuilder<ICfgDetailView, TRow, ICfgDetailViewLayout>(view, () => view.CurrentDetailLayout());
		}

		public TView CreateView<TView>(Type rowType, BfViewKind kind, string viewName) where TView : class, ICfgView
		{
			var view = owner.GetChild<TView>(false, viewName);
			view.SetRowType(rowType);
			view.SetViewKind(kind);
			if (string.IsNullOrEmpty(view.Caption)) view.Caption = rowType.Name;
			// one item per row property
			foreach (var property in CfgViewModel.RowProperties(rowType))
			{
				var item = view.Items().GetChild<ICfgTableViewItem>(false, property.Name);
				item.FieldName = property.Name;
				item.ValueType = property.PropertyType;
				item.ReadOnly = !property.CanWrite;
				item.AllowNull = !property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null;
			}
			return view;
		}
	}

	sealed class BfViewBuilder<TView, TRow, TLayout> : IBfViewBuilder<TView, TRow, TRow, TLayout>, IBfSortBuilder<TRow> where TView : class, ICfgView
	{
		readonly TView view;
		readonly Func<TLayout> layout;
		readonly List<string> visibleColumns = new List<string>();
		int sortIndex;

		public BfViewBuilder(TView view, Func<TLayout> layout)
		{
			this.view = view;
			this.layout = layout;
		}

		public TView ViewInfo { get { return view; } }

		ICfgTableViewLayout TableLayout { get { return view is ICfgTableView ? ((ICfgTableView)view).CurrentTableLayout() : null; } }

		static string MemberName(LambdaExpression expression)
		{
			var body = expression.Body;
			if (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
			var member = body as MemberExpression;
			if (member == null) throw new ArgumentException("Expected a row property: " + expression);
			return member.Member.Name;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> Set(params Action<TView>[] actions)
		{
			foreach (var action in actions) action(view);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetContextProp(params Action<ICfgViewContext>[] actions)
		{
			var context = view.Context();
			foreach (var action in actions) action(context);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetVisibleColumns(params Expression<Func<TRow, object>>[] columns)
		{
			visibleColumns.Clear();
			visibleColumns.AddRange(columns.Select(MemberName));
			view.SetNodeValue("VisibleColumns", visibleColumns.ToArray());
			ApplyVisibleColumns();
			return this;
		}

		void ApplyVisibleColumns()
		{
			var tableLayout = TableLayout;
			if (tableLayout == null) return;
			var names = view.GetNodeValue<string[]>("VisibleColumns");
			var tableView = (ICfgTableView)view;
			foreach (var item in tableView.Items().Items())
			{
				var column = tableLayout.Column(item.Name);
				column.VisibleIndex = names == null ? tableView.Items().Items().ToList().IndexOf(item) : Array.FindIndex(names, n => string.Equals(n, item.Name, StringComparison.OrdinalIgnoreCase));
			}
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetPreviewColumn(Expression<Func<TRow, object>> column)
		{
			view.SetNodeValue("PreviewColumn", MemberName(column));
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetColumnProperties(Expression<Func<TRow, object>> column, params Action<ICfgGridViewColumn>[] actions)
		{
			var tableLayout = TableLayout;
			if (tableLayout == null) return this;
			var c = tableLayout.Column(MemberName(column)) as ICfgGridViewColumn;
			if (c != null) foreach (var action in actions) action(c);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetItemProperties(Expression<Func<TRow, object>> item, params Action<ICfgTableViewItem>[] actions)
		{
			var tableView = view as ICfgTableView;
			var i = tableView == null ? null : tableView.Item(MemberName(item)) as ICfgTableViewItem;
			if (i != null) foreach (var action in actions) action(i);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetupCurrentLayout(params Action<TLayout>[] actions)
		{
			var l = layout();
			foreach (var action in actions) action(l);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetGroupSort(Action<IBfSortBuilder<TRow>> action)
		{
			var tableLayout = TableLayout;
			if (tableLayout != null)
				foreach (var column in tableLayout.Columns()) { column.SortOrder = DevExpress.Data.ColumnSortOrder.None; column.SortIndex = -1; }
			sortIndex = 0;
			action(this);
			return this;
		}

		IBfSortBuilder<TRow> Sort(Expression<Func<TRow, object>> column, DevExpress.Data.ColumnSortOrder order)
		{
			var tableLayout = TableLayout;
			if (tableLayout == null) return this;
			var c = tableLayout.Column(MemberName(column));
			c.SortOrder = order;
			c.SortIndex = sortIndex++;
			return this;
		}

		public IBfSortBuilder<TRow> AddSortAsc(Expression<Func<TRow, object>> column) { return Sort(column, DevExpress.Data.ColumnSortOrder.Ascending); }

		public IBfSortBuilder<TRow> AddSortDes(Expression<Func<TRow, object>> column) { return Sort(column, DevExpress.Data.ColumnSortOrder.Descending); }

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetupSubViews(params Func<IBfViewsBuilder, object>[] subViews)
		{
			var builder = view.ViewBuilder();
			foreach (var subView in subViews) subView(builder);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetupDetailView(Func<IBfViewsBuilder, object> detailView)
		{
			var result = detailView(view.ViewBuilder());
			var property = result == null ? null : result.GetType().GetProperty("ViewInfo");
			var detail = property == null ? result as ICfgView : property.GetValue(result, null) as ICfgView;
			if (detail != null) view.SetNodeValue("DetailViewName", detail.ViewName);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> SetViewVersion(int version)
		{
			view.SetViewVersion(version);
			return this;
		}

		public IBfViewBuilder<TView, TRow, TRow, TLayout> LoadDefaultLayout()
		{
			ApplyVisibleColumns();
			var tableLayout = TableLayout;
			if (tableLayout != null)
				foreach (var column in tableLayout.Columns().Where(c => c.Width <= 0)) column.Width = 100;
			return this;
		}
	}
}
