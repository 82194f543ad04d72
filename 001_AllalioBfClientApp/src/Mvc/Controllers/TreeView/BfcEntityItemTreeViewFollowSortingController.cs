/*
 * Orders a DevExpress tree list by each row's Follow value and works out which selected nodes can
 * be moved up or down among their siblings. While FollowSorting is on, CompareNodeValues ranks
 * sibling nodes by Follow, and the Updated handler sorts the first column if no column is sorted,
 * so the tree actually sorts. PrepareGroupItems groups the selection by parent, orders each level
 * by Follow, and splits it into runs of adjacent selected nodes. Each run becomes a GroupItem that
 * knows its neighbour above and below and produces the new Follow values to save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Mvc.Controllers.TreeView
{
  /// <summary>
  /// Контроллер для элемента, иерархического допускающего изменение последовательности
  /// на основе следования и группово поддерживающего его автоматическое сохранение.
  /// </summary>
  [MvcController]
  public class BfcEntityItemTreeViewFollowSortingController : BfcBaseEntityItemFollowSortingController,
                                                              IBfcEntityItemTreeViewFollowSortingController
  {
    #region Properties

    /// <summary>
    /// Casts View to IMvcTreeView on every access; Checker attaches this controller only to views
    /// of that type.
    /// </summary>
    private TreeList TreeListControl
    {
      get
      {
        return ((IMvcTreeView)View).TreeListControl;
      }
    }

    /// <summary>
    /// Name of the column this controller sorted on its own, kept so that sort can be undone when
    /// follow sorting is turned off.
    /// </summary>
    private string autoEnabledSortColumnForFollowSorting;

    #endregion

    #region Methods

    #region overriden

    public override void Initialize()
    {
      base.Initialize();

      // Subscribed after base initialization so the comparer is in place before the tree first
      // sorts.
      TreeListControl.CompareNodeValues += TreeListControl_CompareNodeValues;
    }

    #region Abstract BfcBaseEntityItemFollowSortingController

    protected override void SetSortMarkerVisible(bool visible)
    {
      ((IMvcTreeView)View).HideSortMarker = !visible;
    }

    protected override bool IsQuickFilterButtonClick(int x, int y)
    {
      return ((IMvcTreeView)View).IsQuickFilterButton(x, y);
    }

    protected override bool DoCanActionSortAlphabatically()
    {
      if (
        TreeListControl.FocusedNode == null ||
          TreeListControl.FocusedNode.TreeList == null)
        return false;

      // Alphabetical sorting needs more than one node on the focused level: the parent's children
      // for nested nodes, or the root nodes otherwise.
      return TreeListControl.FocusedNode.ParentNode.With(i => i.Nodes.Count > 1, () => TreeListControl.Nodes.Count > 1);
    }

    protected override void DoUpdateActionUpDownEnableStateUpdate()
    {
      var all = IsAllSelectedNotArch;
      var items = PrepareGroupItems();
      // A move is enabled only if there is at least one group, every group can move that way, and
      // IsAllSelectedNotArch holds.
      _canMoveDown = items.Count > 0 && items.All(i => i.IsAllowMove(MoveKind.Down)) && all;
      _canMoveUp = items.Count > 0 && items.All(i => i.IsAllowMove(MoveKind.Up)) && all;
    }

    protected override bool IsColumnClick(int x, int y)
    {
      var info = TreeListControl.CalcHitInfo(new Point(x, y));
      // Counts only hits on a column header while it is being pressed or dragged.
      return info.HitInfoType == HitInfoType.Column &&
             (TreeListControl.State == TreeListState.ColumnDragging ||
              TreeListControl.State == TreeListState.ColumnMouseDown);
    }

    [SubscribeAttribute(MvcEventKeys.Updated)]
    private void DoView_Updated(object o, EventArgs ea)
    {
      // Batches the sort changes into one repaint; the finally block ends the update even on the
      // early return.
      TreeListControl.BeginUpdate();
      try
      {
        var columns = TreeListControl.Columns.Cast<TreeListColumn>();
        if (!columns.AnySafe())
          return;

        if (FollowSorting)
        {
          // The tree list only sorts when some column has a SortIndex, so the first column is
          // sorted to make the Follow comparer run.
          if (!columns.Any(i => i.SortIndex >= 0))
          {
            var first = columns.First();
            autoEnabledSortColumnForFollowSorting = first.Name;
            first.SortIndex = 0;
          }
        }
        else if (autoEnabledSortColumnForFollowSorting.IsNotEmpty())
        {
          // Clears sorting only if no other column has been sorted since. The stored name is
          // dropped either way.
          if (columns.All(i => i.SortIndex < 0 || i.Name == autoEnabledSortColumnForFollowSorting))
          {
            columns.ForEach(i => i.SortIndex = -1);
          }

          autoEnabledSortColumnForFollowSorting = null;
        }
      }
      finally
      {
        TreeListControl.EndUpdate();
      }
    }

    #endregion

    private void TreeListControl_CompareNodeValues(object sender, CompareNodeValuesEventArgs e)
    {
      if (!FollowSorting)
        return;

      var data1 = ((IMvcTreeView)View).GetDataRowByNode(e.Node1) as IBfFollowSorting;
      var data2 = ((IMvcTreeView)View).GetDataRowByNode(e.Node2) as IBfFollowSorting;
      if (data1 != null && data2 != null)
      {
        // For example, Follow values 1.5 and 3 give -1, so Node1 comes first. If either row lacks
        // IBfFollowSorting, e.Result is left unchanged.
        e.Result = Comparer<double>.Default.Compare(data1.Follow, data2.Follow);
      }
    }

    protected override List<IBfcMovedGroupItem> PrepareGroupItems()
    {
      var result = new List<IBfcMovedGroupItem>();
      foreach (
        var pg in
          TreeListControl.Selection
                         .OfType<TreeListNode>().GroupBy(i => i.ParentNode))
      {
        var currParent = pg.Key;
        // A set of this parent's selected nodes, used for membership tests in the loop below.
        var selected = pg.ToHash();

        // The whole sibling level, root nodes when the parent is null, ordered by Follow to match
        // the displayed order. Every row is cast to IBfFollowSorting.
        var items = currParent.With(i => i.Nodes, TreeListControl.Nodes)
               .OfType<TreeListNode>()
               .Select(i => Tuple.Create(i, (IBfFollowSorting)((IMvcTreeView)View).GetDataRowByNode(i)))
               .OrderBy(i => i.Item2.Follow)
               .ToArray();

        // Starts a new group at each unselected gap. For a level A,B,C,D,E with B, C and E
        // selected, the groups are [B,C] and [E].
        IBfcMovedGroupItem currManyNode = null;
        foreach (var node in items)
        {
          if (!selected.Contains(node.Item1))
          {
            currManyNode = null;
            continue;
          }

          if (currManyNode == null)
          {
            currManyNode = new GroupItem(node.Item1, items);
            result.Add(currManyNode); 
          }
          else
          {
            ((GroupItem) currManyNode).AddNode(node.Item1);
          }
        }
      }

      // Чистка выбранных узлов уровней по полному выделению
      result.RemoveAll(i => ((GroupItem)i).IsAllLevelSelected);

      return result;
    }

    private class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Requires a tree view whose entity item is defined and implements IBfFollowSorting.
        return view is IMvcTreeView &&
               view.ViewInfo.IsEntityItemDefined() &&
               view.ViewInfo.IsViewOf<IBfFollowSorting>();
      }
    }

    private class GroupItem : IBfcMovedGroupItem
    {
      /// <summary>
      /// The group's nodes in Follow order. newValues runs parallel to it once SetupNewValues has
      /// been called.
      /// </summary>
      private readonly List<TreeListNode> nodes = new List<TreeListNode>();
      private readonly List<Double> newValues = new List<double>();
      /// <summary>
      /// Position caches: -1 means not yet computed.
      /// </summary>
      private int firstNodeIndex = -1;
      private int lastNodeIndex = -1;
      private readonly Tuple<TreeListNode, IBfFollowSorting> [] levelNodes;

      /// <summary>
      /// levelNodes is the whole Follow-ordered level, and every group on that level shares the
      /// same array.
      /// </summary>
      public GroupItem(TreeListNode node, Tuple<TreeListNode, IBfFollowSorting> [] levelNodes)
      {
        AddNode(node);
        this.levelNodes = levelNodes;
      }

      public void AddNode(TreeListNode node)
      {
        nodes.Add(node);
      }

      public Int32 ItemsCount
      {
        get { return nodes.Count; }
      }

      public Boolean IsAllLevelSelected
      {
        // Nodes are distinct members of the level, so equal counts mean the entire level is
        // selected.
        get { return nodes.Count == levelNodes.Length; }
      }
      
      private Guid ParentId
      {
        // Every node shares one parent because grouping is by ParentNode, so the first node's
        // parent is used.
        get { return nodes[0].ParentNode.With(i => i.Tag as IBfBaseEntityItem).With(i => i.EntityId); }
      }

      /// <summary>
      /// Keeps the values ascending in node order. With val 10 and delta 1 the list is [10,11,12].
      /// With delta -1 the values 10, 9, 8 are inserted at the front, giving [8,9,10].
      /// </summary>
      public void SetupNewValues(Double val, Double delta)
      {
        newValues.Clear();
        for (Int32 i = 0; i < ItemsCount; i++)
        {
          if (delta > 0)
            newValues.Add(val + delta * i);
          else
            newValues.Insert(0, val + delta * i);
        }
      }

      public IEnumerable<Tuple<Guid, Guid, Double>> ResultItems
      {
        get
        {
          for (int i = 0; i < nodes.Count; i++)
          {
            // SetupNewValues must have run first so that newValues has an entry for each node.
            yield return Tuple.Create(GetEntityId(i), ParentId, newValues[i]);
          }
        }
      }

      public Guid GetEntityId(Int32 groupedNodeIndex)
      {
        return ((IBfBaseEntityItem) nodes[groupedNodeIndex].Tag).EntityId;
      }

      private TreeListNode FirstNode
      {
        get { return nodes[0]; }
      }

      private TreeListNode LastNode
      {
        get { return nodes[nodes.Count - 1]; }
      }

      private int FirstNodeIndex
      {
        get
        {
          if (firstNodeIndex == -1)
          {
            // Computed once, on first use; later calls to AddNode do not refresh it.
            firstNodeIndex = levelNodes.Select(i => i.Item1).ToList().IndexOf(FirstNode);
          }
          return firstNodeIndex;
        }
      }

      private int LastNodeIndex
      {
        get
        {
          if (lastNodeIndex == -1)
          {
            lastNodeIndex = levelNodes.Select(i => i.Item1).ToList().IndexOf(LastNode);
          }
          return lastNodeIndex;
        }
      }

      private Boolean IsTop
      {
        get { return levelNodes[0].Item1 == FirstNode; }
      }

      private Boolean IsBottom
      {
        get { return levelNodes[levelNodes.Length - 1].Item1 == LastNode; }
      }

      public Boolean IsAllowMove(MoveKind kind)
      {
        // A group can move up unless it starts the level, and down unless it ends the level.
        return (!IsTop && kind == MoveKind.Up) ||
               (kind == MoveKind.Down && !IsBottom);
      }

      /// <summary>
      /// Returns the neighbour just outside the run. In a level of 5 with the group at positions
      /// 1–2, Up gives 0 and Down gives 3. Returns -1 when the move is not allowed.
      /// </summary>
      private Int32 GetTargetIndex(MoveKind kind)
      {
        if (!IsAllowMove(kind))
          return -1;

        switch (kind)
        {
          case MoveKind.Up:
            var i = FirstNodeIndex - 1;
            if (i < 0)
              return -1;
            return i;
          case MoveKind.Down:
            var j = LastNodeIndex + 1;
            if (j >= levelNodes.Length)
              return -1;
            return j;
          default:
            throw new InvalidOperationException("Invalid kind {0}".FormatEx(kind));
        }
      }

      public Double GetTargetFollowValue(MoveKind kind)
      {
        var i = GetTargetIndex(kind);
        // 0 is returned when there is no neighbour in that direction.
        if (i == -1)
          return 0;

        return levelNodes[i].Item2.Follow;
      }

      public Guid GetTargetId(MoveKind kind)
      {
        var i = GetTargetIndex(kind);
        if (i == -1)
          return Guid.Empty;

        // The neighbour's entity id, or Guid.Empty when there is no target.
        return levelNodes[i].Item2.With(i2 => i2 as IBfBaseEntityItem)
          .With(i2 => i2.EntityId);
      }
    }

    #endregion

    #endregion
  }
}
