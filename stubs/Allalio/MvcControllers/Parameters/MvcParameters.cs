// Stand-in for the maker's framework: per-view input and refreshing parameters that the view's controllers share.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Dtl.Data;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Mvc.Controllers.Parameters
{
    /// <summary>Gives a caller the parameter object of type T that the view holds, if it holds one.</summary>
    public interface IMvcViewInputParameters
    {
        void ProcessParameter<T>(Action<T> action) where T : class;
    }

    public interface IMvcViewInputDetailInitialStateParameter
    {
        MvcDetailViewState InitialState { get; set; }
    }

    public interface IMvcViewInputFieldValuesParameter
    {
        Dictionary<object, object> InitialFieldValues { get; }
    }

    public interface IMvcViewInputFocusedSelectedParameter
    {
        object FocusedObject { get; set; }
        object[] SelectedObjects { get; set; }
    }

    public interface IMvcRefreshingFieldsParameters
    {
        BfdQueryField[] Fields { get; }
        void Add(BfdQueryField field);
        void AddSafe(BfdQueryField field);
        void RemoveAt(int index);
        void Clear();
    }

    public interface IMvcRefreshingFilterParameters
    {
        CriteriaOperator HardFilter { get; set; }
    }

    public interface IMvcRefreshingTableMetaNameParameters
    {
        string TableMetaName { get; set; }
    }

    public interface IMvcRefreshingLiteModeParameters
    {
        bool UseLiteRefreshingMode { get; set; }
    }

    public interface IMvcRefreshingFocuseSelectParameters
    {
        object NewFocusId { get; set; }
        object NewSelectionIds { get; set; }
    }

    public interface IMvcViewDataRefreshingActionController
    {
        MvcSimpleAction ActionRefresh { get; }
    }

    public interface IMvcImageSupport
    {
        Image Image { get; set; }
    }

    /// <summary>
    /// Holds every input and refreshing parameter of a view; attached to each view, so the view's controllers get it
    /// injected for any of the parameter interfaces.
    /// </summary>
    [MvcController(MvcControllerFlags.AttachForced)]
    public class MvcViewParametersController : MvcBaseController, IMvcViewInputParameters, IMvcViewInputDetailInitialStateParameter, IMvcViewInputFieldValuesParameter,
        IMvcViewInputFocusedSelectedParameter, IMvcRefreshingFieldsParameters, IMvcRefreshingFilterParameters,
        IMvcRefreshingTableMetaNameParameters, IMvcRefreshingLiteModeParameters, IMvcRefreshingFocuseSelectParameters,
        Allalio.Bf.Client.Mvc.Controllers.NewDataSource.IMvcDataRefreshingParameters
    {
        readonly List<BfdQueryField> fields = new List<BfdQueryField>();
        readonly Dictionary<object, object> initialFieldValues = new Dictionary<object, object>();

        public override void Initialize()
        {
            base.Initialize();
            if (View != null)
                View.InputParameters().Add(this);
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.ViewDataUpdateStart, (o, e) =>
            {
                // Each refresh collects its fields and filter again.
                fields.Clear();
                HardFilter = null;
            });
        }

        /// <summary>Calls action with the parameter object of type T: this one, or the view's controllers that hold such parameters.</summary>
        public void ProcessParameter<T>(Action<T> action) where T : class
        {
            var self = this as T;
            if (self != null)
            {
                action(self);
                return;
            }
            if (Scope == null)
                return;
            foreach (var s in Scope.Services.OfType<T>().ToArray())
                action(s);
        }

        public MvcDetailViewState InitialState { get; set; }
        public Dictionary<object, object> InitialFieldValues { get { return initialFieldValues; } }
        public object FocusedObject { get; set; }
        public object[] SelectedObjects { get; set; }

        public BfdQueryField[] Fields { get { return fields.ToArray(); } }
        public void Add(BfdQueryField field) { fields.Add(field); }
        public void AddSafe(BfdQueryField field)
        {
            if (field != null && !fields.Contains(field))
                fields.Add(field);
        }
        public void RemoveAt(int index) { fields.RemoveAt(index); }
        public void Clear() { fields.Clear(); }

        public CriteriaOperator HardFilter { get; set; }

        /// <summary>The filter every query of the view applies.</summary>
        public CriteriaOperator CalcHardFilter()
        {
            return HardFilter;
        }
        public string TableMetaName { get; set; }
        public bool UseLiteRefreshingMode { get; set; }
        public object NewFocusId { get; set; }
        public object NewSelectionIds { get; set; }
    }

    /// <summary>Thrown while a view is being created to stop its creation quietly.</summary>
    public class MvcBreakCreateViewException : Exception
    {
        public MvcBreakCreateViewException() : base("View creation was stopped.") { }
    }

    public class MvcAllowSingleDetailViewInplaceModeEventArgs : EventArgs
    {
        public MvcAllowSingleDetailViewInplaceModeEventArgs(bool allow) { Allow = allow; }
        public bool Allow { get; set; }
    }

    public static class MvcViewStateMask
    {
        /// <summary>Views in a state below this one are not attached to their control yet.</summary>
        public const MvcViewState AttachedCreated = MvcViewState.Empty;
    }
}
