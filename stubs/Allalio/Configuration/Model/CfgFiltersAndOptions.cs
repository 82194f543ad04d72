// Stand-in for the maker's framework: filter items (the fields a view / entity item / storage registry can be filtered
// by), repository items (editor settings of a field), and the user options groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views.ChartView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components.Data;
using Allalio.Components.Duration;
using Allalio.Configuration;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Configuration
{
	/// <summary>Editor settings of a field (name, value type, lookup source).</summary>
	public interface ICfgRepositoryItem : IAllalioConfigurationNode
	{
		[AllalioKey]
		string Name { get; set; }
		Type ValueType { get; set; }
		string EditorName { get; set; }
		string DataSourceName { get; set; }
		CriteriaOperator DataSourceFlter { get; set; }
		string LookupIdFieldName { get; set; }
		string LookupDisplayFieldName { get; set; }
		string LookupComboBindingItemTypeName { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Filter
{
	/// <summary>The filter items of an entity item, a storage registry or a view.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgEntityItemInfo), typeof(ICfgStorageRegistry), typeof(ICfgView))]
	public interface ICfgFilterItems : IAllalioConfigurationNode { }

	/// <summary>A field one can filter by.</summary>
	[AllalioConfigurationNode(true, typeof(ICfgFilterItems))]
	public interface ICfgFilterItem : ICfgRepositoryItem
	{
		string DisplayName { get; set; }
		BfClauseChangedMask ClauseChangedMask { get; set; }
		AllalioTimeEventDateItemFlags? TimeEventDateItemFlags { get; set; }
	}
}

namespace Allalio.Bf.Configuration.OptionsViews
{
	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgUserDurationOptions : IAllalioConfigurationNode, ICfgDurationUserOptions
	{
		AllalioDurationDisplaySummaryKind DisplaySummaryValueType { get; set; }
		string SummaryFormatString { get; set; }
	}

	/// <summary>The lengths of working time a database counts durations with.</summary>
	[AllalioConfigurationNode(false, typeof(ICfgRoot))]
	public interface ICfgDatabaseDurationSettings : IAllalioConfigurationNode, ICfgDurationSettings
	{
		double WorkingHoursPerDay { get; set; }
		double WorkingDaysPerWeek { get; set; }
		double WorkingDaysPerMonth { get; set; }
	}

	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgWorkTimeUserOptions : IAllalioConfigurationNode
	{
		TimeSpan WorkTimeBegin { get; set; }
		TimeSpan WorkTimeEnd { get; set; }
		bool ShowOnlyWorkTime { get; set; }
	}

	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgNotificationSoundOptions : IAllalioConfigurationNode
	{
		bool IsSoundEnabled { get; set; }
		string SoundFilePath { get; set; }
	}

	[AllalioConfigurationNode(false, typeof(ICfgUserOptions))]
	public interface ICfgDetailViewUserOptions : IAllalioConfigurationNode
	{
		bool ForceUseFloatDetailView { get; set; }
	}
}

namespace Allalio.Bf
{
	public static partial class CfgEntityModel
	{
		static ICfgFilterItems Filters(IAllalioConfigurationNode node) { return node.GetChild<ICfgFilterItems>(false); }

		public static ICfgFilterItems FilterItems(this ICfgEntityItemInfo item) { return Filters(item); }

		public static ICfgFilterItems FilterItems(this ICfgStorageRegistry registry) { return Filters(registry); }

		/// <summary>The filter items of the view (its own; with base: also those of its entity item).</summary>
		public static ICfgFilterItems FilterItems(this ICfgView view) { return Filters(view); }

		/// <summary>The items of the container; with base, for a view's container also those of the view's entity item or
		/// storage registry (own items first, base items of other names after them).</summary>
		public static ICfgFilterItem[] ItemsWithBase(this ICfgFilterItems items, bool withBase = false)
		{
			var result = items.ChildNodes.OfType<ICfgFilterItem>().ToList();
			var view = items.ParentNode() as ICfgView;
			if (withBase && view != null)
			{
				var baseItems = view.EntityItemInfo() != null ? view.EntityItemInfo().FilterItems() : view.StorageRegistry() != null ? view.StorageRegistry().FilterItems() : null;
				if (baseItems != null)
					result.AddRange(baseItems.ChildNodes.OfType<ICfgFilterItem>().Where(b => result.All(r => r.Name != b.Name)));
			}
			return result.ToArray();
		}

		/// <summary>The comment field of an entity item.</summary>
		public static bool IsCommentFilterItem(this ICfgFilterItem item) { return item.Name == CfgEntitiesExtensions.STR_CommentFieldName; }

		/// <summary>A field of the entity item's own table (item value "EntityTable").</summary>
		public static bool IsEntityTableFilterItem(this ICfgFilterItem item) { return item.GetNodeValue<bool>("EntityTable"); }

		public static ICfgRepositoryItem RepositoryItem(this ICfgStorageRegistryField field) { return field.GetChild<ICfgRepositoryItem>(false); }

		/// <summary>Editor settings of an entity item property (child of the property).</summary>
		public static ICfgRepositoryItem RepositoryItem(this ICfgEntityItemPropertyInfo property) { return property.GetChild<ICfgRepositoryItem>(false); }

		/// <summary>Editor settings of a table field (child of the field).</summary>
		public static ICfgRepositoryItem RepositoryItem(this Allalio.Bf.Configuration.Source.Queries.ICfgFieldInfo field) { return field.GetChild<ICfgRepositoryItem>(false); }

		/// <summary>The first entity item whose rows are of TRow, else null.</summary>
		public static ICfgEntityItemInfo FindEntityItemInfo<TRow>(this IAllalioConfiguration configuration)
		{
			return configuration.EntityItemInfos().FirstOrDefault(i => i.Is<TRow>());
		}

		public static ICfgEntityItemInfo GetEntityItemInfo<TRow>(this IAllalioConfiguration configuration)
		{
			var item = configuration.FindEntityItemInfo<TRow>();
			if (item == null) throw new KeyNotFoundException("No entity item of " + typeof(TRow).Name + " in the configuration.");
			return item;
		}

		public static ICfgEntityInfo GetEntityInfo<TRow>(this IAllalioConfiguration configuration)
		{
			return configuration.GetEntityItemInfo<TRow>().EntityInfo();
		}

		/// <summary>True when the entity item's rows (item value "RowType") are of TRow.</summary>
		public static bool Is<TRow>(this ICfgEntityItemInfo item)
		{
			var rowType = item == null ? null : item.GetNodeValue<Type>("RowType");
			return rowType != null && typeof(TRow).IsAssignableFrom(rowType);
		}

		/// <summary>True when the entity's root item's rows are of TRow.</summary>
		public static bool Is<TRow>(this ICfgEntityInfo entity) { return entity.RootEntityItemInfo().Is<TRow>(); }

		/// <summary>The view opened for an entity item from elsewhere: its first main-form view, else its first view.</summary>
		public static ICfgView FindDefaultMainViewForEntityItem(this IAllalioConfiguration configuration, ICfgEntityItemInfo item)
		{
			var views = configuration.Views().Where(v => v.EntityItemInfo() == item).ToList();
			return views.FirstOrDefault(v => v.AvailableForMainForm) ?? views.FirstOrDefault();
		}

		/// <summary>A duration value of the configuration.</summary>
		public static AllalioDuration CreateDuration(this IAllalioConfiguration configuration, double value, AllalioDurationValueKind kind, bool positive)
		{
			return new AllalioDuration(positive ? Math.Abs(value) : value, kind);
		}

		/// <summary>Display name of an enumeration value: the item with that value, else the names of the flag items set.</summary>
		public static string GetEnumDisplayName(this ICfgEnum cfgEnum, long value)
		{
			var items = cfgEnum.Values().ToList();
			var exact = items.FirstOrDefault(i => i.IntValue == value);
			if (exact != null) return exact.DisplayName ?? exact.Name;
			var flags = items.Where(i => i.IntValue != 0 && (value & i.IntValue) == i.IntValue).Select(i => i.DisplayName ?? i.Name).ToArray();
			return flags.Length == 0 ? null : string.Join(", ", flags);
		}

		public static ICfgUserDurationOptions DurationUserOptions(this ICfgUserOptions options) { return options.GetChild<ICfgUserDurationOptions>(false); }

		/// <summary>The database's duration settings (length of a working day, week, month).</summary>
		public static ICfgDatabaseDurationSettings DurationSettings(this IAllalioConfiguration configuration)
		{
			return configuration.Root.GetChild<ICfgDatabaseDurationSettings>(false);
		}

		/// <summary>A duration amount (a number of minutes) expressed in the unit the user's options show totals in
		/// (hours, working days, working weeks or months); Calendar mode counts 24 hours a day, 7 days a week.</summary>
		public static AllalioDuration CreateDurationValueByUserOptions(this IAllalioConfiguration configuration, ICfgDurationUserOptions userOptions,
			ICfgDurationSettings settings, object value, AllalioDurationEditorMode durationMode)
		{
			double minutes = value == null || value is DBNull ? 0 : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
			double hours = minutes / 60;
			var s = settings as ICfgDatabaseDurationSettings;
			bool calendar = durationMode == AllalioDurationEditorMode.Calendar;
			double hoursPerDay = calendar ? 24 : (s != null && s.WorkingHoursPerDay > 0 ? s.WorkingHoursPerDay : 8);
			double daysPerWeek = calendar ? 7 : (s != null && s.WorkingDaysPerWeek > 0 ? s.WorkingDaysPerWeek : 5);
			double daysPerMonth = calendar ? 30 : (s != null && s.WorkingDaysPerMonth > 0 ? s.WorkingDaysPerMonth : 21);
			var options = userOptions as ICfgUserDurationOptions;
			switch (options == null ? AllalioDurationDisplaySummaryKind.PureHours : options.DisplaySummaryValueType)
			{
				case AllalioDurationDisplaySummaryKind.PureWorkingDays: return new AllalioDuration(hours / hoursPerDay, AllalioDurationValueKind.Day);
				case AllalioDurationDisplaySummaryKind.PureWorkingWeeks: return new AllalioDuration(hours / hoursPerDay / daysPerWeek, AllalioDurationValueKind.Week);
				case AllalioDurationDisplaySummaryKind.PureMonthHours: return new AllalioDuration(hours / hoursPerDay / daysPerMonth, AllalioDurationValueKind.Month);
				default: return new AllalioDuration(hours, AllalioDurationValueKind.Hour);
			}
		}

		/// <summary>The text of a duration: the amount and the unit (a short unit key such as "h" when shortFormat).</summary>
		public static string FormatDuration(this IAllalioConfiguration configuration, AllalioDuration duration, bool shortFormat)
		{
			string unit;
			switch (duration.Kind)
			{
				case AllalioDurationValueKind.Minute: unit = shortFormat ? "min" : "STR_Minutes"; break;
				case AllalioDurationValueKind.Hour: unit = shortFormat ? "h" : "STR_Hours"; break;
				case AllalioDurationValueKind.Day: unit = shortFormat ? "d" : "STR_Days"; break;
				case AllalioDurationValueKind.Week: unit = shortFormat ? "w" : "STR_Weeks"; break;
				default: unit = shortFormat ? "mo" : "STR_Months"; break;
			}
			return duration.Value.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + " " + configuration.GetStringValue(unit);
		}
		public static ICfgWorkTimeUserOptions WorkTimeUserOptions(this ICfgUserOptions options)
		{
			// a user who never set the working time has the usual working day (a range the options' check accepts)
			var node = options.GetChild<ICfgWorkTimeUserOptions>(false);
			if (node.WorkTimeBegin == node.WorkTimeEnd) { node.WorkTimeBegin = TimeSpan.FromHours(9); node.WorkTimeEnd = TimeSpan.FromHours(18); }
			return node;
		}
		public static ICfgNotificationSoundOptions NotificationSoundOptions(this ICfgUserOptions options) { return options.GetChild<ICfgNotificationSoundOptions>(false); }
		public static ICfgDetailViewUserOptions DetailViewUserOptions(this ICfgUserOptions options) { return options.GetChild<ICfgDetailViewUserOptions>(false); }
	}
}
