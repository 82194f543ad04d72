// Stand-in for the maker's framework: the query root of the data layer, for LINQ query syntax such as
//   from User in this.Allalio().Dtl(i => i.BfDm.User) where User.IsOriginal() select new { Id = User.Property(j => j.Id) }
// The query collects the table (record type), the conditions and the selected columns; new BfdSelectQuery(query)
// turns it into a select over that table.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.MessageBroker;
using DevExpress.Data.Filtering;

namespace Allalio.Dtl.Expressions
{
	public static class DtlQueryRootExtensions
	{
		/// <summary>The query root of the data layer for the calling object.</summary>
		public static DtlQueryRoot Allalio(this object owner)
		{
			return new DtlQueryRoot(owner);
		}
	}

	/// <summary>Entry point of queries: Dtl picks a table of the data model.</summary>
	public class DtlQueryRoot
	{
		public DtlQueryRoot(object owner)
		{
			Owner = owner;
		}

		/// <summary>The object the query was started from.</summary>
		public object Owner { get; private set; }

		public DtlQuery<T> Dtl<T>(Func<DtlDataModel, DtlTable<T>> table)
		{
			if (table == null) throw new ArgumentNullException("table");
			return new DtlQuery<T>(table(DtlDataModel.Instance), new CriteriaOperator[0]);
		}
	}

	/// <summary>The data models a query can read.</summary>
	public class DtlDataModel
	{
		public static readonly DtlDataModel Instance = new DtlDataModel();

		private readonly BfDataModel bfDm = new BfDataModel();

		/// <summary>The tables of the application's records.</summary>
		public BfDataModel BfDm { get { return bfDm; } }
	}

	/// <summary>Tables of the application's records.</summary>
	public class BfDataModel
	{
		private readonly DtlTable<IDBfUser> user = new DtlTable<IDBfUser>();

		public DtlTable<IDBfUser> User { get { return user; } }
	}

	/// <summary>A table of records of type T (named after the record type).</summary>
	public class DtlTable<T>
	{
		public string Name { get { return typeof(T).Name; } }
	}

	/// <summary>What a select over a table needs: the table, the conditions (ANDed) and the columns.</summary>
	public interface IDtlSelectSource
	{
		string TableName { get; }
		CriteriaOperator[] Conditions { get; }
		/// <summary>The columns; each has its result name and the property (OperandProperty) it reads.</summary>
		Allalio.Bf.Dtl.Data.BfdQueryField[] Columns { get; }
	}

	/// <summary>A query over a table: Where adds conditions, Select picks the columns.</summary>
	public class DtlQuery<T> : IDtlSelectSource
	{
		private readonly DtlTable<T> table;
		private readonly CriteriaOperator[] conditions;

		internal DtlQuery(DtlTable<T> table, CriteriaOperator[] conditions)
		{
			this.table = table;
			this.conditions = conditions;
		}

		public string TableName { get { return table.Name; } }
		public CriteriaOperator[] Conditions { get { return conditions; } }

		/// <summary>Without Select every column of the record type is read.</summary>
		public Allalio.Bf.Dtl.Data.BfdQueryField[] Columns
		{
			get
			{
				return typeof(T).GetProperties()
					.Select(p => new Allalio.Bf.Dtl.Data.BfdQueryField(p.Name, p.PropertyType, new OperandProperty(p.Name), p.Name == "Id", true))
					.ToArray();
			}
		}

		public DtlQuery<T> Where(Func<IAllalioCriteriaProvider<T>, CriteriaOperator> predicate)
		{
			var condition = predicate(new AllalioCriteriaProvider<T>());
			return ReferenceEquals(condition, null) ? new DtlQuery<T>(table, conditions) : new DtlQuery<T>(table, conditions.Concat(new[] { condition }).ToArray());
		}

		public DtlSelect<T, TResult> Select<TResult>(Func<IAllalioCriteriaProvider<T>, TResult> selector)
		{
			return new DtlSelect<T, TResult>(this, selector(new AllalioCriteriaProvider<T>()));
		}
	}

	/// <summary>A query with its columns: each property of the selected object (an anonymous type) is a column named after
	/// the property, reading the OperandProperty it holds.</summary>
	public class DtlSelect<T, TResult> : IDtlSelectSource
	{
		private readonly DtlQuery<T> query;
		private readonly Allalio.Bf.Dtl.Data.BfdQueryField[] columns;

		internal DtlSelect(DtlQuery<T> query, TResult shape)
		{
			this.query = query;
			var list = new List<Allalio.Bf.Dtl.Data.BfdQueryField>();
			foreach (var property in typeof(TResult).GetProperties())
			{
				var operand = shape == null ? null : property.GetValue(shape, null) as OperandProperty;
				if (ReferenceEquals(operand, null))
					throw new NotSupportedException("Selected value " + property.Name + " is not a property of " + typeof(T).Name + ".");
				var source = typeof(T).GetProperty(operand.PropertyName);
				list.Add(new Allalio.Bf.Dtl.Data.BfdQueryField(property.Name, source != null ? source.PropertyType : typeof(object), operand, false, true));
			}
			columns = list.ToArray();
		}

		public string TableName { get { return query.TableName; } }
		public CriteriaOperator[] Conditions { get { return query.Conditions; } }
		public Allalio.Bf.Dtl.Data.BfdQueryField[] Columns { get { return columns; } }
	}
}
