// Stand-in for the maker's framework: template kinds, the result of creating a view and the main form service.
using System;
using System.Drawing;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Common;

namespace Allalio.Bf.Client.Mvc.Templates
{
    [Flags]
    public enum MvcGeneralTemplateComponents
    {
        None = 0, Form = 1, Control = 1 << 1, MainView = 1 << 2, ObjectActionListEditor = 1 << 3, FullInfo = 1 << 4,
        General_AllStandard_Buttons = 1 << 5, IntegratedAdminGrid = 1 << 6, IntegratedTreeList = 1 << 7,
        IntegratedSearchControls = 1 << 8, IntegratedAdminTabControl = 1 << 9, IntegratedAdminSplitContainer = 1 << 10
    }

    /// <summary>The views made by one CreateView call.</summary>
    public class MvcCreatedViews
    {
        public MvcCreatedViews(IMvcBaseView mainView, Action<MvcCreatingStrategyUpdateKind> update)
        {
            MainView = mainView;
            this.update = update;
        }

        private readonly Action<MvcCreatingStrategyUpdateKind> update;

        public IMvcBaseView MainView { get; private set; }

        public void Update(MvcCreatingStrategyUpdateKind kind)
        {
            if (update != null) update(kind);
        }
    }

    /// <summary>A top-level window of the program.</summary>
    public interface IMvcFormService
    {
        Form Form { get; }
        MvcTemplateControl TemplateControl { get; set; }
        bool IsMinimized { get; }
        FormBorderStyle FormBorderStyle { get; set; }
        bool MinimizeBox { get; set; }
        bool MaximizeBox { get; set; }
        event EventHandler WindowClosed;
        event Action<MvcWindowMessage> Message;
        void SetupMainForm();
        void LoadPosition();
        void SavePosition();
        void SetIconFromImage(Image image);
    }

    /// <summary>A window message seen by a form service.</summary>
    public class MvcWindowMessage
    {
        public MvcWindowMessage(Message m) { Message = m.Msg; WParam = m.WParam; LParam = m.LParam; HWnd = m.HWnd; }
        public int Message { get; private set; }
        public IntPtr WParam { get; private set; }
        public IntPtr LParam { get; private set; }
        public IntPtr HWnd { get; private set; }
    }

    /// <summary>Keeps the main window of the program.</summary>
    public static class MvcFormService
    {
        public static IMvcFormService MainForm { get; set; }
        /// <summary>When set, the main window gets a tray icon.</summary>
        public static bool TrayIconEnabled { get; set; }
    }

    public interface IMvcDockPanelSupport { }
    public interface IMvcAdditionalViewSupport { }
    public interface IMvcAdditionalViewChecker { }
}

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>How a created view is brought up to date.</summary>
    [Flags]
    public enum MvcCreatingStrategyUpdateKind
    {
        None = 0, Update = 1, View = 1 << 1, Start = 1 << 2, Cache = 1 << 3, OnlyData = 1 << 4
    }
}
