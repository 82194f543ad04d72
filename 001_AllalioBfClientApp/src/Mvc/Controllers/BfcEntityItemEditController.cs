/*
 * Serves as the data-edit service for entity item views by turning an edit of a data object into
 * queued server commands. For table views the changed values are first reduced to data changes,
 * and the edit stops if none remain. A new item, meaning no entity state or the Append state, gets
 * its edit command wrapped between setup and end-edit commands keyed by the entity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController(MvcControllerFlags.Manual)]
    public class BfcEntityItemEditController : MvcBaseController, IMvcDataEditService
    {
        protected class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsEntityItemDefined();
            }
        }

        [Inject]
        public IBfcConnection Connection { get; set; }

        private static T GetValue<T>(object dataObject, Expression<Func<IBfBaseEntityItem, T>> property)
        {
            // The data object must implement IAllalioPropertyAccessor; the value is read by the
            // property's name and cast to T.
            return (T)((IAllalioPropertyAccessor)dataObject)[ReflectOn.PropertyName(property)];
        }
 
        public void DoEdit(object dataObject, Dictionary<string, object> changedValues, Action cancelEdit)
        {
            if (View.ViewInfo is ICfgTableView)
            {
                // After filtering, an empty set means nothing is queued at all.
                changedValues = changedValues.OnlyDataChanges((ICfgTableView)View.ViewInfo);
                if (!changedValues.Any())
                    return;
            }

            var editViewMode = View.EntityItemState();
            
            // A missing entity state is treated the same as Append.
            var isNewItem = editViewMode == null || editViewMode.Value == BfdEntityItemState.Append;

            // The setup and end commands use EntityId, while the edit command itself uses the
            // item's Id.
            var id = GetValue(dataObject, (IBfBaseEntityItem i) => i.EntityId);

            if (isNewItem)
                Connection.AddCommand(new BfdCommandSetupEditEntity(id, BfdEntityEditViewMode.Add));

            // This command is queued after the setup command and before the end command, so for a
            // new item the three reach the connection in that order.
            Connection.AddCommand(new BfdCommandEditEntityItem(View.ViewInfo.EntityItemInfo().MetaName, changedValues, true, GetValue(dataObject, (IBfBaseEntityItem i) => i.Id)));

            if (isNewItem)
                Connection.AddCommand(new BfdCommandEndEditEntity(id));
        }
    }
}
