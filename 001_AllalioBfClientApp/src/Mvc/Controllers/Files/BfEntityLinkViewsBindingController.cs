/*
 * Supplies the lookup list for the entity type field of entity link views. The list starts with
 * the configured hyperlink value and continues with the configuration's entities, sorted by
 * display name. In detail views, only entities that have a lookup view and do not disable links
 * are offered. The list is built once on first access and reused by the persistent, expanded
 * binding that ControlBindings returns. The nested checker limits the controller to entity link
 * views.
 */
using System.Linq;
using System.Collections.Generic;

using Allalio.Components.Controls;
using Allalio.Components.Controls.ImageComboLookupEditor;
using Allalio.Components.Data;
using Allalio.Components.XtraEditors;
using Allalio.Dtl;
using Allalio.Configuration;
using Allalio.Configuration.Customization;
using Allalio.Configuration.Images;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controls;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.ListView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Files;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files {
	[MvcController(MvcControllerFlags.ClientOnly)]
	public class BfEntityLinkViewsBindingController : MvcBaseBindingsController {
		/// <summary>
		/// Stays null until EntityLinkTypes is first read and is never reset, so the detail-view
		/// filter uses the view as it was at that moment.
		/// </summary>
		private MvcBindingSource<AllalioImageComboBoxItem> entityLinkTypes;
      public MvcBindingSource<AllalioImageComboBoxItem> EntityLinkTypes
      {
         get
         {
            if (entityLinkTypes == null)
            {
               entityLinkTypes = new MvcBindingSource<AllalioImageComboBoxItem>();
               // This value serves as both value and text (via ToString) of the leading entry,
               // which has no image.
               var none = View.ViewInfo.Configuration.EntityHyperLinkValue();
               // Union also drops any item of the combined sequence that equals an earlier one by
               // the item type's equality.
               entityLinkTypes.SetupDataSource(
                  new AllalioImageComboBoxItem[]{
                     new AllalioImageComboBoxItem( none, none.ToString(), null)
                  }.Union(
                     View.ViewInfo.Configuration.EntityInfos()
                        .Where( i => ! View.IsDetailView() || ( i.RootEntityItemInfo().FindLookupView() != null && ! i.DisableLinks ) )
                           .OrderBy( i => i.RootEntityItemInfo().DisplayName)
                              .Select( i => AllalioImageComboBoxItem.CreateWithValueAsLookup(i.Name, i.RootEntityItemInfo().DisplayName, i.SmallImageSafe()))));
            }
 
            return entityLinkTypes;
         }
      }

      public override IEnumerable<MvcViewControlBinding> ControlBindings
      {
         get
         {
            // Persistent and Expanded are combined so that both apply to the single EntityType
            // binding.
            yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfBaseEntityLinkView>( i => i.EntityType, EntityLinkTypes, MvcViewControlBindingKind.Persistent | MvcViewControlBindingKind.Expanded);
         }
      }

		class Checker : IChecker {
			public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template) {
				// Only views of entity link types get this controller.
				return view.ViewInfo.IsViewOf<IDBfBaseEntityLinkView>();
			}
		}
	}
}
