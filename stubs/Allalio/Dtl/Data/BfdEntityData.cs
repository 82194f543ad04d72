// Stand-in for the maker's framework: entity history, search results, subscriptions and other data the server sends to the client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Controls.HightlightEdit;
using Allalio.Components.Data;
using Allalio.Components.Duration;
using Allalio.Configuration;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Dtl
{
	public enum BfdHystoryActionKind
	{
		Create,
		Edit,
		Delete,
		Archive,
		Restore
	}

	/// <summary>One save of an entity: who, when, what kind of change, with which comment.</summary>
	[Serializable]
	public class BfdHystorySession
	{
		public BfdHystorySession()
		{
			Items = new List<BfdHystorySessionItem>();
		}

		public Guid UserId { get; set; }
		public string UserName { get; set; }
		public DateTime SessionTimeStamp { get; set; }
		public BfdHystoryActionKind ActionKind { get; set; }
		public string Comment { get; set; }
		public List<BfdHystorySessionItem> Items { get; private set; }
	}

	/// <summary>One changed field in a history session.</summary>
	[Serializable]
	public class BfdHystorySessionItem
	{
		public BfdHystorySession Session { get; set; }
		public string FieldName { get; set; }
		public string Text { get; set; }
	}

	/// <summary>The change history of an entity, exchanged as bytes.</summary>
	[Serializable]
	public class BfdEntityHystoryData
	{
		public BfdEntityHystoryData()
		{
			Sessions = new List<BfdHystorySession>();
		}

		public List<BfdHystorySession> Sessions { get; private set; }

		public byte[] ToByteArray()
		{
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, this);
				return stream.ToArray();
			}
		}

		/// <summary>Reads history bytes; null or empty bytes give an empty history.</summary>
		public static BfdEntityHystoryData FromByteArray(byte[] data)
		{
			if (data == null || data.Length == 0) return new BfdEntityHystoryData();
			using (var stream = new MemoryStream(data))
				return (BfdEntityHystoryData)new BinaryFormatter().Deserialize(stream);
		}
	}
}

namespace Allalio.Bf.Dtl.Commands
{
	/// <summary>A row of a search result view, with the highlighted content.</summary>
	public interface IBfdBaseViewSearchResultRow
	{
		AllalioStringChunk[] ViewContent { get; }
	}

	/// <summary>One found entity of a full-text search.</summary>
	[Serializable]
	public class BfdViewSearchResultRow : IBfdBaseViewSearchResultRow, Allalio.Bf.Dtl.FullTextSearch.Commands.IBfdSearchResultRow
	{
		public Guid Id { get; set; }
		public Guid EntityId { get; set; }
		public string Code { get; set; }
		public string Title { get; set; }
		public string EntityName { get; set; }
		public AllalioStringChunk[] ViewContent { get; set; }
	}

	/// <summary>A page of full-text search results.</summary>
	[Serializable]
	public class BfdFullTextSearchResult
	{
		public BfdFullTextSearchResult(object[] data, int loadedResultsCount, string errorMessage)
		{
			Data = data ?? new object[0];
			LoadedResultsCount = loadedResultsCount;
			ErrorMessage = errorMessage;
		}

		public object[] Data { get; private set; }
		public int LoadedResultsCount { get; private set; }
		public string ErrorMessage { get; private set; }
	}

	/// <summary>Query of the subscription records (see IBfcConnection.ExecuteSelectQuery).</summary>
	[Serializable]
	public class BfdSubscriptionQueryInfo : Allalio.Bf.Dtl.Data.BfdQueryInfo
	{
		/// <summary>The stored subscription data.</summary>
		public override string[] Columns { get { return new[] { "Data" }; } }
	}

	/// <summary>Job data of the time-event subscription updater for one subscription.</summary>
	[Serializable]
	public class BfdTimeEventSubscriptionUpdaterJobData
	{
		public BfdTimeEventSubscriptionUpdaterJobData(Guid subscriptionId) { SubscriptionId = subscriptionId; }
		public Guid SubscriptionId { get; private set; }
	}

}

namespace Allalio.Bf.Dtl.Data
{
	/// <summary>How a subscription message is delivered (pop-up, e-mail) and its text.</summary>
	[Serializable]
	public class BfdDeliveryMethodItem
	{
		public BfDeliveryMethodKind Kind { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public bool DeliveryMethodActive { get; set; }
		public BfDeliveryMethodTextFormat TextFormat { get; set; }
	}

	/// <summary>Which copy of an entity item a view shows.</summary>
	public enum BfdEntityItemState
	{
		Original,
		Editable,
		Append,
		InHistory
	}

	/// <summary>Data of a subscription (what the server watches for).</summary>
	public interface IBfdSubscriptionData
	{
		string Kind { get; }
		string ToString(IAllalioConfiguration configuration);
	}

	/// <summary>Subscription to changes of the entities of one kind that match a filter.</summary>
	[Serializable]
	public struct BfdSubsciptionEntityChangedData : IBfdSubscriptionData
	{
		public BfdSubsciptionEntityChangedData(AllalioLookupValue entityInfo, CriteriaOperator filter) : this()
		{
			EntityInfo = entityInfo;
			Filter = filter;
		}

		public AllalioLookupValue EntityInfo { get; private set; }
		public CriteriaOperator Filter { get; private set; }
		public string Kind { get { return "EntityChanged"; } }

		public string GetFilterText(IAllalioConfiguration configuration)
		{
			return CriteriaOperator.ToString(Filter);
		}

		public string ToString(IAllalioConfiguration configuration)
		{
			var filter = GetFilterText(configuration);
			return string.IsNullOrEmpty(filter) ? Convert.ToString(EntityInfo) : Convert.ToString(EntityInfo) + ": " + filter;
		}
	}

	/// <summary>Subscription to a date of the entities that match a filter, with an offset.</summary>
	[Serializable]
	public struct BfdSubsciptionEntityTimeEventData : IBfdSubscriptionData
	{
		public BfdSubsciptionEntityTimeEventData(AllalioLookupValue entityInfo, CriteriaOperator filter, CriteriaOperator resetFilter,
			BfTimeEventOffsetKind offsetKind, AllalioDuration offset, string dateItemName, DateTimeOffset versionTime, bool resetAllow) : this()
		{
			EntityInfo = entityInfo;
			Filter = filter;
			ResetFilter = resetFilter;
			OffsetKind = offsetKind;
			Offset = offset;
			DateItemName = dateItemName;
			VersionTime = versionTime;
			ResetAllow = resetAllow;
		}

		public AllalioLookupValue EntityInfo { get; private set; }
		public CriteriaOperator Filter { get; private set; }
		public CriteriaOperator ResetFilter { get; private set; }
		public BfTimeEventOffsetKind OffsetKind { get; private set; }
		public AllalioDuration Offset { get; private set; }
		public string DateItemName { get; private set; }
		public DateTimeOffset VersionTime { get; private set; }
		public bool ResetAllow { get; private set; }
		public string Kind { get { return "TimeEvent"; } }

		public string GetFilterText(IAllalioConfiguration configuration, CriteriaOperator filter)
		{
			return CriteriaOperator.ToString(filter);
		}

		public string ToString(IAllalioConfiguration configuration)
		{
			return Convert.ToString(EntityInfo) + " (" + DateItemName + ")";
		}
	}
}

namespace Allalio.Bf.Dtl.FullTextSearch.Commands
{
	/// <summary>A found entity of a full-text search.</summary>
	public interface IBfdSearchResultRow
	{
		string Code { get; }
	}
}

namespace Allalio.Bf.Dtl.Expressions.MemberInfo
{
	/// <summary>Replaces the delivery methods of a subscription.</summary>
	[Serializable]
	public class BfdCommandSubscriptionDeliveryMethodsUpdate : Allalio.Bf.Dtl.Commands.IDtlCommand
	{
		public BfdCommandSubscriptionDeliveryMethodsUpdate(Guid subscriptionEntityId, Allalio.Bf.Dtl.Data.BfdDeliveryMethodItem[] items)
		{
			SubscriptionEntityId = subscriptionEntityId;
			Items = items ?? new Allalio.Bf.Dtl.Data.BfdDeliveryMethodItem[0];
		}

		public Guid SubscriptionEntityId { get; private set; }
		public Allalio.Bf.Dtl.Data.BfdDeliveryMethodItem[] Items { get; private set; }
	}
}

namespace Allalio.Bf.Dtl.Linq
{
	/// <summary>When a permission rule applies.</summary>
	public enum BfdPermissionActionKind
	{
		General,
		Always
	}
}
