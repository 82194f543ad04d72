/*
 * Drives the server manager's admin view: it wires the connect and disconnect actions for servers
 * and databases, plus Help, each to an execute handler and an update handler that sets visibility,
 * enabled state and check marks. Connecting to a server retries on failure, reports the server's
 * license keys, authenticates against the system database and records the host in the history
 * menu. Opening a database requires administrator rights and then points the three per-database
 * configurations at the chosen id; closing a database or the server first lets subscribers veto
 * and offers to unblock the database. A disconnect raised off the main thread is deferred through
 * the timer manager, so configurations are unloaded and the tree view is refreshed on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraWizard;
using Ninject;
using Ninject.Core;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.AdminView.Configuration;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Extensions;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.BfcRepositoryItems;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration.ValidationResultsView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.Bf;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.ServerManager.Configuration;
using Allalio.Bf.ServerManager.DatabaseWizard;
using Allalio.Bf.ServerManager.Forms;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.UsageMonitor;

namespace Allalio.Bf.ServerManager.Mvc.Controllers
{

	[MvcController]
	public class BfcServerManagerActionsController : MvcBaseController, IBfcServerManagerActionsController
	{
		/// <summary>
		/// Localized text shown under the "con_to_server" item while disconnected; it is null until
		/// Initialize loads it.
		/// </summary>
		private string textUnderControl_NoConnectToServer;

		[Inject]
		public IBfcServerManagerConfiguration ServerManagerConfiguration { get; set;}
		[Inject]
		public IKernel Kernel { get; set; }
		[Inject]
		public IBfcDatabaseClientViewsConfiguration DatabaseClientViewsConfiguration { get; set; }
		[Inject]
		public IBfcObjectDataEditDatabaseConfiguration ObjectDataEditDatabaseConfiguration { get; set; }
		[Inject]
		public IBfcViewsDataEditDatabaseConfiguration ViewsDataEditDatabaseConfiguration { get; set; }
		[Inject]
		public IBfcSystemDatabaseClientViewsConfiguration SystemDatabaseClientViewsConfiguration { get; set; }
		[Inject]
		public IBfcConnection Connection { get; set; }
		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }
		[Inject]
		public IMvcMessagingService MessagingService { get; set; }
		[Inject]
		public IBfcAdminRightViewSwitcher RightViewSwitcher { get; set; }
		[Inject]
		public IMvcTimerManager TimerManager { get; set; }
		/// <summary>
		/// Optional, so this may be null; UpdateView reaches it only through With.
		/// </summary>
		[Inject, Optional]
		public IMvcAdditionalViewService AdditionalViewService { get; set;}
		
		/// <summary>
		/// Yields the three per-database configurations in a fixed order for bulk reset, set and
		/// unload; the system database configuration is left out because it is handled separately.
		/// Each enumeration reads the properties anew.
		/// </summary>
		private IEnumerable<IBfcBaseDatabaseConfiguration> DatabaseConfigurations
		{
			get
			{
				yield return ObjectDataEditDatabaseConfiguration;
				yield return ViewsDataEditDatabaseConfiguration;
				yield return DatabaseClientViewsConfiguration;
			}
		}

		/// <summary>
		/// Item values are ICfgHostHistoryItem entries, except the first item, whose null value
		/// means a new server.
		/// </summary>
		[MvcActionAttribute(@"Admin view", @"Connect"), Inject]
		public MvcChoiceAction ActionConnectToServer { get; set; }

		[Inject, MvcActionAttribute(@"Admin view", @"Databases"), AllalioImageAttribute(@"Database")]
		public MvcChoiceAction ActionConnectToDatabase { get; set; }

		[MvcActionAttribute(@"Admin view", @"Disconnect"), Inject]
		public MvcSimpleAction ActionDisconnectFromServer { get; set; }

		[Inject, MvcActionAttribute(@"Admin view", @"Close Database")]
		public MvcSimpleAction ActionDisconnectFromDatabase { get; set; }

		[MvcActionAttribute(@"Admin view", @"Help"), Inject]
		public MvcSimpleAction ActionHelp { get; set; }

		/// <summary>
		/// The actions are wired before the history menu is filled, and the text is loaded before
		/// UpdateControlVisible, which passes it on.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			SetupCommandsAction(ActionConnectToServer, connectToServer_Execute, connectToServer_Update);
			SetupSimpleAction(ActionDisconnectFromServer, disconnectFromServer_Execute, disconnectFromServer_Update);
			SetupCommandsAction(ActionConnectToDatabase, connectToDatabase_Execute, connectToDatabase_Update);
			SetupSimpleAction(ActionDisconnectFromDatabase, disconnectFromDatabase_Execute, disconnectFromDatabase_Update);
			SetupSimpleAction(ActionHelp, actionHelp_Execute, actionHelp_Update);

			UpdateServerHistory();

			Connection.Disconnected += Connection_Disconnected;
			textUnderControl_NoConnectToServer = GetString("ThereAreNoConnectionToServer");
			UpdateControlVisible();
		}

		/// <summary>
		/// Unhooking stops a disposed controller from still reacting to connection drops.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Connection.Disconnected -= Connection_Disconnected;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Disconnected may be raised on a worker thread, while the cleanup touches UI actions and
		/// the tree view. Off the main thread, it is therefore scheduled through TimerManager under
		/// this class's id; on the main thread it runs at once.
		/// </summary>
		void Connection_Disconnected(object sender, EventArgs e)
		{
			if (System.Threading.Thread.CurrentThread.ManagedThreadId != AllalioAppKernel.MainThreadId)
			{
				TimerManager.SetTimer(ThisClassId, 1, (data) => NormilizeAfterDisconnect(), null);
			}
			else
			{
				NormilizeAfterDisconnect();
			}
		}

		string GS(string stringId)
		{
			return GetString(stringId);
		}

		/// <summary>
		/// Shows or hides the "con_to_server" item by connection state, using the no-connection
		/// text for the hidden case.
		/// </summary>
		public void UpdateControlVisible()
		{
			View.Template.Services.Service<IMvcUnderControlTextService>()
				.SetControlVisibleItem("con_to_server", Connection.Connected, 0, textUnderControl_NoConnectToServer);
		}

		/// <summary>
		/// A null item is the "connect to new server" entry, which opens the address dialog with
		/// localhost:6495 as defaults; cancelling it, an empty host or a port of zero or less ends
		/// without connecting. The host is lowercased, so "Srv1" becomes "srv1", keeping the
		/// same-server check and the history keys consistent.
		/// </summary>
		void connectToServer_Execute(object o, MvcChoiceActionItemEventArgs ea)
		{
			var config = ea.Item == null ? null : (ICfgHostHistoryItem)ea.Item.Value;
			var serverAddress = "localhost";
			var port = 6495;
			if (config != null)
			{
				serverAddress = config.Host;
				port = config.Port;
			}
			else if (!QueryServerAddress(ref serverAddress, ref port))
			{
				return;
			}
			if (string.IsNullOrEmpty(serverAddress) || port <= 0)
			{
				return;
			}
			DoConnectToServer(serverAddress.ToLowerInvariant(), port);
		}

		/// <summary>
		/// In a ribbon the action stays visible but is disabled while connected; the check mark
		/// goes to the history entry whose host and port match the live connection.
		/// </summary>
		void connectToServer_Update(object o, EventArgs ea)
		{
			ActionConnectToServer.Visible.SetItemValue(ThisClassId, (!Connection.Connected || this.View.IsRibbon()));
			ActionConnectToServer.Enabled.SetItemValue(ThisClassId, !Connection.Connected);
			foreach (MvcChoiceActionItem item in ActionConnectToServer.Items)
			{
				var config = item.Value as ICfgHostHistoryItem;
				item.Checked = (config != null) && Connection.Connected && (config.Host == Connection.Host) && (config.Port == Connection.Port);
			}
		}

		/// <summary>
		/// Rebuilds the menu from scratch: the null-valued new-server entry comes first, then one
		/// "host:port" item per history entry.
		/// </summary>
		void UpdateServerHistory()
		{
			ActionConnectToServer.Clear();
			ActionConnectToServer.AddItem(null, GS("ConnectToNewServer"));
			foreach (var config in ServerManagerConfiguration.ServerManagerSettings.HostHistory().Items())
			{
				ActionConnectToServer.AddItem(config, string.Format("{0}:{1}", config.Host, config.Port));
			}
		}

		/// <summary>
		/// The dialog is taken from Scope and disposed after use; a false result makes
		/// connectToServer_Execute stop.
		/// </summary>
		bool QueryServerAddress(ref string host, ref int port)
		{
			using (var qsa = Scope.Get<BfcQueryServerAddress>())
			{
				return qsa.QueryServerAddress(ref host, ref port);
			}
		}

		/// <summary>
		/// Returns at once if already connected to this host and port; otherwise any current
		/// connection is dropped first. With connectionAttempts = 0, the first failure gives 0 &gt;
		/// 0, false, so it sleeps and retries, and the second gives 1 &gt; 0, so it rethrows. That
		/// makes connectionAttempts + 2 tries in all, one second apart on the calling thread.
		/// Connection errors propagate out of this method.
		/// </summary>
		public void DoConnectToServer(string host, int port, string userName = null, string password = null, int connectionAttempts = 0)
		{
			if (Connection.Host == host && Connection.Port == port && Connection.Connected)
			{
				return;
			}

			Connection.DisconnectSafe();
			var className = ((IBfcLocalApplicationSettingsProvider) ServerManagerConfiguration).LocalApplicationSettings.ConnectionSettings().ServerClassName;
			var attemps = 0;
			// trying connect & login to server
			using (MessagingService.BeginWait("ConnectingToServer", new object[] { host, port }))
			{
				while (true)
				{
					try
					{
						Connection.ConnectUINonBlocked(host, port, className);
						break;
					}
					catch
					{
						if (attemps++ > connectionAttempts)
						{
							throw;
						}
						System.Threading.Thread.Sleep(1000);
					}
				}
			}

			// Only BfdServerException from the license query or login is handled below; other
			// exceptions propagate.
			try
			{
				// The callback reports a non-empty license key list to the usage monitor as a
				// session event.
				Connection.WrapSendCommand(Guid.Empty, ctx => ctx.AddCommand(new BfdCommandLicenseKeyGetListAsString(), result =>
				                                                                                                        {
				                                                                                                        	var licenseKeys = result as string;
				                                                                                                        	if (licenseKeys.IsNotEmpty())
				                                                                                                        	{
				                                                                                                        		AllalioUsageMonitor.Instance.AddEvent(new AllalioMonitorEventSessionLicenseKeys
				                                                                                                        		                                  	{
				                                                                                                        		                                  		LicenseKeys = licenseKeys
				                                                                                                        		                                  	}, true);
				                                                                                                        	}
				                                                                                                        }), false);
				
				// Login targets the system database. On success the per-database configurations
				// are cleared, so no user database is open after a new server login.
				if (Connection.UserAuthenticationDialog(BfdDatabases.SystemDatabaseId, @"System", userName, password))
				{
					DatabaseConfigurations.ForEach(i => i.CurrentDatabaseId = Guid.Empty);
					// Assigning Empty before the system id means the last assignment always moves
					// from Empty, even if the system id was already set.
					SystemDatabaseClientViewsConfiguration.CurrentDatabaseId = Guid.Empty;
					SystemDatabaseClientViewsConfiguration.CurrentDatabaseId = BfdDatabases.SystemDatabaseId;
					// The history entry is looked up by host name and given the port, so its
					// stored port is the one from the latest successful login to that host.
					ServerManagerConfiguration.ServerManagerSettings.HostHistory().GetChild<ICfgHostHistoryItem>(false, host).Port = port;
					UpdateServerHistory();
					UpdateView(true);
				}
				else
				{
					// A cancelled or failed authentication leaves no half-open connection.
					Connection.DisconnectSafe();
				}
			}
			catch (BfdServerException e)
			{
				// The error is shown, the system database is cleared and the connection is
				// dropped.
				MessagingService.ShowError(e);
				SystemDatabaseClientViewsConfiguration.CurrentDatabaseId = Guid.Empty;
				Connection.DisconnectSafe();
			}
		}

		#region Connect|Disconnect from server

		/// <summary>
		/// Raised before a server disconnect; any handler that sets Cancel aborts it.
		/// </summary>
		[Publish(BfServerManagerEvents.ServerDisconnecting)]
		public event EventHandler<System.ComponentModel.CancelEventArgs> ServerDisconnecting;
		/// <summary>
		/// Checks run in order: not connected ends here; then an open database may veto or prompt
		/// about unsaved changes; the unblock offer follows; then ServerDisconnecting subscribers
		/// may cancel. Only after all of them does the connection drop.
		/// </summary>
		void disconnectFromServer_Execute(object o, EventArgs ea)
		{
			if (!Connection.Connected)
			{
				return;
			}
			if (!CanDisconnectFromActiveDatabase)
			{
				return;
			}

			RequestForUnblock();
			if (ServerDisconnecting != null)
			{
				var eaa = new System.ComponentModel.CancelEventArgs(false);
				ServerDisconnecting(View, eaa);
				if (eaa.Cancel)
				{
					return;
				}
			}
			Connection.DisconnectSafe();
		}

		/// <summary>
		/// Unloads all four configurations and clears the database menu, because passing null to
		/// UpdateDatabaseList only clears it, then refreshes the view.
		/// </summary>
		void NormilizeAfterDisconnect()
		{
			DatabaseConfigurations.ForEach(i => i.Unload());
			SystemDatabaseClientViewsConfiguration.Unload();
			UpdateDatabaseList(null);
			UpdateView();
		}

		/// <summary>
		/// Mirrors connectToServer_Update: in a ribbon the action stays visible but is disabled
		/// while disconnected.
		/// </summary>
		void disconnectFromServer_Update(object o, EventArgs ea)
		{
			bool connected = Connection.Connected;
			((MvcSimpleAction)o).Visible.SetItemValue(ThisClassId, (connected || this.View.IsRibbon()));
			((MvcSimpleAction)o).Enabled.SetItemValue(ThisClassId, connected);
		}

		#endregion Connect|Disconnect from server

		#region Unblock
		
		/// <summary>
		/// Does nothing unless a database is open. It reads the current database's blocking flag
		/// through the command callback and, if the flag is set and the user agrees, clears it.
		/// Errors other than OutOfMemoryException and NullReferenceException are logged and
		/// swallowed, so the close and disconnect flows that call this go on.
		/// </summary>
		public void RequestForUnblock()
		{
			if (!ObjectDataEditDatabaseConfiguration.IsInitialized)
			{
				return;
			}
			try
			{
				bool blocked = false;
				Connection.WrapSendCommand(Guid.Empty, ctx => ctx.AddCommand(new BfdCommandGetDatabaseBlocking(DatabaseClientViewsConfiguration.CurrentDatabaseId), i => blocked = (bool)i), true);
				if (blocked && MessagingService.ShowLocalizedQuery(@"Database is blocked. Unblock?"))
				{
					Connection.WrapSendCommand(Guid.Empty, ctx => ctx.AddCommand(new BfdCommandSetDatabaseBlocking(DatabaseClientViewsConfiguration.CurrentDatabaseId, false)), true);
				}
			}
			catch (Exception ex)
			{
				if (ex is OutOfMemoryException || ex is NullReferenceException)
					throw;
				this.Logger.Error(ex, "Error check for blocking database.");
			}
		}

		#endregion Unblock

		#region Connect|Disconnect from Database

		/// <summary>
		/// A null item is the "create new database" entry and starts the wizard; either way, focus
		/// then moves to the database properties node.
		/// </summary>
		void connectToDatabase_Execute(object o, MvcChoiceActionItemEventArgs ea)
		{
			var db = ea.Item == null ? null : (BfDatabaseFilesMetaData)ea.Item.Value;
			if (db == null) DoCreateNewDatabase();
			else DoConnectToDatabase(db);
			UpdateView(false, BfcAdminViewServerManagerNodesKind.DatabaseProperties);
		}

		/// <summary>
		/// Opening is allowed only while connected with no database open; the check mark goes to
		/// the item whose id matches the open database.
		/// </summary>
		void connectToDatabase_Update(object o, EventArgs ea)
		{
			ActionConnectToDatabase.Visible.SetItemValue(ThisClassId, (Connection.Connected && !ObjectDataEditDatabaseConfiguration.IsInitialized || View.IsRibbon()));
			ActionConnectToDatabase.Enabled.SetItemValue(ThisClassId, Connection.Connected && !ObjectDataEditDatabaseConfiguration.IsInitialized);
			foreach (MvcChoiceActionItem item in ActionConnectToDatabase.Items)
			{
				var db = item.Value as BfDatabaseFilesMetaData;
				item.Checked = db != null && ObjectDataEditDatabaseConfiguration.IsInitialized && db.Id == ObjectDataEditDatabaseConfiguration.DatabaseId();
			}
		}

		/// <summary>
		/// On each data refresh, a database list request is appended to the current top packet.
		/// </summary>
		[Subscribe(MvcEventKeys.RefreshingDataSource)]
		private void viewDataRefrshingController_RefreshingDataSource(object sender, EventArgs args)
		{
			RequestUpdatingDatabaseList(Connection.TopPacketContext);
		}

		/// <summary>
		/// The public entry point checks the connection and packet before delegating; the private
		/// overload repeats those checks because some callers pass their own context.
		/// </summary>
		public void RequestUpdatingDatabaseList()
		{
			if (!Connection.Connected)
			{
				return;
			}
			if (!Connection.IsPacketExist)
			{
				return;
			}
			RequestUpdatingDatabaseList(Connection.TopPacketContext);
		}

		/// <summary>
		/// Queues BfdCommandGetDatabases with UpdateDatabaseList as its result callback.
		/// </summary>
		private void RequestUpdatingDatabaseList(IBfcPacketContext ctx)
		{
			if (!Connection.Connected)
			{
				return;
			}
			if (!Connection.IsPacketExist)
			{
				return;
			}
			ctx.AddCommand(new BfdCommandGetDatabases(), UpdateDatabaseList);
		}

		/// <summary>
		/// The menu is always cleared first, so null data or a lost connection leaves it empty.
		/// Otherwise it gets the null-valued "create new" entry, then every database except the
		/// system one.
		/// </summary>
		void UpdateDatabaseList(object data)
		{
			ActionConnectToDatabase.Clear();
			if (data == null || !Connection.Connected)
			{
				return;
			}
			ActionConnectToDatabase.AddItem(null, GS("CreateNewDatabase"));
			var result = (BfdDatabases)data;
			foreach (var item in result.Items.Where(i => i.Id != BfdDatabases.SystemDatabaseId))
			{
				ActionConnectToDatabase.AddItem(item, item.DatabaseName);
			}
		}

		/// <summary>
		/// Three-way result: null when not logged in to that database, false when logged in but not
		/// an administrator, true when an administrator.
		/// </summary>
		bool? CheckAdminAuth(Guid databaseId)
		{
			var uinfo = Connection.AuthUserInfoForDb(databaseId);
			return uinfo == null ? null : (bool?)uinfo.IsAdministrator;
		}

		/// <summary>
		/// The id is resolved against the current database menu, so only databases from the last
		/// list can be opened; an unknown id returns false without prompting.
		/// </summary>
		public bool DoConnectToDatabase(Guid dbId, string user, string password)
		{
			
			var db = ActionConnectToDatabase.Items.SelectNotNull(i => i.Value as BfDatabaseFilesMetaData).FirstOrDefault(i => i.Id == dbId);
			if (db == null) return false;
			DoConnectToDatabase(db, user, password);
			UpdateView(false, BfcAdminViewServerManagerNodesKind.DatabaseProperties);
			return true;
		}

		/// <summary>
		/// Does nothing if this database is already open. The loop repeats until the user is an
		/// administrator there: a non-admin login gets a notice, and a cancelled dialog returns
		/// without opening. The given credentials are cleared after the first try, so later rounds
		/// ask the user instead of reusing them.
		/// </summary>
		void DoConnectToDatabase(BfDatabaseFilesMetaData databaseInfo, string user = null, string password = null)
		{
			bool? adminAuthorized;
			if (ObjectDataEditDatabaseConfiguration.IsInitialized && (databaseInfo.Id == ObjectDataEditDatabaseConfiguration.DatabaseId())) return;
			while ((adminAuthorized = CheckAdminAuth(databaseInfo.Id)) != true)
			{
				if (adminAuthorized == false)
				{
					MessagingService.ShowLocalizedNotification(@"ForWorkWithDatabaseNeedAuthenticateAsAdministrat");
				}
				if (!Connection.UserAuthenticationDialog(databaseInfo.Id, databaseInfo.DatabaseName,  user, password)) return;
				password = null;
				user = null;
			}
			try
			{
				// Before the switch, the user may unblock the database that is open now.
				RequestForUnblock();
				using (MessagingService.BeginWait(@"ConnectingToDatabase"))
				{
					// The ids are cleared before the new one is set, so no configuration ever
					// holds the new id while others still hold the old one.
					DatabaseConfigurations.ForEach(i => i.CurrentDatabaseId = Guid.Empty);
					DatabaseConfigurations.ForEach(i => i.CurrentDatabaseId = databaseInfo.Id);
				}
			}
			catch (BfdLicenseException ex)
			{
				// After a license error, every per-database configuration is reset to Empty and
				// nothing stays open.
				DatabaseConfigurations.ForEach(i => i.CurrentDatabaseId = Guid.Empty);
				Connection.ShowLicenseErrorMessage(ex);
			}
		}

		/// <summary>
		/// The wizard runs modally here; afterwards the database list is refreshed. If the right
		/// view shows the Databases node, the refresh goes through the view updating strategy so
		/// that view is redrawn too; otherwise the command is sent on its own.
		/// </summary>
		void DoCreateNewDatabase()
		{
			Scope.Get<IBfcDatabaseWizard>().Show();
			if (object.Equals(RightViewSwitcher.Kind, BfcAdminViewServerManagerNodesKind.Databases))
			{
				ViewUpdatingStrategy.Update(RightViewSwitcher.RightView, () => RequestUpdatingDatabaseList(Connection.TopPacketContext), false, null);
			}
			else
			{
				Connection.WrapSendCommand(Guid.Empty, ctx => RequestUpdatingDatabaseList(ctx), false);
			}
		}
		
		[Publish(BfServerManagerEvents.DatabaseDisconnecting)]
		public event EventHandler<System.ComponentModel.CancelEventArgs> DatabaseDisconnecting;
		/// <summary>
		/// True when no database is open. Otherwise each read raises DatabaseDisconnecting, letting
		/// any subscriber veto, and when either root configuration is modified it asks the user to
		/// accept losing the changes. Reading it can therefore show dialogs.
		/// </summary>
		bool CanDisconnectFromActiveDatabase
		{
			get
			{
				if (!ObjectDataEditDatabaseConfiguration.IsInitialized) return true;
				if (DatabaseDisconnecting != null)
				{
					var eaa = new System.ComponentModel.CancelEventArgs(false);
					DatabaseDisconnecting(View, eaa);
					if (eaa.Cancel) return false;
				}
				return
					!ObjectDataEditDatabaseConfiguration.IsInitialized ||
					(
						!ObjectDataEditDatabaseConfiguration.Root.IsModified &&
						!ViewsDataEditDatabaseConfiguration.Root.IsModified
					) ||
					MessagingService.ShowLocalizedWarningQuery("AllUnsavedChangingsWillBeLostDoYouWantToCintinue");
			}
		}

		void disconnectFromDatabase_Execute(object o, EventArgs ea)
		{
			DisconnectFromDatabase();
		}

		/// <summary>
		/// Empty whenever the client views configuration is not initialized, whatever id it holds.
		/// </summary>
		public Guid CurrentDatabaseId { get { return !DatabaseClientViewsConfiguration.IsInitialized ? Guid.Empty : DatabaseClientViewsConfiguration.CurrentDatabaseId; } }

		/// <summary>
		/// Returns false when vetoed or when no database is open. The id is captured before the
		/// configurations are cleared, since the logout below needs it; logout happens only if the
		/// connection still has user info for that database.
		/// </summary>
		public bool DisconnectFromDatabase()
		{
			if (!CanDisconnectFromActiveDatabase) return false;
			if (!ObjectDataEditDatabaseConfiguration.IsInitialized) return false;
			RequestForUnblock();
			var databaseId = DatabaseClientViewsConfiguration.CurrentDatabaseId;
			DatabaseConfigurations.ForEach(i => i.CurrentDatabaseId = Guid.Empty);
			if (Connection.AuthUserInfoForDb(databaseId) != null)
			{
				Connection.UserLogout(databaseId, Connection.AuthUserInfoForDb(databaseId).UserId);
			}
			UpdateView();
			return true;
		}

		/// <summary>
		/// Follows the same ribbon rule as the other actions: visible in a ribbon, enabled only
		/// while a database is open.
		/// </summary>
		void disconnectFromDatabase_Update(object o, EventArgs ea)
		{
			ActionDisconnectFromDatabase.Visible.SetItemValue(ThisClassId, (ObjectDataEditDatabaseConfiguration.IsInitialized || this.View.IsRibbon()));
			ActionDisconnectFromDatabase.Enabled.SetItemValue(ThisClassId, ObjectDataEditDatabaseConfiguration.IsInitialized);
		}

		#endregion Connect|Disconnect from Database

		#region Update view & selection

		/// <summary>
		/// ManualFocusChanged stays true for the whole refresh and is reset in finally even if a
		/// step throws. Disconnected views lose focus; a startup refresh expands every node and
		/// clears focus; a focusedValue such as DatabaseProperties is focused and expanded. When no
		/// database is open, the validation results view is hidden.
		/// </summary>
		void UpdateView(bool startup = false, object focusedValue = null)
		{
			RightViewSwitcher.ManualFocusChanged = true;
			try
			{
				UpdateControlVisible();
				if (!Connection.Connected)
				{
					((IMvcTreeView)View).TreeListControl.FocusedNode = null;
				}
				ViewUpdatingStrategy.Update(View);
				if (startup && !this.View.IsDisposed)
				{
					((IMvcTreeView)View).TreeListControl.ExpandAll();
					((IMvcTreeView)View).TreeListControl.FocusedNode = null;
				}
				if (focusedValue != null)
				{
					(View as IMvcViewFocuseSupport).SetFocus(focusedValue);
					((IMvcTreeView)View).TreeListControl.FocusedNode.With(i => i.Expanded = true);
				}
				RightViewSwitcher.DoSwitchRightViewForFocusedItem();
				if (!Connection.Connected || !ObjectDataEditDatabaseConfiguration.IsInitialized || ObjectDataEditDatabaseConfiguration.DatabaseId() == Guid.Empty)
				{
					AdditionalViewService.With(i => i.FindView<IBfcValidationResultsView>()).With(i => i.AdditionalViewVisible = false);
				}
			}
			finally
			{
				RightViewSwitcher.ManualFocusChanged = false;
			}
		}
		#endregion Update view & selection

		#region Help
		/// <summary>
		/// Closing the view offers to unblock the open database.
		/// </summary>
		[Subscribe(MvcEventKeys.ViewClosed)]
		void DoView_Closed(object o, EventArgs ea)
		{
			RequestForUnblock();
		}

		/// <summary>
		/// Left empty, so the Help action keeps the state set when it was wired.
		/// </summary>
		void actionHelp_Update(object sender, EventArgs e)
		{
		}

		void actionHelp_Execute(object sender, EventArgs e)
		{
			// Shows the localized "Help" message with a single OK button.
			MessagingService.ShowMessage("Help", 0, 0, MessagingService.ButtonOk);
		}

		#endregion

		/// <summary>
		/// Closing the main window ends the whole application.
		/// </summary>
		[Subscribe(MvcEventKeys.WindowClosed)]
		void DoTemplate_WindowClosed(object sender, EventArgs ea)
		{
			Application.Exit();
		}

		/// <summary>
		/// Accepts only views whose ViewInfo reports an admin view.
		/// </summary>
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsAdminView();
			}
		}
	}
}
