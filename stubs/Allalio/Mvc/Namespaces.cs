// Stand-in for the maker's framework: namespaces the programs import (using directives) that hold no type the programs
// use from this folder's area. C# needs a type for a namespace to exist; each gets an empty internal marker class.

namespace Allalio.Bf.Client.Mvc.AdminView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.AdminView.Views.AdminView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.BfcRepositoryItems { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Commands { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Communicating.Commands { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.DataSources { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.DefaultBarLayout { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Dialogs { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Extensions { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Generators { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Helpers { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Layout { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Presenters { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Registrators { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Services.Storage { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Templates.MessageBroker { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Templates.Views { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.ViewModels { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.ViewParameters { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.Actions { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.CollectionView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.DataMappingManager { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.DataView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.DetailView.DataBootstrapping { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.DevX { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.FilterView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.GridView.Views.BindableGridView.Presenters.Components { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.ListView { internal static class NamespaceMarker { } }
namespace Allalio.Bf.Client.Mvc.Views.Templates { internal static class NamespaceMarker { } }
