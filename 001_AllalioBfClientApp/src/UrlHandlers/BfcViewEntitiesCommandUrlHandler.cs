using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Web;

using DevExpress.Data.Filtering;
using Ninject.Core;

using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Components.Definition;

using Allalio.Configuration;
using Allalio.Configuration.ValueConverter;
using Allalio.Configuration.ValueConverter.Contracts;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.UrlHandlers
{
	[MvcUrlHandler (@"^centriqs://viewentities/(?<name>[a-zA-Z0-9_]+)/(?<filter>.+)$")]
	public class BfcViewEntitiesCommandUrlHandler : MvcBaseUrlHandler
	{
		[Inject]
		public IBfcDatabaseClientViewsConfiguration ClientViewsConfiguration
		{
			get;
			set;
		}

		[Inject]
		public IMvcViewUpdatingStrategy ViewUpdatingStrategy
		{
			get;
			set;
		}

		[Inject]
		public IMvcViewCreatingStrategy ViewCreatingStrategy
		{
			get;
			set;
		}

		/// <summary>
		/// The base check runs first, so the views configuration is consulted only when the base
		/// class already allows handling.
		/// </summary>
		protected override bool DoAllowHandle ()
		{
			if (base.DoAllowHandle ()) {
				return ClientViewsConfiguration.With (i => i.IsInitialized);
			}
			return false;
		}

		protected override void DoHandle (Match match)
		{
			Assert (match != null && match.Groups.Count > 0 && match.Groups["name"] != null, "can't get name from an url");
			
			var name = match.Groups["name"].Value;
			// An entity match wins over a view with the same name, because FindView is tried only
			// when neither entity lookup succeeds.
			var entityInfo = ClientViewsConfiguration.FindEntityInfoByMetaName (name, false);
			if (entityInfo == null) {
				entityInfo = ClientViewsConfiguration.FindEntityInfo (name);
			}
			
			ICfgView viewInfo = null;
			if (entityInfo == null) {
				viewInfo = ClientViewsConfiguration.FindView (name);
			} else {
				viewInfo = BfcFindEntityCommandUrlHandler.FindGeneralListView (ClientViewsConfiguration, entityInfo.MetaName);
			}
			
			Assert (viewInfo != null, "can't get view info");
			
			Assert (match.Groups["filter"] != null, "can't get filter from an url");
			
			// The raw segment is still percent-encoded, so it must be URL-decoded before the
			// criteria decoder parses it.
			var filter = AllalioCriteriaCoder.DecodeCriteria (HttpUtility.UrlDecode (match.Groups["filter"].Value), false);

			// Both callbacks set the same user filter; only the first also runs
			// ViewUpdatingStrategy.Update on the view.
			MvcCheckTopViewIsMainView.BeginInvoke (() =>
				BfcFindEntityCommandUrlHandler.ProcessView (
					viewInfo,
					true,
					v => {
						((IMvcTableView)v).SetViewUserFilterWithHystoryUpdate (filter, false);
						ViewUpdatingStrategy.Update(v);
					},
					v => 
					{
						((IMvcTableView)v).SetViewUserFilterWithHystoryUpdate (filter, false);
					}
				));
		}
	}
}
