/*
 * Manages the check boxes of the duplicate options grid and keeps the general content row out of
 * every change. That row is left out of the items handed to the base class. A click on it is
 * ignored, and other clicks skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.DuplicateEntity;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Components.DataObject;
using System.Linq.Expressions;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    [MvcController]
    public class BfcDuplicateEntityOptionsGridViewCheckBoxController : MvcBaseGridCheckBoxController<IDBfDuplicateEntityOptionGridView>
    {
        private IEnumerable<AllalioBaseDataObject> ItemsInternal
        {
            get
            {
                return base.AllAvailableItems; 
            }
        }

        protected override IEnumerable<AllalioBaseDataObject> AllAvailableItems
        {
            get
            {
                // lock General Content
                return ItemsInternal.Where(i => !IsLockedItem((IDBfDuplicateEntityOptionGridView) i));
            }
        }

        protected override Expression<Func<IDBfDuplicateEntityOptionGridView, bool>> GetCheckPropertyName()
        {
            return i => i.Check;
        }

        private static bool IsLockedItem(IDBfDuplicateEntityOptionGridView row)
        {
            return row.Name == "_DupliateFieldGeneralContent_";
        }

        protected override void DoCheckClick(IDBfDuplicateEntityOptionGridView row, IDBfDuplicateEntityOptionGridView[] selectedRows)
        {
            if (IsLockedItem(row))
                return;
            // The new value is the inverse of the clicked row. For example, clicking a checked row
            // among three selected rows, one of them locked, unchecks the other two and leaves the
            // locked row as it was.
            var value = !row.Check;
            selectedRows.Where(i => !IsLockedItem(i)).ForEach(i => i.Check = value);

        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches to any grid view of the duplicate option grid type.
                return view.ViewInfo.IsViewGrid<IDBfDuplicateEntityOptionGridView>();
            }
        }
    }

}
