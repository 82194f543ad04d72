namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
    using System;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Dtl.Data;
    using Allalio.Bf.Server.EntityManager.Configuration;
    using Allalio.Components.MessageBroker;

    public partial class BfcEntityListTemplateActionsController
    {
        private sealed partial class TemplateSourceQuery
        {
            /// <summary>
            /// Reads the ids of the original records of the owner's table made from the chosen
            /// template; the result goes to GetSourceIds.
            /// </summary>
            public void ExecuteSelect(IBfcPacketContext ctx)
            {
                var query = new BfdSelectQuery(owner.View.ViewInfo.TableMetaName(),
                    new object[] { (Func<IAllalioCriteriaProvider<IBfBaseEntityItem>, object>)GetIdProperty })
                {
                    Criteria = (Func<IAllalioCriteriaProvider<IBfBaseEntityItem>, object>)GetCriteria
                };
                ctx.SendSelectData(Guid.Empty, query, GetSourceIds);
            }
        }
    }
}
