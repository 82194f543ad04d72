/*
 * Runs the database-maintenance actions on a grid of databases: backup, restore, migration,
 * copying configuration, editing properties and updating the schema. Initialize binds each
 * injected action to an Update handler and an Execute handler, so the action properties must be
 * injected before it runs. The Update handlers enable or show their action from the focused row.
 * The Execute handlers read that row through CurrentDatabaseRow, send commands over the injected
 * connection and refresh the grid through ViewUpdatingStrategy. After a restore or a configuration
 * copy, Load reloads the data-edit configurations, and the owner view is refreshed only if at
 * least one of them reloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.ServerManager.DatabaseWizard;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Dtl;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
	[MvcController]
	public class BfcDatabaseListActionsController : MvcBaseGridViewController
	{
		/// <summary>
		/// Limits this controller to views whose grid type is IDBfDatabaseGridView; no other view
		/// gets these actions.
		/// </summary>
		private class Checker : IChecker
		{
			#region IChecker Members

			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
			}

			#endregion
		}

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IBfcObjectDataEditDatabaseConfiguration ObjectDataEditDatabaseConfiguration { get; set; }

		[Inject]
		public IBfcViewsDataEditDatabaseConfiguration ViewsDataEditDatabaseConfiguration { get; set; }

		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

		[AllalioImage("Backup_database")]
		[MvcAction("Editing", "Backup", Flags = MvcActionFlags.ButtonKind)]
		[Inject]
		public MvcSimpleAction ActionBackup { get; set; }

		[AllalioImage("Restore_database")]
		[MvcAction("Editing", "Restore", Flags = MvcActionFlags.ButtonKind)]
		[Inject]
		public MvcSimpleAction ActionRestore { get; set; }

		[AllalioImage("DefAction")]
		[MvcAction("Editing", "Migration to another database...", Flags = MvcActionFlags.ButtonKind)]
		[Inject]
		public MvcSimpleAction ActionMigrationToAnotherDatabase { get; set; }

		[AllalioImage("DefAction")]
		[MvcAction("Editing", "Copy configuration to database...", Flags = MvcActionFlags.ButtonKind)]
		[Inject]
		public MvcSimpleAction ActionCopyConfigToDatabase { get; set; }

		[AllalioImage("EditAction")]
		[MvcAction("General view commands", "Edit Properties", Flags = MvcActionFlags.ButtonKind, ShortCut = Keys.F4)]
		[Inject]
		public MvcSimpleAction ActionEditDatabaseProperties { get; set; }

		[AllalioImage("db_update_latest")]
		[MvcAction("General view commands", "Update database", Flags = MvcActionFlags.ButtonKind)]
		[Inject]
		public MvcSimpleAction ActionUpdateDatabase { get; set; }

		#region Standard MvcSimpleController actions implementation

		public override void Initialize()
		{
			base.Initialize();
			// Backup, restore and the two editing actions are toggled through Enabled, while
			// migration and copy-config are toggled through Visible.
			SetupSimpleAction(ActionBackup, actionBackup_Execute, actionBackup_Update);
			SetupSimpleAction(ActionRestore, actionRestore_Execute, actionRestore_Update);
			SetupSimpleAction(ActionMigrationToAnotherDatabase, actionMigrationToAnotherDatabase_Execute, actionMigrationToAnotherDatabase_Update);
			SetupSimpleAction(ActionCopyConfigToDatabase, actionCopyConfigToDatabase_Execute, actionCopyConfigToDatabase_Update);
			SetupSimpleAction(ActionEditDatabaseProperties, DoActionEditDatabasePropertiesExecute, DoActionEditDatabasePropertiesUpdate);
			SetupSimpleAction(ActionUpdateDatabase, DoActionUpdateDatabaseExecute, DoActionUpdateDatabaseUpdate);

			// Migration and copy-config start hidden under the key their Update handlers then
			// drive through UpdateActionVisible, so they stay hidden until a suitable row is focused.
			ActionMigrationToAnotherDatabase.Visible.SetItemValue(ThisClassId, false);
			ActionCopyConfigToDatabase.Visible.SetItemValue(ThisClassId, false);
		}

		#endregion

		#region DoActionUpdateDatabase

		/// <summary>
		/// True only when a row is focused and that row reports NeedUpdate.
		/// </summary>
		public bool CanActionUpdateDatabase { get { return View.HasFocusedValue() && ((IDBfDatabaseGridView)View.GetFocusedDataObject()).NeedUpdate; } }

		private void DoActionUpdateDatabaseUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionUpdateDatabase);
		}
		
		private void DoActionUpdateDatabaseExecute(object sender, EventArgs ea)
		{
			// The guard is repeated here because the action can be executed without its Update
			// handler having run first.
			if (!CanActionUpdateDatabase)
				return;

			// Stops if the additional-info controller does not allow this database to be
			// deactivated.
			if (!BfcDatabaseGridViewAdditionalInfoSupportController.IsAllowDeactivate(CurrentDatabaseRow.Id, View))
				return;
		
			// The confirmation shows the database name, its current version and the server
			// version, and a negative answer cancels the update.
			if (!MessagingService.ShowLocalizedWarningQuery("STR_UpdateDatabaseFromVersionToVersion", CurrentDatabaseRow.Name, CurrentDatabaseRow.DatabaseVersion, CurrentDatabaseRow.ServerVersion))
				return;

			// The command is queued inside the refresh callback, so the grid reloads once the
			// update has run; the database is identified by the focused row's Guid key.
			ViewUpdatingStrategy.Update(() => Connection.AddCommand(new BfdCommandDatabaseUpdate(View.GetFocusedKeyValue<Guid>())), null, false);
			MessagingService.ShowLocalizedNotification("STR_DatabaseSuccessfullyUpdated");
		}
		
		#endregion

		#region DoActionEditDatabaseProperties

		public bool CanActionEditDatabaseProperties { get { return View.HasFocusedValue(); } }

		private void DoActionEditDatabasePropertiesUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionEditDatabaseProperties);
		}

		private void DoActionEditDatabasePropertiesExecute(object sender, EventArgs ea)
		{
			if (!CanActionEditDatabaseProperties)
				return;

			var focused = View.GetFocusedDataObject();
			// Opens the database detail view modally in Edit mode on the focused row.
			ViewCreatingStrategy.ShowModalView(View, View.ViewInfo.Configuration.GetDetailView<IDBfDatabaseDetailView>(), MvcEditActionKind.Edit, false, null, focused, null, null, view => { }, true, null, MvcGeneralTemplateComponents.ObjectActionListEditor, null, 0);
		}

		[Subscribe(MvcEventKeys.ViewMouseDoubleClick)]
		private void DoView_MouseDoubleClick(object sender, EventArgs ea)
		{
			// Double-clicking an empty area must not open the editor, so this uses the same guard
			// as the action.
			if (!CanActionEditDatabaseProperties)
				return;

			ActionEditDatabaseProperties.DoExecute();
		}

		#endregion

		/// <summary>
		/// Null when nothing is focused or the focused object is not a database row.
		/// </summary>
		private IDBfDatabaseGridView CurrentDatabaseRow
		{
			get { return View.GetFocusedDataObject() as IDBfDatabaseGridView; }
		}

		/// <summary>
		/// The callback stores the command's result in a local, and the method returns that local
		/// once WrapSendCommand returns; if the callback never ran, the return value is null.
		/// </summary>
		private object SendCommand(IDtlCommand command)
		{
			var result = default(object);
			Connection.WrapSendCommand(Guid.Empty, ctx => ctx.AddCommand(command, r => result = r, 0), false);
			return result;
		}

		/// <summary>
		/// Returns false for an empty list and otherwise reloads every initialized configuration,
		/// returning true if at least one reloaded. For example, one initialized and one
		/// uninitialized configuration reloads one and returns true; two uninitialized ones return
		/// false.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		static Boolean Load(params IBfcBaseDataEditDatabaseConfiguration[] configurations)
		{
			if (!configurations.Any())
				return false;
			configurations.First().DatabaseId();
			var result = default(Boolean);
			// Each initialized configuration is cast to IBfcConfigurationReloadSupport before its
			// reload.
			configurations.Where(i => i.IsInitialized).Cast<IBfcConfigurationReloadSupport>().ForEach(i =>
			{
				result = true;
				i.Reload();
			});
			return result;
		}

		#region actionBackup ...

		private void actionBackup_Update(object sender, EventArgs e)
		{
			UpdateActionEnable(sender, CurrentDatabaseRow != null);
		}

		private void actionBackup_Execute(object sender, EventArgs e)
		{
			var backupName = default(string);
			// The input box is prefilled with the database name, and cancelling it ends the
			// backup.
			if (!Scope.Kernel.InputBox(View.ViewInfo.Configuration, ref backupName, "BackupName", "EnterTheNameBackupForTheDatabase", CurrentDatabaseRow.Name))
				return;
			// A name made only of whitespace is rejected just as an empty name is.
			if (backupName.Trim().IsNullOrEmpty())
				return;
			// Times the backup for the notification; an elapsed time of 75 seconds is shown as
			// "0:01:15".
			var w = Stopwatch.StartNew();
			// The backup command returns metadata, whose Name is what the notification reports.
			var i = (BfdBackupMetaData)SendCommand(new BfdCommandDatabaseBackup(CurrentDatabaseRow.Id, backupName, String.Empty));
			w.Stop();
			MessagingService.ShowLocalizedNotification("CreateBackupComplete", i.Name, w.Elapsed.ToString("h\\:mm\\:ss"));
			ViewUpdatingStrategy.Update(View, null, false);
		}

		#endregion
		#region actionRestore ...
		
		private void actionRestore_Update(object sender, EventArgs e)
		{
			UpdateActionEnable(sender, CurrentDatabaseRow != null);
		}

		private void actionRestore_Execute(object sender, EventArgs e)
		{
			var backups = (BfdBackupMetaData[])SendCommand(new BfdCommandDatabaseGetBackupsForRestore(CurrentDatabaseRow.Id));
			// A null or empty backup list shows a notice and the restore stops.
			if (!backups.AnySafe())
			{
				MessagingService.ShowLocalizedNotification("NotFoundBackupsForSelectedDatabase");
				return;
			}

			if (!BfcDatabaseGridViewAdditionalInfoSupportController.IsAllowDeactivate(CurrentDatabaseRow.Id, View))
				return;
			
			var controller = default(IBfcBackupListController);

			ViewCreatingStrategy.CreateView(View.ViewInfo.Configuration.GetView<IBfcBackupListView, ICfgGridView>(), MvcGeneralTemplateComponents.ObjectActionListEditor, null, i =>
			{
				// Preselects the newest backup belonging to this database. For example, with
				// backups of this database from two different days, the later one gets focus.
				backups.OrderByDescending(p => p.CreatedDate).FirstOrDefault(p => p.DatabaseId == CurrentDatabaseRow.Id).With(k => i.GetService<IMvcViewNextFocusAndSelectValueProvider>().NextFocusId = k.Id);
				controller = i.GetService<IBfcBackupListController>();
				controller.DatabaseProviderName = AllalioDatabaseProviders.GetProviderName(CurrentDatabaseRow.ConnectionString);
				controller.ForDatabase = new KeyValuePair<Guid, string>(CurrentDatabaseRow.Id, CurrentDatabaseRow.Name);
			}, MvcCreatingStrategyUpdateKind.None).MainView.Show();

			// A null controller or an empty result means the user closed the list without choosing
			// a backup.
			if (controller.With(i => i.ResultBackupInfo) == null)
				return;

			using (MessagingService.BeginWait("RestoreDatabase"))
			{
				// The restore runs inside the grid refresh. The configurations are reloaded
				// afterwards because the restored database may differ from what they hold.
				ViewUpdatingStrategy.Update(View, () => Connection.AddCommand(new BfdCommandDatabaseRestore(controller.ResultBackupInfo, CurrentDatabaseRow.Id)), false);
				if (Load(ObjectDataEditDatabaseConfiguration, ViewsDataEditDatabaseConfiguration))
					ViewUpdatingStrategy.Update(View.OwnerView);
			}

			MessagingService.ShowLocalizedNotification("Database '{0}' has been successfully restored from backup '{1}'", CurrentDatabaseRow.Name, controller.ResultBackupInfo.Name);
		}

		#endregion
		#region actionMigrationToAnotherDatabase ...
		
		private void actionMigrationToAnotherDatabase_Update(object o, EventArgs ea)
		{
			// Migration is shown only for a focused row that is not the system database.
			UpdateActionVisible(o, CurrentDatabaseRow != null && CurrentDatabaseRow.Id != BfdDatabases.SystemDatabaseId);
		}
		
		private void actionMigrationToAnotherDatabase_Execute(object o, EventArgs ea)
		{									
			// The wizard picks or creates the target database, and any result other than OK
			// cancels.
			var wizard = ((ILocator)Scope).Get<IBfcDatabaseWizard>();
			if (wizard.Show() != DialogResult.OK) 
				return;
			// The user's answer decides whether data is copied along with the structure; it is
			// passed straight into the command.
			var copyData = MessagingService.ShowLocalizedQuery("CopyDatabaseDataYesNo");
			ViewUpdatingStrategy.Update(View, () => Connection.AddCommand(new BfdCommandDatabaseMigrationToAnotherDatabase(CurrentDatabaseRow.Id, wizard.DatabaseInfo.Id, copyData)), false);
			MessagingService.ShowLocalizedNotification("MigrationDatabaseComplette", CurrentDatabaseRow.Name, wizard.DatabaseInfo.DatabaseName);
		}
		#endregion
		#region  actionCopyConfigToDatabase_ ...
		
		private void actionCopyConfigToDatabase_Update(object o, EventArgs ea)
		{
			// Needs at least two non-system databases, so there is a target other than the source.
			// For example, the system database plus two user databases gives a DbCount of 2, and
			// the action is shown.
			UpdateActionVisible(o, CurrentDatabaseRow != null && DbCount > 1 && CurrentDatabaseRow.Id != BfdDatabases.SystemDatabaseId);
		}
		
		private int DbCount
		{
			// Counts grid rows while excluding the system database.
			get { return View.DataSource.OfType<IDBfDatabaseGridView>().Count(i => i.Id != BfdDatabases.SystemDatabaseId); }
		}

		private void actionCopyConfigToDatabase_Execute(object o, EventArgs ea)
		{
			// Repeats the visibility rule in case the action is executed while hidden.
			if (DbCount < 2)
			{
				MessagingService.ShowLocalizedNotification("NoDatabasesToCopyConfiguration");
				return;
			}
			
			var controller = default(IBfcSelectDatabaseController);

			ViewCreatingStrategy.CreateView(View.ViewInfo.Configuration.GetView<IBfcSelectDatabaseView, ICfgGridView>(), MvcGeneralTemplateComponents.ObjectActionListEditor, null, i =>
			{
				controller = i.GetService<IBfcSelectDatabaseController>();
				controller.FromDatabase = new KeyValuePair<Guid, string>(CurrentDatabaseRow.Id, CurrentDatabaseRow.Name);
			}, MvcCreatingStrategyUpdateKind.None, View).MainView.Show();

			// An empty target key means no database was chosen, and the copy stops.
			if (controller.With(i => i.ToDatabase.Key) == Guid.Empty)
				return;

			// Copying configuration sends the migration command with the copy-data flag set to
			// false, and it waits for the reply through SendCommand.
			SendCommand(new BfdCommandDatabaseMigrationToAnotherDatabase(CurrentDatabaseRow.Id, controller.ToDatabase.Key, false));
			if (Load(ObjectDataEditDatabaseConfiguration, ViewsDataEditDatabaseConfiguration))
				ViewUpdatingStrategy.Update(View.OwnerView);
			MessagingService.ShowLocalizedNotification("CopyDatabaseCfgComplette", CurrentDatabaseRow.Name, controller.ToDatabase.Value);
		}

		#endregion
	}
}
