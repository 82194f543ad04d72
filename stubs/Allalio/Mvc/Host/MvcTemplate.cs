// Stand-in for the maker's framework: a view's template: the control holding a toolbar with the view's actions,
// the view control and the text shown instead of the view; it opens the window the view is shown in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcTemplate : IMvcTemplate, IMvcUnderControlTextService, IMvcPopupMenuService
    {
        private readonly MvcTemplateServices services = new MvcTemplateServices();
        private readonly Dictionary<string, Tuple<bool, int, string>> underControlItems = new Dictionary<string, Tuple<bool, int, string>>();
        private readonly Label underControlText;
        private readonly MvcActionBar toolbar;
        private Form ownForm;

        public MvcTemplate(MvcBaseView view, MvcGeneralTemplateComponents context)
        {
            View = view;
            TemplateContext = context;
            view.Template = this;
            TemplateControl = new MvcTemplateControl { Template = this, Dock = DockStyle.Fill, Name = view.ViewName };
            underControlText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Visible = false, AutoSize = false };
            toolbar = new MvcActionBar(view);
            TemplateControl.Controls.Add(view.Control);
            TemplateControl.Controls.Add(underControlText);
            TemplateControl.Controls.Add(toolbar.Strip);
            view.Control.Dock = DockStyle.Fill;
            view.Control.BringToFront();
            services.Add(this);
            if (view is MvcAdminViewBase) services.Add(view);
            if ((context & (MvcGeneralTemplateComponents.Form | MvcGeneralTemplateComponents.IntegratedAdminGrid)) != 0
                || (view.ViewInfo != null && view.ViewInfo.AdditionalViewInfos(true).Any())) services.Add(new MvcAdditionalViewService(this));
            SetupPopupMenu();
        }

        public MvcBaseView View { get; private set; }
        IMvcBaseView IMvcTemplate.View { get { return View; } }
        public MvcTemplateServices Services { get { return services; } }
        public MvcGeneralTemplateComponents TemplateContext { get; private set; }
        public MvcTemplateControl TemplateControl { get; private set; }
        public MvcActionBar Toolbar { get { return toolbar; } }
        public IMvcFormService FormService { get { return services.Service<IMvcFormService>(); } }

        /// <summary>Makes the view of this template again in its window (set for a modal view); null when there is none.</summary>
        internal Func<Allalio.Bf.Configuration.ICfgView, MvcBaseView> Remake { get; set; }

        private ContextMenuStrip popupMenu;

        /// <summary>True while the view's popup menu is open, and while the action of its clicked item runs.</summary>
        public bool PopupMenuVisble { get { return popupMenu != null && (popupMenu.Visible || popupShown); } }

        private bool popupShown;

        /// <summary>Screen point the popup menu was opened at.</summary>
        public Point PopupMenuLocation { get; private set; }

        /// <summary>The name of the popup menu bar shown by ShowPopupMenu; null for the view's own popup menu.</summary>
        private string popupMenuName;

        /// <summary>Shows the popup menu bar named tag (of any bar layout of the configuration), else the view's popup menu;
        /// closed runs after a clicked item's action.</summary>
        public void ShowPopupMenu(object tag, int x, int y, Action<object, EventArgs> closed)
        {
            if (popupMenu == null) return;
            popupMenuName = tag as string;
            ToolStripDropDownClosedEventHandler handler = null;
            handler = (o, e) =>
            {
                popupMenu.Closed -= handler;
                popupMenu.BeginInvoke((Action)(() => { popupMenuName = null; if (closed != null) closed(tag, e); }));
            };
            popupMenu.Closed += handler;
            popupMenu.Show(new Point(x, y));
        }

        /// <summary>The popup menu of the view: for the main view and its additional views the "GeneralPopupMenu" of the main
        /// bar layout, else the view's actions marked for the context menu.</summary>
        private void SetupPopupMenu()
        {
            popupMenu = new ContextMenuStrip();
            // the menu counts as open while its items are made (their states read the point it opens at) and until the
            // action of its clicked item has run (the menu closes first)
            popupMenu.Opening += (o, e) => popupShown = true;
            popupMenu.Opening += (o, e) =>
            {
                PopupMenuLocation = Control.MousePosition;
                popupMenu.Items.Clear();
                // the controllers (and the view) may show another menu at the point
                var showing = new Allalio.Bf.Client.Mvc.Controllers.EntityListController.MvcPopupMenuShowingEventArgs(View.Control.PointToClient(PopupMenuLocation));
                if (popupMenuName == null) View.Publish(MvcEventKeys.View_PopupMenuShowing, showing);
                if (showing.Cancel) { e.Cancel = true; return; }
                var kind = Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.PopupMenu;
                var configuration = View.ViewInfo == null ? null : View.ViewInfo.Configuration;
                var main = View.IsAdditionalView() ? View.OwnerView as MvcBaseView : View;
                var bar = popupMenuName == null ? MvcBarMenus.Bar(MvcBarMenus.MainLayout(main != null && main.IsMainView() ? main : null, false), kind, "GeneralPopupMenu")
                    : configuration == null ? null : configuration.Root.ChildNodes.OfType<Allalio.Bf.Configuration.DefaultBarLayout.ICfgBarLayout>().Select(i => MvcBarMenus.Bar(i, kind, popupMenuName)).FirstOrDefault(i => i != null);
                if (bar != null)
                {
                    MvcBarMenus.Fill(bar, View.Actions, popupMenu.Items, false);
                    // the items show their actions' states at the point the menu opens at
                    MvcBarMenus.Sync(popupMenu.Items);
                    e.Cancel = popupMenu.Items.Count == 0;
                    return;
                }
                foreach (var action in View.Actions.Where(a => (a.Flags & MvcActionFlags.ContextMenu) != 0))
                {
                    try { action.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                    var item = MvcActionItems.CreateMenuItem(action);
                    MvcActionItems.Sync(action, item);
                    popupMenu.Items.Add(item);
                }
                e.Cancel = popupMenu.Items.Count == 0;
            };
            popupMenu.Opening += (o, e) => popupShown = !e.Cancel;
            popupMenu.Closed += (o, e) => popupMenu.BeginInvoke((Action)(() => popupShown = false));
            popupMenu.Opened += KeepOnScreen;
            View.Control.ContextMenuStrip = popupMenu;
        }

        /// <summary>A view's menu shows whole on the screen: Mono places a menu before its Opening fills it (by the size it had
        /// before), so once open it is moved above the mouse where it does not fit below, left of it where it does not fit right.</summary>
        internal static void KeepOnScreen(object sender, EventArgs e)
        {
            var menu = (ToolStripDropDown)sender;
            Point at = Control.MousePosition;
            var screen = Screen.FromPoint(at).Bounds;
            menu.Location = new Point(at.X + menu.Width <= screen.Right ? at.X : Math.Max(screen.Left, at.X - menu.Width), at.Y + menu.Height <= screen.Bottom ? at.Y : Math.Max(screen.Top, at.Y - menu.Height));
        }

        public bool IsClientApp() { return BfcApplication.IsClientApp(this); }
        public bool IsServerManager() { return BfcApplication.ApplicationKind == BfcMainFormKind.ServerManager; }

        public void AttachTo(Control parent)
        {
            TemplateControl.Dock = DockStyle.Fill;
            parent.Controls.Add(TemplateControl);
            View.Activate();
        }

        /// <summary>Shows or hides the view control; while any item hides it, the text of the first such item shows.</summary>
        public void SetControlVisibleItem(string key, bool controlVisible, int priority, string text)
        {
            underControlItems[key] = Tuple.Create(controlVisible, priority, text);
            var hiding = underControlItems.Values.Where(i => !i.Item1).OrderBy(i => i.Item2).FirstOrDefault();
            var admin = View as MvcAdminViewBase;
            if (admin != null)
            {
                admin.ShowRightText(hiding == null ? null : hiding.Item3);
                return;
            }
            View.Control.Visible = hiding == null;
            underControlText.Text = hiding == null ? string.Empty : hiding.Item3;
            underControlText.Visible = hiding != null;
            if (hiding != null) underControlText.BringToFront(); else View.Control.BringToFront();
        }

        /// <summary>
        /// Puts the template into its window (the main form it was made for, else a new window) and shows it; activated
        /// runs once the view is on screen (for a modal window: when it opens, before ShowWindow returns).
        /// </summary>
        public void ShowWindow(Action activated)
        {
            var formService = FormService;
            if (formService != null)
            {
                if (formService.TemplateControl != TemplateControl) formService.TemplateControl = TemplateControl;
                if (!formService.Form.Visible) formService.Form.Show();
                formService.Form.Activate();
                if (activated != null) activated();
                return;
            }
            if (TemplateControl.Parent != null)
            {
                if (activated != null) activated();
                return;
            }
            ownForm = new Form { Text = View.ViewInfo == null ? View.ViewName : (View.ViewInfo.Caption ?? View.ViewName), Size = new Size(800, 560), StartPosition = FormStartPosition.CenterScreen, KeyPreview = true };
            ownForm.Controls.Add(TemplateControl);
            ownForm.KeyDown += (o, e) => { if (toolbar.ProcessShortcut(e.KeyData)) e.Handled = true; };
            ownForm.FormClosed += (o, e) => { ownForm = null; if (!View.IsDisposed) View.Close(true); };
            if (activated != null) ownForm.Shown += (o, e) => activated();
            if ((TemplateContext & MvcGeneralTemplateComponents.ObjectActionListEditor) == 0) { ownForm.Show(); return; }
            // a choice dialog: its caption and OK / Cancel come from the view's controllers (which close it), OK is enabled as
            // they tell
            var form = ownForm;
            var caption = new GetCaptionEventArgs(form.Text, form.Text);
            View.Publish(MvcEventKeys.GetCaption, caption);
            form.Text = caption.HandledTemplateCaption ? caption.TemplateCaption : caption.ViewCaption;
            var okAction = new MvcSimpleAction();
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel" };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            form.Controls.Add(buttons);
            ok.Click += (o, e) => View.Publish(MvcEventKeys.Actions_OK_Execute, EventArgs.Empty);
            cancel.Click += (o, e) => { View.Publish(MvcEventKeys.Actions_Cancel_Execute, EventArgs.Empty); if (form.Visible) form.Close(); };
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (o, e) => { View.Bus.Publish(MvcEventKeys.Actions_OK_Update, okAction, EventArgs.Empty); ok.Enabled = okAction.Enabled.Value; };
                timer.Start();
                form.ShowDialog(MvcServicesLocator.OwnerForm);
            }
        }

        public void CloseWindow()
        {
            toolbar.Dispose();
            if (ownForm != null && !ownForm.IsDisposed) { var f = ownForm; ownForm = null; f.Close(); }
        }
    }

    /// <summary>The toolbar of a template: one item per action of the view; states refresh while the program is idle.</summary>
    public class MvcActionBar : IDisposable
    {
        private readonly MvcBaseView view;
        private readonly Dictionary<MvcBaseAction, ToolStripItem> items = new Dictionary<MvcBaseAction, ToolStripItem>();
        private readonly Timer timer;

        public MvcActionBar(MvcBaseView view)
        {
            this.view = view;
            Strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            // Mono's first layout of a strip without a window leaves an item put in the overflow drawn over the first one:
            // laid out again once it has one
            Strip.HandleCreated += (o, e) => Strip.BeginInvoke((Action)Strip.PerformLayout);
            timer = new Timer { Interval = 400 };
            // a view without toolbar items still keeps its window's caption
            timer.Tick += (o, e) => { if ((Strip.Visible || items.Count == 0 && Strip.Parent != null && Strip.Parent.Visible) && Strip.FindForm() != null) UpdateState(); };
            timer.Start();
        }

        public ToolStrip Strip { get; private set; }

        /// <summary>Actions of the view in the order the controllers declared them.</summary>
        public IEnumerable<MvcBaseAction> Actions { get { return view.Actions; } }

        public void Build()
        {
            Strip.Items.Clear();
            items.Clear();
            foreach (var action in view.Actions)
            {
                if ((action.Flags & MvcActionFlags.Fake) != 0 && !PlacedOnChildToolbar(action)) continue;
                // the admin window's own view offers its actions where its main layouts place them (menus, status bar, the
                // tree's popup menu), not on a toolbar
                if (view is MvcAdminViewBase && view.IsMainView() && MvcBarMenus.MainLayout(view, true) != null) continue;
                // another main view leaves the actions of the window's application menu to it (Exit once)
                if (view.IsMainView() && new[] { Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.ApplicationMenu, Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.ApplicationMenuBottom }.Any(i => Placed(MvcBarMenus.Bar(MvcBarMenus.MainLayout(view, true), i), action))) continue;
                // an action the bar layouts place only on a status bar (the window's) or on a popup menu of its own (the lookup
                // button's "EntityMenuButton", the alerts' "AlertPopupMenu", the tray's) shows there only, as do the actions of a
                // controller that shows popup menus of its own (the lookup button's, also in a configuration without its layout)
                if (PlacedOnlyOffToolbar(action) || action.Controller is Allalio.Bf.Client.Mvc.Controls.IMvcPopupMenuProvider) continue;
                var item = MvcActionItems.CreateToolItem(action);
                items[action] = item;
                Strip.Items.Add(item);
            }
            Strip.Visible = items.Count > 0;
            UpdateState();
        }

        /// <summary>True when the child view toolbar of the view's configuration (layout MdiChildView) places the action.</summary>
        private bool PlacedOnChildToolbar(MvcBaseAction action)
        {
            var configuration = view.ViewInfo == null ? null : view.ViewInfo.Configuration;
            return Placed(configuration == null ? null : configuration.FindBarLayout(Allalio.Bf.Configuration.DefaultBarLayout.BfBarLayoutKeys.Of(Allalio.Bf.Configuration.DefaultBarLayout.BfcDefaultBarManagerLayoutKind.MdiChildView)), action);
        }

        /// <summary>True when the bar layouts of the view's configuration place the action, and only on status bars and on popup
        /// menus other than the view's own ("GeneralPopupMenu").</summary>
        private bool PlacedOnlyOffToolbar(MvcBaseAction action)
        {
            var configuration = view.ViewInfo == null ? null : view.ViewInfo.Configuration;
            if (configuration == null) return false;
            var bars = configuration.Root.ChildNodes.OfType<Allalio.Bf.Configuration.DefaultBarLayout.ICfgBarLayout>()
                .SelectMany(i => i.ChildNodes.OfType<Allalio.Bf.Configuration.DefaultBarLayout.ICfgBar>()).Where(i => Placed(i, action)).ToList();
            return bars.Count > 0 && bars.All(i => i.Kind == Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.StatusBar
                || i.Kind == Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.PopupMenu && i.Name != "GeneralPopupMenu");
        }

        /// <summary>True when the bar layout (or bar) places the action.</summary>
        private static bool Placed(Allalio.Configuration.IAllalioConfigurationNode layout, MvcBaseAction action)
        {
            return layout != null && MvcConfigurationSearch.FindNode<Allalio.Bf.Configuration.DefaultBarLayout.ICfgBarItem>(layout, i => i.ControllerType != null
                && i.ControllerType.IsInstanceOfType(action.Controller) && action.Id != null && action.Id.EndsWith("." + i.ActionName)) != null;
        }

        /// <summary>Runs the actions' Update handlers and shows their state.</summary>
        public void UpdateState()
        {
            if (view.IsDisposed) return;
            var changed = false;
            foreach (var pair in items)
            {
                try { pair.Key.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                changed |= MvcActionItems.Sync(pair.Key, pair.Value);
            }
            UpdateCaption();
            if (!changed) return;
            Strip.PerformLayout();
            Strip.Invalidate();
        }

        /// <summary>The window of the view shows the caption its controllers build (GetCaption), with their suffixes (a sub view's
        /// window is its parent's).</summary>
        private void UpdateCaption()
        {
            var form = Strip.FindForm();
            // a sub view leaves the window's caption to its parent
            if (form == null || view.ViewInfo == null || view.ParentView != null) return;
            var args = new GetCaptionEventArgs(view.DefaultViewCaption, view.DefaultViewCaption);
            view.Publish(MvcEventKeys.GetCaption, args);
            var text = (view.IsMainView() ? args.ViewCaption : args.TemplateCaption) + string.Concat(args.ViewCaptionSufixes.Values.Concat(args.TemplateCaptionSufixes.Values).Select(i => " " + i));
            if (form.Text != text) form.Text = text;
        }

        public bool ProcessShortcut(Keys keys)
        {
            return MvcActionItems.ExecuteShortcut(view.Actions, keys);
        }

        public void Dispose() { timer.Stop(); timer.Dispose(); }
    }

    /// <summary>Makes menu / toolbar items for actions and keeps them in step.</summary>
    public static class MvcActionItems
    {
        public static string CaptionOf(MvcBaseAction action)
        {
            return (action.Caption ?? action.Id ?? string.Empty).Replace("&", "&&");
        }

        public static ToolStripItem CreateToolItem(MvcBaseAction action)
        {
            var choice = action as MvcChoiceAction;
            ToolStripItem item;
            if (action is MvcTextButtonAction) return CreateTextItem((MvcTextButtonAction)action);
            if (choice != null && (!choice.ActAsDropDown || choice.ButtonMode))
            {
                var split = new ToolStripSplitButton(CaptionOf(action));
                split.ButtonClick += (o, e) => Execute(action);
                split.DropDownOpening += (o, e) => FillChoiceItems(choice, split.DropDownItems);
                split.DropDownItems.Add(new ToolStripMenuItem("..."));
                item = split;
            }
            else if (choice != null)
            {
                var drop = new ToolStripDropDownButton(CaptionOf(action));
                drop.DropDownOpening += (o, e) => FillChoiceItems(choice, drop.DropDownItems);
                drop.DropDownItems.Add(new ToolStripMenuItem("..."));
                item = drop;
            }
            else
            {
                var button = new ToolStripButton(CaptionOf(action));
                button.Click += (o, e) => Execute(action);
                item = button;
            }
            item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            item.Tag = action;
            item.ToolTipText = ShortcutText(action.ShortCut) == null ? action.Caption : action.Caption + " (" + ShortcutText(action.ShortCut) + ")";
            return item;
        }

        /// <summary>A text box for a text action: its text is the action's NewText, Enter runs the action.</summary>
        public static ToolStripItem CreateTextItem(MvcTextButtonAction action)
        {
            var box = new ToolStripTextBox(action.Caption) { Tag = action, ToolTipText = action.Caption, Alignment = action.AlignRight ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left };
            if (action.InitialWidth > 0) box.Size = new Size(action.InitialWidth, box.Height);
            // Mono's finalizer of a box never disposed (one in a drop-down menu) takes its text box down off the UI thread, after
            // the windows are gone, and ends the program with an error
            GC.SuppressFinalize(box);
            box.TextChanged += (o, e) => action.NewText = box.Text;
            // Enter and the action's key typed in the box run the action (the box takes them before the menus and the window do);
            // then the menu holding the box closes and the keys go to the window's view again
            Func<Keys, bool> runs = keys => keys == Keys.Enter || keys == action.ShortCut;
            box.TextBox.PreviewKeyDown += (o, e) => { if (runs(e.KeyData)) e.IsInputKey = true; };
            // a drop-down menu holding the box takes the keys first: these go on to the box while it has the focus
            box.OwnerChanged += (o, e) => { if (box.Owner != null) box.Owner.PreviewKeyDown += (s, a) => { if (box.Focused && runs(a.KeyData)) a.IsInputKey = true; }; };
            box.KeyDown += (o, e) =>
            {
                if (!runs(e.KeyData)) return;
                e.Handled = e.SuppressKeyPress = true;
                var dropDown = box.Owner as ToolStripDropDown;
                var form = (dropDown != null && dropDown.OwnerItem != null ? dropDown.OwnerItem.Owner : box.Owner).FindForm() as MvcRibbonForm;
                if (dropDown != null) dropDown.Close();
                Execute(action);
                var template = form == null || form.TemplateControl == null ? null : form.TemplateControl.Template as MvcTemplate;
                if (template != null) form.BeginInvoke((Action)template.View.MakeViewFocused);
            };
            return box;
        }

        public static ToolStripMenuItem CreateMenuItem(MvcBaseAction action)
        {
            var item = new ToolStripMenuItem(CaptionOf(action)) { Tag = action };
            var text = ShortcutText(action.ShortCut);
            if (text != null) item.ShortcutKeyDisplayString = text;
            var choice = action as MvcChoiceAction;
            if (choice != null)
            {
                item.DropDownItems.Add(new ToolStripMenuItem("..."));
                item.DropDownOpening += (o, e) => FillChoiceItems(choice, item.DropDownItems);
            }
            else item.Click += (o, e) => Execute(action);
            return item;
        }

        private static void FillChoiceItems(MvcChoiceAction choice, ToolStripItemCollection target)
        {
            try { choice.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
            target.Clear();
            foreach (var ci in choice.Items.ToList())
            {
                var captured = ci;
                var mi = new ToolStripMenuItem((ci.Caption ?? string.Empty).Replace("&", "&&")) { Checked = ci.Checked, Enabled = ci.Enabled, Tag = ci };
                mi.Click += (o, e) => Execute(() => choice.DoExecute(captured));
                target.Add(mi);
            }
            if (target.Count > 0) return;
            // a choice that is a button too (Add) runs as its button does when it lists no kinds
            var button = new ToolStripMenuItem(choice.ButtonMode ? CaptionOf(choice) : "(" + CaptionOf(choice) + ")") { Enabled = choice.ButtonMode };
            button.Click += (o, e) => Execute(choice);
            target.Add(button);
        }

        /// <summary>Shows the action's state on the item; true when its size or visibility changed.</summary>
        public static bool Sync(MvcBaseAction action, ToolStripItem item)
        {
            var changed = false;
            var caption = CaptionOf(action);
            var text = action as MvcTextButtonAction;
            if (text != null && item is ToolStripTextBox)
            {
                // the box shows a new NextText once, and keeps what is typed in it
                if (text.NextText != null && !Equals(((ToolStripTextBox)item).TextBox.Tag, text.NextText)) item.Text = text.NextText;
                ((ToolStripTextBox)item).TextBox.Tag = text.NextText;
            }
            else if (item.Text != caption) { item.Text = caption; changed = true; }
            if (item.Enabled != action.Enabled) item.Enabled = action.Enabled;
            if (item.Available != action.Visible) { item.Visible = action.Visible; changed = true; }
            if (item.Font.Bold != action.BoldCaption) item.Font = new Font(item.Font, action.BoldCaption ? FontStyle.Bold : FontStyle.Regular);
            var simple = action as MvcSimpleAction;
            var button = item as ToolStripButton;
            if (simple != null && button != null) button.Checked = simple.Checked;
            var menu = item as ToolStripMenuItem;
            if (simple != null && menu != null) menu.Checked = simple.Checked;
            return changed;
        }

        public static void Execute(MvcBaseAction action)
        {
            var simple = action as MvcSimpleAction;
            if (simple != null) Execute(() => simple.DoExecute());
            var choice = action as MvcChoiceAction;
            // a choice in button mode executes without an item when its button is pressed
            if (choice != null) Execute(() => choice.DoExecute(choice.ButtonMode ? null : choice.Items.FirstOrDefault()));
        }

        public static void Execute(Action run)
        {
            try { run(); }
            catch (Exception ex) { MvcBaseView.ReportError(ex); }
        }

        public static bool ExecuteShortcut(IEnumerable<MvcBaseAction> actions, Keys keys)
        {
            if (keys == Keys.None) return false;
            // the first available action with the shortcut (actions change their shortcut with their state)
            foreach (var action in actions.Where(a => !(a is MvcChoiceAction)).ToList())
            {
                try { action.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                if (action.ShortCut != keys || !action.IsAvailable) continue;
                Execute(action);
                return true;
            }
            return false;
        }

        public static string ShortcutText(Keys keys)
        {
            if (keys == Keys.None) return null;
            return new KeysConverter().ConvertToString(keys);
        }
    }
}
