// Stand-in for the maker's framework: the rows of a links grid inside a record's detail view (the record's links, read with it).
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.Data;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource
{
    /// <summary>Fills a links grid below a detail view with one row per link of the record (its LinkItems): the other
    /// entity's meta name, code and title, or the web address, and whether the record made the link (Default) or was linked.</summary>
    [MvcController]
    public class MvcEntityLinkGridViewDataSourceController : MvcBaseDataSourceController
    {
        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfEntityLinkGridView>() && view.ParentView != null;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.MvcBaseView_DataUpdateDirect, (s, e) =>
            {
                var links = View.FindRootDetailView().With(i => (object)i.DataRow as IDBfEntityLinks).With(i => i.LinkItems) ?? new BfdEntityLinkItem[0];
                FillDataSourceFromSerializableData(links.Select(i => new Dictionary<string, object>
                {
                    { "EntitySmallImage", AllalioImageValue.EmptyImage }, { "HyperLink", i.HyperLink }, { "EntityMetaName", i.EntityMetaName }, { "LinkedEntityId", i.EntityId }, { "Code", i.Code },
                    { "EntityTitle", i.Title }, { "EntityLinkSourceKind", i.SourceKind.ToEnumValue() }
                }), true);
            });
        }
    }
}
