/*
 * Declares the admin tree's node kinds, each tagged with an icon name, and an action interface for
 * connecting to and disconnecting from a server and its databases. The interface also exposes the
 * current database id, a request to refresh the database list, and cancelable events raised around
 * disconnects.
 */
namespace Allalio.Bf.ServerManager.Mvc.Controllers {
	/// <summary>
	/// Each kind is one node of the admin tree, and its AllalioImage attribute names the icon drawn
	/// for it. DatabaseProperties and Databases share the same icon.
	/// </summary>
	public enum BfcAdminViewServerManagerNodesKind {

		[Allalio.Components.Data.AllalioImage("settings_server")]
		ServerManagerProperties,

		[Allalio.Components.Data.AllalioImage("entity_database")]
		DatabaseProperties,

		[Allalio.Components.Data.AllalioImage("entity_license_keys")]
		LicenseKeys,

		[Allalio.Components.Data.AllalioImage("entity_database")]
		Databases,

		[Allalio.Components.Data.AllalioImage("user")]
		ServerAdministrators,

		[Allalio.Components.Data.AllalioImage("mail_settings")]
		MailSettings,

		[Allalio.Components.Data.AllalioImage("user_role")]
		DbUsersAndRoles,

		[Allalio.Components.Data.AllalioImage("PermissionE")]
		DbPermissionsEntity,

		[Allalio.Components.Data.AllalioImage("PermissionSR")]
		DbPermissionsStorageRegistry,

		[Allalio.Components.Data.AllalioImage("fullscreen_rtf")]
		ServerLogging
	}

	[Allalio.Bf.Client.Mvc.MvcViewService()]
	public interface IBfcServerManagerActionsController {

		/// <summary>
		/// Takes the database id plus credentials and reports the outcome as a bool.
		/// </summary>
		bool DoConnectToDatabase(System.Guid dbId, string user, string password);

		/// <summary>
		/// Handlers receive CancelEventArgs, so each can set Cancel to ask that the database
		/// disconnect not proceed.
		/// </summary>
		event System.EventHandler<System.ComponentModel.CancelEventArgs> DatabaseDisconnecting;

		event System.EventHandler<System.ComponentModel.CancelEventArgs> ServerDisconnecting;

		void UpdateControlVisible();

		/// <summary>
		/// Read-only through this interface; callers cannot change it here.
		/// </summary>
		System.Guid CurrentDatabaseId {
			get;
		}

		bool DisconnectFromDatabase();

		void RequestUpdatingDatabaseList();

		/// <summary>
		/// User name and password default to null and connectionAttempts to 0, so callers may pass
		/// only host and port.
		/// </summary>
		void DoConnectToServer(string host, int port, string userName = null, string password = null, int connectionAttempts = 0);
	}
}
