// Stand-in for the maker's framework: loads a database's client views configuration from the application server
// stand-in when a configuration's CurrentDatabaseId is set: the database's description and the views its
// configuration declares (<Views><View Row="row interface full name" Kind="GridView|DetailView|..." /></Views>).
using System;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Server;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Dtl;

namespace Allalio.Bf.Client.Connection
{
	internal static class BfcDatabaseConfigurationLoader
	{
		internal static void Register()
		{
			BfcDatabaseClientViewsConfiguration.DefaultLoader = Load;
		}

		static void Load(BfcDatabaseClientViewsConfiguration configuration, Guid databaseId)
		{
			var server = BfcServerStandIn.Current;
			configuration.DatabaseInfo = server.DatabaseMetaData(databaseId);
			configuration.SetDatabaseId(databaseId);
			var builder = configuration.ViewBuilder();
			foreach (var view in server.GetDatabaseContent(databaseId).Elements("Views").Elements("View"))
			{
				var rowType = FindType((string)view.Attribute("Row"));
				var kind = (BfViewKind)Enum.Parse(typeof(BfViewKind), (string)view.Attribute("Kind"));
				if (kind == BfViewKind.DetailView)
					builder.CreateView<ICfgDetailView>(rowType, kind, BfViewNameBuilderRules.DetailName(rowType));
				else
					builder.CreateView<ICfgGridView>(rowType, kind, BfViewNameBuilderRules.GridName(rowType));
			}
		}

		static Type FindType(string fullName)
		{
			return AppDomain.CurrentDomain.GetAssemblies().Select(i => i.GetType(fullName, false)).FirstOrDefault(i => i != null)
				?? throw new InvalidOperationException("The database configuration names an unknown row type " + fullName + ".");
		}
	}

	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The description of a database, null for an unknown id.</summary>
		internal BfDatabaseFilesMetaData DatabaseMetaData(Guid databaseId)
		{
			lock (sync)
			{
				var database = FindDatabase(databaseId);
				return database == null ? null : ToMetaData(database);
			}
		}
	}
}
