/*
 * Fills the dimension user list as the base binding item does, then puts the configuration's
 * current-user entry first, ahead of every other entry.
 */
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Dtl;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    public class BfcLookupComboBindingItemUsersDimension : BfcLookupComboBindingItem {

        protected override void DoUpdating(AllalioDataTable data, List<AllalioLookupValue> list) {
            base.DoUpdating(data, list);
            list.Insert(0, View.ViewInfo.Configuration.UserMe());
        } 
    }
}
