// Stand-in for the maker's framework: the main window (a Form with a menu bar standing in for the ribbon / bars)
// and the splash form; menus made from the configured bar layouts (MvcBarMenus).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Configuration.DefaultBarLayout;

namespace Allalio.Bf.Client.Mvc.Common
{
    /// <summary>The main window: the view's template under a menu bar made from the main ribbon layout of the view's
    /// configuration (else one menu per action category of the view), and a status bar from the main bar layout.</summary>
    public class MvcRibbonForm : Form, IMvcFormService, Allalio.Bf.Client.Mvc.Controllers.OptionsView.IMvcRibbonActionContainer
    {
        private readonly MenuStrip menu;
        private readonly StatusStrip status = new StatusStrip();
        private MvcTemplateControl templateControl;

        public MvcRibbonForm()
        {
            Text = Application.ProductName;
            Size = new Size(1024, 700);
            StartPosition = FormStartPosition.CenterScreen;
            KeyPreview = true;
            menu = new MenuStrip { Dock = DockStyle.Top };
            Controls.Add(menu);
            MainMenuStrip = menu;
            Controls.Add(status);
            Application.Idle += SyncStatus;
        }

        private void SyncStatus(object sender, EventArgs e)
        {
            if (IsDisposed) { Application.Idle -= SyncStatus; return; }
            MvcBarMenus.Sync(status.Items);
            // without a window manager no window is activated again when a dialog closes, and the keys would go to the
            // closed dialog: the control active in this window gets the focus back while no window (nor an open menu) has it
            var forms = Application.OpenForms.Cast<Form>().ToList();
            if (!Visible || forms.Any(f => f.ContainsFocus || (f.Modal && f.Visible))) return;
            if (menu.Items.Cast<ToolStripItem>().Concat(status.Items.Cast<ToolStripItem>()).OfType<ToolStripDropDownItem>().Any(i => i.HasDropDownItems && i.DropDown.Visible)) return;
            Control active = this;
            while (active is ContainerControl && ((ContainerControl)active).ActiveControl != null) active = ((ContainerControl)active).ActiveControl;
            if (active != this && active.CanFocus) active.Focus();
        }

        public Form Form { get { return this; } }

        /// <summary>Keeps the favourite views in the user's options of the shown view's configuration.</summary>
        public void SetFavoriteViews(Allalio.Bf.Configuration.RibbonBar.BfFavoriteViewItem[] views)
        {
            var template = templateControl == null ? null : templateControl.Template as MvcTemplate;
            if (template == null || template.View.ViewInfo == null) return;
            var favorites = Allalio.Bf.CfgViewModel.FavoriteViews(Allalio.Bf.CfgViewModel.UserOptions(template.View.ViewInfo.Configuration));
            favorites.ViewNames = views.Select(i => i.ViewName).ToArray();
            favorites.LargeIcons = views.Select(i => i.LargeIcon).ToArray();
            BuildMenu();
        }

        /// <summary>When set (the default), closing the window closes its view.</summary>
        public bool CloseViewOnClose { get; set; } = true;
        public MenuStrip Menu { get { return menu; } }
        public bool IsMinimized { get { return WindowState == FormWindowState.Minimized; } }

        public event EventHandler WindowClosed;
        public event Action<MvcWindowMessage> Message;

        public MvcTemplateControl TemplateControl
        {
            get { return templateControl; }
            set
            {
                if (templateControl == value) return;
                if (templateControl != null) Controls.Remove(templateControl);
                templateControl = value;
                if (value == null) return;
                if (value.Parent != null) value.Parent.Controls.Remove(value);
                var attaching = value.Template as MvcTemplate;
                if (attaching != null) attaching.View.Publish(MvcEventKeys.BeforeTemplateAttached, EventArgs.Empty);
                value.Dock = DockStyle.Fill;
                Controls.Add(value);
                value.BringToFront();
                var template = value.Template as MvcTemplate;
                if (template != null)
                {
                    template.Services.Add(this);
                    if (template.View.ViewInfo != null && !string.IsNullOrEmpty(template.View.ViewInfo.Caption)) Text = template.View.ViewInfo.Caption;
                }
                BuildMenu();
            }
        }

        private IEnumerable<MvcBaseAction> Actions
        {
            get
            {
                var template = templateControl == null ? null : templateControl.Template as MvcTemplate;
                return template == null ? Enumerable.Empty<MvcBaseAction>() : template.View.Actions;
            }
        }

        /// <summary>The main ribbon's menus (see MvcBarMenus.FillRibbon), else one menu per action category, with the
        /// actions of the view in it.</summary>
        public void BuildMenu()
        {
            menu.Items.Clear();
            status.Items.Clear();
            var template = templateControl == null ? null : templateControl.Template as MvcTemplate;
            var ribbon = MvcBarMenus.MainLayout(template == null ? null : template.View, true);
            if (ribbon != null)
            {
                MvcBarMenus.FillRibbon(ribbon, Actions, menu.Items);
                // the user's favourite views, in their order: a click shows one in the window
                var configuration = template.View.ViewInfo.Configuration;
                var chooser = Actions.Select(i => i.Controller).OfType<Allalio.Bf.Client.Mvc.Controllers.AdditionalView.MvcChoiceMainViewController>().FirstOrDefault();
                var favorites = new ToolStripMenuItem("Favorites");
                var options = Allalio.Bf.CfgViewModel.UserOptions(configuration);
                var kept = options == null ? null : Allalio.Bf.CfgViewModel.FavoriteViews(options);
                foreach (var view in (kept == null || kept.ViewNames == null ? new string[0] : kept.ViewNames).Select(i => Allalio.Bf.CfgViewModel.FindView(configuration, i)).Where(i => i != null && chooser != null))
                {
                    var shown = view;
                    favorites.DropDownItems.Add((view.Caption ?? view.ViewName).Replace("&", "&&"), null, (o, e) => MvcActionItems.Execute(() => chooser.ShowView(shown)));
                }
                if (favorites.DropDownItems.Count > 0) menu.Items.Add(favorites);
                var statusBar = MvcBarMenus.Bar(ribbon, BfBarKind.StatusBar) ?? MvcBarMenus.Bar(MvcBarMenus.MainLayout(template.View, false), BfBarKind.StatusBar);
                // an action flagged for the main view's status bar shows in the main window only
                if (statusBar != null) MvcBarMenus.Fill(statusBar, Actions.Where(i => template.View.IsMainView() || (i.Flags & MvcActionFlags.VisibleInMainViewStatusBar) == 0), status.Items, true);
                // its items show their actions' states at once, as a toolbar's do
                MvcBarMenus.Sync(status.Items);
                return;
            }
            foreach (var group in Actions.Where(a => (a.Flags & MvcActionFlags.Fake) == 0).GroupBy(a => a.Category ?? "Actions"))
            {
                var top = new ToolStripMenuItem(group.Key);
                foreach (var action in group) top.DropDownItems.Add(MvcActionItems.CreateMenuItem(action));
                top.DropDownOpening += (o, e) =>
                {
                    foreach (ToolStripItem item in top.DropDownItems)
                    {
                        var action = (MvcBaseAction)item.Tag;
                        try { action.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                        MvcActionItems.Sync(action, item);
                    }
                };
                menu.Items.Add(top);
            }
        }

        /// <summary>Makes this form the program's main window.</summary>
        public void SetupMainForm()
        {
            MvcFormService.MainForm = this;
        }

        /// <summary>The views the window showed before its view, the last one on top (Go Back returns to it).</summary>
        public Stack<Allalio.Bf.Configuration.ICfgView> ShownBefore { get; } = new Stack<Allalio.Bf.Configuration.ICfgView>();

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // the shortcuts of the views around the focus first (a sub view, the right view of the admin view)
            for (var c = Control.FromChildHandle(msg.HWnd); c != null && c != this; c = c.Parent)
            {
                var template = c is MvcTemplateControl ? ((MvcTemplateControl)c).Template as MvcTemplate : null;
                if (template != null && MvcActionItems.ExecuteShortcut(template.View.Actions, keyData)) return true;
            }
            if (MvcActionItems.ExecuteShortcut(Actions, keyData)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void WndProc(ref Message m)
        {
            var h = Message;
            if (h != null) h(new MvcWindowMessage(m));
            base.WndProc(ref m);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            var template = templateControl == null ? null : templateControl.Template as MvcTemplate;
            if (template != null && CloseViewOnClose) template.View.Publish(MvcEventKeys.WindowClosed, EventArgs.Empty);
            if (template != null && CloseViewOnClose && template.View.IsMain) template.View.Publish(MvcEventKeys.View_ActionDispostingBeforeDelete, EventArgs.Empty);
            if (WindowClosed != null) WindowClosed(this, EventArgs.Empty);
            if (template != null && CloseViewOnClose && !template.View.IsDisposed) template.View.Close(true);
            if (!ReferenceEquals(MvcFormService.MainForm, this)) return;
            // the main window keeps the program's local settings (the program binds them as IMvcLocalApplicationConfiguration)
            var kernel = Allalio.Components.AllalioAppKernel.Kernel;
            if (kernel.HasBinding(typeof(Allalio.Bf.Client.Mvc.Configuration.IMvcLocalApplicationConfiguration)))
                kernel.Get<Allalio.Bf.Client.Mvc.Configuration.IMvcLocalApplicationConfiguration>().SaveDifference();
            Application.Exit();
            // under Mono a DoEvents after Exit takes its quit message and the loop goes on with no window: the next idle ends it
            EventHandler again = null;
            again = (o, e) => { Application.Idle -= again; Application.Exit(); };
            Application.Idle += again;
        }

        private string PositionFile
        {
            get { return Path.Combine(Allalio.Components.AllalioPaths.UserAppDataPath, GetType().Name + "_" + Application.ProductName + ".pos"); }
        }

        /// <summary>Restores the bounds and state saved by SavePosition.</summary>
        public void LoadPosition()
        {
            try
            {
                if (!File.Exists(PositionFile)) return;
                var parts = File.ReadAllText(PositionFile).Split(';').Select(int.Parse).ToArray();
                var bounds = new Rectangle(parts[0], parts[1], parts[2], parts[3]);
                if (!Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds))) return;
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
                if (parts[4] == (int)FormWindowState.Maximized) WindowState = FormWindowState.Maximized;
            }
            catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
        }

        public void SavePosition()
        {
            try
            {
                var b = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
                Directory.CreateDirectory(Path.GetDirectoryName(PositionFile));
                File.WriteAllText(PositionFile, string.Join(";", b.X, b.Y, b.Width, b.Height, (int)WindowState));
            }
            catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
        }

        public void SetIconFromImage(Image image)
        {
            var bitmap = image as Bitmap;
            if (bitmap != null) Icon = Icon.FromHandle(bitmap.GetHicon());
        }
    }

    /// <summary>
    /// Menus from bar layouts: each ICfgBarItem becomes an item of the view's action with that controller class and action
    /// name; an action whose controller is not attached to the view has no item. Groups and BeginGroup get a separator,
    /// sub items a sub menu. Item states follow the actions when a menu opens (and, for tool items, when Sync is called).
    /// </summary>
    public static class MvcBarMenus
    {
        /// <summary>The main bar layout (or the main ribbon) of the configuration, else null.</summary>
        public static ICfgBarLayout MainLayout(Allalio.Configuration.IAllalioConfiguration configuration, bool ribbon)
        {
            var key = BfBarLayoutKeys.Of(BfcDefaultBarManagerLayoutKind.Main);
            return configuration == null ? null : configuration.FindBarLayout(ribbon ? BfBarLayoutKeys.Ribbon(key) : key);
        }

        /// <summary>The main bar layout (or ribbon) of the main view's configuration, else the layout of its row type for the
        /// main view; null when there is none.</summary>
        public static ICfgBarLayout MainLayout(MvcBaseView view, bool ribbon)
        {
            var info = view == null ? null : view.ViewInfo;
            var configuration = info == null ? null : info.Configuration;
            var rowType = info == null ? null : Allalio.Bf.CfgViewModel.RowType(info);
            // a dashboard shows the dashboard ribbon
            var dashboard = ribbon && rowType == typeof(Allalio.Bf.Configuration.Dashboard.IDBfDashboardView)
                ? configuration.FindBarLayout(BfBarLayoutKeys.Ribbon(BfBarLayoutKeys.Of("DashboardLayout"))) : null;
            return dashboard ?? MainLayout(configuration, ribbon) ?? (configuration == null || rowType == null ? null
                : BfBarLayoutKeys.Find(configuration, rowType, Allalio.Bf.CfgViewModel.ViewKind(info), Allalio.Bf.Configuration.Views.BfViewFlags.IsMainView, ribbon));
        }

        /// <summary>The bar of the kind (and name, when given) in the layout, else null.</summary>
        public static ICfgBar Bar(ICfgBarLayout layout, BfBarKind kind, string name = null)
        {
            return layout == null ? null : layout.ChildNodes.OfType<ICfgBar>().FirstOrDefault(i => i.Kind == kind && (name == null || i.Name == name));
        }

        /// <summary>A ribbon as menus: the application menu (with its bottom part), one menu per page (also inside page
        /// categories) with its groups, then the quick access and page header items.</summary>
        public static void FillRibbon(ICfgBarLayout ribbon, IEnumerable<MvcBaseAction> actions, ToolStripItemCollection target)
        {
            var bars = ribbon.ChildNodes.OfType<ICfgBar>().ToList();
            var application = new ToolStripMenuItem(BfBarKind.ApplicationMenu.ToString());
            foreach (var bar in bars.Where(i => i.Kind == BfBarKind.ApplicationMenu || i.Kind == BfBarKind.ApplicationMenuBottom))
                Fill(bar, actions, application.DropDownItems, false);
            AddMenu(application, target);
            var pages = bars.SelectMany(i => i.Kind == BfBarKind.PageCategory ? i.ChildNodes.OfType<ICfgBar>() : new[] { i }).Where(i => i.Kind == BfBarKind.Page);
            foreach (var page in pages)
            {
                var menu = new ToolStripMenuItem(page.Caption ?? page.Name);
                foreach (var group in page.ChildNodes.OfType<ICfgBar>())
                    Fill(group, actions, menu.DropDownItems, false);
                AddMenu(menu, target);
            }
            foreach (var bar in bars.Where(i => i.Kind == BfBarKind.QuickItems || i.Kind == BfBarKind.PageHeaderItems))
            {
                var menu = new ToolStripMenuItem(bar.Kind.ToString());
                Fill(bar, actions, menu.DropDownItems, false);
                AddMenu(menu, target);
            }
        }

        /// <summary>Adds the items of the bar (menu items, or tool items for toolbars and status bars), after a separator
        /// when the target holds items already.</summary>
        public static void Fill(ICfgBar bar, IEnumerable<MvcBaseAction> actions, ToolStripItemCollection target, bool toolItems)
        {
            var separate = target.Count > 0;
            foreach (var node in bar.ChildNodes)
            {
                ToolStripItem item = null;
                var sub = node as ICfgBar;
                var barItem = node as ICfgBarItem;
                if (sub != null)
                {
                    var menu = new ToolStripMenuItem(sub.Caption ?? sub.Name);
                    Fill(sub, actions, menu.DropDownItems, false);
                    if (menu.DropDownItems.Count > 0) { Hook(menu); item = menu; }
                }
                else if (barItem != null && barItem.ControllerType != null && barItem.ActionName != null)
                {
                    var action = actions.FirstOrDefault(i => barItem.ControllerType.IsInstanceOfType(i.Controller) && i.Id != null && i.Id.EndsWith("." + barItem.ActionName));
                    if (action != null) item = toolItems || action is MvcTextButtonAction ? MvcActionItems.CreateToolItem(action) : MvcActionItems.CreateMenuItem(action);
                    if (item != null && barItem.BeginGroup && target.Count > 0) separate = true;
                }
                else if (barItem != null && barItem.ViewCategory != null)
                {
                    var chooser = actions.Select(i => i.Controller).OfType<Allalio.Bf.Client.Mvc.Controllers.AdditionalView.MvcChoiceMainViewController>().FirstOrDefault();
                    if (chooser != null) item = ViewsItem(chooser, barItem.ViewCategory.Value.ToString());
                }
                if (item == null) continue;
                if (separate && target.Count > 0) target.Add(new ToolStripSeparator());
                separate = false;
                var tagged = item.Tag as MvcBaseAction;
                if (tagged != null) MvcActionItems.Sync(tagged, item);
                target.Add(item);
            }
        }

        /// <summary>A view category item: a sub menu of the main views the chooser lists; choosing one shows it in the main window.</summary>
        private static ToolStripMenuItem ViewsItem(Allalio.Bf.Client.Mvc.Controllers.AdditionalView.MvcChoiceMainViewController chooser, string caption)
        {
            var menu = new ToolStripMenuItem(caption);
            menu.DropDownItems.Add(new ToolStripMenuItem("..."));
            menu.DropDownOpening += (o, e) =>
            {
                menu.DropDownItems.Clear();
                chooser.UpdateViewsVisible();
                foreach (var view in chooser.VisibleViews.ToList())
                {
                    var shown = view;
                    var item = new ToolStripMenuItem((view.Caption ?? view.ViewName).Replace("&", "&&")) { Checked = chooser.View.ViewInfo == view };
                    item.Click += (s, a) => MvcActionItems.Execute(() => chooser.ShowView(shown));
                    menu.DropDownItems.Add(item);
                }
            };
            return menu;
        }

        private static void AddMenu(ToolStripMenuItem menu, ToolStripItemCollection target)
        {
            if (menu.DropDownItems.Count == 0) return;
            Hook(menu);
            target.Add(menu);
        }

        private static void Hook(ToolStripMenuItem menu)
        {
            menu.DropDownOpening += (o, e) => Sync(menu.DropDownItems);
        }

        /// <summary>Shows the actions' states on the items.</summary>
        public static void Sync(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                var action = item.Tag as MvcBaseAction;
                if (action == null) continue;
                try { action.DoUpdate(); } catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                MvcActionItems.Sync(action, item);
            }
        }
    }

    /// <summary>The start-up splash: a small borderless form with a text; it also shows wait messages.</summary>
    public class MvcSplashForm : Form, IMvcWaitPresenter
    {
        private static MvcSplashForm instance;
        private readonly Label label;

        public MvcSplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(360, 120);
            BackColor = SystemColors.Window;
            label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = Application.ProductName };
            Controls.Add(label);
        }

        public static MvcSplashForm Instance
        {
            get { return instance == null || instance.IsDisposed ? (instance = new MvcSplashForm()) : instance; }
        }

        public new void Show()
        {
            base.Show();
            Refresh();
        }

        /// <summary>Closes and releases the splash; the next Instance is a new form.</summary>
        public void Destroy()
        {
            if (IsDisposed) return;
            Close();
            Dispose();
            if (instance == this) instance = null;
        }

        public void BeginWait(string text) { SetText(text); }
        public void UpdateWait(string text, double position) { if (text != null) SetText(text); }
        public void EndWait() { SetText(Application.ProductName); }

        private void SetText(string text)
        {
            if (IsDisposed) return;
            label.Text = text;
            if (Visible) label.Refresh();
        }
    }

    /// <summary>Runs actions later on the UI thread once the main view is on top.</summary>
    public static class MvcCheckTopViewIsMainView
    {
        public static void BeginInvoke(Action action)
        {
            MvcServicesLocator.Post(action);
        }

        /// <summary>Runs the action on the UI thread once waitWhile returns false (checked while the program is idle).</summary>
        public static void BeginInvoke(Action action, Func<bool> waitWhile)
        {
            if (waitWhile == null || !waitWhile()) { BeginInvoke(action); return; }
            var timer = new Timer { Interval = 50 };
            timer.Tick += (o, e) =>
            {
                if (waitWhile()) return;
                timer.Stop();
                timer.Dispose();
                // posted, so that what it throws reaches the program's handler as BeginInvoke's does
                BeginInvoke(action);
            };
            timer.Start();
        }
    }

    public interface IMvcDataRefreshingStrategy
    {
        bool RefreshingEnabled { get; }
    }

    /// <summary>Whether views refresh their data from the server (on unless a caller turns it off).</summary>
    [Ninject.Core.Singleton]
    public class MvcDataRefreshingStrategy : IMvcDataRefreshingStrategy
    {
        public MvcDataRefreshingStrategy() { RefreshingEnabled = true; }
        public bool RefreshingEnabled { get; set; }
    }

    /// <summary>The controller offering the "refresh permissions" action.</summary>
    public interface IBfcPermissionsUpdateRequestActionConttroller
    {
        Allalio.Bf.Client.Mvc.Actions.MvcSimpleAction ActionRefreshPermissions { get; }
    }
}
