/*
 * Makes the Code column of grid and tree views sort by the number inside each code instead of by
 * text. Initialize hooks the tree's CompareNodeValues and the grid's CustomColumnSort events. Grid
 * columns raise CustomColumnSort only in Custom sort mode, so that mode is set on the Code column
 * whenever the data source changes or settings load. Both handlers skip other columns and empty
 * values, then compare the integers that GetCode extracts. The Checker attaches the controller
 * only to tree or grid views of a root entity item.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    using System;
    using System.Collections.Generic;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.BandedGrid;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraTreeList;
    using Ninject.Core;
    using Allalio.Bf.Client.App.Mvc.Controllers.TreeView;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Views.GridView;
    using Allalio.Bf.Client.Mvc.Views.TreeView;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Server.EntityManager.Configuration;
    using Allalio.Components;
    using Allalio.Components.MessageBroker;

    [MvcController]
    internal class BfcEntitySortingController : MvcBaseController
    {
        /// <summary>
        /// Property name of Code, matched against each column's FieldName to find the Code column.
        /// </summary>
        private static readonly string pCode = ReflectOn<IBfEntityCodeSupport>.GetPropertyName(i => i.Code);
        /// <summary>
        /// Digits searched by IndexOfAny to find where the numeric part of a code begins.
        /// </summary>
        private static readonly char[] nums = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        [Inject, Optional]
        public IBfcEntityItemTreeViewFollowSortingController EntityItemTreeViewFollowSortingController { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            (View as IMvcTreeView).With(i => i.TreeListControl.CompareNodeValues += TreeListControl_CompareNodeValues);
            (View as IMvcGridView).With(i => i.ControlGridView.CustomColumnSort += ControlGridView_CustomColumnSort);
        }

        [Subscribe(MvcEventKeys.View_DataSourceChanged)]
        private void DoView_LayoutChanging(object sender, EventArgs ea)
        {
            // The Custom sort mode is applied to the Code column as it exists at this moment, so
            // it is set again on each data source change.
            SetupCustomSortForCode();
        }

        [Subscribe(MvcEventKeys.View_SettingsLoaded)]
        private void DoView_SettingsLoaded(object sender, EventArgs ea)
        {
            SetupCustomSortForCode();
        }

        /// <summary>
        /// If the grid has no column named after Code, nothing is changed.
        /// </summary>
        private void SetupCustomSortForCode()
        {
            (View as IMvcGridView).With(i =>
            i.ControlGridView.Columns.ColumnByFieldName(pCode).With(j => j.SortMode = ColumnSortMode.Custom));
        }

        private void ControlGridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.With(i => i.FieldName) != pCode)
            {
                return;
            }

            // If either value is empty, Handled stays false and the grid orders that pair with its
            // default comparison.
            if ((e.Value1 as string).IsNullOrEmpty() || (e.Value2 as string).IsNullOrEmpty())
            {
                return;
            }

            // Handled must be true for the grid to use Result; "X10" against "X9" compares 10 with
            // 9 and gives a positive result, where text order would put "X10" first.
            e.Handled = true;
            e.Result = Comparer<int>.Default.Compare(GetCode(e.Value1 as string), GetCode(e.Value2 as string));
        }

        private void TreeListControl_CompareNodeValues(object sender, CompareNodeValuesEventArgs e)
        {
            // When the tree follows another sort order the default comparison stays. The optional
            // injected controller may be absent, in which case the tree does not follow.
            if (this.EntityItemTreeViewFollowSortingController != null && this.EntityItemTreeViewFollowSortingController.FollowSorting)
            {
                return;
            }

            if (e.Column.With(i => i.FieldName) != pCode)
            {
                return;
            }

            if ((e.NodeValue1 as string).IsNullOrEmpty() || (e.NodeValue2 as string).IsNullOrEmpty())
            {
                return;
            }

            // Result is left untouched for other columns and empty values, keeping the tree's own
            // comparison for them.
            e.Result = Comparer<int>.Default.Compare(GetCode(e.NodeValue1 as string), GetCode(e.NodeValue2 as string));
        }

        private static int GetCode(IBfEntityCodeSupport dataObject)
        {
            // Sorting through the object delegates to the string overload.
            return GetCode(dataObject.Code);
        }

        /// <summary>
        /// Parses from the first digit to the end, so "AB12" gives 12. The tail must be all digits
        /// and fit in an int, otherwise the code counts as 0.
        /// </summary>
        private static int GetCode(string code)
        {
            if (code.IsNullOrEmpty())
            {
                return 0;
            }

            int start = code.IndexOfAny(nums);
            if (start < 0)
            {
                return 0;
            }

            int value;
            // TryParse leaves value at 0 when it fails, so its return flag is not needed; "-5"
            // gives 5 because the minus sign is not a digit.
            int.TryParse(code.Substring(start), out value);
            return value;
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Only tree or grid views whose entity item is defined and is a root qualify; all
                // other views get false.
                if (view.IsTreeView() || view.IsGridView())
                {
                    if (view.ViewInfo.IsEntityItemDefined())
                    {
                        return view.ViewInfo.EntityItemInfo().IsRoot();
                    }
                }

                return false;
            }
        }
    }
}
