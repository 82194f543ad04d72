// Stand-in for DevExpress XtraBars: bar items on ToolStrip / menu items (BarManager, Bar, BarButtonItem, PopupMenu),
// a RibbonControl on a MenuStrip, ribbon item styles, the skin caption helper, alert windows (AlertControl) and
// docking panels.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>A command shown as a tool strip button or menu item wherever it is linked.</summary>
    public class BarItem : Component
    {
        string caption = string.Empty, hint;
        bool enabled = true;
        BarItemVisibility visibility = BarItemVisibility.Always;
        Image glyph;
        readonly List<ToolStripItem> links = new List<ToolStripItem>();

        public string Caption { get { return caption; } set { caption = value ?? string.Empty; Update(); } }
        public string Hint { get { return hint; } set { hint = value; Update(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Update(); } }
        public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Update(); } }
        public Image Glyph { get { return glyph; } set { glyph = value; Update(); } }
        public Keys ItemShortcut { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public BarManager Manager { get; set; }

        public event ItemClickEventHandler ItemClick;
        public void PerformClick() { if (enabled && ItemClick != null) ItemClick(this, new ItemClickEventArgs(this)); }

        internal ToolStripItem CreateLink(bool menu)
        {
            ToolStripItem link = menu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            link.Click += (s, e) => PerformClick();
            links.Add(link);
            UpdateLink(link);
            return link;
        }

        void Update() { foreach (var l in links) UpdateLink(l); }

        void UpdateLink(ToolStripItem link)
        {
            link.Text = caption;
            link.ToolTipText = hint;
            link.Image = glyph;
            link.Enabled = enabled;
            link.Visible = visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime;
            var mi = link as ToolStripMenuItem;
            if (mi != null && ItemShortcut != Keys.None) mi.ShortcutKeys = ItemShortcut;
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) { Manager = manager; Caption = caption; if (manager != null) manager.Items.Add(this); }
    }

    public class BarItemLinkCollection : List<BarItem> { }

    /// <summary>A tool bar of the BarManager's form, shown as a ToolStrip.</summary>
    public class Bar
    {
        readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();
        internal readonly ToolStrip Strip = new ToolStrip();

        public Bar() { DockStyle = BarDockStyle.Top; }
        public Bar(BarManager manager, string name) : this() { BarName = name; Text = name; if (manager != null) manager.Bars.Add(this); }

        public BarManager Manager { get; internal set; }
        public string BarName { get; set; }
        public string Text { get { return Strip.Text; } set { Strip.Text = value; } }
        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public BarDockStyle DockStyle
        {
            get { return dockStyle; }
            set
            {
                dockStyle = value;
                // Standalone maps to an undocked tool strip here. In DevExpress, a standalone bar
                // is placed inside a StandaloneBarDockControl.
                Strip.Dock = value == BarDockStyle.Left ? System.Windows.Forms.DockStyle.Left : value == BarDockStyle.Right ? System.Windows.Forms.DockStyle.Right
                    : value == BarDockStyle.Bottom ? System.Windows.Forms.DockStyle.Bottom : value == BarDockStyle.Top ? System.Windows.Forms.DockStyle.Top : System.Windows.Forms.DockStyle.None;
            }
        }
        BarDockStyle dockStyle;
        public bool Visible { get { return Strip.Visible; } set { Strip.Visible = value; } }

        public void AddItem(BarItem item)
        {
            itemLinks.Add(item);
            Strip.Items.Add(item.CreateLink(false));
        }
        public void AddItems(BarItem[] items) { foreach (var i in items) AddItem(i); }
    }

    public class BarCollection : List<Bar>
    {
        readonly BarManager manager;
        internal BarCollection(BarManager manager) { this.manager = manager; }
        public new void Add(Bar bar) { base.Add(bar); bar.Manager = manager; manager.AttachBar(bar); }
        public Bar this[string name] { get { return this.FirstOrDefault(b => b.BarName == name); } }
    }

    /// <summary>Holds bars and items for a form; bars appear on the form as tool strips.</summary>
    public class BarManager : Component
    {
        readonly BarCollection bars;
        readonly List<BarItem> items = new List<BarItem>();
        Control form;

        public BarManager() { bars = new BarCollection(this); }
        public BarManager(IContainer container) : this() { if (container != null) container.Add(this); }

        public BarCollection Bars { get { return bars; } }
        public List<BarItem> Items { get { return items; } }
        /// <summary>
        /// Setting MainMenu or StatusBar only stores the bar in this stub. In DevExpress, it makes
        /// that bar the form's main menu or status bar, which changes how the bar looks and
        /// behaves.
        /// </summary>
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }

        public Control Form
        {
            get { return form; }
            set { form = value; foreach (var b in bars) AttachBar(b); }
        }

        internal void AttachBar(Bar bar) { if (form != null && bar.Strip.Parent != form) form.Controls.Add(bar.Strip); }
        /// <summary>
        /// Both methods do nothing in this stub, so every item change updates its links at once. In
        /// DevExpress, they batch changes so the bars refresh a single time at EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    /// <summary>A context menu of bar items.</summary>
    public class PopupMenu : Component
    {
        readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();
        public PopupMenu() { }
        public PopupMenu(BarManager manager) { Manager = manager; }
        public BarManager Manager { get; set; }
        public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
        public void AddItem(BarItem item) { itemLinks.Add(item); }
        public event EventHandler CloseUp;

        public void ShowPopup(Point screenPoint)
        {
            var menu = new ContextMenuStrip();
            foreach (var item in itemLinks) menu.Items.Add(item.CreateLink(true));
            menu.Closed += (s, e) => { if (CloseUp != null) CloseUp(this, EventArgs.Empty); };
            menu.Show(screenPoint);
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    [Flags]
    public enum RibbonItemStyles { Default = 0, Large = 1, SmallWithText = 2, SmallWithoutText = 4, All = 7 }

    public class RibbonPageGroup
    {
        public RibbonPageGroup() { ItemLinks = new BarItemLinkCollection(); }
        public RibbonPageGroup(string text) : this() { Text = text; }
        public string Text { get; set; }
        public string Name { get; set; }
        public BarItemLinkCollection ItemLinks { get; private set; }
    }

    public class RibbonPage
    {
        public RibbonPage() { Groups = new List<RibbonPageGroup>(); }
        public RibbonPage(string text) : this() { Text = text; }
        public string Text { get; set; }
        public string Name { get; set; }
        public List<RibbonPageGroup> Groups { get; private set; }
    }

    /// <summary>A ribbon shown as a menu strip: each page is a top menu, groups are separated runs of items.</summary>
    public class RibbonControl : MenuStrip
    {
        readonly List<RibbonPage> pages = new List<RibbonPage>();
        public List<RibbonPage> Pages { get { return pages; } }
        public BarManager Manager { get; set; }

        /// <summary>Rebuilds the menus from the pages, groups and item links.</summary>
        public void RefreshRibbon()
        {
            Items.Clear();
            foreach (var page in pages)
            {
                var top = new ToolStripMenuItem(page.Text);
                bool first = true;
                foreach (var group in page.Groups)
                {
                    if (!first) top.DropDownItems.Add(new ToolStripSeparator());
                    first = false;
                    foreach (var item in group.ItemLinks) top.DropDownItems.Add(item.CreateLink(true));
                }
                Items.Add(top);
            }
        }
    }
}

namespace DevExpress.XtraBars.Helpers
{
    using DevExpress.Skins;

    public static class SkinHelper
    {
        /// <summary>The caption shown for a skin: its registered name, or the given name when unknown.</summary>
        public static string GetSkinCaptionBySkinName(string skinName)
        {
            if (string.IsNullOrEmpty(skinName)) return string.Empty;
            return SkinManager.Default.SkinNames.FirstOrDefault(n => string.Equals(n, skinName, StringComparison.OrdinalIgnoreCase)) ?? skinName;
        }
    }
}

namespace DevExpress.XtraBars.Alerter
{
    public class AlertInfo
    {
        public AlertInfo(string caption, string text) : this(caption, text, null) { }
        public AlertInfo(string caption, string text, Image image) { Caption = caption; Text = text; Image = image; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public Image Image { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>A small window near the bottom right of the screen showing one alert; it closes itself after a delay.</summary>
    public class AlertForm : Form
    {
        readonly Timer timer = new Timer();

        public AlertForm(AlertControl control, AlertInfo info)
        {
            AlertControl = control;
            AlertInfo = info;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(280, 110);
            Text = info.Caption;
            var label = new Label { Dock = DockStyle.Fill, Text = info.Text, Padding = new Padding(6) };
            label.Click += (s, e) => control.RaiseAlertClick(this);
            ContextMenuStrip = label.ContextMenuStrip = control.PopupMenu;
            Controls.Add(label);
            if (info.Image != null) Controls.Add(new PictureBox { Image = info.Image, Dock = DockStyle.Left, Width = info.Image.Width + 8, SizeMode = PictureBoxSizeMode.CenterImage });
            timer.Interval = Math.Max(1, control.AutoFormDelay);
            // the alert stays while the mouse is on it or its menu is open
            timer.Tick += (s, e) => { if (!Pinned && !Bounds.Contains(Cursor.Position) && !MenuOpen) Close(); };
        }

        public AlertControl AlertControl { get; private set; }
        public AlertInfo AlertInfo { get; private set; }
        public bool Pinned { get; set; }
        bool MenuOpen { get { return ContextMenuStrip != null && ContextMenuStrip.Visible && (ContextMenuStrip.SourceControl == null || ContextMenuStrip.SourceControl == this || ContextMenuStrip.SourceControl.FindForm() == this); } }

        protected override void OnShown(EventArgs e) { base.OnShown(e); if (AlertControl.AutoFormDelay > 0) timer.Start(); }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            AlertControl.AlertFormList.Remove(this);
            base.OnFormClosed(e);
        }
        protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
    }

    public class AlertClickEventArgs : EventArgs
    {
        public AlertClickEventArgs(AlertForm form) { AlertForm = form; Info = form.AlertInfo; }
        public AlertForm AlertForm { get; private set; }
        public AlertInfo Info { get; private set; }
    }
    public delegate void AlertClickEventHandler(object sender, AlertClickEventArgs e);

    /// <summary>Shows alert windows; AlertFormList holds the ones currently open.</summary>
    public class AlertControl : Component
    {
        readonly List<AlertForm> forms = new List<AlertForm>();
        public AlertControl() { AutoFormDelay = 7000; }
        public AlertControl(IContainer container) : this() { if (container != null) container.Add(this); }

        public List<AlertForm> AlertFormList { get { return forms; } }
        public int AutoFormDelay { get; set; }
        /// <summary>The context menu of the alert windows.</summary>
        public ContextMenuStrip PopupMenu { get; set; }
        public event AlertClickEventHandler AlertClick;
        internal void RaiseAlertClick(AlertForm form) { if (AlertClick != null) AlertClick(this, new AlertClickEventArgs(form)); }

        public AlertForm Show(Form owner, string caption, string text) { return Show(owner, new AlertInfo(caption, text)); }
        public AlertForm Show(Form owner, string caption, string text, Image image) { return Show(owner, new AlertInfo(caption, text, image)); }
        public AlertForm Show(Form owner, AlertInfo info)
        {
            var form = new AlertForm(this, info);
            var area = Screen.PrimaryScreen.WorkingArea;
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - (form.Height + 8) * (forms.Count + 1));
            forms.Add(form);
            if (owner != null && !owner.IsDisposed) form.Show(owner); else form.Show();
            return form;
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }

    /// <summary>A panel docked at one side of the manager's form.</summary>
    public class DockPanel : Panel
    {
        DockingStyle dockStyle = DockingStyle.Left;
        public DockingStyle DockingStyle
        {
            get { return dockStyle; }
            set
            {
                dockStyle = value;
                // Float maps to DockStyle.None, so the panel stays inside the form without
                // docking. In DevExpress, a floating panel is shown in its own floating window.
                Dock = value == DockingStyle.Top ? DockStyle.Top : value == DockingStyle.Bottom ? DockStyle.Bottom : value == DockingStyle.Right ? DockStyle.Right
                    : value == DockingStyle.Fill ? DockStyle.Fill : value == DockingStyle.Left ? DockStyle.Left : DockStyle.None;
            }
        }
        public string TabText { get { return Text; } set { Text = value; } }
    }

    public class DockManager : Component
    {
        readonly List<DockPanel> panels = new List<DockPanel>();
        public DockManager() { }
        public DockManager(IContainer container) { if (container != null) container.Add(this); }
        public Control Form { get; set; }
        public List<DockPanel> Panels { get { return panels; } }
        public DockPanel AddPanel(DockingStyle dock)
        {
            var p = new DockPanel { DockingStyle = dock };
            panels.Add(p);
            if (Form != null) Form.Controls.Add(p);
            return p;
        }
    }
}
