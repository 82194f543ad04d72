// Stand-in for the maker's application server: the number of entity items a direct select with a Count() column asks for (preset counters).
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>True for a select over every entity item (IBfBaseEntityItem) that reads their Count().</summary>
		static bool IsEntityItemCount(BfdSelectQuery query)
		{
			return query.TableName == typeof(IBfBaseEntityItem).Name && query.Columns.OfType<LambdaExpression>().Any(i => QueryFunction(i) == "Count");
		}

		/// <summary>One row, a column per query column: how many records of the database's entities the query's criteria select
		/// (Count()), and true for IsOriginal(), which as a column or a criterion keeps the originals: every record here; another
		/// criteria lambda gives the operator it returns.</summary>
		BfdSelectQueryResult CountEntityItems(XElement content, BfdSelectQuery query)
		{
			var criteria = Flatten(query.Criteria).OfType<LambdaExpression>().Where(i => QueryFunction(i) != "IsOriginal")
				.Select(i => i.Compile().DynamicInvoke(new object[] { null }) as CriteriaOperator).Where(i => !ReferenceEquals(i, null)).ToList();
			var filter = criteria.Count == 0 ? null : CriteriaOperator.And(criteria);
			long count = Records(content).Select(r => (string)r.Attribute("Entity")).Distinct()
				.Sum(entity => Select(content, entity, new object[] { "Id" }, filter, null, false, 0, -1).Table.Count);
			var columns = query.Columns.OfType<LambdaExpression>().Select(QueryFunction).ToArray();
			var result = new AllalioDataTable(columns.Select(i => new AllalioColumnDescriptor(i, i == "Count" ? typeof(long) : typeof(bool), false)).ToArray());
			result.AddRow(columns.Select(i => i == "Count" ? (object)count : true).ToArray());
			return new BfdSelectQueryResult(result);
		}

		/// <summary>The name of the query function a lambda calls (i => i.Count()), else null.</summary>
		static string QueryFunction(LambdaExpression lambda)
		{
			var body = lambda.Body is UnaryExpression ? ((UnaryExpression)lambda.Body).Operand : lambda.Body;
			return body is MethodCallExpression ? ((MethodCallExpression)body).Method.Name : null;
		}
	}
}
