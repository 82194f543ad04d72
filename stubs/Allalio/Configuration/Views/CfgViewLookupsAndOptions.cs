// Stand-in for the maker's framework: more of the views model — view lookups by row type, view kinds, additional
// (side) views, edit detail views, permissions and user options.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Dashboard;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components.Data;
using Allalio.Configuration;

namespace Allalio.Bf.Configuration.Views
{
	/// <summary>A view shown beside another view (e.g. a detail pane under a grid); child of the owner view.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgView))]
	public interface ICfgAdditionalViewInfo : IAllalioConfigurationNode
	{
		/// <summary>Name of the additional view (key).</summary>
		[AllalioKey]
		string AdditionalViewName { get; set; }
		/// <summary>The additional view node itself.</summary>
		ICfgView AdditionalView { get; set; }
		bool Enabled { get; set; }
	}
}

namespace Allalio.Bf.Configuration
{
	/// <summary>The detail views a view edits its rows with.</summary>
	public class BfEditDetailViews
	{
		public BfEditDetailViews(ICfgDetailView singleEditDetailView, ICfgDetailView multipleEditDetailView)
		{
			DetailView = singleEditDetailView;
			MultipleEditDetailView = multipleEditDetailView;
		}
		public ICfgDetailView DetailView { get; private set; }
		public ICfgDetailView MultipleEditDetailView { get; private set; }
	}

	/// <summary>Which operations on which entities are allowed (list items keyed by entity meta name). An entity with
	/// no item is not restricted.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgPermissions : IAllalioConfigurationNode { }

	[AllalioConfigurationNode(true, typeof(ICfgPermissions))]
	public interface ICfgPermissionItem : IAllalioConfigurationNode
	{
		[AllalioKey]
		string MetaName { get; set; }
		BfdPermissionEntityOperationFlags Allowed { get; set; }
	}
}

namespace Allalio.Bf.Configuration.OptionsViews
{
	/// <summary>The user's options (children: one node per options group).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgUserOptions : IAllalioConfigurationNode { }

	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgGeneralUserOptions : IAllalioConfigurationNode
	{
		bool ArchMode { get; set; }
		bool MinimizeToTray { get; set; }
		bool EnabledTrayIcon { get; set; }
		bool StartMinimized { get; set; }
		bool RunAtStartWindows { get; set; }
		bool RefreshMainViewEnabled { get; set; }
		int RefreshMainViewTimeout { get; set; }
		bool AlwaysStartWithDashboard { get; set; }
	}

	/// <summary>The user's favourite views, in their order, with their large icon flags.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgFavoriteViewsUserOptions : IAllalioConfigurationNode
	{
		string[] ViewNames { get; set; }
		bool[] LargeIcons { get; set; }
	}
}

namespace Allalio.Bf
{
	public static partial class CfgViewModel
	{
		/// <summary>The first view of rows of TRow (any kind), else null.</summary>
		public static ICfgView FindViewOf<TRow>(this IAllalioConfiguration configuration)
		{
			return configuration.Views().FirstOrDefault(v => v.IsViewOf<TRow>());
		}

		/// <summary>The first view of rows of TRow; an exception when there is none.</summary>
		public static ICfgView GetViewOf<TRow>(this IAllalioConfiguration configuration)
		{
			var view = configuration.FindViewOf<TRow>();
			if (view == null) throw new KeyNotFoundException("No view of " + typeof(TRow).Name + " in the configuration.");
			return view;
		}

		/// <summary>The view with this name; an exception when there is none.</summary>
		public static ICfgView GetView(this IAllalioConfiguration configuration, string viewName)
		{
			var view = configuration.FindView(viewName);
			if (view == null) throw new KeyNotFoundException("No view " + viewName + " in the configuration.");
			return view;
		}

		/// <summary>The first view of rows of TRow that is a TView; an exception when there is none.</summary>
		public static TView GetView<TRow, TView>(this IAllalioConfiguration configuration) where TView : class, ICfgView
		{
			var view = configuration.Views().OfType<TView>().FirstOrDefault(v => v.IsViewOf<TRow>());
			if (view == null) throw new KeyNotFoundException("No " + typeof(TView).Name + " of " + typeof(TRow).Name + " in the configuration.");
			return view;
		}

		/// <summary>The first view of rows of TRow shown as the kind; an exception when there is none.</summary>
		public static ICfgView GetView<TRow>(this IAllalioConfiguration configuration, BfViewKind kind)
		{
			var view = configuration.Views().FirstOrDefault(v => v.IsViewOf<TRow>() && v.ViewKind() == kind);
			if (view == null) throw new KeyNotFoundException("No " + kind + " view of " + typeof(TRow).Name + " in the configuration.");
			return view;
		}

		/// <summary>The first view of the view interface TView matching the predicate, else null.</summary>
		public static TView GetView<TView>(this IAllalioConfiguration configuration, Func<TView, bool> predicate) where TView : class, ICfgView
		{
			return configuration.Views().OfType<TView>().FirstOrDefault(v => predicate == null || predicate(v));
		}

		/// <summary>The detail view of rows of TRow; an exception when there is none.</summary>
		public static ICfgDetailView GetDetailView<TRow>(this IAllalioConfiguration configuration)
		{
			return configuration.GetView<TRow, ICfgDetailView>();
		}

		/// <summary>The detail view of rows of TRow, else null.</summary>
		public static ICfgDetailView FindDetailView<TRow>(this IAllalioConfiguration configuration)
		{
			return configuration.Views().OfType<ICfgDetailView>().FirstOrDefault(v => v.IsViewOf<TRow>());
		}

		/// <summary>Creates the options view of TRow (a detail view shown as a popup window) with the name (also its caption).</summary>
		public static ICfgDetailView SetupOptionsView<TRow>(this IAllalioConfiguration configuration, object moduleManager, string viewName)
		{
			var builder = configuration.ViewBuilder().CreateDetailView<TRow>(viewName);
			builder.ViewInfo.SetViewKind(BfViewKind.PopupWindow);
			builder.ViewInfo.Caption = viewName;
			builder.LoadDefaultLayout();
			// the user options pages that have sub views (lists) get them below the options view
			if (typeof(TRow) == typeof(IBfUserOptionsView))
				foreach (var page in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
					.Where(t => t.IsInterface && t.IsDefined(typeof(BfUserOptionsAttribute), false) && t.IsDefined(typeof(BfOptionsSubviewInitializerAttribute), false)))
				{
					var initializer = ((BfOptionsSubviewInitializerAttribute)Attribute.GetCustomAttribute(page, typeof(BfOptionsSubviewInitializerAttribute))).InitializerType;
					((Allalio.Bf.Client.Mvc.Configuration.IMvcOptionsSubViewInitializer)Activator.CreateInstance(initializer)).Init(builder.ViewInfo.ViewBuilder()).ToList();
				}
			return builder.ViewInfo;
		}

		static IEnumerable<Type> LoadableTypes(System.Reflection.Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		public static bool IsDashboardSafe(this ICfgView view) { return view != null && view.IsViewOf<IDBfDashboardView>(); }

		public static bool IsAvailableForMainFormView(this ICfgView view) { return view != null && view.AvailableForMainForm; }

		public static bool IsUserOptionsDetailView(this ICfgView view) { return view is ICfgDetailView && view.IsViewOf<IBfUserOptionsView>(); }

		public static bool IsDatabaseOptionsDetailView(this ICfgView view) { return view is ICfgDetailView && view.IsViewOf<IBfDatabaseOptionsView>(); }

		public static bool IsAdminView(this ICfgView view) { return view is ICfgAdminView; }

		public static bool IsChartView(this ICfgView view) { return view != null && view.ViewKind() == BfViewKind.ChartView; }

		public static ICfgChartViewAnalytics ChartViewAnalytics(this ICfgView view) { return view.GetChild<ICfgChartViewAnalytics>(false); }

		public static ICfgStorageRegistry FindStorageRegistry(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.StorageRegistries().Items().FirstOrDefault(i => i.MetaName == metaName);
		}

		public static bool IsChartViewAnalytics(this ICfgView view) { return view.IsChartView() && view.StorageRegistry() != null; }

		public static bool IsPivotGridView(this ICfgView view) { return view is ICfgPivotGridView; }

		/// <summary>True for the detail views that edit several rows at once (view value "MultipleEdit").</summary>
		public static bool IsDetailViewMultipleEdit(this ICfgView view) { return view is ICfgDetailView && view.GetNodeValue<bool>("MultipleEdit"); }

		/// <summary>The storage registry an analytics view shows (view value "StorageRegistryMetaName"), else null.</summary>
		public static ICfgStorageRegistry StorageRegistry(this ICfgView view)
		{
			var pivot = view as ICfgPivotGridView;
			if (pivot != null && pivot.StorageRegistry != null) return pivot.StorageRegistry;
			var analytics = view == null ? null : view.GetChild<ICfgChartViewAnalytics>(true);
			if (analytics != null && analytics.PivotGridView != null && analytics.PivotGridView.StorageRegistry != null) return analytics.PivotGridView.StorageRegistry;
			var metaName = view == null ? null : view.GetNodeValue<string>("StorageRegistryMetaName");
			return metaName == null ? null : view.Configuration.StorageRegistries().Items().FirstOrDefault(i => i.MetaName == metaName);
		}

		/// <summary>The additional views of the view (only the enabled ones when onlyEnabled).</summary>
		public static IEnumerable<ICfgAdditionalViewInfo> AdditionalViewInfos(this ICfgView view, bool onlyEnabled)
		{
			return view.ChildNodes.OfType<ICfgAdditionalViewInfo>().Where(i => !onlyEnabled || i.Enabled).ToList();
		}

		/// <summary>Adds (or finds) the additional view entry of the view.</summary>
		public static ICfgAdditionalViewInfo AddAdditionalView(this ICfgView view, ICfgView additionalView, bool enabled)
		{
			var info = view.GetChild<ICfgAdditionalViewInfo>(false, additionalView.ViewName);
			info.Enabled = enabled;
			info.AdditionalView = additionalView;
			return info;
		}

		public static ICfgView OwnerView(this ICfgAdditionalViewInfo info) { return info.ParentNode() as ICfgView; }

		/// <summary>The detail views the view edits with (view values "EditDetailViewName", "MultipleEditDetailViewName";
		/// by default the detail view of the same row type).</summary>
		public static BfEditDetailViews EditDetailViews(this ICfgView view)
		{
			var single = view.Configuration.FindView(view.GetNodeValue<string>("EditDetailViewName") ?? view.DetailViewName() ?? "") as ICfgDetailView;
			if (single == null && view.RowType() != null && !(view is ICfgDetailView))
				single = view.Configuration.Views().OfType<ICfgDetailView>().FirstOrDefault(v => v.RowType() == view.RowType() && !v.IsDetailViewMultipleEdit());
			var multiple = view.Configuration.FindView(view.GetNodeValue<string>("MultipleEditDetailViewName") ?? "") as ICfgDetailView;
			return new BfEditDetailViews(single, multiple);
		}

		public static bool HasEditDetailViews(this ICfgView view)
		{
			var views = view.EditDetailViews();
			return views.DetailView != null || views.MultipleEditDetailView != null;
		}

		/// <summary>The permissions of the configuration.</summary>
		public static BfPermissions Permissions(this IAllalioConfiguration configuration)
		{
			return new BfPermissions(configuration.Root.GetChild<ICfgPermissions>(false));
		}

		/// <summary>True when the operation on the entity is allowed (the connection is the one the permissions were read
		/// over; they are kept in the configuration).</summary>
		public static bool IsAllowEntityOperation(this IAllalioConfiguration configuration, object connection, BfdPermissionEntityOperationFlags operation, string entityMetaName)
		{
			return configuration.Permissions().Allow(operation, entityMetaName);
		}

		public static bool IsAllowEntityOperation(this IAllalioConfiguration configuration, object connection, BfdPermissionEntityOperationFlags operation, ICfgEntityItemInfo entityItem)
		{
			var entity = entityItem.EntityInfo();
			return entity == null || configuration.Permissions().Allow(operation, entity.MetaName);
		}

		/// <summary>A view may be shown when it shows no entity or the user may get the entity's views.</summary>
		public static bool IsAllowShowView(this ICfgView view, object connection)
		{
			if (!view.IsEntityItemDefined()) return true;
			return view.Configuration.IsAllowEntityOperation(connection, BfdPermissionEntityOperationFlags.EntityViewGet, view.EntityItemInfo().EntityInfo().MetaName);
		}

		/// <summary>The user options node.</summary>
		public static ICfgUserOptions UserOptions(this IAllalioConfiguration configuration) { return configuration.Root.GetChild<ICfgUserOptions>(false); }

		public static ICfgGeneralUserOptions GeneralUserOptions(this ICfgUserOptions options) { return options.GetChild<ICfgGeneralUserOptions>(false); }

		public static ICfgFavoriteViewsUserOptions FavoriteViews(this ICfgUserOptions options) { return options.GetChild<ICfgFavoriteViewsUserOptions>(false); }
	}
}

namespace Allalio.Bf.Configuration
{
	/// <summary>Reads the permission items of a configuration.</summary>
	public class BfPermissions
	{
		readonly ICfgPermissions node;

		public BfPermissions(ICfgPermissions node) { this.node = node; }

		public bool Allow(BfdPermissionEntityOperationFlags operation, string entityMetaName)
		{
			var item = node.GetChild<ICfgPermissionItem>(true, entityMetaName);
			return item == null || (item.Allowed & operation) == operation;
		}

		public void SetAllowed(string entityMetaName, BfdPermissionEntityOperationFlags allowed)
		{
			node.GetChild<ICfgPermissionItem>(false, entityMetaName).Allowed = allowed;
		}
	}
}
