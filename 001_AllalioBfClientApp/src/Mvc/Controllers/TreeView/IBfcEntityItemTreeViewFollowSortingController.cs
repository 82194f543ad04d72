/*
 * View-service contract reporting three read-only flags for a tree view of entity items: Lock,
 * FollowSorting, and whether sorting alphabetically is available as an action.
 */
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Data;
using Allalio.Bf.Configuration.EntityManagement;
using Allalio.Bf.Configuration.Sorting;
using Allalio.Bf.Configuration.Structure;
using Allalio.Bf.Dtl;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.TreeView
{
    [Allalio.Bf.Client.Mvc.MvcViewServiceAttribute]
    public interface IBfcEntityItemTreeViewFollowSortingController
    {
        bool Lock { get; }
        bool FollowSorting { get; }
        bool CanActionSortAlphabatically { get; }
    }
}
