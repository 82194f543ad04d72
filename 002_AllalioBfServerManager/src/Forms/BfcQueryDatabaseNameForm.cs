/*
 * Dialog that asks for a database name. QueryDatabaseName seeds the editor, shows the form modally
 * and copies the edited text back only on OK. Both the OK button state and validation require a
 * non-empty name.
 */
using System;
using DevExpress.Utils.Design;
using DevExpress.XtraEditors;
using Allalio.Bf.Client.Forms;

namespace Allalio.Bf.ServerManager.Forms
{
	public partial class BfcQueryDatabaseNameForm : BfcBaseServerManagerQueryForm
	{
		public BfcQueryDatabaseNameForm()
		{
			InitializeComponent();
		}

		public bool QueryDatabaseName( ref string name )
		{
			nameEdit.EditValue = name;
			if( ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				var result = nameEdit.GetValue( ref name );
				return result;
			}
			return false;
		}

		protected override bool OkEnabled()
		{
			return nameEdit.CheckValue< string >( i => !String.IsNullOrEmpty( i ) );
		}

		protected override bool DoValidate()
		{
			return nameEdit.CheckValue< string >( i => !String.IsNullOrEmpty( i ), "YouShouldFillUserName" );
		}
	}
}
