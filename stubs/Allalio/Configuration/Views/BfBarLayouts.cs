// Stand-in for the maker's framework: bar layouts (menus, toolbars, popup menus, status bar, ribbon) and their builders.
//
// Model (what the Mvc host reads): a layout is an ICfgBarLayout node, list item under the configuration root, keyed by
// LayoutName (see BfBarLayoutKeys: a BfcDefaultBarManagerLayoutKind, a free name, or a row type + view kind + flags; ribbon
// layouts have the prefix "Ribbon.").
// Its children are ICfgBar nodes (Kind: MainMenu, SubItem, Toolbar, PopupMenu, StatusBar, ApplicationMenu,
// ApplicationMenuBottom, PageHeaderItems, QuickItems, PageCategory, Page, Group; Name; Caption), which hold, in order,
// nested ICfgBar nodes (sub items, pages, groups) and ICfgBarItem nodes: ControllerType (the controller class) +
// ActionName (its action property), BeginGroup (a separator before it), ShowText, ItemStyles (ribbon style name),
// ViewCategory (for the view category items of the ribbon).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Configuration.DefaultBarLayout;
using Allalio.Bf.Configuration.RibbonBar;
using Allalio.Bf.Configuration.Views;
using Allalio.Components.Data;
using Allalio.Configuration;

namespace Allalio.Bf.Configuration.DefaultBarLayout
{
	/// <summary>The shared default bar layouts.</summary>
	public enum BfcDefaultBarManagerLayoutKind
	{
		Main,
		Form,
		MdiChildView,
		AdditionalView,
		DataModel,
		Administrative,
		UserLookup,
		Navigator,
		EntityListSelectMultipleUsingDataSourceView,
		EntityListForUnevenGridColumnListPopupMenu,
		PivotChartViewLayOutEditor,
		ChartViewLayOutEditor,
	}

	public enum BfBarKind
	{
		MainMenu,
		SubItem,
		Toolbar,
		PopupMenu,
		StatusBar,
		ApplicationMenu,
		ApplicationMenuBottom,
		PageHeaderItems,
		QuickItems,
		PageCategory,
		Page,
		Group,
	}

	/// <summary>A bar layout (see the file header).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgRoot))]
	public interface ICfgBarLayout : IAllalioConfigurationNode
	{
		[AllalioKey]
		string LayoutName { get; set; }
		bool IsRibbon { get; set; }
		/// <summary>For layouts of a row type: the row interface, the view kind and flags (else null).</summary>
		Type RowType { get; set; }
		BfViewKind ViewKind { get; set; }
		BfViewFlags ViewFlags { get; set; }
	}

	/// <summary>A bar, menu, sub menu, ribbon page or group.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgBarLayout), typeof(ICfgBar))]
	public interface ICfgBar : IAllalioConfigurationNode
	{
		BfBarKind Kind { get; set; }
		string Name { get; set; }
		string Caption { get; set; }
		/// <summary>Page category colour (ARGB), groups: the flag given after the group builder.</summary>
		int Color { get; set; }
		bool Flag { get; set; }
	}

	/// <summary>One action of a controller placed on a bar.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgBar))]
	public interface ICfgBarItem : IAllalioConfigurationNode
	{
		Type ControllerType { get; set; }
		string ActionName { get; set; }
		bool BeginGroup { get; set; }
		bool ShowText { get; set; }
		string ItemStyles { get; set; }
		/// <summary>For view category items: the category (ActionName is then null).</summary>
		BfMainViewCategory? ViewCategory { get; set; }
	}

	/// <summary>The layout names used for the keys of ICfgBarLayout.</summary>
	public static class BfBarLayoutKeys
	{
		public static string Of(BfcDefaultBarManagerLayoutKind kind) { return "Default." + kind; }
		public static string Of(string name) { return "Named." + name; }
		public static string Of(Type rowType, BfViewKind kind, BfViewFlags flags) { return "Row." + rowType.FullName + "." + kind + "." + flags; }
		/// <summary>The key of the ribbon layout of that name (a ribbon and a bar layout of one kind are two layouts).</summary>
		public static string Ribbon(string key) { return "Ribbon." + key; }

		/// <summary>The layout for a view of the row type (exact flags first, then flags None), else null.</summary>
		public static ICfgBarLayout Find(IAllalioConfiguration configuration, Type rowType, BfViewKind kind, BfViewFlags flags, bool ribbon)
		{
			var layouts = configuration.Root.ChildNodes.OfType<ICfgBarLayout>().Where(i => i.IsRibbon == ribbon).ToList();
			Func<string, string> key = name => ribbon ? Ribbon(name) : name;
			return layouts.FirstOrDefault(i => i.LayoutName == key(Of(rowType, kind, flags)))
				?? layouts.FirstOrDefault(i => i.LayoutName == key(Of(rowType, kind, BfViewFlags.None)));
		}
	}

	/// <summary>Places controller actions on a bar.</summary>
	public interface IBfBarItemsBuilder
	{
		IBfBarItemsBuilder AddActions<TController>(params Expression<Func<TController, object>>[] actionNames);
		IBfBarItemsBuilder AddActions<TController>(bool showText, params Expression<Func<TController, object>>[] actionNames);
		IBfBarItemsBuilder AddActions<TController>(object itemStyles, params Expression<Func<TController, object>>[] actionNames);
		IBfBarItemsBuilder AddActions<TController>(bool showText, object itemStyles, params Expression<Func<TController, object>>[] actionNames);
		/// <summary>An action of one controller followed by actions of another, placed together.</summary>
		IBfBarItemsBuilder AddActions<TController1, TController2>(Expression<Func<TController1, object>> firstAction, bool showText, params Expression<Func<TController2, object>>[] actionNames);
		/// <summary>A sub menu.</summary>
		IBfBarItemsBuilder SubItem(string name, Action<IBfBarItemsBuilder> items);
		/// <summary>The items of a ribbon view category.</summary>
		IBfBarItemsBuilder AddViewCategoryAction(BfMainViewCategory category, bool showText, object itemStyles);
		IBfBarItemsBuilder AddViewCategoryAction(IBfBarItemsBuilder builder, BfMainViewCategory category, bool showText, object itemStyles);
	}

	/// <summary>Builds a classic bar layout.</summary>
	public interface IBfBarManagerBuilder
	{
		IBfBarManagerBuilder MainMenu(Action<IBfBarItemsBuilder> items);
		IBfBarManagerBuilder StatusBar(Action<IBfBarItemsBuilder> items);
		IBfBarManagerBuilder Toolbar(string name, Action<IBfBarItemsBuilder> items);
		IBfBarManagerBuilder PopupMenu(string name, Action<IBfBarItemsBuilder> items);
	}
}

namespace Allalio.Bf.Configuration.RibbonBar
{
	/// <summary>Categories of the main view the ribbon offers actions for.</summary>
	public enum BfMainViewCategory
	{
		Alltime,
		Details,
	}

	/// <summary>Builds a ribbon layout.</summary>
	public interface IBfRibbonBarBuilder
	{
		IBfRibbonBarBuilder ApplicationMenu(Action<IBfBarItemsBuilder> items);
		IBfRibbonBarBuilder ApplicationMenuBottom(Action<IBfBarItemsBuilder> items);
		IBfRibbonBarBuilder StatusBar(Action<IBfBarItemsBuilder> items);
		IBfRibbonBarBuilder PageHeaderItems(Action<IBfBarItemsBuilder> items);
		IBfRibbonBarBuilder QuickItems(Action<IBfBarItemsBuilder> items);
		IBfRibbonBarBuilder Page(string name, Action<IBfRibbonPageBuilder> page);
		IBfRibbonBarBuilder PageCategory(string name, Color color, Action<IBfRibbonBarBuilder> pages);
	}

	/// <summary>Builds a ribbon page.</summary>
	public interface IBfRibbonPageBuilder
	{
		IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items);
		IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items, bool flag);
		IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items, bool flag, string caption);
	}
}

namespace Allalio.Bf
{
	using Allalio.Configuration;
	public static class BfBarLayoutBuilderExtensions
	{
		static ICfgBarLayout Layout(IAllalioConfiguration configuration, string key, bool ribbon)
		{
			var layout = configuration.Root.GetChild<ICfgBarLayout>(false, ribbon ? BfBarLayoutKeys.Ribbon(key) : key);
			layout.IsRibbon = ribbon;
			return layout;
		}

		public static IBfBarManagerBuilder BarManagerBuilder(this IAllalioConfiguration configuration, BfcDefaultBarManagerLayoutKind kind)
		{
			return new BfBarBuilder(Layout(configuration, BfBarLayoutKeys.Of(kind), false));
		}

		public static IBfBarManagerBuilder BarManagerBuilder(this IAllalioConfiguration configuration, string name)
		{
			return new BfBarBuilder(Layout(configuration, BfBarLayoutKeys.Of(name), false));
		}

		public static IBfBarManagerBuilder BarManagerBuilder<TRow>(this IAllalioConfiguration configuration, BfViewKind kind)
		{
			return configuration.BarManagerBuilder<TRow>(kind, BfViewFlags.None);
		}

		public static IBfBarManagerBuilder BarManagerBuilder<TRow>(this IAllalioConfiguration configuration, BfViewKind kind, BfViewFlags flags)
		{
			var layout = Layout(configuration, BfBarLayoutKeys.Of(typeof(TRow), kind, flags), false);
			layout.RowType = typeof(TRow);
			layout.ViewKind = kind;
			layout.ViewFlags = flags;
			return new BfBarBuilder(layout);
		}

		public static IBfRibbonBarBuilder RibbonBarBuilder(this IAllalioConfiguration configuration, BfcDefaultBarManagerLayoutKind kind)
		{
			return new BfBarBuilder(Layout(configuration, BfBarLayoutKeys.Of(kind), true));
		}

		public static IBfRibbonBarBuilder RibbonBarBuilder(this IAllalioConfiguration configuration, string name)
		{
			return new BfBarBuilder(Layout(configuration, BfBarLayoutKeys.Of(name), true));
		}

		public static IBfRibbonBarBuilder RibbonBarBuilder<TRow>(this IAllalioConfiguration configuration, BfViewKind kind)
		{
			return configuration.RibbonBarBuilder<TRow>(kind, BfViewFlags.None);
		}

		public static IBfRibbonBarBuilder RibbonBarBuilder<TRow>(this IAllalioConfiguration configuration, BfViewKind kind, BfViewFlags flags)
		{
			var layout = Layout(configuration, BfBarLayoutKeys.Of(typeof(TRow), kind, flags), true);
			layout.RowType = typeof(TRow);
			layout.ViewKind = kind;
			layout.ViewFlags = flags;
			return new BfBarBuilder(layout);
		}

		/// <summary>The ribbon layout of additional (sub) views of the kind.</summary>
		public static IBfRibbonBarBuilder RibbonAdditionalSubViewLayout(this IAllalioConfiguration configuration, BfcDefaultBarManagerLayoutKind kind)
		{
			return new BfBarBuilder(Layout(configuration, BfBarLayoutKeys.Of(kind) + ".SubView", true));
		}

		/// <summary>The bar layout with this key (see BfBarLayoutKeys), else null.</summary>
		public static ICfgBarLayout FindBarLayout(this IAllalioConfiguration configuration, string key)
		{
			return configuration.Root.GetChild<ICfgBarLayout>(true, key);
		}
	}

	/// <summary>Writes bars and items below a layout or bar node (one class serves all builder interfaces).</summary>
	sealed class BfBarBuilder : IBfBarManagerBuilder, IBfRibbonBarBuilder, IBfRibbonPageBuilder, IBfBarItemsBuilder
	{
		readonly IAllalioConfigurationNode node;

		public BfBarBuilder(IAllalioConfigurationNode node) { this.node = node; }

		BfBarBuilder Bar(BfBarKind kind, string name, Action<BfBarBuilder> fill, string caption = null)
		{
			// a bar of the same kind and name is replaced
			foreach (var old in node.ChildNodes.OfType<ICfgBar>().Where(b => b.Kind == kind && b.Name == name).ToList()) old.RemoveNode();
			var bar = node.AddChild<ICfgBar>();
			bar.Kind = kind;
			bar.Name = name;
			bar.Caption = caption ?? name;
			var builder = new BfBarBuilder(bar);
			if (fill != null) fill(builder);
			return builder;
		}

		static string ActionName(LambdaExpression expression)
		{
			var body = expression.Body;
			if (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
			var member = body as MemberExpression;
			if (member != null) return member.Member.Name;
			var call = body as MethodCallExpression;
			if (call != null) return call.Method.Name;
			throw new ArgumentException("Expected an action property: " + expression);
		}

		IBfBarItemsBuilder Add<TController>(bool showText, object itemStyles, Expression<Func<TController, object>>[] actionNames)
		{
			bool first = true;
			foreach (var expression in actionNames ?? new Expression<Func<TController, object>>[0])
			{
				var item = node.AddChild<ICfgBarItem>();
				item.ControllerType = typeof(TController);
				item.ActionName = ActionName(expression);
				// the flag given with a group of actions starts a new group (separator) before its first action
				item.BeginGroup = first && showText;
				item.ShowText = showText;
				item.ItemStyles = itemStyles == null ? null : itemStyles.ToString();
				first = false;
			}
			return this;
		}

		public IBfBarItemsBuilder AddActions<TController>(params Expression<Func<TController, object>>[] actionNames) { return Add(false, null, actionNames); }
		public IBfBarItemsBuilder AddActions<TController>(bool showText, params Expression<Func<TController, object>>[] actionNames) { return Add(showText, null, actionNames); }
		public IBfBarItemsBuilder AddActions<TController>(object itemStyles, params Expression<Func<TController, object>>[] actionNames) { return Add(false, itemStyles, actionNames); }
		public IBfBarItemsBuilder AddActions<TController>(bool showText, object itemStyles, params Expression<Func<TController, object>>[] actionNames) { return Add(showText, itemStyles, actionNames); }
		public IBfBarItemsBuilder AddActions<TController1, TController2>(Expression<Func<TController1, object>> firstAction, bool showText, params Expression<Func<TController2, object>>[] actionNames)
		{
			Add(showText, null, new[] { firstAction });
			return Add(showText, null, actionNames);
		}

		public IBfBarItemsBuilder SubItem(string name, Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.SubItem, name, b => items(b)); return this; }

		public IBfBarItemsBuilder AddViewCategoryAction(BfMainViewCategory category, bool showText, object itemStyles)
		{
			var item = node.AddChild<ICfgBarItem>();
			item.ViewCategory = category;
			item.ShowText = showText;
			item.ItemStyles = itemStyles == null ? null : itemStyles.ToString();
			return this;
		}

		public IBfBarItemsBuilder AddViewCategoryAction(IBfBarItemsBuilder builder, BfMainViewCategory category, bool showText, object itemStyles)
		{
			return ((BfBarBuilder)builder).AddViewCategoryAction(category, showText, itemStyles);
		}

		public IBfBarManagerBuilder MainMenu(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.MainMenu, "MainMenu", b => items(b)); return this; }
		IBfBarManagerBuilder IBfBarManagerBuilder.StatusBar(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.StatusBar, "StatusBar", b => items(b)); return this; }
		public IBfBarManagerBuilder Toolbar(string name, Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.Toolbar, name, b => items(b)); return this; }
		public IBfBarManagerBuilder PopupMenu(string name, Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.PopupMenu, name, b => items(b)); return this; }

		public IBfRibbonBarBuilder ApplicationMenu(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.ApplicationMenu, "ApplicationMenu", b => items(b)); return this; }
		public IBfRibbonBarBuilder ApplicationMenuBottom(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.ApplicationMenuBottom, "ApplicationMenuBottom", b => items(b)); return this; }
		IBfRibbonBarBuilder IBfRibbonBarBuilder.StatusBar(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.StatusBar, "StatusBar", b => items(b)); return this; }
		public IBfRibbonBarBuilder PageHeaderItems(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.PageHeaderItems, "PageHeaderItems", b => items(b)); return this; }
		public IBfRibbonBarBuilder QuickItems(Action<IBfBarItemsBuilder> items) { Bar(BfBarKind.QuickItems, "QuickItems", b => items(b)); return this; }
		public IBfRibbonBarBuilder Page(string name, Action<IBfRibbonPageBuilder> page) { Bar(BfBarKind.Page, name, b => page(b)); return this; }

		public IBfRibbonBarBuilder PageCategory(string name, Color color, Action<IBfRibbonBarBuilder> pages)
		{
			var category = Bar(BfBarKind.PageCategory, name, null);
			((ICfgBar)category.node).Color = color.ToArgb();
			pages(category);
			return this;
		}

		public IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items) { return Group(name, items, false, null); }
		public IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items, bool flag) { return Group(name, items, flag, null); }

		public IBfRibbonPageBuilder Group(string name, Action<IBfBarItemsBuilder> items, bool flag, string caption)
		{
			var group = Bar(BfBarKind.Group, name, b => items(b), caption);
			((ICfgBar)group.node).Flag = flag;
			return this;
		}
	}
}
