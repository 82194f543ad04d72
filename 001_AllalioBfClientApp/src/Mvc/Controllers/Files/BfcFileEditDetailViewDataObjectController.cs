using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.DataSources;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Context;

// ReSharper disable CheckNamespace
namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    /// <summary>
    /// Attached only to views identified as file-edit detail views by the Checker below.
    /// </summary>
    [MvcController]
    public class BfcFileEditDetailViewDataObjectController : MvcBaseController, IMvcDataObjectTypeProvider
    {

        #region Overrides of MvcBaseController

        /// <summary>
        /// To be overriden. Custom class that determines where the controller can be attached to. Used "externally" 
        /// to identify which controller to attach to a view, however, NO other method should use it. If you need to
        /// check for something, use class <see cref="MvcBaseController.Checker"/> to implement IsAttachableToView.
        /// </summary>
        private class Checker : IChecker
        {
            /// <inheritdoc/>
            public bool IsAttachableToView( IMvcBaseView view, IMvcTemplate template )
            {
                // Matches only detail views of IDBFileEditDetailView, so this controller never
                // applies to other file views.
                return view.ViewInfo.IsViewDetail<IDBFileEditDetailView>();
            }
        }

        #endregion

        #region Implementation of IMvcDataObjectTypeProvider

        /// <summary>
        /// Returns the type of objects returned by <see cref="IMvcDataObjectSource.GetDataObject(ICfgEntityInfo,IDataRow)"/>.
        /// </summary>
        /// <value>Base data object type.</value>
        public Type BaseDataObjectType
        {
            // The edit view is given the add view's data object type, so edit and add forms
            // produce the same kind of data object.
            get { return typeof(BfFileAddDetailViewDataObject); }
        }

        #endregion
    }
}
