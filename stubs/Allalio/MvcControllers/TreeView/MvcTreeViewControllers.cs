// Stand-in for the maker's framework: tree-view controllers (base, expand/collapse, preview column) and the drag arguments.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers.TreeView
{
    /// <summary>Nodes were dragged onto a target node of a tree view.</summary>
    public class MvcTreeViewAfterDragNodes : EventArgs
    {
        public MvcTreeViewAfterDragNodes(IEnumerable<TreeListNode> dragNodes, TreeListNode targetNode, DragInsertDirection direction)
        {
            DragNodes = dragNodes ?? new TreeListNode[0];
            TargetNode = targetNode;
            Direction = direction;
        }

        public IEnumerable<TreeListNode> DragNodes { get; private set; }
        public TreeListNode TargetNode { get; private set; }
        public DragInsertDirection Direction { get; private set; }
    }

    /// <summary>Base of controllers that work on a tree view.</summary>
    public class MvcBaseTreeViewController : MvcBaseController
    {
        public new IMvcTreeView View
        {
            get { return base.View as IMvcTreeView; }
        }

        /// <summary>The tree control of the view (null when it has none).</summary>
        protected TreeList TreeControl
        {
            get { return MvcTreeViewExpandAllActionController.FindTree(base.View); }
        }
    }

    /// <summary>Expand and collapse of the focused node or of all nodes of a tree view (also the admin window's tree).</summary>
    [MvcController]
    public class MvcTreeViewExpandAllActionController : MvcBaseController
    {
        [Inject, MvcAction("Tree", "Expand")] public MvcSimpleAction ActionExpand { get; set; }
        [Inject, MvcAction("Tree", "Collapse")] public MvcSimpleAction ActionCollapse { get; set; }
        [Inject, MvcAction("Tree", "ExpandAll")] public MvcSimpleAction ActionExpandAll { get; set; }
        [Inject, MvcAction("Tree", "CollapseAll")] public MvcSimpleAction ActionCollapseAll { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionExpand, (s, e) => Focused(n => n.Expanded = true), (s, e) => UpdateActionEnable(s, FindTree(View) != null));
            SetupSimpleAction(ActionCollapse, (s, e) => Focused(n => n.Expanded = false), (s, e) => UpdateActionEnable(s, FindTree(View) != null));
            SetupSimpleAction(ActionExpandAll, (s, e) => { var t = FindTree(View); if (t != null) t.ExpandAll(); });
            SetupSimpleAction(ActionCollapseAll, (s, e) => { var t = FindTree(View); if (t != null) t.CollapseAll(); });
        }

        void Focused(Action<TreeListNode> action)
        {
            var tree = FindTree(View);
            var node = tree == null ? null : tree.FocusedNode;
            if (node != null)
                action(node);
        }

        /// <summary>The tree control shown by a view's template.</summary>
        internal static TreeList FindTree(IMvcBaseView view)
        {
            var root = view == null || view.Template == null ? null : view.Template.TemplateControl;
            return root == null ? null : Find(root);
        }

        static TreeList Find(Control control)
        {
            var tree = control as TreeList;
            if (tree != null)
                return tree;
            foreach (Control c in control.Controls)
            {
                tree = Find(c);
                if (tree != null)
                    return tree;
            }
            return null;
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTreeView() || view.ViewInfo.IsAdminView();
            }
        }
    }

    /// <summary>Chooses the column shown as the preview line of table views.</summary>
    [MvcController]
    public class MvcTableViewPreviewColumnActionController : MvcBaseController
    {
        [Inject, MvcAction("View", "PreviewColumn")]
        public MvcChoiceAction ActionPreviewColumnSelect { get; set; }

        /// <summary>The chosen preview column (null for none).</summary>
        public string PreviewColumn { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionPreviewColumnSelect, (s, e) => PreviewColumn = e.Item.Value as string);
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsTableView();
            }
        }
    }
}
