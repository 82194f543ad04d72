/*
 * Drives one grid of favourite-view rows in either of two modes: the list of all views (view name
 * contains "FavoritesAll"), where rows are added to favourites, or the favourites list, where they
 * are removed and reordered. Both modes edit the same Views binding list, which comes from the
 * parent view's IBfcFavoritesCommentOptionsController. On each row, Check marks a favourite and
 * Index gives its position, with -1 when it is not a favourite. Keyboard, mouse, action and
 * drag-drop handlers all funnel into SwitchCheck, SwitchRows or DoCheckClick, and the mode chosen
 * in Initialize gates every one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.BandedGrid;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.BindingList;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [MvcController(MvcControllerFlags.HasControlBindings | MvcControllerFlags.HasDataSource)]
    public class BfcFavoritesOptionsController : MvcBaseGridDragDropController<IBfcFavoritesDataObject>,
                                                 IMvcOptionsSubViewSaveLoadSupport,
                                                 IMvcDataSourceProvider,
                                                 IMvcControlBindingsProvider
    {
        /// <summary>
        /// Lets this controller attach only to views whose ViewInfo describes
        /// IBfcFavoritesDataObject rows.
        /// </summary>
        class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IBfcFavoritesDataObject>();
            }
        }

        #region - Components -

        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

        #endregion

        [Inject]
        public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }

        #region - Actions -

        [Inject, AllalioImage("Move_up"), MvcAction("FavoritesEditor", "Move Up", Flags = MvcActionFlags.ForSingleDataObject, ShortCut = Keys.Control | Keys.Up)]
        public MvcSimpleAction ActionMoveUp { get; set; }

        [Inject, AllalioImage("Move_down"), MvcAction("FavoritesEditor", "Move Down", Flags = MvcActionFlags.ForSingleDataObject, ShortCut = Keys.Control | Keys.Down)]
        public MvcSimpleAction ActionMoveDown { get; set; }

        [Inject, AllalioImage("AddAction"), MvcAction("FavoritesEditor", "Add to Favorites", Flags = MvcActionFlags.ForSingleDataObject, ShortCut = Keys.Space)]
        public MvcSimpleAction ActionAddToFavorite { get; set; }

        [Inject, AllalioImage("Remove"), MvcAction("FavoritesEditor", "Remove from Favorites", Flags = MvcActionFlags.ForSingleDataObject, ShortCut = Keys.Delete)]
        public MvcSimpleAction ActionRemoveFromFavorite { get; set; }

        #endregion

        #region - View -

        public new IMvcGridView View
        {
            get { return (IMvcGridView)base.View; }
        }

        /// <summary>
        /// Must run base.Initialize first, because isAllViews and the action visibility below
        /// depend on View being available; the "Hard" visibility item shows Add only in all-views
        /// mode and Remove, Move Up and Move Down only in favourites mode.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            isAllViews = View.ViewName.Contains("FavoritesAll");
            // User sorting, column moving and column resizing are switched off on the grid.
            View.ControlGridView.OptionsCustomization.AllowSort = false;
            View.ControlGridView.OptionsCustomization.AllowColumnMoving = false;
            View.ControlGridView.OptionsCustomization.AllowColumnResizing = false;
            SetupSimpleAction(ActionAddToFavorite, DoAddToFavoritesExecute, CanAddToFavoritesUpdate);
            SetupSimpleAction(ActionMoveUp, DoMoveUpExecute, CanMoveUp);
            SetupSimpleAction(ActionMoveDown, DoMoveDownExecute, CanMoveDown);
            SetupSimpleAction(ActionRemoveFromFavorite, DoRemoveFromFavoritesExecute, CanRemoveFromFavoritesUpdate);
            ActionAddToFavorite.Visible.SetItemValue("Hard", isAllViews);
            ActionRemoveFromFavorite.Visible.SetItemValue("Hard", !isAllViews);
            ActionMoveUp.Visible.SetItemValue("Hard", !isAllViews);
            ActionMoveDown.Visible.SetItemValue("Hard", !isAllViews);
        }

        private bool isAllViews;

        /// <summary>
        /// Runs on each DataObjectFocused event and refills ViewList with every configured view
        /// available for the main form, as lookup items carrying the view name, caption and small
        /// image; ControlBindings uses that list for the ViewName column.
        /// </summary>
        [Subscribe(MvcEventKeys.DataObjectFocused)]
        private void DoView_Activate(object sender, EventArgs ea)
        {
            ViewList.SetupDataSource(ClientViewsConfiguration.Views().Where(i => i.AvailableForMainForm)
                                                             .Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.ViewName,
                                                                                                                       i.Caption,
                                                                                                                       i.SmallImageSafe())));
        }
        /// <summary>
        /// Selected rows plus the focused row, with nulls dropped, so an action still has a target
        /// when nothing is explicitly selected.
        /// </summary>
        private IEnumerable<IBfcFavoritesDataObject> SelectedRows
        {
            get
            {
                var selRows = View.GetSelectedDataObjects().UnionOne(View.GetFocusedDataObject()).Cast<IBfcFavoritesDataObject>().Where(i => i != null);
                return selRows;
            }
        }

        #region - LargeIcon Check Implementation -

        #region - ViewInfo -

        /// <summary>
        /// The cached hint text is static and is loaded on the first tooltip request, so all
        /// instances share it.
        /// </summary>
        private static readonly string property_LargeIcon = ReflectOn<IBfcFavoritesDataObject>.GetPropertyName(i => i.LargeIcon);
        private static string property_LargeIconHintText;

        [Subscribe(MvcEventKeys.ToolTipShow)]
        private void DoView_ToolTipShow(object sender, MvcToolTipEventArgs ea)
        {
            // Tooltips for every column other than LargeIcon are left to default handling.
            if (ea.ItemName != property_LargeIcon)
                return;
            if (property_LargeIconHintText.IsNullOrEmpty())
                property_LargeIconHintText = GetString("FavoritesCheckHint");
            ea.Info = new ToolTipControlInfo(null, property_LargeIconHintText) { ImmediateToolTip = true, ToolTipType = ToolTipType.Default };
        }
        #endregion                                

        /// <summary>
        /// Sets Check to the given value, or flips it when check is null, and keeps Index
        /// consistent. Appending with no beforeRow uses max checked Index + 1, or 0 for the first
        /// favourite. Inserting before beforeRow takes its Index and shifts each checked row at or
        /// past that Index up by one: with A0,B1,C2, dropping D before B gives D1,B2,C3. Unchecking
        /// sets Index to -1 and renumbers the remaining favourites 0..n-1 in their current order,
        /// so A0,C3 becomes A0,C1.
        /// </summary>
        private void SwitchCheck(object obj, bool? check, object beforeObj = null)
        {
            var row = obj as IBfcFavoritesDataObject;
            if (row == null)
                return;
            var beforeRow = beforeObj as IBfcFavoritesDataObject;

            row.Check = check ?? !row.Check;
            if (row.Check)
            {
                // The snapshot excludes row itself, so a row that is already checked is neither
                // counted in the max nor shifted by its own insertion.
                var arr = Views.Where(i => i.Check && i != row).ToArray();
                if (beforeRow == null)
                    row.Index = arr.Any() ? arr.Max(i => i.Index) + 1 : 0;
                else
                {
                    // A row already placed directly before beforeRow keeps its Index, which makes
                    // a repeated drop onto the same spot a no-op.
                    if (row.Index < 0 || row.Index != beforeRow.Index - 1)
                    {
                        row.Index = beforeRow.Index;
                        arr.Where(i => i != row && i.Index >= beforeRow.Index).ForEach(i => i.Index += 1);
                    }
                }
            }
            else
            {
                row.Index = -1;
                Views.Where(i => i.Check).OrderBy(i => i.Index).ToArray().ForEach((i, n) => i.Index = n);
            }
        }

        [Subscribe(MvcEventKeys.KeyDown)]
        private void DoView_ProcessKey(object sender, KeyEventArgs e)
        {
            // Space and similar keys on the grid toggle LargeIcon on the focused row and the
            // selection.
            View.ProcessCheckBox_ProcessKey<IBfcFavoritesDataObject>(e,
                                            (i, sel) => DoCheckClick(i, sel),
                                            false);
        }

        [Subscribe(MvcEventKeys.MouseClick)]
        private void View_MouseClick(object sender, MouseEventArgs e)
        {
            // A click on the LargeIcon check box toggles LargeIcon on the clicked row together
            // with the current selection.
            View.ProcessCheckBox_MouseClick<IBfcFavoritesDataObject>(e, i => i.LargeIcon,
                                            (i, sel) => DoCheckClick(i, sel),
                                            false, true, null);
        }

        [Subscribe(MvcEventKeys.MouseDoubleClick)]
        private void DoView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // When the helper reports that the double-click did not hit the LargeIcon check box,
            // the double-click instead flips favourite membership (Check) of the row under the
            // mouse.
            if (!View.ProcessCheckBox_MouseClick<IBfcFavoritesDataObject>(e, i => i.LargeIcon,
                                                (i, sel) => DoCheckClick(i, sel),
                                                false, true, null))
            {
                var row = View.GetDataObject(e.Location.X, e.Location.Y);
                SwitchCheck(row, null);
            }
        }

        /// <summary>
        /// All affected rows get the inverse of the first row's LargeIcon value, so a mixed
        /// selection becomes uniform: first false and the rest true gives all true.
        /// </summary>
        private void DoCheckClick(IBfcFavoritesDataObject row, IBfcFavoritesDataObject[] sel)
        {
            var sel2 = sel.UnionOneSafe(row);
            var largeIcon = sel2.Select(i => i.LargeIcon).FirstOrDefault();
            sel2.ForEach(i => i.LargeIcon = !largeIcon);
        }
        #endregion

        #region - Move Up, Down Actions -

        /// <summary>
        /// The cast gives null if the view does not support next/previous navigation; the move
        /// methods dereference the result without a check.
        /// </summary>
        private IMvcTableNextPrevSupport NextPrevSupport
        {
            get { return View as IMvcTableNextPrevSupport; }
        }

        /// <summary>
        /// Enabled only in favourites mode when at least one selected row has a previous row that
        /// is not itself selected.
        /// </summary>
        private bool CanMoveUp()
        {
            var selected = SelectedRows.ToArray();
            return !isAllViews && selected.Any(i =>
                                               {
                                                   var o = NextPrevSupport.GetPrevObject(i);
                                                   return o != null && !selected.Contains(o);
                                               });
        }

        private bool CanMoveDown()
        {
            var selected = SelectedRows.ToArray();
            return !isAllViews && selected.Any(i =>
                                               {
                                                   var o = NextPrevSupport.GetNextObject(i);
                                                   return o != null && !selected.Contains(o);
                                               });
        }

        /// <summary>
        /// Rows are processed in ascending Index so the upper rows move first; a neighbour that is
        /// also selected is skipped, so two selected rows never swap with each other.
        /// </summary>
        protected void DoMoveUpExecute()
        {
            var selected = SelectedRows.OrderBy(i => i.Index).ToArray();
            selected.ForEach(i =>
                             {
                                 var o = NextPrevSupport.GetPrevObject(i);
                                 if (o != null && !selected.Contains(o))
                                     SwitchRows(i, o);
                             });
        }

        /// <summary>
        /// Mirror of DoMoveUpExecute: descending Index so the lowest rows move first.
        /// </summary>
        protected void DoMoveDownExecute()
        {
            var selected = SelectedRows.OrderByDescending(i => i.Index).ToArray();
            selected.ForEach(i =>
                             {
                                 var o = NextPrevSupport.GetNextObject(i);
                                 if (o != null && !selected.Contains(o))
                                     SwitchRows(i, o);
                             });
        }

        /// <summary>
        /// Swaps only the Index values; how the rows are displayed follows from those values, not
        /// from their order in the list.
        /// </summary>
        private static void SwitchRows(object obj1, object obj2)
        {
            var o1 = (IBfcFavoritesDataObject)obj1;
            var o2 = (IBfcFavoritesDataObject)obj2;
            if ((o1 == null) || (o2 == null))
                return;
            var index = o1.Index;
            o1.Index = o2.Index;
            o2.Index = index;
        }
        #endregion

        #region - Simple Add to Favorite, Remove from Favorite Actions -
        /// <summary>
        /// Add is enabled only in all-views mode when some targeted row is not yet a favourite;
        /// Remove mirrors this for the favourites list.
        /// </summary>
        private bool CanAddToFavoritesUpdate()
        {
            return isAllViews && SelectedRows.AnySafe(i => !i.Check);
        }

        private bool CanRemoveFromFavoritesUpdate()
        {
            return !isAllViews && SelectedRows.AnySafe(i => i.Check);
        }


        private void DoAddToFavoritesExecute()
        {
            // The ToArray snapshot keeps the selection fixed while SwitchCheck changes Check and
            // Index on the rows.
            SelectedRows.Where(i => !i.Check).ToArray().ForEach(i => SwitchCheck(i, null));
        }

        private void DoRemoveFromFavoritesExecute()
        {
            SelectedRows.Where(i => i.Check).ToArray().ForEach(i => SwitchCheck(i, null));
        }
        #endregion

        #region - IMvcOptionsSubViewSaveLoadSupport I/F -

        /// <summary>
        /// Always allows saving; the remaining members do nothing because edits are applied
        /// directly to the shared Views list.
        /// </summary>
        public bool SavingOptions()
        {
            return true;
        }

        public void SaveOptions()
        {
        }

        public void LoadOptions()
        {
        }

        public void ValidateOptions(AllalioErrorInfoContainer errorInfo)
        {
        }

        public void CancelOptions()
        {
        }
        #endregion

        /// <summary>
        /// Fetched from the parent view's service on every access; this controller never keeps its
        /// own copy of the list.
        /// </summary>
        private AllalioDataObjectBindingList<IBfcFavoritesDataObject> Views
        {
            get { return View.ParentView.GetService<IBfcFavoritesCommentOptionsController>().Views; }
        }
        #endregion

        #region - IMvcDataSourceProvider I/F -
        private BindingSource dataSource;

        public object DataSource
        {
            get
            {
                // Created lazily once per controller and wrapping the shared Views list, so both
                // grids bind to the same rows.
                if (dataSource == null)
                    dataSource = new BindingSource(Views, string.Empty);
                return dataSource;
            }
        }
        #endregion
        #region - Paint CheckBox -
        protected override void DoPaint(object sender, PaintEventArgs e)
        {
            // Custom painting, which covers the check boxes, is drawn only in favourites mode.
            if (isAllViews)
                return;
            base.DoPaint(sender, e);
        }
        #endregion
        #region - Drag and Drop support -

        protected override void DoDragOverSetFocuse(MvcDragDropContext context, MvcDragOverEventArgs e)
        {
            if (isAllViews)
                return;
            base.DoDragOverSetFocuse(context, e);
        }

        protected override bool DoCanDrop(MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e)
        {
            // Rejects drags from grids of other row types, drags within the all-views list onto
            // itself, and drops on column headers.
            if (!context.View.ViewInfo.IsViewOf<IBfcFavoritesDataObject>())
                return false;
            if (isAllViews && context.View == View)
                return false;
            var hi = View.ControlGridView.CalcHitInfo(x, y);
            if (hi.InColumn)
                return false;
            return true;
        }

        protected override void DoDragDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y)
        {
            // Rows are taken in descending Index; each SwitchCheck inserts its row just ahead of
            // beforeRow and pushes beforeRow down, so the dropped rows end up together in front of
            // it.
            var rows = GetRows(context).OrderByDescending(i => i.Index).ToArray();
            if (rows.Length == 0)
                return;
            DoApplyDragDrop(() =>
                            {
                                var beforeRow = GetInsertBeforeColumn(x, y);
                                foreach (var row in rows)
                                    SwitchCheck(row, !isAllViews, beforeRow);
                                UpdateFocuseAndSelect(rows);
                            });
        }

        #endregion

        #region - IMvcControlBindingsProvider I/F -
        public MvcBindingSource<AllalioImageComboBoxItem> ViewList
        {
            get
            {
                if (viewList == null)
                    viewList = new MvcBindingSource<AllalioImageComboBoxItem>();
                return viewList;
            }
        }
        public IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                // Offline lookup binding that shows the ViewName column through ViewList's
                // captions and images.
                yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IBfcFavoritesDataObject>(i => i.ViewName, ViewList, MvcViewControlBindingKind.Offline);
            }
        }

        private MvcBindingSource<AllalioImageComboBoxItem> viewList;
        #endregion
    }
}
