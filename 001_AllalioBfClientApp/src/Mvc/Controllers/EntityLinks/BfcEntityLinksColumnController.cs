/*
 * Handles entity link columns in grid and tree views. The popup menu's filter-by-value request
 * gets an equality criterion for the link under the menu, and left clicks on a link cell act on
 * that link. Both handlers act only when the item is the property named in pLinks. A click opens a
 * hyperlink directly, opens a file unless Shift is held, and otherwise navigates to the entity
 * through a URL.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks
{
	using System.ComponentModel;
	using System.Linq.Expressions;
	using System.Windows.Forms;
	using DevExpress.Data.Filtering;
	using DevExpress.Utils;
	using Ninject.Core;
	using Allalio.Bf.Client.App.Mvc.Controllers.Files;
	using Allalio.Bf.Client.Connection;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
	using Allalio.Bf.Client.Mvc.Views;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.DataModel;
	using Allalio.Bf.Server.EntityManager.Configuration;
	using Allalio.Communication.CommandProcessor;
	using Allalio.Components;
	using Allalio.Components.Controls;
	using Allalio.Components.Data;
	using Allalio.Components.MessageBroker;

	[MvcController]
	class BfcEntityLinksColumnController : MvcBaseController
	{
		[Inject]
		public IBfcConnection Connection { get; set; }

		/// <summary>
		/// Lets the controller attach only to grid or tree views over IDBfEntityLinks.
		/// </summary>
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return (view.IsGridView() || view.IsTreeView()) && view.ViewInfo.IsViewOf<IDBfEntityLinks>();
			}
		}

		[Subscribe("GettingFilterByValueCriteria")]
		void DoGettingFilterByValueCriteria(object sender, MvcGettingFilterByValueCriteriaEventArgs ea)
		{
			if (ea.ItemName != pLinks)
				return;

			var popup = this.View.Template.Services.Service<IMvcPopupMenuService>();
			if (!popup.PopupMenuVisble)
				return;

			// The event is marked handled before any lookup, so an empty link, a hyperlink or an
			// unknown entity still ends with a NullOperator criterion and a null value.
			ea.Handled = true;
			ea.Criteria = new NullOperator(ea.FilterItemName); // фильтруем по известным значенмиям, а не по криитерию
			ea.Value = null;

			// The popup location is in screen coordinates and is converted to the view control's
			// coordinates for the hit test.
			var pnt = this.View.ViewControl.PointToClient(popup.PopupMenuLocation);
			var link = View.FindListItemViewInfo(pnt.X, pnt.Y).With(i => i.Data).As<BfdEntityLinkItem>();
			if (link.IsEmpty || link.IsHyperLink)
				return;

			var entity = Configuration.FindEntityInfoByMetaName(link.EntityMetaName);
			if (entity == null)
				return;

			ea.Value = link;
			// Compares against a lookup value built from the link's meta name, the root item
			// display name, the code and the title.
			ea.Criteria = new BinaryOperator(ea.FilterItemName, new AllalioEntityLookupValue(link.EntityMetaName, entity.RootEntityItemInfo().DisplayName,
				new AllalioLookupValue(link.Code, link.Title)), BinaryOperatorType.Equal);
		}

		[Subscribe(MvcEventKeys.ControlClick)]
		void DoView_MouseClick(object sender, MouseEventArgs ea)
		{
			if (ea.Button != MouseButtons.Left)
				return;

			if (pLinks != (this.View as IMvcTableView).With(i => i.FindHitItemName(ea.X, ea.Y)))
				return;

			var link = View.FindListItemViewInfo(ea.X, ea.Y).With(i => i.Data.As<BfdEntityLinkItem>());
			if (link.IsEmpty)
				return;

			if (link.IsHyperLink)
			{
				MvcHyperLinkColumnsController.StartProcess(link.HyperLink);
				return;
			}

			// документы открываем по умолчанию и закрываем
			if (Configuration.FindEntityItemInfo<IDBfFile>().With(j => j.EntityInfo().MetaName) == link.EntityMetaName)
			{
				// With Shift held, a file link is not opened and falls through to URL navigation.
				if (!Control.ModifierKeys.AnyOfFlags(Keys.Shift))
				{
					BfcFilesOpenSaveActionsController.OpenFile(link.EntityId, Configuration, Connection);
					return;
				}
			}

			// Exact equality means only Ctrl alone finds the entity; Ctrl+Shift views it instead.
			var ctrl = Control.ModifierKeys == Keys.Control;
			if (ctrl)
				AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(link.Code));
			else
				AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.ViewEntity(link.Code));
		}

		/// <summary>
		/// Computed once from the expression and compared with hit and filter item names.
		/// </summary>
		static readonly string pLinks = ReflectOn<IDBfEntityLinks>.GetPropertyName(i => i.LinkItems);
	}
}
