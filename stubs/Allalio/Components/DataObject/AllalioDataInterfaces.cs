// Stand-in for the maker's framework: interfaces of records and data objects (ids, stamps, modified state,
// configuration holders) and the sort direction of query fields.
using System;
using System.ComponentModel;
using Allalio.Configuration;

namespace Allalio.Components.DataObject
{
	public enum AllalioSortDirection
	{
		Unknown,
		Asc,
		Desc,
		Descending = Desc
	}

	/// <summary>A stored record with its id.</summary>
	public interface IAllalioBaseRecord
	{
		Guid Id { get; }
	}

	/// <summary>A record with the time of its last change.</summary>
	public interface IAllalioModifiedStampSupport
	{
		DateTimeOffset ModifiedStamp { get; }
	}

	/// <summary>The note kept for a deleted record: its id and the time of deletion.</summary>
	public interface IDAllalioDeletedRecordHandle
	{
		Guid RecordId { get; }

		DateTimeOffset DeletedStamp { get; }
	}

	/// <summary>An object with a modified flag.</summary>
	public interface IAllalioModifiedObject
	{
		bool Modified { get; set; }
	}

	/// <summary>An object whose modified state can be cleared.</summary>
	public interface IAllalioModifiedSupport
	{
		void ResetModified();
	}

	/// <summary>An object that works with the configuration given to it.</summary>
	public interface IAllalioConfigurationHolder
	{
		IAllalioConfiguration Configuration { get; set; }
	}

	/// <summary>A row object of a server-mode list (grouped rows may stand for a whole group).</summary>
	public interface IAllalioServerListDataObject
	{
		bool IsEmptyGroupRow(string groupPropertyName);
	}

	/// <summary>A list that wraps another binding list.</summary>
	public interface IAllalioBindingListWrapper
	{
		IBindingList Data { set; }
	}
}
