/*
 * Event arguments for asking whether a named field may be duplicated. Name is fixed, while Allow
 * and the nullable Check can be changed by handlers.
 */
using System;
using Allalio.Components.Data;
using Allalio.Dtl.Commands.Tables;
using Allalio.Bf.Configuration.Member;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
  public class BfcCheckForDuplicateFieldIsAllowEventArgs : EventArgs
  {
    public BfcCheckForDuplicateFieldIsAllowEventArgs(String name,
                                                     Boolean allow)
    {
      Allow = allow;
      Name = name;
    }

    public String Name { get; private set; }
    public Boolean Allow { get; set; }
    /// <summary>
    /// The constructor does not set this, so it stays null unless a handler assigns it.
    /// </summary>
    public Boolean? Check { get; set; }
  }
}
