// Stand-in for the maker's framework: actions controllers publish ([MvcAction] members) and the host shows as
// toolbar / menu items with their captions and shortcut keys.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Components.UsageMonitor;

namespace Allalio.Bf.Client.Mvc.Actions
{
    [Flags]
    public enum MvcActionFlags
    {
        None = 0, ButtonKind = 1, ForSingleDataObject = 1 << 1, NotIcon = 1 << 2, RootedByClass = 1 << 3, ContextMenu = 1 << 4,
        ToolbarIcon = 1 << 5, NotCaption = 1 << 6, ModeSpecific = 1 << 7, Indep = 1 << 8, IsRowActivityDependent = 1 << 9,
        CanPlaceOnStrip = 1 << 10, SearchEdit = 1 << 11, VisibleInMainViewStatusBar = 1 << 12, DashboardAction = 1 << 13,
        SingleRecordItem = 1 << 14, Fake = 1 << 15, Wizard = 1 << 16
    }

    /// <summary>Marks an action member of a controller with its category, caption and shortcut.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MvcActionAttribute : Attribute
    {
        public MvcActionAttribute(string caption) : this(null, caption) { }
        public MvcActionAttribute(string category, string caption) { Category = category; Caption = caption; }
        public MvcActionAttribute(string category, string caption, Keys shortCut) : this(category, caption) { ShortCut = shortCut; }
        public MvcActionAttribute(string category, string caption, params object[] parameters) : this(category, caption) { Parameters = parameters; }

        public string Category { get; private set; }
        public string Caption { get; private set; }
        public object[] Parameters { get; private set; }
        public Keys ShortCut { get; set; }
        public MvcActionFlags Flags { get; set; }

        /// <summary>Order of action categories on bars.</summary>
        public enum CategoryOrder { Default }
    }

    /// <summary>Base of the actions: caption, shortcut, Enabled / Visible made of named parts, Execute and Update.</summary>
    public abstract class MvcBaseAction
    {
        private string caption;

        protected MvcBaseAction()
        {
            Enabled = new MvcBoolList();
            Visible = new MvcBoolList();
            Enabled.Changed += (o, e) => RaiseChanged();
            Visible.Changed += (o, e) => RaiseChanged();
            ImageIndex = -1;
        }

        public string Id { get; set; }
        public string Category { get; set; }
        public string Caption { get { return caption; } set { if (caption != value) { caption = value; RaiseChanged(); } } }
        public bool BoldCaption { get; set; }
        public string Hint { get; set; }
        public Keys ShortCut { get; set; }
        public MvcActionFlags Flags { get; set; }
        public int ImageIndex { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
        public MvcBoolList Enabled { get; private set; }
        public MvcBoolList Visible { get; private set; }
        /// <summary>The controller that owns the action.</summary>
        public object Controller { get; set; }

        /// <summary>While set, executing any action does nothing.</summary>
        public static bool SuspendExecutingActions { get; set; }

        /// <summary>Raised when the host asks the action to refresh its state.</summary>
        public event EventHandler Update;
        /// <summary>Raised when caption / Enabled / Visible / items change.</summary>
        public event EventHandler Changed;

        public bool IsAvailable { get { return Enabled && Visible; } }

        /// <summary>Gives the action the images of the name (blank placeholders); returns the index of the first.</summary>
        public int AddImages(string imageName)
        {
            Image = MvcImages.Blank;
            ImageName = imageName;
            ImageIndex = 0;
            return ImageIndex;
        }
        public string ImageName { get; private set; }

        public void DoUpdate()
        {
            var h = Update;
            if (h != null) h(this, EventArgs.Empty);
        }

        protected void RaiseChanged()
        {
            var h = Changed;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    /// <summary>An action executed as one command (button / menu item).</summary>
    public class MvcSimpleAction : MvcBaseAction
    {
        public MvcSimpleAction() { Checked = new MvcBoolList(false); }

        public MvcBoolList Checked { get; private set; }
        public event EventHandler Execute;

        public void DoExecute() { DoExecute(default(AllalioActionExecuteSource)); }

        public void DoExecute(AllalioActionExecuteSource source)
        {
            if (SuspendExecutingActions) return;
            DoUpdate();
            if (!IsAvailable) return;
            var h = Execute;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    /// <summary>An action with a text box (search edits and the like).</summary>
    public class MvcTextButtonAction : MvcSimpleAction
    {
        public string NewText { get; set; }
        public string NextText { get; set; }
        public bool AlignRight { get; set; }
        public int InitialWidth { get; set; }
    }

    public class MvcChoiceActionItem
    {
        public MvcChoiceActionItem(object value, string caption, object[] data) { Value = value; Caption = caption; Data = data ?? new object[0]; }
        public object Value { get; private set; }
        public string Caption { get; set; }
        public object[] Data { get; private set; }
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public Image Image { get; set; }
        /// <summary>The name of the item's image (its Image is a blank placeholder).</summary>
        public string ImageName { get; set; }
        public bool BoldCaption { get; set; }

        /// <summary>The item's value as a T (default when it is not one).</summary>
        public T ValueAs<T>() { return Value is T ? (T)Value : default(T); }
    }

    public class MvcChoiceActionItemEventArgs : EventArgs
    {
        public MvcChoiceActionItemEventArgs(MvcChoiceActionItem item) { Item = item; }
        public MvcChoiceActionItem Item { get; private set; }
    }

    public class MvcChoiceActionHandledEventArgs : MvcChoiceActionItemEventArgs
    {
        public MvcChoiceActionHandledEventArgs(MvcChoiceActionItem item) : base(item) { }
        public bool Handled { get; set; }
    }

    /// <summary>An action with a list of items (drop-down button / sub menu); executing passes the chosen item.</summary>
    public class MvcChoiceAction : MvcBaseAction
    {
        private readonly List<MvcChoiceActionItem> items = new List<MvcChoiceActionItem>();
        private int updateCount;

        public IList<MvcChoiceActionItem> Items { get { return items; } }
        /// <summary>When set, pressing the action runs it (its items are offered beside it).</summary>
        public bool ButtonMode { get; set; }
        /// <summary>When set, the action shows its items as a drop-down; otherwise pressing it runs the first item.</summary>
        public bool ActAsDropDown { get; set; } = true;
        public event EventHandler<MvcChoiceActionItemEventArgs> Execute;

        public MvcChoiceActionItem AddItem(object value, string caption, params object[] data)
        {
            var item = new MvcChoiceActionItem(value, caption, data);
            items.Add(item);
            if (updateCount == 0) RaiseChanged();
            return item;
        }

        /// <summary>Adds an item with the named image (a blank placeholder picture).</summary>
        public MvcChoiceActionItem AddItemWithImage(object value, string caption, string imageName, params object[] data)
        {
            var item = AddItem(value, caption, data);
            item.ImageName = imageName;
            item.Image = Allalio.Bf.Client.Mvc.MvcImages.Blank;
            return item;
        }

        public void Clear()
        {
            items.Clear();
            if (updateCount == 0) RaiseChanged();
        }

        public void BeginUpdate() { updateCount++; }

        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0) RaiseChanged();
        }

        public void DoExecute(MvcChoiceActionItem item)
        {
            if (SuspendExecutingActions) return;
            DoUpdate();
            if (!IsAvailable) return;
            var h = Execute;
            if (h != null) h(this, new MvcChoiceActionItemEventArgs(item));
        }
    }

    public class MvcActionUpdateEventArgs : EventArgs
    {
        public MvcActionUpdateEventArgs(MvcBaseAction action) { Action = action; }
        public MvcBaseAction Action { get; private set; }
    }

    public class MvcGetViewActionCaptionEventArgs : EventArgs
    {
        public MvcGetViewActionCaptionEventArgs(IMvcBaseView view, string caption) { View = view; Caption = caption; }
        public IMvcBaseView View { get; private set; }
        public string Caption { get; set; }
        public bool BoldCaption { get; set; }
    }

    public interface IMvcUpdateActionsController
    {
        IEnumerable<MvcBaseAction> AllActions { get; }
    }
}

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>Placeholder pictures for images the stand-in does not have.</summary>
    public static class MvcImages
    {
        private static Bitmap blank;
        public static Bitmap Blank { get { return blank ?? (blank = new Bitmap(16, 16)); } }
    }
}

namespace Allalio.Bf.Client.Mvc.Actions.Pools
{
    public class MvcWindowClosingEventArgs : EventArgs
    {
        public MvcWindowClosingEventArgs() { AllowClose = true; }
        public bool AllowClose { get; set; }
    }
}
