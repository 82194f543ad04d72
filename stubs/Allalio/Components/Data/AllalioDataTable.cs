// Stand-in for the maker's framework: a light data table (named, typed columns; rows of values) as query results
// carry it, bindable to grids and charts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Allalio.Components.DataObject;

namespace Allalio.Components.DataObject
{
	/// <summary>A column of a data table: name, value type, read-only flag.</summary>
	[Serializable]
	public class AllalioColumnDescriptor
	{
		public AllalioColumnDescriptor(string name, Type type, bool readOnly)
		{
			Name = name;
			Type = type ?? typeof(object);
			ReadOnly = readOnly;
		}

		public string Name { get; private set; }

		public Type Type { get; private set; }

		public bool ReadOnly { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The columns of a data table, by position and by name.</summary>
	[Serializable]
	public class AllalioColumnDescriptorCollection : IEnumerable<AllalioColumnDescriptor>
	{
		private readonly AllalioColumnDescriptor[] columns;

		public AllalioColumnDescriptorCollection(AllalioColumnDescriptor[] columns)
		{
			this.columns = (columns ?? new AllalioColumnDescriptor[0]).ToArray();
		}

		public int Count
		{
			get { return columns.Length; }
		}

		public AllalioColumnDescriptor this[int index]
		{
			get { return columns[index]; }
		}

		public AllalioColumnDescriptor this[string name]
		{
			get { int i = IndexOf(name); return i < 0 ? null : columns[i]; }
		}

		public int IndexOf(string name)
		{
			return Array.FindIndex(columns, c => string.Equals(c.Name, name, StringComparison.Ordinal));
		}

		/// <summary>The position of the named column, or -1.</summary>
		public int IndexByName(string name)
		{
			return IndexOf(name);
		}

		public bool Contains(string name)
		{
			return IndexOf(name) >= 0;
		}

		public IEnumerator<AllalioColumnDescriptor> GetEnumerator()
		{
			return ((IEnumerable<AllalioColumnDescriptor>)columns).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return columns.GetEnumerator();
		}
	}
}

namespace Allalio.Components.Data
{
	/// <summary>Rows of values under named, typed columns.</summary>
	[Serializable]
	public class AllalioDataTable : IList, IEnumerable<AllalioDataRow>, ITypedList
	{
		private readonly List<AllalioDataRow> rows = new List<AllalioDataRow>();
		private AllalioColumnDescriptorCollection columns = new AllalioColumnDescriptorCollection(new AllalioColumnDescriptor[0]);
		[NonSerialized] private PropertyDescriptorCollection descriptors;

		public AllalioDataTable() { }

		public AllalioDataTable(params AllalioColumnDescriptor[] columns)
		{
			SetColumnList(columns);
		}

		/// <summary>The columns; setting them keeps the values of the rows' columns that remain (by name).</summary>
		public AllalioColumnDescriptorCollection Columns
		{
			get { return columns; }
			set { SetColumnList(value == null ? new AllalioColumnDescriptor[0] : value.ToArray()); }
		}

		public void SetColumnList(AllalioColumnDescriptor[] newColumns)
		{
			var old = columns;
			columns = new AllalioColumnDescriptorCollection(newColumns);
			descriptors = null;
			foreach (var row in rows)
				row.Remap(old, columns);
		}

		public int Count
		{
			get { return rows.Count; }
		}

		public AllalioDataRow this[int index]
		{
			get { return rows[index]; }
		}

		/// <summary>Adds an empty row and returns it.</summary>
		public AllalioDataRow AddNew()
		{
			var row = new AllalioDataRow(this, new object[columns.Count]);
			rows.Add(row);
			return row;
		}

		/// <summary>Adds a row with the given values (in column order).</summary>
		public AllalioDataRow AddRow(params object[] values)
		{
			var row = AddNew();
			for (int i = 0; i < Math.Min(values.Length, columns.Count); i++)
				row[i] = values[i];
			return row;
		}

		public void Remove(AllalioDataRow row)
		{
			rows.Remove(row);
		}

		public void Clear()
		{
			rows.Clear();
		}

		/// <summary>Makes the current values of all rows their original values (see AllalioDataRow.ChangedValuesToMap).</summary>
		public void AcceptChanges()
		{
			foreach (var row in rows)
				row.AcceptChanges();
		}

		/// <summary>The value of the named column of the row, converted to T.</summary>
		public T GetRowValue<T>(AllalioDataRow row, string columnName)
		{
			return row[columnName].As<T>();
		}

		public IEnumerator<AllalioDataRow> GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		#region IList (read-only view for data binding)
		object IList.this[int index] { get { return rows[index]; } set { throw new NotSupportedException(); } }
		bool IList.IsReadOnly { get { return true; } }
		bool IList.IsFixedSize { get { return false; } }
		int IList.Add(object value) { throw new NotSupportedException(); }
		bool IList.Contains(object value) { return rows.Contains(value as AllalioDataRow); }
		int IList.IndexOf(object value) { return rows.IndexOf(value as AllalioDataRow); }
		void IList.Insert(int index, object value) { throw new NotSupportedException(); }
		void IList.Remove(object value) { rows.Remove(value as AllalioDataRow); }
		void IList.RemoveAt(int index) { rows.RemoveAt(index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return rows; } }
		void ICollection.CopyTo(Array array, int index) { ((ICollection)rows).CopyTo(array, index); }
		#endregion

		#region ITypedList: one property per column
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return descriptors ?? (descriptors = new PropertyDescriptorCollection(columns.Select((c, i) => (PropertyDescriptor)new ColumnPropertyDescriptor(c, i)).ToArray(), true));
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return string.Empty;
		}

		private class ColumnPropertyDescriptor : PropertyDescriptor
		{
			private readonly AllalioColumnDescriptor column;
			private readonly int index;

			public ColumnPropertyDescriptor(AllalioColumnDescriptor column, int index) : base(column.Name, new Attribute[0])
			{
				this.column = column;
				this.index = index;
			}

			public override Type ComponentType { get { return typeof(AllalioDataRow); } }
			public override bool IsReadOnly { get { return column.ReadOnly; } }
			public override Type PropertyType { get { return column.Type; } }
			public override bool CanResetValue(object component) { return false; }
			public override void ResetValue(object component) { }
			public override bool ShouldSerializeValue(object component) { return false; }
			public override object GetValue(object component) { return ((AllalioDataRow)component)[index]; }
			public override void SetValue(object component, object value) { ((AllalioDataRow)component)[index] = value; OnValueChanged(component, EventArgs.Empty); }
		}
		#endregion
	}

	/// <summary>One row of an AllalioDataTable; values by column position or name. Remembers its original values.</summary>
	[Serializable]
	public class AllalioDataRow : IAllalioPropertyAccessor
	{
		private object[] values;
		private object[] original;

		internal AllalioDataRow(AllalioDataTable table, object[] values)
		{
			DataTable = table;
			this.values = values;
		}

		public AllalioDataTable DataTable { get; private set; }

		/// <summary>For grouped results: the number of rows of the row's group.</summary>
		public long GroupChildCount { get; set; }

		public object this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; }
		}

		public object this[string columnName]
		{
			get { return values[IndexOf(columnName)]; }
			set { values[IndexOf(columnName)] = value; }
		}

		public object GetValue(int index)
		{
			return values[index];
		}

		public object[] ItemArray
		{
			get { return (object[])values.Clone(); }
		}

		private int IndexOf(string columnName)
		{
			int i = DataTable.Columns.IndexOf(columnName);
			if (i < 0)
				throw new ArgumentException("Unknown column: " + columnName, "columnName");
			return i;
		}

		internal void Remap(AllalioColumnDescriptorCollection oldColumns, AllalioColumnDescriptorCollection newColumns)
		{
			values = Remap(values, oldColumns, newColumns);
			if (original != null)
				original = Remap(original, oldColumns, newColumns);
		}

		private static object[] Remap(object[] source, AllalioColumnDescriptorCollection oldColumns, AllalioColumnDescriptorCollection newColumns)
		{
			var result = new object[newColumns.Count];
			for (int i = 0; i < newColumns.Count; i++)
			{
				int j = oldColumns.IndexOf(newColumns[i].Name);
				if (j >= 0 && j < source.Length)
					result[i] = source[j];
			}
			return result;
		}

		public void AcceptChanges()
		{
			original = (object[])values.Clone();
		}

		/// <summary>Column name to value for the columns whose value differs from the original (all set values before AcceptChanges).</summary>
		public Dictionary<string, object> ChangedValuesToMap()
		{
			var result = new Dictionary<string, object>();
			for (int i = 0; i < values.Length; i++)
			{
				bool changed = original == null ? values[i] != null : !Equals(values[i], original[i]);
				if (changed)
					result[DataTable.Columns[i].Name] = values[i];
			}
			return result;
		}

		public override string ToString()
		{
			return string.Join("; ", values.Select(v => v.ToStringSafe()));
		}
	}

	/// <summary>Named property access of a data object or data row.</summary>
	public interface IAllalioPropertyAccessor
	{
		object this[string propertyName] { get; set; }
	}

	/// <summary>Marks the framework's data objects.</summary>
	public interface IDataObject
	{
	}

	/// <summary>A handle of a data item the server keeps for a download (the id of the item and its size).</summary>
	[Serializable]
	public class AllalioDataItemHandle
	{
		public AllalioDataItemHandle(Guid id, long size)
		{
			Id = id;
			Size = size;
		}

		public Guid Id { get; private set; }

		public long Size { get; private set; }
	}
}
