/*
 * FromDatabase is settable while ToDatabase is read-only; both pair a database Guid with a string.
 */
using System;
using System.Collections.Generic;

using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcViewService()]
    public interface IBfcSelectDatabaseController
    {
		KeyValuePair<Guid, string> ToDatabase { get; }

		KeyValuePair<Guid, string> FromDatabase { get; set; }
    }
}
