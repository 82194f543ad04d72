/*
 * Pairs a settable provider name and database id-name pair with a provider-name check and
 * read-only backup metadata.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView {
	using System;
	using System.Collections.Generic;

	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Dtl.Data;

    [MvcViewService()]
    public interface IBfcBackupListController
    {
		bool IsValidProvider(string providerName);

		string DatabaseProviderName { get; set; }

		BfdBackupMetaData ResultBackupInfo { get; }

		KeyValuePair<Guid, string> ForDatabase { get; set; }
	}
}
