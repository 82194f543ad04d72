// Stand-in for the maker's framework: the base data object. Property values live in the derived class's own fields
// (SetPropertyValue) or, for properties that only an interface or the data object info declares, in a value store
// kept by name (Get/Set). It raises PropertyChanged, tracks Modified, keeps field errors and validates.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio.Components.Data;

namespace Allalio.Components.DataObject
{
	[Serializable]
	public class AllalioBaseDataObject : INotifyPropertyChanged, ISerializable, ISupportInitialize, IDataErrorInfo, ICustomTypeDescriptor,
		IAllalioPropertyAccessor, IDataObject, IAllalioModifiedSupport, IAllalioModifiedObject
	{
		[NonSerialized] private PropertyChangedEventHandler propertyChanged;
		[NonSerialized] private EventHandler<AllalioDataObjectCanValidateFieldForNullEventArgs> canValidateFieldForNull;
		[NonSerialized] private AllalioDataObjectInfo dataObjectInfo;
		[NonSerialized] private HashSet<string> updateLocks;
		[NonSerialized] private AllalioErrorInfoContainer errorInfoContainer;
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> errors = new Dictionary<string, string>(StringComparer.Ordinal);
		private int initCount;

		protected AllalioBaseDataObject() { }

		/// <summary>Restores the values written by GetObjectData.</summary>
		protected AllalioBaseDataObject(SerializationInfo info, StreamingContext context)
		{
			BeginInit();
			try
			{
				foreach (SerializationEntry entry in info)
				{
					var accessor = DataObjectInfo.Find(entry.Name);
					if (accessor != null && accessor.CanWrite)
						accessor.Set(this, entry.Value);
					else
						values[entry.Name] = entry.Value;
				}
			}
			finally
			{
				EndInit();
			}
		}

		/// <summary>Writes every readable and writable property whose value can be serialized.</summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			foreach (var accessor in DataObjectInfo.PropertyAccessors.Where(i => i.CanRead && i.CanWrite))
			{
				var value = accessor.Get(this, false);
				if (value == null || value.GetType().IsSerializable)
					info.AddValue(accessor.PropertyName, value);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		/// <summary>Raised for each property checked for a missing value; a handler may filter the property out.</summary>
		public event EventHandler<AllalioDataObjectCanValidateFieldForNullEventArgs> CanValidateFieldForNull
		{
			add { canValidateFieldForNull += value; }
			remove { canValidateFieldForNull -= value; }
		}

		/// <summary>The properties of the object (its type's, plus any additional ones given by the host).</summary>
		[Browsable(false)]
		public AllalioDataObjectInfo DataObjectInfo
		{
			get { return dataObjectInfo ?? (dataObjectInfo = AllalioDataObjectInfo.ForType(GetType())); }
			set { dataObjectInfo = value; }
		}

		/// <summary>Called by the host after the object is created and before it is shown.</summary>
		public virtual void Initialize() { }

		/// <summary>True between BeginInit and EndInit (while the host fills the object).</summary>
		[Browsable(false)]
		public bool IsInInit
		{
			get { return initCount > 0; }
		}

		public void BeginInit()
		{
			initCount++;
		}

		public void EndInit()
		{
			if (initCount > 0)
				initCount--;
		}

		/// <summary>True once a property changed outside initialization; cleared by ResetModified.</summary>
		[Browsable(false)]
		public bool Modified { get; set; }

		public void ResetModified()
		{
			Modified = false;
		}

		/// <summary>Stores the value into the field; on a change marks the object modified and raises PropertyChanged.</summary>
		protected bool SetPropertyValue<T>(Expression<Func<T>> property, ref T field, T value)
		{
			// a lookup value of the same key with another text is a change
			if (EqualityComparer<T>.Default.Equals(field, value) && !(field is AllalioLookupValue && ((AllalioLookupValue)(object)field).DisplayText != ((AllalioLookupValue)(object)value).DisplayText))
				return false;
			field = value;
			OnValueChanged(ReflectOn.PropertyName(property));
			return true;
		}

		private void OnValueChanged(string name)
		{
			errors.Remove(name);
			if (!IsInInit)
				Modified = true;
			RaisePropertyChanged(name);
		}

		/// <summary>Runs the action unless an update under the same lock name is already running (breaks update cycles).</summary>
		protected void UpdateProperty(string lockName, Action action)
		{
			if (updateLocks == null)
				updateLocks = new HashSet<string>();
			if (!updateLocks.Add(lockName))
				return;
			try
			{
				action();
			}
			finally
			{
				updateLocks.Remove(lockName);
			}
		}

		public void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			RaisePropertyChanged(ReflectOn.PropertyName(property));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs ea)
		{
			var handler = propertyChanged;
			if (handler != null)
				handler(this, ea);
		}

		/// <summary>Sets an error text on the property until its value changes.</summary>
		protected void SetError<T>(Expression<Func<T>> property, string message, Enum errorType)
		{
			SetError(ReflectOn.PropertyName(property), message);
		}

		public void SetError(string propertyName, string message)
		{
			if (string.IsNullOrEmpty(message))
				errors.Remove(propertyName);
			else
				errors[propertyName] = message;
		}

		public bool HasProperty(string propertyName)
		{
			return DataObjectInfo.Find(propertyName) != null;
		}

		/// <summary>The value of the property (from the object's property, else from the value store).</summary>
		public object Get(string propertyName)
		{
			return Get(propertyName, true);
		}

		/// <summary>The value of the property; without throwOnMissing an unknown property gives null.</summary>
		public object Get(string propertyName, bool throwOnMissing)
		{
			var accessor = DataObjectInfo.Find(propertyName);
			if (accessor != null)
				return accessor.Get(this, throwOnMissing);
			object value;
			if (values.TryGetValue(propertyName, out value))
				return value;
			if (throwOnMissing)
				throw new ArgumentException("Unknown property: " + propertyName, "propertyName");
			return null;
		}

		public T Get<T>(string propertyName)
		{
			return Get(propertyName, true).As<T>();
		}

		/// <summary>The value converted to T; default when the property is unknown, empty or of another kind.</summary>
		public T GetSafe<T>(string propertyName)
		{
			var value = Get(propertyName, false);
			if (value is T)
				return (T)value;
			try
			{
				return value.As<T>();
			}
			catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
			{
				return default(T);
			}
		}

		/// <summary>The value of the interface property named by the lambda.</summary>
		public object GetValue<TInterface>(Expression<Func<TInterface, object>> property)
		{
			return Get(ReflectOn.PropertyName(property), true);
		}

		/// <summary>Sets the property (through the object's property, else in the value store).</summary>
		public void Set(string propertyName, object value)
		{
			var accessor = DataObjectInfo.Find(propertyName);
			if (accessor != null && accessor.CanWrite)
			{
				accessor.Set(this, value);
				return;
			}
			SetStoredValue(propertyName, value);
		}

		/// <summary>Value kept in the store by name (for properties without a field of their own).</summary>
		public object GetStoredValue(string propertyName)
		{
			object value;
			return values.TryGetValue(propertyName, out value) ? value : null;
		}

		/// <summary>The stored value of the property as T (default when there is none); the accessor of made properties.</summary>
		public T GetStored<T>(string propertyName)
		{
			var value = GetStoredValue(propertyName);
			return value is T ? (T)value : default(T);
		}

		public void SetStored<T>(string propertyName, T value)
		{
			SetStoredValue(propertyName, value);
		}

		public void SetStoredValue(string propertyName, object value)
		{
			object old;
			// a lookup value of the same key with another text is a change
			if (values.TryGetValue(propertyName, out old) && Equals(old, value) && !(old is AllalioLookupValue && value is AllalioLookupValue && ((AllalioLookupValue)old).DisplayText != ((AllalioLookupValue)value).DisplayText))
				return;
			values[propertyName] = value;
			OnValueChanged(propertyName);
		}

		public object this[string propertyName]
		{
			get { return Get(propertyName, true); }
			set { Set(propertyName, value); }
		}

		/// <summary>Copies the values of the same-named properties of another object (data object, data row or any object).</summary>
		public void CopyFrom(object source)
		{
			if (source == null)
				return;
			var sourceObject = source as AllalioBaseDataObject;
			var sourceRow = source as AllalioDataRow;
			foreach (var accessor in DataObjectInfo.PropertyAccessors.Where(i => i.CanWrite))
			{
				if (sourceObject != null)
				{
					if (sourceObject.HasProperty(accessor.PropertyName))
						accessor.Set(this, sourceObject.Get(accessor.PropertyName, false));
				}
				else if (sourceRow != null)
				{
					if (sourceRow.DataTable != null && sourceRow.DataTable.Columns.Contains(accessor.PropertyName))
						accessor.Set(this, sourceRow[accessor.PropertyName]);
				}
				else
				{
					var p = TypeDescriptor.GetProperties(source)[accessor.PropertyName];
					if (p != null)
						accessor.Set(this, p.GetValue(source));
				}
			}
		}

		/// <summary>The errors found by the last Validate.</summary>
		[Browsable(false)]
		public AllalioErrorInfoContainer ErrorInfoContainer
		{
			get { return errorInfoContainer ?? (errorInfoContainer = new AllalioErrorInfoContainer()); }
		}

		/// <summary>Checks missing values of value-typed properties, then the object's own rules (DoValidate); true when no error.</summary>
		public bool Validate(Func<string, string> localizator)
		{
			ErrorInfoContainer.ResetAllErrors();
			Validate(ErrorInfoContainer, localizator ?? (s => s));
			return !ErrorInfoContainer.IsHasAnyError;
		}

		public void Validate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
		{
			foreach (var pair in errors)
				errorInfo.Add(pair.Key, pair.Value);
			foreach (var accessor in DataObjectInfo.PropertyAccessors.Where(i => i.CanRead))
			{
				var type = accessor.PropertyType;
				if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
					continue;
				bool filtered = false;
				FilterFieldsForValidationNull(accessor, ref filtered);
				var args = new AllalioDataObjectCanValidateFieldForNullEventArgs(accessor, filtered);
				var handler = canValidateFieldForNull;
				if (handler != null)
					handler(this, args);
				if (args.Filtered)
					continue;
				var value = accessor.Get(this, false);
				if (value == null || value is DBNull)
					errorInfo.Add(accessor.PropertyName, localizator("PropertyShouldBeNotEmpty"));
			}
			// numeric properties keep to the range their attribute allows
			foreach (var property in GetType().GetProperties())
			{
				var range = (Allalio.Bf.Dtl.Data.BfdRangeValuesAttribute)Attribute.GetCustomAttribute(property, typeof(Allalio.Bf.Dtl.Data.BfdRangeValuesAttribute));
				var value = range == null || !property.CanRead ? null : property.GetValue(this, null);
				if (value is IConvertible && !(value is string))
				{
					var number = Convert.ToDecimal(value);
					errorInfo.Assert(number >= range.MinValue && number <= range.MaxValue, property.Name,
						string.Format(localizator("ValueMustBeInRange"), range.MinValue, range.MaxValue));
				}
			}
			DoValidate(errorInfo, localizator);
		}

		/// <summary>The object's own validation rules.</summary>
		protected virtual void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator) { }

		/// <summary>Lets a derived object leave a property out of the missing-value check.</summary>
		protected virtual void FilterFieldsForValidationNull(AllalioPropertyAccessorEx propertyAccessor, ref bool filtered) { }

		string IDataErrorInfo.Error
		{
			get { return string.Join(Environment.NewLine, errors.Values); }
		}

		string IDataErrorInfo.this[string columnName]
		{
			get
			{
				string message;
				if (errors.TryGetValue(columnName ?? string.Empty, out message))
					return message;
				return errorInfoContainer == null ? string.Empty : errorInfoContainer[columnName];
			}
		}

		public override string ToString()
		{
			var display = DataObjectInfo.DisplayProperty;
			return display != null ? display.Get(this, false).ToStringSafe() : GetType().Name;
		}

		#region ICustomTypeDescriptor: the properties of DataObjectInfo
		AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
		string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
		string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
		TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
		object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() { return DataObjectInfo.PropertyDescriptors; }
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) { return DataObjectInfo.PropertyDescriptors; }
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }
		#endregion
	}

	/// <summary>Arguments of AllalioBaseDataObject.CanValidateFieldForNull.</summary>
	public class AllalioDataObjectCanValidateFieldForNullEventArgs : EventArgs
	{
		public AllalioDataObjectCanValidateFieldForNullEventArgs(AllalioPropertyAccessorEx propertyAccessor, bool filtered)
		{
			PropertyAccessor = propertyAccessor;
			Filtered = filtered;
		}

		public AllalioPropertyAccessorEx PropertyAccessor { get; private set; }

		/// <summary>True to leave the property out of the check.</summary>
		public bool Filtered { get; set; }
	}
}
