// Stand-in for the maker's application server: the entity registry (the code of each entity of a database), read by a direct select.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc.Controls;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The registry records (Code, Database, Entity) of the database's entities that match the query's condition;
		/// a query parameter BfdSettingsConst.DatabaseId stands for the database's id.</summary>
		BfdSelectQueryResult SelectEntityRegistry(XElement content, BfdSelectQuery query)
		{
			var condition = (Expression<Func<IDBfEntityRegistryRecord, bool>>)new RegistryCondition(selectDatabaseId).Visit((Expression)query.Criteria);
			var match = condition.Compile();
			var result = new AllalioDataTable(new AllalioColumnDescriptor("Code", typeof(string), false), new AllalioColumnDescriptor("Database", typeof(object), false),
				new AllalioColumnDescriptor("Entity", typeof(Guid), false));
			foreach (var record in Records(content).Where(r => (Guid)r.Attribute("Id") == (Guid)r.Attribute("EntityId")))
			{
				var entry = new RegistryRecord { Code = Convert.ToString(Value(record, "Code")), Database = selectDatabaseId, Entity = (Guid)record.Attribute("EntityId") };
				if (match(entry)) result.AddRow(new object[] { entry.Code, entry.Database, entry.Entity });
			}
			return new BfdSelectQueryResult(result);
		}

		sealed class RegistryRecord : IDBfEntityRegistryRecord
		{
			public string Code { get; set; }
			public object Database { get; set; }
			public Guid Entity { get; set; }
		}

		/// <summary>Puts the values of the query parameters (BfqRef.Param) into the condition and compares by value.</summary>
		sealed class RegistryCondition : ExpressionVisitor
		{
			readonly Guid databaseId;

			public RegistryCondition(Guid databaseId) { this.databaseId = databaseId; }

			protected override Expression VisitMethodCall(MethodCallExpression node)
			{
				if (node.Method.DeclaringType != typeof(BfqRef)) return base.VisitMethodCall(node);
				var value = Expression.Lambda(node.Arguments[0]).Compile().DynamicInvoke();
				return Expression.Constant(Equals(value, BfdSettingsConst.DatabaseId) ? databaseId : value, typeof(object));
			}

			protected override Expression VisitBinary(BinaryExpression node)
			{
				if (node.NodeType != ExpressionType.Equal) return base.VisitBinary(node);
				return Expression.Call(typeof(object).GetMethod("Equals", new[] { typeof(object), typeof(object) }),
					Expression.Convert(Visit(node.Left), typeof(object)), Expression.Convert(Visit(node.Right), typeof(object)));
			}
		}
	}
}
