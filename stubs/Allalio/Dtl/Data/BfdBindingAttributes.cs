// Stand-in for the maker's framework: attributes that tie editor states of data-row properties to other properties.
using System;

namespace Allalio.Bf.Dtl.Data
{
	/// <summary>The editor of the property is enabled while the named boolean property is true.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
	public class BfdBindingEnabledAttribute : Attribute
	{
		public BfdBindingEnabledAttribute(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
	}

	/// <summary>The editor of the property is read-only while the named boolean property is true.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
	public class BfdBindingReadOnlyAttribute : Attribute
	{
		public BfdBindingReadOnlyAttribute(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
	}

	/// <summary>The editor of the property is visible while the named boolean property is true.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
	public class BfdBindingVisibleAttribute : Attribute
	{
		public BfdBindingVisibleAttribute(string propertyName) { PropertyName = propertyName; }
		public string PropertyName { get; private set; }
	}

	/// <summary>Binds a property of the data row to a property path of the editor (e.g. "Properties.MaxValue").</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
	public class BfdBindingCustomAttribute : Attribute
	{
		public BfdBindingCustomAttribute(string propertyName, string editorPropertyPath, string targetPropertyName = null)
		{
			PropertyName = propertyName;
			EditorPropertyPath = editorPropertyPath;
			TargetPropertyName = targetPropertyName;
		}

		public string PropertyName { get; private set; }
		public string EditorPropertyPath { get; private set; }
		public string TargetPropertyName { get; private set; }
	}

	/// <summary>Allowed range of a numeric property.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BfdRangeValuesAttribute : Attribute
	{
		public BfdRangeValuesAttribute(long minValue, long maxValue)
		{
			MinValue = minValue;
			MaxValue = maxValue;
		}

		public long MinValue { get; private set; }
		public long MaxValue { get; private set; }
	}

	/// <summary>The enum type whose values an enum-value property takes.</summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BfdEnumTypeAttribute : Attribute
	{
		public BfdEnumTypeAttribute(Type enumType) { EnumType = enumType; }
		public Type EnumType { get; private set; }
	}
}
