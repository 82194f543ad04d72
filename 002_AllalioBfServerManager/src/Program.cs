/*
 * Starts the server manager desktop application. Main reads command-line values, stops early if
 * another instance already holds the named mutex, and then sets up crash handling, visual styles,
 * logging, usage monitoring and spell checking. It loads the Ninject modules into the application
 * kernel and builds the admin main window from the views configuration while a splash form stands
 * in as the wait presenter. If a host was given on the command line, it connects to that server
 * and optionally to a database. Then it runs the message loop and saves the skin and spell-check
 * languages when the loop ends. Nested finally blocks stop monitoring, save the dictionary and
 * release the mutex even when startup fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraRichEdit;
using log4net.Config;
using Ninject.Extensions.MessageBroker;
using Ninject.Integration.Log4net;
using ProtoBuf;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Bf.ServerManager.Configuration;
using Allalio.Bf.ServerManager.Mvc.Controllers;
using Allalio.Components;
using Allalio.Components.UsageMonitor;
using Allalio.Components.Utils;
using Ninject.Core;

namespace Allalio.Bf.ServerManager
{
    static class Program
    {
        public static IKernel Kernel { get { return AllalioAppKernel.Kernel; } }

        /// <summary>
        /// These hold the command-line values captured at the start of Main and are used only after
        /// the main window is shown; the ?? fallbacks below treat null as an absent value.
        /// </summary>
        static string cmdLineUser;
        static string cmpLinePassword;
        static string cmpLineHost;
        static string cmdLineDbId;
        static string cmdLineDbUser;
        static string cmdLineDbPassword;

        [STAThread]
        static void Main(string[] args)
        {
            cmdLineUser = args.GetCmdLineParam("user:");
            cmpLinePassword = args.GetCmdLineParam("password:");
            cmpLineHost = args.GetCmdLineParam("host:");
            cmdLineDbId = args.GetCmdLineParam("db:");
            cmdLineDbUser = args.GetCmdLineParam("dbuser:");
            cmdLineDbPassword = args.GetCmdLineParam("dbpassword:");

            BfcConfigurationHelper.ProcessArgs(args);

            try
            {
                // A second instance returns here without starting up, but the outer finally still
                // disposes the mutex handle it opened.
                if (!IsFirstInstance())
                    return;
                
                AllalioProtoBufExtensions.Init();

                // The crash dump directory and dialog flag are set before Init so the processor
                // starts with them.
                AllalioUnhandledExceptionProcessor.ShowMessageDialog = true;
                AllalioUnhandledExceptionProcessor.CrashDumpOutputDir = AllalioPaths.UserAppDataPath;
                AllalioUnhandledExceptionProcessor.Init();

                AllalioVisualStylesConfigurator.BaseInit();
                AllalioAppKernel.SetupMainThread();

                AllalioInvoker.Init();

                AllalioVisualStylesConfigurator.InitVisualStyles();
                Control.CheckForIllegalCrossThreadCalls = false;

                AllalioLoggerConfigurator.ConfigureFromFile(AllalioLogFilePathKind.LocalApplicationData, string.Empty, "loggersSM.cfg");

                AllalioUsageMonitor.Instance.Start(Path.Combine(AllalioPaths.UserAppDataPath, "packets_sm"), @"http://stats.example/databridge/AllalioMonitorDataService.svc");
                var userAppDataPath = AllalioPaths.UserAppDataPath;
                AllalioSpellChecker.LoadDictionaries(null, userAppDataPath);

                try
                {
                    // The splash form is shown before the modules load so it is visible during
                    // kernel setup; it is later registered as the wait presenter.
                    MvcSplashForm.Instance.Show();

                    BfcApplication.ApplicationKind = BfcMainFormKind.ServerManager;

                    // Builds and disposes a RichEditControl on a thread-pool task; the task is not
                    // awaited, so startup continues in parallel with it.
                    Task.Factory.StartNew(() =>
                    {
                        Stopwatch w = Stopwatch.StartNew();
                        using (var editor = new RichEditControl())
                            editor.Focus();
                    });

                    // ServerManagerModule adds its bindings only when this assembly is the entry
                    // assembly, which holds here.
                    AllalioAppKernel.AddModules(new MessageBrokerModule(), new Log4netModule(),
                                            new MvcBehaviorModule(), new MvcTableSettingsModule(),
                                            new MvcModule(),
                                            new AdminModule(),
                                            new ClientConnectionModule(), new ServerManagerModule());

                    var settings = Kernel.Get<IBfcServerManagerConfiguration>();

                    // An empty stored skin name leaves the current skin unchanged.
                    if (AllalioStringExtensions.IsNotEmpty(settings.LocalApplicationSettings.SkinName))
                        AllalioVisualStylesConfigurator.CurrentSkinName = settings.LocalApplicationSettings.SkinName;
                
                    // This is resolved only for the side effect of constructing it; the result is
                    // not kept.
                    Kernel.Get<IMvcModuleManager>();

                var configurationAsSript = Kernel.Get<BfcServerManagerViewsConfiguration>();

                var messagingService = Kernel.Get<IMvcMessagingService>();
                // The messaging service gets the views configuration before any view is created
                // from it.
                messagingService.Configuration = configurationAsSript;

                messagingService.RegisterWaitPresenter(MvcSplashForm.Instance);

                // Errors reported through the kernel are routed to the messaging service for
                // display.
                AllalioAppKernel.ShowErrorEvent = ex => messagingService.ShowError(ex);

                var view = configurationAsSript.GetView<ICfgAdminView>(v => true);

                var viewCreatingStrategy = Kernel.Get<IMvcViewCreatingStrategy>();


                // The template flags are OR-ed together, so the main view gets the admin grid,
                // tree list, search controls, tab control and split container at the same time.
                var win = viewCreatingStrategy.CreateView(view, MvcGeneralTemplateComponents.
                                                                   IntegratedAdminGrid |
                                                               MvcGeneralTemplateComponents.
                                                                   IntegratedTreeList |
                                                             MvcGeneralTemplateComponents.IntegratedSearchControls |
                                                                   MvcGeneralTemplateComponents.
                                                                       IntegratedAdminTabControl |
                                                                   MvcGeneralTemplateComponents.
                                                                       IntegratedAdminSplitContainer,
                    viewFlags: BfViewFlags.Follower).MainView;

                var formService = win.Template.Services.Service<IMvcFormService>();

                var serverManagerActions = win.GetService<IBfcServerManagerActionsController>();

                serverManagerActions.UpdateControlVisible();

                // The splash form is unregistered before it is hidden and destroyed, so no later
                // wait display is sent to a destroyed form.
                messagingService.UnregisterWaitPresenter(MvcSplashForm.Instance);
                MvcSplashForm.Instance.Hide();
                MvcSplashForm.Instance.Destroy();

                // Queued window messages are processed before the saved form position is restored
                // and the window is shown.
                Application.DoEvents();

                formService.LoadPosition();

                formService.Form.Icon = AllalioAppKernel.MainIcon;
                win.Show(MvcTargetWindow.Main);

                
                // From here on waits are shown by the wait form, which starts after 1500 ms
                // instead of the splash.
                MvcWaitFormRx.Instance.SetStartInterval(TimeSpan.FromMilliseconds(1500));
                messagingService.RegisterWaitPresenter(MvcWaitFormRx.Instance.WaitHelper);

                var localSettings = Kernel.Get<IBfcServerManagerConfiguration>().LocalApplicationSettings;


                AllalioSpellChecker.SelectLangs(localSettings.SpellCheckLangs);

                // The host value may carry a port after the first colon. For example, "srv:7000"
                // connects to srv on 7000. Both "srv" and "srv:abc" use the configured connection
                // port, and "a:b:c" splits into "a" and "b:c", which also falls back to the
                // configured port.
                if (cmpLineHost.IsNotEmpty())
                {
                    try
                    {
                        var split = cmpLineHost.Split(new[] { ':' }, 2);
                        cmpLineHost = split[0];
                        int port;
                        if (split.Length < 2 || !int.TryParse(split[1], out port))
                            port = settings.ConnectionSettings().Port;

                        // A missing user name or password falls back to fixed default credentials.
                        serverManagerActions.DoConnectToServer(cmpLineHost, port, 
                            cmdLineUser ?? "admin", cmpLinePassword ?? "admin");
                        // After the server connects, the server properties node in the tree is
                        // expanded.
                        var withNode = ((IMvcTreeView)win).GetNodeByKey(BfcAdminViewServerManagerNodesKind.ServerManagerProperties).With(i => i.Expanded = true);
                        var dbId = cmdLineDbId.WithStr(i => Guid.Parse(i));
                        // A database connection is tried only when the parsed id is not
                        // Guid.Empty; if the call returns false, a localized warning naming the id
                        // is shown.
                        if (dbId != Guid.Empty)
                        {
                            if (!serverManagerActions.DoConnectToDatabase(dbId, cmdLineDbUser ?? "admin", cmdLineDbPassword ?? "admin"))
                                messagingService.ShowLocalizedWarning("Database with id:{0} not found.", dbId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // OutOfMemoryException is rethrown. Any other exception from connecting is
                        // absorbed here, so the application still reaches its message loop.
                        if (ex is OutOfMemoryException)
                            throw;


                    }
                }

                // This runs the message loop without a main form, so it returns only when the loop
                // is exited.
                Application.Run();

                // The spell-check languages and skin are written back to the settings object
                // resolved from the kernel before the kernel is disposed.
                localSettings.SpellCheckLangs = AllalioSpellChecker.SelectedLangsStr();
                localSettings.SkinName = UserLookAndFeel.Default.SkinName;

                Kernel.Dispose();
            }
            finally
            {
                // This inner finally runs whether startup succeeded or threw, after the kernel
                // work.
                AllalioUsageMonitor.Instance.Stop();
                AllalioSpellChecker.SaveUserDictionary();
            }
            }
            finally
            {
                // The mutex is null only when creating it threw.
                if (mutex != null)
                    mutex.Dispose();
            }
        }

        /// <summary>
        /// The mutex is held in a static field so it stays referenced for the life of the process,
        /// and Main disposes it on exit.
        /// </summary>
        static Mutex mutex;

        /// <summary>
        /// Opens or creates the named mutex and returns true only when this call created it.
        /// Otherwise it brings the running instance's window to the front.
        /// </summary>
        static bool IsFirstInstance()
        {
            bool isCreated;
            mutex = new Mutex(false, "GALVAREL_Conf_App", out isCreated);
            if (!isCreated)
            {
                string exeFileName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);

                // The match is by name prefix that excludes this process. For example, an entry
                // file named "Mgr" matches any other process whose name starts with "Mgr".
                Process currentInstance = Process.GetProcesses().Where(
                    i => i.ProcessName.StartsWith(exeFileName) && !(Process.GetCurrentProcess().Id == i.Id)).FirstOrDefault();

                if (currentInstance != null)
                {
                    var ptr = currentInstance.MainWindowHandle;
                    // The window is restored only when its style has the minimized bit set, and it
                    // is then brought to the foreground and activated in either case.
                    var flags = AllalioNativeMethods.GetWindowLong(ptr.ToInt32(), (int) AllalioNativeMethods.GWL_STYLE);
                    if (((int) AllalioNativeMethods.WS_MINIMIZE & flags) != 0)
                    {
                        AllalioNativeMethods.ShowWindow(
                            currentInstance.MainWindowHandle,
                            AllalioNativeMethods.WINDOW_SHOW_MODE_RESTORE);
                    }
                    var ptr1 = currentInstance.MainWindowHandle;
                    AllalioNativeMethods.SetForegroundWindow(ptr1.ToInt32());
                    AllalioNativeMethods.SetActiveWindow(
                        currentInstance.MainWindowHandle.ToInt32());
                }
            }
            return isCreated;
        }
    }
}
