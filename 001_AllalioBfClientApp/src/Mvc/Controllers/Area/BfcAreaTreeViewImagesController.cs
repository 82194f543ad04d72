/*
 * Gives nodes in area tree views folder icons that show whether the node is expanded and whether
 * the area is in the current filter. The four images are loaded into a static collection shared by
 * all instances. Each instance then attaches that collection to its tree list and picks an image
 * for every node in GetSelectImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Utils;
using DevExpress.XtraTreeList;

using Ninject.Core;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.Navigator;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.ResourceTools;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Area
{
	[MvcController]
	public class BfcAreaTreeViewImagesController
		: MvcBaseController
	{
		class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.IsTreeView() &&
					view.ViewInfo.IsViewOfEntityItem<IDBfArea>();
			}
		}

		/// <summary>
		/// Shared by all controller instances; each idx field holds the position of one image in
		/// it, or -1 if that image resource was not found.
		/// </summary>
		static ImageCollection areaImages;
		static int idxFolder;
		static int idxFolderOpened;
		static int idxFolderFiltered;
		static int idxFolderOpenedFiltered;

		public override void Initialize()
		{
			base.Initialize();
			if (areaImages == null)
				lock (this)
					if (areaImages == null)
					{
						areaImages = new ImageCollection();
						idxFolder = AddImage("area_folder_16");
						idxFolderOpened = AddImage("area_folder_open_16");
						idxFolderFiltered = AddImage("area_folder_filter_16");
						idxFolderOpenedFiltered = AddImage("area_folder_filter_open_16");
					}
			TreeView.TreeListControl.SelectImageList = areaImages;
			TreeView.TreeListControl.GetSelectImage += TreeListControl_GetSelectImage;
		}

		/// <summary>
		/// Returns the index the image got in areaImages, or -1 when no png resource of that name
		/// is found.
		/// </summary>
		static int AddImage(string name)
		{
			var res = -1;
			var img = AllalioResourceTools.FindImageStrong<BfcAreaTreeViewImagesController>(name, ".png");
			if (img != null)
				res = areaImages.Images.Add(img);
			return res;
		}

		static Allalio.Components.Data.AllalioLookupValue[] emptyIds = new Allalio.Components.Data.AllalioLookupValue[0];

		[Optional]
		[Inject]
		public IMvcFilterItemWrapper FilterItemWrapper
		{
			get;
			set;
		}

		static readonly object[] emptyArray = new object[0];

		IEnumerable<object> FilteredIds
		{
			get
			{
				// Without the optional filter wrapper no area counts as filtered.
				if(FilterItemWrapper==null)
					return emptyArray;
				// The filter data is cast to an array of lookup values; a null result is treated
				// as empty, and the ids are boxed so they can be compared with the area Id.
				return ((AllalioLookupValue[])FilterItemWrapper.GetFilterData() ?? emptyIds).Select(i => (object)i.Id);
			}
		}

		IMvcTreeView TreeView
		{
			get
			{
				return (IMvcTreeView)View;
			}
		}

		void TreeListControl_GetSelectImage(object sender, GetSelectImageEventArgs e)
		{
			var obj = (IDBfArea)TreeView.GetDataObject(e.Node);
			var flt = FilteredIds.Contains(obj.Id);
			var exp = e.Node.Expanded;
			// Chooses among four images: filtered and expanded, filtered, expanded, or plain
			// folder. For example, a collapsed node whose id is in the filter gets
			// idxFolderFiltered.
			if (flt)
			{
				if (exp)
				{
					e.NodeImageIndex = idxFolderOpenedFiltered;
					return;
				}
			}
			if (flt && !exp)
				e.NodeImageIndex = idxFolderFiltered;
			else if (!flt && exp)
				e.NodeImageIndex = idxFolderOpened;
			else
				e.NodeImageIndex = idxFolder;
		}
	}
}
