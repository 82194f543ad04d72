// Stand-in for the maker's framework: base of the controllers that accept rows dragged onto their view.
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Views;

namespace Allalio.Bf.Client.Mvc.MvcUtils
{
    public abstract class MvcBaseDragDropController : MvcBaseController
    {
        /// <summary>True when the dragged rows may be dropped at (x, y) of this view.</summary>
        protected virtual bool CanDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e)
        {
            return false;
        }

        /// <summary>Drops the dragged rows at (x, y) of this view.</summary>
        protected virtual void DoDragDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y) { }

        /// <summary>Called by the host while rows are dragged over the view.</summary>
        public bool QueryDrop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y, MvcDragOverEventArgs e)
        {
            return CanDrop(additionalView, context, x, y, e);
        }

        /// <summary>Called by the host when rows are dropped on the view.</summary>
        public void Drop(IMvcAdditionalView additionalView, MvcDragDropContext context, int x, int y)
        {
            DoDragDrop(additionalView, context, x, y);
        }
    }
}
