/*
 * View-service contract whose nullable Kind selects one of two domain object kinds, User or Group.
 */
namespace Allalio.Bf.ServerManager.Mvc.UserListView
{
    using Allalio.Bf.Client.Mvc;

    [MvcViewService]
    public interface IBfcUserAddFromDomainDetailViewController
    {
        BfDomainObjectKind? Kind { get; set; }
    }

    public enum BfDomainObjectKind
    {
        User,
        Group
    }
}
