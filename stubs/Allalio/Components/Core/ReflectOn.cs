// Stand-in for the maker's framework: property names taken from lambda expressions.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Allalio
{
	/// <summary>Property names of T from lambdas such as i =&gt; i.Name.</summary>
	public static class ReflectOn<T>
	{
		public static Type Type
		{
			get { return typeof(T); }
		}

		public static string GetPropertyName<TValue>(Expression<Func<T, TValue>> property)
		{
			return ReflectOn.PropertyName(property);
		}
	}

	/// <summary>Non-generic helpers behind ReflectOn&lt;T&gt; and Reflect.</summary>
	public static class ReflectOn
	{
		/// <summary>The member accessed last by the lambda (conversions are skipped).</summary>
		public static MemberInfo Member(LambdaExpression expression)
		{
			var body = expression.Body;
			while (body is UnaryExpression && (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked || body.NodeType == ExpressionType.TypeAs))
				body = ((UnaryExpression)body).Operand;
			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("The expression does not access a property: " + expression, "expression");
			return member.Member;
		}

		public static string PropertyName(LambdaExpression expression)
		{
			return Member(expression).Name;
		}

		/// <summary>The dotted path of the members accessed from the lambda's parameter, e.g. "Properties.NullText".</summary>
		public static string PropertyPath(LambdaExpression expression)
		{
			var body = expression.Body;
			string path = null;
			while (true)
			{
				while (body is UnaryExpression)
					body = ((UnaryExpression)body).Operand;
				var member = body as MemberExpression;
				if (member == null)
					break;
				path = path == null ? member.Member.Name : member.Member.Name + "." + path;
				body = member.Expression;
			}
			if (path == null)
				throw new ArgumentException("The expression does not access a property: " + expression, "expression");
			return path;
		}
	}
}
