/*
 * Adds a Copy to clipboard action, bound to Ctrl+C, to grid views of mail service log entries. The
 * action is enabled only while the view has a focused row. When run, it formats that row's level,
 * timestamp, message and description as text and puts it on the clipboard.
 */
namespace Allalio.Bf.ServerManager.Mvc.MailSettingsView.Events
{
	using System;
	using System.ComponentModel;
	using System.Text;
	using System.Windows.Forms;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Actions;
	using Allalio.Bf.Client.Mvc.Views;
	using Allalio.Bf.Client.Mvc.Controllers.GridView;
	using Allalio.Bf.Configuration;

	[MvcController]
	public class BfcMailServiceEventsViewActionController : MvcBaseGridViewController
	{
		private class Checker : IChecker
		{
			#region IChecker Members

			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Requires both a grid view and the mail service logging type. The cast in the
				// execute handler depends on the second condition.
				return view.IsGridView() && view.ViewInfo.IsViewOf<Allalio.Bf.Configuration.LoggerView.IDBfMailServiceLogging>();
			}

			#endregion
		}

		[Ninject.Core.Inject, MvcAction("General view commands", "Copy message to clipboard", ShortCut = Keys.C | Keys.Control)]
		public MvcSimpleAction ActionCopyToClipboard { get; set; }

		#region MvcBaseGridViewController implementation

		public override void Initialize()
		{
			base.Initialize();
			SetupSimpleAction(ActionCopyToClipboard, DoActionCopyToClipboardExecute, DoActionCopyToClipboardUpdate);
		}

		public bool CanActionCopyToClipboard
		{
			get { return ((IMvcViewFocuseSupport)View).HasFocusedValue(); }
		}

		private void DoActionCopyToClipboardUpdate(object sender, EventArgs ea)
		{
			((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionCopyToClipboard);
		}

		private void DoActionCopyToClipboardExecute(object sender, EventArgs ea)
		{
			// Execute checks for a focused row itself rather than relying only on the enabled
			// state set by the update handler.
			if (!CanActionCopyToClipboard)
				return;

			var row = (Allalio.Bf.Configuration.LoggerView.IDBfMailServiceLogging)((IMvcViewFocuseSupport)View).GetFocusedDataObject();
			var text = new StringBuilder();
			// The first line is the level followed by the timestamp in the current culture's
			// general (G) format. A rule of 120 dashes then separates the message from the
			// description.
			text.AppendFormat("{0}, {1:G}", row.Level, row.TimeStamp);
			text.AppendLine();
			text.AppendLine(row.Message);
			text.AppendLine(new string('-', 120));
			text.AppendLine(row.Description);

			Clipboard.SetText(text.ToString(), TextDataFormat.UnicodeText);
		}

		#endregion
	}
}
