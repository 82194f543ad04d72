/*
 * User-options row type, built by BfcFavoritesOptionsInitializer, for one favorite view: a check,
 * the keyed view name picked from a combo (32 characters max), a large-icon flag and an Index.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    using Allalio.Bf.Configuration.OptionsViews;
    using Allalio.Components;
    using Allalio.Components.Data;
    using Allalio.Components.DataObject;

    [BfUserOptions]
    [BfOptionsSubviewInitializer(typeof(BfcFavoritesOptionsInitializer))]
    public interface IBfcFavoritesDataObject : IAllalioModifiedSupport
    {
        bool Check { get; set; }

        [AllalioKey]
        [AllalioEditor(AllalioEditorKind.Combo)]
        [AllalioStringSize(32)]
        AllalioLookupValue ViewName { get; set; }

        [AllalioDisplayName("Large Icon")]
        bool LargeIcon { get; set; }

        int Index { get; set; }
    }
}
