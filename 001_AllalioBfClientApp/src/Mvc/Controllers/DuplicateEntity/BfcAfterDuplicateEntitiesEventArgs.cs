/*
 * Event arguments that pair the duplicate parameters with the job data from a duplicate-entities
 * run. Both are fixed at creation and read-only to handlers.
 */
using System;
using Allalio.Bf.Configuration.DuplicateEntity;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Configuration.Legacy;


namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
  public class BfcAfterDuplicateEntitiesEventArgs : EventArgs
  {
    public BfcAfterDuplicateEntitiesEventArgs(BfcDuplicateParams duplicateParams,
                                              BfDuplicateEntitiesJobData jobData)
    {
      DuplicateParams = duplicateParams;
      Data = jobData;
    }

    /// <summary>
    /// Exposed as Data, although the constructor parameter is named jobData.
    /// </summary>
    public BfDuplicateEntitiesJobData Data { get; private set; }
    public BfcDuplicateParams DuplicateParams { get; private set; }
  }
}
