// Stand-in for the maker's framework: the controller that owns a view's list of data objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource
{
    /// <summary>Names the class the view's data objects derive from.</summary>
    public interface IMvcDataObjectTypeProvider
    {
        Type BaseDataObjectType { get; }
    }

    /// <summary>Adds properties and interfaces to the view's data objects.</summary>
    public interface IMvcDataObjectOptionsProvider
    {
        IEnumerable<AllalioPropertyInfo> AdditionalProperties { get; }
        IEnumerable<Type> AdditionalViewInterfaces { get; }
        IEnumerable<Type> AdditionalDataInterfaces { get; }
    }

    /// <summary>Writes the changes of an edited data object.</summary>
    public interface IMvcDataEditService
    {
        void DoEdit(object dataObject, Dictionary<string, object> changedValues, Action cancelEdit);
    }

    /// <summary>The refreshing parameters of a view, seen by the controllers that build its query.</summary>
    public interface IMvcDataRefreshingParameters
    {
        CriteriaOperator CalcHardFilter();
        void ProcessParameter<T>(Action<T> action) where T : class;
    }

    /// <summary>
    /// Holds the view's data objects in a binding list. The class of the objects is BaseDataObjectType (or the one an
    /// IMvcDataObjectTypeProvider of the view names) extended with the interfaces the view's options providers add.
    /// </summary>
    public class MvcBaseDataSourceController : MvcBaseController, IMvcDataSourceProvider
    {
        IBindingList dataSource;
        Type dataObjectType;

        /// <summary>The data objects of the view.</summary>
        public IBindingList DataSource
        {
            get { return dataSource ?? (dataSource = CreateDataSource()); }
        }

        /// <summary>What the view binds to: the list, possibly wrapped by a derived controller.</summary>
        public object ViewDataSource
        {
            get { return WrapDataSource(DataSource); }
        }

        dynamic IMvcDataSourceProvider.DataSource
        {
            get { return ViewDataSource; }
        }

        /// <summary>The class the view's data objects derive from.</summary>
        protected virtual Type BaseDataObjectType
        {
            get { return typeof(AllalioBaseDataObject); }
        }

        /// <summary>True when the data objects get only the properties the options providers add.</summary>
        protected virtual bool OnlyCustomProperties
        {
            get { return false; }
        }

        /// <summary>The object the view binds to in place of the plain list.</summary>
        protected virtual object WrapDataSource(object dataSource)
        {
            return dataSource;
        }

        /// <summary>The interfaces the data objects implement besides their base class: the view's row interface and those of the options providers.</summary>
        public virtual IEnumerable<Type> DataObjectInterfaces
        {
            get
            {
                var result = new List<Type>();
                var rowType = View == null || View.ViewInfo == null ? null : View.ViewInfo.RowType();
                if (rowType != null && rowType.IsInterface)
                    result.Add(rowType);
                foreach (var provider in ScopeServices<IMvcDataObjectOptionsProvider>())
                    result.AddRange((provider.AdditionalViewInterfaces ?? new Type[0]).Concat(provider.AdditionalDataInterfaces ?? new Type[0]));
                return result.Distinct().ToArray();
            }
        }

        IEnumerable<T> ScopeServices<T>() where T : class
        {
            return Scope == null ? new T[0] : Scope.Services.OfType<T>().ToArray();
        }

        /// <summary>Sets the base class the data objects derive from (until the first object is made).</summary>
        public void SetBaseDataObjectType(Type type)
        {
            baseTypeOverride = type;
            dataObjectType = null;
        }

        Type baseTypeOverride;

        /// <summary>The class of the data objects.</summary>
        public Type DataObjectType
        {
            get
            {
                if (dataObjectType == null)
                {
                    var provider = ScopeServices<IMvcDataObjectTypeProvider>().FirstOrDefault();
                    var baseType = baseTypeOverride ?? (provider == null ? null : provider.BaseDataObjectType) ?? BaseDataObjectType;
                    dataObjectType = MvcDataObjectTypeBuilder.Build(baseType, DataObjectInterfaces);
                }
                return dataObjectType;
            }
        }

        protected virtual IBindingList CreateDataSource()
        {
            return new MvcDataObjectList(this);
        }

        /// <summary>A new data object of the view's class (not added to the list); one that holds a configuration gets the view's.</summary>
        public object CreateNewDataObject()
        {
            var result = Activator.CreateInstance(DataObjectType);
            var holder = result as Allalio.Components.DataObject.IAllalioConfigurationHolder;
            if (holder != null) holder.Configuration = Configuration;
            return result;
        }

        public T CreateNewDataObject<T>()
        {
            return (T)CreateNewDataObject();
        }

        /// <summary>A new data object of the view's class with the values of source's properties of the same names.</summary>
        public T CreateNewDataObject<T>(object source)
        {
            var result = CreateNewDataObject();
            CopyProperties(source, result);
            return (T)result;
        }

        public AllalioDataObjectInfo GetDataObjectInfo()
        {
            // the data objects keep the properties the options providers add in their value store
            return AllalioDataObjectInfo.ForType(DataObjectType, ScopeServices<IMvcDataObjectOptionsProvider>().SelectMany(i => i.AdditionalProperties ?? new AllalioPropertyInfo[0]));
        }

        /// <summary>Puts one data object per item of data into the list (after clearing it when clear is true).</summary>
        protected void FillDataSourceFromSerializableData(IEnumerable data, bool clear)
        {
            var list = DataSource;
            var rl = list as MvcDataObjectList;
            rl?.BeginUpdate();
            try
            {
                if (clear)
                    list.Clear();
                if (data == null)
                    return;
                foreach (var item in data)
                {
                    if (item != null && DataObjectType.IsInstanceOfType(item))
                    {
                        list.Add(item);
                        continue;
                    }
                    var dataObject = CreateNewDataObject();
                    CopyProperties(item, dataObject);
                    list.Add(dataObject);
                }
            }
            finally
            {
                rl?.EndUpdate();
            }
        }

        /// <summary>Copies readable properties of source to the writable properties of the same name and type of target.</summary>
        public static void CopyProperties(object source, object target)
        {
            if (source == null || target == null)
                return;
            if (source is IDictionary dict)
            {
                foreach (DictionaryEntry e in dict)
                    SetProperty(target, Convert.ToString(e.Key), e.Value);
                return;
            }
            foreach (var sp in MvcDataObjectTypeBuilder.AllProperties(source.GetType()))
            {
                if (!sp.CanRead || sp.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try
                {
                    value = sp.GetValue(source, null);
                }
                catch (Exception)
                {
                    continue;
                }
                SetProperty(target, sp.Name, value);
            }
        }

        static void SetProperty(object target, string name, object value)
        {
            foreach (var tp in MvcDataObjectTypeBuilder.AllProperties(target.GetType()).Where(p => p.Name == name && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                if (value != null && !tp.PropertyType.IsInstanceOfType(value))
                    continue;
                if (value == null && tp.PropertyType.IsValueType && Nullable.GetUnderlyingType(tp.PropertyType) == null)
                    continue;
                tp.SetValue(target, value, null);
                return;
            }
        }
    }

    /// <summary>
    /// The binding list of a data source controller: AddNew makes an object of the controller's class, and binding sees
    /// the properties of that class.
    /// </summary>
    public class MvcDataObjectList : BindingList<object>, ITypedList
    {
        readonly MvcBaseDataSourceController owner;
        int updateCount;

        public MvcDataObjectList(MvcBaseDataSourceController owner)
        {
            this.owner = owner;
            AllowNew = true;
            AllowEdit = true;
            AllowRemove = true;
        }

        protected override object AddNewCore()
        {
            var o = owner.CreateNewDataObject();
            Add(o);
            return o;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(owner.DataObjectType);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return owner.DataObjectType.Name;
        }

        public void BeginUpdate()
        {
            if (updateCount++ == 0)
                RaiseListChangedEvents = false;
        }

        public void EndUpdate()
        {
            if (--updateCount == 0)
            {
                RaiseListChangedEvents = true;
                ResetBindings();
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers
{
    using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;

    /// <summary>
    /// Data source of a view over objects of type T that the program fills itself: when the view's refresh starts
    /// DataUpdateStart runs (it empties DataSource; a detail view keeps its one object and what was filled in it), then
    /// RefreshData fills it.
    /// </summary>
    public class MvcBaseCustomObjectDataSourceController<T> : MvcBaseDataSourceController where T : class
    {
        protected override Type BaseDataObjectType
        {
            get { return typeof(T).IsInterface || typeof(T).IsAbstract ? base.BaseDataObjectType : typeof(T); }
        }

        public override System.Collections.Generic.IEnumerable<Type> DataObjectInterfaces
        {
            get
            {
                foreach (var t in base.DataObjectInterfaces)
                    yield return t;
                if (typeof(T).IsInterface)
                    yield return typeof(T);
            }
        }

        /// <summary>Runs before the data is read again.</summary>
        protected virtual void DataUpdateStart()
        {
            if (View == null || !View.IsDetailView())
                DataSource.Clear();
        }

        /// <summary>Reads the data into DataSource: a detail view gets one new object.</summary>
        protected virtual void RefreshData()
        {
            if (View != null && View.IsDetailView() && DataSource.Count == 0)
                DataSource.AddNew();
        }

        public override void Initialize()
        {
            base.Initialize();
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.ViewDataUpdateStart, (s, e) => DataUpdateStart());
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.ViewDataRefreshing, (s, e) => RefreshData());
        }
    }
}
