/*
 * Starts the WinForms client, or hands off to an instance that is already running. A named-pipe
 * probe runs first: if another instance answers, that instance's window is brought forward, the
 * `/url:` argument is written to the pipe, and this process exits before any setup. Otherwise it
 * configures crash handling, logging, visual styles, the usage monitor and the spell checker, then
 * registers the Ninject modules and runs the startup strategy. The `finally` block undoes the
 * error hook and stops the monitor. An assembly-load hook rejects server assemblies, and a message
 * filter corrects windows whose native visibility differs from the control's `Visible`.
 */
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using System.Windows.Forms;
using System.IO;
using Allalio.Bf.Client.App.UrlHandlers;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Components;
using Allalio.Bf.Client.App.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Ninject.Integration.Log4net;
using System.Reflection;
using log4net.Config;
using ProtoBuf;
using Allalio.Components.UsageMonitor;
using Allalio.Components.Utils;

namespace Allalio.Bf.Client.App
{
	internal static class Program
	{
		/// <summary>
		/// Application-wide filter for one message code: if WinForms thinks the control is hidden
		/// but its native window is visible, it hides the native window and swallows the message.
		/// </summary>
		private class DesyncVisibilityFix : IMessageFilter
		{
			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg == 0x000F)
				{
					var ctrl = Control.FromHandle(m.HWnd);

					if (ctrl != null && !ctrl.Visible && AllalioNativeMethods.IsWindowVisible(ctrl.Handle))
					{
						AllalioNativeMethods.ShowWindow(ctrl.Handle, SW_.HIDE);
						// Returning true stops the message from reaching the control.
						return true;
					}
				}
				return false;
			}
		}

		[STAThread]
		static void Main(string[] args)
		{
			string url;
			// A false result means another instance was activated and has the url, so this process
			// ends before any initialization.
			if (!ProcessCheckUrlAndOneIntstanceControl(args, out url))
			{
				return;
			}

			BfcConfigurationHelper.ProcessArgs(args);

			// The processor's settings are assigned before `Init()`, so crash dumps land in the
			// user app-data folder from the start.
			AllalioUnhandledExceptionProcessor.ShowMessageDialog = true;
			AllalioUnhandledExceptionProcessor.CrashDumpOutputDir = AllalioPaths.UserAppDataPath;
			AllalioUnhandledExceptionProcessor.Init();
			AllalioProtoBufExtensions.Init();

			AllalioVisualStylesConfigurator.BaseInit();
			AllalioInvoker.Init();

			// The splash is shown before the slower setup steps below, so it stays on screen while
			// they run.
			MvcSplashForm.Instance.Show();

			log4net.Config.AllalioLoggerConfigurator.ConfigureFromFile();

			AllalioVisualStylesConfigurator.InitVisualStyles();
			AllalioAppKernel.SetupMainThread();

			const bool allowDataSending = true;
			// Captured packets are stored under `packets_capp` in user app data, and sending is
			// always allowed because the flag is a constant true.
			AllalioUsageMonitor.Instance.Start(AllalioPaths.UserAppDataPath.PathCombine("packets_capp"),
							AllalioUsageMonitor.UrlAllalioStat + "/databridge/AllalioMonitorDataService.svc", allowDataSending);

			string spellCheckerDir = AllalioPaths.UserAppDataPath;
			AllalioSpellChecker.LoadDictionaries(null, spellCheckerDir);

			try
			{

				// Both hooks are attached before any module is added, so every assembly loaded
				// from here on passes through the server-assembly check.
				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
				AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;

				// Creates and disposes a rich-edit control on a thread-pool task while the kernel
				// is set up. The task is not awaited.
				System.Threading.Tasks.Task.Factory.StartNew(() =>
															 BackgroundInitControl(() => new DevExpress.XtraRichEdit.RichEditControl()));
				AllalioAppKernel.AddModules(
					new MessageBrokerModule(),
					new Log4netModule(),
					new MvcBehaviorModule(),
					new MvcTableSettingsModule(),
					new MvcModule(),
					new ClientConnectionModule(),
					new AppModule()
					);

				// Resolved only after every module is registered. The `using` disposes the
				// strategy once `Run` returns.
				using (var startupStrategy = AllalioAppKernel.Kernel.Get<BfcApplicationStartupStrategy>())
				{
					
					Application.AddMessageFilter(new DesyncVisibilityFix());

					//dependency injection не работает потомучто событие происходит в другом контексте, поэтому сделан через локатор/ниндзя
					AllalioAppKernel.ShowErrorEvent = ex => startupStrategy.MessagingService.ShowError(ex);
					// `url` is the text after `/url:` in the first such argument.
					startupStrategy.Run(args, url);
				}
			}
			finally
			{
				// Cleared first, because the strategy whose messaging service the hook used has
				// already been disposed by the `using`.
				AllalioAppKernel.ShowErrorEvent = null;

				AllalioUsageMonitor.Instance.Stop(false);
				AllalioSpellChecker.SaveUserDictionary();
			}
		}

		private static void BackgroundInitControl(Func<Control> controlFactory)
		{
			var sw = Stopwatch.StartNew();
			using (var control = controlFactory())
			{
				var name = control.GetType().Name;
				control.Focus();
			}
		}

		/// <summary>
		/// Returning null leaves the assembly unresolved, so the runtime's normal load failure
		/// applies.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			return null;
		}

		/// <summary>
		/// Throws when a loaded name contains a server part but no allowed name. For example,
		/// `Allalio.Bf.Server.Core` contains `.Server` and is rejected, while
		/// `Allalio.Bf.ServerManager` also contains `.Server` but is allowed.
		/// </summary>
		private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			var serverAssemblyParts = new[] { ".Server", ".TableManager", ".CodeGenerator" };
			var allowedAssemblyNames = new[]
				                           	{
				                           		"Allalio.Bf.ServerManager",
				                           		"Allalio.Bf.Server.EntityManager.Configuration",
				                           		"Allalio.TableManager.Configuration",
				                           		"Allalio.CodeGenerator"
				                           	};

			// Reflection-only loads are never blocked.
			if (args.LoadedAssembly.ReflectionOnly)
				return;

			var containsServerAssemblies = args.LoadedAssembly.FullName.ContainsAny(serverAssemblyParts);
			var containsAllowedAssemblies = args.LoadedAssembly.FullName.ContainsAny(allowedAssemblyNames);

			if (containsServerAssemblies && !containsAllowedAssemblies)
				throw new ArgumentException(string.Format("Client load server assembly: {0}", args.LoadedAssembly.FullName));
		}

		/// <summary>
		/// Case-sensitive, ordinal substring test that stops at the first match. An empty search
		/// list gives false.
		/// </summary>
		public static bool ContainsAny(this string sourceStr, params string[] searchingValues)
		{
			bool result = false;

			foreach (string value in searchingValues)
            {
                if (sourceStr.Contains(value))
                {
                    result = true;
                    break;
                }
            }

            return result;
		}

		/// <summary>
		/// Returns true when this process should go on starting, false when it should exit.
		/// </summary>
		private static bool ProcessCheckUrlAndOneIntstanceControl(string[] args, out string url)
		{
			url = args.FirstOrDefault(i => i.StartsWith("/url:")).With(i => i.Substring(5));
			// With `/multiple`, a second instance keeps starting even when the pipe exists.
			bool multipleNet = args.Contains("/multiple");

			using (var pipeClient = new NamedPipeClientStream(".", BfcUrlPrtocolServer.PipeName, PipeDirection.Out))
			{
				bool connected = false;
				try
				{
					// Waits at most 100 ms. On a timeout, `connected` stays false and startup
					// continues through the final `return true`.
					pipeClient.Connect(100);
					connected = true;
				}
				catch (System.IO.IOException)
				{
					//означает, что пайп не существует..
					return true;
				}
				catch (TimeoutException)
				{
				}

				if (connected && !multipleNet) //только первый экземпляр приложения обрабатывает url
				{
					//активируем первое приложение 
					var exeFileName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
					// Matches by name prefix, so any other process whose name starts with this exe
					// name can be taken as the first instance.
					// (a process that ends while the list is read has no name any more: it is not the first instance)
					var instRunned = Process.GetProcesses().Where(i => { try { return i.ProcessName.StartsWith(exeFileName) && Process.GetCurrentProcess().Id != i.Id; } catch (InvalidOperationException) { return false; } }).FirstOrDefault();
					if (instRunned != null)
					{
						var style = (int)AllalioNativeMethods.GetWindowLong(instRunned.MainWindowHandle.ToInt32(), AllalioNativeConstants.GWL_STYLE);
						// A minimized window is restored before it is brought to the foreground.
						if ((style & AllalioNativeConstants.WS_MINIMIZE) != 0)
						{
							AllalioNativeMethods.ShowWindow(instRunned.MainWindowHandle, SW_.RESTORE);
						}

						AllalioNativeMethods.SetForegroundWindow(instRunned.MainWindowHandle.ToInt32());
						AllalioNativeMethods.SetActiveWindow(instRunned.MainWindowHandle.ToInt32());
					}

					if (url.IsNotEmpty())
					{
						// Disposing the writer also closes the pipe, which ends the single-line
						// message.
						using (var sw = new StreamWriter(pipeClient))
						{
							sw.AutoFlush = true;
							sw.WriteLine(url);
						}
					}

					return false;
				}
			}
			return true;
		}
	}
}
