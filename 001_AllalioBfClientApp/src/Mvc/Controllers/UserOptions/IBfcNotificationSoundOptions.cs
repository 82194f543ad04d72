/*
 * Notification-sound user options: an on/off flag and a sound file path of up to 4096 characters,
 * edited with a file-path editor and tagged with BfdBindingEnabled naming that flag.
 */
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
    [BfUserOptions]
    [AllalioDisplayName("Notification Sound Options")]
    public interface IBfcNotificationSoundOptions
    {
        [AllalioDisplayName("Notification Sound")]
        bool IsNotificationSoundEnabled { get; set; }

        [AllalioDisplayName("Sound File Path")]        
        [BfdBindingEnabled("IsNotificationSoundEnabled")]
        [AllalioEditor(AllalioEditorKind.FilePath)]
        [AllalioStringSize(4096)]
        string NotificationSoundFilePath { get; set; }
    }
}
