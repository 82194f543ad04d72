// Stand-in for DevExpress Data.Filtering: a real criteria operator tree with Parse, ToString, &, |, And/Or
// and visitors. Written from the project's call sites; the text syntax is the usual "[Prop] = 'x' And ..." form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Linq;
using System.Text;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }
    public enum GroupOperatorType { And, Or }
    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }
    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single }
    public enum FunctionOperatorType
    {
        None, Custom, CustomNonDeterministic, Iif, IsNull, IsNullOrEmpty, Trim, Len, Substring, Upper, Lower, Concat,
        Ascii, Char, ToStr, Replace, Reverse, Insert, CharIndex, Remove, Abs, Sqr, Cos, Sin, Atn, Exp, Log, Rnd, Tan,
        Power, Sign, Round, Ceiling, Floor, Max, Min, Contains, StartsWith, EndsWith, GetDate, GetYear, GetMonth, GetDay,
        GetHour, GetMinute, GetSecond, GetDayOfWeek, GetDayOfYear, AddDays, AddMonths, AddYears, AddHours, AddMinutes,
        AddSeconds, Now, Today, UtcNow, ToInt, ToLong, ToFloat, ToDouble, ToDecimal, PadLeft, PadRight
    }

    /// <summary>Visits the operators every criteria tree may hold.</summary>
    public interface ICriteriaVisitor
    {
        object Visit(BetweenOperator theOperator);
        object Visit(BinaryOperator theOperator);
        object Visit(UnaryOperator theOperator);
        object Visit(InOperator theOperator);
        object Visit(GroupOperator theOperator);
        object Visit(OperandValue theOperand);
        object Visit(FunctionOperator theOperator);
    }

    /// <summary>Adds the operands that refer to properties of the filtered objects.</summary>
    public interface IClientCriteriaVisitor : ICriteriaVisitor
    {
        object Visit(OperandProperty theOperand);
        object Visit(AggregateOperand theOperand);
    }

    [Serializable]
    public abstract class CriteriaOperator
    {
        // Precedence used when printing: a child printed below the precedence its parent needs gets parentheses.
        internal const int PrecOr = 1, PrecAnd = 2, PrecNot = 3, PrecCompare = 4, PrecAdd = 5, PrecMul = 6, PrecUnary = 7, PrecPrimary = 8;
        internal abstract int Precedence { get; }
        internal abstract void Write(StringBuilder sb);

        public abstract object Accept(ICriteriaVisitor visitor);

        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (criteria == null || criteria.Trim().Length == 0) return null;
            return new CriteriaParser(criteria, parameters).ParseAll();
        }

        public static CriteriaOperator And(params CriteriaOperator[] operands) { return GroupOperator.Combine(GroupOperatorType.And, operands); }
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) { return GroupOperator.Combine(GroupOperatorType.And, operands); }
        public static CriteriaOperator Or(params CriteriaOperator[] operands) { return GroupOperator.Combine(GroupOperatorType.Or, operands); }
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) { return GroupOperator.Combine(GroupOperatorType.Or, operands); }

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) { return And(left, right); }
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) { return Or(left, right); }
        public static CriteriaOperator operator !(CriteriaOperator operand) { return ReferenceEquals(operand, null) ? null : new UnaryOperator(UnaryOperatorType.Not, operand); }

        /// <summary>The text of a criteria, or an empty string for null.</summary>
        public static string ToString(CriteriaOperator criteria) { return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString(); }

        public static bool CriterionEquals(CriteriaOperator left, CriteriaOperator right) { return Equals(left, right); }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as CriteriaOperator;
            return !ReferenceEquals(other, null) && other.ToString() == ToString();
        }

        public override int GetHashCode() { return ToString().GetHashCode(); }

        /// <summary>
        /// In this stub Clone re-parses the printed text, so any value that prints as quoted text,
        /// such as a TimeSpan or another object, comes back as a string, and an enum, which prints
        /// as its number, comes back as an int or long; DevExpress's Clone copies the operator tree
        /// and keeps each value as it was.
        /// </summary>
        public CriteriaOperator Clone() { return Parse(ToString()); }

        internal static void WriteChild(StringBuilder sb, CriteriaOperator child, int minPrecedence)
        {
            if (ReferenceEquals(child, null)) { sb.Append("null"); return; }
            if (child.Precedence < minPrecedence) { sb.Append('('); child.Write(sb); sb.Append(')'); }
            else child.Write(sb);
        }

        internal static CriteriaOperator ToOperand(object value)
        {
            var op = value as CriteriaOperator;
            return ReferenceEquals(op, null) ? new OperandValue(value) : op;
        }
    }

    /// <summary>Null-aware helpers used on criteria that may be null references.</summary>
    public static class CriteriaOperatorNullExtensions
    {
        public static bool IsNullReference(this CriteriaOperator criteria) { return ReferenceEquals(criteria, null); }
    }

    [Serializable]
    public class CriteriaOperatorCollection : List<CriteriaOperator>
    {
        public CriteriaOperatorCollection() { }
        public CriteriaOperatorCollection(IEnumerable<CriteriaOperator> items) : base(items) { }
    }

    [Serializable]
    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        internal override int Precedence { get { return PrecPrimary; } }
        internal override void Write(StringBuilder sb) { sb.Append('[').Append(PropertyName).Append(']'); }
        public override object Accept(ICriteriaVisitor visitor) { return ((IClientCriteriaVisitor)visitor).Visit(this); }
    }

    [Serializable]
    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public virtual object Value { get; set; }
        internal override int Precedence { get { return PrecPrimary; } }
        internal override void Write(StringBuilder sb) { sb.Append(FormatValue(Value)); }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }

        internal static string FormatValue(object value)
        {
            if (value == null || value is DBNull) return "null";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is char) return "'" + (value.ToString() == "'" ? "''" : value.ToString()) + "'c";
            if (value is bool) return (bool)value ? "True" : "False";
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            if (value is int || value is short || value is byte || value is sbyte || value is ushort)
                return Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            if (value is long || value is uint || value is ulong) return Convert.ToString(value, CultureInfo.InvariantCulture) + "L";
            if (value is decimal) return ((decimal)value).ToString(CultureInfo.InvariantCulture) + "m";
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture) + "f";
            if (value is double)
            {
                var s = ((double)value).ToString("R", CultureInfo.InvariantCulture);
                return s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) >= 0 ? s : s + ".0";
            }
            if (value is DateTime)
            {
                var d = (DateTime)value;
                if (d.TimeOfDay == TimeSpan.Zero) return "#" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "#";
                return "#" + d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "#";
            }
            if (value is DateTimeOffset) return FormatValue(((DateTimeOffset)value).DateTime);
            if (value is Guid) return "{" + ((Guid)value).ToString() + "}";
            if (value is TimeSpan) return "'" + ((TimeSpan)value).ToString() + "'";
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }

    [Serializable]
    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand; RightOperand = rightOperand; OperatorType = type;
        }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), ToOperand(value), type) { }
        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        internal static bool IsComparison(BinaryOperatorType t) { return t <= BinaryOperatorType.Like; }
        internal override int Precedence
        {
            get
            {
                if (IsComparison(OperatorType)) return PrecCompare;
                switch (OperatorType)
                {
                    case BinaryOperatorType.Multiply: case BinaryOperatorType.Divide: case BinaryOperatorType.Modulo: return PrecMul;
                    default: return PrecAdd;
                }
            }
        }
        internal static string Symbol(BinaryOperatorType t)
        {
            switch (t)
            {
                case BinaryOperatorType.Equal: return "=";
                case BinaryOperatorType.NotEqual: return "<>";
                case BinaryOperatorType.Greater: return ">";
                case BinaryOperatorType.Less: return "<";
                case BinaryOperatorType.LessOrEqual: return "<=";
                case BinaryOperatorType.GreaterOrEqual: return ">=";
                case BinaryOperatorType.Like: return "Like";
                case BinaryOperatorType.BitwiseAnd: return "&";
                case BinaryOperatorType.BitwiseOr: return "|";
                case BinaryOperatorType.BitwiseXor: return "^";
                case BinaryOperatorType.Divide: return "/";
                case BinaryOperatorType.Modulo: return "%";
                case BinaryOperatorType.Multiply: return "*";
                case BinaryOperatorType.Plus: return "+";
                default: return "-";
            }
        }
        internal override void Write(StringBuilder sb)
        {
            int p = Precedence;
            // Comparisons do not chain, so both sides must bind tighter; arithmetic is left associative.
            WriteChild(sb, LeftOperand, p == PrecCompare ? PrecAdd : p);
            sb.Append(' ').Append(Symbol(OperatorType)).Append(' ');
            WriteChild(sb, RightOperand, p == PrecCompare ? PrecAdd : p + 1);
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class GroupOperator : CriteriaOperator
    {
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public GroupOperator() { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            if (operands != null) this.operands.AddRange(operands);
        }
        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get { return operands; } }

        /// <summary>Joins the non-null operands; none gives null, one gives that operand, groups of the same kind are flattened.</summary>
        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands) { return Combine(type, (IEnumerable<CriteriaOperator>)operands); }
        public static CriteriaOperator Combine(GroupOperatorType type, CriteriaOperator left, CriteriaOperator right) { return Combine(type, new[] { left, right }); }
        public static CriteriaOperator Combine(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = new List<CriteriaOperator>();
            if (operands != null)
                foreach (var op in operands)
                {
                    if (ReferenceEquals(op, null)) continue;
                    var g = op as GroupOperator;
                    if (g != null && g.OperatorType == type) list.AddRange(g.Operands.Where(o => !ReferenceEquals(o, null)));
                    else if (g != null && g.Operands.Count(o => !ReferenceEquals(o, null)) == 0) continue;
                    else list.Add(op);
                }
            if (list.Count == 0) return null;
            if (list.Count == 1) return list[0];
            return new GroupOperator(type, list);
        }

        internal override int Precedence
        {
            get
            {
                var real = operands.Where(o => !ReferenceEquals(o, null)).ToList();
                if (real.Count == 1) return real[0].Precedence;
                return OperatorType == GroupOperatorType.And ? PrecAnd : PrecOr;
            }
        }
        internal override void Write(StringBuilder sb)
        {
            var real = operands.Where(o => !ReferenceEquals(o, null)).ToList();
            if (real.Count == 0) { sb.Append("True"); return; }
            string sep = OperatorType == GroupOperatorType.And ? " And " : " Or ";
            for (int i = 0; i < real.Count; i++)
            {
                if (i > 0) sb.Append(sep);
                // Nested groups are always wrapped, so "A And (B Or C)" and "A And (B And C)" keep their shape.
                WriteChild(sb, real[i], real[i] is GroupOperator && real.Count > 1 ? PrecPrimary : PrecNot);
            }
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand) { OperatorType = operatorType; Operand = operand; }
        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }
        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }
        internal override int Precedence
        {
            get
            {
                switch (OperatorType)
                {
                    case UnaryOperatorType.Not: return PrecNot;
                    case UnaryOperatorType.IsNull: return PrecCompare;
                    default: return PrecUnary;
                }
            }
        }
        internal override void Write(StringBuilder sb)
        {
            switch (OperatorType)
            {
                case UnaryOperatorType.Not:
                    sb.Append("Not "); WriteChild(sb, Operand, PrecPrimary); break;
                case UnaryOperatorType.IsNull:
                    WriteChild(sb, Operand, PrecAdd); sb.Append(" Is Null"); break;
                case UnaryOperatorType.Minus: sb.Append('-'); WriteChild(sb, Operand, PrecUnary); break;
                case UnaryOperatorType.Plus: sb.Append('+'); WriteChild(sb, Operand, PrecUnary); break;
                default: sb.Append('~'); WriteChild(sb, Operand, PrecUnary); break;
            }
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class NotOperator : UnaryOperator
    {
        public NotOperator() : base(UnaryOperatorType.Not, (CriteriaOperator)null) { }
        public NotOperator(CriteriaOperator operand) : base(UnaryOperatorType.Not, operand) { }
    }

    [Serializable]
    public class NullOperator : UnaryOperator
    {
        public NullOperator() : base(UnaryOperatorType.IsNull, (CriteriaOperator)null) { }
        public NullOperator(string propertyName) : base(UnaryOperatorType.IsNull, propertyName) { }
        public NullOperator(CriteriaOperator operand) : base(UnaryOperatorType.IsNull, operand) { }
    }

    [Serializable]
    public class InOperator : CriteriaOperator
    {
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public InOperator() { }
        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands) : this(leftOperand, (IEnumerable<CriteriaOperator>)operands) { }
        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            if (operands != null) this.operands.AddRange(operands);
        }
        /// <summary>"[propertyName] In (values...)"; each value becomes an OperandValue unless it already is a criteria.</summary>
        public InOperator(string propertyName, IEnumerable values)
        {
            LeftOperand = new OperandProperty(propertyName);
            if (values != null) foreach (var v in values) operands.Add(ToOperand(v));
        }
        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperatorCollection Operands { get { return operands; } }
        internal override int Precedence { get { return PrecCompare; } }
        internal override void Write(StringBuilder sb)
        {
            WriteChild(sb, LeftOperand, PrecAdd);
            sb.Append(" In (");
            for (int i = 0; i < operands.Count; i++)
            {
                if (i > 0) sb.Append(", ");
                WriteChild(sb, operands[i], PrecOr);
            }
            sb.Append(')');
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }
        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression; BeginExpression = beginExpression; EndExpression = endExpression;
        }
        public BetweenOperator(string testPropertyName, object beginValue, object endValue)
            : this(new OperandProperty(testPropertyName), ToOperand(beginValue), ToOperand(endValue)) { }
        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }
        internal override int Precedence { get { return PrecCompare; } }
        internal override void Write(StringBuilder sb)
        {
            WriteChild(sb, TestExpression, PrecAdd);
            sb.Append(" Between(");
            WriteChild(sb, BeginExpression, PrecOr);
            sb.Append(", ");
            WriteChild(sb, EndExpression, PrecOr);
            sb.Append(')');
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    [Serializable]
    public class FunctionOperator : CriteriaOperator
    {
        readonly CriteriaOperatorCollection operands = new CriteriaOperatorCollection();
        public FunctionOperator() { }
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }
        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            if (operands != null) this.operands.AddRange(operands);
        }
        /// <summary>A custom function: the first operand holds the function name.</summary>
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new OperandValue(customFunctionName) }.Concat(operands ?? new CriteriaOperator[0])) { }
        public FunctionOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get { return operands; } }
        internal override int Precedence { get { return PrecPrimary; } }
        internal override void Write(StringBuilder sb)
        {
            IEnumerable<CriteriaOperator> args = operands;
            if (OperatorType == FunctionOperatorType.Custom || OperatorType == FunctionOperatorType.CustomNonDeterministic)
            {
                var name = operands.Count > 0 ? operands[0] as OperandValue : null;
                sb.Append(name != null ? Convert.ToString(name.Value, CultureInfo.InvariantCulture) : "Custom");
                args = operands.Skip(1);
            }
            else sb.Append(OperatorType);
            sb.Append('(');
            bool first = true;
            foreach (var a in args)
            {
                if (!first) sb.Append(", ");
                first = false;
                WriteChild(sb, a, PrecOr);
            }
            sb.Append(')');
        }
        public override object Accept(ICriteriaVisitor visitor) { return visitor.Visit(this); }
    }

    /// <summary>An aggregate over a collection property ("[Items][cond].Sum([X])") or over the whole set ("Sum([X])").</summary>
    [Serializable]
    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand() { }
        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition)
        {
            CollectionProperty = collectionProperty; AggregatedExpression = aggregatedExpression; AggregateType = type; Condition = condition;
        }
        public AggregateOperand(string collectionProperty, Aggregate type)
            : this(new OperandProperty(collectionProperty), null, type, null) { }
        public OperandProperty CollectionProperty { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }
        public Aggregate AggregateType { get; set; }
        public CriteriaOperator Condition { get; set; }
        public bool IsTopLevel { get { return ReferenceEquals(CollectionProperty, null); } }
        internal override int Precedence { get { return PrecPrimary; } }
        internal override void Write(StringBuilder sb)
        {
            if (!IsTopLevel)
            {
                CollectionProperty.Write(sb);
                if (!ReferenceEquals(Condition, null)) { sb.Append('['); Condition.Write(sb); sb.Append(']'); }
                sb.Append('.');
            }
            sb.Append(AggregateType).Append('(');
            if (!ReferenceEquals(AggregatedExpression, null)) WriteChild(sb, AggregatedExpression, PrecOr);
            sb.Append(')');
        }
        public override object Accept(ICriteriaVisitor visitor) { return ((IClientCriteriaVisitor)visitor).Visit(this); }
    }

    /// <summary>Raised when a criteria text cannot be read.</summary>
    [Serializable]
    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
    }

    /// <summary>Recursive descent reader for the text that ToString writes (keywords are case-insensitive).</summary>
    internal sealed class CriteriaParser
    {
        enum T { End, Ident, Prop, Value, Param, Op, LParen, RParen, LBracket, RBracket, Comma, Dot }
        struct Tok { public T Kind; public string Text; public object Value; }

        readonly List<Tok> toks = new List<Tok>();
        readonly object[] parameters;
        int pos, paramIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            this.parameters = parameters ?? new object[0];
            Tokenize(text);
        }

        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            if (Peek.Kind != T.End) throw new CriteriaParserException("Unexpected '" + Peek.Text + "' in criteria");
            return result;
        }

        Tok Peek { get { return toks[pos]; } }
        Tok Next() { return toks[pos++]; }
        bool IsWord(string word) { return Peek.Kind == T.Ident && string.Equals(Peek.Text, word, StringComparison.OrdinalIgnoreCase); }
        bool IsWordAt(int offset, string word)
        {
            var t = toks[Math.Min(pos + offset, toks.Count - 1)];
            return t.Kind == T.Ident && string.Equals(t.Text, word, StringComparison.OrdinalIgnoreCase);
        }
        bool IsOp(string op) { return Peek.Kind == T.Op && Peek.Text == op; }
        void Expect(T kind, string what)
        {
            if (Peek.Kind != kind) throw new CriteriaParserException("Expected " + what + " but found '" + Peek.Text + "'");
            pos++;
        }

        CriteriaOperator ParseOr()
        {
            var left = ParseAnd();
            var list = new List<CriteriaOperator> { left };
            while (IsWord("Or") || IsOp("||")) { pos++; list.Add(ParseAnd()); }
            return list.Count == 1 ? left : new GroupOperator(GroupOperatorType.Or, list);
        }

        CriteriaOperator ParseAnd()
        {
            var left = ParseNot();
            var list = new List<CriteriaOperator> { left };
            while (IsWord("And") || IsOp("&&")) { pos++; list.Add(ParseNot()); }
            return list.Count == 1 ? left : new GroupOperator(GroupOperatorType.And, list);
        }

        CriteriaOperator ParseNot()
        {
            if (IsWord("Not") || IsOp("!")) { pos++; return new UnaryOperator(UnaryOperatorType.Not, ParseNot()); }
            return ParseComparison();
        }

        CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            if (Peek.Kind == T.Op)
            {
                BinaryOperatorType? t = null;
                switch (Peek.Text)
                {
                    case "=": case "==": t = BinaryOperatorType.Equal; break;
                    case "<>": case "!=": t = BinaryOperatorType.NotEqual; break;
                    case "<": t = BinaryOperatorType.Less; break;
                    case "<=": t = BinaryOperatorType.LessOrEqual; break;
                    case ">": t = BinaryOperatorType.Greater; break;
                    case ">=": t = BinaryOperatorType.GreaterOrEqual; break;
                }
                if (t != null) { pos++; return new BinaryOperator(left, ParseAdditive(), t.Value); }
            }
            if (IsWord("Like")) { pos++; return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like); }
            if (IsWord("Is"))
            {
                pos++;
                bool not = false;
                if (IsWord("Not")) { pos++; not = true; }
                if (!IsWord("Null")) throw new CriteriaParserException("Expected Null after Is");
                pos++;
                CriteriaOperator res = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? new UnaryOperator(UnaryOperatorType.Not, res) : res;
            }
            bool negate = false;
            if (IsWord("Not") && (IsWordAt(1, "In") || IsWordAt(1, "Between"))) { pos++; negate = true; }
            CriteriaOperator result = null;
            if (IsWord("In"))
            {
                pos++;
                Expect(T.LParen, "(");
                var items = new List<CriteriaOperator>();
                if (Peek.Kind != T.RParen)
                {
                    items.Add(ParseOr());
                    while (Peek.Kind == T.Comma) { pos++; items.Add(ParseOr()); }
                }
                Expect(T.RParen, ")");
                result = new InOperator(left, items);
            }
            else if (IsWord("Between"))
            {
                pos++;
                Expect(T.LParen, "(");
                var begin = ParseOr();
                Expect(T.Comma, ",");
                var end = ParseOr();
                Expect(T.RParen, ")");
                result = new BetweenOperator(left, begin, end);
            }
            if (result == null) return left;
            return negate ? new UnaryOperator(UnaryOperatorType.Not, result) : result;
        }

        CriteriaOperator ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (Peek.Kind == T.Op && (Peek.Text == "+" || Peek.Text == "-" || Peek.Text == "&" || Peek.Text == "|" || Peek.Text == "^"))
            {
                var op = Next().Text;
                var t = op == "+" ? BinaryOperatorType.Plus : op == "-" ? BinaryOperatorType.Minus : op == "&" ? BinaryOperatorType.BitwiseAnd
                    : op == "|" ? BinaryOperatorType.BitwiseOr : BinaryOperatorType.BitwiseXor;
                left = new BinaryOperator(left, ParseMultiplicative(), t);
            }
            return left;
        }

        CriteriaOperator ParseMultiplicative()
        {
            var left = ParseUnary();
            while (Peek.Kind == T.Op && (Peek.Text == "*" || Peek.Text == "/" || Peek.Text == "%"))
            {
                var op = Next().Text;
                var t = op == "*" ? BinaryOperatorType.Multiply : op == "/" ? BinaryOperatorType.Divide : BinaryOperatorType.Modulo;
                left = new BinaryOperator(left, ParseUnary(), t);
            }
            return left;
        }

        CriteriaOperator ParseUnary()
        {
            if (IsOp("-"))
            {
                pos++;
                var operand = ParseUnary();
                var v = operand as OperandValue;
                if (v != null && v.Value != null && IsNumber(v.Value)) return new OperandValue(Negate(v.Value));
                return new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            if (IsOp("+")) { pos++; return new UnaryOperator(UnaryOperatorType.Plus, ParseUnary()); }
            if (IsOp("~")) { pos++; return new UnaryOperator(UnaryOperatorType.BitwiseNot, ParseUnary()); }
            return ParsePrimary();
        }

        static bool IsNumber(object v) { return v is int || v is long || v is double || v is decimal || v is float; }
        static object Negate(object v)
        {
            if (v is int) return -(int)v;
            if (v is long) return -(long)v;
            if (v is double) return -(double)v;
            if (v is float) return -(float)v;
            return -(decimal)v;
        }

        CriteriaOperator ParsePrimary()
        {
            var t = Next();
            switch (t.Kind)
            {
                case T.LParen:
                    {
                        var inner = ParseOr();
                        Expect(T.RParen, ")");
                        return inner;
                    }
                case T.Value: return new OperandValue(t.Value);
                case T.Param:
                    {
                        object value = paramIndex < parameters.Length ? parameters[paramIndex] : null;
                        paramIndex++;
                        return CriteriaOperator.ToOperand(value);
                    }
                case T.Prop:
                    return ParsePropertyTail(new OperandProperty(t.Text));
                case T.Ident:
                    {
                        string name = t.Text;
                        if (string.Equals(name, "True", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                        if (string.Equals(name, "False", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                        if (string.Equals(name, "null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                        if (Peek.Kind == T.LParen)
                        {
                            pos++;
                            var args = new List<CriteriaOperator>();
                            if (Peek.Kind != T.RParen)
                            {
                                args.Add(ParseOr());
                                while (Peek.Kind == T.Comma) { pos++; args.Add(ParseOr()); }
                            }
                            Expect(T.RParen, ")");
                            Aggregate agg;
                            if (TryAggregate(name, out agg)) return new AggregateOperand(null, args.FirstOrDefault(), agg, null);
                            FunctionOperatorType ft;
                            if (Enum.TryParse(name, true, out ft) && ft != FunctionOperatorType.None && ft != FunctionOperatorType.Custom && ft != FunctionOperatorType.CustomNonDeterministic)
                                return new FunctionOperator(ft, args);
                            return new FunctionOperator(name, args.ToArray());
                        }
                        return ParsePropertyTail(new OperandProperty(name));
                    }
                default:
                    throw new CriteriaParserException("Unexpected '" + t.Text + "' in criteria");
            }
        }

        static bool TryAggregate(string name, out Aggregate agg)
        {
            foreach (Aggregate a in Enum.GetValues(typeof(Aggregate)))
                if (string.Equals(a.ToString(), name, StringComparison.OrdinalIgnoreCase)) { agg = a; return true; }
            agg = Aggregate.Count;
            return false;
        }

        /// <summary>Reads an optional "[condition]" and ".Aggregate(expr)" after a collection property.</summary>
        CriteriaOperator ParsePropertyTail(OperandProperty property)
        {
            CriteriaOperator condition = null;
            int save = pos;
            if (Peek.Kind == T.LBracket)
            {
                pos++;
                condition = Peek.Kind == T.RBracket ? null : ParseOr();
                Expect(T.RBracket, "]");
            }
            if (Peek.Kind == T.Dot && toks[pos + 1].Kind == T.Ident)
            {
                Aggregate agg;
                if (TryAggregate(toks[pos + 1].Text, out agg))
                {
                    pos += 2;
                    CriteriaOperator expr = null;
                    if (Peek.Kind == T.LParen)
                    {
                        pos++;
                        if (Peek.Kind != T.RParen) expr = ParseOr();
                        Expect(T.RParen, ")");
                    }
                    return new AggregateOperand(property, expr, agg, condition);
                }
            }
            if (condition != null || pos != save)
                return new AggregateOperand(property, null, Aggregate.Exists, condition);
            return property;
        }

        void Tokenize(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '[')
                {
                    // A bracket directly after a property is a collection condition, otherwise it names a property.
                    bool condition = toks.Count > 0 && (toks[toks.Count - 1].Kind == T.Prop || (toks[toks.Count - 1].Kind == T.Ident && !IsKeyword(toks[toks.Count - 1].Text)));
                    if (condition) { Add(T.LBracket, "["); i++; continue; }
                    int end = s.IndexOf(']', i + 1);
                    if (end < 0) throw new CriteriaParserException("Missing ] in criteria");
                    Add(T.Prop, s.Substring(i + 1, end - i - 1));
                    i = end + 1;
                    continue;
                }
                if (c == ']') { Add(T.RBracket, "]"); i++; continue; }
                if (c == '(') { Add(T.LParen, "("); i++; continue; }
                if (c == ')') { Add(T.RParen, ")"); i++; continue; }
                if (c == ',') { Add(T.Comma, ","); i++; continue; }
                if (c == '?')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    Add(T.Param, "?");
                    continue;
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new CriteriaParserException("Unterminated string in criteria");
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    if (i < s.Length && (s[i] == 'c' || s[i] == 'C') && sb.Length == 1 && (i + 1 >= s.Length || !char.IsLetterOrDigit(s[i + 1])))
                    {
                        i++;
                        AddValue(sb[0]);
                    }
                    else AddValue(sb.ToString());
                    continue;
                }
                if (c == '#')
                {
                    int end = s.IndexOf('#', i + 1);
                    if (end < 0) throw new CriteriaParserException("Unterminated date in criteria");
                    AddValue(DateTime.Parse(s.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture));
                    i = end + 1;
                    continue;
                }
                if (c == '{')
                {
                    int end = s.IndexOf('}', i + 1);
                    if (end < 0) throw new CriteriaParserException("Unterminated guid in criteria");
                    AddValue(new Guid(s.Substring(i + 1, end - i - 1)));
                    i = end + 1;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                    }
                    string num = s.Substring(start, i - start);
                    char suffix = i < s.Length ? char.ToLowerInvariant(s[i]) : '\0';
                    if (suffix != '\0' && "lmfd".IndexOf(suffix) >= 0 && (i + 1 >= s.Length || !char.IsLetterOrDigit(s[i + 1]))) i++;
                    else suffix = '\0';
                    AddValue(ParseNumber(num, suffix));
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    // Unbracketed names may be dotted paths ("Customer.Name"), but ".Sum(" after a name starts an aggregate.
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || (s[i] == '.' && i + 1 < s.Length && (char.IsLetter(s[i + 1]) || s[i + 1] == '_') && !IsAggregateCall(s, i + 1))))
                        i++;
                    Add(T.Ident, s.Substring(start, i - start));
                    continue;
                }
                if (c == '.') { Add(T.Dot, "."); i++; continue; }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "==" || two == "&&" || two == "||") { Add(T.Op, two); i += 2; continue; }
                if ("=<>+-*/%!~&|^".IndexOf(c) >= 0) { Add(T.Op, c.ToString()); i++; continue; }
                throw new CriteriaParserException("Unexpected character '" + c + "' in criteria");
            }
            Add(T.End, "<end>");
        }

        static bool IsKeyword(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "and": case "or": case "not": case "is": case "null": case "in": case "between": case "like": case "true": case "false": return true;
                default: return false;
            }
        }

        static bool IsAggregateCall(string s, int start)
        {
            int i = start;
            while (i < s.Length && char.IsLetter(s[i])) i++;
            Aggregate agg;
            if (!TryAggregate(s.Substring(start, i - start), out agg)) return false;
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            return i < s.Length && s[i] == '(';
        }

        static object ParseNumber(string num, char suffix)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (suffix)
            {
                case 'l': return long.Parse(num, inv);
                case 'm': return decimal.Parse(num, NumberStyles.Float, inv);
                case 'f': return float.Parse(num, NumberStyles.Float, inv);
                case 'd': return double.Parse(num, NumberStyles.Float, inv);
            }
            if (num.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0) return double.Parse(num, NumberStyles.Float, inv);
            int iv;
            if (int.TryParse(num, NumberStyles.Integer, inv, out iv)) return iv;
            long lv;
            if (long.TryParse(num, NumberStyles.Integer, inv, out lv)) return lv;
            return decimal.Parse(num, inv);
        }

        void Add(T kind, string text) { toks.Add(new Tok { Kind = kind, Text = text }); }
        void AddValue(object value) { toks.Add(new Tok { Kind = T.Value, Text = Convert.ToString(value, CultureInfo.InvariantCulture), Value = value }); }
    }

    /// <summary>
    /// Evaluates a criteria against objects. Property names are looked up in the given descriptors first, then on the
    /// object itself (dotted names walk nested properties). Fit tells whether an object satisfies the criteria.
    /// </summary>
    public class ExpressionEvaluator
    {
        readonly PropertyDescriptorCollection descriptors;
        readonly CriteriaOperator criteria;
        readonly bool caseSensitive;

        public ExpressionEvaluator(PropertyDescriptorCollection descriptors, CriteriaOperator criteria) : this(descriptors, criteria, true) { }
        public ExpressionEvaluator(PropertyDescriptorCollection descriptors, string criteria) : this(descriptors, CriteriaOperator.Parse(criteria), true) { }
        public ExpressionEvaluator(PropertyDescriptorCollection descriptors, CriteriaOperator criteria, bool caseSensitive)
        {
            this.descriptors = descriptors; this.criteria = criteria; this.caseSensitive = caseSensitive;
        }

        public object Evaluate(object theObject) { return ReferenceEquals(criteria, null) ? null : criteria.Accept(new Visitor(this, theObject)); }
        public bool Fit(object theObject) { return ReferenceEquals(criteria, null) || ToBool(Evaluate(theObject)); }

        internal object GetValue(object obj, string path, bool useDescriptors)
        {
            if (obj == null || string.IsNullOrEmpty(path)) return null;
            PropertyDescriptor whole = useDescriptors && descriptors != null ? descriptors.Find(path, true) : null;
            if (whole != null) return whole.GetValue(obj);
            object current = obj;
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length && current != null && !(current is DBNull); i++)
            {
                var dict = current as IDictionary;
                PropertyDescriptor pd = i == 0 && useDescriptors && descriptors != null ? descriptors.Find(parts[i], true) : null;
                if (pd == null && dict == null) pd = TypeDescriptor.GetProperties(current).Find(parts[i], true);
                if (pd != null) current = pd.GetValue(current);
                else if (dict != null) current = dict.Contains(parts[i]) ? dict[parts[i]] : null;
                else return null;
            }
            return current is DBNull ? null : current;
        }

        static bool ToBool(object v) { return v is bool && (bool)v; }
        static bool IsNumeric(object v) { return v is int || v is long || v is short || v is byte || v is sbyte || v is ushort || v is uint || v is ulong || v is decimal || v is double || v is float; }
        static bool IsIntegral(object v) { return IsNumeric(v) && !(v is double || v is float); }

        internal int Compare(object a, object b)
        {
            if (a == null && b == null) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            if (IsNumeric(a) && IsNumeric(b))
                return IsIntegral(a) && IsIntegral(b) ? Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b)) : Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (a is Enum || b is Enum)
            {
                if (IsNumeric(a) || IsNumeric(b) || (a is Enum && b is Enum)) return Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
            }
            if (a is string || b is string)
            {
                if (a is Guid || b is Guid || a is Enum || b is Enum || !(a is string && b is string))
                    return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), !caseSensitive, CultureInfo.InvariantCulture);
                return string.Compare((string)a, (string)b, !caseSensitive, CultureInfo.CurrentCulture);
            }
            if (a.GetType() != b.GetType())
            {
                try { if (b is IConvertible) b = Convert.ChangeType(b, a.GetType(), CultureInfo.InvariantCulture); } catch (Exception) { }
            }
            var ca = a as IComparable;
            if (ca != null && a.GetType() == b.GetType()) return ca.CompareTo(b);
            if (a.Equals(b) || b.Equals(a)) return 0;
            return string.Compare(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }

        internal bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a.Equals(b) || b.Equals(a)) return true;
            if (a.GetType() == b.GetType() && !(a is string)) return false;
            return Compare(a, b) == 0;
        }

        static object Arithmetic(object a, object b, BinaryOperatorType op)
        {
            if (a == null || b == null) return null;
            if (op == BinaryOperatorType.Plus && (a is string || b is string)) return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
            if (a is DateTime && b is TimeSpan) return op == BinaryOperatorType.Minus ? (DateTime)a - (TimeSpan)b : (DateTime)a + (TimeSpan)b;
            if (a is DateTime && b is DateTime && op == BinaryOperatorType.Minus) return (DateTime)a - (DateTime)b;
            if (IsIntegral(a) && IsIntegral(b) && op >= BinaryOperatorType.BitwiseAnd && op <= BinaryOperatorType.BitwiseXor)
            {
                long x = Convert.ToInt64(a), y = Convert.ToInt64(b);
                return op == BinaryOperatorType.BitwiseAnd ? x & y : op == BinaryOperatorType.BitwiseOr ? x | y : x ^ y;
            }
            if (IsIntegral(a) && IsIntegral(b) || a is decimal || b is decimal)
            {
                decimal x = Convert.ToDecimal(a), y = Convert.ToDecimal(b);
                switch (op)
                {
                    case BinaryOperatorType.Plus: return x + y;
                    case BinaryOperatorType.Minus: return x - y;
                    case BinaryOperatorType.Multiply: return x * y;
                    case BinaryOperatorType.Divide: return y == 0 ? (object)null : x / y;
                    case BinaryOperatorType.Modulo: return y == 0 ? (object)null : x % y;
                }
            }
            double dx = Convert.ToDouble(a), dy = Convert.ToDouble(b);
            switch (op)
            {
                case BinaryOperatorType.Plus: return dx + dy;
                case BinaryOperatorType.Minus: return dx - dy;
                case BinaryOperatorType.Multiply: return dx * dy;
                case BinaryOperatorType.Divide: return dx / dy;
                default: return dx % dy;
            }
        }

        internal bool Like(object value, object pattern)
        {
            if (value == null || pattern == null) return false;
            var rx = "^" + Regex.Escape(pattern.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value.ToString(), rx, caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        sealed class Visitor : IClientCriteriaVisitor
        {
            readonly ExpressionEvaluator owner;
            readonly object context;
            readonly bool top;
            public Visitor(ExpressionEvaluator owner, object context, bool top = true) { this.owner = owner; this.context = context; this.top = top; }

            object Eval(CriteriaOperator op) { return ReferenceEquals(op, null) ? null : op.Accept(this); }
            StringComparison Cmp { get { return owner.caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase; } }

            public object Visit(OperandProperty theOperand) { return owner.GetValue(context, theOperand.PropertyName, top); }
            public object Visit(OperandValue theOperand) { var v = theOperand.Value; return v is DBNull ? null : v; }

            public object Visit(BinaryOperator theOperator)
            {
                object l = Eval(theOperator.LeftOperand), r = Eval(theOperator.RightOperand);
                switch (theOperator.OperatorType)
                {
                    case BinaryOperatorType.Equal: return owner.AreEqual(l, r);
                    case BinaryOperatorType.NotEqual: return !owner.AreEqual(l, r);
                    case BinaryOperatorType.Greater: return l != null && r != null && owner.Compare(l, r) > 0;
                    case BinaryOperatorType.GreaterOrEqual: return l != null && r != null && owner.Compare(l, r) >= 0;
                    case BinaryOperatorType.Less: return l != null && r != null && owner.Compare(l, r) < 0;
                    case BinaryOperatorType.LessOrEqual: return l != null && r != null && owner.Compare(l, r) <= 0;
                    case BinaryOperatorType.Like: return owner.Like(l, r);
                    default: return Arithmetic(l, r, theOperator.OperatorType);
                }
            }

            public object Visit(GroupOperator theOperator)
            {
                bool and = theOperator.OperatorType == GroupOperatorType.And;
                foreach (var op in theOperator.Operands)
                {
                    if (ReferenceEquals(op, null)) continue;
                    bool v = ToBool(Eval(op));
                    if (and && !v) return false;
                    if (!and && v) return true;
                }
                return and;
            }

            public object Visit(UnaryOperator theOperator)
            {
                var v = Eval(theOperator.Operand);
                switch (theOperator.OperatorType)
                {
                    case UnaryOperatorType.Not: return !ToBool(v);
                    case UnaryOperatorType.IsNull: return v == null;
                    case UnaryOperatorType.Minus: return v == null ? null : Arithmetic(0, v, BinaryOperatorType.Minus);
                    case UnaryOperatorType.BitwiseNot: return v == null ? (object)null : ~Convert.ToInt64(v);
                    default: return v;
                }
            }

            public object Visit(InOperator theOperator)
            {
                var v = Eval(theOperator.LeftOperand);
                return theOperator.Operands.Any(o => owner.AreEqual(v, Eval(o)));
            }

            public object Visit(BetweenOperator theOperator)
            {
                object v = Eval(theOperator.TestExpression), b = Eval(theOperator.BeginExpression), e = Eval(theOperator.EndExpression);
                return v != null && b != null && e != null && owner.Compare(v, b) >= 0 && owner.Compare(v, e) <= 0;
            }

            public object Visit(AggregateOperand theOperand)
            {
                var collection = theOperand.IsTopLevel ? null : owner.GetValue(context, theOperand.CollectionProperty.PropertyName, top) as IEnumerable;
                if (collection == null) return theOperand.AggregateType == Aggregate.Count ? (object)0 : theOperand.AggregateType == Aggregate.Exists ? (object)false : null;
                var items = collection.Cast<object>().Where(i => ReferenceEquals(theOperand.Condition, null) || ToBool(theOperand.Condition.Accept(new Visitor(owner, i, false)))).ToList();
                Func<object, object> value = i => ReferenceEquals(theOperand.AggregatedExpression, null) ? i : theOperand.AggregatedExpression.Accept(new Visitor(owner, i, false));
                switch (theOperand.AggregateType)
                {
                    case Aggregate.Exists: return items.Count > 0;
                    case Aggregate.Count: return items.Count;
                    case Aggregate.Single: return items.Count == 1 ? value(items[0]) : null;
                    case Aggregate.Max: return items.Select(value).Where(v => v != null).OrderByDescending(v => v, Comparer<object>.Create(owner.Compare)).FirstOrDefault();
                    case Aggregate.Min: return items.Select(value).Where(v => v != null).OrderBy(v => v, Comparer<object>.Create(owner.Compare)).FirstOrDefault();
                    default:
                        var nums = items.Select(value).Where(v => v != null).Select(v => Convert.ToDecimal(v)).ToList();
                        if (theOperand.AggregateType == Aggregate.Sum) return nums.Sum();
                        return nums.Count == 0 ? (object)null : nums.Average();
                }
            }

            public object Visit(FunctionOperator theOperator)
            {
                var args = theOperator.Operands.Select(Eval).ToList();
                Func<int, string> s = i => i < args.Count && args[i] != null ? Convert.ToString(args[i], CultureInfo.CurrentCulture) : null;
                switch (theOperator.OperatorType)
                {
                    case FunctionOperatorType.Iif:
                        for (int i = 0; i + 1 < args.Count; i += 2) if (ToBool(args[i])) return args[i + 1];
                        return args.Count % 2 == 1 ? args[args.Count - 1] : null;
                    case FunctionOperatorType.IsNull: return args.Count == 1 ? (object)(args[0] == null) : args[0] ?? (args.Count > 1 ? args[1] : null);
                    case FunctionOperatorType.IsNullOrEmpty: return string.IsNullOrEmpty(s(0));
                    case FunctionOperatorType.Trim: return s(0) == null ? null : s(0).Trim();
                    case FunctionOperatorType.Len: return s(0) == null ? (object)null : s(0).Length;
                    case FunctionOperatorType.Upper: return s(0) == null ? null : s(0).ToUpper();
                    case FunctionOperatorType.Lower: return s(0) == null ? null : s(0).ToLower();
                    case FunctionOperatorType.Concat: return string.Concat(args.Select(a => Convert.ToString(a, CultureInfo.CurrentCulture)));
                    case FunctionOperatorType.ToStr: return s(0);
                    case FunctionOperatorType.Contains: return s(0) != null && s(1) != null && s(0).IndexOf(s(1), Cmp) >= 0;
                    case FunctionOperatorType.StartsWith: return s(0) != null && s(1) != null && s(0).StartsWith(s(1), Cmp);
                    case FunctionOperatorType.EndsWith: return s(0) != null && s(1) != null && s(0).EndsWith(s(1), Cmp);
                    case FunctionOperatorType.Substring:
                        if (s(0) == null) return null;
                        int start = Math.Min(Convert.ToInt32(args[1]), s(0).Length);
                        return args.Count > 2 ? s(0).Substring(start, Math.Min(Convert.ToInt32(args[2]), s(0).Length - start)) : s(0).Substring(start);
                    case FunctionOperatorType.Abs: return args[0] == null ? null : (object)Math.Abs(Convert.ToDecimal(args[0]));
                    case FunctionOperatorType.Round: return args[0] == null ? null : (object)Math.Round(Convert.ToDecimal(args[0]), args.Count > 1 ? Convert.ToInt32(args[1]) : 0);
                    case FunctionOperatorType.Now: case FunctionOperatorType.GetDate: return args.Count > 0 && args[0] is DateTime ? (object)((DateTime)args[0]).Date : DateTime.Now;
                    case FunctionOperatorType.UtcNow: return DateTime.UtcNow;
                    case FunctionOperatorType.Today: return DateTime.Today;
                    case FunctionOperatorType.AddDays: return args[0] is DateTime ? (object)((DateTime)args[0]).AddDays(Convert.ToDouble(args[1])) : null;
                    case FunctionOperatorType.AddMonths: return args[0] is DateTime ? (object)((DateTime)args[0]).AddMonths(Convert.ToInt32(args[1])) : null;
                    case FunctionOperatorType.AddYears: return args[0] is DateTime ? (object)((DateTime)args[0]).AddYears(Convert.ToInt32(args[1])) : null;
                    case FunctionOperatorType.GetYear: return args[0] is DateTime ? (object)((DateTime)args[0]).Year : null;
                    case FunctionOperatorType.GetMonth: return args[0] is DateTime ? (object)((DateTime)args[0]).Month : null;
                    case FunctionOperatorType.GetDay: return args[0] is DateTime ? (object)((DateTime)args[0]).Day : null;
                    case FunctionOperatorType.Max: return owner.Compare(args[0], args[1]) >= 0 ? args[0] : args[1];
                    case FunctionOperatorType.Min: return owner.Compare(args[0], args[1]) <= 0 ? args[0] : args[1];
                    // Every function not listed above, such as AddHours, GetHour, Replace, PadLeft
                    // or the math functions like Power and Sqr, throws NotSupportedException in
                    // this stub, whereas the DevExpress evaluator computes all of its built-in
                    // functions.
                    default: throw new NotSupportedException("Function " + theOperator.OperatorType + " is not supported by the evaluator");
                }
            }
        }
    }
}
