/*
 * Adds a shorthand for merging a data table into a binding list that fixes which record properties
 * serve as the row key and the change stamp. Callers then pass only the table and the refresh
 * flags.
 */
using System;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.DataObject.Runtime;
using Allalio.Components.Notifiers;
using Allalio.Components.Reflection;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    public static class BfcDataObjectListExtensions
    {
        public static DateTimeOffset MergeFromDataTable(
            this System.ComponentModel.IBindingList dataSource, AllalioDataTable table,
            bool liteRefreshingMode, bool notClearDataSource = false)
        {
            // Property names are taken from lambdas through ReflectOn, so Id and ModifiedStamp are
            // not written as string literals. The flags and the returned DateTimeOffset pass
            // straight through the underlying overload.
            return dataSource.MergeFromDataTable(
                table,
                ReflectOn<IAllalioBaseRecord>.GetPropertyName(o => o.Id),
                ReflectOn<IBfBaseEntityItem>.GetPropertyName(o => o.ModifiedStamp),
                liteRefreshingMode,
                notClearDataSource);
        }
    }
}
