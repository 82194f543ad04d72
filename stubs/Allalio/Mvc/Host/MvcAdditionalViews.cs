// Stand-in for the maker's framework: additional views of a window (panes under the main view, hidden until shown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Client.Mvc.Configuration;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcAdditionalView : IMvcAdditionalView
    {
        private readonly Control pane;

        public MvcAdditionalView(IMvcBaseView view, Control pane)
        {
            View = view;
            this.pane = pane;
        }

        public ICfgView ViewInfo { get { return View.ViewInfo; } }
        public IMvcBaseView View { get; private set; }

        public bool AdditionalViewVisible
        {
            get { return pane.Visible; }
            set
            {
                if (pane.Visible == value) return;
                pane.Visible = value;
                var v = View as MvcBaseView;
                if (value && v != null) v.Activate();
            }
        }
    }

    /// <summary>The additional views of a template, docked under its view; created from the configuration on first use.</summary>
    public class MvcAdditionalViewService : IMvcAdditionalViewService
    {
        private readonly MvcTemplate template;
        private readonly List<MvcAdditionalView> views = new List<MvcAdditionalView>();

        public MvcAdditionalViewService(MvcTemplate template) { this.template = template; }

        public IEnumerable<IMvcAdditionalView> Views { get { return views; } }

        public IMvcAdditionalView FindView<T>()
        {
            var found = views.FirstOrDefault(v => v.ViewInfo != null && v.ViewInfo.IsViewOf<T>());
            if (found != null) return found;
            var owner = template.View;
            var info = owner.ViewInfo == null ? null : MvcConfigurationSearch.FindNode<ICfgView>(owner.ViewInfo.Configuration, v => v.IsViewOf<T>());
            return info == null ? null : Add(info);
        }

        public void ActivateAdditionalView(string viewName)
        {
            var view = views.FirstOrDefault(v => v.ViewInfo != null && v.ViewInfo.ViewName == viewName);
            if (view == null) return;
            view.AdditionalViewVisible = true;
            ((MvcBaseView)view.View).MakeViewFocused();
        }

        private MvcAdditionalView Add(ICfgView info)
        {
            var strategy = template.View.Kernel.Get<IMvcViewCreatingStrategy>() as MvcViewCreatingStrategy;
            if (strategy == null) return null;
            var view = strategy.Build(info, MvcGeneralTemplateComponents.Control, template.View, string.Empty, null);
            view.IsAdditional = true;
            view.ParentView = template.View;
            var pane = new Panel { Dock = DockStyle.Bottom, Height = 180, Visible = false };
            var control = ((MvcTemplate)view.Template).TemplateControl;
            control.Dock = DockStyle.Fill;
            pane.Controls.Add(control);
            template.TemplateControl.Controls.Add(pane);
            var additional = new MvcAdditionalView(view, pane);
            views.Add(additional);
            return additional;
        }
    }
}
