// Stand-in for the maker's framework: more of the entity model — item hierarchy, properties, delete messages, logging
// fields, table fields, view kinds by entity, and the query functions of entity items.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Source.Queries;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Extensions;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	/// <summary>The message asked before entity items are deleted ({0}: the number of items).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityItemInfo))]
	public interface ICfgCustomDeleteMessage : IAllalioConfigurationNode
	{
		string Message { get; set; }
	}

	/// <summary>The view of an entity item found from a view (the view itself or one of its owners).</summary>
	public class BfEntityItemViewInfo
	{
		public BfEntityItemViewInfo(ICfgView view, ICfgEntityItemInfo entityItemInfo)
		{
			View = view;
			EntityItemInfo = entityItemInfo;
		}
		public ICfgView View { get; private set; }
		public ICfgEntityItemInfo EntityItemInfo { get; private set; }
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	/// <summary>The property of another entity item whose values a property's quick filter offers.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityItemPropertyInfo))]
	public interface ICfgSubEntityItemFilterValueOptions : IAllalioConfigurationNode
	{
		string EntityItemMetaName { get; set; }
		string ReferencePropertyName { get; set; }
	}
}

namespace Allalio.Bf.Configuration
{
	/// <summary>The check list sub view of an entity item's sub items (child of the view): the property linking them.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgSubEntityItemCheckListView : IAllalioConfigurationNode
	{
		ICfgEntityItemPropertyInfo PropertyInfo { get; set; }
	}
}

namespace Allalio.Bf.Configuration.FullTextSearch
{
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgViewEntityNavigationSupport : IAllalioConfigurationNode
	{
		bool Enabled { get; set; }
	}
}

namespace Allalio.Bf
{
	public static partial class CfgEntityModel
	{
		/// <summary>The item above this one (item value "ParentMetaName"; by default the root item for other items), else null.</summary>
		public static ICfgEntityItemInfo ParentEntityItemInfo(this ICfgEntityItemInfo item)
		{
			if (item == null || item.IsRoot()) return null;
			var parentName = item.GetNodeValue<string>("ParentMetaName");
			return parentName == null ? item.EntityInfo().RootEntityItemInfo() : item.Configuration.FindEntityItemInfoByMetaName(parentName, false);
		}

		/// <summary>The entity items below this one (their "ParentMetaName" or, for the root, all other items of the entity).</summary>
		public static IEnumerable<ICfgEntityItemInfo> SubEntityItemInfos(this ICfgEntityItemInfo item)
		{
			return item.EntityInfo().ChildNodes.OfType<ICfgEntityItemInfo>().Where(i => i != item && i.ParentEntityItemInfo() == item).ToList();
		}

		/// <summary>The entity of the view's entity item, else null.</summary>
		public static ICfgEntityInfo EntityInfo(this ICfgView view) { return view.EntityItemInfo().EntityInfo(); }

		public static IEnumerable<ICfgEntityItemPropertyInfo> EntityItemProperties(this ICfgEntityItemInfo item) { return item.Properties(); }

		public static ICfgEntityItemPropertyInfo FindPropertyInfoByName(this ICfgEntityItemInfo item, string name)
		{
			return item.FindPropertyInfoByName(name, false);
		}

		public static ICfgEntityItemPropertyInfo FindPropertyInfoByName(this ICfgEntityItemInfo item, string name, bool throwIfMissing)
		{
			var result = item.GetChild<ICfgEntityItemPropertyInfo>(true, name);
			if (result == null && throwIfMissing) throw new KeyNotFoundException("Property " + name + " is not in " + item.MetaName + ".");
			return result;
		}

		public static ICfgEntityItemPropertyInfo GetPropertyInfo(this ICfgEntityItemInfo item, string name)
		{
			return item.FindPropertyInfoByName(name, true);
		}

		/// <summary>The root item's properties copied when an entity is duplicated (property value "Duplicate").</summary>
		public static IEnumerable<ICfgEntityItemPropertyInfo> DuplicateFields(this ICfgEntityInfo entity)
		{
			var root = entity.RootEntityItemInfo();
			return root == null ? Enumerable.Empty<ICfgEntityItemPropertyInfo>() : root.Properties().Where(i => i.GetNodeValue<bool>("Duplicate")).ToList();
		}

		/// <summary>For entities kept as a tree: the root item's property holding the parent (item value "TreeParentProperty"), else null.</summary>
		public static ICfgEntityItemPropertyInfo FindTreeInfo(this ICfgEntityInfo entity)
		{
			var root = entity.RootEntityItemInfo();
			var name = root == null ? null : root.GetNodeValue<string>("TreeParentProperty");
			return name == null ? null : root.FindPropertyInfoByName(name);
		}

		public static bool IsTreeEntity(this ICfgEntityInfo entity) { return entity.FindTreeInfo() != null; }

		public static ICfgTableInfo GetTableInfo(this IAllalioConfiguration configuration, string name, bool throwIfMissing)
		{
			return configuration.FindTableInfoByName(name, throwIfMissing);
		}

		public static ICfgEntityItemPropertyInfo GetPropertyInfoByName(this ICfgEntityItemInfo item, string name)
		{
			return item.FindPropertyInfoByName(name, true);
		}

		/// <summary>Where a property's quick-filter values come from (child of the property), else a new empty node.</summary>
		public static ICfgSubEntityItemFilterValueOptions SubEntityItemFilterValueOptions(this ICfgEntityItemPropertyInfo property)
		{
			return property.GetChild<ICfgSubEntityItemFilterValueOptions>(false);
		}

		public static bool IsDefinedSubEntityItemFilterValueOptions(this ICfgEntityItemPropertyInfo property)
		{
			var options = property.GetChild<ICfgSubEntityItemFilterValueOptions>(true);
			return options != null && !string.IsNullOrEmpty(options.EntityItemMetaName);
		}

		/// <summary>The query field reading the item's field.</summary>
		public static Allalio.Bf.Dtl.Data.BfdQueryField ToQueryField(this ICfgViewItem item)
		{
			return new Allalio.Bf.Dtl.Data.BfdQueryField(item.FieldName ?? item.Name, item.ValueType ?? typeof(object));
		}

		/// <summary>The query field reading the item's field under another name (the alias).</summary>
		public static Allalio.Bf.Dtl.Data.BfdQueryField ToQueryField(this ICfgViewItem item, string alias)
		{
			var field = item.FieldName ?? item.Name;
			return new Allalio.Bf.Dtl.Data.BfdQueryField(alias, item.ValueType ?? typeof(object), field, false, false);
		}

		public static Allalio.Bf.Dtl.Data.BfdQueryField ToQueryField(this ICfgRepositoryItem item)
		{
			return new Allalio.Bf.Dtl.Data.BfdQueryField(item.Name, item.ValueType ?? typeof(object));
		}

		public static ICfgEntityItemInfo GetEntityItemInfoByMetaName(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.FindEntityItemInfoByMetaName(metaName, true);
		}

		public static ICfgCustomDeleteMessage CustomDeleteMessage(this ICfgEntityItemInfo item) { return item.GetChild<ICfgCustomDeleteMessage>(false); }

		public static bool IsDefinedCustomDeleteMessage(this ICfgEntityItemInfo item)
		{
			var message = item.GetChild<ICfgCustomDeleteMessage>(true);
			return message != null && !string.IsNullOrEmpty(message.Message);
		}

		public static ICfgEntityLoggingFields LoggingFields(this ICfgEntityInfo entity) { return entity.GetChild<ICfgEntityLoggingFields>(false); }

		public static IEnumerable<ICfgEntityLoggingField> Items(this ICfgEntityLoggingFields fields) { return fields.ChildNodes.OfType<ICfgEntityLoggingField>(); }

		public static IEnumerable<ICfgFieldInfo> Fields(this ICfgTableInfo table) { return table.ChildNodes.OfType<ICfgFieldInfo>(); }

		public static ICfgFieldInfo FindFieldByName(this ICfgTableInfo table, string name) { return table.GetChild<ICfgFieldInfo>(true, name); }

		/// <summary>The field itself when it refers to another table, else null.</summary>
		public static ICfgFieldInfo Reference(this ICfgFieldInfo field) { return field != null && field.ReferenceTableInfo != null ? field : null; }

		/// <summary>The current user of the configuration's database (root values "UserId", "UserName").</summary>
		public static AllalioLookupValue UserMe(this IAllalioConfiguration configuration)
		{
			return new AllalioLookupValue(configuration.Root.GetNodeValue<Guid>("UserId"), configuration.Root.GetNodeValue<string>("UserName"));
		}

		public static bool IsViewOfEntityItem<TRow>(this ICfgView view) { return view.IsEntityItemDefined() && view.EntityItemInfo().Is<TRow>(); }

		/// <summary>True when the view shows the entity item.</summary>
		public static bool IsViewOfEntityItem(this ICfgView view, ICfgEntityItemInfo item) { return item != null && view.EntityItemInfo() == item; }

		/// <summary>The view, or the nearest owner view, that shows an entity item, else null.</summary>
		public static BfEntityItemViewInfo FindEntityItemViewInfo(this ICfgView view)
		{
			for (var v = view; v != null; v = v.ParentNode() as ICfgView)
				if (v.IsEntityItemDefined()) return new BfEntityItemViewInfo(v, v.EntityItemInfo());
			return null;
		}

		public static ICfgSubEntityItemCheckListView SubEntityItemCheckListView(this ICfgView view) { return view.GetChild<ICfgSubEntityItemCheckListView>(false); }

		/// <summary>Number of entity items (a query function: only for query expressions).</summary>
		public static int Count(this IBfBaseEntityItem item) { throw new InvalidOperationException("Count() is a query function."); }

		/// <summary>True for an original (not a template copy) entity item (a query function: only for query expressions).</summary>
		public static bool IsOriginal(this IBfBaseEntityItem item) { throw new InvalidOperationException("IsOriginal() is a query function."); }
	}

	public static partial class CfgViewModel
	{
		/// <summary>The path from the root to the node (each step: the node type and its key values; the root itself only
		/// when includeRoot).</summary>
		public static AllalioPath GetPath(this IAllalioConfigurationNode node, bool includeRoot)
		{
			var nodes = new List<AllalioConfigurationNode>();
			for (var n = node as AllalioConfigurationNode; n != null; n = n.ParentNode() as AllalioConfigurationNode)
				if (includeRoot || n.ParentNode() != null) nodes.Insert(0, n);
			var path = AllalioPath.Empty;
			foreach (var n in nodes)
				path = path.Add(n.NodeType, AllalioConfigurationNodeFactory.KeyProperties(n.NodeType).Select(k => n.GetPropertyValue(k.Name, k.PropertyType)).ToArray());
			return path;
		}

		/// <summary>All table layouts in the node's subtree.</summary>
		public static IEnumerable<ICfgTableViewLayout> EnumerateLayouts(this IAllalioConfigurationNode node)
		{
			return node.Descendants().OfType<ICfgTableViewLayout>();
		}

		public static bool IsGridView(this ICfgView view) { return view is ICfgGridView; }

		public static bool IsTreeView(this ICfgView view) { return view != null && view.ViewKind() == BfViewKind.TreeView; }

		public static bool IsCalendarView(this ICfgView view) { return view != null && view.ViewKind() == BfViewKind.CalendarView; }

		public static bool IsDetailView(this ICfgView view) { return view is ICfgDetailView; }

		public static bool IsDetailViewSingleEdit(this ICfgView view) { return view is ICfgDetailView && !view.IsDetailViewMultipleEdit(); }

		/// <summary>A grid that reads its rows page by page from the server (view value "ServerMode").</summary>
		public static bool IsGridViewServerMode(this ICfgView view) { return view is ICfgGridView && view.GetNodeValue<bool>("ServerMode"); }

		/// <summary>The layout of the context for table views and chart views (their analytics layout hangs below it),
		/// else null.</summary>
		public static ICfgTableViewLayout CurrentLayout(this ICfgView view, object context)
		{
			var tableView = view as ICfgTableView;
			if (tableView != null) return tableView.CurrentTableLayout(context as string);
			if (!view.IsChartView()) return null;
			var name = context as string ?? DefaultLayoutName;
			return view.GetChild<ICfgTableViewLayout>(true, name) ?? view.ChildNodes.OfType<ICfgTableViewLayout>().FirstOrDefault() ?? view.GetChild<ICfgTableViewLayout>(false, name);
		}
	}
}
