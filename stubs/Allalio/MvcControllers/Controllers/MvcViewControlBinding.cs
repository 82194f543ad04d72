// Stand-in for the maker's framework: control bindings a controller hands to a view (an editor property bound to a data member).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace Allalio.Bf.Client.Mvc.Controllers
{
    /// <summary>
    /// Bindings here pair an editor name and property with a data source and member, and the
    /// factory methods take both names from lambdas through NameOf, which drops one conversion and
    /// joins the member chain with dots, so x =&gt; x.Customer.Name gives "Customer.Name". Bind
    /// writes by reflection only to a writable property, and only a null or type-compatible value.
    /// It takes that value from GetValue, which picks a BindingSource's current item, an IList's
    /// first item or the source itself, then reads a data object's value by name or else a public
    /// property. A DataSource target with no member gets the whole source instead.
    /// MvcBindingSource&lt;T&gt; shows its list of T through IMvcBindingSource.
    /// </summary>
    [Flags]
    public enum MvcViewControlBindingKind
    {
        OneWay = 0,
        TwoWay = 1,
        Persistent = 2,
        Expanded = 4,
        Offline = 8,
        DataGotSet = 16,
        CombinedView = 32,
        BrowseView = 64,
        EditView = 128,
        FilterView = 256,
        NormalDetailView = 512,
        CodeEditor = 1024,
        CodeViewer = 2048,
        Settings = 4096,
        UserAccount = 8192,
        UserDimensionPropertyValue = 16384,
        Worlflow = 32768,
        DataSourceFilter = 65536,
        BindingGridLookupEditWith = 131072,
    }

    /// <summary>Names of the editor properties a binding can target.</summary>
    public static class MvcControlBindingsConst
    {
        public const string STR_DataSource = "DataSource";
        public const string STR_ReadOnly = "ReadOnly";
        public const string STR_ControlVisible = "Visible";
        public const string STR_ButtonEditPasswordChar = "PasswordChar";
        public const string STR_CheckEditCheckStyle = "CheckStyle";
        public const string STR_RadioButtonEditGroupIndex = "RadioGroupIndex";
        public const string STR_LookupDialogEditViewName = "LookupViewName";
        public const string STR_RecurrenceEditInitStart = "InitStart";
        public const string STR_RecurrenceEditInitEnd = "InitEnd";
        public const string STR_RecurrenceEditInitAllDay = "InitAllDay";
        public const string STR_RecurrenceEditInitCount = "InitCount";
        public const string STR_RecurrenceEditShowTime = "ShowTime";
    }

    public interface IMvcControlBindingsProvider
    {
        IEnumerable<MvcViewControlBinding> ControlBindings { get; }
    }

    /// <summary>One binding: the editor named ControlName gets its ControlProperty from DataSource.DataMember.</summary>
    public class MvcViewControlBinding
    {
        public MvcViewControlBinding(string controlName, string controlProperty, object dataSource, string dataMember)
            : this(controlName, controlProperty, dataSource, dataMember, MvcViewControlBindingKind.OneWay)
        {
        }

        public MvcViewControlBinding(string controlName, string controlProperty, object dataSource, string dataMember, MvcViewControlBindingKind kind)
        {
            ControlName = controlName;
            ControlProperty = controlProperty;
            DataSource = dataSource;
            DataMember = dataMember;
            Kind = kind;
        }

        public string ControlName { get; private set; }
        public string ControlProperty { get; private set; }
        public object DataSource { get; private set; }
        public string DataMember { get; private set; }
        public MvcViewControlBindingKind Kind { get; private set; }

        /// <summary>Reads the bound value from the source (null when the member is missing).</summary>
        public object GetValue()
        {
            if (DataSource == null)
                return null;
            if (string.IsNullOrEmpty(DataMember))
                return DataSource;
            // a list's current (first) row; a data object gives its values by name
            object source = DataSource is BindingSource bs ? bs.Current : DataSource is System.Collections.IList list ? (list.Count > 0 ? list[0] : null) : DataSource;
            if (source == null)
                return null;
            if (source is Allalio.Components.DataObject.AllalioBaseDataObject row)
                return row.Get(DataMember, false);
            var p = source.GetType().GetProperty(DataMember);
            return p == null ? null : p.GetValue(source, null);
        }

        /// <summary>Applies the binding to an editor (or its settings object): its ControlProperty gets the bound value.</summary>
        public void Bind(object editor, Control viewControl)
        {
            if (editor == null || string.IsNullOrEmpty(ControlProperty))
                return;
            var p = editor.GetType().GetProperty(ControlProperty);
            if (p == null || !p.CanWrite)
                return;
            var value = ControlProperty == MvcControlBindingsConst.STR_DataSource && string.IsNullOrEmpty(DataMember) ? DataSource : GetValue();
            if (value == null || p.PropertyType.IsInstanceOfType(value))
                p.SetValue(editor, value, null);
        }

        internal static string NameOf(LambdaExpression e)
        {
            Expression body = e.Body;
            if (body is UnaryExpression u)
                body = u.Operand;
            var parts = new List<string>();
            while (body is MemberExpression m)
            {
                parts.Insert(0, m.Member.Name);
                body = m.Expression;
            }
            return string.Join(".", parts);
        }

        public static MvcViewControlBinding CreateBinding<T>(Expression<Func<T, object>> control, string controlProperty, object dataSource, Expression<Func<T, object>> dataMember, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(NameOf(control), controlProperty, dataSource, NameOf(dataMember), kind);
        }

        public static MvcViewControlBinding CreateBinding<T, TSource>(Expression<Func<T, object>> control, string controlProperty, TSource dataSource, Expression<Func<TSource, object>> dataMember, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(NameOf(control), controlProperty, dataSource, NameOf(dataMember), kind);
        }

        public static MvcViewControlBinding CreateReadOnlyBinding<T, TSource>(Expression<Func<T, object>> control, TSource dataSource, Expression<Func<TSource, object>> dataMember, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(NameOf(control), MvcControlBindingsConst.STR_ReadOnly, dataSource, NameOf(dataMember), kind);
        }

        public static MvcViewControlBinding CreateReadOnlyBinding<TSource>(string controlName, TSource dataSource, Expression<Func<TSource, object>> dataMember, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(controlName, MvcControlBindingsConst.STR_ReadOnly, dataSource, NameOf(dataMember), kind);
        }

        public static MvcViewControlBinding CreateLookupDataSourceBinding(string controlName, object dataSource, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(controlName, MvcControlBindingsConst.STR_DataSource, dataSource, null, kind);
        }

        public static MvcViewControlBinding CreateLookupDataSourceBinding<T>(Expression<Func<T, object>> control, object dataSource, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(NameOf(control), MvcControlBindingsConst.STR_DataSource, dataSource, null, kind);
        }

        public static MvcViewControlBinding CreateLookupDataSourceBinding<T, TSource>(Expression<Func<T, object>> control, TSource dataSource, Expression<Func<TSource, object>> dataMember, MvcViewControlBindingKind kind = MvcViewControlBindingKind.OneWay)
        {
            return new MvcViewControlBinding(NameOf(control), MvcControlBindingsConst.STR_DataSource, dataSource, NameOf(dataMember), kind);
        }

        public override string ToString()
        {
            return ControlName + "." + ControlProperty + " <- " + DataMember;
        }
    }

    /// <summary>A lookup source: the items it offers.</summary>
    public interface IMvcBindingSource
    {
        System.Collections.IEnumerable DataSource { get; }
        /// <summary>Removes the items.</summary>
        void Clear();
    }

    /// <summary>A binding source over a list of T that a lookup editor shows.</summary>
    public class MvcBindingSource<T> : BindingSource, IMvcBindingSource
    {
        public MvcBindingSource()
        {
            DataSource = new List<T>();
        }

        public MvcBindingSource<T> SetupDataSource(IEnumerable<T> items)
        {
            DataSource = new List<T>(items ?? new T[0]);
            return this;
        }

        System.Collections.IEnumerable IMvcBindingSource.DataSource
        {
            get { return List; }
        }
    }
}
