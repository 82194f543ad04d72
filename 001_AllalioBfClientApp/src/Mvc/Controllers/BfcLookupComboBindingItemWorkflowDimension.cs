/*
 * Lookup binding for workflow dimension records that also queries each record's workflow name and,
 * like the user dimension binding, lists the current-user entry first.
 */
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration.EntityWorkflow;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Dtl;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    public class BfcLookupComboBindingItemWorkflowDimension : BfcLookupComboBindingItem {

        protected override void FillFields(List<BfdQueryField> fields)
        {
            base.FillFields(fields);
            fields.Add(BfdQueryField.Create<IDBfBaseWorkflowDimensionRecord>(i => i.WorkflowName));
        }


        protected override void DoUpdating(AllalioDataTable data, List<AllalioLookupValue> list) {
            base.DoUpdating(data, list);
            // Inserted after base filling so the entry lands at index 0.
            list.Insert(0, View.ViewInfo.Configuration.UserMe());
        } 
    }
}
