// Stand-in for the maker's framework: the admin view's bindings in the kernel module of the administration view.
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;

namespace Allalio.Bf.Configuration.Views.AdminView
{
	public partial class AdminModule
	{
		partial void LoadAdminBindings()
		{
			Bind<IBfcObjectDataEditDatabaseConfiguration>().To<BfcObjectDataEditDatabaseConfiguration>();
			Bind<IBfcViewsDataEditDatabaseConfiguration>().To<BfcViewsDataEditDatabaseConfiguration>();
		}
	}
}
