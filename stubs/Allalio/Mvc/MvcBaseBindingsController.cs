// Stand-in for the maker's framework: base of the controllers that hand control bindings to their view.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Allalio.Bf.Client.Mvc.Controllers;

namespace Allalio.Bf.Client.Mvc
{
    public abstract class MvcBaseBindingsController : MvcBaseController, IMvcControlBindingsProvider
    {
        /// <summary>The bindings of this controller; the view applies them to its editors.</summary>
        public virtual IEnumerable<MvcViewControlBinding> ControlBindings { get { yield break; } }

        /// <summary>The editor of the property gets its list of values from the data source.</summary>
        protected MvcViewControlBinding AddLookupDataSourceBinding<T>(Expression<Func<T, object>> control, object dataSource)
        {
            return MvcViewControlBinding.CreateLookupDataSourceBinding(control, dataSource);
        }

        /// <summary>The filter editor of the property gets its columns from the data source.</summary>
        protected MvcViewControlBinding AddFilterEditColumnInfosBinding<T>(Expression<Func<T, object>> control, object columnInfos)
        {
            return new MvcViewControlBinding(MvcViewControlBinding.NameOf(control), FilterColumnInfosProperty, columnInfos, null);
        }

        /// <summary>Name of the filter editor property set by AddFilterEditColumnInfosBinding.</summary>
        public const string FilterColumnInfosProperty = "FilterColumnInfos";
    }
}
