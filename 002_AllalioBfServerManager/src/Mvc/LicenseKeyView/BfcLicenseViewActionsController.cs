/*
 * Adds license keys to, and removes them from, the admin key-management grid. Add shows the key
 * dialog and, on OK, queues an add command through the view updating strategy; the command's
 * callback then moves focus and selection to the new key. Remove asks for confirmation and then
 * queues one remove command for each selected Id.
 */
namespace Allalio.Bf.ServerManager.Mvc.LicenseKeyView
{
	using System;
	using System.Windows.Forms;
	using Ninject.Core;

	using Allalio.Components.Data;

	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Actions;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Client.Mvc.Services;
	using Allalio.Bf.Client.Mvc.Views.GridView;

	using Allalio.Bf.Dtl.Commands;
	using Allalio.Bf.Dtl.Exceptions;
	using Allalio.Bf.ServerManager.Configuration;

	[MvcController]
	internal class BfcLicenseViewActionsController : MvcBaseController
	{
		/// <summary>
		/// Attaches this controller only to views whose ViewInfo reports the admin key-management
		/// view.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsAdminKeyManagmentView();
			}
		}

		[Inject]
		public IBfcConnection Connection { get; set; }
		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }
		[Inject]
		public IMvcMessagingService MessagingService { get; set; }
		[Inject]
		public IMvcViewNextFocusAndSelectValueProvider FocusProvider { get; set; }

		[Inject, AllalioImage("AddAction"), MvcAction("Admin view", "Add License Key")]
		public MvcSimpleAction ActionAddKey { get; set; }

		[Inject, AllalioImage("DelAction"), MvcAction("Admin view", "Remove License Key")]
		public MvcSimpleAction ActionRemoveKey { get; set; }

		public override void Initialize()
		{
			base.Initialize();

			SetupSimpleAction(ActionAddKey, actionAddKey_Execute);
			// Remove also gets an update handler, so it is disabled while the grid has no
			// selection.
			SetupSimpleAction(ActionRemoveKey, actionRemoveKey_Execute, actionRemoveKey_Update);
		}

		void actionAddKey_Execute(object sender, EventArgs e)
		{
			using (var dialog = new BfcLicenseFormAddKey())
			{
				dialog.ShowDialog();
				// Cancel, the close box or Escape leave a result other than OK, so nothing is sent
				// to the server.
				if (dialog.DialogResult == DialogResult.OK)
					AddLicenseKey(dialog.LicenseKey);
			}
		}

		void actionRemoveKey_Execute(object sender, EventArgs e)
		{
			var view = (MvcGridView)View;
			// Stops if nothing is selected or the user declines. The selected count is passed into
			// the localized warning text.
			if (!view.HasSelectedValues() || !MessagingService.ShowLocalizedWarningQuery("DoYouWantToDeleteSelectedKeys", view.GetSelectedCount()))
				return;

			ViewUpdatingStrategy.Update(() => view.GetSelectedValues<Guid>("Id").ForEach(k =>
			{
				Connection.AddCommand(new BfdCommandLicenseKeyRemove(k));
			}));
		}

		void actionRemoveKey_Update(object sender, EventArgs e)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(GetType().Name, ((MvcGridView)View).HasSelectedValues());
		}

		#region Private methods

		void AddLicenseKey(string licenseKey)
		{
			try
			{
				// Only an invalid-key exception raised during Update is caught and shown as an
				// error; any other exception is not handled here. The callback uses the key string
				// itself as the focus and selection value.
				ViewUpdatingStrategy.Update(View, () => Connection.AddCommand(new BfdCommandLicenseKeyAdd(licenseKey), (obj) =>
				{
					FocusProvider.NextFocusId = licenseKey;
					FocusProvider.SelectionClear();
					FocusProvider.SelectionAddValue(licenseKey);
				}));
			}
			catch (BfdInvalidLicenseKeyException ex)
			{
				MessagingService.ShowError(ex);
			}
		}

		#endregion
	}
}
