/*
 * Supplies the kernel used to handle entity URLs and the optional edit-actions controller that key
 * and double-click handling defer to.
 */
using Ninject.Core;
using Allalio.Bf.Client.Mvc.Controllers;

#region ALLALIO_ADDSPACE_ON_1_9 "<<>>"
namespace Allalio.Bf.Client.App.UrlHandlers
{
  public partial class BfcEntityFindViewActionsController
  {
    [Inject]
    public IKernel Kernel { get; set; }
    [Inject,Optional]
    public IMvcViewEditActionsController ViewEditActionsController { get; set; }}
}
#endregion ALLALIO_ADDSPACE_ON_1_9
