/*
 * Handles a drop of dragged entity-item nodes in a tree view by sending commands that give each
 * dropped item a new parent and position. The after-drag handler collects the dragged keys,
 * filters them through the view and sorts them into tree order by their ancestors' Follow values.
 * It then resolves the target and the new parent and hands everything to ProcessDrop. A single
 * item is placed by the server relative to the target. For several items, the client computes
 * evenly spaced Follow values between the target and the neighbouring value the server reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.TreeView;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.TreeView;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Components;
using Allalio.Dtl;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using DevExpress.XtraTreeList.Nodes;

namespace Allalio.Bf.Client.App.Mvc.Controllers.TreeView
{
	[MvcController]
	public class BfcEntityItemTreeViewDragDropController : MvcBaseTreeViewController
	{
		/// <summary>
		/// Attaches only to tree views with an entity item defined whose context has not disabled
		/// dragging nodes.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view is IMvcTreeView
					&& view.ViewInfo.IsEntityItemDefined()
					&& !((ICfgTreeViewContext)view.Context).DisableDragNodes;
			}
		}

		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Subscribe(MvcEventKeys.TreeViewAfterDragNodes)]
		void DoTreeView_AfterDragNodes(object sender, MvcTreeViewAfterDragNodes ea)
		{
			// Sorting makes the commands assign Follow values in the order the nodes appear in the
			// tree, so the dropped items keep their relative order.
			object[] ids = Sort(View.FilterDuplicateChilds(
				ea.DragNodes.Select(i => View.GetKeyValueForNode(i)).ToArray()
				));
			Guid targetId = ea.TargetNode.With(i => View.GetKeyValueForNode(i)).As<Guid>();

			// An empty target key ends the drop before any command is sent.
			if (targetId == Guid.Empty)
				return;

			// Dropping onto a node (Add) makes it the parent; dropping before or after it keeps
			// the target's own parent.
			Guid parentId = ea.Direction == DevExpress.XtraTreeList.DragInsertDirection.Add ?
				targetId :
				ea.TargetNode.ParentNode.With(i => View.GetKeyValueForNode(i)).As<Guid>();

			BfdEntiyTreeInsertDirection direction = GetDirection(ea.Direction);

			ProcessDrop(
				ViewUpdatingStrategy,
				Connection,
				View,
				Configuration.DatabaseId(),
				ids,
				targetId,
				parentId,
				direction
				);
		}

		public static void ProcessDrop(IMvcViewUpdatingStrategy viewUpdatingStrategy, IBfcConnection connection, IMvcTableView view, 
			Guid dbId, object[] ids, Guid targetId, Guid parentId, BfdEntiyTreeInsertDirection direction)
		{
			// The mode is chosen once from the count and applies to every id in the batch.
			int count = ids.Length;

			Mode mode;
			double? nextFollowValueByServer = null;
			double followVal = 0;
			double delta = 1;

			if (count > 1)
			{
				// Asks the server for the Follow value next to the target in this direction; if it
				// comes back null, the calculation uses a fixed step of 0.05.
				connection.WrapSendCommand(dbId, ctx =>
					((IBfcCommandsSupport)ctx).AddCommand(new BfCommandGetNextFollowValue(targetId, direction), (object r) => nextFollowValueByServer = r as double?), false);

				double targetNodeFollowValue = (view.GetDataObjectByKey(targetId) as IBfFollowSorting).With(i => i.Follow);

				CalculteFollowValueAndDelta(targetNodeFollowValue, nextFollowValueByServer, direction, count, out followVal, out delta);

				mode = Mode.Client;
			}
			else
			{
				mode = Mode.Server;
			}

			viewUpdatingStrategy.UpdateWithSplitIfNeed<object>(null, dbId, ids, (ctx, _ids) =>
			{
				foreach (Guid id in _ids)
				{
					switch (mode)
					{
						case Mode.Client:
							// Each item gets an explicit parent and Follow value, and the value
							// then advances by delta for the next item.
							ctx.AddCommand(new BfCommandSetEntityItemParentValue(id, parentId, followVal));
							followVal += delta;
							break;
						case Mode.Server:
							// Passes the target and direction, so the server decides the
							// placement.
							ctx.AddCommand(new BfCommandSetEntityItemParentValue(id, targetId, direction));
							break;
						default:
							break;
					}

				}
			}, 3, 3, null, view);
		}

		enum Mode
		{
			Client,
			Server
		}

		/// <summary>
		/// Spreads itemsCount values evenly in the gap. For example, with target 10, next 13 and 2
		/// items in the BeforeNode branch, delta is 1 and the values are 11 and 12. With AfterNode
		/// and next 7, delta is -1 and the values are 9 and 8. For InChildBegin with next 2, the
		/// values are 2 and 2.05.
		/// </summary>
		public static void CalculteFollowValueAndDelta(double targetNodeFollowValue, double? nextFollowValueByServer, BfdEntiyTreeInsertDirection direction, 
			int itemsCount, out double followVal, out double delta)
		{
			if (direction == BfdEntiyTreeInsertDirection.InChildBegin)
			{
				followVal = nextFollowValueByServer ?? 0.05;
				delta = 0.05;
			}
			else if (direction == BfdEntiyTreeInsertDirection.AfterNode)
			{
				followVal = targetNodeFollowValue;
				delta = nextFollowValueByServer == null ?
					-0.05 :
					-1 * (followVal - nextFollowValueByServer.Value) / (itemsCount + 1);

				followVal += delta;
			}
			else
			{
				followVal = targetNodeFollowValue;
				delta = nextFollowValueByServer == null ?
					0.05 :
					(nextFollowValueByServer.Value - followVal) / (itemsCount + 1);
				followVal += delta;
			}
		}

		private static BfdEntiyTreeInsertDirection GetDirection(DevExpress.XtraTreeList.DragInsertDirection direction)
		{
			switch (direction)
			{
				case DevExpress.XtraTreeList.DragInsertDirection.Add:
					return BfdEntiyTreeInsertDirection.InChildBegin;
				case DevExpress.XtraTreeList.DragInsertDirection.Before:
					return BfdEntiyTreeInsertDirection.AfterNode;
				case DevExpress.XtraTreeList.DragInsertDirection.After:
					return BfdEntiyTreeInsertDirection.BeforeNode;
				default:
					// Any drag direction not listed throws InvalidOperationException.
					throw new InvalidOperationException("Invalid direction kind {0}".FormatEx(direction));
			}
		}

		private object[] Sort(object[] ids)
		{
			// Each key becomes a path of Follow values from the root down to its node, and the
			// paths are compared element by element.
			var itemsList = ids.Select(i => new Item(i, 
					GetParentValues(View.GetNodeByKey(i), k => (View.GetDataRowByNode(k) as IBfFollowSorting).With(j => j.Follow)).Reverse().ToArray())
					)
				.OrderBy(i => i);

			return itemsList.Select(i => i.Id).ToArray();
		}

		/// <summary>
		/// Yields the node's value first and then each ancestor's up to the root, so the caller
		/// reverses the sequence to get root-first order.
		/// </summary>
		private static IEnumerable<T> GetParentValues<T>(TreeListNode node, Func<TreeListNode, T> getter)
		{
			yield return getter(node);

			TreeListNode parent = node;
			do
			{
				parent = parent.ParentNode;
				if (parent != null)
					yield return getter(parent);
			}
			while (parent != null);
		}

		private class Item : IComparable<Item>
		{
			public Item(object id, double[] values)
			{
				Values = values;
				Id = id;
			}

			public object Id { get; private set; }

			public double[] Values { get; private set; }

			private double GetValue(int index)
			{
				// A missing level counts as double.MinValue, so an ancestor's shorter path sorts
				// before its descendants that share the same prefix.
				if (Values.Length > index)
					return Values[index];
				else
					return double.MinValue;
			}

			public int CompareTo(Item other)
			{
				for (int i = 0; i < Math.Max(other.Values.Length, Values.Length); i++)
				{
					int result = Comparer.Default.Compare(GetValue(i), other.GetValue(i));

					if (result != 0)
						return result;
				}
				return 0;
			}

			public override string ToString()
			{
				return string.Format("{0}; {1}", Id, string.Join(", ", Values.Select(i => i.ToString()).ToArray()));
			}
		}
	}
}
