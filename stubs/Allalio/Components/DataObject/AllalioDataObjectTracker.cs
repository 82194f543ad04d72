// Stand-in for the maker's framework: the data object tracker. It watches the PropertyChanged events of the objects
// it tracks, remembers each changed property's original value, and reports property and list changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Allalio.Components.AppEnv;
using Allalio.Components.DataObject;

namespace Allalio.Components.AppEnv
{
	/// <summary>A property of a data object (an empty name stands for the whole object).</summary>
	public class AllalioObjectPropertyEventArgs : EventArgs
	{
		public AllalioObjectPropertyEventArgs(object dataObject, string propertyName)
		{
			DataObject = dataObject;
			PropertyName = propertyName;
		}

		public object DataObject { get; private set; }

		public string PropertyName { get; private set; }
	}
}

namespace Allalio.Components.DataObjectTracker
{
	/// <summary>A property of a tracked object changed from OldValue to NewValue.</summary>
	public class AllalioObjectPropertyChangedEventArgs : Vqs.Components.DataObjectTracker.VqsObjectPropertyChangedEventArgs
	{
		public AllalioObjectPropertyChangedEventArgs(object dataObject, string propertyName, object oldValue, object newValue)
			: base(dataObject, propertyName)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; private set; }

		public object NewValue { get; private set; }
	}

	/// <summary>An object was added to or removed from the tracked objects.</summary>
	public class AllalioObjectListChangedEventArgs : EventArgs
	{
		public AllalioObjectListChangedEventArgs(object addedDataObject, object removedDataObject)
		{
			AddedDataObject = addedDataObject;
			RemovedDataObject = removedDataObject;
		}

		public object AddedDataObject { get; private set; }

		public object RemovedDataObject { get; private set; }
	}

	/// <summary>The changes of one tracked object.</summary>
	public interface IAllalioChangedObjectItem
	{
		object DataObject { get; }

		bool IsModified { get; }

		/// <summary>Property name to current value, for the changed properties.</summary>
		IDictionary<string, object> ChangedValues { get; }

		bool IsChanged(string propertyName);

		/// <summary>Forgets the changes (the current values become the original ones).</summary>
		void ResetChanges();

		/// <summary>Forgets the change of one property (its current value becomes the original one).</summary>
		void ResetChanges(string propertyName);

		/// <summary>Puts the original value of the property back.</summary>
		void UndoChanges(string propertyName);
	}

	/// <summary>Tracks data objects' property changes.</summary>
	public class AllalioDataObjectTracker
	{
		private readonly List<ChangedObjectItem> items = new List<ChangedObjectItem>();

		public event EventHandler<AllalioObjectPropertyChangedEventArgs> PropertyChanged;

		public event EventHandler<AllalioObjectListChangedEventArgs> ListChanged;

		/// <summary>The tracked objects (with their changes), in the order they were added.</summary>
		public IEnumerable<IAllalioChangedObjectItem> ChangedObjects
		{
			get { return items.ToArray(); }
		}

		public IEnumerable<object> DataObjects
		{
			get { return items.Select(i => i.DataObject).ToArray(); }
		}

		public bool IsModified
		{
			get { return items.Any(i => i.IsModified); }
		}

		public void Add(object dataObject)
		{
			if (dataObject == null || items.Any(i => ReferenceEquals(i.DataObject, dataObject)))
				return;
			var item = new ChangedObjectItem(this, dataObject);
			items.Add(item);
			var handler = ListChanged;
			if (handler != null)
				handler(this, new AllalioObjectListChangedEventArgs(dataObject, null));
		}

		public void Remove(object dataObject)
		{
			var item = items.FirstOrDefault(i => ReferenceEquals(i.DataObject, dataObject));
			if (item == null)
				return;
			item.Detach();
			items.Remove(item);
			var handler = ListChanged;
			if (handler != null)
				handler(this, new AllalioObjectListChangedEventArgs(null, dataObject));
		}

		public void Clear()
		{
			foreach (var item in items.ToArray())
				Remove(item.DataObject);
		}

		public void ResetChanges()
		{
			foreach (var item in items)
				item.ResetChanges();
		}

		/// <summary>Forgets the change of one property of a tracked object.</summary>
		public void ResetChanges(object dataObject, string propertyName)
		{
			var item = items.FirstOrDefault(i => ReferenceEquals(i.DataObject, dataObject));
			if (item != null)
				item.ResetChanges(propertyName);
		}

		private void OnPropertyChanged(AllalioObjectPropertyChangedEventArgs ea)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, ea);
		}

		private class ChangedObjectItem : IAllalioChangedObjectItem
		{
			private readonly AllalioDataObjectTracker tracker;
			private readonly Dictionary<string, object> lastValues = new Dictionary<string, object>();
			private readonly Dictionary<string, object> originals = new Dictionary<string, object>();
			private bool undoing;

			public ChangedObjectItem(AllalioDataObjectTracker tracker, object dataObject)
			{
				this.tracker = tracker;
				DataObject = dataObject;
				Snapshot();
				var notify = dataObject as INotifyPropertyChanged;
				if (notify != null)
					notify.PropertyChanged += OnPropertyChanged;
			}

			public object DataObject { get; private set; }

			public bool IsModified
			{
				get { return originals.Count > 0; }
			}

			public IDictionary<string, object> ChangedValues
			{
				get { return originals.Keys.ToDictionary(k => k, k => Read(k)); }
			}

			public bool IsChanged(string propertyName)
			{
				return propertyName != null && originals.ContainsKey(propertyName);
			}

			public void ResetChanges()
			{
				originals.Clear();
				Snapshot();
			}

			public void ResetChanges(string propertyName)
			{
				if (propertyName == null)
					return;
				originals.Remove(propertyName);
				lastValues[propertyName] = Read(propertyName);
			}

			public void UndoChanges(string propertyName)
			{
				object original;
				if (!originals.TryGetValue(propertyName, out original))
					return;
				undoing = true;
				try
				{
					Write(propertyName, original);
				}
				finally
				{
					undoing = false;
				}
				originals.Remove(propertyName);
				lastValues[propertyName] = original;
			}

			public void Detach()
			{
				var notify = DataObject as INotifyPropertyChanged;
				if (notify != null)
					notify.PropertyChanged -= OnPropertyChanged;
			}

			private void Snapshot()
			{
				lastValues.Clear();
				foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(DataObject))
					lastValues[p.Name] = SafeGet(p);
			}

			private object SafeGet(PropertyDescriptor p)
			{
				try
				{
					return p.GetValue(DataObject);
				}
				catch (Exception)
				{
					return null;
				}
			}

			private object Read(string name)
			{
				var p = TypeDescriptor.GetProperties(DataObject)[name];
				return p == null ? null : SafeGet(p);
			}

			private void Write(string name, object value)
			{
				var p = TypeDescriptor.GetProperties(DataObject)[name];
				if (p != null && !p.IsReadOnly)
					p.SetValue(DataObject, value);
			}

			private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var name = e.PropertyName ?? string.Empty;
				object oldValue;
				lastValues.TryGetValue(name, out oldValue);
				var newValue = name.Length == 0 ? null : Read(name);
				if (name.Length > 0)
				{
					lastValues[name] = newValue;
					// values loaded into the object (between BeginInit and EndInit) are no changes
					var loading = DataObject is AllalioBaseDataObject && ((AllalioBaseDataObject)DataObject).IsInInit;
					if (!undoing && !loading)
					{
						if (!originals.ContainsKey(name))
							originals[name] = oldValue;
						else if (Equals(originals[name], newValue))
							originals.Remove(name);
					}
				}
				tracker.OnPropertyChanged(new AllalioObjectPropertyChangedEventArgs(DataObject, name, oldValue, newValue));
			}
		}
	}
}
