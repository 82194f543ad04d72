/*
 * Supplies a lookup of archivable entity types for archivation rule views and is also attached to
 * three other detail views. An entity counts as archivable when its root item has a property with
 * the name of IDBfEntityArchSupport.Archive. The list is built on first use, sorted by display
 * name, and each item carries the meta name as its value together with the display name and small
 * image. ControlBindings binds the rule's EntityMetaName to this list on rule views. GetBindings
 * yields the same binding only when it is given the rule's entity info, which Initialize caches.
 */
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.ViewModels;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityViewsSupport;
using Allalio.Bf.Data.DataSource;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.DataObjectTracker;
using Allalio.Components.DrawingEx;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Configuration.Images;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityArch
{
	[MvcController]
	public class BfcArchivationRuleViewBindingsController : MvcBaseBindingsController, IBfcEntityFilterControlBindingsProvider
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Rule views match through IsViewOf; the subscription and permission views match
				// only as detail views.
				return 
					view.ViewInfo.IsViewOf<IDBfArchivationRule>() ||
					view.ViewInfo.IsViewDetail<IDBfSubscriptionEntityChangedDetailView>() ||
					view.ViewInfo.IsViewDetail<Bf.Configuration.Notifications.IDBfSubscriptionEntityTimeEventDetailView>() ||
					view.ViewInfo.IsViewDetail<Bf.Configuration.Permissions2.IDBfPermissionEntityDetailView>();
			}
		}

		ICfgEntityInfo ruleInfo;
		/// <summary>
		/// This name is static and computed once, then shared by every instance's EntityTypes
		/// filter.
		/// </summary>
		static readonly string pArchive = ReflectOn<IDBfEntityArchSupport>.GetPropertyName(i => i.Archive);

		public override void Initialize()
		{
			base.Initialize();
			ruleInfo = this.Configuration.GetEntityInfo<IDBfArchivationRule>();
		}

		public override IEnumerable<MvcViewControlBinding> ControlBindings
		{
			get
			{
				if (View.ViewInfo.IsViewOf<IDBfArchivationRule>())
				{
					yield return AddLookupDataSourceBinding<IDBfArchivationRule>(i => i.EntityMetaName, EntityTypes);
				}
			}
		}

		MvcBindingSource<AllalioImageComboBoxItem> entityTypes;
		public MvcBindingSource<AllalioImageComboBoxItem> EntityTypes {
			get {
				// The lazy build needs View to be set at first access; after that, the same
				// binding source is returned for both ControlBindings and GetBindings.
				return entityTypes ?? (entityTypes = new MvcBindingSource<AllalioImageComboBoxItem>().SetupDataSource(
				((IAllalioConfigurationNode)View.ViewInfo).Configuration.EntityInfos()
					.Where(i => i.RootEntityItemInfo().FindPropertyInfoByName(pArchive, false) != null)
					.OrderBy(i => i.RootEntityItemInfo().DisplayName)
					.Select(i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.MetaName, i.RootEntityItemInfo().DisplayName, i.SmallImageSafe())))
					);
			}
		}

		public IEnumerable<MvcViewControlBinding> GetBindings(ICfgEntityInfo entityInfo)
		{
			// Interfaces cannot overload ==, so this is a reference comparison: only the exact
			// instance cached in Initialize matches.
			if (entityInfo == ruleInfo)
			{
				yield return AddLookupDataSourceBinding<IDBfArchivationRule>(i => i.EntityMetaName, EntityTypes);
			}
		}
	}
}
