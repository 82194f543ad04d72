// Stand-in for the maker's framework: kernel module of the client connection.
using Allalio.Bf.Client.Connection;
using Ninject.Core;

namespace Allalio.Bf.Client
{
	/// <summary>Binds IBfcConnection to the connection of the in-process server stand-in; all connections share one session.</summary>
	public class ClientConnectionModule : StandardModule
	{
		public override void Load()
		{
			Bind<BfcConnectionSession>().ToSelf();
			Bind<IBfcConnection>().To<BfcConnection>();
			BfcDatabaseConfigurationLoader.Register();
		}
	}
}
