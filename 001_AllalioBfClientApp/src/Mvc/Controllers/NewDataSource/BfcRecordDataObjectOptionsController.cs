/*
 * Record-view counterpart of the entity item options controller. For views where IsRecordView
 * holds, it turns the record's declarative fields into additional runtime properties. It adds
 * IAllalioBaseRecord as the only extra data interface.
 */
using Allalio.Bf.Client.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.StorageProvider;
using Allalio.Components.DataObject;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController(MvcControllerFlags.AttachForced)]
    public class BfcRecordDataObjectOptionsController : MvcBaseController, IMvcDataObjectOptionsProvider
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsRecordView();
            }
        }

        public IEnumerable<AllalioPropertyInfo> AdditionalProperties
        {
            get
            {
                // Fields are filtered as for entity items: declarative only, typed by the
                // repository item value type, and re-evaluated lazily on each enumeration.
                return
                    View.ViewInfo.GetRecordInfo().Fields()
                        .Where(i => i.Declarative)
                        .Select(i => new AllalioPropertyInfo(i.Name, i.RepositoryItem().ValueType));
            }
        }

        public IEnumerable<Type> AdditionalViewInterfaces
        {
            get { yield break; }
        }

        public IEnumerable<Type> AdditionalDataInterfaces
        {
            // There is no conditional interface here. Every record view gets just
            // IAllalioBaseRecord, whose Id property is also the key name that MergeFromDataTable
            // passes on.
            get { yield return typeof(IAllalioBaseRecord); }
        }
    }
}
