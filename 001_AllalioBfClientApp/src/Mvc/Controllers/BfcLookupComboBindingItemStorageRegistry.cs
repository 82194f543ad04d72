/*
 * Fills an image combo box with the storage registries of the view's configuration, one item per
 * registry keyed by its meta name and showing its display name and small image. No query fields
 * are requested, so the list comes from configuration rather than from the data table. Only
 * registries visible for the connection are offered, plus the currently selected one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using Allalio;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Configuration;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers {
    public class BfcLookupComboBindingItemStorageRegistry : BfcLookupComboBindingItem {
         
        private IBfcConnection connection;

        public BfcLookupComboBindingItemStorageRegistry()
        {
        }

        protected override IMvcBindingSource CreateDataSource() {
            return new MvcBindingSource<AllalioImageComboBoxItem>();
        }

        protected override void FillFields(List<BfdQueryField> fields) {
            // Clearing removes any fields added earlier, so nothing is queried for this combo.
            fields.Clear();
        }

        protected IBfcConnection Connection
        {
            get
            {
                // Resolved from the kernel on first use and reused afterwards.
                if (connection == null)
                {
                    connection = AllalioAppKernel.Kernel.Get<IBfcConnection>();
                }; return connection;
            }
        }

        /// <summary>
        /// The data argument is not read. The initial value's registry is kept even when it is not
        /// visible, and items are sorted by description.
        /// </summary>
        protected override void DoUpdate(AllalioDataTable data) {
            IOrderedEnumerable<AllalioImageComboBoxItem> items =
                View.ViewInfo.Configuration.StorageRegistries().Items().Where(
						i => InitialValue.Equals(i.MetaName) || View.ViewInfo.Configuration.IsStorageRegistryVisible(Connection, i.MetaName)).
                    Select(i => ToItem(i)).OrderBy(i => i.Description);
            
            ((MvcBindingSource<AllalioImageComboBoxItem>)DataSource).SetupDataSource(items);
                 
        }

        public override void CombineWithViewDataSourceValues()
        {
            // do not combine with view values
        }

        private static AllalioImageComboBoxItem ToItem(ICfgStorageRegistry srInfo){
             
            return new AllalioImageComboBoxItem(new AllalioLookupValue(srInfo.MetaName, srInfo.DisplayName), 
                     srInfo.DisplayName, srInfo.SmallImageSafe()); 
                 
        }
    }
}
