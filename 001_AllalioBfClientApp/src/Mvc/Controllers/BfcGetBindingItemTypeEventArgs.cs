/*
 * Event data carrying a configuration repository item and a binding item type. Handlers can
 * replace the type, but not the item.
 */
using System;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    public class BfcGetBindingItemTypeEventArgs : EventArgs
    {

        public BfcGetBindingItemTypeEventArgs(Type bindingItemType, ICfgRepositoryItem item)
        {
            this.Item = item;
            this.BindingItemType = bindingItemType;
        }

        public Type BindingItemType { get; set; }

        public ICfgRepositoryItem Item { get; private set; }

    }
}
