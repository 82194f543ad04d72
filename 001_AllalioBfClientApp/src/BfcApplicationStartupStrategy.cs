/*
 * Drives the desktop client from launch to exit and also serves as its configuration auto-save
 * service. Run reads command-line options into fields that Connect later uses. It then connects
 * and authenticates, falling back to the wizard, and picks a start view from a URL handler or the
 * default. Next it builds the ribbon main form and the view cache, swaps the splash for the wait
 * form, runs the message loop, and finally stores skin and spell-check settings. A named timer
 * repeatedly saves layout and configuration differences until auto-save is disabled, and Dispose
 * saves once more before logging shuts down.
 */
namespace Allalio.Bf.Client.App {
	using System;
	using System.Linq;
	using System.Threading;
	using System.Windows.Forms;
	using DevExpress.LookAndFeel;
	using log4net;
	using Ninject.Core;
	using Ninject.Core.Infrastructure;
	using Ninject.Core.Logging;
	using Allalio.Bf.Client.App.Configuration;
	using Allalio.Bf.Client.App.UrlHandlers;
	using Allalio.Bf.Client.App.Wizard;
	using Allalio.Bf.Client.Configuration;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Common;
	using Allalio.Bf.Client.Mvc.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Client.Mvc.Services;
	using Allalio.Bf.Client.Mvc.Templates;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Dtl;
	using Allalio.Bf.Dtl.Commands;
	using Allalio.Bf.Dtl.Data;
	using Allalio.Bf.Dtl.Exceptions;
	using Allalio.Components;
	using Allalio.Components.MessageDialog;
	using Allalio.Components.UsageMonitor;
	using Allalio.Components.Utils;
	using Allalio.Configuration;
	[Singleton]
	public class BfcApplicationStartupStrategy: DisposableObject, IInitializable, IMvcAutoSaveConfigurationService {

		/// <summary>
		/// Win32 values used both to recognise a minimize request from the system menu and to send
		/// one to the main form.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_MINIMIZE = 0xF020;

		/// <summary>
		/// Retry budget for the connect loop in Connect, read from "waitconnect:" with 10 passed as
		/// the fallback.
		/// </summary>
		private int cmdLineWaitConnectSeconds;
		private string cmdLineUser;
		private string cmdLinePassword;
		/// <summary>
		/// Guid.Empty means no database was given on the command line; Connect then replaces it
		/// with the last used database id.
		/// </summary>
		private Guid cmdLineDatabaseId;

		#region Dependencies
		[Inject]
		public IKernel Kernel { get; set; }
		[Inject]
		public ILogger Logger { get; set; }
		[Inject]
		public IBfcConnection Connection { get; set; }
		[Inject]
		public IBfcLocalApplicationSettingsProvider LocalApplicationSettingsProvider { get; set; }
		[Inject]
		public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }
		[Inject]
		public IMvcMessagingService MessagingService { get; set; }
		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }
		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }
		[Inject]
		public IMvcTimerManager TimerManager { get; set; }
		[Inject]
		public IBfcViewsInitializationHelper ViewsInitializationHelper { get; set; }
		[Inject]
		public IBfcWizard Wizard { get; set; }
		[Inject]
		public BfcUrlPrtocolServer UrlPrtocolServer { get; set; }
		[Inject]
		public BfcNotificationsAlertService NotificationsAlertService { get; set; }
		#endregion
		#region IInitializable Members
		/// <summary>
		/// The messaging service needs the views configuration before Run shows any message.
		/// </summary>
		public void Initialize() {
			MessagingService.Configuration = ClientViewsConfiguration;
		}
		#endregion
		#region Run
		#region Events
		/// <summary>
		/// Raised once the message loop ends, before the spell-check and skin settings are written
		/// back.
		/// </summary>
		public event EventHandler ApplicationClosing;
		#endregion
		public void Run(string[] args, string url) {
			// User request				
			cmdLineWaitConnectSeconds = args.GetCmdLineParam("waitconnect:", i => int.Parse(i), 10);
			cmdLineUser = args.GetCmdLineParam("user:");
			cmdLinePassword = args.GetCmdLineParam("password:");
			cmdLineDatabaseId = args.GetCmdLineParam("dbid:", i => Guid.Parse(i), Guid.Empty);
			// Begin application logging
			Logger.Info("Start application logging");
			// Restore skin
			if (LocalApplicationSettingsProvider.LocalApplicationSettings.SkinName.IsNotEmpty()) {
				AllalioVisualStylesConfigurator.CurrentSkinName = LocalApplicationSettingsProvider.LocalApplicationSettings.SkinName;
			}
			// Register splash as presenter
			MessagingService.RegisterWaitPresenter(MvcSplashForm.Instance);
			// Setup application kind
			BfcApplication.ApplicationKind = BfcMainFormKind.Standart;
			// Connect	
			Tuple<Guid, string> connectInfo = Connect();
			Guid databaseId = connectInfo.Item1;
			// The wizard was cancelled or no database is known, so startup stops before any form
			// is created.
			if (!Connection.Connected || databaseId == Guid.Empty) {
				return;
			}
			// Set dictionaries
			AllalioSpellChecker.SelectLangs(LocalApplicationSettingsProvider.LocalApplicationSettings.SpellCheckLangs);
			// Exit on socket exception				
			Connection.ExitOnSocketOrServerCriticalException = true;
			// Authentication if need (user always authenticated)
			if (!Connection.IsAuthenticated(databaseId)) {
				Connection.UserAuthenticationDialog(databaseId, connectInfo.Item2);
			}
			// This second check catches a cancelled or failed authentication dialog.
			if (!Connection.IsAuthenticated(databaseId)) {
				return;
			}
			// Show splash			
			if (!MvcSplashForm.Instance.Visible) {
				MvcSplashForm.Instance.Show();
			}
			// Initialize viewsl cache configuration				
			ClientViewsConfiguration.CurrentDatabaseId = databaseId;
			// Prepare start view
			var urlHandler = Kernel.FindUrlHandler(url);
			// A URL that no handler accepts only produces a warning; startup then continues with
			// the default start view.
			if (url.IsNotEmpty() && urlHandler == null) {
				MessagingService.ShowLocalizedWarning("UrlHasWrongFormat", url);
			}
			ICfgView startView = urlHandler
				.With(i => i.FindTargetView(url));
			if (startView == null) {
				startView = ViewsInitializationHelper.FindStartView();
			}
			if (startView == null) {
				MessagingService.ShowLocalizedWarning("CantStartAppBecauseNotAnyAvalableViews");
				return;
			}
			// Service application window (Tray icon and balloon tooltip) and create main form 			
			MvcFormService.TrayIconEnabled = true;
			IMvcFormService mainForm = Kernel.CreateForm<MvcRibbonForm>();
			mainForm.SetupMainForm();
			// On close, the position is saved only while not minimized, so that minimized bounds
			// do not replace the restored ones. Both configurations then save their differences.
			mainForm.WindowClosed += (o, e) => {
				if (mainForm.IsMinimized == false) {
					mainForm.SavePosition();
				}
				Kernel.Get<IBfcClientApplicationConfiguration>().SaveDifference();
				Kernel.Get<IBfcDatabaseClientViewsConfiguration>().SaveDifference();
			};
			MvcNotifyIconService notifyIconService = (MvcNotifyIconService)Kernel.Get<IMvcNotifyIconService>();
			notifyIconService.LockSavePosAtMinimize = false;
			// A minimize request from the system menu saves the position first, unless the lock is
			// set by the programmatic start-minimized path below.
			mainForm.Message += (msg) => {
				if (notifyIconService.LockSavePosAtMinimize == false && (int)msg.Message == WM_SYSCOMMAND && msg.WParam == (IntPtr)SC_MINIMIZE) {
					mainForm.SavePosition();
				}
			};
			MessagingService.OwnerWindow = mainForm.Form;
			notifyIconService.MainForm = mainForm;

			// Create default(there is none views in DB) views and put it to the views configuration
			MvcCreatedViews cachedViews = ViewsInitializationHelper
				.InializeViewsCache(startView, mainForm);

			// Destroy slpash panels if any
			HideSplashAndRegisterWaitFormPresenter();
			// Destroy Spash form
			MvcWaitFormRx.Instance.SetStartInterval(TimeSpan.FromMilliseconds(1500));
			MvcSplashForm.Instance.Destroy();
			// Pumps pending messages so the splash teardown is processed before the main form is
			// positioned and shown.
			Application.DoEvents();
			// Load main form settings & show
			mainForm.LoadPosition();
			// Set forms Icon
			mainForm.Form.Icon = AllalioAppKernel.MainIcon;
			// Show form and restore all opened windows
			cachedViews.MainView.Show();
			// Launching with a URL overrides the start-minimized option so that the handled target
			// stays visible.
			bool startMinimized = (urlHandler == null)
				&& ClientViewsConfiguration
					.UserOptions()
					.GeneralUserOptions()
					.StartMinimized;
			if (startMinimized) {
				notifyIconService.LockSavePosAtMinimize = true;
				try {
					// The lock keeps the Message handler from saving the position while
					// minimizing; the finally block clears it even if sending fails.
					mainForm.Form.SendMessage(AllalioMessageKind.SysCommand, SC_MINIMIZE, 0);
				} finally {
					notifyIconService.LockSavePosAtMinimize = false;
				}
			}
			// Sync view configurations with the main form
			cachedViews.Update(urlHandler == null
				? MvcCreatingStrategyUpdateKind.View | MvcCreatingStrategyUpdateKind.Update
				: MvcCreatingStrategyUpdateKind.Update
			);
			// Make url handling
			if (urlHandler != null) {
				urlHandler.Handle(url);
			}
			// Set avuto save timer
			SetAutoSaveDiffTimer();
			// Hacking the problem with first show failure, but forever this is a nonstandart issue
			if (!startMinimized) {
				// Brings the form to the front once the first idle moment comes; this is skipped
				// when starting minimized.
				Application.Idle += Application_Idle;
			}
			// Main Loop
			Application.Run();
			// Event before app closing
			if (ApplicationClosing != null) {
				ApplicationClosing(this, EventArgs.Empty);
			}
			((IMvcAutoSaveConfigurationService)this).Enabled = false;
			// Save spell laguages
			LocalApplicationSettingsProvider.LocalApplicationSettings.SpellCheckLangs = AllalioSpellChecker.SelectedLangsStr();
			LocalApplicationSettingsProvider.LocalApplicationSettings.SkinName = UserLookAndFeel.Default.SkinName;
		}
		private void Application_Idle(object sender, EventArgs e) {
			// Unsubscribing first makes this run only once.
			Application.Idle -= Application_Idle;
			System.Windows.Forms.Form form = MvcFormService.MainForm.Form;
			if (form == null || form.IsDisposed) {
				return;
			}
			// Reading Handle forces creation of the window handle before the activation calls; the
			// returned tuple is not used.
			Func<Tuple<bool, IntPtr>> ensureHandle = () => {
				bool handleCreated = form.IsHandleCreated;
				IntPtr handle = form.Handle;
				return Tuple.Create(handleCreated, handle);
			};
			ensureHandle();
			form.BringToFront();
			form.Activate();
			form.Focus();
		}
		/// <summary>
		/// Switches wait feedback from the splash to the wait form;
		/// RestoreSplashAndUnregisterWaitFormPresenter below undoes it.
		/// </summary>
		private void HideSplashAndRegisterWaitFormPresenter() {
			MessagingService.UnregisterWaitPresenter(MvcSplashForm.Instance);
			MvcSplashForm.Instance.Hide();
			MessagingService.RegisterWaitPresenter(MvcWaitFormRx.Instance.WaitHelper);
		}
		private void RestoreSplashAndUnregisterWaitFormPresenter() {
			MessagingService.UnregisterWaitPresenter(MvcWaitFormRx.Instance.WaitHelper);
			MessagingService.RegisterWaitPresenter(MvcSplashForm.Instance);
			MvcSplashForm.Instance.Show();
		}
		#region Helpers
		#region Connection & Authentication		
		/// <summary>
		/// Returns the database id and name to open, or Guid.Empty and "" when none was chosen. It
		/// tries an automatic connection first, then the interactive login, and then the wizard.
		/// </summary>
		private Tuple<Guid, string> Connect() {
			ICfgConnectionSettings connection = LocalApplicationSettingsProvider.ConnectionSettings();
			ICfgClientApplicationSettings clientSettings = LocalApplicationSettingsProvider.ClientApplicationSettings();
			Tuple<Guid, string> result = Tuple.Create(Guid.Empty, "");
			// Get real databaseId 
			if (!String.IsNullOrEmpty(connection.Host) && connection.Port > 0 && (clientSettings.LastDatabaseId != Guid.Empty || cmdLineDatabaseId != Guid.Empty)) {
				// Holding Ctrl during startup skips the automatic connection and goes straight to
				// the wizard.
				if (Control.ModifierKeys != Keys.Control) {
					try {
						// Connect
						int i = 0;
						while (true) {
							try {
								Connection.Connect(connection.Host, connection.Port, connection.ServerClassName);
								break;
							} catch {
								// With the default of 10, failures at i = 0..10 each sleep one
								// second and retry; the twelfth failure rethrows to the outer
								// catch.
								if (i++ > cmdLineWaitConnectSeconds) {
									throw;
								}
								Thread.Sleep(1000);
							}
						}
						// Login selected database
						try {
							// Falling back to the last used id lets "user:" and "password:" log in
							// automatically without "dbid:".
							if (cmdLineDatabaseId == Guid.Empty) {
								cmdLineDatabaseId = clientSettings.LastDatabaseId;
							}
							bool isAutomaticByCmdLine = cmdLineUser.IsNullOrEmpty() == false
								&& cmdLinePassword.IsNullOrEmpty() == false
								&& cmdLineDatabaseId != Guid.Empty;
							if (isAutomaticByCmdLine) {
								Connection.UserAuthentication(cmdLineDatabaseId, cmdLineUser, cmdLinePassword);
								// Single throws unless exactly one database matches; that
								// exception is not an authentication error, so it reaches the
								// outer catch.
								BfDatabaseFilesMetaData dbFile = Connection.GetDatabases().Items.Single(item => item.Id == cmdLineDatabaseId);
								CheckTrial();
								return Tuple.Create(dbFile.Id, dbFile.DatabaseName);
							}
						} catch (BfdAuthenticationException) {
							// Do nothing if login is failed
						} // Let all other exceptions go away
						// Set result if connected
						BfDatabaseFilesMetaData db =
							Connection.GetDatabases().Items.FirstOrDefault(dbInfo => dbInfo.Id == clientSettings.LastDatabaseId);
						// Try to authenticate
						if (db != null) {
							if (Connection.UserAuthenticationDialog(db.Id, db.DatabaseName)) {
								result = Tuple.Create(db.Id, db.DatabaseName);
							}
						}
					} catch (Exception x) {
						// Exceptions the connection does not handle are rethrown. Permission and
						// license errors return an empty result without the wizard; any other
						// handled error falls through to it.
						if (!Connection.HandleException(x)) {
							throw;
						}
						if (x is BfdModulePermissionException || x is BfdLicenseException) {
							return result;
						}
					}
				}
			}
			// Retried or wait for changing Settings or use Wizard
			if (!Connection.Connected || result.Item1 == Guid.Empty) {
				HideSplashAndRegisterWaitFormPresenter();
				using (MvcWaitFormRx.Instance.SetStartInterval(TimeSpan.FromMilliseconds(50))) {
					bool needRestoreSplash = true;
					try {
						// On cancel, the connection is dropped and the splash is left hidden; Run
						// then stops, because the result is empty.
						if (Wizard.Show() != System.Windows.Forms.DialogResult.OK) {
							Connection.DisconnectSafe();
							result = Tuple.Create(Guid.Empty, "");
							needRestoreSplash = false;
						} else {
							result = Tuple.Create(Wizard.DatabaseId, Wizard.DatabaseName);
						}
					} finally {
						if (needRestoreSplash) {
							RestoreSplashAndUnregisterWaitFormPresenter();
						}
					}
				}
			}
			// The trial check runs here only for results from the dialog or the wizard; the
			// automatic command-line path has already run it before returning.
			if (Connection.Connected && Connection.IsAuthenticated(result.Item1)) {
				CheckTrial();
			}
			return result;
		}
		private void CheckTrial() {
			BfdTrialInformation trialInfo = null;
			// Both commands go in one batch, and their callbacks fill trialInfo and report license
			// keys; if no trial result arrives, the check below throws.
			Connection.WrapSendCommand(Guid.Empty, ctx => {
				ctx.AddCommand(new BfdCommandGetTrialInforrmation(), result => trialInfo = (BfdTrialInformation)result);
				ctx.AddCommand(new BfdCommandLicenseKeyGetListAsString(), result => {
					var keysStr = result as String;
					if (keysStr.IsNotEmpty()) {
						AllalioUsageMonitor.Instance.AddEvent(new AllalioMonitorEventSessionLicenseKeys() { LicenseKeys = keysStr }, true);
					}
				});
			}, false);
			if (trialInfo == null) {
				throw new InvalidOperationException("Error while retrieving trial information.");
			}
			if (trialInfo.IsTrial) {
				// Show trial messages
				String[] selTypes = new[] { "TrialBuyLicense", "TrialTryIt" };
				String buyLink = LocalApplicationSettingsProvider.SiteUrls().Purchase;
				String supportLink = LocalApplicationSettingsProvider.SiteUrls().Support;
				int selType = MessagingService.ShowLocalizedMessageEx(
					"ItIsTrialVersion", new object[] { (trialInfo.TrialExparationDate - DateTime.Now).Days }, AllalioMessageBoxSymbol.Question,
					"TrialSolutionMessage", supportLink, "LicenseErrorGetSupport", String.Empty, selTypes.Count() - 1, -1, selTypes);
				// Index 0 is "TrialBuyLicense" in selTypes; the purchase link opens only when one
				// is configured.
				if (selType == 0 && buyLink.IsNotEmpty()) {
					// Buy
					MvcHyperLinkColumnsController.StartProcess(buyLink);
				}
			}
		}
		#endregion
		#region Auto save
		/// <summary>
		/// The default interval is 120000 ms, which is two minutes.
		/// </summary>
		private int autoSaveTimeout = 120000;
		private bool autoSaveEnabled = true;
		int IMvcAutoSaveConfigurationService.Timeout {
			get { return autoSaveTimeout; }
			set {
				// Values below 10 s and unchanged values are ignored; for example, 5000 keeps the
				// current interval. Any accepted change reschedules the timer.
				if (autoSaveTimeout == value || value < 10000) {
					return;
				}
				autoSaveTimeout = value;
				SetAutoSaveDiffTimer();
			}
		}
		bool IMvcAutoSaveConfigurationService.Enabled {
			get { return autoSaveEnabled; }
			set {
				if (autoSaveEnabled == value) {
					return;
				}
				autoSaveEnabled = value;
				SetAutoSaveDiffTimer();
			}
		}
		/// <summary>
		/// Schedules a save after 10 ms on the same timer instead of saving inline.
		/// </summary>
		public void ForceSave() {
			SetAutoSaveDiffTimer(10);
		}
		/// <summary>
		/// A given timeout applies only to this scheduling; each run of DoAutoSaveDiffTimer
		/// reschedules with autoSaveTimeout.
		/// </summary>
		private void SetAutoSaveDiffTimer(int? timeout = null) {
			if (autoSaveEnabled) {
				TimerManager.SetTimer("AutoSaveCfgDiffTimer", timeout ?? autoSaveTimeout, DoAutoSaveDiffTimer);
			} else {
				TimerManager.ResetTimer("AutoSaveCfgDiffTimer");
			}
		}
		private void DoAutoSaveDiffTimer(Object obj) {
			if (autoSaveEnabled == false) {
				return;
			}
			IMvcBaseView mainView = MvcFormService.MainForm
				.With(i => i.TemplateControl)
				.With(i => i.Template.View);
			// Returning here skips the rescheduling at the end, so no further save happens until
			// Timeout, Enabled or ForceSave sets the timer again.
			if (mainView == null) {
				return;
			}
			try {
				mainView.SaveControlLayout();
				ViewCreatingStrategy.SaveCachedViewSettings();
				try {
					ClientViewsConfiguration.SaveDifference();
					AllalioAppKernel.Kernel.Get<IBfcClientApplicationConfiguration>()
						.With(i => i.SaveDifference());
				} catch (System.IO.IOException x) {
					Logger.Warn(x, "AutoSave configuration failed(#1): '{0}'", x.Message);
				}
			} catch (Exception x) {
				if (x is OutOfMemoryException) {
					throw;
				}
				Logger.Error(x, "AutoSave configuration failed(#2): '{0}'", x.Message);
			}
			// Set next timer
			SetAutoSaveDiffTimer();
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Stops the URL server and disconnects. It saves only configurations that are initialized,
		/// and shuts down log4net last so the earlier steps can still log.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				UrlPrtocolServer.Dispose();
				this.Connection.DisconnectSafe();
				AllalioAppKernel.Kernel.Get<IBfcClientApplicationConfiguration>()
					.With(configuration => {
						if (configuration.IsInitialized) {
							configuration.SaveDifference();
						}
					});
				AllalioAppKernel.Kernel.Get<IBfcDatabaseClientViewsConfiguration>()
					.With(configuration => {
						if (configuration != null && configuration.IsInitialized) {
							configuration.SaveDifference();
						}
					});
				LogManager.Shutdown();
			}
			base.Dispose(disposing);
		}
		#endregion
		#endregion
		#endregion
	}
}
