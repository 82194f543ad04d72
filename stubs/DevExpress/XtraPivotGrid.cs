// Stand-in for DevExpress XtraPivotGrid: a PivotGridControl (a read-only DataGridView) that groups the DataSource rows
// by its row-area and column-area fields and aggregates its data-area fields. Field values are ordered per field;
// fields with SortMode Custom are ordered through CustomFieldSort. Moving a field to another area raises FieldAreaChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;

namespace DevExpress.XtraPivotGrid
{
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }
    public enum PivotSortMode { Default, Value, DisplayText, Custom, Key, ID, None }
    public enum PivotSortOrder { Ascending, Descending }
    public enum PivotSummaryType { Count, Sum, Min, Max, Average, StdDev, StdDevp, Var, Varp, Custom }

    public class PivotGridField
    {
        PivotArea area;
        bool visible = true;

        public PivotGridField() { FieldName = string.Empty; SortMode = PivotSortMode.Default; SummaryType = PivotSummaryType.Sum; }
        public PivotGridField(string fieldName, PivotArea area) : this() { FieldName = fieldName; this.area = area; }

        public PivotGridControl PivotGrid { get; internal set; }
        public string FieldName { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public int AreaIndex { get; set; }
        public PivotSortMode SortMode { get; set; }
        public PivotSortOrder SortOrder { get; set; }
        public PivotSummaryType SummaryType { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// This format is only stored and never applied to cells here, so data cells show the raw
        /// summary values; in DevExpress it formats the field's cells.
        /// </summary>
        public string CellFormatString { get; set; }

        public PivotArea Area
        {
            get { return area; }
            set
            {
                if (area == value) return;
                area = value;
                if (PivotGrid != null) PivotGrid.OnFieldAreaChanged(this);
            }
        }

        public bool Visible
        {
            get { return visible; }
            set { if (visible == value) return; visible = value; if (PivotGrid != null) PivotGrid.OnFieldAreaChanged(this); }
        }

        public string DisplayCaption { get { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; } }
        public override string ToString() { return DisplayCaption; }
    }

    public class PivotGridFieldCollection : IEnumerable<PivotGridField>
    {
        readonly List<PivotGridField> fields = new List<PivotGridField>();
        readonly PivotGridControl owner;
        internal PivotGridFieldCollection(PivotGridControl owner) { this.owner = owner; }

        public int Count { get { return fields.Count; } }
        public PivotGridField this[int index] { get { return fields[index]; } }
        /// <summary>The field with this field name or name, or null.</summary>
        public PivotGridField this[string fieldName] { get { return fields.FirstOrDefault(f => f.FieldName == fieldName) ?? fields.FirstOrDefault(f => f.Name == fieldName); } }

        public PivotGridField Add(string fieldName, PivotArea area) { return Add(new PivotGridField(fieldName, area)); }
        public PivotGridField Add(PivotGridField field)
        {
            field.PivotGrid = owner;
            fields.Add(field);
            owner.RefreshData();
            return field;
        }
        public void AddRange(PivotGridField[] fields) { foreach (var f in fields) Add(f); }
        public void Remove(PivotGridField field) { if (fields.Remove(field)) { field.PivotGrid = null; owner.RefreshData(); } }
        public void Clear() { foreach (var f in fields) f.PivotGrid = null; fields.Clear(); owner.RefreshData(); }
        public IEnumerator<PivotGridField> GetEnumerator() { return fields.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return fields.GetEnumerator(); }
    }

    public class PivotFieldEventArgs : EventArgs
    {
        public PivotFieldEventArgs(PivotGridField field) { Field = field; }
        public PivotGridField Field { get; private set; }
    }
    public delegate void PivotFieldEventHandler(object sender, PivotFieldEventArgs e);

    public class PivotGridCustomFieldSortEventArgs : EventArgs
    {
        public PivotGridCustomFieldSortEventArgs(PivotGridField field, object value1, object value2, PivotSortOrder sortOrder)
        {
            Field = field; Value1 = value1; Value2 = value2; SortOrder = sortOrder;
        }
        public PivotGridField Field { get; private set; }
        public object Value1 { get; private set; }
        public object Value2 { get; private set; }
        public PivotSortOrder SortOrder { get; private set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void PivotGridCustomFieldSortEventHandler(object sender, PivotGridCustomFieldSortEventArgs e);

    public class PivotGridControl : DataGridView, ISupportInitialize
    {
        readonly PivotGridFieldCollection fields;
        object dataSource;
        IBindingList bindingList;
        int updates;

        public PivotGridControl()
        {
            fields = new PivotGridFieldCollection(this);
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            AutoGenerateColumns = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            BackgroundColor = System.Drawing.SystemColors.Window;
        }

        public PivotGridFieldCollection Fields { get { return fields; } }

        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                if (bindingList != null) bindingList.ListChanged -= OnListChanged;
                dataSource = value;
                bindingList = value == null ? null : DevExpress.Data.DataListHelper.GetList(value) as IBindingList;
                if (bindingList != null) bindingList.ListChanged += OnListChanged;
                RefreshData();
            }
        }

        void OnListChanged(object sender, ListChangedEventArgs e) { RefreshData(); }

        public event PivotGridCustomFieldSortEventHandler CustomFieldSort;
        public event PivotFieldEventHandler FieldAreaChanged;

        internal void OnFieldAreaChanged(PivotGridField field)
        {
            if (FieldAreaChanged != null) FieldAreaChanged(this, new PivotFieldEventArgs(field));
            RefreshData();
        }

        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (--updates <= 0) { updates = 0; RefreshData(); } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        int CompareFieldValues(PivotGridField field, object a, object b)
        {
            int r;
            if (field.SortMode == PivotSortMode.Custom && CustomFieldSort != null)
            {
                var args = new PivotGridCustomFieldSortEventArgs(field, a, b, field.SortOrder);
                CustomFieldSort(this, args);
                r = args.Handled ? args.Result : CompareValues(a, b);
            }
            else if (field.SortMode == PivotSortMode.DisplayText) r = string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
            else r = CompareValues(a, b);
            return field.SortOrder == PivotSortOrder.Descending ? -r : r;
        }

        static int CompareValues(object a, object b)
        {
            if (a is DBNull) a = null;
            if (b is DBNull) b = null;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            try { return Comparer.Default.Compare(a, b); }
            catch (ArgumentException) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture); }
        }

        /// <summary>Recomputes the pivot table from the data source and the visible fields.</summary>
        public void RefreshData()
        {
            if (updates > 0) return;
            Columns.Clear();
            var list = dataSource == null ? null : DevExpress.Data.DataListHelper.GetList(dataSource) as IList;
            if (list == null) return;
            var props = DevExpress.Data.DataListHelper.GetProperties(dataSource);
            Func<object, PivotGridField, object> read = (row, f) =>
            {
                var pd = props.Find(f.FieldName ?? string.Empty, true);
                var v = pd != null ? pd.GetValue(row) : null;
                return v is DBNull ? null : v;
            };
            var rowFields = fields.Where(f => f.Visible && f.Area == PivotArea.RowArea).OrderBy(f => f.AreaIndex).ToList();
            var colFields = fields.Where(f => f.Visible && f.Area == PivotArea.ColumnArea).OrderBy(f => f.AreaIndex).ToList();
            var dataFields = fields.Where(f => f.Visible && f.Area == PivotArea.DataArea).OrderBy(f => f.AreaIndex).ToList();
            var rows = list.Cast<object>().ToList();
            var rowKeys = DistinctKeys(rows, rowFields, read);
            var colKeys = DistinctKeys(rows, colFields, read);

            foreach (var f in rowFields) Columns.Add(new DataGridViewTextBoxColumn { HeaderText = f.DisplayCaption, SortMode = DataGridViewColumnSortMode.NotSortable });
            foreach (var ck in colKeys)
                foreach (var df in dataFields.DefaultIfEmpty(null))
                {
                    string header = string.Join(" | ", ck.Select(v => Convert.ToString(v)));
                    if (df != null && (dataFields.Count > 1 || header.Length == 0)) header = (header.Length > 0 ? header + " | " : string.Empty) + df.DisplayCaption;
                    Columns.Add(new DataGridViewTextBoxColumn { HeaderText = header, SortMode = DataGridViewColumnSortMode.NotSortable });
                }
            // No grand total row or column is added here, while DevExpress shows row and column
            // grand totals by default.
            if (Columns.Count == 0) return;
            foreach (var rk in rowKeys)
            {
                var cells = new List<object>();
                cells.AddRange(rk.Select(v => (object)Convert.ToString(v)));
                var inRow = rows.Where(r => KeyEquals(rowFields.Select(f => read(r, f)).ToArray(), rk)).ToList();
                foreach (var ck in colKeys)
                {
                    var inCell = inRow.Where(r => KeyEquals(colFields.Select(f => read(r, f)).ToArray(), ck)).ToList();
                    foreach (var df in dataFields.DefaultIfEmpty(null))
                        cells.Add(df == null ? (object)inCell.Count : Summarize(df, inCell.Select(r => read(r, df)).Where(v => v != null).ToList()));
                }
                Rows.Add(cells.ToArray());
            }
        }

        List<object[]> DistinctKeys(List<object> rows, List<PivotGridField> keyFields, Func<object, PivotGridField, object> read)
        {
            var keys = new List<object[]>();
            foreach (var r in rows)
            {
                var k = keyFields.Select(f => read(r, f)).ToArray();
                if (!keys.Any(x => KeyEquals(x, k))) keys.Add(k);
            }
            keys.Sort((a, b) =>
            {
                for (int i = 0; i < keyFields.Count; i++)
                {
                    int c = CompareFieldValues(keyFields[i], a[i], b[i]);
                    if (c != 0) return c;
                }
                return 0;
            });
            return keys;
        }

        static bool KeyEquals(object[] a, object[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (!Equals(a[i], b[i])) return false;
            return true;
        }

        static object Summarize(PivotGridField field, List<object> values)
        {
            if (field.SummaryType == PivotSummaryType.Count) return values.Count;
            if (values.Count == 0) return null;
            Func<decimal?> total = () => { try { return values.Sum(v => Convert.ToDecimal(v, CultureInfo.CurrentCulture)); } catch (Exception) { return null; } };
            switch (field.SummaryType)
            {
                case PivotSummaryType.Min: return values.OrderBy(v => v, Comparer<object>.Create(CompareValues)).First();
                case PivotSummaryType.Max: return values.OrderByDescending(v => v, Comparer<object>.Create(CompareValues)).First();
                case PivotSummaryType.Average: var t = total(); return t.HasValue ? (object)(t.Value / values.Count) : null;
                // StdDev, StdDevp, Var and Varp fall to this default and give the sum here, unlike
                // DevExpress, where they give the standard deviation or variance of the values;
                // Custom also gives the sum.
                default: return total();
            }
        }
    }
}
