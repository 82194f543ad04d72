/*
 * Declares a service that receives notification data rows and can set, through a ref argument, the
 * sound file name to use for them.
 */
using System.Collections.Generic;
using Ninject.Extensions.MessageBroker;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Components.Data;
using Allalio.Bf.Dtl;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    public interface IBfcAlertSoundChoiceController
    {
        /// <summary>
        /// Because the argument is ref, an implementation can keep the caller's value or replace
        /// it.
        /// </summary>
        void GetAlertSoundFile(IEnumerable<AllalioDataRow> notificationRecords, ref string soundFileName);
    }
}
