// Stand-in for the maker's framework: value types kept in data objects and grid cells (lookup values, enum values,
// images, entity references) and the validation error container.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio.Components.Data;

namespace Allalio.Components.Data
{
	/// <summary>A key with its display text (for combo boxes and lookup cells). Equal when the keys are equal (also to the bare key).</summary>
	[Serializable]
	public struct AllalioLookupValue : IComparable, IEquatable<AllalioLookupValue>
	{
		public static readonly AllalioLookupValue Empty = new AllalioLookupValue();

		private readonly object id;
		private readonly string displayText;

		public AllalioLookupValue(object id, string displayText)
		{
			this.id = id is DBNull ? null : id;
			this.displayText = displayText;
		}

		public object Id
		{
			get { return id; }
		}

		public string DisplayText
		{
			get { return displayText ?? string.Empty; }
		}

		/// <summary>The key converted to T.</summary>
		public T ToId<T>()
		{
			return id.As<T>();
		}

		/// <summary>True when there is no key (null or an empty Guid).</summary>
		public bool IsEmpty
		{
			get { return id == null || (id is Guid && (Guid)id == Guid.Empty); }
		}

		/// <summary>True when the key is null.</summary>
		public bool IsNull
		{
			get { return id == null; }
		}

		public bool Equals(AllalioLookupValue other)
		{
			return (IsEmpty && other.IsEmpty) || Equals(id, other.id);
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioLookupValue ? Equals((AllalioLookupValue)obj) : !IsNull && Equals(id, obj);
		}

		public override int GetHashCode()
		{
			return IsEmpty ? 0 : id.GetHashCode();
		}

		public static bool operator ==(AllalioLookupValue a, AllalioLookupValue b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioLookupValue a, AllalioLookupValue b)
		{
			return !a.Equals(b);
		}

		/// <summary>By display text; values of one text but other keys of one comparable type by their keys.</summary>
		public int CompareTo(object obj)
		{
			var result = string.Compare(DisplayText, obj is AllalioLookupValue ? ((AllalioLookupValue)obj).DisplayText : null, StringComparison.CurrentCulture);
			var other = obj is AllalioLookupValue ? ((AllalioLookupValue)obj).id : null;
			return result != 0 || !(id is IComparable) || other == null || id.GetType() != other.GetType() ? result : ((IComparable)id).CompareTo(other);
		}

		public override string ToString()
		{
			return DisplayText;
		}
	}

	/// <summary>A reference to an item of an entity: the entity's meta name and display name with the item's lookup value.</summary>
	[Serializable]
	public struct AllalioEntityLookupValue : IEquatable<AllalioEntityLookupValue>
	{
		public static readonly AllalioEntityLookupValue Empty = new AllalioEntityLookupValue();

		private readonly string entityMetaName;
		private readonly string entityDisplayName;
		private readonly AllalioLookupValue value;

		public AllalioEntityLookupValue(string entityMetaName, string entityDisplayName, AllalioLookupValue value)
		{
			this.entityMetaName = entityMetaName;
			this.entityDisplayName = entityDisplayName;
			this.value = value;
		}

		public string EntityMetaName
		{
			get { return entityMetaName; }
		}

		public string EntityDisplayName
		{
			get { return entityDisplayName ?? string.Empty; }
		}

		public AllalioLookupValue Value
		{
			get { return value; }
		}

		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(entityMetaName) && value.IsEmpty; }
		}

		public bool Equals(AllalioEntityLookupValue other)
		{
			return string.Equals(entityMetaName ?? string.Empty, other.entityMetaName ?? string.Empty) && value.Equals(other.value);
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioEntityLookupValue && Equals((AllalioEntityLookupValue)obj);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode() ^ (entityMetaName ?? string.Empty).GetHashCode();
		}

		public static bool operator ==(AllalioEntityLookupValue a, AllalioEntityLookupValue b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioEntityLookupValue a, AllalioEntityLookupValue b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(entityDisplayName) ? value.DisplayText : entityDisplayName + ": " + value.DisplayText;
		}
	}

	/// <summary>An enum value with its display name, as kept in data objects.</summary>
	[Serializable]
	public struct AllalioEnumValue : IComparable, IEquatable<AllalioEnumValue>
	{
		private readonly Enum value;
		private readonly string displayName;

		public AllalioEnumValue(Enum value, string displayName)
		{
			this.value = value;
			this.displayName = displayName;
		}

		/// <summary>The value with its display name ([AllalioDisplayName] of the enum field, else the field name).</summary>
		public AllalioEnumValue(Enum value) : this(value, DisplayNameOf(value)) { }

		public Enum Value
		{
			get { return value; }
		}

		public string EnumValueDisplayName
		{
			get { return displayName ?? (value == null ? string.Empty : value.ToString()); }
		}

		public bool IsNull
		{
			get { return value == null; }
		}

		/// <summary>The value as the enum type T (by number when the enum types differ); default for null.</summary>
		public T ToValue<T>()
		{
			if (value == null)
				return default(T);
			if (value is T)
				return (T)(object)value;
			var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Enum.ToObject(target, Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
		}

		private static string DisplayNameOf(Enum value)
		{
			if (value == null)
				return null;
			var field = value.GetType().GetField(value.ToString());
			var attribute = field == null ? null : (Allalio.Components.AllalioDisplayNameAttribute)Attribute.GetCustomAttribute(field, typeof(Allalio.Components.AllalioDisplayNameAttribute));
			return attribute != null ? attribute.DisplayName : value.ToString();
		}

		public bool Equals(AllalioEnumValue other)
		{
			return Equals(value, other.value);
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioEnumValue && Equals((AllalioEnumValue)obj);
		}

		public override int GetHashCode()
		{
			return value == null ? 0 : value.GetHashCode();
		}

		public static bool operator ==(AllalioEnumValue a, AllalioEnumValue b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioEnumValue a, AllalioEnumValue b)
		{
			return !a.Equals(b);
		}

		public int CompareTo(object obj)
		{
			return string.Compare(EnumValueDisplayName, obj is AllalioEnumValue ? ((AllalioEnumValue)obj).EnumValueDisplayName : null, StringComparison.CurrentCulture);
		}

		public override string ToString()
		{
			return EnumValueDisplayName;
		}
	}

	/// <summary>An image kept in a data object; empty when it has no image.</summary>
	[Serializable]
	public class AllalioImageValue
	{
		public static readonly AllalioImageValue Empty = new AllalioImageValue(null);

		public AllalioImageValue(Image image)
		{
			Image = image;
		}

		public Image Image { get; private set; }

		public bool IsEmpty
		{
			get { return Image == null; }
		}

		/// <summary>A new empty value.</summary>
		public static AllalioImageValue EmptyImage
		{
			get { return new AllalioImageValue(null); }
		}

		public static explicit operator AllalioImageValue(Image image)
		{
			return new AllalioImageValue(image);
		}

		public static implicit operator Image(AllalioImageValue value)
		{
			return value == null ? null : value.Image;
		}
	}

	/// <summary>Validation errors of a data object, by property name.</summary>
	public class AllalioErrorInfoContainer
	{
		private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

		/// <summary>Records the message for the property when the condition is false; returns the condition.</summary>
		public bool Assert<T>(bool condition, Expression<Func<T>> property, string message)
		{
			if (!condition)
				Add(ReflectOn.PropertyName(property), message);
			return condition;
		}

		/// <summary>Records the message for the named property when the condition is false; returns the condition.</summary>
		public bool Assert(bool condition, string propertyName, string message)
		{
			if (!condition)
				Add(propertyName, message);
			return condition;
		}

		public void Add(string propertyName, string message)
		{
			List<string> list;
			if (!errors.TryGetValue(propertyName ?? string.Empty, out list))
				errors[propertyName ?? string.Empty] = list = new List<string>();
			if (!list.Contains(message))
				list.Add(message);
		}

		public bool IsHasAnyError
		{
			get { return errors.Count > 0; }
		}

		public void ResetAllErrors()
		{
			errors.Clear();
		}

		public IEnumerable<string> PropertyNames
		{
			get { return errors.Keys; }
		}

		/// <summary>The messages for the property, one per line (empty when none).</summary>
		public string this[string propertyName]
		{
			get
			{
				List<string> list;
				return errors.TryGetValue(propertyName ?? string.Empty, out list) ? string.Join(Environment.NewLine, list) : string.Empty;
			}
		}

		public override string ToString()
		{
			return string.Join(Environment.NewLine, errors.SelectMany(i => i.Value.Select(m => string.IsNullOrEmpty(i.Key) ? m : i.Key + ": " + m)));
		}
	}
}

namespace Allalio
{
	/// <summary>Turns enum values into AllalioEnumValue.</summary>
	public static class AllalioEnumValueExtensions
	{
		public static AllalioEnumValue ToEnumValue(this Enum value)
		{
			return new AllalioEnumValue(value);
		}

		/// <summary>The value with its display name; strings are their keys in this stand-in, so the configuration adds nothing.</summary>
		public static AllalioEnumValue ToEnumValue(this Enum value, Allalio.Configuration.IAllalioConfiguration configuration)
		{
			return new AllalioEnumValue(value);
		}
	}
}
