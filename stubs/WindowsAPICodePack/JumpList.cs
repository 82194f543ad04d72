// Stand-in for the Windows API Code Pack taskbar jump list: there is no Windows taskbar on this platform, so
// TaskbarManager.IsPlatformSupported is false; a jump list still keeps its categories and links in memory.
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public static class TaskbarManager
    {
        public static bool IsPlatformSupported { get { return false; } }
    }

    public interface IJumpListItem
    {
        string Path { get; set; }
    }

    public class JumpListLink : IJumpListItem
    {
        public JumpListLink(string pathValue, string titleValue)
        {
            if (string.IsNullOrEmpty(pathValue)) throw new ArgumentNullException("pathValue");
            if (string.IsNullOrEmpty(titleValue)) throw new ArgumentNullException("titleValue");
            Path = pathValue;
            Title = titleValue;
        }

        public string Path { get; set; }
        public string Title { get; set; }
        public string Arguments { get; set; }
        public IconReference IconReference { get; set; }
    }

    public class JumpListCustomCategory
    {
        private readonly List<IJumpListItem> items = new List<IJumpListItem>();

        public JumpListCustomCategory(string categoryName) { Name = categoryName; }

        public string Name { get; set; }
        public IList<IJumpListItem> Items { get { return items; } }

        public void AddJumpListItems(params IJumpListItem[] items)
        {
            if (items == null) return;
            foreach (var item in items) if (item != null) this.items.Add(item);
        }
    }

    public class JumpList
    {
        private readonly List<JumpListCustomCategory> customCategories = new List<JumpListCustomCategory>();

        private JumpList() { }

        public static JumpList CreateJumpList() { return new JumpList(); }

        public IList<JumpListCustomCategory> CustomCategories { get { return customCategories; } }

        /// <summary>Removes the user tasks; nothing can add user tasks to this stand-in, so there are none to remove.</summary>
        public void ClearAllUserTasks() { }

        public void AddCustomCategories(params JumpListCustomCategory[] categories)
        {
            if (categories == null) return;
            foreach (var category in categories) if (category != null) customCategories.Add(category);
        }

        /// <summary>Would publish the list to the taskbar; there is no taskbar here, the list stays in memory.</summary>
        public void Refresh() { }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    public struct IconReference
    {
        public IconReference(string moduleName, int resourceId) : this()
        {
            if (string.IsNullOrEmpty(moduleName)) throw new ArgumentNullException("moduleName");
            ModuleName = moduleName;
            ResourceId = resourceId;
        }

        public string ModuleName { get; set; }
        public int ResourceId { get; set; }
        public string ReferencePath { get { return ModuleName + "," + ResourceId; } }
    }
}
