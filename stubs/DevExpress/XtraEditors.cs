// Stand-in for DevExpress XtraEditors: forms, buttons, labels, panels and the edit controls (TextEdit, ButtonEdit,
// ComboBoxEdit, ImageComboBoxEdit, SpinEdit, CheckEdit, RadioGroup, PictureEdit, HyperLinkEdit, CheckedListBoxControl).
// Every editor is a BaseEdit hosting a plain WinForms control; EditValue is its value and raises EditValueChanging
// and EditValueChanged; Properties (repository items) hold the settings and are applied to the hosted control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum LineLocation { Default, Top, Bottom, Left, Right, Center }

    /// <summary>Something that lends its appearance to the editors that name it as their style controller.</summary>
    public interface IStyleController { }

    public class StyleController : Component, IStyleController, ISupportInitialize
    {
        readonly AppearanceObject appearance = new AppearanceObject();
        public StyleController() { }
        public StyleController(IContainer container) { if (container != null) container.Add(this); }
        public AppearanceObject Appearance { get { return appearance; } }
        public BorderStyles BorderStyle { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class XtraForm : Form
    {
        /// <summary>
        /// In this stub every form returns the one shared default, so a change made through one
        /// form's LookAndFeel reaches all of them. In DevExpress each form has its own LookAndFeel
        /// object.
        /// </summary>
        public UserLookAndFeel LookAndFeel { get { return UserLookAndFeel.Default; } }
    }

    public class SimpleButton : Button
    {
        readonly AppearanceObject appearance = new AppearanceObject();
        public SimpleButton()
        {
            appearance.Changed += (s, e) =>
            {
                if (appearance.HasFont) Font = appearance.Font;
                if (!appearance.ForeColor.IsEmpty) ForeColor = appearance.ForeColor;
            };
        }
        /// <summary>
        /// Stored but never read in this stub: the controller's appearance is not applied to the
        /// button.
        /// </summary>
        public IStyleController StyleController { get; set; }
        public AppearanceObject Appearance { get { return appearance; } }
        /// <summary>
        /// Stored only in this stub, so no tooltip appears. DevExpress shows this text when the
        /// mouse rests on the button.
        /// </summary>
        public string ToolTip { get; set; }
    }

    /// <summary>A label: optional simple HTML tags are stripped for display, it sizes itself by AutoSizeMode and can draw a line.</summary>
    public class LabelControl : Label
    {
        readonly AppearanceObject appearance = new AppearanceObject();
        LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
        LineLocation lineLocation;
        bool allowHtml, sizing;

        public LabelControl()
        {
            AutoSize = true;
            appearance.Changed += (s, e) => ApplyAppearance();
        }

        public AppearanceObject Appearance { get { return appearance; } }
        public bool AllowHtmlString { get { return allowHtml; } set { allowHtml = value; FitHeight(); Invalidate(); } }
        /// <summary>
        /// Never read in this stub. A line is drawn whenever LineLocation is not Default, whereas
        /// DevExpress draws it only while LineVisible is on.
        /// </summary>
        public bool LineVisible { get; set; }
        public LineLocation LineLocation { get { return lineLocation; } set { lineLocation = value; ApplyLinePadding(); Invalidate(); } }

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set
            {
                autoSizeMode = value;
                AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal;
                FitHeight();
            }
        }

        public new BorderStyles BorderStyle
        {
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Simple; }
            set { base.BorderStyle = value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        /// <summary>The text as set (tags included); the shown text has the tags removed when AllowHtmlString is on.</summary>
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; FitHeight(); }
        }

        string DisplayText { get { return allowHtml ? StripHtml(base.Text) : base.Text; } }

        public override Size GetPreferredSize(Size proposedSize)
        {
            if (!allowHtml) return base.GetPreferredSize(proposedSize);
            var flags = AutoSize ? TextFormatFlags.SingleLine : TextFormatFlags.WordBreak;
            var size = TextRenderer.MeasureText(DisplayText, Font, new Size(proposedSize.Width > 0 ? proposedSize.Width : int.MaxValue, 0), flags);
            return new Size(size.Width + Padding.Horizontal + 2, size.Height + Padding.Vertical);
        }

        /// <summary>
        /// In this stub the tags are removed and only &lt;br&gt; becomes a line break, so HTML text
        /// shows plain. DevExpress renders the bold, italic, size, colour and link formatting the
        /// tags ask for.
        /// </summary>
        internal static string StripHtml(string text) { return Regex.Replace(text ?? string.Empty, @"</?(b|i|u|s|size|color|backcolor|br|href|image)(=[^>]*)?\s*/?>", m => m.Value.StartsWith("<br", StringComparison.OrdinalIgnoreCase) ? "\n" : string.Empty, RegexOptions.IgnoreCase); }

        void ApplyAppearance()
        {
            if (appearance.HasFont) Font = appearance.Font;
            if (!appearance.ForeColor.IsEmpty) ForeColor = appearance.ForeColor;
            if (!appearance.BackColor.IsEmpty) BackColor = appearance.BackColor;
            TextAlign = appearance.TextOptions.ToContentAlignment(ContentAlignment.TopLeft);
            AutoEllipsis = appearance.TextOptions.WordWrap == WordWrap.NoWrap;
            FitHeight();
        }

        void ApplyLinePadding()
        {
            var p = new Padding(0);
            if (lineLocation == LineLocation.Top) p.Top = 6;
            else if (lineLocation == LineLocation.Bottom) p.Bottom = 6;
            else if (lineLocation == LineLocation.Left) p.Left = 6;
            else if (lineLocation == LineLocation.Right) p.Right = 6;
            Padding = p;
        }

        /// <summary>In Vertical mode the width stays and the height follows the wrapped text.</summary>
        void FitHeight()
        {
            if (autoSizeMode != LabelAutoSizeMode.Vertical || sizing || Width <= 0) return;
            sizing = true;
            try
            {
                var size = TextRenderer.MeasureText(DisplayText, Font, new Size(Math.Max(1, Width - Padding.Horizontal), 0), TextFormatFlags.WordBreak);
                int h = size.Height + Padding.Vertical;
                if (h != Height) Height = h;
            }
            finally { sizing = false; }
        }

        static TextFormatFlags ToFlags(ContentAlignment a)
        {
            var f = TextFormatFlags.Left | TextFormatFlags.Top;
            if (a == ContentAlignment.TopCenter || a == ContentAlignment.MiddleCenter || a == ContentAlignment.BottomCenter) f |= TextFormatFlags.HorizontalCenter;
            if (a == ContentAlignment.TopRight || a == ContentAlignment.MiddleRight || a == ContentAlignment.BottomRight) f |= TextFormatFlags.Right;
            if (a == ContentAlignment.MiddleLeft || a == ContentAlignment.MiddleCenter || a == ContentAlignment.MiddleRight) f |= TextFormatFlags.VerticalCenter;
            if (a == ContentAlignment.BottomLeft || a == ContentAlignment.BottomCenter || a == ContentAlignment.BottomRight) f |= TextFormatFlags.Bottom;
            return f;
        }

        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (allowHtml)
            {
                var flags = TextFormatFlags.WordBreak | ToFlags(TextAlign) | (AutoEllipsis ? TextFormatFlags.EndEllipsis : 0);
                var r = new Rectangle(Padding.Left, Padding.Top, Math.Max(1, ClientSize.Width - Padding.Horizontal), Math.Max(1, ClientSize.Height - Padding.Vertical));
                TextRenderer.DrawText(e.Graphics, DisplayText, Font, r, Enabled ? ForeColor : SystemColors.GrayText, flags);
            }
            else base.OnPaint(e);
            if (lineLocation == LineLocation.Default) return;
            using (var pen = new Pen(SystemColors.ControlDark))
            {
                var r = ClientRectangle;
                switch (lineLocation)
                {
                    case LineLocation.Top: e.Graphics.DrawLine(pen, r.Left, r.Top + 2, r.Right, r.Top + 2); break;
                    case LineLocation.Bottom: e.Graphics.DrawLine(pen, r.Left, r.Bottom - 3, r.Right, r.Bottom - 3); break;
                    case LineLocation.Left: e.Graphics.DrawLine(pen, r.Left + 2, r.Top, r.Left + 2, r.Bottom); break;
                    case LineLocation.Right: e.Graphics.DrawLine(pen, r.Right - 3, r.Top, r.Right - 3, r.Bottom); break;
                    case LineLocation.Center: e.Graphics.DrawLine(pen, r.Left, r.Height / 2, r.Right, r.Height / 2); break;
                }
            }
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        BorderStyles borderStyle = BorderStyles.Default;
        public PanelControl() { base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle; }
        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// The base of all editors: a container hosting one WinForms control. EditValue holds the value; changing it
    /// raises EditValueChanging (which may cancel or replace the value) and then EditValueChanged.
    /// </summary>
    public class BaseEdit : Control, ISupportInitialize
    {
        readonly RepositoryItem properties;
        object editValue;
        string errorText;
        ErrorProvider errorProvider;
        Control inner;
        int innerUpdate;

        public BaseEdit()
        {
            properties = CreateRepositoryItem();
            properties.SetOwner(this);
            SetStyle(ControlStyles.Selectable, true);
            TabStop = true;
            inner = CreateInnerControl();
            if (inner != null)
            {
                inner.Dock = DockStyle.Fill;
                Controls.Add(inner);
            }
            Size = DefaultSize;
            ApplyProperties();
        }

        protected override Size DefaultSize { get { return new Size(100, 20); } }

        /// <summary>The hosted WinForms control that shows and edits the value.</summary>
        protected Control InnerControl { get { return inner; } }
        protected virtual Control CreateInnerControl() { return null; }
        protected virtual RepositoryItem CreateRepositoryItem() { return new RepositoryItem(); }

        public RepositoryItem Properties { get { return properties; } }
        public virtual string EditorTypeName { get { return GetType().Name; } }
        /// <summary>
        /// Stored but never read in this stub: a style controller's appearance and border settings
        /// do not reach the editor, as they do in DevExpress.
        /// </summary>
        public IStyleController StyleController { get; set; }
        public bool IsModified { get; set; }
        public bool InplaceType { get; set; }

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        public virtual object EditValue
        {
            get { return editValue; }
            set { SetEditValue(value); }
        }

        /// <summary>Sets the value unless it equals the current one; EditValueChanging may cancel it or swap in another value.</summary>
        protected void SetEditValue(object value)
        {
            if (Equals(editValue, value)) { UpdateInnerControl(); return; }
            var args = new ChangingEventArgs(editValue, value);
            OnEditValueChanging(args);
            if (args.Cancel) { UpdateInnerControl(); return; }
            value = args.NewValue;
            if (Equals(editValue, value)) { UpdateInnerControl(); return; }
            editValue = value;
            UpdateInnerControl();
            OnEditValueChanged();
        }

        protected virtual void OnEditValueChanging(ChangingEventArgs e)
        {
            if (EditValueChanging != null) EditValueChanging(this, e);
            if (!e.Cancel) properties.RaiseEditValueChanging(this, e);
        }

        protected virtual void OnEditValueChanged()
        {
            if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        /// <summary>Called when the user changes the hosted control: the new value goes through EditValue.</summary>
        protected void OnUserValue(object value)
        {
            if (innerUpdate > 0) return;
            IsModified = true;
            SetEditValue(value);
        }

        /// <summary>Shows EditValue in the hosted control without reporting it back as a user change.</summary>
        protected void UpdateInnerControl()
        {
            innerUpdate++;
            try { ShowValue(editValue); }
            finally { innerUpdate--; }
        }

        protected virtual void ShowValue(object value) { }

        /// <summary>True while EditValue is being shown in the hosted control (changes then are not user input).</summary>
        protected bool IsShowingValue { get { return innerUpdate > 0; } }

        public override string Text
        {
            get { return properties.GetDisplayText(editValue); }
            set { EditValue = value; }
        }

        public string ErrorText
        {
            get { return errorText ?? string.Empty; }
            set
            {
                errorText = value;
                if (errorProvider == null && string.IsNullOrEmpty(value)) return;
                if (errorProvider == null) errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
                errorProvider.SetError(this, value ?? string.Empty);
            }
        }
        /// <summary>
        /// Stored but never read in this stub. ErrorText shows the standard WinForms error icon
        /// beside the editor whatever this is set to, while DevExpress picks the icon by the error
        /// type.
        /// </summary>
        public ErrorType ErrorIcon { get; set; }

        /// <summary>Re-applies the repository settings (read-only state, font, colours) to the hosted control.</summary>
        internal void ApplyProperties()
        {
            innerUpdate++;
            try { OnPropertiesChanged(); }
            finally { innerUpdate--; }
            UpdateInnerControl();
        }

        protected virtual void OnPropertiesChanged()
        {
            if (inner == null) return;
            var ap = properties.Appearance;
            if (ap.HasFont) inner.Font = ap.Font;
            if (!ap.ForeColor.IsEmpty) inner.ForeColor = ap.ForeColor;
            if (!ap.BackColor.IsEmpty) inner.BackColor = ap.BackColor;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (inner != null && inner.CanFocus) inner.Focus();
        }

        public void BeginInit() { }
        public void EndInit() { ApplyProperties(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && errorProvider != null) { errorProvider.Dispose(); errorProvider = null; }
            base.Dispose(disposing);
        }
    }

    /// <summary>A one-line text editor hosting a TextBox; EditValue is the typed text. The mask, if any, filters input.</summary>
    public class TextEdit : BaseEdit
    {
        string lastAccepted = string.Empty;

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemTextEdit(); }
        public new RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)base.Properties; } }

        protected override Control CreateInnerControl()
        {
            var box = new TextBox();
            box.TextChanged += (s, e) => OnInnerTextChanged(box);
            // the null text shows only while the box has no focus
            box.GotFocus += (s, e) => UpdateInnerControl();
            box.LostFocus += (s, e) => UpdateInnerControl();
            box.KeyPress += (s, e) =>
            {
                if (char.IsControl(e.KeyChar)) return;
                string candidate = box.Text.Substring(0, box.SelectionStart) + e.KeyChar + box.Text.Substring(box.SelectionStart + box.SelectionLength);
                if (!Properties.Mask.IsAcceptable(candidate)) e.Handled = true;
            };
            return box;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            UpdateInnerControl();
        }

        void OnInnerTextChanged(TextBox box)
        {
            if (IsShowingValue) return;
            if (!Properties.Mask.IsAcceptable(box.Text))
            {
                int caret = Math.Max(0, box.SelectionStart - 1);
                box.Text = lastAccepted;
                box.SelectionStart = Math.Min(caret, box.Text.Length);
                return;
            }
            lastAccepted = box.Text;
            OnUserValue(box.Text);
        }

        protected override void ShowValue(object value)
        {
            // a null value shows the null text (greyed) while the editor has no focus
            var nullText = (value == null || value is DBNull) && !ContainsFocus && InnerControl is TextBox ? Properties.NullText : string.Empty;
            var text = value == null || value is DBNull ? nullText : Properties.GetDisplayText(value);
            if (InnerControl is TextBox) InnerControl.ForeColor = nullText.Length > 0 ? System.Drawing.SystemColors.GrayText : System.Drawing.SystemColors.WindowText;
            var inner = InnerControl;
            if (inner is TextBoxBase || inner is ComboBox)
            {
                if (inner.Text != text) inner.Text = text;
                lastAccepted = text;
            }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var box = InnerControl as TextBox;
            if (box == null) return;
            var p = Properties;
            box.MaxLength = p.MaxLength > 0 ? p.MaxLength : 32767;
            box.PasswordChar = p.PasswordChar;
            box.UseSystemPasswordChar = p.UseSystemPasswordChar;
            box.CharacterCasing = p.CharacterCasing;
            box.ReadOnly = p.ReadOnly;
        }

        public override string Text
        {
            get { var inner = InnerControl; return inner is TextBoxBase || inner is ComboBox ? inner.Text : base.Text; }
            set { EditValue = value; }
        }

        public int SelectionStart
        {
            get
            {
                var tb = InnerControl as TextBoxBase; if (tb != null) return tb.SelectionStart;
                var cb = InnerControl as ComboBox; return cb != null ? cb.SelectionStart : 0;
            }
            set { Select(value, 0); }
        }

        public int SelectionLength
        {
            get
            {
                var tb = InnerControl as TextBoxBase; if (tb != null) return tb.SelectionLength;
                var cb = InnerControl as ComboBox; return cb != null ? cb.SelectionLength : 0;
            }
            set { Select(SelectionStart, value); }
        }

        public string SelectedText
        {
            get
            {
                var tb = InnerControl as TextBoxBase; if (tb != null) return tb.SelectedText;
                var cb = InnerControl as ComboBox; return cb != null ? cb.SelectedText : string.Empty;
            }
        }

        public void Select(int start, int length)
        {
            // an editor its view has put away (made anew for a new row) has no text to select
            if (IsDisposed) return;
            var tb = InnerControl as TextBoxBase;
            if (tb != null) { tb.Select(Math.Min(start, tb.TextLength), length); return; }
            var cb = InnerControl as ComboBox;
            if (cb != null) cb.Select(Math.Min(start, cb.Text.Length), length);
        }

        public void SelectAll()
        {
            var tb = InnerControl as TextBoxBase;
            if (tb != null) tb.SelectAll();
            var cb = InnerControl as ComboBox;
            if (cb != null) cb.SelectAll();
        }
    }

    /// <summary>A text editor with buttons (EditorButton) beside the text; a click raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        readonly List<Button> buttonControls = new List<Button>();
        ToolTip toolTip;

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemButtonEdit(); }
        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        /// <summary>Raises ButtonPressed and ButtonClick for the button, as a mouse click on it does.</summary>
        public void PerformClick(EditorButton button)
        {
            if (button == null || !button.Enabled) return;
            var args = new ButtonPressedEventArgs(button);
            if (ButtonPressed != null) ButtonPressed(this, args);
            Properties.RaiseButtonPressed(this, args);
            if (ButtonClick != null) ButtonClick(this, args);
            Properties.RaiseButtonClick(this, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && toolTip != null) { toolTip.Dispose(); toolTip = null; }
            base.Dispose(disposing);
        }

        /// <summary>Button kinds the hosted control already draws itself (a combo's arrow, a spin's arrows).</summary>
        protected virtual bool IsDrawnByInner(EditorButton button) { return false; }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var p = Properties;
            var box = InnerControl as TextBox;
            if (box != null) box.ReadOnly = p.ReadOnly || p.TextEditStyle != TextEditStyles.Standard;
            if (InnerControl != null) InnerControl.Visible = p.TextEditStyle != TextEditStyles.HideTextEditor;
            RebuildButtons();
        }

        void RebuildButtons()
        {
            foreach (var b in buttonControls) { Controls.Remove(b); b.Dispose(); }
            buttonControls.Clear();
            foreach (var button in Properties.Buttons.ToList())
            {
                if (!button.Visible || IsDrawnByInner(button)) continue;
                var eb = button;
                var ctl = new Button
                {
                    Text = eb.Image == null ? GlyphText(eb) : string.Empty,
                    Image = eb.Image,
                    Enabled = eb.Enabled && !Properties.ReadOnly,
                    Dock = eb.IsLeft ? DockStyle.Left : DockStyle.Right,
                    TabStop = false,
                    FlatStyle = FlatStyle.System,
                    Tag = eb
                };
                int w = eb.Width > 0 ? eb.Width : Math.Max(22, TextRenderer.MeasureText(ctl.Text, Font).Width + 10);
                ctl.Width = eb.Image != null && eb.Width <= 0 ? eb.Image.Width + 8 : w;
                ctl.Click += (s, e) => PerformClick(eb);
                if (!string.IsNullOrEmpty(eb.ToolTip)) (toolTip ?? (toolTip = new ToolTip())).SetToolTip(ctl, eb.ToolTip);
                buttonControls.Add(ctl);
                Controls.Add(ctl);
            }
            if (InnerControl != null) InnerControl.BringToFront();
        }

        static string GlyphText(EditorButton b)
        {
            if (!string.IsNullOrEmpty(b.Caption)) return b.Caption;
            switch (b.Kind)
            {
                case ButtonPredefines.Ellipsis: return "...";
                case ButtonPredefines.Plus: return "+";
                case ButtonPredefines.Minus: return "-";
                case ButtonPredefines.Right: case ButtonPredefines.SpinRight: return ">";
                case ButtonPredefines.Left: case ButtonPredefines.SpinLeft: return "<";
                case ButtonPredefines.Up: case ButtonPredefines.SpinUp: return "^";
                case ButtonPredefines.Down: case ButtonPredefines.SpinDown: case ButtonPredefines.Combo: case ButtonPredefines.DropDown: return "v";
                case ButtonPredefines.Close: case ButtonPredefines.Clear: case ButtonPredefines.Delete: return "x";
                case ButtonPredefines.OK: return "OK";
                case ButtonPredefines.Undo: return "<-";
                case ButtonPredefines.Redo: return "->";
                case ButtonPredefines.Search: return "?";
                default: return "...";
            }
        }
    }

    /// <summary>A drop-down editor hosting a ComboBox filled from Properties.Items; picking an item makes it the EditValue.</summary>
    public class ComboBoxEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemComboBox(); }
        public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }

        protected ComboBox Combo { get { return (ComboBox)InnerControl; } }

        protected override Control CreateInnerControl()
        {
            var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            cb.SelectedIndexChanged += (s, e) =>
            {
                if (cb.SelectedIndex < 0) return;
                object picked = ItemToValue(Properties.Items[cb.SelectedIndex]);
                OnUserValue(picked);
                // A handler of EditValueChanging may have replaced the value; show that one once the list has closed.
                if (!Equals(EditValue, picked) && IsHandleCreated) BeginInvoke((MethodInvoker)UpdateInnerControl);
            };
            cb.TextChanged += (s, e) =>
            {
                if (cb.DropDownStyle == ComboBoxStyle.DropDownList) return;
                if (cb.SelectedIndex >= 0 && cb.SelectedIndex < cb.Items.Count && cb.Text == cb.Items[cb.SelectedIndex].ToString()) return;
                OnUserValue(cb.Text);
            };
            return cb;
        }

        protected override bool IsDrawnByInner(EditorButton button)
        {
            // a button a controller added (it has a tag) is a button of its own
            return (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown) && button.Tag == null;
        }

        protected virtual object ItemToValue(object item) { return item; }

        protected virtual int IndexOfValue(object value)
        {
            var items = Properties.Items;
            for (int i = 0; i < items.Count; i++) if (Equals(ItemToValue(items[i]), value)) return i;
            return -1;
        }

        public int SelectedIndex
        {
            get { return IndexOfValue(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? ItemToValue(Properties.Items[value]) : null; }
        }

        public object SelectedItem
        {
            get { int i = SelectedIndex; return i >= 0 ? Properties.Items[i] : null; }
            set { EditValue = value == null ? null : ItemToValue(value); }
        }

        internal void SyncItems()
        {
            var cb = Combo;
            cb.BeginUpdate();
            try
            {
                cb.Items.Clear();
                foreach (var item in Properties.Items) cb.Items.Add(item ?? string.Empty);
            }
            finally { cb.EndUpdate(); }
            UpdateInnerControl();
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var cb = InnerControl as ComboBox;
            if (cb == null) return;
            cb.DropDownStyle = UsesList || Properties.TextEditStyle != TextEditStyles.Standard ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            cb.Enabled = !Properties.ReadOnly;
            cb.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
            if (cb.Items.Count != Properties.Items.Count) SyncItems();
        }

        protected virtual bool UsesList { get { return false; } }

        protected override void ShowValue(object value)
        {
            var cb = InnerControl as ComboBox;
            if (cb == null) return;
            int index = IndexOfValue(value);
            if (index >= cb.Items.Count) index = -1;
            if (cb.SelectedIndex != index) cb.SelectedIndex = index;
            // Mono scrolls the box to the end of a text chosen while it is still narrow; show it from its start
            if (!cb.Focused && cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Select(0, 0);
            if (index < 0 && cb.DropDownStyle != ComboBoxStyle.DropDownList)
            {
                var text = value == null || value is DBNull ? string.Empty : Properties.GetDisplayText(value);
                if (cb.Text != text) cb.Text = text;
            }
        }
    }

    /// <summary>A drop-down list of ImageComboBoxItem: the list shows descriptions, EditValue is the picked item's Value (or
    /// the text typed, where TextEditStyle is set to Standard).</summary>
    public class ImageComboBoxEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemImageComboBox(); }
        public new RepositoryItemImageComboBox Properties { get { return (RepositoryItemImageComboBox)base.Properties; } }
        protected override object ItemToValue(object item) { var i = item as ImageComboBoxItem; return i != null ? i.Value : item; }
    }

    /// <summary>A numeric editor hosting a NumericUpDown; user changes give a decimal EditValue.</summary>
    public class SpinEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemSpinEdit(); }
        public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }

        protected override Control CreateInnerControl()
        {
            var nud = new NumberBox { Minimum = decimal.MinValue, Maximum = decimal.MaxValue };
            nud.ValueChanged += (s, e) => OnUserValue(nud.Value);
            return nud;
        }

        /// <summary>A number box that takes its typed text as its value when the focus leaves it (Mono's box does so only for
        /// text it counts as typed, and misses the first key typed after its text was set again to the same number).</summary>
        public sealed class NumberBox : NumericUpDown
        {
            protected override void OnLeave(EventArgs e)
            {
                ValidateEditText();
                base.OnLeave(e);
            }
        }

        protected override bool IsDrawnByInner(EditorButton button) { return button.Kind == ButtonPredefines.SpinUp || button.Kind == ButtonPredefines.SpinDown || button.Kind == ButtonPredefines.Combo; }

        public decimal Value
        {
            get { try { return EditValue == null || EditValue is DBNull ? 0m : Convert.ToDecimal(EditValue); } catch (FormatException) { return 0m; } }
            set { EditValue = value; }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var nud = InnerControl as NumericUpDown;
            if (nud == null) return;
            var p = Properties;
            bool limited = p.MinValue != 0m || p.MaxValue != 0m;
            // With MinValue and MaxValue both zero, DevExpress sets no limit. This stub uses plus
            // and minus 10^12 instead, and ShowValue clamps the shown number to that range while
            // EditValue keeps the value that was set.
            nud.Minimum = limited ? Math.Min(p.MinValue, p.MaxValue) : -1000000000000m;
            nud.Maximum = limited ? Math.Max(p.MinValue, p.MaxValue) : 1000000000000m;
            nud.DecimalPlaces = p.IsFloatValue ? 2 : 0;
            nud.Increment = p.Increment;
            nud.ReadOnly = p.ReadOnly;
            nud.Enabled = !p.ReadOnly;
        }

        protected override void ShowValue(object value)
        {
            var nud = InnerControl as NumericUpDown;
            if (nud == null) return;
            decimal d = 0m;
            try { if (value != null && !(value is DBNull)) d = Convert.ToDecimal(value); } catch (FormatException) { } catch (InvalidCastException) { }
            d = Math.Max(nud.Minimum, Math.Min(nud.Maximum, d));
            if (nud.Value != d) nud.Value = d;
        }
    }

    /// <summary>A check box editor: EditValue is ValueChecked / ValueUnchecked (true / false by default), or ValueGrayed.</summary>
    public class CheckEdit : BaseEdit
    {
        public CheckEdit() { if (EditValue == null) EditValue = Properties.ValueUnchecked; }

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemCheckEdit(); }
        public new RepositoryItemCheckEdit Properties { get { return (RepositoryItemCheckEdit)base.Properties; } }

        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;

        protected override Control CreateInnerControl()
        {
            var box = new CheckBox();
            box.CheckStateChanged += (s, e) => OnUserValue(StateToValue(box.CheckState));
            return box;
        }

        object StateToValue(CheckState state)
        {
            var p = Properties;
            return state == CheckState.Checked ? p.ValueChecked : state == CheckState.Unchecked ? p.ValueUnchecked : p.ValueGrayed;
        }

        public CheckState CheckState
        {
            get
            {
                var p = Properties;
                if (Equals(EditValue, p.ValueChecked)) return CheckState.Checked;
                if (Equals(EditValue, p.ValueUnchecked)) return CheckState.Unchecked;
                return p.AllowGrayed ? CheckState.Indeterminate : CheckState.Unchecked;
            }
            set { EditValue = StateToValue(value); }
        }

        public bool Checked { get { return CheckState == CheckState.Checked; } set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; } }

        public override string Text { get { return Properties.Caption; } set { Properties.Caption = value; } }

        /// <summary>
        /// In this stub CheckedChanged and CheckStateChanged follow every change of EditValue, even
        /// when the check state stays the same. For example, with the default true and false, going
        /// from false to "x" (both read as unchecked) still raises them. DevExpress raises them
        /// only when the state changes.
        /// </summary>
        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            if (CheckStateChanged != null) CheckStateChanged(this, EventArgs.Empty);
            if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var box = InnerControl as CheckBox;
            if (box == null) return;
            box.Text = Properties.Caption;
            box.ThreeState = Properties.AllowGrayed;
            box.AutoCheck = !Properties.ReadOnly;
        }

        protected override void ShowValue(object value)
        {
            var box = InnerControl as CheckBox;
            if (box != null && box.CheckState != CheckState) box.CheckState = CheckState;
        }
    }

    /// <summary>A group of radio buttons, one per Properties.Items entry; EditValue is the checked item's Value.</summary>
    public class RadioGroup : BaseEdit
    {
        readonly List<RadioButton> radios = new List<RadioButton>();

        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemRadioGroup(); }
        public new RepositoryItemRadioGroup Properties { get { return (RepositoryItemRadioGroup)base.Properties; } }

        protected override Control CreateInnerControl() { return new Panel(); }

        public int SelectedIndex
        {
            get { return Properties.Items.GetItemIndexByValue(EditValue); }
            set { EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null; }
        }

        internal void RebuildItems()
        {
            var panel = (Panel)InnerControl;
            foreach (var r in radios) { panel.Controls.Remove(r); r.Dispose(); }
            radios.Clear();
            foreach (var item in Properties.Items)
            {
                var it = item;
                var rb = new RadioButton { Text = it.Description, Enabled = it.Enabled && !Properties.ReadOnly, AutoCheck = true, Tag = it };
                rb.CheckedChanged += (s, e) => { if (rb.Checked) OnUserValue(it.Value); };
                radios.Add(rb);
                panel.Controls.Add(rb);
            }
            LayoutRadios();
            UpdateInnerControl();
        }

        void LayoutRadios()
        {
            var panel = InnerControl;
            int n = radios.Count;
            if (n == 0 || panel == null) return;
            int cols = Math.Max(1, Math.Min(n, Properties.Columns));
            int rows = (n + cols - 1) / cols;
            int cw = Math.Max(1, panel.ClientSize.Width / cols), ch = Math.Max(1, panel.ClientSize.Height / rows);
            int rh = Math.Min(ch, Math.Max(17, Font.Height + 6));
            for (int i = 0; i < n; i++)
            {
                int col = i / rows, row = i % rows;
                radios[i].SetBounds(col * cw + 2, row * ch + (ch - rh) / 2, Math.Max(1, cw - 4), rh);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent) { base.OnLayout(levent); LayoutRadios(); }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (radios.Count != Properties.Items.Count) RebuildItems();
            foreach (var rb in radios) rb.Enabled = ((RadioGroupItem)rb.Tag).Enabled && !Properties.ReadOnly;
        }

        protected override void ShowValue(object value)
        {
            int index = Properties.Items.GetItemIndexByValue(value);
            for (int i = 0; i < radios.Count; i++)
                if (radios[i].Checked != (i == index)) radios[i].Checked = i == index;
        }
    }

    /// <summary>Shows an image: EditValue is an Image or the bytes of one.</summary>
    public class PictureEdit : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPictureEdit(); }
        public new RepositoryItemPictureEdit Properties { get { return (RepositoryItemPictureEdit)base.Properties; } }

        protected override Control CreateInnerControl() { return new PictureBox(); }

        public Image Image { get { return ((PictureBox)InnerControl).Image; } set { EditValue = value; } }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var box = InnerControl as PictureBox;
            if (box == null) return;
            switch (Properties.SizeMode)
            {
                // In this stub StretchHorizontal and StretchVertical stretch both ways, like
                // Stretch. DevExpress stretches only the named direction. Squeeze is chosen from
                // the image shown when the settings are applied.
                case PictureSizeMode.Stretch: case PictureSizeMode.StretchHorizontal: case PictureSizeMode.StretchVertical: box.SizeMode = PictureBoxSizeMode.StretchImage; break;
                case PictureSizeMode.Zoom: box.SizeMode = PictureBoxSizeMode.Zoom; break;
                case PictureSizeMode.Squeeze:
                    box.SizeMode = box.Image != null && (box.Image.Width > box.Width || box.Image.Height > box.Height) ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.CenterImage;
                    break;
                default: box.SizeMode = PictureBoxSizeMode.Normal; break;
            }
        }

        protected override void ShowValue(object value)
        {
            var box = InnerControl as PictureBox;
            if (box == null) return;
            var image = value as Image;
            var bytes = value as byte[];
            if (image == null && bytes != null && bytes.Length > 0)
            {
                try { image = Image.FromStream(new MemoryStream(bytes)); } catch (ArgumentException) { image = null; }
            }
            box.Image = image;
        }
    }

    /// <summary>Shows EditValue as a link; a click raises OpenLink and, unless handled, opens the value with the shell.</summary>
    public class HyperLinkEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemHyperLinkEdit(); }
        public new RepositoryItemHyperLinkEdit Properties { get { return (RepositoryItemHyperLinkEdit)base.Properties; } }

        public event OpenLinkEventHandler OpenLink;

        protected override Control CreateInnerControl()
        {
            // In this stub the value is shown in a LinkLabel, so its text cannot be typed into.
            // DevExpress's HyperLinkEdit edits its text like a text editor.
            var link = new LinkLabel { AutoSize = false, TextAlign = ContentAlignment.MiddleLeft };
            link.LinkClicked += (s, e) => ShowBrowser();
            return link;
        }

        public void ShowBrowser()
        {
            if (Properties.ReadOnly) return;
            var args = new OpenLinkEventArgs(EditValue);
            if (OpenLink != null) OpenLink(this, args);
            Properties.RaiseOpenLink(this, args);
            if (args.Handled || args.EditValue == null) return;
            try { System.Diagnostics.Process.Start(args.EditValue.ToString()); }
            catch (Exception) { }
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            ShowValue(EditValue);
        }

        protected override void ShowValue(object value)
        {
            var link = InnerControl as LinkLabel;
            if (link == null) return;
            var p = Properties;
            string text = !string.IsNullOrEmpty(p.Caption) ? p.Caption : value == null || value is DBNull ? string.Empty : p.GetDisplayText(value);
            link.Text = text;
            if (!p.LinkColor.IsEmpty) { link.LinkColor = p.LinkColor; link.ActiveLinkColor = p.LinkColor; link.VisitedLinkColor = p.LinkColor; link.ForeColor = p.LinkColor; }
            link.LinkArea = p.ReadOnly ? new LinkArea(0, 0) : new LinkArea(0, text.Length);
            if (p.Appearance.HasFont) link.Font = p.Appearance.Font;
        }
    }

    /// <summary>A checked list whose Items are CheckedListBoxItem (value, description, check state, enabled).</summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize
    {
        readonly CheckedListBoxItemCollection items = new CheckedListBoxItemCollection();
        int syncing;

        public CheckedListBoxControl()
        {
            items.ListChanged += (s, e) => SyncItems();
            items.ItemStateChanged += (s, e) =>
            {
                int index = items.IndexOf((CheckedListBoxItem)s);
                if (index >= 0 && index < base.Items.Count && GetItemCheckState(index) != ((CheckedListBoxItem)s).CheckState)
                    SetItemCheckState(index, ((CheckedListBoxItem)s).CheckState);
            };
        }

        public new CheckedListBoxItemCollection Items { get { return items; } }

        public new event DevExpress.XtraEditors.Controls.ItemCheckEventHandler ItemCheck;

        void SyncItems()
        {
            syncing++;
            try
            {
                BeginUpdate();
                base.Items.Clear();
                foreach (var item in items) base.Items.Add(item, item.CheckState);
                EndUpdate();
            }
            finally { syncing--; }
        }

        protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs ice)
        {
            base.OnItemCheck(ice);
            if (syncing > 0 || ice.Index < 0 || ice.Index >= items.Count) return;
            var item = items[ice.Index];
            if (!item.Enabled) { ice.NewValue = ice.CurrentValue; return; }
            item.SetCheckStateSilently(ice.NewValue);
            // WinForms calls OnItemCheck before the list takes the new state, so while this
            // handler runs GetItemCheckState still gives the old state, though the item's
            // CheckState already holds the new one. DevExpress raises ItemCheck after the change
            // and raises ItemChecking before it.
            if (ItemCheck != null) ItemCheck(this, new DevExpress.XtraEditors.Controls.ItemCheckEventArgs(ice.Index, ice.NewValue));
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Redo, Undo, Delete, Ellipsis, DropDown, Combo,
        SpinUp, SpinDown, SpinLeft, SpinRight, Search, Clear, Separator
    }
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze, StretchHorizontal, StretchVertical }

    /// <summary>A button shown beside the text of a ButtonEdit.</summary>
    public class EditorButton
    {
        ButtonPredefines kind;
        string caption, toolTip;
        bool visible = true, enabled = true, isLeft, isDefault;
        Image image;
        int width = -1;
        internal event EventHandler Changed;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { this.kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption) : this(kind) { this.caption = caption; }
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, Image image)
            : this(kind, caption) { this.width = width; this.enabled = enabled; this.visible = visible; this.isLeft = isLeft; this.image = image; }

        public ButtonPredefines Kind { get { return kind; } set { kind = value; OnChanged(); } }
        public string Caption { get { return caption ?? string.Empty; } set { caption = value; OnChanged(); } }
        public bool Visible { get { return visible; } set { if (visible != value) { visible = value; OnChanged(); } } }
        public bool Enabled { get { return enabled; } set { if (enabled != value) { enabled = value; OnChanged(); } } }
        public bool IsLeft { get { return isLeft; } set { isLeft = value; OnChanged(); } }
        public bool IsDefaultButton { get { return isDefault; } set { isDefault = value; OnChanged(); } }
        public Image Image { get { return image; } set { image = value; OnChanged(); } }
        public int Width { get { return width; } set { width = value; OnChanged(); } }
        public string ToolTip { get { return toolTip; } set { toolTip = value; OnChanged(); } }
        public object Tag { get; set; }
        public EditorButtonCollection Collection { get; internal set; }
        public int Index { get { return Collection == null ? -1 : Collection.IndexOf(this); } }

        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    public class EditorButtonCollection : System.Collections.ObjectModel.Collection<EditorButton>
    {
        internal event EventHandler CollectionChanged;

        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }

        protected override void InsertItem(int index, EditorButton item)
        {
            base.InsertItem(index, item);
            item.Collection = this;
            item.Changed += OnButtonChanged;
            OnButtonChanged(this, EventArgs.Empty);
        }
        protected override void SetItem(int index, EditorButton item)
        {
            this[index].Changed -= OnButtonChanged;
            base.SetItem(index, item);
            item.Collection = this;
            item.Changed += OnButtonChanged;
            OnButtonChanged(this, EventArgs.Empty);
        }
        protected override void RemoveItem(int index)
        {
            this[index].Changed -= OnButtonChanged;
            this[index].Collection = null;
            base.RemoveItem(index);
            OnButtonChanged(this, EventArgs.Empty);
        }
        protected override void ClearItems()
        {
            foreach (var b in this) { b.Changed -= OnButtonChanged; b.Collection = null; }
            base.ClearItems();
            OnButtonChanged(this, EventArgs.Empty);
        }
        void OnButtonChanged(object sender, EventArgs e) { if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); }
    }

    /// <summary>A list that tells its owner when it changes.</summary>
    public class NotifyingItemCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        int updates;
        internal event EventHandler ListChanged;

        public void AddRange(T[] items) { BeginUpdate(); try { foreach (var i in items) Add(i); } finally { EndUpdate(); } }
        public void AddRange(System.Collections.ICollection items) { BeginUpdate(); try { foreach (T i in items) Add(i); } finally { EndUpdate(); } }
        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (--updates <= 0) { updates = 0; Notify(); } }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Notify(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Notify(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Notify(); }
        protected override void ClearItems() { base.ClearItems(); Notify(); }
        void Notify() { if (updates == 0 && ListChanged != null) ListChanged(this, EventArgs.Empty); }
    }

    public class ComboBoxItemCollection : NotifyingItemCollection<object> { }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem() : this(string.Empty, null, -1) { }
        public ImageComboBoxItem(object value) : this(value == null ? string.Empty : value.ToString(), value, -1) { }
        public ImageComboBoxItem(string description, object value) : this(description, value, -1) { }
        public ImageComboBoxItem(string description, object value, int imageIndex) { Description = description; Value = value; ImageIndex = imageIndex; }
        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; }
        public override string ToString() { return Description ?? string.Empty; }
    }

    public class ImageComboBoxItemCollection : ComboBoxItemCollection
    {
        public void AddRange(ImageComboBoxItem[] items) { AddRange((object[])items); }
        public new ImageComboBoxItem this[int index] { get { return (ImageComboBoxItem)base[index]; } set { base[index] = value; } }
        public ImageComboBoxItem GetItem(object value) { return this.OfType<ImageComboBoxItem>().FirstOrDefault(i => Equals(i.Value, value)); }
        public void Add(string description, object value, int imageIndex) { Add(new ImageComboBoxItem(description, value, imageIndex)); }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem() : this(null, string.Empty) { }
        public RadioGroupItem(object value, string description) : this(value, description, true) { }
        public RadioGroupItem(object value, string description, bool enabled) { Value = value; Description = description; Enabled = enabled; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public object Tag { get; set; }
        public override string ToString() { return Description ?? string.Empty; }
    }

    public class RadioGroupItemCollection : NotifyingItemCollection<RadioGroupItem>
    {
        public int GetItemIndexByValue(object value)
        {
            for (int i = 0; i < Count; i++) if (Equals(this[i].Value, value)) return i;
            return -1;
        }
        public void Add(object value, string description) { Add(new RadioGroupItem(value, description)); }
    }

    public class CheckedListBoxItem
    {
        CheckState checkState;
        internal event EventHandler CheckStateChanged;

        public CheckedListBoxItem() : this(null, null, CheckState.Unchecked, true) { }
        public CheckedListBoxItem(object value) : this(value, null, CheckState.Unchecked, true) { }
        public CheckedListBoxItem(object value, string description) : this(value, description, CheckState.Unchecked, true) { }
        public CheckedListBoxItem(object value, bool isChecked) : this(value, null, isChecked ? CheckState.Checked : CheckState.Unchecked, true) { }
        public CheckedListBoxItem(object value, string description, CheckState checkState) : this(value, description, checkState, true) { }
        public CheckedListBoxItem(object value, string description, CheckState checkState, bool enabled)
        {
            Value = value; Description = description; this.checkState = checkState; Enabled = enabled;
        }

        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public object Tag { get; set; }
        public CheckState CheckState
        {
            get { return checkState; }
            set { if (checkState == value) return; checkState = value; if (CheckStateChanged != null) CheckStateChanged(this, EventArgs.Empty); }
        }
        internal void SetCheckStateSilently(CheckState state) { checkState = state; }
        public override string ToString() { return Description ?? (Value == null ? string.Empty : Value.ToString()); }
    }

    public class CheckedListBoxItemCollection : NotifyingItemCollection<CheckedListBoxItem>
    {
        internal event EventHandler ItemStateChanged;

        public CheckedListBoxItem Add(object value, string description, CheckState checkState, bool enabled)
        {
            var item = new CheckedListBoxItem(value, description, checkState, enabled);
            Add(item);
            return item;
        }
        public CheckedListBoxItem Add(object value, string description) { return Add(value, description, CheckState.Unchecked, true); }
        public CheckedListBoxItem Add(object value, bool isChecked) { return Add(value, null, isChecked ? CheckState.Checked : CheckState.Unchecked, true); }

        protected override void InsertItem(int index, CheckedListBoxItem item) { item.CheckStateChanged += OnItemState; base.InsertItem(index, item); }
        protected override void RemoveItem(int index) { this[index].CheckStateChanged -= OnItemState; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var i in this) i.CheckStateChanged -= OnItemState; base.ClearItems(); }
        void OnItemState(object sender, EventArgs e) { if (ItemStateChanged != null) ItemStateChanged(sender, e); }
    }

    public class ItemCheckEventArgs : EventArgs
    {
        public ItemCheckEventArgs(int index, CheckState state) { Index = index; State = state; }
        public int Index { get; private set; }
        public CheckState State { get; private set; }
    }
    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);

    /// <summary>An edit value about to change: a handler may cancel it or replace NewValue.</summary>
    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; private set; }
        public object NewValue { get; set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class OpenLinkEventArgs : EventArgs
    {
        public OpenLinkEventArgs(object editValue) { EditValue = editValue; }
        public object EditValue { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void OpenLinkEventHandler(object sender, OpenLinkEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom, TimeSpan }

    /// <summary>The input mask of a text editor. RegEx masks accept text that matches the whole expression; Numeric accepts numbers.</summary>
    public class MaskProperties
    {
        public MaskProperties() { EditMask = string.Empty; PlaceHolder = '_'; ShowPlaceHolders = true; IgnoreMaskBlank = true; }
        public string EditMask { get; set; }
        public MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
        public bool IgnoreMaskBlank { get; set; }
        public bool BeepOnError { get; set; }
        public bool ShowPlaceHolders { get; set; }
        public char PlaceHolder { get; set; }
        public bool SaveLiteral { get; set; }

        public bool IsAcceptable(string text)
        {
            // Each keystroke's whole candidate text must match the full expression, so in this
            // stub a mask that only complete text meets refuses the first characters typed. For
            // example, \d{3} refuses "1". DevExpress accepts incomplete text while typing. A
            // Numeric mask only needs a number or a lone minus, and its format string is ignored.
            // DateTime, Simple, TimeSpan and Custom masks accept any text here, unlike DevExpress,
            // which enforces them.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(EditMask)) return true;
            switch (MaskType)
            {
                case MaskType.RegEx:
                case MaskType.Regular:
                    try { return Regex.IsMatch(text, "^(?:" + EditMask + ")$"); }
                    catch (ArgumentException) { return true; }
                case MaskType.Numeric:
                    decimal d;
                    return text == "-" || decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out d);
                default:
                    return true;
            }
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings of an editor (its Properties). A repository item may also stand alone (e.g. as a grid column's editor);
    /// then it has no OwnerEdit. Changing a setting re-applies it to the owning editor.
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        readonly AppearanceObject appearance = new AppearanceObject();
        readonly AppearanceObject appearanceReadOnly = new AppearanceObject();
        readonly AppearanceObject appearanceDisabled = new AppearanceObject();
        readonly AppearanceObject appearanceFocused = new AppearanceObject();
        readonly FormatInfo displayFormat = new FormatInfo();
        readonly FormatInfo editFormat = new FormatInfo();
        bool readOnly, autoHeight = true;
        string nullText = string.Empty;
        BorderStyles borderStyle;
        int updates;

        public RepositoryItem() { appearance.Changed += (s, e) => OnPropertiesChanged(); }

        public BaseEdit OwnerEdit { get; private set; }
        internal void SetOwner(BaseEdit owner) { OwnerEdit = owner; }

        public virtual string EditorTypeName { get { var n = GetType().Name; return n.StartsWith("RepositoryItem") ? n.Substring("RepositoryItem".Length) : n; } }
        public AppearanceObject Appearance { get { return appearance; } }
        /// <summary>
        /// The read-only, disabled and focused appearances are kept but never applied to the hosted
        /// control in this stub, while DevExpress switches to them in those states.
        /// </summary>
        public AppearanceObject AppearanceReadOnly { get { return appearanceReadOnly; } }
        public AppearanceObject AppearanceDisabled { get { return appearanceDisabled; } }
        public AppearanceObject AppearanceFocused { get { return appearanceFocused; } }
        public FormatInfo DisplayFormat { get { return displayFormat; } }
        public FormatInfo EditFormat { get { return editFormat; } }
        public bool ReadOnly { get { return readOnly; } set { if (readOnly != value) { readOnly = value; OnPropertiesChanged(); } } }
        /// <summary>
        /// Stored but never read in this stub, so the editor's height does not follow its font as
        /// DevExpress does when AutoHeight is on.
        /// </summary>
        public bool AutoHeight { get { return autoHeight; } set { autoHeight = value; } }
        public string NullText { get { return nullText; } set { nullText = value ?? string.Empty; OnPropertiesChanged(); } }
        public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; OnPropertiesChanged(); } }
        public object Tag { get; set; }
        public string Name { get; set; }
        public bool AllowFocused { get; set; }

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;

        internal void RaiseEditValueChanged(object sender, EventArgs e) { if (EditValueChanged != null) EditValueChanged(sender, e); }
        internal void RaiseEditValueChanging(object sender, ChangingEventArgs e) { if (EditValueChanging != null) EditValueChanging(sender, e); }

        /// <summary>The text shown for a value: NullText for null, otherwise the value through DisplayFormat.</summary>
        public virtual string GetDisplayText(object editValue)
        {
            if (editValue == null || editValue is DBNull) return NullText;
            return displayFormat.GetDisplayText(editValue);
        }

        /// <summary>A new editor of this item's kind carrying a copy of these settings.</summary>
        public virtual BaseEdit CreateEditor()
        {
            var info = DevExpress.XtraEditors.Registrator.EditorRegistrationInfo.Default.Editors.FindByRepositoryType(GetType());
            var editor = info != null ? (BaseEdit)Activator.CreateInstance(info.EditorType) : new BaseEdit();
            editor.Properties.Assign(this);
            return editor;
        }

        public virtual void Assign(RepositoryItem item)
        {
            if (item == null) return;
            BeginUpdate();
            try
            {
                appearance.Assign(item.appearance);
                displayFormat.Assign(item.displayFormat);
                editFormat.Assign(item.editFormat);
                readOnly = item.readOnly; nullText = item.nullText; borderStyle = item.borderStyle; autoHeight = item.autoHeight; Tag = item.Tag;
            }
            finally { EndUpdate(); }
        }

        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (--updates <= 0) { updates = 0; OnPropertiesChanged(); } }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        protected internal void OnPropertiesChanged()
        {
            if (updates == 0 && OwnerEdit != null) OwnerEdit.ApplyProperties();
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        readonly MaskProperties mask = new MaskProperties();
        int maxLength;
        char passwordChar;
        bool useSystemPasswordChar;
        CharacterCasing casing;

        public MaskProperties Mask { get { return mask; } }
        public int MaxLength { get { return maxLength; } set { maxLength = value; OnPropertiesChanged(); } }
        public char PasswordChar { get { return passwordChar; } set { passwordChar = value; OnPropertiesChanged(); } }
        public bool UseSystemPasswordChar { get { return useSystemPasswordChar; } set { useSystemPasswordChar = value; OnPropertiesChanged(); } }
        public CharacterCasing CharacterCasing { get { return casing; } set { casing = value; OnPropertiesChanged(); } }
        /// <summary>
        /// NullValuePrompt and its flag are stored but never shown in this stub. DevExpress shows
        /// the prompt in an empty editor.
        /// </summary>
        public string NullValuePrompt { get; set; }
        public bool NullValuePromptShowForEmptyValue { get; set; }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            var t = item as RepositoryItemTextEdit;
            if (t == null) return;
            maxLength = t.maxLength; passwordChar = t.passwordChar; casing = t.casing;
            NullValuePrompt = t.NullValuePrompt; NullValuePromptShowForEmptyValue = t.NullValuePromptShowForEmptyValue;
            mask.EditMask = t.mask.EditMask; mask.MaskType = t.mask.MaskType; mask.UseMaskAsDisplayFormat = t.mask.UseMaskAsDisplayFormat;
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        readonly EditorButtonCollection buttons = new EditorButtonCollection();
        TextEditStyles textEditStyle;

        public RepositoryItemButtonEdit() { buttons.CollectionChanged += (s, e) => OnPropertiesChanged(); }

        public EditorButtonCollection Buttons { get { return buttons; } }
        public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; OnPropertiesChanged(); } }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;
        internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e) { if (ButtonClick != null) ButtonClick(sender, e); }
        internal void RaiseButtonPressed(object sender, ButtonPressedEventArgs e) { if (ButtonPressed != null) ButtonPressed(sender, e); }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            var b = item as RepositoryItemButtonEdit;
            if (b == null) return;
            textEditStyle = b.textEditStyle;
            // an editor made from these settings tells their handlers of its button clicks
            ButtonClick = b.ButtonClick;
            ButtonPressed = b.ButtonPressed;
            buttons.Clear();
            foreach (var eb in b.buttons)
                buttons.Add(new EditorButton(eb.Kind, eb.Caption, eb.Width, eb.Enabled, eb.Visible, eb.IsLeft, eb.Image) { Tag = eb.Tag, ToolTip = eb.ToolTip, IsDefaultButton = eb.IsDefaultButton });
        }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        readonly ComboBoxItemCollection items;
        int dropDownRows = 7;

        public RepositoryItemComboBox()
        {
            items = CreateItemCollection();
            items.ListChanged += (s, e) =>
            {
                var combo = OwnerEdit as ComboBoxEdit;
                if (combo != null) combo.SyncItems();
            };
        }

        protected virtual ComboBoxItemCollection CreateItemCollection() { return new ComboBoxItemCollection(); }
        public ComboBoxItemCollection Items { get { return items; } }
        public int DropDownRows { get { return dropDownRows; } set { dropDownRows = value; OnPropertiesChanged(); } }
        /// <summary>
        /// Stored but never read in this stub, so the items keep the order in which they were
        /// added. DevExpress sorts them when this is on.
        /// </summary>
        public bool Sorted { get; set; }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            var c = item as RepositoryItemComboBox;
            if (c == null) return;
            dropDownRows = c.dropDownRows;
            items.BeginUpdate();
            items.Clear();
            foreach (var i in c.items) items.Add(i);
            items.EndUpdate();
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public RepositoryItemImageComboBox() { TextEditStyle = TextEditStyles.DisableTextEditor; }
        protected override ComboBoxItemCollection CreateItemCollection() { return new ImageComboBoxItemCollection(); }
        public new ImageComboBoxItemCollection Items { get { return (ImageComboBoxItemCollection)base.Items; } }
        /// <summary>
        /// The image lists are stored but never read in this stub, so no item shows an image.
        /// </summary>
        public object SmallImages { get; set; }
        public object LargeImages { get; set; }

        public override string GetDisplayText(object editValue)
        {
            var item = Items.GetItem(editValue);
            return item != null ? item.Description : base.GetDisplayText(editValue);
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        decimal minValue, maxValue, increment = 1m;
        bool isFloatValue = true;
        public decimal MinValue { get { return minValue; } set { minValue = value; OnPropertiesChanged(); } }
        public decimal MaxValue { get { return maxValue; } set { maxValue = value; OnPropertiesChanged(); } }
        public decimal Increment { get { return increment; } set { increment = value; OnPropertiesChanged(); } }
        public bool IsFloatValue { get { return isFloatValue; } set { isFloatValue = value; OnPropertiesChanged(); } }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            var s = item as RepositoryItemSpinEdit;
            if (s == null) return;
            minValue = s.minValue; maxValue = s.maxValue; increment = s.increment; isFloatValue = s.isFloatValue;
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        string caption = string.Empty;
        bool allowGrayed;
        object valueChecked = true, valueUnchecked = false, valueGrayed;
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; OnPropertiesChanged(); } }
        public bool AllowGrayed { get { return allowGrayed; } set { allowGrayed = value; OnPropertiesChanged(); } }
        public object ValueChecked { get { return valueChecked; } set { valueChecked = value; OnPropertiesChanged(); } }
        public object ValueUnchecked { get { return valueUnchecked; } set { valueUnchecked = value; OnPropertiesChanged(); } }
        public object ValueGrayed { get { return valueGrayed; } set { valueGrayed = value; OnPropertiesChanged(); } }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            var c = item as RepositoryItemCheckEdit;
            if (c == null) return;
            caption = c.caption; allowGrayed = c.allowGrayed; valueChecked = c.valueChecked; valueUnchecked = c.valueUnchecked; valueGrayed = c.valueGrayed;
        }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        readonly RadioGroupItemCollection items = new RadioGroupItemCollection();
        int columns;
        public RepositoryItemRadioGroup()
        {
            items.ListChanged += (s, e) =>
            {
                var rg = OwnerEdit as RadioGroup;
                if (rg != null) rg.RebuildItems();
            };
        }
        public RadioGroupItemCollection Items { get { return items; } }
        public int Columns { get { return columns; } set { columns = value; OnPropertiesChanged(); } }

        public override string GetDisplayText(object editValue)
        {
            int i = items.GetItemIndexByValue(editValue);
            return i >= 0 ? items[i].Description : base.GetDisplayText(editValue);
        }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        PictureSizeMode sizeMode;
        public PictureSizeMode SizeMode { get { return sizeMode; } set { sizeMode = value; OnPropertiesChanged(); } }
        /// <summary>
        /// Stored but never read in this stub, so no context menu opens. DevExpress offers menu
        /// commands such as copying, pasting and loading an image.
        /// </summary>
        public bool ShowMenu { get; set; }
    }

    public class RepositoryItemHyperLinkEdit : RepositoryItemButtonEdit
    {
        Color linkColor;
        string caption;
        public Color LinkColor { get { return linkColor; } set { linkColor = value; OnPropertiesChanged(); } }
        public string Caption { get { return caption; } set { caption = value; OnPropertiesChanged(); } }
        public bool SingleClick { get; set; }
        public event OpenLinkEventHandler OpenLink;
        internal void RaiseOpenLink(object sender, OpenLinkEventArgs e) { if (OpenLink != null) OpenLink(sender, e); }
    }
}

namespace DevExpress.XtraEditors.Registrator
{
    using DevExpress.XtraEditors.Repository;

    /// <summary>An editor kind: its name, control type and settings type.</summary>
    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type repositoryType) { Name = name; EditorType = editorType; RepositoryType = repositoryType; }
        public string Name { get; private set; }
        public Type EditorType { get; private set; }
        public Type RepositoryType { get; private set; }
        public RepositoryItem CreateRepositoryItem() { return (RepositoryItem)Activator.CreateInstance(RepositoryType); }
        public BaseEdit CreateEditor() { return (BaseEdit)Activator.CreateInstance(EditorType); }
    }

    public class EditorClassInfoCollection : System.Collections.ObjectModel.Collection<EditorClassInfo>
    {
        public EditorClassInfo this[string name] { get { return this.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)); } }
        public bool Contains(string name) { return this[name] != null; }
        internal EditorClassInfo FindByRepositoryType(Type repositoryType)
        {
            for (var t = repositoryType; t != null; t = t.BaseType)
            {
                var info = this.FirstOrDefault(i => i.RepositoryType == t);
                if (info != null) return info;
            }
            return null;
        }
    }

    /// <summary>The registry of editor kinds by name ("TextEdit", "ButtonEdit", ...).</summary>
    public class EditorRegistrationInfo
    {
        static readonly EditorRegistrationInfo defaultInfo = new EditorRegistrationInfo();
        readonly EditorClassInfoCollection editors = new EditorClassInfoCollection();

        /// <summary>
        /// Only these nine kinds are registered in this stub, while DevExpress registers many more,
        /// such as DateEdit, MemoEdit and LookUpEdit. Because FindByRepositoryType walks up the
        /// base types, CreateEditor for an unregistered settings type builds the editor of its
        /// nearest registered base, or a plain BaseEdit when there is none.
        /// </summary>
        EditorRegistrationInfo()
        {
            editors.Add(new EditorClassInfo("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit)));
            editors.Add(new EditorClassInfo("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit)));
            editors.Add(new EditorClassInfo("ComboBoxEdit", typeof(ComboBoxEdit), typeof(RepositoryItemComboBox)));
            editors.Add(new EditorClassInfo("ImageComboBoxEdit", typeof(ImageComboBoxEdit), typeof(RepositoryItemImageComboBox)));
            editors.Add(new EditorClassInfo("SpinEdit", typeof(SpinEdit), typeof(RepositoryItemSpinEdit)));
            editors.Add(new EditorClassInfo("CheckEdit", typeof(CheckEdit), typeof(RepositoryItemCheckEdit)));
            editors.Add(new EditorClassInfo("RadioGroup", typeof(RadioGroup), typeof(RepositoryItemRadioGroup)));
            editors.Add(new EditorClassInfo("PictureEdit", typeof(PictureEdit), typeof(RepositoryItemPictureEdit)));
            editors.Add(new EditorClassInfo("HyperLinkEdit", typeof(HyperLinkEdit), typeof(RepositoryItemHyperLinkEdit)));
        }

        public static EditorRegistrationInfo Default { get { return defaultInfo; } }
        public EditorClassInfoCollection Editors { get { return editors; } }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3, User4, User5, User6, User7, User8, User9 }
    public enum ValidationMode { Default, Auto, Manual }
    public enum ConditionOperator { None, Equals, NotEquals, Between, NotBetween, Less, Greater, GreaterOrEqual, LessOrEqual, BeginsWith, EndsWith, Contains, NotContains, Like, NotLike, IsBlank, IsNotBlank, AnyOf, NotAnyOf }

    public abstract class ValidationRuleBase
    {
        protected ValidationRuleBase() { ErrorText = "Invalid value"; ErrorType = ErrorType.Default; }
        public string ErrorText { get; set; }
        public ErrorType ErrorType { get; set; }
        public abstract bool Validate(Control control, object value);
    }

    /// <summary>A rule comparing the value with Value1 (and Value2) by ConditionOperator.</summary>
    public class ConditionValidationRule : ValidationRuleBase
    {
        public ConditionValidationRule() { }
        public ConditionValidationRule(string name, ConditionOperator op, object value1) { Name = name; ConditionOperator = op; Value1 = value1; }
        public string Name { get; set; }
        public ConditionOperator ConditionOperator { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public bool CaseSensitive { get; set; }

        public override bool Validate(Control control, object value)
        {
            bool blank = value == null || value is DBNull || (value is string && ((string)value).Length == 0);
            string s = value == null ? string.Empty : value.ToString(), v1 = Value1 == null ? string.Empty : Value1.ToString();
            var cmp = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            switch (ConditionOperator)
            {
                case ConditionOperator.IsBlank: return blank;
                case ConditionOperator.IsNotBlank: return !blank;
                case ConditionOperator.Equals: return Equals(value, Value1) || string.Equals(s, v1, cmp);
                case ConditionOperator.NotEquals: return !(Equals(value, Value1) || string.Equals(s, v1, cmp));
                case ConditionOperator.BeginsWith: return s.StartsWith(v1, cmp);
                case ConditionOperator.EndsWith: return s.EndsWith(v1, cmp);
                case ConditionOperator.Contains: return s.IndexOf(v1, cmp) >= 0;
                case ConditionOperator.NotContains: return s.IndexOf(v1, cmp) < 0;
                case ConditionOperator.Less: return Compare(value, Value1) < 0;
                case ConditionOperator.Greater: return Compare(value, Value1) > 0;
                case ConditionOperator.LessOrEqual: return Compare(value, Value1) <= 0;
                case ConditionOperator.GreaterOrEqual: return Compare(value, Value1) >= 0;
                case ConditionOperator.Between: return Compare(value, Value1) >= 0 && Compare(value, Value2) <= 0;
                case ConditionOperator.NotBetween: return !(Compare(value, Value1) >= 0 && Compare(value, Value2) <= 0);
                // In this stub Like, NotLike, AnyOf and NotAnyOf reach this branch, so every value
                // passes them, unlike DevExpress, which evaluates these operators.
                default: return true;
            }
        }

        static int Compare(object a, object b)
        {
            try { return System.Collections.Comparer.Default.Compare(a, b == null || a == null ? b : Convert.ChangeType(b, a.GetType())); }
            catch (Exception) { return System.Collections.Comparer.Default.Compare(Convert.ToString(a), Convert.ToString(b)); }
        }
    }

    /// <summary>Checks the rules set for editors; Validate marks each failing editor with the rule's error text.</summary>
    public class DXValidationProvider : Component, ISupportInitialize
    {
        readonly Dictionary<Control, ValidationRuleBase> rules = new Dictionary<Control, ValidationRuleBase>();
        readonly List<Control> invalid = new List<Control>();

        public DXValidationProvider() { }
        public DXValidationProvider(IContainer container) { if (container != null) container.Add(this); }

        /// <summary>
        /// Stored but never read in this stub: nothing is checked until Validate is called. In
        /// DevExpress the Auto mode checks an editor as soon as its value changes or it loses
        /// focus.
        /// </summary>
        public ValidationMode ValidationMode { get; set; }
        public void SetValidationRule(Control control, ValidationRuleBase rule) { if (rule == null) rules.Remove(control); else rules[control] = rule; }
        public ValidationRuleBase GetValidationRule(Control control) { ValidationRuleBase r; return rules.TryGetValue(control, out r) ? r : null; }
        public IList<Control> GetInvalidControls() { return invalid.ToList(); }

        public bool Validate()
        {
            invalid.Clear();
            foreach (var pair in rules) if (!Validate(pair.Key)) invalid.Add(pair.Key);
            return invalid.Count == 0;
        }

        public bool Validate(Control control)
        {
            var rule = GetValidationRule(control);
            if (rule == null) return true;
            var edit = control as BaseEdit;
            bool ok = rule.Validate(control, edit != null ? edit.EditValue : control.Text);
            if (edit != null) edit.ErrorText = ok ? string.Empty : rule.ErrorText;
            return ok;
        }

        public void RemoveControlError(Control control) { var edit = control as BaseEdit; if (edit != null) edit.ErrorText = string.Empty; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Shows error texts next to controls.</summary>
    public class DXErrorProvider : Component
    {
        readonly ErrorProvider provider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        readonly Dictionary<Control, Tuple<string, ErrorType>> errors = new Dictionary<Control, Tuple<string, ErrorType>>();

        public DXErrorProvider() { }
        public DXErrorProvider(IContainer container) { if (container != null) container.Add(this); }

        public ContainerControl ContainerControl { get { return provider.ContainerControl; } set { provider.ContainerControl = value; } }
        public bool HasErrors { get { return errors.Count > 0; } }
        public void SetError(Control control, string errorText) { SetError(control, errorText, ErrorType.Default); }
        public void SetError(Control control, string errorText, ErrorType errorType)
        {
            if (string.IsNullOrEmpty(errorText) || errorType == ErrorType.None) errors.Remove(control);
            else errors[control] = Tuple.Create(errorText, errorType);
            // In this stub the standard WinForms icon appears for every error type other than
            // None. DevExpress shows a different icon for each ErrorType.
            provider.SetError(control, errorType == ErrorType.None ? string.Empty : errorText ?? string.Empty);
        }
        public string GetError(Control control) { Tuple<string, ErrorType> e; return errors.TryGetValue(control, out e) ? e.Item1 : string.Empty; }
        public ErrorType GetErrorType(Control control) { Tuple<string, ErrorType> e; return errors.TryGetValue(control, out e) ? e.Item2 : ErrorType.None; }
        public void ClearErrors() { foreach (var c in errors.Keys.ToList()) provider.SetError(c, string.Empty); errors.Clear(); }
        protected override void Dispose(bool disposing) { if (disposing) provider.Dispose(); base.Dispose(disposing); }
    }
}
