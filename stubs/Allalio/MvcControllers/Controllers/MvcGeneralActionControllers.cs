// Stand-in for the maker's framework: general action controllers of the views and the main window (refresh, about/exit, language, status texts).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers
{
    /// <summary>Refresh action of a view: reads the view's data again.</summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class MvcViewDataRefreshingActionController : MvcBaseController, IMvcViewDataRefreshingActionController
    {
        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject, MvcAction("View", "Refresh", Keys.F5)]
        public MvcSimpleAction ActionRefresh { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionRefresh, (s, e) => ViewUpdatingStrategy.Update(View));
        }
    }

    /// <summary>About and exit actions of the main window.</summary>
    [MvcController]
    public class MvcMainFormGeneralActionController : MvcBaseController
    {
        [Inject, MvcAction("General", "About")]
        public MvcSimpleAction ActionAbout { get; set; }

        [Inject, MvcAction("General", "Exit", Keys.Alt | Keys.F4)]
        public MvcSimpleAction ActionExit { get; set; }

        [Inject, MvcAction("General", "Exit")]
        public MvcSimpleAction ActionExitTray { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionAbout, DoAbout);
            SetupSimpleAction(ActionExit, DoExit);
            SetupSimpleAction(ActionExitTray, DoExit);
        }

        void DoAbout(object sender, EventArgs e)
        {
            var name = Application.ProductName;
            MessageBox.Show("{0} {1}".FormatWith(name, Application.ProductVersion), GetString("About"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Closes the program's main window (which ends the program), else the active window.</summary>
        void DoExit(object sender, EventArgs e)
        {
            var main = Allalio.Bf.Client.Mvc.Templates.MvcFormService.MainForm;
            var form = main != null && !main.Form.IsDisposed ? main.Form : Form.ActiveForm;
            if (form != null && form.IsMdiChild)
                form = form.MdiParent;
            if (form != null)
                form.Close();
            else
                Application.Exit();
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    /// <summary>Chooses the language of the user interface.</summary>
    [MvcController]
    public class MvcLanguageController : MvcBaseController
    {
        [Inject, MvcAction("General", "Language")]
        public MvcChoiceAction ActionLanguageSelect { get; set; }

        /// <summary>The program's local settings, which keep the language (else only this run switches).</summary>
        [Inject, Optional]
        public Allalio.Bf.Client.Mvc.Configuration.IMvcLocalApplicationConfiguration LocalConfiguration { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupChoiceAction(ActionLanguageSelect, (s, e) =>
            {
                var culture = e.Item.Value as CultureInfo;
                if (culture == null) return;
                if (LocalConfiguration != null)
                    LocalConfiguration.SetLanguage(culture.Name);
                else
                    Allalio.Bf.Client.Configuration.BfcConfigurationHelper.SetThreadLanguage(culture.Name);
                foreach (var item in ActionLanguageSelect.Items) item.Checked = item == e.Item;
            });
            // the languages of the program's texts, and the one in use
            var current = Thread.CurrentThread.CurrentUICulture;
            foreach (var culture in new[] { current, CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("ru-RU") }.Distinct())
                ActionLanguageSelect.AddItem(culture, culture.NativeName).Checked = culture.Equals(current);
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    /// <summary>Status-bar text telling where the program is connected.</summary>
    [MvcController]
    public class BfcMainFormTitleController : MvcBaseController
    {
        [Inject, Optional]
        public IBfcConnection Connection { get; set; }

        [Inject, MvcAction("General", "ConnectionInfo")]
        public MvcTextButtonAction ActionConnectionInfoText { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupTextButtonAction(ActionConnectionInfoText, null, (s, e) =>
                ActionConnectionInfoText.Caption = Connection != null && Connection.Connected
                    ? "{0}:{1}".FormatWith(Connection.Host, Connection.Port)
                    : GetString("NotConnected"));
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    /// <summary>Status-bar parts that show a running wait (marquee, progress, text); hidden while nothing runs.</summary>
    [MvcController]
    public class MvcWaitPresenterRxController : MvcBaseController
    {
        [Inject, MvcAction("Wait", "Wait")]
        public MvcSimpleAction ActionMarqueeProgressBar { get; set; }

        [Inject, MvcAction("Wait", "Progress")]
        public MvcSimpleAction ActionProgressBar { get; set; }

        [Inject, MvcAction("Wait", "WaitText")]
        public MvcTextButtonAction ActionWaitText { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionMarqueeProgressBar, null, (s, e) => UpdateActionVisible(s, false));
            SetupSimpleAction(ActionProgressBar, null, (s, e) => UpdateActionVisible(s, false));
            SetupTextButtonAction(ActionWaitText, null, (s, e) => UpdateActionVisible(s, false));
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsMainView();
            }
        }
    }

    static class MvcControllersStringExtensions
    {
        internal static string FormatWith(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
