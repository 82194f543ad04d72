/*
 * Binds the general database options view to the database settings held by the injected
 * configuration object. DoLoad copies the maximum file size and result record limit into the view,
 * and DoSave copies them back. The nested Checker attaches this controller only to the database
 * options detail view.
 */
using Ninject.Core;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.OptionsView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Dtl.Data.AdminDurationSettings;
using Allalio.Components.Data;

namespace Allalio.Bf.ServerManager.Mvc.Controllers
{
	[MvcController]
	public class BfcDatabaseOptionsController
		: MvcBaseOptionsViewController< IBfdGeneralDatabaseOptions >
	{
		[Inject]
		public IBfcObjectDataEditDatabaseConfiguration ObjectDataEditDatabaseConfiguration { get; set; }

		private ICfgDatabaseSettings DatabaseSettings
		{
			get { return ObjectDataEditDatabaseConfiguration.DatabaseSettings(); }
		}

		protected override void DoLoad( IBfdGeneralDatabaseOptions optionsDataRow )
		{
			// The settings hold the size in bytes and the view shows megabytes, so 10485760 bytes
			// shows as 10.
			optionsDataRow.MaxFileSize = DatabaseSettings.MaxFileSize / ( 1024 * 1024 );
			optionsDataRow.MaxResultsRecordsCount = DatabaseSettings.MaxResultsRecordsCount;
		}

		protected override void DoSave( IBfdGeneralDatabaseOptions optionsDataRow )
		{
			// Converts megabytes back to bytes, the inverse of DoLoad.
			DatabaseSettings.MaxFileSize = optionsDataRow.MaxFileSize * 1024 * 1024;
			DatabaseSettings.MaxResultsRecordsCount = optionsDataRow.MaxResultsRecordsCount;
		}

		protected override void DoValidate( IBfdGeneralDatabaseOptions dataRow, AllalioErrorInfoContainer errorInfo )
		{
		}

		private class Checker: IChecker
		{
			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
			{
				return view.ViewInfo.IsDatabaseOptionsDetailView();
			}
		}
	}
}
