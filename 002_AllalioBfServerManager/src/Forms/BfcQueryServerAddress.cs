/*
 * Dialog that asks for a server host and port, offering previously used hosts from the application
 * settings as drop-down entries.
 */
using System;
using DevExpress.XtraEditors.Controls;
using Allalio.Bf.Client.Forms;
using Allalio.Bf.ServerManager.Configuration;

namespace Allalio.Bf.ServerManager.Forms
{
	public partial class BfcQueryServerAddress: BfcBaseServerManagerQueryForm
	{
		public BfcQueryServerAddress()
		{
			InitializeComponent();
			portEdit.Properties.Mask.UseMaskAsDisplayFormat = true;
			portEdit.Properties.IsFloatValue = false;
		}

		/// <summary>
		/// Refills the host list from history on every call. The values are written back only when
		/// the dialog closes with OK, and the port is read only if reading the host succeeds.
		/// </summary>
		public bool QueryServerAddress( ref string host, ref int port )
		{
			hostEdit.EditValue = host;
			portEdit.EditValue = port;
			hostEdit.Properties.Items.Clear();
			foreach( var item in ApplicationConfiguration.ServerManagerApplicationSettings().HostHistory().Items() )
			{
				hostEdit.Properties.Items.Add( new BfcServerHistoryListItem( item ) );
			}
			
			if( ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				var okResult = hostEdit.GetValue( ref host ) && portEdit.GetValue( ref port );
				return okResult;
			}
			return false;				
		}

		protected override bool OkEnabled()
		{
			// The 1..65535 range matches the spin editor's own limits.
			return hostEdit.CheckValue< string >( i => !String.IsNullOrEmpty( i ) ) && portEdit.CheckValue< int >( i => i > 0 && i < 65536 );
		}

		protected override bool DoValidate()
		{
			return hostEdit.CheckValue< string >( i => !String.IsNullOrEmpty( i ), "YouShouldFillHostField" ) && portEdit.CheckValue< int >( i => i > 0 && i < 65536, "PortMustBeAboveZeroAndLess65536" );
		}

		/// <summary>
		/// Picking a history entry would put the item object into the editor. It is replaced by its
		/// host string, and the port editor is set from the same entry.
		/// </summary>
		private void hostEdit_EditValueChanging( object sender, ChangingEventArgs e )
		{
			BfcServerHistoryListItem hostParam = e.NewValue as BfcServerHistoryListItem;
			if( hostParam != null )
			{
				e.NewValue = hostParam.HistoryItem.Host;
				portEdit.EditValue = hostParam.HistoryItem.Port;

			}
		}
	}
}
