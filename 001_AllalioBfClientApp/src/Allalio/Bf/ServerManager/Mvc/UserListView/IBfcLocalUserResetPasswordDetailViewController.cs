/*
 * View-service contract carrying a settable user name and Guid id for a local user's
 * password-reset detail view.
 */
using System;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.ServerManager.Mvc.UserListView
{
    using Allalio.Components.Data;
    using Allalio.Components.FormState;
    using Allalio.Bf.Client.Mvc;

    [MvcViewService]
    public interface IBfcLocalUserResetPasswordDetailViewController
    {
        string UserName { get; set; }
        Guid UserId { get; set; }
    }
}
