/*
 * User-options row type, built by BfcDetailViewEnabledOptionsInitializer, pairing an Enabled check
 * that has a blank caption with a view name chosen from a combo.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    using Allalio.Bf.Configuration.OptionsViews;
    using Allalio.Components;
    using Allalio.Components.Data;
    using Allalio.Components.DataObject;

    [BfUserOptions]
    [BfOptionsSubviewInitializer(typeof(BfcDetailViewEnabledOptionsInitializer))]
    public interface IBfcDetailViewEnabledDataObject : IAllalioModifiedSupport
    {
        [AllalioDisplayName(" ")]
        bool Enabled { get; set; }

        /// <summary>
        /// ViewName is the row's key and is limited to 32 characters.
        /// </summary>
        [AllalioEditor(AllalioEditorKind.Combo)]
        [AllalioKey]
        [AllalioStringSize(32)]
        AllalioLookupValue ViewName { get; set; }
    }
}
