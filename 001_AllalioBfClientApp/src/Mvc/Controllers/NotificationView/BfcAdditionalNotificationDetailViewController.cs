/*
 * Adds the additional detail-view actions of MvcBaseAdditionalDetailViewActionsController,
 * imported through the Controller alias, to detail views of notification records. The class only
 * narrows where the base controller attaches.
 */
using DevExpress.XtraGrid.Views.Grid;
using Allalio.Bf.Client.Mvc.Controllers.DataOperations;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Views;
using System.Windows;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Views.DevX;
using Allalio.Bf.Client.Mvc;
using DevExpress.XtraEditors;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration;
using DevExpress.Utils;
using DevExpress.XtraWizard;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Client.Mvc.Controllers.DataOperations.Saving;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Controller=Allalio.Bf.Client.Mvc.Controllers.DetailView.MvcBaseAdditionalDetailViewActionsController;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NotificationView
{
	[MvcController]
	public class BfcAdditionalNotificationDetailViewController : Controller
	{
		/// <summary>
		/// The new modifier hides a nested Checker inherited from the base controller, giving this
		/// type its own rule.
		/// </summary>
		private new class Checker : IChecker
		{
			public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
			{
				// Keeps the base test through IsBaseAttachableToView and adds that the view is a
				// detail of IDBfNotificationRecord. Both must hold.
				return Controller.IsBaseAttachableToView(view) &&
					view.ViewInfo.IsViewDetail<IDBfNotificationRecord>();
			}
		}
	}
}
