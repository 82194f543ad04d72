/*
 * Pairs a user-options comment object, holding up to 1024 characters under a blank caption, with a
 * view-service controller.
 */
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Components;
using Allalio.Components.BindingList;
using Allalio.Components.Data;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [BfUserOptions]
    public interface IBfcFavoritesCommentDataObject
    {
        [AllalioEditor(AllalioEditorKind.TextEditor)]
        [AllalioStringSize(1024)]
        [AllalioDisplayName(" ")]
        string FavoritesComment { get; set; }
    }

    [MvcViewService]
    public interface IBfcFavoritesCommentOptionsController
    {
        /// <summary>
        /// Each element of the binding list is a favorites row declared as IBfcFavoritesDataObject.
        /// </summary>
        AllalioDataObjectBindingList<IBfcFavoritesDataObject> Views { get; }
    }
}
