// Stand-in for the maker's framework: namespaces of the controller side that the programs import but whose types
// they do not use; each holds a documentation class so that the namespace exists.
namespace Allalio.Bf.Client.Mvc.Controllers.Authorize
{
    /// <summary>Controllers that check the user's permissions on views.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.BaseInterfaces
{
    /// <summary>Base interfaces of controllers.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.Boards
{
    /// <summary>Controllers of board views.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.DataOperations
{
    /// <summary>Controllers of data operations (saving, deleting).</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.DataOperations.Saving
{
    /// <summary>Controllers of saving.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.DuplicateEntity
{
    /// <summary>Controllers of duplicating entities.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.ListView
{
    /// <summary>Controllers of list views.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.Settings
{
    /// <summary>Controllers of view settings.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.TagPanelViews
{
    /// <summary>Controllers of tag panel views.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource.FieldInfos
{
    /// <summary>Field descriptions of data sources.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource.Infos
{
    /// <summary>Data object descriptions of data sources.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource.Linq
{
    /// <summary>Queries over data sources.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Controllers
{
    /// <summary>Controllers shared by the client programs.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Controllers.DetailView
{
    /// <summary>Detail-view controllers shared by the client programs.</summary>
    internal static class NamespaceDoc { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.BrowseView
{
    /// <summary>Controllers of browser views (MvcUrlHandleException is in Allalio.Bf.Client.Mvc).</summary>
    internal static class NamespaceDoc { }
}
