// Stand-in for the maker's framework: the layout (columns, sorting, filter) a view currently uses.
using Allalio.Bf;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.Mvc
{
    public static class MvcViewLayoutExtensions
    {
        /// <summary>The context the view's layouts are kept under (the view's creation context).</summary>
        public static object LayoutContext(this IMvcBaseView view)
        {
            return view == null ? null : view.ContextName ?? string.Empty;
        }

        /// <summary>The layout of the view's configuration item for the view's context.</summary>
        public static ICfgTableViewLayout CurrentLayout(this IMvcBaseView view)
        {
            return view == null || view.ViewInfo == null ? null : view.ViewInfo.CurrentLayout(view.LayoutContext());
        }
    
        /// <summary>True when the view is shown in a window with a menu bar standing in for the ribbon.</summary>
        public static bool IsRibbon(this IMvcBaseView view)
        {
            var template = view == null ? null : view.Template as Allalio.Bf.Client.Mvc.Host.MvcTemplate;
            return template != null && template.FormService is Allalio.Bf.Client.Mvc.Common.MvcRibbonForm;
        }
    }
}
