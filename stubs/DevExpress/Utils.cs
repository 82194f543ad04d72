// Stand-in for DevExpress Utils, LookAndFeel and Skins: appearance and format holders, tooltips, image
// collections, the default look-and-feel (skin name) and skin colours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum ToolTipType { Default, Standard, SuperTip, Flyout }

    public class TextOptions
    {
        HorzAlignment hAlignment;
        VertAlignment vAlignment;
        WordWrap wordWrap;
        Trimming trimming;
        internal event EventHandler Changed;

        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; OnChanged(); } }
        public VertAlignment VAlignment { get { return vAlignment; } set { vAlignment = value; OnChanged(); } }
        public WordWrap WordWrap { get { return wordWrap; } set { wordWrap = value; OnChanged(); } }
        public Trimming Trimming { get { return trimming; } set { trimming = value; OnChanged(); } }

        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        public void Assign(TextOptions source)
        {
            hAlignment = source.hAlignment; vAlignment = source.vAlignment; wordWrap = source.wordWrap; trimming = source.trimming;
            OnChanged();
        }

        /// <summary>The matching WinForms content alignment (Default counts as near / centre).</summary>
        public ContentAlignment ToContentAlignment(ContentAlignment fallback)
        {
            if (hAlignment == HorzAlignment.Default && vAlignment == VertAlignment.Default) return fallback;
            int col = hAlignment == HorzAlignment.Center ? 1 : hAlignment == HorzAlignment.Far ? 2 : 0;
            int row = vAlignment == VertAlignment.Top ? 0 : vAlignment == VertAlignment.Bottom ? 2 : 1;
            var all = new[,] {
                { ContentAlignment.TopLeft, ContentAlignment.TopCenter, ContentAlignment.TopRight },
                { ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, ContentAlignment.MiddleRight },
                { ContentAlignment.BottomLeft, ContentAlignment.BottomCenter, ContentAlignment.BottomRight } };
            return all[row, col];
        }
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseImage { get; set; }
    }

    /// <summary>Holds the colours, font and text options of one painted element; setting a value also sets its Use flag.</summary>
    public class AppearanceObject
    {
        Font font;
        Color foreColor, backColor, backColor2, borderColor;
        readonly TextOptions textOptions = new TextOptions();
        readonly AppearanceOptions options = new AppearanceOptions();

        public AppearanceObject() { textOptions.Changed += (s, e) => { options.UseTextOptions = true; OnChanged(); }; }

        public event EventHandler Changed;

        /// <summary>The font set, or the default control font when none was set (never null).</summary>
        public Font Font
        {
            get { return font ?? Control.DefaultFont; }
            set { font = value; options.UseFont = value != null; OnChanged(); }
        }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; options.UseForeColor = !value.IsEmpty; OnChanged(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; options.UseBackColor = !value.IsEmpty; OnChanged(); } }
        public Color BackColor2 { get { return backColor2; } set { backColor2 = value; OnChanged(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; options.UseBorderColor = !value.IsEmpty; OnChanged(); } }
        public TextOptions TextOptions { get { return textOptions; } }
        public AppearanceOptions Options { get { return options; } }
        public Image Image { get; set; }

        internal bool HasFont { get { return font != null && options.UseFont; } }

        public Font GetFont() { return Font; }
        public Color GetForeColor() { return foreColor; }
        public Color GetBackColor() { return backColor; }

        public void Reset()
        {
            font = null; foreColor = backColor = backColor2 = borderColor = Color.Empty;
            options.UseFont = options.UseForeColor = options.UseBackColor = options.UseBorderColor = options.UseTextOptions = false;
            OnChanged();
        }

        public void Assign(AppearanceObject source)
        {
            if (source == null) return;
            font = source.font; foreColor = source.foreColor; backColor = source.backColor; backColor2 = source.backColor2; borderColor = source.borderColor;
            options.UseFont = source.options.UseFont; options.UseForeColor = source.options.UseForeColor; options.UseBackColor = source.options.UseBackColor;
            options.UseBorderColor = source.options.UseBorderColor;
            Image = source.Image;
            textOptions.Assign(source.textOptions);
            options.UseTextOptions = source.options.UseTextOptions;
            OnChanged();
        }

        protected virtual void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    /// <summary>How a value is turned into display text: a .NET format string and provider.</summary>
    public class FormatInfo
    {
        public FormatInfo() { FormatString = string.Empty; }
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; }
        public IFormatProvider Format { get; set; }
        public bool IsEmpty { get { return FormatType == FormatType.None && string.IsNullOrEmpty(FormatString) && Format == null; } }

        public virtual string GetDisplayText(object val)
        {
            if (val == null || val is DBNull) return string.Empty;
            var provider = Format ?? CultureInfo.CurrentCulture;
            if (string.IsNullOrEmpty(FormatString)) return Convert.ToString(val, provider);
            if (FormatString.Contains("{0")) return string.Format(provider, FormatString, val);
            var formattable = val as IFormattable;
            return formattable != null ? formattable.ToString(FormatString, provider) : Convert.ToString(val, provider);
        }

        public void Assign(FormatInfo source)
        {
            if (source == null) return;
            FormatType = source.FormatType; FormatString = source.FormatString; Format = source.Format;
        }

        public void Reset() { FormatType = FormatType.None; FormatString = string.Empty; Format = null; }
    }

    /// <summary>What a tooltip shows for an object under the mouse.</summary>
    public class ToolTipControlInfo
    {
        public ToolTipControlInfo() { }
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public ToolTipControlInfo(object obj, string text, string title) : this(obj, text) { Title = title; }
        public object Object { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public ToolTipType ToolTipType { get; set; }
        public bool ImmediateToolTip { get; set; }
        public Point ToolTipPosition { get; set; }
    }

    /// <summary>The images of an ImageCollection; Add returns the index of the new image.</summary>
    public class ImageCollectionImages : IEnumerable<Image>
    {
        readonly List<Image> images = new List<Image>();
        internal event EventHandler Changed;
        public int Count { get { return images.Count; } }
        public Image this[int index] { get { return images[index]; } }
        public int Add(Image image)
        {
            images.Add(image);
            if (Changed != null) Changed(this, EventArgs.Empty);
            return images.Count - 1;
        }
        public void Clear() { images.Clear(); if (Changed != null) Changed(this, EventArgs.Empty); }
        public IEnumerator<Image> GetEnumerator() { return images.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return images.GetEnumerator(); }
    }

    public class ImageCollection : Component
    {
        readonly ImageCollectionImages images = new ImageCollectionImages();
        ImageList imageList;

        public ImageCollection() { ImageSize = new Size(16, 16); images.Changed += (s, e) => { imageList = null; }; }
        public ImageCollection(IContainer container) : this() { if (container != null) container.Add(this); }

        public ImageCollectionImages Images { get { return images; } }
        public Size ImageSize { get; set; }
        public int AddImage(Image image) { return images.Add(image); }

        /// <summary>The images as a WinForms image list (rebuilt after the collection changes).</summary>
        public ImageList ToImageList()
        {
            if (imageList != null) return imageList;
            imageList = new ImageList { ImageSize = ImageSize, ColorDepth = ColorDepth.Depth32Bit };
            foreach (var img in images) imageList.Images.Add(img ?? new Bitmap(ImageSize.Width, ImageSize.Height));
            return imageList;
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>Describes an element being painted.</summary>
    public class ObjectInfoArgs
    {
        public Rectangle Bounds { get; set; }
        public Graphics Graphics { get; set; }
    }
}

namespace DevExpress.Utils.Commands
{
    /// <summary>The state a command shows and runs with.</summary>
    public interface ICommandUIState
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
        bool Checked { get; set; }
        object EditValue { get; set; }
    }

    public class DefaultCommandUIState : ICommandUIState
    {
        public DefaultCommandUIState() { Enabled = true; Visible = true; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool Checked { get; set; }
        public object EditValue { get; set; }
    }
}

namespace DevExpress.Utils.Design
{
    // The project only imports this namespace; nothing in it is called.
    internal static class DesignNamespaceMarker { }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    /// <summary>The application look-and-feel: it holds the skin name and tells listeners when it changes.</summary>
    public class UserLookAndFeel
    {
        static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();
        string skinName = "DevExpress Style";
        LookAndFeelStyle style = LookAndFeelStyle.Skin;

        public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }

        public event EventHandler StyleChanged;

        public string SkinName
        {
            get { return skinName; }
            set
            {
                if (skinName == value) return;
                skinName = value;
                OnStyleChanged();
            }
        }
        /// <summary>
        /// This returns the stored name whatever Style or UseDefaultLookAndFeel hold. In
        /// DevExpress, an instance that uses the default look-and-feel reports the default's active
        /// skin instead.
        /// </summary>
        public string ActiveSkinName { get { return skinName; } }
        public LookAndFeelStyle Style { get { return style; } set { if (style != value) { style = value; OnStyleChanged(); } } }
        public bool UseDefaultLookAndFeel { get; set; }
        public bool UseWindowsXPTheme { get; set; }

        public void SetSkinStyle(string skinName) { Style = LookAndFeelStyle.Skin; SkinName = skinName; }

        protected virtual void OnStyleChanged() { if (StyleChanged != null) StyleChanged(this, EventArgs.Empty); }
    }
}

namespace DevExpress.Skins
{
    using DevExpress.LookAndFeel;

    /// <summary>Named colours of the common skin elements.</summary>
    public static class CommonColors
    {
        public const string DisabledText = "DisabledText";
        public const string WindowText = "WindowText";
        public const string Window = "Window";
        public const string Control = "Control";
        public const string ControlText = "ControlText";
        public const string HighlightText = "HighlightText";
        public const string Highlight = "Highlight";
        public const string Critical = "Critical";
        public const string Warning = "Warning";
        public const string Information = "Information";
        public const string Question = "Question";
        public const string HotTrackedColor = "HotTrackedColor";
    }

    public class SkinColors
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { CommonColors.DisabledText, SystemColors.GrayText },
            { CommonColors.WindowText, SystemColors.WindowText },
            { CommonColors.Window, SystemColors.Window },
            { CommonColors.Control, SystemColors.Control },
            { CommonColors.ControlText, SystemColors.ControlText },
            { CommonColors.HighlightText, SystemColors.HighlightText },
            { CommonColors.Highlight, SystemColors.Highlight },
            { CommonColors.Critical, Color.Red },
            { CommonColors.Warning, Color.DarkOrange },
            { CommonColors.Information, Color.SteelBlue },
            { CommonColors.Question, SystemColors.HotTrack },
            { CommonColors.HotTrackedColor, SystemColors.HotTrack },
        };

        /// <summary>The named colour; unknown names give the window text colour.</summary>
        public Color this[string name]
        {
            get { Color c; return name != null && colors.TryGetValue(name, out c) ? c : SystemColors.WindowText; }
            set { colors[name] = value; }
        }
    }

    public class Skin
    {
        readonly SkinColors colors = new SkinColors();
        public Skin(string name) { Name = name; }
        public string Name { get; private set; }
        public SkinColors Colors { get { return colors; } }
    }

    public static class CommonSkins
    {
        static readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

        public static Skin GetSkin(UserLookAndFeel lookAndFeel)
        {
            string name = (lookAndFeel ?? UserLookAndFeel.Default).SkinName ?? string.Empty;
            lock (skins)
            {
                Skin skin;
                // Each new name gets a fresh Skin filled from the same system-based colour table
                // in SkinColors, so every skin gives the same colours in this stub. In DevExpress,
                // each skin supplies its own palette.
                if (!skins.TryGetValue(name, out skin)) skins[name] = skin = new Skin(name);
                return skin;
            }
        }
    }

    /// <summary>The skin names known to the application.</summary>
    public class SkinManager
    {
        static readonly SkinManager defaultManager = new SkinManager();
        readonly List<string> skinNames = new List<string>
        {
            "DevExpress Style", "DevExpress Dark Style", "Office 2010 Blue", "Office 2010 Black", "Office 2010 Silver",
            "Office 2013", "Seven Classic", "Visual Studio 2013 Light", "Visual Studio 2013 Dark", "Caramel", "Money Twins",
            "Lilian", "The Asphalt World", "Black", "Blue", "iMaginary", "Metropolis", "Metropolis Dark"
        };

        public static SkinManager Default { get { return defaultManager; } }
        public IList<string> SkinNames { get { return skinNames; } }
        /// <summary>
        /// Both methods do nothing in this stub. In DevExpress, they turn on skin painting of form
        /// borders and title bars; the second does so for MDI child forms as well.
        /// </summary>
        public static void EnableFormSkins() { }
        public static void EnableMdiFormSkins() { }
        public void RegisterSkin(string name) { if (!skinNames.Contains(name)) skinNames.Add(name); }
    }
}
