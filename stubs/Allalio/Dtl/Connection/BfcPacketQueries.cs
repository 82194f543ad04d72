// Stand-in for the maker's framework: fluent selects sent through a packet (typed record queries).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>Fluent selects over the records of a type, executed through a packet.</summary>
	public static class BfcPacketQueryExtensions
	{
		/// <summary>Starts a select over the records of <typeparamref name="T"/>.</summary>
		public static BfcSelectQueryBuilder<T> CreateSelectQuery<T>(this IBfcPacketContext context)
		{
			return new BfcSelectQueryBuilder<T>(context);
		}

		/// <summary>Sends the selects collected in this packet; the callback gets the result of the last one (empty when none).</summary>
		public static void SendCompressedDataPacket(this IBfcPacketContext context, Action<BfdSelectQueryResult> onResult)
		{
			var packet = context as BfcPacketContext;
			if (packet == null) throw new ArgumentException("The packet does not belong to a connection of this client.", "context");
			packet.SendCollectedSelects(onResult);
		}

		/// <summary>Database services of the packet's database; <paramref name="admin"/> runs without the view permission checks.</summary>
		public static BfcDatabaseServices DatabaseServices(this IBfcPacketContext context, bool admin)
		{
			return new BfcDatabaseServices(context, admin);
		}
	}

	/// <summary>Typed select: columns, condition, then Select().Execute(callback).</summary>
	public class BfcSelectQueryBuilder<T>
	{
		readonly IBfcPacketContext context;
		readonly List<object> columns = new List<object>();
		readonly List<object> conditions = new List<object>();

		public BfcSelectQueryBuilder(IBfcPacketContext context)
		{
			this.context = context;
		}

		public BfcSelectQueryBuilder<T> Property<TValue>(Expression<Func<T, TValue>> property)
		{
			columns.Add(BfdQueryField.MemberOf(property.Body).Name);
			return this;
		}

		public BfcSelectQueryBuilder<T> Condition(Func<IAllalioCriteriaProvider<T>, object> condition)
		{
			conditions.Add(condition);
			return this;
		}

		public BfcSelectQueryBuilder<T> Select()
		{
			return this;
		}

		public void Execute(Action<BfdSelectQueryResult> onResult)
		{
			var query = new BfdSelectQuery(typeof(T).Name, columns.ToArray()) { Criteria = conditions.Count == 1 ? conditions[0] : conditions.ToArray() };
			context.SendSelectData(Guid.Empty, query, onResult);
		}
	}

	/// <summary>Services of one database reached through a packet.</summary>
	public class BfcDatabaseServices
	{
		public BfcDatabaseServices(IBfcPacketContext context, bool admin)
		{
			Context = context;
			Admin = admin;
		}

		public IBfcPacketContext Context { get; private set; }
		public bool Admin { get; private set; }

		/// <summary>A manager of the tables of one data provider of the database.</summary>
		public BfcDatabaseManager DatabaseManager(object providerId)
		{
			return new BfcDatabaseManager(Context, providerId);
		}
	}

	public sealed class BfcDatabaseManager : IDisposable
	{
		public BfcDatabaseManager(IBfcPacketContext context, object providerId)
		{
			Result = new BfcDatabaseQueryFactory(context);
			ProviderId = providerId;
		}

		public object ProviderId { get; private set; }
		public BfcDatabaseQueryFactory Result { get; private set; }

		public void Dispose() { }
	}

	public class BfcDatabaseQueryFactory
	{
		readonly IBfcPacketContext context;

		public BfcDatabaseQueryFactory(IBfcPacketContext context)
		{
			this.context = context;
		}

		public BfcDatabaseSelect Select(Type recordType)
		{
			return new BfcDatabaseSelect(context, recordType);
		}
	}

	/// <summary>A select built with StartCriteria().Add(..).EndCriteria().Columns(..).Execute(), executed at once.</summary>
	public class BfcDatabaseSelect
	{
		readonly IBfcPacketContext context;
		readonly Type recordType;
		readonly List<object> criteria = new List<object>();
		readonly List<object> columns = new List<object>();

		public BfcDatabaseSelect(IBfcPacketContext context, Type recordType)
		{
			this.context = context;
			this.recordType = recordType;
		}

		public BfcDatabaseSelect StartCriteria() { return this; }
		public BfcDatabaseSelect EndCriteria() { return this; }

		public BfcDatabaseSelect Add<T>(Func<IAllalioCriteriaProvider<T>, object> condition)
		{
			criteria.Add(condition);
			return this;
		}

		public BfcDatabaseSelect Columns<T>(params Func<IAllalioCriteriaProvider<T>, object>[] items)
		{
			columns.AddRange(items);
			return this;
		}

		public BfdSelectQueryResult Execute()
		{
			var query = new BfdSelectQuery(recordType.Name, columns.ToArray()) { Criteria = criteria.Count == 1 ? criteria[0] : criteria.ToArray() };
			return context.GetDirectDataAdmin(query);
		}
	}
}

namespace Allalio.Bf.Client
{
	using Allalio.Bf.Client.Connection;

	/// <summary>Packet selects reachable from every namespace of the client.</summary>
	public static class BfcPacketContextExtensions
	{
		/// <summary>Selects a column of the records of <typeparamref name="T"/> that match a condition; the result goes to the callback.</summary>
		public static void SelectEntities<T>(this IBfcPacketContext context, Func<IAllalioCriteriaProvider<T>, object> criteria,
			Func<IAllalioCriteriaProvider<T>, object> column, Action<BfdSelectQueryResult> onResult)
		{
			var query = new BfdSelectQuery(typeof(T).Name, new object[] { column }) { Criteria = criteria };
			context.SendSelectData(Guid.Empty, query, onResult);
		}

	}
}
