// Stand-in for the maker's framework: the property list of a data object type (its readable properties, those of
// its interfaces, and additional properties given by the host) with accessors by name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Allalio.Components.Data;

namespace Allalio.Components.DataObject
{
	/// <summary>A property to add to a data object: its name and value type.</summary>
	public class AllalioPropertyInfo
	{
		public AllalioPropertyInfo(string name, Type valueType)
		{
			Name = name;
			ValueType = valueType;
		}

		public string Name { get; private set; }

		public Type ValueType { get; private set; }
	}

	/// <summary>Reads and writes one property of objects by name.</summary>
	public class AllalioPropertyAccessor
	{
		private readonly PropertyInfo property;

		/// <summary>Accessor of a CLR property.</summary>
		public AllalioPropertyAccessor(PropertyInfo property)
		{
			this.property = property;
			PropertyName = property.Name;
			PropertyType = property.PropertyType;
		}

		/// <summary>Accessor of a property kept in the data object's value store.</summary>
		public AllalioPropertyAccessor(string name, Type type)
		{
			PropertyName = name;
			PropertyType = type;
		}

		public string PropertyName { get; private set; }

		public Type PropertyType { get; private set; }

		public PropertyInfo Property
		{
			get { return property; }
		}

		public bool CanRead
		{
			get { return property == null || property.CanRead; }
		}

		public bool CanWrite
		{
			get { return property == null || property.CanWrite; }
		}

		public T GetAttribute<T>() where T : Attribute
		{
			return property == null ? null : (T)Attribute.GetCustomAttribute(property, typeof(T), true);
		}

		/// <summary>The value of the property of the object; without throwOnError a failure gives null.</summary>
		public object Get(object obj, bool throwOnError)
		{
			try
			{
				if (obj == null)
					throw new ArgumentNullException("obj");
				if (property != null)
					return property.GetValue(obj, null);
				var dataObject = obj as AllalioBaseDataObject;
				if (dataObject != null)
					return dataObject.GetStoredValue(PropertyName);
				var accessor = obj as IAllalioPropertyAccessor;
				if (accessor != null)
					return accessor[PropertyName];
				throw new InvalidOperationException("The object has no property " + PropertyName);
			}
			catch (Exception ex)
			{
				if (throwOnError)
					throw ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				return null;
			}
		}

		/// <summary>Sets the property of the object, converting the value to the property type.</summary>
		public void Set(object obj, object value)
		{
			if (value is DBNull)
				value = null;
			if (value != null && !PropertyType.IsInstanceOfType(value))
				value = Convert(value, PropertyType);
			if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null && property != null)
				value = Activator.CreateInstance(PropertyType);
			if (property != null)
			{
				try
				{
					property.SetValue(obj, value, null);
				}
				catch (TargetInvocationException ex)
				{
					throw ex.InnerException ?? ex;
				}
				return;
			}
			var dataObject = obj as AllalioBaseDataObject;
			var row = obj as AllalioDataRow;
			if (dataObject != null)
				dataObject.SetStoredValue(PropertyName, value);
			else if (row != null)
				row[PropertyName] = value;
			else
				throw new InvalidOperationException("The object has no property " + PropertyName);
		}

		private static object Convert(object value, Type type)
		{
			var target = Nullable.GetUnderlyingType(type) ?? type;
			// an enum property takes a list's enum value (with its display name) by its number
			if (target.IsEnum)
				return value is string ? Enum.Parse(target, (string)value) : Enum.ToObject(target, value is AllalioEnumValue ? ((AllalioEnumValue)value).Value : value);
			if (target == typeof(Guid))
				return value is byte[] ? new Guid((byte[])value) : Guid.Parse(value.ToString());
			// a key read for a lookup property (a stored name: a subscription's entity, date item) is the key of a lookup value shown as itself
			if (target == typeof(AllalioLookupValue))
				return new AllalioLookupValue(value, System.Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture));
			// a filter kept as its text
			if (target == typeof(AllalioCriteriaValue) && value is string)
				return string.IsNullOrWhiteSpace((string)value) ? AllalioCriteriaValue.Empty
					: new AllalioCriteriaValue(DevExpress.Data.Filtering.CriteriaOperator.Parse((string)value), (string)value);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.CurrentCulture);
			return value;
		}

		public override string ToString()
		{
			return PropertyName;
		}
	}

	/// <summary>Accessor of a property of a data object (as listed in AllalioDataObjectInfo).</summary>
	public class AllalioPropertyAccessorEx : AllalioPropertyAccessor
	{
		public AllalioPropertyAccessorEx(PropertyInfo property) : base(property) { }

		public AllalioPropertyAccessorEx(string name, Type type) : base(name, type) { }
	}

	/// <summary>The properties of a data object type.</summary>
	public class AllalioDataObjectInfo
	{
		private static readonly ConcurrentDictionary<Type, AllalioDataObjectInfo> cache = new ConcurrentDictionary<Type, AllalioDataObjectInfo>();
		private readonly List<AllalioPropertyAccessorEx> accessors = new List<AllalioPropertyAccessorEx>();
		private readonly Dictionary<string, AllalioPropertyAccessorEx> byName = new Dictionary<string, AllalioPropertyAccessorEx>(StringComparer.Ordinal);
		private PropertyDescriptorCollection descriptors;

		/// <summary>The info of the type (cached).</summary>
		public static AllalioDataObjectInfo ForType(Type type)
		{
			return cache.GetOrAdd(type, t => new AllalioDataObjectInfo(t, null));
		}

		/// <summary>The info of the type with additional properties (kept in the objects' value store).</summary>
		public static AllalioDataObjectInfo ForType(Type type, IEnumerable<AllalioPropertyInfo> additionalProperties)
		{
			var extra = additionalProperties == null ? new AllalioPropertyInfo[0] : additionalProperties.ToArray();
			return extra.Length == 0 ? ForType(type) : new AllalioDataObjectInfo(type, extra);
		}

		public AllalioDataObjectInfo(Type type) : this(type, null) { }

		public AllalioDataObjectInfo(Type type, IEnumerable<AllalioPropertyInfo> additionalProperties)
		{
			Type = type;
			var baseInterfaces = typeof(AllalioBaseDataObject).GetInterfaces();
			var types = new[] { type }.Concat(type.GetInterfaces().Where(i => !baseInterfaces.Contains(i)));
			foreach (var t in types)
				foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (p.GetIndexParameters().Length > 0 || !p.CanRead || byName.ContainsKey(p.Name))
						continue;
					// An interface property is read through the class's public property of the same name; without one
					// it is kept in the object's value store.
					var own = t.IsInterface && !type.IsInterface ? ClassProperty(type, p.Name) : p;
					if (own != null && own.DeclaringType == typeof(AllalioBaseDataObject))
						continue;
					Add(own != null ? new AllalioPropertyAccessorEx(own) : new AllalioPropertyAccessorEx(p.Name, p.PropertyType));
				}
			if (additionalProperties != null)
				foreach (var p in additionalProperties)
					if (!byName.ContainsKey(p.Name))
						Add(new AllalioPropertyAccessorEx(p.Name, p.ValueType ?? typeof(object)));
			DisplayProperty = accessors.FirstOrDefault(i => i.GetAttribute<AllalioDisplayPropertyAttribute>() != null);
		}

		private static PropertyInfo ClassProperty(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(i => i.Name == name && i.GetIndexParameters().Length == 0);
				if (p != null)
					return p;
			}
			return null;
		}

		private void Add(AllalioPropertyAccessorEx accessor)
		{
			accessors.Add(accessor);
			byName[accessor.PropertyName] = accessor;
		}

		public Type Type { get; private set; }

		public IEnumerable<AllalioPropertyAccessorEx> PropertyAccessors
		{
			get { return accessors; }
		}

		/// <summary>The property marked [AllalioDisplayProperty], if any.</summary>
		public AllalioPropertyAccessorEx DisplayProperty { get; private set; }

		/// <summary>The accessor of the property (throws for an unknown name).</summary>
		public AllalioPropertyAccessor this[string propertyName]
		{
			get
			{
				var accessor = Find(propertyName);
				if (accessor == null)
					throw new ArgumentException("Unknown property: " + propertyName, "propertyName");
				return accessor;
			}
		}

		public AllalioPropertyAccessorEx Find(string propertyName)
		{
			AllalioPropertyAccessorEx accessor;
			return propertyName != null && byName.TryGetValue(propertyName, out accessor) ? accessor : null;
		}

		/// <summary>Descriptors for data binding (one per accessor).</summary>
		public PropertyDescriptorCollection PropertyDescriptors
		{
			get
			{
				return descriptors ?? (descriptors = new PropertyDescriptorCollection(
					accessors.Select(i => (PropertyDescriptor)new AccessorDescriptor(i, Type)).ToArray(), true));
			}
		}

		private class AccessorDescriptor : PropertyDescriptor
		{
			private readonly AllalioPropertyAccessorEx accessor;
			private readonly Type componentType;

			public AccessorDescriptor(AllalioPropertyAccessorEx accessor, Type componentType)
				: base(accessor.PropertyName, accessor.Property == null ? new Attribute[0] : Attribute.GetCustomAttributes(accessor.Property, true))
			{
				this.accessor = accessor;
				this.componentType = componentType;
			}

			public override Type ComponentType { get { return componentType; } }
			public override bool IsReadOnly { get { return !accessor.CanWrite; } }
			public override Type PropertyType { get { return accessor.PropertyType; } }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }
			public override object GetValue(object component) { return accessor.Get(component, false); }
			public override void SetValue(object component, object value) { accessor.Set(component, value); OnValueChanged(component, EventArgs.Empty); }
		}
	}

	/// <summary>Members named by lambdas.</summary>
	public static class Reflect
	{
		/// <summary>The property accessed by a lambda such as () =&gt; Data.</summary>
		public static PropertyInfo GetProperty<T>(Expression<Func<T>> property)
		{
			var member = ReflectOn.Member(property) as PropertyInfo;
			if (member == null)
				throw new ArgumentException("The expression does not access a property.", "property");
			return member;
		}

		/// <summary>The dotted path of a lambda such as i =&gt; i.Properties.NullText ("Properties.NullText").</summary>
		public static string GetPropertyPathName<T>(Expression<Func<T, object>> path)
		{
			return ReflectOn.PropertyPath(path);
		}
	}
}
