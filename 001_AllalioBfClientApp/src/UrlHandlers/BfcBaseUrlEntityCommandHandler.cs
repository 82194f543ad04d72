using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.App.Mvc;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.BrowseView;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.UrlHandlers
{
	public abstract class BfcBaseUrlEntityCommandHandler : MvcBaseUrlHandler
    {
        [Inject]
        public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }
        [Inject]
        public IBfcConnection Connection { get; set; }

        protected override bool DoAllowHandle()
        {
            return base.DoAllowHandle()
                   && ClientViewsConfiguration.With(i => i.IsInitialized)
                   && Connection.With(i => i.Connected);
        }

        protected static string GetCode(Match match)
        {
            return match.Groups["code"].Value;
        }

        /// <summary>
        /// Sends one `BfdCommandGetEntityInfoByCode` against the current database. The callback
        /// fills locals because C# lambdas cannot capture out parameters; the out values are copied
        /// from them only after the existence check.
        /// </summary>
        protected Guid GetEntityId(string entityCode, out string metaName, out Guid entityItemId, out Boolean archived)
        {
            Guid? entityId = null;
            Guid tmpEntityItemId = Guid.Empty;
            Boolean tmpArchived = false;
			metaName = null;
        	string tmpMetaName = "";
        	if (entityCode.IsNullOrEmpty())
                throw new MvcUrlHandleException("Entity code is empty.");

            Connection.WrapSendCommand(ClientViewsConfiguration.CurrentDatabaseId, ctx =>
            {
                ctx.AddCommand(new Allalio.Bf.Dtl.Commands.BfdCommandGetEntityInfoByCode(entityCode),
                    r =>
                    {
                        var info = (Allalio.Bf.Dtl.Commands.BfdEntityInfo)r;
                        entityId = info.EntityId;
                    	tmpMetaName = info.MetaName;
                        tmpEntityItemId = info.OriginalEntityItemId;
                        tmpArchived = info.Archive;
                    });
            });
            // `entityId` stays null if the callback never ran, and `Guid.Empty` is rejected too.
            // The message template receives the entity code.
            Assert(entityId != null && entityId != Guid.Empty,
                ClientViewsConfiguration.GetStringValueOrDefault("EntityWithCodeDoesntExist").FormatEx(entityCode));
        	metaName = tmpMetaName;
            entityItemId = tmpEntityItemId;
            archived = tmpArchived;

        	Assert(metaName.IsNotEmpty(), "");

            // Browse permission is checked against the meta name returned by the server, not
            // against the code that was passed in.
            Assert(
                ClientViewsConfiguration.IsAllowEntityOperation(Connection, BfdPermissionEntityOperationFlags.Browse,
                                                                tmpMetaName), "NotEnoughPermissions");

            // `.Value` relies on the first check having passed.
            return entityId.Value;
        }
    }

    [MvcUrlHandler(@"^pritenex://createentity/(?<name>[a-zA-Z0-9_]+)$")]
    public class BfcCreateEntityCommandUrlHandler : MvcBaseUrlHandler
    {
        [Inject]
        public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration { get; set; }
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        protected override bool DoAllowHandle()
        {
            // Unlike the entity-command base, a live connection is not required here.
            return base.DoAllowHandle() && ClientViewsConfiguration.With(i => i.IsInitialized);
        }

        protected override void DoHandle(Match match)
        {
            Assert(match != null && match.Groups.Count > 0 && match.Groups["name"] != null, "");

            var name = match.Groups["name"].Value;

            var detailViewInfo =
                ClientViewsConfiguration.FindEntityInfo(name).With(i => i.FindDetailViewInfo(false));
            Assert(detailViewInfo != null, "");

            // Opens the view ready for a new row, then requests a view update without waiting for
            // it.
            detailViewInfo.Show(detailViewState: MvcDetailViewState.InsertRow);
            ViewUpdatingStrategy.UpdateAsync();
        }
    }
}
