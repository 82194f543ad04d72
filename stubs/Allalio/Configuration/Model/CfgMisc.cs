// Stand-in for the maker's framework: smaller configuration types — workflow nodes, related sub views, analytics items,
// job data sent with server jobs, validation results, the admin module, and the enum value of the permissions model.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components.Data;
using Allalio.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Configuration.Controllers
{
	/// <summary>Marks a member that holds the id of the system database.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class BfDatabaseIdSystemAttribute : Attribute { }
}

namespace Allalio.Bf.Configuration.DuplicateEntity
{
	/// <summary>The duplicate options last used for an entity (child of the options view, key EntityMetaName).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgView))]
	public interface ICfgDuplicateOptionsViewData : IAllalioConfigurationNode
	{
		[AllalioKey]
		string EntityMetaName { get; set; }
		bool DuplicateSubItems { get; set; }
		string[] SelectedFields { get; set; }
		AllalioLookupValue Folder { get; set; }
		AllalioEntityLookupValue LinkTo { get; set; }
	}

	/// <summary>What the "DuplicateEntities" job is given (its record keeps it with the new ids as protocol buffers).</summary>
	[Serializable, ProtoBuf.ProtoContract(SkipConstructor = true)]
	public class BfDuplicateEntitiesJobData
	{
		public BfDuplicateEntitiesJobData(string[] duplicatedFields, string entityMetaName, Guid[] sourceIds, bool duplicateSubItems,
			Guid targetParentId, Guid folderId, AllalioEntityLookupValue linkTo, Guid templateId, string comment)
		{
			DuplicatedFields = duplicatedFields;
			EntityMetaName = entityMetaName;
			SourceIds = sourceIds;
			DuplicateSubItems = duplicateSubItems;
			TargetParentId = targetParentId;
			FolderId = folderId;
			LinkTo = linkTo;
			TemplateId = templateId;
			Comment = comment;
			NewIds = new List<Guid>();
		}
		[ProtoBuf.ProtoMember(1)]
		public string[] DuplicatedFields { get; private set; }
		[ProtoBuf.ProtoMember(2)]
		public string EntityMetaName { get; private set; }
		[ProtoBuf.ProtoMember(3)]
		public Guid[] SourceIds { get; private set; }
		[ProtoBuf.ProtoMember(4)]
		public bool DuplicateSubItems { get; private set; }
		[ProtoBuf.ProtoMember(5)]
		public Guid TargetParentId { get; private set; }
		[ProtoBuf.ProtoMember(6)]
		public Guid FolderId { get; private set; }
		public AllalioEntityLookupValue LinkTo { get; private set; }
		[ProtoBuf.ProtoMember(7)]
		public Guid TemplateId { get; private set; }
		[ProtoBuf.ProtoMember(8)]
		public string Comment { get; private set; }
		/// <summary>Ids of the entities the job created (filled by the job).</summary>
		[ProtoBuf.ProtoMember(9)]
		public List<Guid> NewIds { get; private set; }
	}

	/// <summary>Names of the job records table and its fields.</summary>
	public static class BfJobRecordTableViewRelations
	{
		public const string TableName = "JobRecord";
		public const string State = "State";
	}
}

namespace Allalio.Bf.Configuration.DatabaseDataRefresh
{
	/// <summary>What the database refresh job is given.</summary>
	[Serializable]
	public class BfdDatabaseRefreshJobData
	{
		public BfdDatabaseRefreshJobData(string[] entityMetaNames, bool updateCalculatedProperties, bool updateOlapData, bool updateFullTextSearchIndex)
		{
			EntityMetaNames = entityMetaNames;
			UpdateCalculatedProperties = updateCalculatedProperties;
			UpdateOlapData = updateOlapData;
			UpdateFullTextSearchIndex = updateFullTextSearchIndex;
		}
		public string[] EntityMetaNames { get; private set; }
		public bool UpdateCalculatedProperties { get; private set; }
		public bool UpdateOlapData { get; private set; }
		public bool UpdateFullTextSearchIndex { get; private set; }
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	[Serializable]
	public class BfPutToArchEntitiesJobData
	{
		public BfPutToArchEntitiesJobData(string entityMetaName, Guid[] entityIds)
		{
			EntityMetaName = entityMetaName;
			EntityIds = entityIds;
		}
		public string EntityMetaName { get; private set; }
		public Guid[] EntityIds { get; private set; }
	}

	[Serializable]
	public class BfExtractFromArchEntitiesJobData
	{
		public BfExtractFromArchEntitiesJobData(string entityMetaName, Guid[] entityIds, bool withSubItems)
		{
			EntityMetaName = entityMetaName;
			EntityIds = entityIds;
			WithSubItems = withSubItems;
		}
		public string EntityMetaName { get; private set; }
		public Guid[] EntityIds { get; private set; }
		public bool WithSubItems { get; private set; }
	}

	/// <summary>The answer to a query over an entity reference: the result over the referenced table.</summary>
	[Serializable]
	public class BfEntityReferenceResult
	{
		public BfEntityReferenceResult(object referenceTableResult) { ReferenceTableResult = referenceTableResult; }
		public object ReferenceTableResult { get; private set; }
	}

	/// <summary>A link of an entity shown in a link list: to another entity (meta name, id, code, title) or to a web address.</summary>
	[Serializable]
	public class BfdEntityLinkItem
	{
		public BfdEntityLinkItem(string entityMetaName, Guid entityId, string code, string title, BfdEntityLinkSourceKind sourceKind)
		{
			EntityMetaName = entityMetaName;
			EntityId = entityId;
			Code = code;
			Title = title;
			SourceKind = sourceKind;
		}

		public BfdEntityLinkItem(string hyperLink, string title)
		{
			HyperLink = hyperLink;
			Title = title;
		}

		public string EntityMetaName { get; private set; }
		public Guid EntityId { get; private set; }
		public string Code { get; private set; }
		public string Title { get; private set; }
		public string HyperLink { get; private set; }
		public BfdEntityLinkSourceKind SourceKind { get; private set; }
		public bool IsHyperLink { get { return !string.IsNullOrEmpty(HyperLink); } }
		public bool IsEmpty { get { return !IsHyperLink && EntityId == Guid.Empty; } }
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration.Extensions
{
	/// <summary>The fields whose changes are kept in an entity's history (child of the entity).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityInfo))]
	public interface ICfgEntityLoggingFields : IAllalioConfigurationNode { }

	/// <summary>A field whose changes are kept in an entity's history.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntityLoggingFields))]
	public interface ICfgEntityLoggingField : IAllalioConfigurationNode
	{
		[AllalioKey]
		string FieldName { get; set; }
		string Title { get; set; }
	}
}

namespace Allalio.Bf.Configuration.EntityRelatedSubViews
{
	/// <summary>The entity item side of a view (child of the view): the sub views of related entities.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgView))]
	public interface ICfgEntityItemViewInfo : IAllalioConfigurationNode { }

	/// <summary>A sub view listing the entities related to the owner view's entity (child of ICfgEntityItemViewInfo).</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntityItemViewInfo))]
	public interface ICfgEntityRelatedSubView : IAllalioConfigurationNode
	{
		[AllalioKey]
		Guid Key { get; set; }
		ICfgView RelatedView { get; set; }
		BfdEntityRelatedSubViewKind Kind { get; set; }
		ICfgEntityItemPropertyInfo PropertyInfo { get; set; }
		ICfgStorageRegistryField StorageRegistryField { get; set; }
	}
}

namespace Allalio.Bf.Configuration.EntityWorkflow
{
	/// <summary>A node of an entity's workflow (state or reason).</summary>
	public interface ICfgBaseEntityWorkflowNode : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		string DisplayName { get; set; }
	}

	/// <summary>The workflow of an entity (child of the entity): states and transitions between them.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityInfo))]
	public interface ICfgEntityWorkflow : IAllalioConfigurationNode { }

	[AllalioConfigurationNode(true, typeof(ICfgEntityWorkflow))]
	public interface ICfgEntityWorkflowState : ICfgBaseEntityWorkflowNode
	{
		/// <summary>A state only the system sets.</summary>
		bool System { get; set; }
	}

	/// <summary>A move from one state to another, with the reasons one may give for it.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgEntityWorkflow))]
	public interface ICfgEntityWorkflowTransition : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		ICfgEntityWorkflowState StateFrom { get; set; }
		ICfgEntityWorkflowState StateTo { get; set; }
		bool System { get; set; }
		/// <summary>The reason proposed first (one of the transition's reasons), else null.</summary>
		ICfgEntityWorkflowReason DefaultReason { get; set; }
	}

	[AllalioConfigurationNode(true, typeof(ICfgEntityWorkflowTransition))]
	public interface ICfgEntityWorkflowReason : ICfgBaseEntityWorkflowNode { }

	/// <summary>Workflow changes of one entity: reasons added by users per transition (by transition name).</summary>
	[Serializable]
	public class BfWorkflowCustomization
	{
		readonly Dictionary<string, List<string>> customReasons = new Dictionary<string, List<string>>();

		public void AddCustomReason(string transitionName, string reason)
		{
			List<string> list;
			if (!customReasons.TryGetValue(transitionName, out list)) customReasons[transitionName] = list = new List<string>();
			if (!list.Contains(reason)) list.Add(reason);
		}

		public IEnumerable<string> GetCustomReasons(string transitionName)
		{
			List<string> list;
			return customReasons.TryGetValue(transitionName ?? "", out list) ? list.ToArray() : new string[0];
		}
	}
}

namespace Allalio.Bf
{
	using Allalio.Bf.Configuration.EntityWorkflow;

	public static partial class CfgEntityModel
	{
		public static ICfgEntityWorkflow Workflow(this ICfgEntityInfo entity) { return entity.GetChild<ICfgEntityWorkflow>(false); }

		public static bool IsWorkflowDefined(this ICfgEntityInfo entity)
		{
			var workflow = entity.GetChild<ICfgEntityWorkflow>(true);
			return workflow != null && workflow.States().Any();
		}

		public static IEnumerable<ICfgEntityWorkflowState> States(this ICfgEntityWorkflow workflow) { return workflow.ChildNodes.OfType<ICfgEntityWorkflowState>(); }

		public static IEnumerable<ICfgEntityWorkflowTransition> Transitions(this ICfgEntityWorkflow workflow) { return workflow.ChildNodes.OfType<ICfgEntityWorkflowTransition>(); }

		public static IEnumerable<ICfgEntityWorkflowReason> Reasons(this ICfgEntityWorkflowTransition transition) { return transition.ChildNodes.OfType<ICfgEntityWorkflowReason>(); }

		public static ICfgEntityWorkflowState FindState(this ICfgEntityWorkflow workflow, object name, bool throwIfMissing)
		{
			var text = name == null ? null : name.ToString();
			var state = workflow.States().FirstOrDefault(i => i.Name == text);
			if (state == null && throwIfMissing) throw new KeyNotFoundException("Workflow state " + text + " is not defined.");
			return state;
		}

		public static ICfgEntityWorkflowState GetState(this ICfgEntityWorkflow workflow, string name) { return workflow.FindState(name, true); }

		public static ICfgEntityWorkflowTransition FindTransition(this ICfgEntityWorkflow workflow, ICfgEntityWorkflowState from, ICfgEntityWorkflowState to)
		{
			return workflow.Transitions().FirstOrDefault(i => i.StateFrom == from && i.StateTo == to);
		}

		/// <summary>The states reachable from the given states (all of them when allowAll... for one state: its targets and
		/// itself; for several: the targets common to all of them).</summary>
		public static IEnumerable<ICfgEntityWorkflowState> NextStates(this ICfgEntityInfo entity, bool includeCurrent, ICfgEntityWorkflowState[] states)
		{
			var workflow = entity.Workflow();
			if (states == null || states.Length == 0) return workflow.States().ToList();
			IEnumerable<ICfgEntityWorkflowState> result = null;
			foreach (var state in states)
			{
				var next = workflow.Transitions().Where(t => t.StateFrom == state && !t.System).Select(t => t.StateTo).ToList();
				if (includeCurrent) next.Insert(0, state);
				result = result == null ? next : result.Intersect(next).ToList();
			}
			return result;
		}
	}
}

namespace Allalio.Bf.Configuration.LoggerView
{
	/// <summary>A view shown in the right part of the admin view.</summary>
	public class BfRightViewInfo
	{
		public BfRightViewInfo(ICfgView view) { View = view; }
		public ICfgView View { get; private set; }
	}
}

namespace Allalio.Bf.Configuration.Permissions2
{
	public class BfcPermissionsChangedEventArgs : EventArgs
	{
		public BfcPermissionsChangedEventArgs(bool activate) { Activate = activate; }
		/// <summary>True when the changed permissions take effect now.</summary>
		public bool Activate { get; private set; }
	}
}

namespace Allalio.Bf.Configuration.RibbonBar
{
	/// <summary>A view the user placed among the favourites.</summary>
	[Serializable]
	public class BfFavoriteViewItem
	{
		public BfFavoriteViewItem(string viewName, bool largeIcon)
		{
			ViewName = viewName;
			LargeIcon = largeIcon;
		}
		public string ViewName { get; private set; }
		public bool LargeIcon { get; private set; }
	}
}

namespace Allalio.Bf.Configuration.Views.AdminView
{
	/// <summary>The kernel module of the administration view. The admin view's owner adds its bindings by implementing
	/// the partial method LoadAdminBindings in another part of this class.</summary>
	public partial class AdminModule : StandardModule
	{
		public override void Load()
		{
			LoadAdminBindings();
		}

		partial void LoadAdminBindings();
	}
}

namespace Allalio.Bf.Configuration.Views.ChartView
{
	/// <summary>An item (dimension or measure) of an analytics chart layout.</summary>
	public interface ICfgChartViewAnalyticsItem : IAllalioConfigurationNode
	{
		Allalio.Bf.Configuration.Views.PivotGridView.ICfgPivotGridViewItem Item { get; set; }
		int Index { get; set; }
	}

	/// <summary>Top-N settings of a measure of an analytics chart (child of the item): only the Count points with the
	/// highest values are drawn, the others summed up in one "Others" point when ShowOthers.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgChartViewAnalyticsItem))]
	public interface ICfgChartViewTopNOptions : IAllalioConfigurationNode
	{
		bool Enabled { get; set; }
		int Count { get; set; }
		bool ShowOthers { get; set; }
		string OthersArgument { get; set; }
	}

	public static class CfgChartViewAnalyticsExtensions
	{
		/// <summary>The top-N settings of the item (created when missing: disabled).</summary>
		public static ICfgChartViewTopNOptions TopNOptions(this ICfgChartViewAnalyticsItem item) { return item.GetChild<ICfgChartViewTopNOptions>(false); }

		/// <summary>Applies the top-N settings to the series' own points (history series, which run over time, keep all
		/// their points).</summary>
		public static void SetupTopN(this DevExpress.XtraCharts.Series series, ICfgChartViewTopNOptions options, bool hystoryMode)
		{
			if (series == null || options == null || !options.Enabled || hystoryMode || options.Count <= 0 || series.Points.Count <= options.Count) return;
			var ordered = series.Points.OrderByDescending(p => p.Values.Length == 0 ? 0 : p.Values[0]).ToList();
			var others = ordered.Skip(options.Count).ToList();
			foreach (var point in others) series.Points.Remove(point);
			if (options.ShowOthers)
				series.Points.Add(new DevExpress.XtraCharts.SeriesPoint(options.OthersArgument ?? "Others", others.Sum(p => p.Values.Length == 0 ? 0 : p.Values[0])));
		}
	}
}

namespace Allalio.Bf.Configuration.Views.PivotGridView
{
	/// <summary>A field of a pivot grid / analytics view.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgViewItems))]
	public interface ICfgPivotGridViewItem : ICfgTableViewItem
	{
		string ParentItemName { get; set; }
		string DisplayName { get; set; }
		ICfgStorageRegistryField SourceRegistryField { get; set; }
		/// <summary>Display format of the values (a .NET format string).</summary>
		string FieldFormat { get; set; }
		/// <summary>For duration measures: how the duration is counted; None for other fields.</summary>
		Allalio.Components.Duration.AllalioDurationEditorMode DurationMode { get; set; }
	}

	/// <summary>How analytics data is read: as history or not, and at which date scale.</summary>
	[Serializable]
	public struct BfdAnalyticsDataSettings
	{
		readonly bool isSet;
		readonly bool hystoryMode;
		readonly BfdAnalyticsScaleKind scaleKind;

		public BfdAnalyticsDataSettings(bool hystoryMode, BfdAnalyticsScaleKind scaleKind)
		{
			isSet = true;
			this.hystoryMode = hystoryMode;
			this.scaleKind = scaleKind;
		}

		public static BfdAnalyticsDataSettings Default { get { return new BfdAnalyticsDataSettings(false, BfdAnalyticsScaleKind.Day); } }

		/// <summary>True for the empty value (no settings given).</summary>
		public bool IsNull { get { return !isSet; } }
		public bool HystoryMode { get { return hystoryMode; } }
		public BfdAnalyticsScaleKind ScaleKind { get { return scaleKind; } }
	}

	public enum BfdAnalyticsScaleKind
	{
		Day,
		Week,
		Month,
		Quarter,
		Year,
	}
}

namespace Allalio.Configuration.Locale
{
	/// <summary>The kinds of events subscriptions react to (children: ICfgSubscriptionEventKind).</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgSubscriptionEventKinds : IAllalioConfigurationNode { }

	/// <summary>A kind of event subscriptions react to.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgSubscriptionEventKinds))]
	public interface ICfgSubscriptionEventKind : IAllalioConfigurationNode, Vqs.Configuration.Images.ICfgImageHolder
	{
		[AllalioKey]
		string Name { get; set; }
		string DisplayName { get; set; }
		/// <summary>Users may create subscriptions of this kind.</summary>
		bool AllowCreate { get; set; }
		/// <summary>The detail view of subscriptions of this kind.</summary>
		string DetailViewName { get; set; }
	}
}

namespace Allalio.Configuration.Validation
{
	/// <summary>An exception that carries validation results.</summary>
	public interface IAllalioException { }

	/// <summary>One finding of a validation.</summary>
	[Serializable]
	public class AllalioValidationResultItem
	{
		public AllalioValidationResultItem(AllalioValidationResultKind kind, string message, string path)
		{
			Kind = kind;
			Message = message;
			Path = path;
		}
		public AllalioValidationResultKind Kind { get; private set; }
		public string Message { get; private set; }
		/// <summary>Path of the node the finding is about.</summary>
		public string Path { get; private set; }
	}

	/// <summary>The findings of a validation.</summary>
	[Serializable]
	public class AllalioValidationResult
	{
		readonly List<AllalioValidationResultItem> items = new List<AllalioValidationResultItem>();

		public IList<AllalioValidationResultItem> Items { get { return items; } }

		public void Add(AllalioValidationResultKind kind, string message, string path) { items.Add(new AllalioValidationResultItem(kind, message, path)); }

		public bool HasError { get { return items.Any(i => i.Kind == AllalioValidationResultKind.Error); } }

		public bool HasWarning { get { return items.Any(i => i.Kind == AllalioValidationResultKind.Warning); } }
	}
}

namespace Vqs.Configuration
{
	/// <summary>The configuration the permissions model reads.</summary>
	public interface IVqsConfiguration { }

	/// <summary>An object that knows its configuration (implemented by the programs' permission data objects).</summary>
	public interface IVqsConfigurationHolder
	{
		IVqsConfiguration Configuration { get; set; }
	}

	/// <summary>An enumeration value of the permissions model (the value itself, any enum type).</summary>
	[Serializable]
	public struct VqsEnumValue : IEquatable<VqsEnumValue>
	{
		readonly Enum value;

		public VqsEnumValue(Enum value) { this.value = value; }

		public bool IsNull { get { return value == null; } }

		public Enum Value { get { return value; } }

		/// <summary>The value as the enum T (default(T) when empty).</summary>
		public T ToValue<T>() where T : struct
		{
			return value == null ? default(T) : (T)Enum.ToObject(typeof(T), Convert.ToInt64(value));
		}

		public bool Equals(VqsEnumValue other) { return Equals(value, other.value); }
		public override bool Equals(object obj) { return obj is VqsEnumValue && Equals((VqsEnumValue)obj); }
		public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
		public override string ToString() { return value == null ? string.Empty : value.ToString(); }

		public static implicit operator VqsEnumValue(Allalio.Components.Data.AllalioEnumValue value) { return new VqsEnumValue(value.Value); }
	}
}

namespace Allalio.Bf
{
	using Allalio.Configuration.Locale;
	using Allalio.Bf.Configuration.Views.PivotGridView;

	public static partial class CfgEntityModel
	{
		public static ICfgSubscriptionEventKinds SubscriptionEventKinds(this IAllalioConfiguration configuration)
		{
			return configuration.Root.GetChild<ICfgSubscriptionEventKinds>(false);
		}

		public static IEnumerable<ICfgSubscriptionEventKind> Items(this ICfgSubscriptionEventKinds kinds) { return kinds.ChildNodes.OfType<ICfgSubscriptionEventKind>(); }

		/// <summary>A field holding a measure (a number summed up) of its storage registry.</summary>
		public static bool IsMeasure(this ICfgPivotGridViewItem item)
		{
			return item.SourceRegistryField != null && item.SourceRegistryField.Kind == BfStorageRegistryFieldKind.Measure;
		}

		public static bool IsDimension(this ICfgPivotGridViewItem item) { return !item.IsMeasure(); }

		/// <summary>The display format of the field's values.</summary>
		public static DevExpress.Utils.FormatInfo GetFormatInfo(this ICfgPivotGridViewItem item)
		{
			var info = new DevExpress.Utils.FormatInfo();
			if (!string.IsNullOrEmpty(item.FieldFormat)) { info.FormatType = DevExpress.Utils.FormatType.Custom; info.FormatString = item.FieldFormat; }
			return info;
		}

		public static Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityItemViewInfo EntityItemViewInfo(this ICfgView view)
		{
			return view.GetChild<Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityItemViewInfo>(false);
		}

		public static IEnumerable<Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityRelatedSubView> RelatedSubViews(this Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityItemViewInfo info)
		{
			return info.ChildNodes.OfType<Allalio.Bf.Configuration.EntityRelatedSubViews.ICfgEntityRelatedSubView>();
		}

		public static bool IsTableView(this ICfgView view) { return view is Allalio.Bf.Configuration.ICfgTableView; }

		public static bool IsEntityItemView(this ICfgView view) { return view.IsEntityItemDefined(); }

		/// <summary>The table a view of plain records (not entities) shows (view value "RecordTableName"), else null.</summary>
		public static Allalio.TableManager.Configuration.ICfgTableInfo GetRecordInfo(this ICfgView view)
		{
			var name = view.GetNodeValue<string>("RecordTableName");
			return name == null ? null : view.Configuration.FindTableInfoByName(name, false);
		}

		public static bool IsRecordView(this ICfgView view) { return view.GetRecordInfo() != null; }

		/// <summary>The additional views of the view that are navigators (view value "IsNavigator").</summary>
		public static IEnumerable<ICfgView> NavigatorViews(this ICfgView view)
		{
			return view.AdditionalViewInfos(true).Select(i => i.AdditionalView).Where(v => v != null && v.GetNodeValue<bool>("IsNavigator")).ToList();
		}

		/// <summary>The text of a value of the field; the fallback formats what is empty.</summary>
		public static string FormatPivotField(this ICfgPivotGridViewItem item, object value, Func<ICfgPivotGridViewItem, object, string> fallback)
		{
			if (value == null || value is DBNull) return fallback == null ? string.Empty : fallback(item, value);
			return Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>The date field analytics are grouped by: the first date field of the registry.</summary>
		public static ICfgStorageRegistryField GetBaseDateField(this ICfgStorageRegistry registry, BfdAnalyticsDataSettings settings)
		{
			return registry.Fields().FirstOrDefault(i => i.Kind == BfStorageRegistryFieldKind.Date);
		}

		/// <summary>Name of the registry table's column holding the date field cut to the scale ("Name.Scale").</summary>
		public static string GetFieldDateByScale(this ICfgStorageRegistryField field, BfdAnalyticsScaleKind scale)
		{
			return field == null ? null : field.Name + "." + scale;
		}
	}
}
