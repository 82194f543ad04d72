/*
 * User-options row type, built by BfcSpellCheckerOptionsLanguagesInitializer, for one
 * spell-checker language: a Use flag, the keyed Lang (32 characters max) and a display name of up
 * to 1024 characters.
 */
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Components;
using Allalio.Components.Data;


namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [BfUserOptions]
    [BfOptionsSubviewInitializer(typeof(BfcSpellCheckerOptionsLanguagesInitializer))]
    public interface IBfcSpellCheckerLangDataObject
    {
        [AllalioDisplayName("Use")]
        bool Use { get; set; }

        [AllalioKey]
        [AllalioStringSize(32)]
        string Lang { get; set; }        
        
        [AllalioStringSize(1024)] 
        [AllalioDisplayName("Name")]
        string DisplayName { get; set; }        
    }
}
