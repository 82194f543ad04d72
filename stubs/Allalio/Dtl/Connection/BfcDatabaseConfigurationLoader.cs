// Stand-in for the maker's framework: loads a database's client views configuration from the application server
// stand-in when a configuration's CurrentDatabaseId is set: the database's description, its MaxFileSize option, the views its
// configuration declares (<Views><View Row="row interface full name" Kind="GridView|DetailView|..." Caption /></Views>), the
// enumerations it declares (<Enums><Enum Type="enum type full name" /></Enums>, one item per value), and its
// entities (<Entities><Entity Name Caption Start ServerMode Tree Row DetailRow Table Interface><Field Name Type Reference Editor Default Required Hidden/></Entity></Entities>): each gets its
// entity, item and table infos, a row interface made at run time (IBfBaseEntityItem, IDBfTitleSupport, the interfaces of
// the fields Code, Active, SystemLock, Follow, Name, Path (a navigator's areas), Data (a stored file), Template (made from a template; <Navigators><Templates Owner/> lists them beside the owner's list; <DetailPane Owner/> shows the owner's detail view under its list), one property per other field (the detail view's row: the Interface named too); a reference is a lookup value) and a grid
// view (shown on the main form; Start="true" makes it the default start view), a detail view and a detail view editing
// several rows at once of it (ServerMode="true" adds a list reading its rows page by page, Tree="true" a tree view whose
// rows hang below the row their Parent field names), which show the entity's fields (a reference field is edited by a
// lookup of the entity it names) and the sub views the entity's <View> elements declare (a grid's <Column Name
// GroupIndex SortOrder Editor/> elements are the columns its layout shows) and its <Workflow> its workflow. An entity given a Row type (users)
// has that row type, and views only when it names a DetailRow type for its detail view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Server;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Configuration.Views.ChartView;
using Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration.Source.Queries;
using Allalio.TableManager.Configuration;
using Allalio.Configuration;
using Operations = Allalio.Bf.Configuration.Permissions2.BfdPermissionEntityOperationFlags;

namespace Allalio.Bf.Client.Connection
{
	internal static class BfcDatabaseConfigurationLoader
	{
		internal static void Register()
		{
			BfcDatabaseClientViewsConfiguration.DefaultLoader = Load;
			Allalio.Bf.Client.AdminView.BfcBaseDataEditDatabaseConfiguration.DefaultLoader = LoadEditable;
		}

		/// <summary>The editable configuration (object model or views) of a database in the admin window: the one last
		/// committed, else (object model) the database settings the server keeps.</summary>
		static void LoadEditable(Allalio.Bf.Client.AdminView.BfcBaseDataEditDatabaseConfiguration configuration, Guid databaseId)
		{
			var server = BfcServerStandIn.Current;
			var views = configuration is Allalio.Bf.Client.AdminView.IBfcViewsDataEditDatabaseConfiguration;
			configuration.RegisterControlsData();
			configuration.SetDatabaseId(databaseId);
			var committed = server.GetCommittedConfiguration(databaseId, views) as string;
			if (committed != null)
				configuration.Merge(XDocument.Parse(committed));
			var options = server.GetDatabaseContent(databaseId).Element("Options");
			if (views)
				return;
			// the object model has its settings node also where the server keeps no options (one made later is a change)
			var settings = configuration.DatabaseSettings();
			if (committed != null || options == null)
				return;
			settings.MaxFileSize = (long?)options.Attribute("MaxFileSize") ?? 0;
			settings.MaxResultsRecordsCount = (int?)options.Attribute("MaxResultsRecordsCount") ?? 0;
		}

		/// <summary>The entities the user's permission rules forbid to read: no views of them are offered (read again when
		/// the permissions are refreshed).</summary>
		internal static void LoadPermissions(Allalio.Configuration.IAllalioConfiguration configuration, Guid databaseId)
		{
			var user = Allalio.Components.AllalioAppKernel.Kernel.Get<IBfcConnection>().AuthUserInfoForDb(databaseId);
			if (user == null) return;
			var unreadable = BfcServerStandIn.Current.UnreadableEntities(databaseId, user);
			var all = Enum.GetValues(typeof(Operations)).Cast<Operations>().Aggregate((a, b) => a | b);
			foreach (var name in configuration.Root.GetChild<ICfgPermissions>(false).ChildNodes.OfType<ICfgPermissionItem>().Select(i => i.MetaName).Union(unreadable).ToList())
				configuration.Permissions().SetAllowed(name, unreadable.Contains(name) ? all & ~(Operations.select | Operations.Reading | Operations.EntityViewGet) : all);
		}

		static void Load(BfcDatabaseClientViewsConfiguration configuration, Guid databaseId)
		{
			var server = BfcServerStandIn.Current;
			configuration.DatabaseInfo = server.DatabaseMetaData(databaseId);
			configuration.SetDatabaseId(databaseId);
			// the user logged on to the database (the configuration's "Me")
			var user = Allalio.Components.AllalioAppKernel.Kernel.Get<IBfcConnection>().AuthUserInfoForDb(databaseId);
			if (user != null)
			{
				configuration.Root.SetNodeValue("UserId", user.UserId);
				configuration.Root.SetNodeValue("UserName", user.UserDisplayName ?? user.UserName);
			}
			var builder = configuration.ViewBuilder();
			var content = server.GetDatabaseContent(databaseId);
			configuration.DatabaseSettings().MaxFileSize = (long?)content.Elements("Options").Attributes("MaxFileSize").FirstOrDefault() ?? 0;
			var entities = content.Elements("Entities").Elements("Entity").ToList();
			foreach (var entity in entities)
				LoadEntity(configuration, builder, databaseId, entity);
			foreach (var field in entities.SelectMany(e => e.Elements("Field")).Where(f => f.Attribute("Reference") != null))
			{
				var property = configuration.FindEntityInfoByMetaName((string)field.Parent.Attribute("Name")).RootEntityItemInfo().GetChild<ICfgEntityItemPropertyInfo>(false, (string)field.Attribute("Name"));
				property.EntityItemReferenceInfo = configuration.FindEntityItemInfoByMetaName((string)field.Attribute("Reference"), false);
				// the table field refers to the referenced entity's table
				var referenced = property.EntityItemReferenceInfo == null ? null : property.EntityItemReferenceInfo.TableInfo;
				configuration.FindEntityItemInfoByMetaName((string)field.Parent.Attribute("Name"), false).TableInfo.GetChild<ICfgFieldInfo>(false, (string)field.Attribute("Name")).ReferenceTableInfo = referenced;
			}
			foreach (var type in content.Elements("Enums").Elements("Enum").Select(i => FindType((string)i.Attribute("Type"))))
			{
				var cfgEnum = configuration.Root.GetChild<ICfgEnums>(false).GetChild<ICfgEnum>(false, type.Name);
				foreach (var name in Enum.GetNames(type))
				{
					var item = cfgEnum.GetChild<ICfgEnumItem>(false, name);
					item.DisplayName = name;
					item.IntValue = Convert.ToInt64(Enum.Parse(type, name));
				}
			}
			LoadPermissions(configuration, databaseId);
			LoadViews(builder, content.Element("Views"));
			foreach (var related in content.Elements("RelatedSubViews").Elements("RelatedSubView"))
				LoadRelatedSubView(configuration, content, related);
			foreach (var calendar in content.Elements("CalendarViews").Elements("CalendarView"))
				LoadCalendarView(configuration, builder, content, calendar);
			foreach (var registry in content.Elements("StorageRegistries").Elements("StorageRegistry"))
				LoadStorageRegistry(configuration, databaseId, registry);
			foreach (var navigator in content.Elements("Navigators").Elements("Navigator"))
				LoadNavigator(configuration, builder, databaseId, content, navigator);
			foreach (var navigator in content.Elements("Navigators").Elements("DateNavigator"))
				LoadDateNavigator(configuration, builder, content, navigator);
			foreach (var templates in content.Elements("Navigators").Elements("Templates"))
				LoadTemplates(configuration, builder, templates);
			// <DetailPane Owner/>: the detail view of an entity under its list, showing the focused row
			foreach (var pane in content.Elements("Navigators").Elements("DetailPane"))
			{
				var owner = configuration.FindEntityInfoByMetaName((string)pane.Attribute("Owner")).FindGeneralListView();
				owner.AddAdditionalView(owner.EditDetailViews().DetailView, true);
			}
			// <SubscriptionEventKinds><Kind Name DisplayName DetailRow SmallImage /></...>: the kinds of subscriptions users create, each
			// edited in the detail view of its row type, with its image (a base64 PNG) in the configuration's images
			foreach (var kind in content.Elements("SubscriptionEventKinds").Elements("Kind"))
			{
				var item = configuration.Root.GetChild<Allalio.Configuration.Locale.ICfgSubscriptionEventKinds>(false).GetChild<Allalio.Configuration.Locale.ICfgSubscriptionEventKind>(false, (string)kind.Attribute("Name"));
				item.DisplayName = (string)kind.Attribute("DisplayName");
				item.AllowCreate = true;
				item.DetailViewName = BfViewNameBuilderRules.DetailName(FindType((string)kind.Attribute("DetailRow")));
				if (kind.Attribute("SmallImage") == null) continue;
				configuration.Root.GetChild<Allalio.Configuration.Images.ICfgImages>(false).GetChild<Allalio.Configuration.Images.ICfgImage>(false, item.Name + "Kind").Data = Convert.FromBase64String((string)kind.Attribute("SmallImage"));
				item.SetNodeValue("SmallImageName", item.Name + "Kind");
			}
		}

		/// <summary>A month calendar beside an entity's list (Owner) on the days of its date field (Start; Finish when its records
		/// span days): &lt;DateNavigator Owner Start Finish /&gt;.</summary>
		static void LoadDateNavigator(BfcDatabaseClientViewsConfiguration configuration, IBfViewsBuilder builder, XElement content, XElement navigator)
		{
			var entity = content.Elements("Entities").Elements("Entity").First(e => (string)e.Attribute("Name") == (string)navigator.Attribute("Owner"));
			var item = configuration.FindEntityItemInfoByMetaName((string)entity.Attribute("Name"), false);
			var owner = item.EntityInfo().FindGeneralListView();
			var view = builder.CreateView<ICfgTableView>(Allalio.Bf.CfgViewModel.RowType(owner), BfViewKind.Default, owner.ViewName + ".DateNavigator");
			ShowFields(view, entity, owner.Caption + " (Dates)", item, item.TableInfo);
			view.SetNodeValue("IsNavigator", true);
			view.SetNodeValue("IsDateNavigator", true);
			view.SetNodeValue("NavigatorStart", (string)navigator.Attribute("Start"));
			view.SetNodeValue("NavigatorFinish", (string)navigator.Attribute("Finish"));
			owner.AddAdditionalView(view, true);
		}

		/// <summary>The templates of an entity (Owner, whose Template field refers to them) beside its list, listed by name:
		/// &lt;Templates Owner /&gt;.</summary>
		static void LoadTemplates(BfcDatabaseClientViewsConfiguration configuration, IBfViewsBuilder builder, XElement templates)
		{
			var owner = configuration.FindEntityInfoByMetaName((string)templates.Attribute("Owner")).FindGeneralListView();
			var item = configuration.GetEntityInfo<Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplate>().RootEntityItemInfo();
			foreach (var property in typeof(Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplate).GetProperties())
				item.TableInfo.GetChild<ICfgFieldInfo>(false, property.Name).ValueType = property.PropertyType;
			var view = builder.CreateView<ICfgGridView>(typeof(Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplate), BfViewKind.GridView, owner.ViewName + ".Templates");
			ShowFields(view, new XElement("Entity", new XElement("Field", new XAttribute("Name", "Name"))), "Templates", item, item.TableInfo);
			view.SetNodeValue("IsTemplateList", true);
			owner.AddAdditionalView(view, true);
		}

		/// <summary>A storage registry (&lt;StorageRegistry Name Caption&gt;&lt;Field Name Kind Type/&gt;...) and its pivot grid view
		/// (named Name + "Pivot", offered in the main window), a pivot field per registry field.</summary>
		static void LoadStorageRegistry(BfcDatabaseClientViewsConfiguration configuration, Guid databaseId, XElement registry)
		{
			var name = (string)registry.Attribute("Name");
			var caption = (string)registry.Attribute("Caption") ?? name;
			var fields = registry.Elements("Field").Select(f => Tuple.Create((string)f.Attribute("Name"), ClientType(f))).ToList();
			var table = configuration.Root.GetChild<ICfgTables>(false).GetChild<ICfgTableInfo>(false, name);
			table.MetaName = table.Name;
			table.DisplayName = caption;
			var storage = configuration.StorageRegistries().GetChild<ICfgStorageRegistry>(false, name);
			storage.DisplayName = caption;
			storage.Table = table;
			var view = configuration.Root.GetChild<ICfgPivotGridView>(false, name + "Pivot");
			view.SetRowType(EntityRowType(databaseId, name, fields));
			view.SetViewKind(BfViewKind.PivotGridView);
			view.Caption = caption + " (Pivot)";
			view.AvailableForMainForm = true;
			view.StorageRegistry = storage;
			view.SetNodeValue("TableMetaName", table.Name);
			foreach (var field in registry.Elements("Field"))
			{
				var fieldName = (string)field.Attribute("Name");
				var type = fields.First(f => f.Item1 == fieldName).Item2;
				table.GetChild<ICfgFieldInfo>(false, fieldName).ValueType = type;
				var source = storage.GetChild<ICfgStorageRegistryField>(false, fieldName);
				source.Kind = (BfStorageRegistryFieldKind)Enum.Parse(typeof(BfStorageRegistryFieldKind), (string)field.Attribute("Kind"));
				source.NonNullableTypeName = (Nullable.GetUnderlyingType(type) ?? type).FullName;
				var item = view.Items().GetChild<ICfgPivotGridViewItem>(false, fieldName);
				item.FieldName = fieldName;
				item.DisplayName = fieldName;
				item.ValueType = type;
				item.SourceRegistryField = source;
			}
			// its analytics chart (named Name + "Chart"): the measures by the first dimension
			var chart = configuration.ViewBuilder().CreateView<ICfgTableView>(typeof(Allalio.Bf.Client.Mvc.Views.ChartView.IBfcChartViewEmptyInterface), BfViewKind.ChartView, name + "Chart");
			chart.Caption = caption + " (Chart)";
			chart.AvailableForMainForm = true;
			chart.GetChild<ICfgChartViewAnalytics>(false).PivotGridView = view;
			var layout = chart.CurrentTableLayout().AnalyticsLayout();
			foreach (var item in view.Items().Items().OfType<ICfgPivotGridViewItem>().Where(i => i.SourceRegistryField.Kind != BfStorageRegistryFieldKind.Date))
			{
				var index = item.IsMeasure() ? 0 : layout.Items().Count(i => i.Item.IsDimension());
				var chartItem = layout.AddChild<ICfgChartViewAnalyticsItem>();
				chartItem.Item = item;
				chartItem.Index = index;
			}
		}

		/// <summary>A tree of an entity's records (Entity) beside the list of another (Owner), whose field (Field) refers to them;
		/// Area="true" shows them as areas (folders): &lt;Navigator Owner Entity Field Area /&gt;.</summary>
		static void LoadNavigator(BfcDatabaseClientViewsConfiguration configuration, IBfViewsBuilder builder, Guid databaseId, XElement content, XElement navigator)
		{
			var owner = configuration.FindEntityInfoByMetaName((string)navigator.Attribute("Owner")).FindGeneralListView();
			var entity = content.Elements("Entities").Elements("Entity").First(e => (string)e.Attribute("Name") == (string)navigator.Attribute("Entity"));
			var item = configuration.FindEntityItemInfoByMetaName((string)entity.Attribute("Name"), false);
			var list = item.EntityInfo().FindGeneralListView();
			var fields = entity.Elements("Field").Select(f => Tuple.Create((string)f.Attribute("Name"), ClientType(f))).ToList();
			if (entity.Element("ArchSupport") != null) fields.Add(Tuple.Create("Archive", typeof(bool)));
			if ((bool?)navigator.Attribute("Area") == true) fields.Add(Tuple.Create("Path", typeof(string)));
			var view = builder.CreateView<ICfgTableView>(EntityRowType(databaseId, (string)entity.Attribute("Name"), fields), BfViewKind.TreeView, list.ViewName + ".Navigator." + owner.ViewName);
			view.GetChild<Allalio.Bf.Configuration.TreeView.ICfgTreeViewContext>(false);
			view.ParentItem = view.Item("Parent");
			ShowFields(view, entity, list.Caption, item, item.TableInfo);
			view.SetNodeValue("EditDetailViewName", list.GetNodeValue<string>("EditDetailViewName"));
			view.SetNodeValue("IsNavigator", true);
			view.SetNodeValue("NavigatorField", (string)navigator.Attribute("Field"));
			owner.AddAdditionalView(view, true);
		}

		/// <summary>A calendar of an entity's records on their date field: &lt;CalendarView Entity Start Subject /&gt;.</summary>
		static void LoadCalendarView(BfcDatabaseClientViewsConfiguration configuration, IBfViewsBuilder builder, XElement content, XElement calendar)
		{
			var entity = content.Elements("Entities").Elements("Entity").First(e => (string)e.Attribute("Name") == (string)calendar.Attribute("Entity"));
			var item = configuration.FindEntityItemInfoByMetaName((string)entity.Attribute("Name"), false);
			var list = item.EntityInfo().FindGeneralListView();
			var view = builder.CreateView<ICfgTableView>(Allalio.Bf.CfgViewModel.RowType(list), BfViewKind.CalendarView, list.ViewName + ".Calendar");
			ShowFields(view, entity, list.Caption + " (Calendar)", item, item.TableInfo);
			view.AvailableForMainForm = true;
			view.SetNodeValue("EditDetailViewName", list.GetNodeValue<string>("EditDetailViewName"));
			view.ItemSubject = view.Items().GetChild<ICfgTableViewItem>(false, (string)calendar.Attribute("Subject"));
			view.ItemStart = view.ItemFinish = view.Items().GetChild<ICfgTableViewItem>(false, (string)calendar.Attribute("Start"));
		}

		/// <summary>A list of the records of an entity (Entity) whose field (Field) refers to the record of the owner entity's
		/// detail view (Owner), shown inside that detail view: &lt;RelatedSubView Owner Entity Field /&gt;.</summary>
		static void LoadRelatedSubView(BfcDatabaseClientViewsConfiguration configuration, XElement content, XElement related)
		{
			var owner = configuration.FindEntityInfoByMetaName((string)related.Attribute("Owner")).FindDetailViewInfo();
			var entity = content.Elements("Entities").Elements("Entity").First(e => (string)e.Attribute("Name") == (string)related.Attribute("Entity"));
			var item = configuration.FindEntityItemInfoByMetaName((string)entity.Attribute("Name"), false);
			var list = item.EntityInfo().FindGeneralListView();
			var sub = owner.ViewBuilder().CreateView<ICfgGridView>(Allalio.Bf.CfgViewModel.RowType(list), BfViewKind.GridView, list.ViewName + ".Related." + owner.ViewName);
			ShowFields(sub, entity, list.Caption, item, item.TableInfo);
			sub.SetNodeValue("EditDetailViewName", list.GetNodeValue<string>("EditDetailViewName"));
			var key = Guid.NewGuid();
			var relation = owner.EntityItemViewInfo().GetChild<Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityRelatedSubView>(false, key.ToString());
			relation.Key = key;
			relation.RelatedView = sub;
			relation.Kind = Allalio.Bf.Dtl.Commands.BfdEntityRelatedSubViewKind.Arrayed;
			relation.PropertyInfo = item.GetChild<ICfgEntityItemPropertyInfo>(false, (string)related.Attribute("Field"));
			// the detail view's item of the sub view (named after it) tells its relation
			var layoutItem = owner.Items().GetChild<ICfgDetailViewItem>(false, sub.ViewName);
			layoutItem.Hidden = true;
			layoutItem.Tag = key.ToString("N");
		}

		/// <summary>The views the element declares, each with the sub views its element holds.</summary>
		static void LoadViews(IBfViewsBuilder builder, XElement views)
		{
			foreach (var view in views == null ? Enumerable.Empty<XElement>() : views.Elements("View"))
			{
				var rowType = FindType((string)view.Attribute("Row"));
				var kind = (BfViewKind)Enum.Parse(typeof(BfViewKind), (string)view.Attribute("Kind"));
				ICfgView created;
				if (kind == BfViewKind.DetailView)
					created = builder.CreateView<ICfgDetailView>(rowType, kind, BfViewNameBuilderRules.DetailName(rowType));
				else
					created = builder.CreateView<ICfgGridView>(rowType, kind, BfViewNameBuilderRules.GridName(rowType));
				if (view.Attribute("Caption") != null) created.Caption = (string)view.Attribute("Caption");
				// <Column Name GroupIndex SortOrder Editor/>: the grid's layout shows these columns in this order, grouped or sorted
				foreach (var column in view.Elements("Column"))
				{
					var layoutColumn = ((ICfgGridView)created).CurrentTableLayout().Column((string)column.Attribute("Name"));
					layoutColumn.VisibleIndex = column.ElementsBeforeSelf("Column").Count();
					layoutColumn.GroupIndex = (int?)column.Attribute("GroupIndex") ?? -1;
					layoutColumn.SortOrder = (DevExpress.Data.ColumnSortOrder)Enum.Parse(typeof(DevExpress.Data.ColumnSortOrder), (string)column.Attribute("SortOrder") ?? "None");
					layoutColumn.SortIndex = layoutColumn.SortOrder == DevExpress.Data.ColumnSortOrder.None ? -1 : 0;
					// Editor: the editor of the column's item (ExpressionEditor: a link the user clicks)
					if (column.Attribute("Editor") != null) ((ICfgGridView)created).Items().GetChild<ICfgTableViewItem>(false, (string)column.Attribute("Name")).EditorName = (string)column.Attribute("Editor");
				}
				// <Item Name Reference/>: the item is a lookup of the referenced entity's records
				foreach (var element in view.Elements("Item"))
				{
					var viewItem = created.Items().Items().First(i => i.Name == (string)element.Attribute("Name"));
					viewItem.EditorName = "ImageComboLookupEditor";
					viewItem.DataSourceName = (string)element.Attribute("Reference");
					viewItem.LookupIdFieldName = "Id";
					viewItem.LookupDisplayFieldName = "EntityItemTitle";
				}
				LoadViews(created.ViewBuilder(), view);
			}
		}

		/// <summary>Interfaces an entity row gets for the fields of these names (their properties are not declared again).</summary>
		static readonly Dictionary<string, Type> fieldInterfaces = new Dictionary<string, Type>
		{
			{ "Code", typeof(IBfEntityCodeSupport) }, { "Active", typeof(IDBfActiveFlagSupport) }, { "SystemLock", typeof(IBfSystemLock) }, { "Follow", typeof(IBfFollowSorting) },
			{ "Name", typeof(Allalio.Bf.Configuration.DataModel.IDBfBaseName) },
			{ "Archive", typeof(IDBfEntityArchSupport) }, { "Path", typeof(Allalio.Bf.Configuration.DataModel.IDBfArea) },
			{ "Check", typeof(IDBfSubEntityItemCheckListView) },
			{ "State", typeof(Allalio.Bf.Configuration.EntityWorkflow.IDBfEntityWorkflow) }, { "Reason", typeof(Allalio.Bf.Configuration.EntityWorkflow.IDBfEntityWorkflow) },
			{ "Data", typeof(Allalio.Bf.Configuration.DataModel.IDBFileEditDetailView) },
			{ "LinkItems", typeof(IDBfEntityLinks) }, { "Template", typeof(Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplateSupport) }
		};

		/// <summary>The type a field has on the client: references are lookup values (id and title), enums enum values.</summary>
		static Type ClientType(XElement field)
		{
			var type = Allalio.Dtl.Parts.TypeCache.GetType((string)field.Attribute("Type"));
			return field.Attribute("Reference") != null ? typeof(Allalio.Components.Data.AllalioLookupValue)
				: type.IsEnum ? typeof(Allalio.Components.Data.AllalioEnumValue) : type.IsValueType && type != typeof(bool) ? typeof(Nullable<>).MakeGenericType(type) : type;
		}

		static void LoadEntity(BfcDatabaseClientViewsConfiguration configuration, IBfViewsBuilder builder, Guid databaseId, XElement entity)
		{
			var name = (string)entity.Attribute("Name");
			var caption = (string)entity.Attribute("Caption") ?? name;
			var fields = entity.Elements("Field").Select(f => Tuple.Create((string)f.Attribute("Name"), ClientType(f))).ToList();
			// <ArchSupport/>: the entity's records can be archived (a hidden Archive flag)
			if (entity.Element("ArchSupport") != null) fields.Add(Tuple.Create("Archive", typeof(bool)));
			var info = configuration.Entities().GetChild<ICfgEntityInfo>(false, name);
			info.Name = name;
			info.DisplayName = caption;
			info.EntityCodeSupport = fields.Any(f => f.Item1 == "Code");
			var table = configuration.Root.GetChild<ICfgTables>(false).GetChild<ICfgTableInfo>(false, (string)entity.Attribute("Table") ?? name);
			table.MetaName = table.Name;
			table.DisplayName = caption;
			var item = info.GetChild<ICfgEntityItemInfo>(false, name);
			item.Name = name;
			item.DisplayName = caption;
			item.TableInfo = table;
			foreach (var field in fields)
			{
				item.GetChild<ICfgEntityItemPropertyInfo>(false, field.Item1).DisplayName = field.Item1;
				table.GetChild<ICfgFieldInfo>(false, field.Item1).ValueType = field.Item2;
			}
			// <DuplicateField Name/>: a field a duplicate of the entity may copy
			foreach (var duplicate in entity.Elements("DuplicateField"))
				item.GetChild<ICfgEntityItemPropertyInfo>(false, (string)duplicate.Attribute("Name")).SetNodeValue("Duplicate", true);
			LoadWorkflow(info, entity.Element("Workflow"));
			// the server keeps every record's title and editing priority too
			table.GetChild<ICfgFieldInfo>(false, "EntityItemTitle").ValueType = typeof(string);
			table.GetChild<ICfgFieldInfo>(false, "EditPriority").ValueType = typeof(int);
			// an entity of the framework's own rows (users) has views of its own only when it names its detail row
			var row = (string)entity.Attribute("Row");
			var rowType = row != null ? FindType(row) : EntityRowType(databaseId, name, fields);
			var detailRowType = entity.Attribute("DetailRow") != null ? FindType((string)entity.Attribute("DetailRow"))
				: entity.Attribute("Interface") != null ? EntityRowType(databaseId, name, fields, FindType((string)entity.Attribute("Interface"))) : rowType;
			item.SetNodeValue("RowType", entity.Attribute("Interface") != null ? detailRowType : rowType);
			if (row != null && detailRowType == rowType) return;
			var grid = builder.CreateView<ICfgGridView>(rowType, BfViewKind.GridView, BfViewNameBuilderRules.GridName(rowType));
			grid.AvailableForMainForm = true;
			grid.DefaultStartView = (bool?)entity.Attribute("Start") ?? false;
			var detail = builder.CreateView<ICfgDetailView>(detailRowType, BfViewKind.DetailView, BfViewNameBuilderRules.DetailName(detailRowType));
			grid.SetNodeValue("EditDetailViewName", detail.ViewName);
			var multiple = builder.CreateView<ICfgDetailView>(rowType, BfViewKind.DetailView, rowType.Name + ".MultipleEdit");
			multiple.SetNodeValue("MultipleEdit", true);
			grid.SetNodeValue("MultipleEditDetailViewName", multiple.ViewName);
			LoadViews(detail.ViewBuilder(), entity);
			var views = new List<ICfgView> { grid, detail, multiple };
			// <DetailView Row/>: one more form of the entity's records, of another row (a subscription of another kind)
			foreach (var other in entity.Elements("DetailView"))
				views.Add(builder.CreateView<ICfgDetailView>(FindType((string)other.Attribute("Row")), BfViewKind.DetailView, BfViewNameBuilderRules.DetailName(FindType((string)other.Attribute("Row")))));
			// an entity kept as a tree (its Parent field) has a tree view of its rows too
			if ((bool?)entity.Attribute("Tree") == true)
			{
				item.SetNodeValue("TreeParentProperty", "Parent");
				var tree = builder.CreateView<ICfgTableView>(rowType, BfViewKind.TreeView, rowType.Name + ".Tree");
				tree.GetChild<Allalio.Bf.Configuration.TreeView.ICfgTreeViewContext>(false);
				tree.AvailableForMainForm = true;
				tree.ParentItem = tree.Item("Parent");
				tree.SetNodeValue("EditDetailViewName", detail.ViewName);
				views.Add(tree);
			}
			// a list that reads its rows page by page from the server
			if ((bool?)entity.Attribute("ServerMode") == true)
			{
				var server = builder.CreateView<ICfgGridView>(rowType, BfViewKind.GridView, rowType.Name + ".ServerGrid");
				server.AvailableForMainForm = true;
				server.SetNodeValue("ServerMode", true);
				server.SetNodeValue("MultipleEditDetailViewName", multiple.ViewName);
				views.Add(server);
			}
			// the lists of the entity filter by its fields, a reference field by the items it refers to
			foreach (var field in fields)
			{
				item.FilterItems().GetChild<Allalio.Bf.Configuration.Filter.ICfgFilterItem>(false, field.Item1).DisplayName = field.Item1;
				item.FilterItems().GetChild<Allalio.Bf.Configuration.Filter.ICfgFilterItem>(false, field.Item1).ValueType = Nullable.GetUnderlyingType(field.Item2) ?? field.Item2;
				// a change of the field (it changed, it changed to a value) is a clause of entity-changed subscriptions
				item.FilterItems().GetChild<Allalio.Bf.Configuration.Filter.ICfgFilterItem>(false, field.Item1).ClauseChangedMask = Allalio.Bf.Configuration.Filter.BfClauseChangedMask.PropertyChanged | Allalio.Bf.Configuration.Filter.BfClauseChangedMask.PropertyChangedTo;
				grid.FilterItems().GetChild<Allalio.Bf.Configuration.Filter.ICfgFilterItem>(false, field.Item1).DisplayName = field.Item1;
			}
			foreach (var field in entity.Elements("Field").Where(f => f.Attribute("Reference") != null))
				foreach (var filter in new[] { item.FilterItems(), grid.FilterItems() }.Select(i => i.GetChild<Allalio.Bf.Configuration.Filter.ICfgFilterItem>(false, (string)field.Attribute("Name"))))
				{
					filter.Name = (string)field.Attribute("Name");
					filter.DataSourceName = (string)field.Attribute("Reference");
					// Editor: the editor of the filter item's value in filter editors (UserLookUpEdit)
					if (field.Attribute("Editor") != null) filter.EditorName = (string)field.Attribute("Editor");
				}
			foreach (var view in views)
				ShowFields(view, entity, view.IsGridViewServerMode() ? caption + " (ServerMode)" : view.IsTreeView() ? caption + " (Tree)" : caption, item, table);
			// <Preset Name Filter Counter/>: a layout of the list beside its current one, with a filter (Counter: its count is shown)
			foreach (var preset in entity.Elements("Preset"))
			{
				var layout = grid.GetChild<ICfgGridViewLayout>(false, (string)preset.Attribute("Name"));
				layout.Filter = (string)preset.Attribute("Filter");
				layout.IsCounter = (bool?)preset.Attribute("Counter") ?? false;
			}
			// the check list below the detail view of the items a sub item refers to (a ticked one has a sub item)
			foreach (var checkList in entity.Elements("CheckList"))
			{
				var subName = (string)checkList.Attribute("Item");
				var fieldName = (string)checkList.Attribute("Field");
				var subTable = configuration.Root.GetChild<ICfgTables>(false).GetChild<ICfgTableInfo>(false, subName);
				subTable.MetaName = subTable.Name;
				subTable.GetChild<ICfgFieldInfo>(false, fieldName).ValueType = typeof(Guid);
				var subItem = info.GetChild<ICfgEntityItemInfo>(false, subName);
				subItem.Name = subName;
				subItem.TableInfo = subTable;
				subItem.SetNodeValue("ParentMetaName", name);
				var property = subItem.GetChild<ICfgEntityItemPropertyInfo>(false, fieldName);
				property.DisplayName = fieldName;
				var referred = configuration.FindEntityItemInfoByMetaName((string)checkList.Attribute("Reference"), false);
				// its rows are rows of the referred item too (a user check list lists users)
				var listRowType = EntityRowType(databaseId, subName + "CheckList", new List<Tuple<string, Type>> { Tuple.Create("Check", typeof(bool)) }, referred.GetNodeValue<Type>("RowType"));
				var list = detail.ViewBuilder().CreateView<ICfgGridView>(listRowType, BfViewKind.GridView, subName + ".CheckList");
				list.Caption = (string)checkList.Attribute("Caption");
				list.SetEntityItemInfo(referred);
				list.SetNodeValue("TableMetaName", referred.TableInfo.Name);
				list.SubEntityItemCheckListView().PropertyInfo = property;
				foreach (var viewItem in list.Items().Items())
				{
					viewItem.Hidden = viewItem.Name != "EntityItemTitle" && viewItem.Name != "Check";
					list.CurrentTableLayout().Column(viewItem.Name).VisibleIndex = viewItem.Name == "Check" ? 0 : viewItem.Name == "EntityItemTitle" ? 1 : -1;
				}
			}
		}

		/// <summary>The view shows the entity's fields, in their order; the other row properties are hidden.</summary>
		static void ShowFields(ICfgView view, XElement entity, string caption, ICfgEntityItemInfo item, ICfgTableInfo table)
		{
			view.Caption = caption;
			view.SetEntityItemInfo(item);
			view.SetNodeValue("TableMetaName", table.Name);
			foreach (var viewItem in view.Items().Items())
			{
				// <Item Name/>: an item the forms show that is no field of the records (a subscription's delivery method setting)
				var field = entity.Elements("Field").Concat(entity.Elements("Item")).FirstOrDefault(f => (string)f.Attribute("Name") == viewItem.Name);
				viewItem.Hidden = field == null || (bool?)field.Attribute("Hidden") == true;
				viewItem.AllowNull = field == null || (bool?)field.Attribute("Required") != true;
				if (view is ICfgTableView && !(view is ICfgDetailView)) ((ICfgTableView)view).CurrentTableLayout().Column(viewItem.Name).VisibleIndex = viewItem.Hidden ? -1 : field.ElementsBeforeSelf("Field").Count();
				if (field != null && field.Attribute("Editor") != null) viewItem.EditorName = (string)field.Attribute("Editor");
				if (field == null || field.Attribute("Reference") == null) continue;
				viewItem.EditorName = "ImageComboLookupEditor";
				viewItem.DataSourceName = (string)field.Attribute("Reference");
				viewItem.LookupIdFieldName = "Id";
				viewItem.LookupDisplayFieldName = "EntityItemTitle";
			}
		}

		/// <summary>&lt;Workflow&gt;&lt;State Name DisplayName/&gt;&lt;Transition Name From To DefaultReason&gt;&lt;Reason Name DisplayName/&gt;&lt;/Transition&gt;&lt;/Workflow&gt;:
		/// the states of the entity's records and the moves between them (no From: the state of a new record).</summary>
		static void LoadWorkflow(ICfgEntityInfo info, XElement element)
		{
			if (element == null) return;
			var workflow = info.Workflow();
			foreach (var state in element.Elements("State"))
			{
				var node = workflow.GetChild<Allalio.Bf.Configuration.EntityWorkflow.ICfgEntityWorkflowState>(false, (string)state.Attribute("Name"));
				node.Name = (string)state.Attribute("Name");
				node.DisplayName = (string)state.Attribute("DisplayName") ?? node.Name;
			}
			foreach (var transition in element.Elements("Transition"))
			{
				var node = workflow.GetChild<Allalio.Bf.Configuration.EntityWorkflow.ICfgEntityWorkflowTransition>(false, (string)transition.Attribute("Name"));
				node.Name = (string)transition.Attribute("Name");
				node.StateFrom = transition.Attribute("From") == null ? null : workflow.GetState((string)transition.Attribute("From"));
				node.StateTo = workflow.GetState((string)transition.Attribute("To"));
				foreach (var reason in transition.Elements("Reason"))
				{
					var reasonNode = node.GetChild<Allalio.Bf.Configuration.EntityWorkflow.ICfgEntityWorkflowReason>(false, (string)reason.Attribute("Name"));
					reasonNode.Name = (string)reason.Attribute("Name");
					reasonNode.DisplayName = (string)reason.Attribute("DisplayName") ?? reasonNode.Name;
					if (reasonNode.Name == (string)transition.Attribute("DefaultReason")) node.DefaultReason = reasonNode;
				}
			}
		}

		static readonly Dictionary<string, Type> rowTypes = new Dictionary<string, Type>();
		static ModuleBuilder rowModule;

		/// <summary>The row interface of an entity's root item (one per database, entity and fields).</summary>
		static Type EntityRowType(Guid databaseId, string name, List<Tuple<string, Type>> fields, Type rowInterface = null)
		{
			var key = databaseId + "|" + name + "|" + rowInterface + "|" + string.Join(",", fields.Select(f => f.Item1 + ":" + f.Item2.FullName));
			lock (rowTypes)
			{
				Type result;
				if (rowTypes.TryGetValue(key, out result)) return result;
				if (rowModule == null)
					rowModule = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Allalio.Bf.Entities.Dynamic"), AssemblyBuilderAccess.Run).DefineDynamicModule("Allalio.Bf.Entities.Dynamic");
				var tb = rowModule.DefineType("Allalio.Bf.Entities.D" + rowTypes.Count + ".IDBf" + name, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
				tb.AddInterfaceImplementation(typeof(IBfBaseEntityItem));
				tb.AddInterfaceImplementation(typeof(IDBfTitleSupport));
				var implementedOnce = new HashSet<Type>();
				// Interface="...": the row implements that interface too, and its fields are that interface's properties
				if (rowInterface != null && rowInterface.IsInterface) tb.AddInterfaceImplementation(rowInterface);
				foreach (var field in fields)
				{
					Type implemented;
					if (fieldInterfaces.TryGetValue(field.Item1, out implemented)) { if (implementedOnce.Add(implemented)) tb.AddInterfaceImplementation(implemented); continue; }
					if (rowInterface != null && rowInterface.GetProperty(field.Item1) != null) continue;
					var property = tb.DefineProperty(field.Item1, PropertyAttributes.None, field.Item2, null);
					const MethodAttributes attributes = MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;
					property.SetGetMethod(tb.DefineMethod("get_" + field.Item1, attributes, field.Item2, Type.EmptyTypes));
					property.SetSetMethod(tb.DefineMethod("set_" + field.Item1, attributes, null, new[] { field.Item2 }));
				}
				return rowTypes[key] = tb.CreateType();
			}
		}

		static Type FindType(string fullName)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(i => i.GetType(fullName, false)).FirstOrDefault(i => i != null)
				?? throw new InvalidOperationException("The database configuration names an unknown row type " + fullName + ".");
		}
	}

	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The description of a database, null for an unknown id.</summary>
		internal BfDatabaseFilesMetaData DatabaseMetaData(Guid databaseId)
		{
			lock (sync)
			{
				var database = FindDatabase(databaseId);
				return database == null ? null : ToMetaData(database);
			}
		}
	}
}
