// Stand-in for the maker's framework: select queries, query fields and their results sent to the application server (stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Dtl.Data
{
	/// <summary>A column requested from the server: name, value type, the expression that yields it, sorting.</summary>
	[Serializable]
	public class BfdQueryField
	{
		public BfdQueryField(string name, Type valueType)
			: this(name, valueType, name, false, false) { }

		public BfdQueryField(string name, Type valueType, object valueDataRequest, bool keyField, bool readOnly)
		{
			Name = name;
			ValueType = valueType ?? typeof(object);
			ValueDataRequest = valueDataRequest ?? name;
			KeyField = keyField;
			ReadOnly = readOnly;
			OrderIndex = -1;
		}

		public BfdQueryField(BfdQueryField source, bool sorted, AllalioSortDirection direction)
			: this(source.Name, source.ValueType, source.ValueDataRequest, source.KeyField, source.ReadOnly)
		{
			SortDirection = sorted ? direction : default(AllalioSortDirection);
			OrderIndex = source.OrderIndex;
		}

		public string Name { get; private set; }
		public Type ValueType { get; private set; }
		public object ValueDataRequest { get; private set; }
		public bool KeyField { get; private set; }
		public bool ReadOnly { get; private set; }
		public AllalioSortDirection SortDirection { get; set; }
		public int OrderIndex { get; private set; }

		/// <summary>A field named after the property the expression reads (e.g. i => i.Id gives "Id").</summary>
		public static BfdQueryField Create<T>(Expression<Func<T, object>> property, AllalioSortDirection direction = default(AllalioSortDirection), int orderIndex = -1)
		{
			var member = MemberOf(property.Body);
			var field = new BfdQueryField(member.Name, MemberType(member));
			field.SortDirection = direction;
			field.OrderIndex = orderIndex;
			return field;
		}

		internal static System.Reflection.MemberInfo MemberOf(Expression body)
		{
			while (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
			var memberExpression = body as MemberExpression;
			if (memberExpression == null) throw new ArgumentException("The expression must read a property: " + body);
			return memberExpression.Member;
		}

		internal static Type MemberType(System.Reflection.MemberInfo member)
		{
			var property = member as System.Reflection.PropertyInfo;
			if (property != null) return property.PropertyType;
			var field = member as System.Reflection.FieldInfo;
			return field != null ? field.FieldType : typeof(object);
		}

		public override bool Equals(object obj)
		{
			var other = obj as BfdQueryField;
			return other != null && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return (Name ?? string.Empty).GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>A query field built from a property of <typeparamref name="T"/>.</summary>
	[Serializable]
	public class BfdQueryField<T> : BfdQueryField
	{
		public BfdQueryField(Expression<Func<T, object>> property)
			: base(MemberOf(property.Body).Name, MemberType(MemberOf(property.Body))) { }
	}

	/// <summary>The columns of one select command.</summary>
	[Serializable]
	public class BfdQueryFieldCollection : Collection<BfdQueryField>
	{
		public BfdQueryFieldCollection() { }

		public BfdQueryFieldCollection(IEnumerable<BfdQueryField> fields)
		{
			Setup(fields);
		}

		/// <summary>Adds the field unless one with its name is already there.</summary>
		public BfdQueryFieldCollection AddField(BfdQueryField field)
		{
			if (field != null && !this.Any(i => i.Name == field.Name)) Add(field);
			return this;
		}

		/// <summary>Replaces the content by the given fields.</summary>
		public BfdQueryFieldCollection Setup(IEnumerable<BfdQueryField> fields)
		{
			Clear();
			foreach (var field in fields ?? Enumerable.Empty<BfdQueryField>()) AddField(field);
			return this;
		}
	}

	[Flags]
	public enum BfdExecuteOptions
	{
		None = 0,
		SecurityCheckOff = 1
	}

	/// <summary>Result of a select: the rows, and whether the server cut the result.</summary>
	[Serializable]
	public class BfdSelectQueryResult
	{
		public BfdSelectQueryResult(AllalioDataTable table, bool tooManyRecords = false)
		{
			Table = table;
			TooManyRecordsInResults = tooManyRecords;
		}

		public AllalioDataTable Table { get; private set; }
		public bool TooManyRecordsInResults { get; private set; }
	}

	/// <summary>Results of several queries sent together, in query order.</summary>
	[Serializable]
	public class BfdSelectQueryResults
	{
		readonly List<BfdSelectQueryResult> results;

		public BfdSelectQueryResults(IEnumerable<BfdSelectQueryResult> results)
		{
			this.results = results.ToList();
		}

		public int Count { get { return results.Count; } }

		public BfdSelectQueryResult GetByQueryOrdinal(int ordinal)
		{
			return results[ordinal];
		}
	}

	/// <summary>A select over a table (by name) or over a typed query, with criteria and filters.</summary>
	[Serializable]
	public class BfdSelectQuery
	{
		public BfdSelectQuery(object query)
		{
			Query = query;
			Filters = new List<object>();
			Columns = new List<object>();
			KeepAlive = true;
			var source = query as Allalio.Dtl.Expressions.IDtlSelectSource;
			if (source != null)
			{
				TableName = source.TableName;
				Columns.AddRange(source.Columns);
				Criteria = source.Conditions;
			}
		}

		public BfdSelectQuery(string tableName, IEnumerable columns) : this(null)
		{
			TableName = tableName;
			if (columns != null) Columns.AddRange(columns.Cast<object>());
		}

		public object Query { get; private set; }
		public string TableName { get; private set; }
		public List<object> Columns { get; private set; }
		public object Criteria { get; set; }
		public List<object> Filters { get; private set; }
		public bool ForBackward { get; set; }
		public bool KeepAlive { get; set; }
		public int Range { get; set; }

		/// <summary>A query over the records of <typeparamref name="T"/> that match the condition.</summary>
		public static BfdSelectQuery Create<T>(Expression<Func<T, bool>> condition)
		{
			return new BfdSelectQuery(typeof(T).Name, null) { Criteria = condition };
		}
	}

	/// <summary>A typed query built column by column, then compiled to a <see cref="BfdSelectQuery"/>.</summary>
	public class BfdSelectQuery<T>
	{
		public BfdSelectQuery()
		{
			Columns = new List<Expression<Func<T, object>>>();
			Criteria = new List<Expression<Func<T, object>>>();
		}

		public List<Expression<Func<T, object>>> Columns { get; private set; }
		public List<Expression<Func<T, object>>> Criteria { get; private set; }

		public BfdSelectQuery Compile()
		{
			var query = new BfdSelectQuery(typeof(T).Name, Columns.ToArray());
			query.Criteria = Criteria.ToArray();
			return query;
		}
	}

	/// <summary>One query of a multi-query select (see IBfcConnection.ExecuteSelectQuery): a record type, a filter and the columns read.</summary>
	[Serializable]
	public class BfdQueryInfo
	{
		public object ClientFilter { get; set; }
		public Type RecordType { get; private set; }

		/// <summary>Names of the columns the query returns.</summary>
		public virtual string[] Columns { get { return new[] { "Id" }; } }

		/// <summary>A criteria provider over the records of <typeparamref name="TRecord"/>; the query then reads those records.</summary>
		public object Create<TRecord>()
		{
			RecordType = typeof(TRecord);
			return Allalio.Bf.Client.Connection.BfcCriteriaBridge.CreateProvider(typeof(IAllalioCriteriaProvider<TRecord>)) ?? new BfdCriteriaSource(typeof(TRecord));
		}

		public static T Create<T>(Action<T> setup) where T : BfdQueryInfo, new()
		{
			var info = new T();
			if (setup != null) setup(info);
			return info;
		}
	}

	/// <summary>Marks the record type a criteria is built on.</summary>
	[Serializable]
	public class BfdCriteriaSource
	{
		public BfdCriteriaSource(Type recordType)
		{
			RecordType = recordType;
		}

		public Type RecordType { get; private set; }
	}

	/// <summary>Select of the records of a table view, by criteria (command sent inside a packet).</summary>
	public class BfdSelectDataByCriteriaPackageData<T> : IDtlCommand, IBfdReadDataResult
	{
		public object ViewId { get; set; }
		public Func<IAllalioCriteriaProvider<T>, object> Criteria { get; set; }
		public Action<BfdSelectQueryResult> OnReadDataResult { get; set; }

		void IBfdReadDataResult.ReadDataResult(object result)
		{
			if (OnReadDataResult != null) OnReadDataResult((BfdSelectQueryResult)result);
		}
	}

	/// <summary>Asks the server for a new key of a tree view (command sent inside a packet).</summary>
	public class BfdSelectTreeKeysByCriteriaPackageData : IDtlCommand, IBfdReadDataResult
	{
		public object ViewId { get; set; }
		public Action<object> OnReadDataResult { get; set; }

		void IBfdReadDataResult.ReadDataResult(object result)
		{
			if (OnReadDataResult != null) OnReadDataResult(result);
		}
	}

	/// <summary>Direct storage access through a packet: queries one record type.</summary>
	public class BfdDalStorageFactory
	{
		public BfdDalStorageFactory(IBfcPacketContext context)
		{
			Context = context;
		}

		public IBfcPacketContext Context { get; private set; }

		public BfdDalStorage CreateStorage(Type recordType)
		{
			return new BfdDalStorage(Context, recordType);
		}
	}

	public class BfdDalStorage
	{
		internal BfdDalStorage(IBfcPacketContext context, Type recordType)
		{
			Context = context;
			RecordType = recordType;
		}

		public IBfcPacketContext Context { get; private set; }
		public Type RecordType { get; private set; }

		public BfdSelectQueryResult ExecuteSelectQuery(object criteria, bool withHistory, BfdExecuteOptions options)
		{
			var query = new BfdSelectQuery(RecordType.Name, null) { Criteria = criteria };
			return Context.GetDirectDataAdmin(query);
		}
	}

	/// <summary>Select command over a storage registry (analytics).</summary>
	[Serializable]
	public class BfdCommandStorageRegistrySelectQuery : BfdCommandSelectQuery
	{
		public BfdCommandStorageRegistrySelectQuery(string tableMetaName, IEnumerable<BfdQueryField> fields, CriteriaOperator criteria, object settings)
			: base(tableMetaName, fields, criteria)
		{
			Settings = settings;
		}

		public object Settings { get; private set; }
	}
}

namespace Allalio.Bf.Client.Connection
{
	using Allalio.Bf.Dtl.Data;

	/// <summary>Direct data access of a connection (Connection.Dtl).</summary>
	public class BfcDtlAccess
	{
		readonly IBfcConnection connection;

		public BfcDtlAccess(IBfcConnection connection)
		{
			this.connection = connection;
		}

		public BfdSelectQueryResult SelectQuery(BfdSelectQuery query)
		{
			return connection.TopPacketContext.GetDirectDataAdmin(query);
		}
	}
}
