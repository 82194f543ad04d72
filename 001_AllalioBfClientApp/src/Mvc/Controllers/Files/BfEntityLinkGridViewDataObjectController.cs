/*
 * Makes entity-link grid views use BfEntityLinkGridViewDataObject as their row type, so those rows
 * get its derived title, image and source kind logic. Its Checker attaches it to every such view,
 * including views in layout edit mode.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.FilterView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Module.Xml;
using Allalio.Bf.Configuration.Views.FilterView;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    [MvcController]
    public class BfEntityLinkGridViewDataObjectController : MvcBaseController, IMvcDataObjectTypeProvider
    {
        public Type BaseDataObjectType
        {
            get { return typeof (BfEntityLinkGridViewDataObject); }
        }

        private class Checker : Allalio.Bf.Client.Mvc.IChecker
        {
            public bool IsAttachableToView(Allalio.Bf.Client.Mvc.IMvcBaseView view, Allalio.Bf.Client.Mvc.IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfEntityLinkGridView>();
            }
        }
    }
}
