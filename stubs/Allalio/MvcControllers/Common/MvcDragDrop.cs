// Stand-in for the maker's framework: drag and drop of rows between views (context, arguments, grid and main-view drop controllers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers.Common
{
    /// <summary>What is dragged: the view it comes from and the keys of its focused and selected rows.</summary>
    public class MvcDragDropContext
    {
        public MvcDragDropContext(IMvcBaseView view, object focusedId, object[] selectedIds)
        {
            View = view;
            FocusedId = focusedId;
            SelectedIds = selectedIds ?? new object[0];
        }

        public IMvcBaseView View { get; private set; }
        public object FocusedId { get; private set; }
        public object[] SelectedIds { get; private set; }

        /// <summary>The selected keys, or the focused one when nothing is selected.</summary>
        public object[] GetObjectIds()
        {
            if (SelectedIds.Length > 0)
                return SelectedIds;
            return FocusedId == null ? new object[0] : new[] { FocusedId };
        }
    }

    public class MvcDragOverEventArgs : EventArgs
    {
        public MvcDragOverEventArgs()
        {
            AllowDrop = new MvcBoolList();
        }

        public MvcBoolList AllowDrop { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>Views that can step to the next and previous data object.</summary>
    public interface IMvcTableNextPrevSupport
    {
        object GetNextObject(object current);
        object GetPrevObject(object current);
    }

    /// <summary>The views configuration seen by the common views (dashboards, presets).</summary>
    public interface IMvcCommonViewsConfiguration
    {
        IAllalioConfigurationNode MainCategory { get; }
    }

    /// <summary>
    /// Drag and drop of rows of type T inside a grid view (reordering) and from other views. Derived controllers say
    /// whether a drop is allowed (DoCanDrop) and do it (DoDragDrop).
    /// </summary>
    public class MvcBaseGridDragDropController<T> : MvcBaseController where T : class
    {
        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        public new IMvcGridView View
        {
            get { return (IMvcGridView)base.View; }
        }

        /// <summary>The general controller of the detail view this grid is part of (null outside one).</summary>
        protected MvcBaseDetailViewGeneralController parentDetailViewGeneralController
        {
            get
            {
                var parent = View == null ? null : View.ParentView;
                return parent == null || !parent.IsDetailView() ? null : parent.FindService<MvcBaseDetailViewGeneralController>();
            }
        }

        /// <summary>True when a drop of context at (x, y) is allowed.</summary>
        protected virtual bool CanDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e)
        {
            DoDragOverSetFocuse(context, e);
            return DoCanDrop(context, x, y, e);
        }

        protected virtual bool DoCanDrop(MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e)
        {
            return context != null && GetRows(context).Any();
        }

        protected virtual void DoDragDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y)
        {
        }

        /// <summary>Moves the focus of the view to the row under the cursor while dragging.</summary>
        protected virtual void DoDragOverSetFocuse(MvcDragDropContext context, MvcDragOverEventArgs e)
        {
        }

        /// <summary>Paints the drop marker.</summary>
        protected virtual void DoPaint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>The dragged data objects of type T.</summary>
        protected IEnumerable<T> GetRows(MvcDragDropContext context)
        {
            var table = context == null ? null : context.View as IMvcTableView;
            if (table == null)
                return new T[0];
            return context.GetObjectIds().Select(id => table.GetDataObjectByKey(id) as T).Where(i => i != null).ToArray();
        }

        /// <summary>The row under (x, y) of this view, the dragged rows go before it; null below the last row.</summary>
        protected T GetInsertBeforeColumn(int x, int y)
        {
            return View == null ? null : View.GetDataObject(x, y) as T;
        }

        static object KeyOf(T row)
        {
            var p = row.GetType().GetProperty("Id");
            return p == null ? row : p.GetValue(row, null);
        }

        /// <summary>Runs apply after the view has been updated.</summary>
        protected void DoApplyDragDrop(Action apply)
        {
            if (ViewUpdatingStrategy != null)
                ViewUpdatingStrategy.Update(View, apply);
            else if (apply != null)
                apply();
        }

        /// <summary>Focuses and selects the given rows.</summary>
        protected void UpdateFocuseAndSelect(IEnumerable<T> rows)
        {
            var keys = (rows ?? new T[0]).Select(KeyOf).ToArray();
            if (keys.Length == 0 || View == null)
                return;
            View.SetSelection(keys);
            View.SetFocus(keys[0]);
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.Navigator
{
    using Allalio.Bf.Client.Mvc.Controllers.Common;

    /// <summary>How rows dropped on a navigator item relate to it.</summary>
    public enum MvcNavigatorReferenceKind
    {
        Forbidden,
        SelfReference,
        SubEntityItemReference,
    }

    /// <summary>Processes rows dropped on another view.</summary>
    public interface IMvcDropProcessService
    {
    }

    /// <summary>A filter item of a navigator.</summary>
    public interface IMvcFilterItemWrapper
    {
        /// <summary>The values the filter item currently selects.</summary>
        object GetFilterData();
    }

    /// <summary>
    /// Drops of rows of the main view on a navigator item (set or add a reference) or on a date (move the rows to it).
    /// </summary>
    public class MvcBaseDragDropMainViewController : MvcBaseController
    {
        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject, Optional]
        public IMvcMessagingService MessagingService { get; set; }

        /// <summary>Drops the rows of context on the navigator item id of tableItem.</summary>
        public void DropToItem(MvcDragDropContext context, object id, ICfgTableViewItem tableItem, bool add)
        {
            Refusable(() => DropToItemCore(context, id, tableItem, add));
        }

        /// <summary>Runs a drop; the server's refusal shows its message (a drop handler's exception would only be logged).</summary>
        private void Refusable(Action drop)
        {
            try { drop(); }
            catch (Allalio.Bf.Dtl.Exceptions.BfdServerException ex) { if (MessagingService != null) MessagingService.ShowError(ex); }
        }

        private void DropToItemCore(MvcDragDropContext context, object id, ICfgTableViewItem tableItem, bool add)
        {
            switch (GetReferenceKind(tableItem))
            {
                case MvcNavigatorReferenceKind.Forbidden:
                    return;
                case MvcNavigatorReferenceKind.SubEntityItemReference:
                    AddReferenceCore(context.GetObjectIds(), id, tableItem);
                    return;
                default:
                    if (add)
                        AddReferenceCore(context.GetObjectIds(), id, tableItem);
                    else
                        SetReferenceCore(context.GetObjectIds(), id, tableItem);
                    return;
            }
        }

        /// <summary>Moves the rows of context to a date, then refreshes the view.</summary>
        public void DropToDate(DateTime date, MvcDragDropContext context, string startPropertyName, string finishPropertyName)
        {
            if (ViewUpdatingStrategy != null) Refusable(() => ViewUpdatingStrategy.Update(View, () => MoveToDataCore(date, context, startPropertyName, finishPropertyName)));
            else Refusable(() => MoveToDataCore(date, context, startPropertyName, finishPropertyName));
        }

        protected virtual MvcNavigatorReferenceKind GetReferenceKind(ICfgTableViewItem tableItem)
        {
            return MvcNavigatorReferenceKind.Forbidden;
        }

        protected virtual void AddReferenceCore(object[] objectIds, object id, ICfgTableViewItem tableItem)
        {
        }

        protected virtual void SetReferenceCore(object[] objectIds, object newReferenceValue, ICfgTableViewItem tableItem)
        {
        }

        protected virtual void MoveToDataCore(DateTime date, MvcDragDropContext context, string startPropertyName, string finishPropertyName)
        {
        }
    }
}
