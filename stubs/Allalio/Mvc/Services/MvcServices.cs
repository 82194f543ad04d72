// Stand-in for the maker's framework: the host services: plain message dialogs, wait feedback, timers, the tray
// icon, view spaces, view updating, the module list and the views registry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Components.MessageDialog;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Services
{
    /// <summary>Message boxes; texts are the keys formatted with their arguments.</summary>
    [Singleton]
    public class MvcMessagingService : IMvcMessagingService
    {
        private readonly List<IMvcWaitPresenter> presenters = new List<IMvcWaitPresenter>();
        private int suppressed;
        [ThreadStatic] private static int suppressedForThread;

        public MvcMessagingService() { MvcServicesLocator.Messaging = this; }

        public object Configuration { get; set; }
        public IWin32Window OwnerWindow { get; set; }
        public string ButtonOk { get { return "OK"; } }
        public string ButtonCancel { get { return "Cancel"; } }

        private DevExpress.XtraBars.Alerter.AlertControl alertControl;
        /// <summary>Shows the pop-up alerts.</summary>
        public DevExpress.XtraBars.Alerter.AlertControl AlertControl { get { return alertControl ?? (alertControl = new DevExpress.XtraBars.Alerter.AlertControl()); } }
        public event EventHandler CancelKeyPressed;

        public static string Format(string key, object[] args)
        {
            if (key == null) return string.Empty;
            if (args == null || args.Length == 0) return key;
            try { return key.FormatEx(args); }
            catch (FormatException) { return key + " " + string.Join(", ", args.Select(a => Convert.ToString(a))); }
        }

        private IWin32Window Owner
        {
            get
            {
                var f = OwnerWindow as Form;
                if (f != null && !f.IsDisposed && f.Visible) return f;
                return MvcServicesLocator.OwnerForm;
            }
        }

        private DialogResult Box(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (SuspendedWait())
                return Owner == null ? MessageBox.Show(text, Application.ProductName, buttons, icon)
                    : MessageBox.Show(Owner, text, Application.ProductName, buttons, icon);
        }

        public void ShowError(Exception exception)
        {
            if (exception == null) return;
            Trace.WriteLine(exception.ToString());
            Box(exception.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowError(string text) { Box(text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        public void ShowWarning(string text, params object[] args) { Box(Format(text, args), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        public void ShowLocalizedError(string key, params object[] args) { Box(Format(key, args), MessageBoxButtons.OK, MessageBoxIcon.Error); }
        public void ShowLocalizedWarning(string key, params object[] args) { Box(Format(key, args), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        public void ShowLocalizedNotification(string key, params object[] args) { Box(Format(key, args), MessageBoxButtons.OK, MessageBoxIcon.Information); }
        public void ShowLocalizedMessage(string key, params object[] args) { Box(Format(key, args), MessageBoxButtons.OK, MessageBoxIcon.Information); }
        public bool ShowLocalizedQuery(string key, params object[] args) { return Box(Format(key, args), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes; }
        public bool ShowLocalizedWarningQuery(string key, params object[] args) { return Box(Format(key, args), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes; }
        public bool ShowLocalizedConfirmation(string key, params object[] args) { return Box(Format(key, args), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK; }
        public bool ShowConfirmation(string key, params object[] args) { return ShowLocalizedConfirmation(key, args); }

        public int ShowMessage(string text, int defaultButton, int cancelButton, params string[] buttons)
        {
            return ShowMessage(text, defaultButton, cancelButton, buttons, default(AllalioMessageBoxSymbol));
        }

        /// <summary>A dialog with one button per text; returns the index of the pressed button (Esc: the cancel button).</summary>
        public int ShowMessage(string text, int defaultButton, int cancelButton, string[] buttons, AllalioMessageBoxSymbol symbol)
        {
            return ChoiceDialog(text, null, null, buttons, defaultButton, cancelButton);
        }

        public int ShowLocalizedMessageEx(string key, object[] args, AllalioMessageBoxSymbol symbol, string detailsKey, string link,
            string linkText, string checkText, int defaultButton, int cancelButton, IEnumerable<string> buttons)
        {
            return ChoiceDialog(Format(key, args), detailsKey, link, (buttons ?? new string[0]).ToArray(), defaultButton, cancelButton);
        }

        private int ChoiceDialog(string text, string details, string link, string[] buttons, int defaultButton, int cancelButton)
        {
            if (buttons == null || buttons.Length == 0) buttons = new[] { ButtonOk };
            using (SuspendedWait())
            using (var form = new Form { Text = Application.ProductName, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ShowInTaskbar = false })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
                layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) });
                if (!string.IsNullOrEmpty(details)) layout.Controls.Add(new Label { Text = details, AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) });
                if (!string.IsNullOrEmpty(link))
                {
                    var l = new LinkLabel { Text = link, AutoSize = true };
                    l.LinkClicked += (o, e) => { try { Process.Start(link); } catch (Exception ex) { Trace.WriteLine(ex.Message); } };
                    layout.Controls.Add(l);
                }
                var row = new FlowLayoutPanel { AutoSize = true };
                var result = cancelButton >= 0 ? cancelButton : -1;
                for (int i = 0; i < buttons.Length; i++)
                {
                    var index = i;
                    var b = new Button { Text = buttons[i], AutoSize = true };
                    b.Click += (o, e) => { result = index; form.Close(); };
                    row.Controls.Add(b);
                    if (i == defaultButton) form.AcceptButton = b;
                    if (i == cancelButton) form.CancelButton = b;
                }
                layout.Controls.Add(row);
                form.Controls.Add(layout);
                form.KeyPreview = true;
                form.KeyDown += (o, e) => { if (e.KeyCode == Keys.Escape) { result = cancelButton; form.Close(); } };
                if (Owner != null) form.ShowDialog(Owner); else form.ShowDialog();
                return result;
            }
        }

        private IDisposable SuspendedWait()
        {
            SuppressWait();
            return new MvcDisposable(RestoreWait);
        }

        private bool WaitShown { get { return suppressed == 0 && suppressedForThread == 0; } }

        public IDisposable BeginWait(string key, params object[] args)
        {
            var text = Format(key, args);
            var shown = WaitShown;
            if (shown) foreach (var p in presenters.ToArray()) p.BeginWait(text);
            return new MvcDisposable(() => { if (shown) foreach (var p in presenters.ToArray()) p.EndWait(); });
        }

        /// <summary>A wait with a button (buttonKey): pressing Esc or the button runs onButton and raises CancelKeyPressed.</summary>
        public IDisposable BeginWaitWithButton(string buttonKey, Action onButton, string key, params object[] args)
        {
            EventHandler cancel = (o, e) => { if (onButton != null) onButton(); };
            CancelKeyPressed += cancel;
            var wait = BeginWait(key, args);
            return new MvcDisposable(() => { CancelKeyPressed -= cancel; wait.Dispose(); });
        }

        /// <summary>Raised by a wait presenter when the user cancels the wait.</summary>
        public void RaiseCancelKeyPressed()
        {
            if (CancelKeyPressed != null) CancelKeyPressed(this, EventArgs.Empty);
        }

        public void UpdateWait(double position) { UpdateWait(position, null); }

        public void UpdateWait(double position, string key, params object[] args)
        {
            if (!WaitShown) return;
            var text = key == null ? null : Format(key, args);
            foreach (var p in presenters.ToArray()) p.UpdateWait(text, position);
        }

        public void SuppressWait() { suppressed++; }
        public void RestoreWait() { if (suppressed > 0) suppressed--; }
        public void SuppressWaitForThread() { suppressedForThread++; }
        public void RestoreWaitForThread() { if (suppressedForThread > 0) suppressedForThread--; }

        public void ProcessDataByPortionWithProgress<T>(string waitKey, IEnumerable<T> ids, Action<T[]> process, int blockSize = 100)
        {
            ProcessDataByPortionWithProgress<T, object>(waitKey, ids, null, (a, b) => process(a), blockSize);
        }

        public void ProcessDataByPortionWithProgress<T1, T2>(string waitKey, IEnumerable<T1> firstIds, IEnumerable<T2> secondIds, Action<T1[], T2[]> process, int blockSize = 100)
        {
            if (blockSize <= 0) blockSize = 100;
            var firstList = (firstIds ?? new T1[0]).ToList();
            var secondList = secondIds == null ? null : secondIds.ToList();
            var count = firstList.Count;
            using (BeginWait(waitKey))
            {
                for (int start = 0; start < count; start += blockSize)
                {
                    var first = firstList.Skip(start).Take(blockSize).ToArray();
                    var second = secondList == null ? new T2[0] : secondList.Skip(start).Take(blockSize).ToArray();
                    process(first, second);
                    UpdateWait(Math.Min(count, start + blockSize) * 100.0 / count);
                }
            }
        }

        public void RegisterWaitPresenter(IMvcWaitPresenter presenter) { if (presenter != null && !presenters.Contains(presenter)) presenters.Add(presenter); }
        public void UnregisterWaitPresenter(IMvcWaitPresenter presenter) { presenters.Remove(presenter); }
    }

    /// <summary>Calls an action when disposed (once).</summary>
    public sealed class MvcDisposable : IDisposable
    {
        private Action action;
        public MvcDisposable(Action action) { this.action = action; }
        public void Dispose() { var a = Interlocked.Exchange(ref action, null); if (a != null) a(); }
    }

    /// <summary>Named one-shot timers on the UI thread; setting a timer again restarts it.</summary>
    [Singleton]
    public class MvcTimerManager : IMvcTimerManager, IDisposable
    {
        private readonly Dictionary<string, System.Windows.Forms.Timer> timers = new Dictionary<string, System.Windows.Forms.Timer>();

        public void SetTimer(string key, int milliseconds, Action<object> callback, object data = null)
        {
            if (Thread.CurrentThread != MvcServicesLocator.UiThread && MvcServicesLocator.UiThread != null)
            {
                MvcServicesLocator.Post(() => SetTimer(key, milliseconds, callback, data));
                return;
            }
            ResetTimer(key);
            var timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, milliseconds) };
            timer.Tick += (o, e) =>
            {
                ResetTimer(key, timer);
                try { callback(data); }
                catch (Exception ex) { MvcBaseView.ReportError(ex); }
            };
            timers[key ?? string.Empty] = timer;
            timer.Start();
        }

        public void ResetTimer(string key) { ResetTimer(key, null); }

        private void ResetTimer(string key, System.Windows.Forms.Timer only)
        {
            System.Windows.Forms.Timer timer;
            if (!timers.TryGetValue(key ?? string.Empty, out timer) || (only != null && timer != only)) return;
            timers.Remove(key ?? string.Empty);
            timer.Stop();
            timer.Dispose();
        }

        /// <summary>Runs the action later on the UI thread.</summary>
        public void Invoke(Action action) { MvcServicesLocator.Post(action); }

        public void Dispose() { foreach (var k in timers.Keys.ToList()) ResetTimer(k); }
    }

    /// <summary>The tray icon of the main window: double click restores the window.</summary>
    [Singleton]
    public class MvcNotifyIconService : IMvcNotifyIconService, IDisposable
    {
        private NotifyIcon icon;
        private IMvcFormService mainForm;

        public bool LockSavePosAtMinimize { get; set; }

        public IMvcFormService MainForm
        {
            get { return mainForm; }
            set
            {
                mainForm = value;
                var messaging = MvcServicesLocator.Messaging;
                if (value != null && messaging != null && messaging.AlertControl.PopupMenu == null)
                {
                    messaging.AlertControl.PopupMenu = new ContextMenuStrip();
                    messaging.AlertControl.PopupMenu.Opening += (o, e) => e.Cancel = !FillTrayMenu(messaging.AlertControl.PopupMenu.Items, "AlertPopupMenu");
                }
                if (value == null || !MvcFormService.TrayIconEnabled) return;
                if (icon == null)
                {
                    icon = new NotifyIcon();
                    icon.DoubleClick += (o, e) => Restore();
                    icon.ContextMenuStrip = new ContextMenuStrip();
                    icon.ContextMenuStrip.Opening += (o, e) => e.Cancel = !FillTrayMenu(icon.ContextMenuStrip.Items, "SystemTrayPopupMenu");
                }
                icon.Text = Truncate(value.Form.Text);
                icon.Icon = value.Form.Icon ?? System.Drawing.SystemIcons.Application;
                value.Form.HandleCreated += (o, e) => { if (icon != null && value.Form.Icon != null) icon.Icon = value.Form.Icon; };
                icon.Visible = true;
                value.Form.FormClosed += (o, e) => { if (icon != null) icon.Visible = false; };
            }
        }

        /// <summary>The tray menu ("SystemTrayPopupMenu") or the alerts' menu ("AlertPopupMenu") of the main bar layout, with the
        /// actions of the main window's view.</summary>
        private bool FillTrayMenu(ToolStripItemCollection items, string name)
        {
            items.Clear();
            var template = mainForm == null || mainForm.TemplateControl == null ? null : mainForm.TemplateControl.Template as Allalio.Bf.Client.Mvc.Host.MvcTemplate;
            var configuration = template == null || template.View.ViewInfo == null ? null : template.View.ViewInfo.Configuration;
            var bar = MvcBarMenus.Bar(MvcBarMenus.MainLayout(configuration, false), Allalio.Bf.Configuration.DefaultBarLayout.BfBarKind.PopupMenu, name);
            if (bar != null) MvcBarMenus.Fill(bar, template.View.Actions, items, false);
            return items.Count > 0;
        }

        private static string Truncate(string s) { return s == null ? string.Empty : (s.Length > 63 ? s.Substring(0, 63) : s); }

        public void Restore()
        {
            if (mainForm == null || mainForm.Form.IsDisposed) return;
            mainForm.Form.Show();
            if (mainForm.Form.WindowState == FormWindowState.Minimized) mainForm.Form.WindowState = FormWindowState.Normal;
            mainForm.Form.Activate();
        }

        public void Dispose() { if (icon != null) { icon.Visible = false; icon.Dispose(); icon = null; } }
    }

    /// <summary>Wait feedback after the splash: a wait cursor and, when the wait lasts, a small form with its text.</summary>
    public class MvcWaitFormRx
    {
        private static MvcWaitFormRx instance;
        private TimeSpan startInterval = TimeSpan.FromMilliseconds(1500);

        public static MvcWaitFormRx Instance { get { return instance ?? (instance = new MvcWaitFormRx()); } }

        private MvcWaitFormRx() { WaitHelper = new Presenter(this); }

        public IMvcWaitPresenter WaitHelper { get; private set; }

        /// <summary>Sets how long a wait lasts before the wait form shows; disposing the result restores the previous
        /// interval and runs onRestore.</summary>
        public IDisposable SetStartInterval(TimeSpan interval, Action onRestore = null)
        {
            var previous = startInterval;
            startInterval = interval;
            return new MvcDisposable(() =>
            {
                startInterval = previous;
                if (onRestore != null) onRestore();
            });
        }

        private sealed class Presenter : IMvcWaitPresenter
        {
            private readonly MvcWaitFormRx owner;
            private int depth;
            private DateTime started;
            private Form form;
            private Label label;
            private Cursor previous;

            public Presenter(MvcWaitFormRx owner) { this.owner = owner; }

            public void BeginWait(string text)
            {
                if (depth++ == 0)
                {
                    started = DateTime.Now;
                    previous = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                }
                Text(text);
            }

            public void UpdateWait(string text, double position)
            {
                if (depth == 0) return;
                Cursor.Current = Cursors.WaitCursor;
                if (DateTime.Now - started >= owner.startInterval && form == null)
                {
                    form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, StartPosition = FormStartPosition.CenterScreen, Size = new System.Drawing.Size(320, 90), ShowInTaskbar = false, ControlBox = false };
                    label = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
                    form.Controls.Add(label);
                    form.Show();
                }
                Text(text);
            }

            private void Text(string text)
            {
                if (label == null || text == null) return;
                label.Text = text;
                label.Refresh();
            }

            public void EndWait()
            {
                if (depth == 0 || --depth > 0) return;
                Cursor.Current = previous ?? Cursors.Default;
                if (form != null) { form.Close(); form.Dispose(); form = null; label = null; }
            }
        }
    }

    /// <summary>A list of views opened together.</summary>
    public class MvcViewSpace : IMvcViewSpace
    {
        private readonly List<IMvcBaseView> views = new List<IMvcBaseView>();
        public bool AutoClose { get; set; }
        public void Add(IMvcBaseView view) { if (!views.Contains(view)) views.Add(view); }
        public void Remove(IMvcBaseView view) { views.Remove(view); CheckForClose(); }
        public IEnumerable<IMvcBaseView> Views { get { return views.ToArray(); } }

        /// <summary>With AutoClose, closes the remaining views once the space has no visible view.</summary>
        public void CheckForClose()
        {
            if (!AutoClose || views.Any(v => v.IsVisible())) return;
            foreach (var v in views.ToArray()) v.Close(false);
        }
    }

    [Singleton]
    public class MvcViewSpaceManager : IMvcViewSpaceManager
    {
        private readonly MvcViewSpace mainSpace = new MvcViewSpace();
        private IMvcViewSpace active;

        public IMvcViewSpace ActiveViewSpace { get { return active ?? mainSpace; } }

        /// <summary>Views created by the action go to a new view space.</summary>
        public void ShowInNewViewSpace(Action show)
        {
            var previous = active;
            active = new MvcViewSpace();
            try { show(); }
            finally { active = previous; }
        }
    }

    /// <summary>Runs an action, then refreshes views (their data sources and controllers).</summary>
    [Singleton]
    public class MvcViewUpdatingStrategy : IMvcViewUpdatingStrategy
    {
        private int updating;

        public bool IsInUpdate { get { return updating > 0; } }

        public void Update() { Update((Action)null); }

        public void Update(IMvcBaseView view) { Update(view, null); }

        public void Update(IEnumerable<IMvcBaseView> views, bool byUserCommand = false, object refreshUserFilter = null)
        {
            Run(null, views);
        }

        public void Update(object view, Action action, bool byUserCommand = false, object refreshUserFilter = null)
        {
            var v = view as IMvcBaseView;
            Run(action, v == null ? MvcViewRegistry.Views : new[] { v });
        }

        /// <summary>Runs the action (its commands go to the server in one packet of the views' database), then refreshes the views.</summary>
        public void Update(IEnumerable<IMvcBaseView> views, Action action)
        {
            var list = (views ?? new IMvcBaseView[0]).ToList();
            var database = list.Where(v => v != null && v.ViewInfo != null && v.ViewInfo.Configuration != null).Select(v => v.ViewInfo.Configuration.DatabaseId()).FirstOrDefault();
            var connection = action == null || database == Guid.Empty ? null : Allalio.Components.AllalioAppKernel.Kernel.Get<Allalio.Bf.Client.Connection.IBfcConnection>();
            Run(connection == null || connection.IsPacketExist ? action : () => connection.WrapSendCommand(database, ctx => action()), list);
        }

        public void Update(IEnumerable<IMvcBaseView> updatingViews, bool asyncUpdate)
        {
            var views = (updatingViews ?? new IMvcBaseView[0]).ToList();
            if (asyncUpdate) MvcServicesLocator.Post(() => Run(null, views));
            else Run(null, views);
        }

        public void Update(IEnumerable<IMvcBaseView> views, Action action, bool byUserCommand, object refreshUserFilter)
        {
            Run(action, views);
        }

        public void Update(Action action, IMvcViewSpace viewSpace = null, bool byUserCommand = false, IMvcBaseView syncView = null)
        {
            Run(action, syncView != null ? new[] { syncView } : (viewSpace != null ? viewSpace.Views : MvcViewRegistry.Views));
        }

        private void Run(Action action, IEnumerable<IMvcBaseView> views)
        {
            updating++;
            try
            {
                if (action != null) action();
                foreach (var v in (views ?? new IMvcBaseView[0]).Where(v => v != null && !v.IsDisposed).Distinct().ToList())
                {
                    var bv = v as MvcBaseView;
                    if (bv != null) bv.RefreshData();
                }
            }
            finally { updating--; }
        }
    }

    /// <summary>A client module: an assembly of the program's folder.</summary>
    public class MvcModuleInfo
    {
        public MvcModuleInfo(string assemblyName) { AssemblyName = assemblyName; }
        public string AssemblyName { get; private set; }
    }

    [Singleton]
    public class MvcModuleManager : IMvcModuleManager
    {
        private List<IMvcSubscriptionTokenController> tokens;
        private MvcModuleInfo[] modules;

        /// <summary>Loads the program's modules: the module assemblies beside it that its build names (assembly metadata
        /// "Module"), so their controllers, views and updaters take part from the start.</summary>
        public MvcModuleManager()
        {
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            if (entry == null) return;
            foreach (var module in entry.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false).Cast<System.Reflection.AssemblyMetadataAttribute>()
                .Where(a => a.Key == "Module" && AvailableModules.Any(m => m.AssemblyName == a.Value)))
                System.Reflection.Assembly.Load(module.Value);
        }

        /// <summary>The module assemblies ("Allalio.*") found in the program's folder.</summary>
        public IEnumerable<MvcModuleInfo> AvailableModules
        {
            get
            {
                return modules ?? (modules = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Allalio.*")
                    .Where(i => i.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || i.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    .Select(i => new MvcModuleInfo(System.IO.Path.GetFileNameWithoutExtension(i))).ToArray());
            }
        }
        /// <summary>One instance of every class of the loaded assemblies that implements IMvcSubscriptionTokenController.</summary>
        public IEnumerable<IMvcSubscriptionTokenController> SubscriptionTokenControllers
        {
            get
            {
                if (tokens != null) return tokens;
                tokens = new List<IMvcSubscriptionTokenController>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                    catch { continue; }
                    foreach (var t in types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                        && typeof(IMvcSubscriptionTokenController).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                        tokens.Add((IMvcSubscriptionTokenController)Activator.CreateInstance(t));
                }
                return tokens;
            }
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Host
{
    /// <summary>Process-wide state of the host: the UI thread, the messaging service, the open views.</summary>
    public static class MvcServicesLocator
    {
        private static WindowsFormsSynchronizationContext context;

        public static Thread UiThread { get; private set; }
        public static Allalio.Bf.Client.Mvc.Services.IMvcMessagingService Messaging { get; set; }

        /// <summary>Remembers the calling (UI) thread for later posts.</summary>
        public static void CaptureUiThread()
        {
            if (UiThread != null) return;
            UiThread = Thread.CurrentThread;
            context = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext();
        }

        /// <summary>Runs the action later on the UI thread.</summary>
        public static void Post(Action action)
        {
            CaptureUiThread();
            context.Post(_ =>
            {
                try { action(); }
                catch (Exception ex) { MvcBaseView.ReportError(ex); }
            }, null);
        }

        public static Form OwnerForm
        {
            get
            {
                var main = MvcFormService.MainForm;
                var active = Form.ActiveForm;
                if (active != null && !active.IsDisposed && active.Visible) return active;
                return main != null && !main.Form.IsDisposed && main.Form.Visible ? main.Form : null;
            }
        }
    }

    /// <summary>The open views.</summary>
    public static class MvcViewRegistry
    {
        private static readonly List<IMvcBaseView> views = new List<IMvcBaseView>();
        public static IEnumerable<IMvcBaseView> Views { get { return views.ToArray(); } }
        public static void Add(IMvcBaseView view) { MvcServicesLocator.CaptureUiThread(); views.Add(view); }
        public static void Remove(IMvcBaseView view) { views.Remove(view); }
    }
}
