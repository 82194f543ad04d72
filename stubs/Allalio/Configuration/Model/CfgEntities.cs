// Stand-in for the maker's framework: the entity / table / storage registry configuration a database's client views
// configuration holds (filled by whoever loads a database's configuration, e.g. the server stand-in's data).
//
// Model: Root / ICfgEntities / ICfgEntityInfo (key MetaName) / ICfgEntityItemInfo (key MetaName; the first one is the
// root item) / ICfgEntityItemPropertyInfo (key Name). Root / ICfgTables / ICfgTableInfo (key Name) / ICfgFieldInfo
// (key Name). Root / ICfgStorageRegistries / ICfgStorageRegistry (key MetaName) / ICfgStorageRegistryField (key Name).
// Root / ICfgEnums / ICfgEnum (key Name) / ICfgEnumItem (key Name). Root / ICfgDatabaseSettings. A view refers to its
// entity item by the view value "EntityItemMetaName" (SetEntityItemInfo).
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.Source.Queries;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.Configuration.Images;
using Allalio.TableManager.Configuration;

namespace Allalio.TableManager.Configuration
{
	/// <summary>Something backed by a table (entities, registries).</summary>
	public interface ICfgTable : IAllalioConfigurationNode { }

	/// <summary>The container of the table infos.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgTables : IAllalioConfigurationNode { }

	/// <summary>A table of the database.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTables))]
	public interface ICfgTableInfo : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		string MetaName { get; set; }
		string DisplayName { get; set; }
	}

	/// <summary>A value that formats itself for display (the localizer turns string keys into display texts).</summary>
	public interface IAllalioFormatableValue
	{
		string ToString(DevExpress.Utils.FormatInfo formatInfo, Func<string, string> localizer);
	}
}

namespace Allalio.Bf.Configuration.Source.Queries
{
	/// <summary>A field of a table.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgTableInfo))]
	public interface ICfgFieldInfo : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		Type ValueType { get; set; }
		/// <summary>For reference fields: the table referred to.</summary>
		ICfgTableInfo ReferenceTableInfo { get; set; }
		/// <summary>A field added by the database's configuration (not one of the row interface's properties).</summary>
		bool Declarative { get; set; }
	}
}

namespace Allalio.Bf.Configuration.EntityTemplates
{
	/// <summary>A node with a meta name.</summary>
	public interface ICfgNamingNode : IAllalioConfigurationNode
	{
		string MetaName { get; set; }
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	/// <summary>The container of the entities.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgEntities : IAllalioConfigurationNode { }

	/// <summary>An entity (a kind of business object) of the database.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntities))]
	public interface ICfgEntityInfo : ICfgTable, ICfgNamingNode, ICfgImageHolder
	{
		[AllalioKey]
		new string MetaName { get; set; }
		string Name { get; set; }
		string DisplayName { get; set; }
		/// <summary>Links to other entities are not offered for this entity.</summary>
		bool DisableLinks { get; set; }
		/// <summary>The entity's root items have a code (IBfEntityCodeSupport).</summary>
		bool EntityCodeSupport { get; set; }
	}

	/// <summary>Whether an entity has templates (entities kept as patterns for new ones); child of the entity.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityInfo))]
	public interface ICfgEntityTemplateOptions : IAllalioConfigurationNode
	{
		bool Support { get; set; }
	}

	/// <summary>A part of an entity (the root item, sub items), stored in a table.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntityInfo))]
	public interface ICfgEntityItemInfo : ICfgNamingNode
	{
		[AllalioKey]
		new string MetaName { get; set; }
		string Name { get; set; }
		string DisplayName { get; set; }
		ICfgTableInfo TableInfo { get; set; }
		/// <summary>For sub items: the property of the parent item's rows that holds the collection of this item's rows.</summary>
		string ParentCollectionPropertyName { get; set; }
	}

	/// <summary>A property of an entity item.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntityItemInfo))]
	public interface ICfgEntityItemPropertyInfo : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		string DisplayName { get; set; }
		ICfgStorageRegistryField HashValue { get; set; }
		/// <summary>For reference properties: the entity item referred to.</summary>
		ICfgEntityItemInfo EntityItemReferenceInfo { get; set; }
		/// <summary>Copied whenever the entity is duplicated (not offered as a choice).</summary>
		bool AlwaysDuplicate { get; set; }
		/// <summary>A property added by the database's configuration (not one of the row interface's properties).</summary>
		bool Declarative { get; set; }
	}

	public static class CfgEntitiesExtensions
	{
		/// <summary>The "current user" entry of user lookups (filters on it mean the user who runs them).</summary>
		public static readonly AllalioLookupValue _UserMeCode = new AllalioLookupValue("@UserMe", "@UserMe");
		/// <summary>Name of an entity item's comment field.</summary>
		public const string STR_CommentFieldName = "Comment";
	}
}

namespace Allalio.Bf
{
	using Allalio.Bf.Server.EntityManager.Configuration;
	using Allalio.Bf.Configuration.Views.ChartView;

	/// <summary>Reading the entity model (extension methods for the programs, found from their Allalio.Bf.* namespaces).</summary>
	public static partial class CfgEntityModel
	{

		public static ICfgEntities Entities(this IAllalioConfiguration configuration) { return configuration.Root.GetChild<ICfgEntities>(false); }

		public static IEnumerable<ICfgEntityInfo> EntityInfos(this IAllalioConfiguration configuration) { return configuration.Entities().ChildNodes.OfType<ICfgEntityInfo>(); }

		public static IEnumerable<ICfgEntityItemInfo> EntityItemInfos(this IAllalioConfiguration configuration)
		{
			return configuration.EntityInfos().SelectMany(i => i.ChildNodes.OfType<ICfgEntityItemInfo>());
		}

		public static ICfgEntityInfo FindEntityInfoByMetaName(this IAllalioConfiguration configuration, string metaName, bool throwIfMissing)
		{
			var result = configuration.Entities().GetChild<ICfgEntityInfo>(true, metaName);
			if (result == null && throwIfMissing) throw new KeyNotFoundException("Entity " + metaName + " is not in the configuration.");
			return result;
		}

		public static ICfgEntityInfo FindEntityInfoByMetaName(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.FindEntityInfoByMetaName(metaName, false);
		}

		public static ICfgEntityInfo GetEntityInfoByMetaName(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.FindEntityInfoByMetaName(metaName, true);
		}

		public static ICfgEntityInfo GetEntityInfo(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.FindEntityInfoByMetaName(metaName, true);
		}

		public static ICfgEntityItemInfo FindEntityItemInfoByMetaName(this IAllalioConfiguration configuration, string metaName, bool throwIfMissing)
		{
			var result = configuration.EntityItemInfos().FirstOrDefault(i => string.Equals(i.MetaName, metaName, StringComparison.OrdinalIgnoreCase));
			if (result == null && throwIfMissing) throw new KeyNotFoundException("Entity item " + metaName + " is not in the configuration.");
			return result;
		}

		public static ICfgEntityItemInfo FindEntityItemInfo(this IAllalioConfiguration configuration, string metaName)
		{
			return configuration.FindEntityItemInfoByMetaName(metaName, false);
		}

		/// <summary>The entity item whose rows are of this row interface (by the view of that row type), else null.</summary>
		public static ICfgEntityItemInfo FindEntityItemInfo(this IAllalioConfiguration configuration, Type rowType)
		{
			return configuration.Views().Where(v => v.RowType() == rowType).Select(v => v.EntityItemInfo()).FirstOrDefault(i => i != null);
		}

		public static ICfgTableInfo FindTableInfoByName(this IAllalioConfiguration configuration, string name, bool throwIfMissing)
		{
			var result = configuration.Root.GetChild<ICfgTables>(false).GetChild<ICfgTableInfo>(true, name);
			if (result == null && throwIfMissing) throw new KeyNotFoundException("Table " + name + " is not in the configuration.");
			return result;
		}

		public static ICfgEntityInfo EntityInfo(this ICfgEntityItemInfo item) { return item == null ? null : item.ParentNode() as ICfgEntityInfo; }

		/// <summary>The entity the property's item belongs to.</summary>
		public static ICfgEntityInfo EntityInfo(this ICfgEntityItemPropertyInfo property) { return property == null ? null : property.EntityItemInfo().EntityInfo(); }

		/// <summary>The template options of the entity (created empty when missing: no templates).</summary>
		public static ICfgEntityTemplateOptions TemplateOptions(this ICfgEntityInfo entity) { return entity.GetChild<ICfgEntityTemplateOptions>(false); }

		public static ICfgEntityItemInfo RootEntityItemInfo(this ICfgEntityInfo entity)
		{
			return entity == null ? null : entity.ChildNodes.OfType<ICfgEntityItemInfo>().FirstOrDefault();
		}

		public static bool IsRoot(this ICfgEntityItemInfo item) { return item != null && item.EntityInfo().RootEntityItemInfo() == item; }

		public static IEnumerable<ICfgEntityItemPropertyInfo> Properties(this ICfgEntityItemInfo item) { return item.ChildNodes.OfType<ICfgEntityItemPropertyInfo>(); }

		public static ICfgEntityItemInfo EntityItemInfo(this ICfgEntityItemPropertyInfo property) { return property.ParentNode() as ICfgEntityItemInfo; }

		/// <summary>The provider (database) the item's table is kept in: the configuration's database.</summary>
		public static Guid GetTableProviderId(this ICfgEntityItemInfo item) { return item.Configuration.DatabaseId(); }

		public static int GetHashCodeSafe(this ICfgEntityItemInfo item) { return item == null ? 0 : (item.MetaName ?? "").GetHashCode(); }

		/// <summary>The entity item a view shows (by the view's "EntityItemMetaName" value), else null.</summary>
		public static ICfgEntityItemInfo EntityItemInfo(this ICfgView view)
		{
			var metaName = view == null ? null : view.GetNodeValue<string>("EntityItemMetaName");
			return metaName == null || view.Configuration == null ? null : view.Configuration.FindEntityItemInfoByMetaName(metaName, false);
		}

		public static void SetEntityItemInfo(this ICfgView view, ICfgEntityItemInfo item)
		{
			view.SetNodeValue("EntityItemMetaName", item == null ? null : item.MetaName);
		}

		public static bool IsEntityItemDefined(this ICfgView view) { return view.EntityItemInfo() != null; }

		public static bool IsTableInfoDefined(this ICfgView view) { return view.EntityItemInfo().With(i => i.TableInfo) != null; }

		/// <summary>The detail view of the entity's root item that edits one row, or several rows at once when multipleEdit; else null.</summary>
		public static ICfgDetailView FindDetailViewInfo(this ICfgEntityInfo entity, bool multipleEdit = false)
		{
			var root = entity.RootEntityItemInfo();
			return root == null ? null : entity.Configuration.Views().OfType<ICfgDetailView>()
				.FirstOrDefault(v => v.EntityItemInfo() == root && v.IsDetailViewMultipleEdit() == multipleEdit);
		}

		/// <summary>The first grid view of the table's (entity's) root item, one of the main form first, else null.</summary>
		public static ICfgView FindGeneralListView(this ICfgTable table)
		{
			var entity = table as ICfgEntityInfo;
			var root = entity.RootEntityItemInfo();
			return root == null ? null : table.Configuration.Views().OfType<ICfgGridView>().Where(v => v.EntityItemInfo() == root).OrderBy(v => v.AvailableForMainForm ? 0 : 1).FirstOrDefault();
		}

		/// <summary>The first view of kind TView showing the entity item (used for lookups), else null.</summary>
		public static TView FindLookupView<TView>(this IAllalioConfiguration configuration, ICfgEntityItemInfo item) where TView : class, ICfgView
		{
			return item == null ? null : configuration.Views().OfType<TView>().FirstOrDefault(v => v.EntityItemInfo() == item);
		}

		/// <summary>The first view of the entity item shown as a grid (used for lookups), else null.</summary>
		public static ICfgView FindLookupView(this ICfgEntityItemInfo item)
		{
			return item == null ? null : item.Configuration.Views().OfType<ICfgTableView>().FirstOrDefault(v => v.EntityItemInfo() == item && !(v is ICfgDetailView));
		}

		/// <summary>True when the entity is the one with this meta name.</summary>
		public static bool Is(this ICfgEntityInfo entity, string metaName)
		{
			return entity != null && string.Equals(entity.MetaName, metaName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The id of the configuration's database (root value "DatabaseId").</summary>
		public static Guid DatabaseId(this IAllalioConfiguration configuration)
		{
			return configuration.Root.GetNodeValue<Guid>("DatabaseId");
		}

		public static void SetDatabaseId(this IAllalioConfiguration configuration, Guid databaseId)
		{
			configuration.Root.SetNodeValue("DatabaseId", databaseId);
		}

		/// <summary>The database settings node.</summary>
		public static ICfgDatabaseSettings DatabaseSettings(this IAllalioConfiguration configuration)
		{
			return configuration.Root.GetChild<ICfgDatabaseSettings>(false);
		}

		/// <summary>A localized string of the configuration's string table; the key itself when the table has none.</summary>
		public static string GetStringValue(this IAllalioConfiguration configuration, string name)
		{
			var item = configuration.Root.GetChild<Allalio.Configuration.Common.ICfgStrings>(false).GetChild<Allalio.Configuration.Common.ICfgStringItem>(true, name);
			return item != null && item.Value != null ? item.Value : name;
		}

		/// <summary>The value the entity type lookups use for hyperlinks (links to web addresses, not to entities).</summary>
		public static AllalioLookupValue EntityHyperLinkValue(this IAllalioConfiguration configuration)
		{
			return new AllalioLookupValue("EntityHyperLink", configuration.GetStringValue("STR_HyperLink"));
		}

		/// <summary>The enumeration with this (type) name, else null.</summary>
		public static Allalio.Bf.Configuration.Views.ChartView.ICfgEnum FindEnum(this IAllalioConfiguration configuration, string name)
		{
			return configuration.Root.GetChild<Allalio.Bf.Configuration.Views.ChartView.ICfgEnums>(false).GetChild<Allalio.Bf.Configuration.Views.ChartView.ICfgEnum>(true, name);
		}

		public static Allalio.Bf.Configuration.Views.ChartView.ICfgEnum FindEnum(this IAllalioConfiguration configuration, Type enumType)
		{
			return configuration.FindEnum(enumType.Name);
		}

		static TResult With<T, TResult>(this T value, Func<T, TResult> f) where T : class { return value == null ? default(TResult) : f(value); }
	}
}

namespace Allalio.Bf.Configuration.Database
{
	/// <summary>Limits of a database.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgDatabaseSettings : IAllalioConfigurationNode
	{
		long MaxFileSize { get; set; }
		int MaxResultsRecordsCount { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Views.ChartView
{
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgEnums : IAllalioConfigurationNode { }

	/// <summary>An enumeration of the configuration.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEnums))]
	public interface ICfgEnum : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
	}

	/// <summary>A value of an enumeration.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEnum))]
	public interface ICfgEnumItem : IAllalioConfigurationNode, Allalio.Configuration.Images.ICfgImageHolder
	{
		[AllalioKey]
		string Name { get; set; }
		string DisplayName { get; set; }
		long IntValue { get; set; }
		long Follow { get; set; }
	}

}

namespace Allalio.Bf.StorageRegistry.Configuration
{
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgStorageRegistries : IAllalioConfigurationNode { }

	/// <summary>A storage registry (analytics over a table).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgStorageRegistries))]
	public interface ICfgStorageRegistry : ICfgTable, ICfgImageHolder
	{
		[AllalioKey]
		string MetaName { get; set; }
		string DisplayName { get; set; }
		ICfgTableInfo Table { get; set; }
		/// <summary>For dimension registries: the table whose records the dimension lists.</summary>
		ICfgTableInfo SourceTable { get; set; }
	}

	/// <summary>A field of a storage registry.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgStorageRegistry))]
	public interface ICfgStorageRegistryField : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		BfStorageRegistryFieldKind Kind { get; set; }
		string NonNullableTypeName { get; set; }
		/// <summary>The field of the source table the registry field is filled from.</summary>
		Allalio.Bf.Configuration.Source.Queries.ICfgFieldInfo MappedField { get; set; }
	}

}

namespace Allalio.Bf
{
	using Allalio.Bf.StorageRegistry.Configuration;
	using Allalio.Bf.Configuration.Views.ChartView;

	public static partial class CfgEntityModel
	{
		public static IEnumerable<ICfgEnumItem> Values(this ICfgEnum item) { return item.ChildNodes.OfType<ICfgEnumItem>(); }

		public static ICfgStorageRegistries StorageRegistries(this IAllalioConfiguration configuration)
		{
			return configuration.Root.GetChild<ICfgStorageRegistries>(false);
		}

		public static IEnumerable<ICfgStorageRegistry> Items(this ICfgStorageRegistries registries) { return registries.ChildNodes.OfType<ICfgStorageRegistry>(); }

		/// <summary>The registries that are dimensions (registry value "IsDimension").</summary>
		public static IEnumerable<ICfgStorageRegistry> Dimensions(this ICfgStorageRegistries registries)
		{
			return registries.Items().Where(i => i.GetNodeValue<bool>("IsDimension"));
		}

		/// <summary>The registry whose records are rows of the row interface (registry value "RowType", else the registry of
		/// a view of that row type), else null.</summary>
		public static ICfgStorageRegistry FindStorageRegistry(this IAllalioConfiguration configuration, Type rowType)
		{
			if (rowType == null) return null;
			return configuration.StorageRegistries().Items().FirstOrDefault(i => i.GetNodeValue<Type>("RowType") != null && rowType.IsAssignableFrom(i.GetNodeValue<Type>("RowType")))
				?? configuration.Views().Where(v => v.RowType() == rowType).Select(v => v.StorageRegistry()).FirstOrDefault(i => i != null);
		}

		/// <summary>True when the user may read the registry.</summary>
		public static bool IsStorageRegistryVisible(this IAllalioConfiguration configuration, object connection, string metaName)
		{
			return configuration.Permissions().Allow(Allalio.Bf.Configuration.Permissions2.BfdPermissionEntityOperationFlags.Reading, metaName);
		}

		public static IEnumerable<ICfgStorageRegistryField> Fields(this ICfgStorageRegistry registry) { return registry.ChildNodes.OfType<ICfgStorageRegistryField>(); }

		/// <summary>The text of a filter with the fields named by the display names of the filter items.</summary>
		public static string ToString(this DevExpress.Data.Filtering.CriteriaOperator criteria, Allalio.Bf.Configuration.Filter.ICfgFilterItems filterItems)
		{
			if (ReferenceEquals(criteria, null)) return string.Empty;
			var text = criteria.ToString();
			if (filterItems == null) return text;
			foreach (var item in filterItems.ItemsWithBase(true))
				if (!string.IsNullOrEmpty(item.Name) && !string.IsNullOrEmpty(item.DisplayName))
					text = text.Replace("[" + item.Name + "]", "[" + item.DisplayName + "]");
			return text;
		}
	}
}
