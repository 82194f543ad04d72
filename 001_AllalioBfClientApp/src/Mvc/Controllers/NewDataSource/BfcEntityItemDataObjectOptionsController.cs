/*
 * Gives views bound to an entity item the extra data-object options their rows need. Its Checker
 * admits only views with an entity item defined. The controller exposes that item's declarative
 * properties as additional runtime properties. It adds IBfBaseEntityItem as a data interface, and
 * IBfEntityCodeSupport as well for root items of entities with code support.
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

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController(MvcControllerFlags.AttachForced)]
    public class BfcEntityItemDataObjectOptionsController : MvcBaseController, IMvcDataObjectOptionsProvider
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsEntityItemDefined();
            }
        }

        public IEnumerable<AllalioPropertyInfo> AdditionalProperties
        {
            get
            {
                // Only declarative properties become property infos, each typed by its repository
                // item's value type. The query is lazy, so the view's entity item info is read
                // again on every enumeration.
                return
                    View.ViewInfo.EntityItemInfo().EntityItemProperties()
                        .Where(i => i.Declarative)
                        .Select(i => new AllalioPropertyInfo(i.Name, i.RepositoryItem().ValueType));
            }
        }

        public IEnumerable<Type> AdditionalViewInterfaces
        {
            // No extra view interfaces; yield break gives an empty sequence, not null.
            get { yield break; }
        }

        public IEnumerable<Type> AdditionalDataInterfaces
        {
            get
            {
                yield return typeof (IBfBaseEntityItem);

                // Code support is offered only to root entity items. A sub-item of an entity with
                // EntityCodeSupport gets just IBfBaseEntityItem.
                if (View.ViewInfo.EntityItemInfo().IsRoot() &&
                    View.ViewInfo.EntityItemInfo().EntityInfo().EntityCodeSupport)
                {
                    yield return typeof (IBfEntityCodeSupport);
                }
            }
        }
    }
}
