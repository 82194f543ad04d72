// Stand-in for the maker's framework: attributes that describe data objects, their properties and actions
// (display names, editors, images, keys, string sizes, meta names).
using System;
using System.Linq;

namespace Allalio.Components
{
	/// <summary>The name shown for a type, property or enum value.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class AllalioDisplayNameAttribute : Attribute
	{
		public AllalioDisplayNameAttribute(string displayName)
		{
			DisplayName = displayName;
		}

		public string DisplayName { get; private set; }
	}

	/// <summary>Kinds of editors a property can ask for.</summary>
	public enum AllalioEditorKind
	{
		TextEditor,
		Combo,
		DateTime,
		FilePath,
		ExpressionEditor,
		UserLookUpEdit,
		UserRepositoryItemGeneralLookupValueComboBox
	}

	/// <summary>The editor to use for a property.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioEditorAttribute : Attribute
	{
		public AllalioEditorAttribute(AllalioEditorKind kind)
		{
			Kind = kind;
		}

		public AllalioEditorKind Kind { get; private set; }
	}

	/// <summary>The maximum length of a string property.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioStringSizeAttribute : Attribute
	{
		public AllalioStringSizeAttribute(int size)
		{
			Size = size;
		}

		public int Size { get; private set; }
	}
}

namespace Allalio.Components.ObjectFormatter
{
	/// <summary>The format string for showing a property's value.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioFormatStringAttribute : Attribute
	{
		public AllalioFormatStringAttribute(string formatString)
		{
			FormatString = formatString;
		}

		public string FormatString { get; private set; }
	}
}

namespace Allalio.Components.DataObject
{
	/// <summary>The property may hold null.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioAllowNullAttribute : Attribute
	{
	}

	/// <summary>The member's value is cached per configuration (recomputed when the configuration changes).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class AllalioConfigurationCacheAttribute : Attribute
	{
	}
}

namespace Allalio.Components.Data
{
	/// <summary>The name of the image for an action, type or value.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class AllalioImageAttribute : Attribute
	{
		public AllalioImageAttribute(string imageName)
		{
			ImageName = imageName;
		}

		public string ImageName { get; private set; }
	}

	/// <summary>Marks a property that belongs to the data of a data object.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioDataObjectPropertyAttribute : Attribute
	{
	}

	/// <summary>Marks the key property.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioKeyAttribute : Attribute
	{
	}

	/// <summary>Marks the property whose value is the object's display text.</summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class AllalioDisplayPropertyAttribute : Attribute
	{
	}

	/// <summary>The meta name (storage name) of a data-model type.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	public class AllalioMetaNameAttribute : Attribute
	{
		public AllalioMetaNameAttribute(string metaName)
		{
			MetaName = metaName;
		}

		public string MetaName { get; private set; }

		public static string GetMetaName<T>()
		{
			return GetMetaName(typeof(T));
		}

		/// <summary>The attribute's meta name, else the type name without the interface prefix "I" (IDBfUser: "DBfUser").</summary>
		public static string GetMetaName(Type type)
		{
			var attribute = (AllalioMetaNameAttribute)GetCustomAttribute(type, typeof(AllalioMetaNameAttribute), false);
			if (attribute != null)
				return attribute.MetaName;
			var name = type.Name;
			return type.IsInterface && name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]) ? name.Substring(1) : name;
		}
	}
}

namespace Allalio.Code
{
	/// <summary>The member is used through reflection (e.g. injection) and must not be removed as unused.</summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class UsedImplicitlyAttribute : Attribute
	{
	}
}
