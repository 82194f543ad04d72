/*
 * Replaces the standard delete confirmation in area tree views when any selected area still has
 * sub-areas. It marks the event handled and sets a localized text. For one selected area the text
 * names it, cut to 100 characters; for several it gives their count.
 */
using System.Linq;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Area
{
	[MvcController]
	public class BfcAreaTreeViewCustomDeleteMessageController
		: MvcBaseController
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewOfEntityItem<IDBfArea>() &&
						view.IsTreeView();
			}
		}

		[Subscribe(MvcEventKeys.OpenCustomDeleteMessage)]
		void DoCustomDeleteMessage(object sender, MvcCustomDeleteMessageEventArgs ea)
		{
			// With nothing selected the event stays unhandled and the default message is kept.
			if (!ea.SelectedObjects.AnySafe())
				return;
			ea.Handled=ea.SelectedObjects.Cast<IDBfArea>().Any(i => i.SubAreaCount > 0);
			if (!ea.Handled)
				return;
			if (ea.SelectedObjects.Length == 1)
				ea.Text = GetString("DoYouWantToDeleteSelectedArea").FormatEx(((IDBfArea)ea.SelectedObjects[0]).Name.Cut(100));
			else
				ea.Text = GetString("DoYouWantToDeleteSelectedAreas").FormatEx(ea.SelectedObjects.Length);
		}
	}
}
