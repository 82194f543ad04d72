// Stand-in for the maker's framework: filter criteria kept in data objects, criteria providers for typed
// properties, criteria walkers (read-only and transforming) and the text form of criteria used in urls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using DevExpress.Data.Filtering;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Components.Data
{
	/// <summary>A filter criteria with its display text; Empty has no criteria. Serialized as the criteria text.</summary>
	[Serializable]
	public struct AllalioCriteriaValue : IEquatable<AllalioCriteriaValue>, ISerializable
	{
		public static readonly AllalioCriteriaValue Empty = new AllalioCriteriaValue();

		private readonly CriteriaOperator criteria;
		private readonly string text;

		public AllalioCriteriaValue(CriteriaOperator criteria, string text)
		{
			this.criteria = criteria;
			this.text = text;
		}

		private AllalioCriteriaValue(SerializationInfo info, StreamingContext context)
		{
			var criteriaText = info.GetString("Criteria");
			criteria = string.IsNullOrEmpty(criteriaText) ? null : CriteriaOperator.Parse(criteriaText);
			text = info.GetString("Text");
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Criteria", ReferenceEquals(criteria, null) ? null : criteria.ToString());
			info.AddValue("Text", text);
		}

		public CriteriaOperator Criteria
		{
			get { return criteria; }
		}

		public string Text
		{
			get { return text ?? (ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString()); }
		}

		public bool IsEmpty
		{
			get { return ReferenceEquals(criteria, null); }
		}

		public bool Equals(AllalioCriteriaValue other)
		{
			return Equals(criteria, other.criteria);
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioCriteriaValue && Equals((AllalioCriteriaValue)obj);
		}

		public override int GetHashCode()
		{
			return ReferenceEquals(criteria, null) ? 0 : criteria.ToString().GetHashCode();
		}

		public static bool operator ==(AllalioCriteriaValue a, AllalioCriteriaValue b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioCriteriaValue a, AllalioCriteriaValue b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return Text;
		}
	}
}

namespace Allalio.Components.MessageBroker
{
	/// <summary>Builds criteria over the properties of T (given to the callers that make a filter).</summary>
	public interface IAllalioCriteriaProvider<T>
	{
		OperandProperty Property(string propertyName);

		OperandProperty Property<TValue>(Expression<Func<T, TValue>> property);

		/// <summary>Criteria for records that are originals (not editable copies).</summary>
		CriteriaOperator IsOriginal();

		/// <summary>Criteria for records that may be edited.</summary>
		CriteriaOperator IsEditable();
	}
}

namespace Allalio
{
	/// <summary>
	/// Criteria provider over the properties of T. The application-server stand-in keeps no editable copies of records,
	/// so every record is an original and may be edited: IsOriginal and IsEditable add no restriction (null criteria,
	/// which the criteria operators leave out when combining).
	/// </summary>
	public class AllalioCriteriaProvider<T> : IAllalioCriteriaProvider<T>
	{
		public OperandProperty Property(string propertyName)
		{
			return new OperandProperty(propertyName);
		}

		public OperandProperty Property<TValue>(Expression<Func<T, TValue>> property)
		{
			return new OperandProperty(ReflectOn.PropertyPath(property));
		}

		public CriteriaOperator IsOriginal()
		{
			return null;
		}

		public CriteriaOperator IsEditable()
		{
			return null;
		}
	}

	/// <summary>Comparisons on criteria properties.</summary>
	public static class AllalioCriteriaBuildExtensions
	{
		/// <summary>The value as a criteria operand.</summary>
		public static OperandValue Operand(this object value)
		{
			return new OperandValue(value);
		}

		public static CriteriaOperator Eq(this OperandProperty property, object value)
		{
			return new BinaryOperator(property, AsOperand(value), BinaryOperatorType.Equal);
		}

		public static CriteriaOperator Greater(this OperandProperty property, object value)
		{
			return new BinaryOperator(property, AsOperand(value), BinaryOperatorType.Greater);
		}

		/// <summary>The property is one of the values (nothing matches for none).</summary>
		public static CriteriaOperator InValues<T>(this OperandProperty property, IEnumerable<T> values)
		{
			return In(property, values, false);
		}

		public static CriteriaOperator Not(this CriteriaOperator criteria)
		{
			return ReferenceEquals(criteria, null) ? null : new UnaryOperator(UnaryOperatorType.Not, criteria);
		}

		private static CriteriaOperator AsOperand(object value)
		{
			// a lookup value is compared by the id it holds
			if (value is AllalioLookupValue) return new OperandValue(((AllalioLookupValue)value).Id);
			return value as CriteriaOperator ?? new OperandValue(value);
		}

		public static CriteriaOperator IsNull(this OperandProperty property)
		{
			return new UnaryOperator(UnaryOperatorType.IsNull, property);
		}

		/// <summary>The property is one of the values; with no values: no restriction when emptyIsAll, else nothing matches.</summary>
		public static CriteriaOperator In<T>(this OperandProperty property, IEnumerable<T> values, bool emptyIsAll)
		{
			var list = values == null ? new List<T>() : values.ToList();
			if (list.Count == 0)
				return emptyIsAll ? null : new BinaryOperator(new OperandValue(1), new OperandValue(0), BinaryOperatorType.Equal);
			return new InOperator(property, list.Select(v => (CriteriaOperator)new OperandValue(v)));
		}
	}
}

namespace DevExpress.Data.Filtering
{
	/// <summary>Builds criteria over the properties of a type.</summary>
	public static class Criteria
	{
		public static CriteriaOperator Build<T>(Func<IAllalioCriteriaProvider<T>, CriteriaOperator> build)
		{
			return build(new Allalio.AllalioCriteriaProvider<T>());
		}
	}
}

namespace Allalio.Components.Definition
{
	/// <summary>The text form of criteria (as put into urls).</summary>
	public static class AllalioCriteriaCoder
	{
		public static string EncodeCriteria(CriteriaOperator criteria)
		{
			LookupIds(criteria);
			return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
		}

		/// <summary>Lookup values in the criteria are written as the ids they hold.</summary>
		private static void LookupIds(CriteriaOperator criteria)
		{
			var value = criteria as OperandValue;
			if (value != null && value.Value is AllalioLookupValue)
				value.Value = ((AllalioLookupValue)value.Value).Id;
			if (ReferenceEquals(criteria, null) || value != null)
				return;
			foreach (var property in criteria.GetType().GetProperties().Where(i => i.GetIndexParameters().Length == 0))
			{
				var child = property.GetValue(criteria, null);
				if (child is CriteriaOperator)
					LookupIds((CriteriaOperator)child);
				else if (child is IEnumerable<CriteriaOperator>)
					foreach (var item in (IEnumerable<CriteriaOperator>)child)
						LookupIds(item);
			}
		}

		/// <summary>Parses the text; an invalid text throws, or with throwOnError false gives null.</summary>
		public static CriteriaOperator DecodeCriteria(string text, bool throwOnError)
		{
			try
			{
				return CriteriaOperator.Parse(text);
			}
			catch (Exception)
			{
				if (throwOnError)
					throw;
				return null;
			}
		}
	}
}

namespace Allalio.Components.Data.Filters
{
	/// <summary>Walks every operator and operand of a criteria; override the visits to look at them.</summary>
	public class AllalioBaseCriteriaVisitor : IClientCriteriaVisitor
	{
		/// <summary>Visits the criteria (nothing for null).</summary>
		public void Process(CriteriaOperator criteria)
		{
			if (!ReferenceEquals(criteria, null))
				criteria.Accept(this);
		}

		private void ProcessAll(IEnumerable<CriteriaOperator> operands)
		{
			foreach (var operand in operands)
				Process(operand);
		}

		public virtual object Visit(BetweenOperator theOperator)
		{
			Process(theOperator.TestExpression);
			Process(theOperator.BeginExpression);
			Process(theOperator.EndExpression);
			return null;
		}

		public virtual object Visit(BinaryOperator theOperator)
		{
			Process(theOperator.LeftOperand);
			Process(theOperator.RightOperand);
			return null;
		}

		public virtual object Visit(UnaryOperator theOperator)
		{
			Process(theOperator.Operand);
			return null;
		}

		public virtual object Visit(InOperator theOperator)
		{
			Process(theOperator.LeftOperand);
			ProcessAll(theOperator.Operands);
			return null;
		}

		public virtual object Visit(GroupOperator theOperator)
		{
			ProcessAll(theOperator.Operands);
			return null;
		}

		public virtual object Visit(OperandValue theOperand)
		{
			return null;
		}

		public virtual object Visit(FunctionOperator theOperator)
		{
			ProcessAll(theOperator.Operands);
			return null;
		}

		public virtual object Visit(OperandProperty theOperand)
		{
			return null;
		}

		public virtual object Visit(AggregateOperand theOperand)
		{
			Process(theOperand.CollectionProperty);
			Process(theOperand.AggregatedExpression);
			Process(theOperand.Condition);
			return null;
		}
	}

	/// <summary>Makes a transformed copy of a criteria; each visit returns the new operator (by default a copy).</summary>
	public class AllalioBaseCriteriaTransformationVisitor : IClientCriteriaVisitor
	{
		/// <summary>The transformed criteria (null for null).</summary>
		public CriteriaOperator Process(CriteriaOperator criteria)
		{
			return ReferenceEquals(criteria, null) ? null : (CriteriaOperator)criteria.Accept(this);
		}

		private IEnumerable<CriteriaOperator> ProcessAll(IEnumerable<CriteriaOperator> operands)
		{
			return operands.Select(Process).ToList();
		}

		public virtual object Visit(BetweenOperator theOperator)
		{
			return new BetweenOperator(Process(theOperator.TestExpression), Process(theOperator.BeginExpression), Process(theOperator.EndExpression));
		}

		public virtual object Visit(BinaryOperator theOperator)
		{
			return new BinaryOperator(Process(theOperator.LeftOperand), Process(theOperator.RightOperand), theOperator.OperatorType);
		}

		public virtual object Visit(UnaryOperator theOperator)
		{
			return new UnaryOperator(theOperator.OperatorType, Process(theOperator.Operand));
		}

		public virtual object Visit(InOperator theOperator)
		{
			return new InOperator(Process(theOperator.LeftOperand), ProcessAll(theOperator.Operands));
		}

		public virtual object Visit(GroupOperator theOperator)
		{
			return new GroupOperator(theOperator.OperatorType, ProcessAll(theOperator.Operands));
		}

		public virtual object Visit(OperandValue theOperand)
		{
			return new OperandValue(theOperand.Value);
		}

		public virtual object Visit(FunctionOperator theOperator)
		{
			var copy = (FunctionOperator)theOperator.Clone();
			copy.Operands.Clear();
			copy.Operands.AddRange(ProcessAll(theOperator.Operands));
			return copy;
		}

		public virtual object Visit(OperandProperty theOperand)
		{
			return new OperandProperty(theOperand.PropertyName);
		}

		public virtual object Visit(AggregateOperand theOperand)
		{
			return new AggregateOperand((OperandProperty)Process(theOperand.CollectionProperty), Process(theOperand.AggregatedExpression),
				theOperand.AggregateType, Process(theOperand.Condition));
		}
	}
}
