// Stand-in for the maker's framework: additional views of a window (panes under the main view, hidden until shown; navigators
// beside it, shown at once: a click on a record filters the main view by it, rows of the main view dropped on one get it;
// date navigators see MvcDateNavigatorView; template lists on the right, rows of the main view dropped on one go to its
// drag-drop controllers; detail panes under a list show its focused row).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcAdditionalView : IMvcAdditionalView
    {
        private readonly Control pane;

        public MvcAdditionalView(IMvcBaseView view, Control pane)
        {
            View = view;
            this.pane = pane;
        }

        public ICfgView ViewInfo { get { return View.ViewInfo; } }
        public IMvcBaseView View { get; private set; }
        internal Control Pane { get { return pane; } }

        public bool AdditionalViewVisible
        {
            get { return pane.Visible; }
            set
            {
                if (pane.Visible == value) return;
                pane.Visible = value;
                var v = View as MvcBaseView;
                if (value && v != null) v.Activate();
            }
        }
    }

    /// <summary>The additional views of a template, docked under its view; created from the configuration on first use.</summary>
    public class MvcAdditionalViewService : IMvcAdditionalViewService, Allalio.Bf.Client.Mvc.Templates.IMvcAdditionalViewSupport
    {
        private readonly MvcTemplate template;
        private readonly List<MvcAdditionalView> views = new List<MvcAdditionalView>();

        public MvcAdditionalViewService(MvcTemplate template) { this.template = template; }

        public IEnumerable<IMvcAdditionalView> Views { get { return views; } }

        public IMvcAdditionalView FindView<T>()
        {
            var found = views.FirstOrDefault(v => v.ViewInfo != null && v.ViewInfo.IsViewOf<T>());
            if (found != null) return found;
            var owner = template.View;
            var info = owner.ViewInfo == null ? null : MvcConfigurationSearch.FindNode<ICfgView>(owner.ViewInfo.Configuration, v => v.IsViewOf<T>());
            return info == null ? null : Add(info);
        }

        public void ActivateAdditionalView(string viewName)
        {
            var view = views.FirstOrDefault(v => v.ViewInfo != null && v.ViewInfo.ViewName == viewName);
            if (view == null) return;
            view.AdditionalViewVisible = true;
            ((MvcBaseView)view.View).MakeViewFocused();
        }

        /// <summary>Shows the navigators of the template's view on its left.</summary>
        internal void ShowNavigators()
        {
            foreach (var info in template.View.ViewInfo == null ? new ICfgView[0] : template.View.ViewInfo.NavigatorViews().ToArray())
            {
                var navigator = Add(info, DockStyle.Left);
                if (navigator == null) continue;
                navigator.AdditionalViewVisible = true;
                template.View.Control.BringToFront();
                // a navigator shows no toolbar: the window's actions are the main view's
                var own = (MvcTemplate)navigator.View.Template;
                own.TemplateControl.Controls.Remove(own.Toolbar.Strip);
                var table = navigator.View as MvcTableViewBase;
                if (table == null) continue;
                var field = info.GetNodeValue<string>("NavigatorField");
                // built anew it shows no record chosen, so a choice made in it before (kept in the layout) no longer filters
                var layout = ((IMvcBaseView)template.View).CurrentLayout();
                var chosen = layout == null ? null : layout.ChildNodes.OfType<Allalio.Bf.Configuration.Views.ICfgTableViewFilter>().Select(i => i.GetChild<Allalio.Bf.Configuration.Views.ICfgTableViewFilterItem>(true, info.ViewName)).FirstOrDefault();
                if (chosen != null) { chosen.Active = false; chosen.Data = null; chosen.Filter = null; }
                var control = table.Control;
                control.AllowDrop = true;
                control.MouseClick += (o, e) => Filter(info, field, table.GetDataObject(e.X, e.Y));
                control.DragOver += (o, e) => { if (e.Data.GetDataPresent(typeof(Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext))) e.Effect = DragDropEffects.Move; };
                control.DragDrop += (o, e) =>
                {
                    var context = e.Data.GetData(typeof(Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext)) as Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext;
                    var point = control.PointToClient(new System.Drawing.Point(e.X, e.Y));
                    var row = table.GetDataObject(point.X, point.Y);
                    var drop = template.View.FindService<Allalio.Bf.Client.Mvc.Controllers.Navigator.IMvcDropProcessService>() as Allalio.Bf.Client.Mvc.Controllers.Navigator.MvcBaseDragDropMainViewController;
                    // with Ctrl the dropped rows get the record added, else it replaces their reference
                    if (context != null && row != null && drop != null)
                        drop.DropToItem(context, MvcBaseView.KeyOf(row), template.View.ViewInfo.Items().GetChild<ICfgTableViewItem>(false, field), (e.KeyState & 8) != 0);
                };
            }
        }

        /// <summary>Shows the template lists of the template's view on its right; rows of the main view dropped on one go to
        /// its drag-drop controllers.</summary>
        internal void ShowTemplateLists()
        {
            foreach (var info in template.View.ViewInfo.AdditionalViewInfos(true).Select(i => i.AdditionalView).Where(v => v != null && v.GetNodeValue<bool>("IsTemplateList")).ToList())
            {
                var list = Add(info, DockStyle.Right);
                if (list == null) continue;
                list.AdditionalViewVisible = true;
                template.View.Control.BringToFront();
                // like a navigator it shows no toolbar (its pane is too narrow for one): a double-click opens a template
                var own = (MvcTemplate)list.View.Template;
                own.TemplateControl.Controls.Remove(own.Toolbar.Strip);
                var control = ((MvcBaseView)list.View).Control;
                var drops = ((MvcBaseView)list.View).Controllers.OfType<Allalio.Bf.Client.Mvc.MvcUtils.MvcBaseDragDropController>().ToList();
                Func<DragEventArgs, System.Drawing.Point> at = e => control.PointToClient(new System.Drawing.Point(e.X, e.Y));
                Func<DragEventArgs, Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext> context = e => e.Data.GetData(typeof(Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext)) as Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext;
                control.AllowDrop = true;
                control.DragOver += (o, e) =>
                {
                    var dragged = context(e);
                    var args = new Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragOverEventArgs();
                    e.Effect = dragged != null && drops.Any(d => d.QueryDrop(list, dragged, at(e).X, at(e).Y, args)) ? DragDropEffects.Move : DragDropEffects.None;
                };
                control.DragDrop += (o, e) =>
                {
                    var dragged = context(e);
                    if (dragged != null) foreach (var drop in drops) drop.Drop(list, dragged, at(e).X, at(e).Y);
                };
            }
        }

        /// <summary>Shows the enabled detail panes of the template's list under it, each showing the list's focused row (built
        /// again when the focus moves).</summary>
        internal void ShowDetailPanes()
        {
            var owner = template.View as MvcTableViewBase;
            if (owner == null) return;
            foreach (var info in owner.ViewInfo.AdditionalViewInfos(true).Select(i => i.AdditionalView).Where(v => v != null && v.IsDetailView() && v.IsEntityItemDefined()).ToList())
            {
                MvcAdditionalView pane = null;
                EventHandler follow = (o, e) =>
                {
                    if (pane != null)
                    {
                        views.Remove(pane);
                        pane.View.Close(false);
                        pane.Pane.Dispose();
                    }
                    pane = Add(info);
                    var focused = pane.View.GetService<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputFocusedSelectedParameter>();
                    if (focused != null) focused.FocusedObject = owner.GetFocusedDataObject();
                    // it opens the row to view, as the list's Edit does (typing starts editing)
                    var state = pane.View.GetService<Allalio.Bf.Client.Mvc.Controllers.Parameters.IMvcViewInputDetailInitialStateParameter>();
                    if (state != null) state.InitialState = MvcDetailViewState.View;
                    pane.AdditionalViewVisible = true;
                    owner.Control.BringToFront();
                };
                owner.FocusChanged += follow;
                follow(owner, EventArgs.Empty);
            }
        }

        /// <summary>The navigator's filter of the main view: its field refers to the clicked record (none: no filter).</summary>
        private void Filter(ICfgView navigator, string field, object row)
        {
            var owner = (MvcTableViewBase)template.View;
            var item = owner.CurrentLayout().GetViewFilter().GetChild<Allalio.Bf.Configuration.Views.ICfgTableViewFilterItem>(false, navigator.ViewName);
            var id = row == null ? null : MvcBaseView.KeyOf(row);
            item.NavigatorView = navigator;
            item.Active = id != null;
            item.Data = id == null ? null : new[] { new Allalio.Components.Data.AllalioLookupValue(id, Convert.ToString(row.GetType().GetProperty("EntityItemTitle").GetValue(row, null))) };
            item.Filter = id == null ? null : new DevExpress.Data.Filtering.BinaryOperator(field, id);
            owner.RefreshData();
        }

        private MvcAdditionalView Add(ICfgView info, DockStyle dock = DockStyle.Bottom)
        {
            var strategy = template.View.Kernel.Get<IMvcViewCreatingStrategy>() as MvcViewCreatingStrategy;
            if (strategy == null) return null;
            var view = strategy.Build(info, MvcGeneralTemplateComponents.Control, template.View, string.Empty, null, null, true);
            view.ParentView = template.View;
            var pane = new Panel { Dock = dock, Height = 180, Width = 200, Visible = false };
            var control = ((MvcTemplate)view.Template).TemplateControl;
            control.Dock = DockStyle.Fill;
            pane.Controls.Add(control);
            template.TemplateControl.Controls.Add(pane);
            var additional = new MvcAdditionalView(view, pane);
            views.Add(additional);
            return additional;
        }
    }
}
