// Stand-in for the maker's framework: helpers for editors and their settings (repository items): buttons defined by
// controllers, looked up by tag, and the effective read-only state.
using System;
using System.Linq;
using Allalio.Bf.Configuration;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace Allalio.Bf.Client.Mvc
{
    public static class MvcEditorExtensions
    {
        /// <summary>
        /// Adds a button tagged tag to the editor settings (init sets it up); pressing it (also in an editor made from these
        /// settings: a copy of the button, found by its tag) runs click with the editor and the item. An existing button with the tag is returned as it is.
        /// </summary>
        public static EditorButton DefineEditorButton(this RepositoryItemButtonEdit repositoryItem, ICfgRepositoryItem itemInfo, string tag,
            ButtonPredefines kind, Action<EditorButton> init, Action<BaseEdit, ICfgRepositoryItem> click)
        {
            if (repositoryItem == null) return null;
            var existing = repositoryItem.Buttons.FirstOrDefault(b => Equals(b.Tag, tag));
            if (existing != null) return existing;
            var button = new EditorButton(kind) { Tag = tag };
            if (init != null) init(button);
            repositoryItem.Buttons.Add(button);
            if (click != null)
                repositoryItem.ButtonClick += (sender, e) => { if (Equals(e.Button.Tag, tag)) click(sender as BaseEdit, itemInfo); };
            return button;
        }

        /// <summary>The editor's button with the tag; null when it has none.</summary>
        public static EditorButton GetButton(this ButtonEdit editor, string tag)
        {
            return editor == null ? null : editor.Properties.Buttons.FirstOrDefault(b => Equals(b.Tag, tag));
        }

        /// <summary>True when the editor settings do not allow changing the value.</summary>
        public static bool IsReadOnlyEx(this RepositoryItem repositoryItem)
        {
            return repositoryItem != null && repositoryItem.ReadOnly;
        }
    }
}
