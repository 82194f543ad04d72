// Stand-in for DevExpress Data: sort and summary kinds, the server-mode summary descriptor and the grid data
// controller options the project touches.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }

    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }

    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    /// <summary>One total requested from a server-mode source: an expression, its aggregate, and a tag for the caller.</summary>
    public class ServerModeSummaryDescriptor
    {
        public ServerModeSummaryDescriptor(CriteriaOperator summaryExpression, Aggregate summaryType)
            : this(null, summaryExpression, summaryType) { }

        public ServerModeSummaryDescriptor(object tag, CriteriaOperator summaryExpression, Aggregate summaryType)
        {
            Tag = tag;
            SummaryExpression = summaryExpression;
            SummaryType = summaryType;
        }

        public object Tag { get; set; }
        public CriteriaOperator SummaryExpression { get; set; }
        public Aggregate SummaryType { get; set; }

        public override string ToString() { return SummaryType + "(" + CriteriaOperator.ToString(SummaryExpression) + ")"; }
    }

    /// <summary>Data options of a grid view; the owning view reads them when it builds its rows.</summary>
    public class BaseGridController
    {
        bool autoExpandAllGroups;
        internal event EventHandler Changed;

        /// <summary>
        /// This stub keeps only this one option and raises Changed when its value actually changes.
        /// DevExpress's BaseGridController is a full data controller that also holds the rows,
        /// sorting, grouping and summaries.
        /// </summary>
        public bool AutoExpandAllGroups
        {
            get { return autoExpandAllGroups; }
            set
            {
                if (autoExpandAllGroups == value) return;
                autoExpandAllGroups = value;
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Reads a bindable data source: its rows (an IList) and the properties of its rows.</summary>
    internal static class DataListHelper
    {
        public static IList GetList(object source) { return GetList(source, null); }

        public static IList GetList(object source, string member)
        {
            object s = source;
            var listSource = s as IListSource;
            if (listSource != null) s = listSource.GetList();
            if (!string.IsNullOrEmpty(member) && s != null)
            {
                var typed = s as ITypedList;
                var list = s as IList;
                var pd = typed != null ? typed.GetItemProperties(null).Find(member, true) : null;
                if (pd != null && list != null && list.Count > 0) s = pd.GetValue(list[0]);
                else
                {
                    pd = TypeDescriptor.GetProperties(s).Find(member, true);
                    if (pd != null) s = pd.GetValue(s);
                }
                listSource = s as IListSource;
                if (listSource != null) s = listSource.GetList();
            }
            if (s == null) return null;
            var result = s as IList;
            if (result != null) return result;
            var enumerable = s as IEnumerable;
            if (enumerable != null && !(s is string)) return new ArrayList(enumerable.Cast<object>().ToArray());
            return new ArrayList { s };
        }

        public static PropertyDescriptorCollection GetProperties(object source) { return GetProperties(source, null); }

        public static PropertyDescriptorCollection GetProperties(object source, string member)
        {
            var list = GetList(source, member);
            var typed = list as ITypedList;
            if (typed != null) return typed.GetItemProperties(null);
            if (list != null && list.Count > 0 && list[0] is ICustomTypeDescriptor) return TypeDescriptor.GetProperties(list[0]);
            var itemType = list == null ? null : ItemType(list.GetType());
            if (itemType != null && itemType != typeof(object)) return TypeDescriptor.GetProperties(itemType);
            if (list != null && list.Count > 0 && list[0] != null) return TypeDescriptor.GetProperties(list[0]);
            return new PropertyDescriptorCollection(new PropertyDescriptor[0]);
        }

        static Type ItemType(Type listType)
        {
            if (listType.IsArray) return listType.GetElementType();
            foreach (var p in listType.GetProperties())
                if (p.Name == "Item" && p.GetIndexParameters().Length == 1 && p.GetIndexParameters()[0].ParameterType == typeof(int) && p.PropertyType != typeof(object))
                    return p.PropertyType;
            return null;
        }
    }
}

namespace DevExpress.Accessibility
{
    // The project only imports this namespace; nothing in it is called.
    internal static class AccessibilityNamespaceMarker { }
}
