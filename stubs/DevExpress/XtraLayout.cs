// Stand-in for DevExpress XtraLayout: a LayoutControl holding a tree of layout items (groups, control items, empty
// space). Each control item gets a caption label beside its control. Items placed by a designer keep their places;
// items without sizes are stacked one under another with a shared caption column.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }

    /// <summary>Spacing around a layout item.</summary>
    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int left, int right, int top, int bottom) : this() { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int All { get { return Left == Right && Left == Top && Left == Bottom ? Left : -1; } set { Left = Right = Top = Bottom = value; } }
        public int Width { get { return Left + Right; } }
        public int Height { get { return Top + Bottom; } }
        public static readonly Padding Empty = new Padding(0);
    }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public class OptionsItemText
    {
        int distance = 5;
        internal event EventHandler Changed;
        public int TextToControlDistance { get { return distance; } set { distance = value; if (Changed != null) Changed(this, EventArgs.Empty); } }
    }

    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        readonly AppearanceObject appearanceItemCaption = new AppearanceObject();
        readonly AppearanceObject paintAppearanceItemCaption = new AppearanceObject();
        string text = string.Empty;
        bool textVisible = true;
        LayoutVisibility visibility = LayoutVisibility.Always;
        LayoutControl owner;

        protected BaseLayoutItem()
        {
            appearanceItemCaption.Changed += (s, e) => Changed();
            paintAppearanceItemCaption.Changed += (s, e) => Changed();
        }

        public string Name { get; set; }
        public string CustomizationFormText { get; set; }
        public string Text { get { return text; } set { text = value ?? string.Empty; Changed(); } }
        public bool TextVisible { get { return textVisible; } set { textVisible = value; Changed(); } }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size TextSize { get; set; }
        public int X { get { return Location.X; } }
        public int Y { get { return Location.Y; } }
        public int Width { get { return Size.Width; } }
        public int Height { get { return Size.Height; } }
        /// <summary>
        /// Spacing and Padding are only stored here and never read when items are arranged, unlike
        /// DevExpress, where they add room around and inside an item; MaxSize and MinSize width are
        /// likewise ignored, and MinSize height only raises a stacked control's height when
        /// SizeConstraintsType is Custom.
        /// </summary>
        public DevExpress.XtraLayout.Utils.Padding Spacing { get; set; }
        public DevExpress.XtraLayout.Utils.Padding Padding { get; set; }
        public LayoutVisibility Visibility { get { return visibility; } set { visibility = value; Changed(); } }
        public AppearanceObject AppearanceItemCaption { get { return appearanceItemCaption; } }
        public AppearanceObject PaintAppearanceItemCaption { get { return paintAppearanceItemCaption; } }
        public object Tag { get; set; }
        public bool Visible { get { return visibility == LayoutVisibility.Always || visibility == LayoutVisibility.OnlyInRuntime; } }

        public LayoutControlGroup Parent { get; internal set; }
        public LayoutControl Owner { get { return owner ?? (Parent != null ? Parent.Owner : null); } internal set { owner = value; } }

        protected void Changed() { var o = Owner; if (o != null) o.OnItemChanged(); }

        public void BeginInit() { }
        public void EndInit() { }
        public override string ToString() { return Name ?? Text; }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        int? textToControlDistance;

        public LayoutControlItem() { }
        public LayoutControlItem(LayoutControl layoutControl, Control control) { Owner = layoutControl; Control = control; }

        public Control Control { get { return control; } set { control = value; Changed(); } }
        public string ControlName { get { return control != null ? control.Name : null; } }
        public Size MaxSize { get; set; }
        public Size MinSize { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }

        /// <summary>The gap between caption and control: the item's own value, else its group's option, else 5.</summary>
        public int TextToControlDistance
        {
            get
            {
                if (textToControlDistance.HasValue) return textToControlDistance.Value;
                return Parent != null ? Parent.OptionsItemText.TextToControlDistance : 5;
            }
            set { textToControlDistance = value; Changed(); }
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem() { TextVisible = false; }
    }

    public class LayoutGroupItemCollection : System.Collections.ObjectModel.Collection<BaseLayoutItem>
    {
        readonly LayoutGroup group;
        internal LayoutGroupItemCollection(LayoutGroup group) { this.group = group; }

        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
        public BaseLayoutItem FindByName(string name) { return this.FirstOrDefault(i => i.Name == name); }

        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            base.InsertItem(index, item);
            item.Parent = group as LayoutControlGroup;
            group.NotifyChanged();
        }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); group.NotifyChanged(); }
        protected override void ClearItems() { foreach (var i in this) i.Parent = null; base.ClearItems(); group.NotifyChanged(); }
    }

    public abstract class LayoutGroup : BaseLayoutItem
    {
        readonly LayoutGroupItemCollection items;
        readonly OptionsItemText optionsItemText = new OptionsItemText();

        protected LayoutGroup()
        {
            items = new LayoutGroupItemCollection(this);
            optionsItemText.Changed += (s, e) => Changed();
        }

        public LayoutGroupItemCollection Items { get { return items; } }
        public OptionsItemText OptionsItemText { get { return optionsItemText; } }
        /// <summary>
        /// No frame or caption is drawn for a group here, whatever this holds; in DevExpress a
        /// group with visible borders is shown framed, with its Text as the caption.
        /// </summary>
        public bool GroupBordersVisible { get; set; }
        internal void NotifyChanged() { Changed(); }

        /// <summary>Adds a captioned item for the control at the end of the group.</summary>
        public LayoutControlItem AddItem(string text, Control control)
        {
            var item = new LayoutControlItem { Text = text ?? string.Empty, Control = control, Name = control != null ? control.Name : null };
            items.Add(item);
            return item;
        }
        public LayoutControlItem AddItem() { var item = new LayoutControlItem(); items.Add(item); return item; }
        public LayoutControlGroup AddGroup(string text) { var g = new LayoutControlGroup { Text = text ?? string.Empty }; items.Add(g); return g; }
    }

    public class LayoutControlGroup : LayoutGroup { }

    /// <summary>All items of a layout control, groups included.</summary>
    public class ReadOnlyItemCollection : IEnumerable<BaseLayoutItem>
    {
        readonly List<BaseLayoutItem> items;
        internal ReadOnlyItemCollection(List<BaseLayoutItem> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public BaseLayoutItem this[int index] { get { return items[index]; } }
        public BaseLayoutItem FindByName(string name) { return items.FirstOrDefault(i => i.Name == name); }
        public IEnumerator<BaseLayoutItem> GetEnumerator() { return items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class LayoutControl : Panel, ISupportInitialize, IStyleController
    {
        readonly Dictionary<LayoutControlItem, Label> labels = new Dictionary<LayoutControlItem, Label>();
        readonly OptionsItemText optionsItemText = new OptionsItemText();
        LayoutControlGroup root;
        bool arranging;
        int updates;

        // items past the bottom are reached by scrolling
        public LayoutControl() { Root = new LayoutControlGroup { Name = "Root", TextVisible = false }; AutoScroll = true; }

        public LayoutControlGroup Root
        {
            get { return root; }
            set
            {
                if (root != null) root.Owner = null;
                root = value;
                if (root != null) root.Owner = this;
                OnItemChanged();
            }
        }

        /// <summary>
        /// Items never read this object's TextToControlDistance: they take their own value, else
        /// their group's option, else 5. In DevExpress the control-level setting applies to its
        /// items. Changing it here still raises Changed.
        /// </summary>
        public OptionsItemText OptionsItemText { get { return optionsItemText; } }
        public ReadOnlyItemCollection Items { get { return new ReadOnlyItemCollection(AllItems().ToList()); } }

        IEnumerable<BaseLayoutItem> AllItems()
        {
            if (root == null) yield break;
            var stack = new Stack<BaseLayoutItem>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                yield return item;
                var g = item as LayoutGroup;
                if (g != null) for (int i = g.Items.Count - 1; i >= 0; i--) stack.Push(g.Items[i]);
            }
        }

        public LayoutControlItem GetItemByControl(Control control)
        {
            return AllItems().OfType<LayoutControlItem>().FirstOrDefault(i => i.Control == control);
        }

        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (--updates <= 0) { updates = 0; OnItemChanged(); } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        internal void OnItemChanged()
        {
            if (updates > 0 || IsDisposed) return;
            PerformLayout();
            Invalidate();
        }

        public override void Refresh()
        {
            ArrangeItems();
            base.Refresh();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            ArrangeItems();
        }

        /// <summary>Designer-placed items keep their control positions; otherwise items are stacked in order.</summary>
        void ArrangeItems()
        {
            if (arranging || updates > 0 || root == null) return;
            arranging = true;
            try
            {
                var controlItems = AllItems().OfType<LayoutControlItem>().Where(i => i.Control != null).ToList();
                foreach (var stale in labels.Keys.Where(k => !controlItems.Contains(k)).ToList())
                {
                    Controls.Remove(labels[stale]);
                    labels[stale].Dispose();
                    labels.Remove(stale);
                }
                bool designed = AllItems().Any(i => i != root && !i.Size.IsEmpty);
                if (!designed) StackItems(controlItems);
                foreach (var item in controlItems) PlaceLabel(item, designed);
            }
            finally { arranging = false; }
        }

        Font CaptionFont(LayoutControlItem item)
        {
            if (item.PaintAppearanceItemCaption.HasFont) return item.PaintAppearanceItemCaption.Font;
            if (item.AppearanceItemCaption.HasFont) return item.AppearanceItemCaption.Font;
            return Font;
        }

        int CaptionWidth(LayoutControlItem item)
        {
            if (!item.TextVisible || string.IsNullOrEmpty(item.Text)) return 0;
            return item.TextSize.Width > 0 ? item.TextSize.Width : TextRenderer.MeasureText(item.Text, CaptionFont(item)).Width;
        }

        void StackItems(List<LayoutControlItem> items)
        {
            int captionWidth = items.Select(CaptionWidth).DefaultIfEmpty(0).Max();
            int y = 8 + AutoScrollPosition.Y;
            // room for the vertical scroll bar the items will need (so that no horizontal one comes)
            int bar = items.Where(i => i.Visible).Sum(i => i.Control.Height + 6) + 8 > ClientSize.Height ? SystemInformation.VerticalScrollBarWidth : 0;
            foreach (var item in items)
            {
                var c = item.Control;
                if (!item.Visible) { c.Visible = false; continue; }
                int x = 8 + (captionWidth > 0 ? captionWidth + item.TextToControlDistance : 0);
                int height = item.SizeConstraintsType == SizeConstraintsType.Custom && item.MinSize.Height > 0 ? Math.Max(c.Height, item.MinSize.Height - 4) : c.Height;
                int width = c is Button ? c.Width : Math.Max(20, ClientSize.Width - bar - x - 8);
                c.SetBounds(x, y, width, height);
                y += height + 6;
            }
            AutoScrollMinSize = new Size(0, y - AutoScrollPosition.Y);
        }

        void PlaceLabel(LayoutControlItem item, bool designed)
        {
            Label label;
            bool show = item.TextVisible && item.Visible && !string.IsNullOrEmpty(item.Text) && item.Control.Visible;
            if (!labels.TryGetValue(item, out label))
            {
                if (!show) return;
                label = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft };
                labels[item] = label;
                Controls.Add(label);
            }
            label.Visible = show;
            if (!show) return;
            label.Text = item.Text;
            label.Font = CaptionFont(item);
            if (!item.AppearanceItemCaption.ForeColor.IsEmpty) label.ForeColor = item.AppearanceItemCaption.ForeColor;
            // The designed caption width is kept unless the text needs more room with the fonts at hand.
            int width = Math.Max(designed ? item.TextSize.Width : 0, TextRenderer.MeasureText(item.Text, label.Font).Width + 2);
            int height = Math.Max(label.Font.Height + 2, item.TextSize.Height);
            var c = item.Control;
            label.SetBounds(Math.Max(0, c.Left - item.TextToControlDistance - width), c.Top + (c.Height - height) / 2, width, height);
        }
    }
}
