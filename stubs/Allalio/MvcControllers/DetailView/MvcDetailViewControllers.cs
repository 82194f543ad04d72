// Stand-in for the maker's framework: detail-view controllers (edit one data object: state, save, cancel) and their model.
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using System.Windows.Forms;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>
    /// The state of a detail view. It lives in Allalio.Bf.Client.Mvc because the programs use it from files that import
    /// only that namespace (and Mvc.Controllers, not Mvc.Controllers.DetailView).
    /// </summary>
    public enum MvcDetailViewState
    {
        None,
        NothingInitialized,
        Creating,
        Create,
        Empty,
        DataInitialized,
        AdditionalDataLoading,
        View,
        Preview,
        Read,
        Readonly,
        ViewRecord,
        VisibledAndLocked,
        ShowInput,
        SearchObject,
        Edit,
        EditPlain,
        EditWithNoLocking,
        Editing,
        EditingStarted,
        BeginEdit,
        SingleEdit,
        MultiEdit,
        New,
        AddNewItem,
        InsertRow,
        CopyNew,
        SingleCopyNew,
        MultiCopyNew,
        EntityCreate,
        Data,
        Reinit,
        Cancel,
        Closed,
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.DetailView
{
    /// <summary>The editing state of a detail view, seen by the view's other controllers.</summary>
    public interface IMvcDetailViewGeneralController
    {
        MvcDetailViewState State { get; }
        bool IsNew { get; }
        bool Modified { get; }
        bool ManualUpdateGeneralViews { get; set; }
        bool ManualUpdateOwnerViewScope { get; set; }
    }

    /// <summary>The caption strip above a detail view.</summary>
    public interface IMvcDetailViewCaptionInfo
    {
        string Caption { get; set; }
        bool CaptionVisible { get; set; }
        bool ButtonVisible { get; set; }
        string ButtonText { get; set; }
    }

    /// <summary>A template part that holds several detail templates at once.</summary>
    public interface IMvcMultipleTemplateControlSocket
    {
        bool HideImageIfEmpty { get; set; }
        string DefaultCaption { get; set; }
        /// <summary>Text shown under the empty socket.</summary>
        string UnderText { get; set; }
    }

    /// <summary>The values a caller asked a detail view to hand back after saving.</summary>
    public class MvcDetailViewResult
    {
        public MvcDetailViewResult()
        {
            RequestedResultsFieldValues = new Dictionary<object, object>();
        }

        public object RequestedResultsFieldValues { get; set; }
        public bool Processed { get; set; }
    }

    public class MvcAdditionalViewCanActivateEventArgs : EventArgs
    {
        public MvcAdditionalViewCanActivateEventArgs(object focusedDataObject, object[] selectedDataObjects, bool isNew)
        {
            FocusedDataObject = focusedDataObject;
            SelectedDataObjects = selectedDataObjects;
            IsNew = isNew;
            CanActivate = new MvcBoolList();
        }

        public object FocusedDataObject { get; private set; }
        public object[] SelectedDataObjects { get; private set; }
        public bool IsNew { get; private set; }
        public MvcBoolList CanActivate { get; private set; }
    }

    /// <summary>The result columns of a select over rows of T.</summary>
    public class MvcSelectFields<T>
    {
        readonly List<BfdQueryField> fields = new List<BfdQueryField>();

        public IEnumerable<BfdQueryField> Fields
        {
            get { return fields; }
        }

        public MvcSelectFields<T> Field(BfdQueryField field)
        {
            fields.Add(field);
            return this;
        }

        public MvcSelectFields<T> Field(Expression<Func<T, object>> property)
        {
            fields.Add(BfdQueryField.Create(property));
            return this;
        }
    }

    /// <summary>Base of controllers that work on a detail view.</summary>
    public class MvcBaseDetailViewController : MvcBaseController
    {
        public new IMvcDetailView View
        {
            get { return base.View as IMvcDetailView; }
        }

        /// <summary>
        /// Selects the given fields of the rows the view edits (its selected objects) from the table of T (the view's table for
        /// a row type of the view's entity) and hands the
        /// result to onResult: at most top rows (0 for all), only distinct ones when distinct is set.
        /// </summary>
        protected void SimpleSelectData<T>(Func<MvcSelectFields<T>, MvcSelectFields<T>> fields, Action<BfdSelectQueryResult> onResult, int top, bool distinct, string itemName = null)
        {
            var columns = fields(new MvcSelectFields<T>()).Fields;
            var ids = EditedIds();
            // rows of the view's own entity are read from its table
            var rowType = View.ViewInfo.RowType();
            var table = rowType != null && typeof(T).IsAssignableFrom(rowType) && View.ViewInfo.IsEntityItemDefined() ? View.ViewInfo.EntityItemInfo().TableInfo.MetaName : AllalioMetaNameAttribute.GetMetaName(typeof(T));
            var cmd = new BfdCommandSelectQuery(table, columns, new InOperator("Id", ids))
            {
                Distinct = distinct,
                TopReturnedRecords = top > 0 ? top : -1,
                Tag = itemName,
            };
            // without a handler the result sets up the view's item of the field the default way (DefaultSetupItem of the
            // controller, as the multiple-edit processors have it)
            var setup = onResult != null ? null : GetType().GetMethod("DefaultSetupItem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, new[] { typeof(string), typeof(BfdSelectQueryResult), typeof(int) }, null);
            Scope.Get<IBfcConnection>().AddCommand(cmd, r =>
            {
                if (onResult != null)
                    onResult(r as BfdSelectQueryResult);
                else if (setup != null)
                    foreach (var field in columns)
                        setup.Invoke(this, new object[] { itemName ?? field.Name, r, columns.ToList().IndexOf(field) });
            });
        }

        /// <summary>Keys of the objects the view edits.</summary>
        object[] EditedIds()
        {
            var p = Scope == null ? null : Scope.Services.OfType<IMvcViewInputFocusedSelectedParameter>().FirstOrDefault();
            var objects = p == null ? null : (p.SelectedObjects != null && p.SelectedObjects.Length > 0 ? p.SelectedObjects : new[] { p.FocusedObject });
            return (objects ?? new object[0]).Where(o => o != null).Select(o =>
            {
                var prop = o.GetType().GetProperty("Id");
                return prop == null ? o : prop.GetValue(o, null);
            }).ToArray();
        }
    }

    /// <summary>Base of controllers of the additional (side) detail views of a view.</summary>
    public class MvcBaseAdditionalDetailViewActionsController : MvcBaseController
    {
        /// <summary>True for additional views whose owner view suits this controller.</summary>
        protected static bool IsBaseAttachableToView(IMvcBaseView view)
        {
            return view != null && view.IsAdditionalView();
        }

        protected virtual bool IsOwnerViewValid(IMvcBaseView ownerView)
        {
            return ownerView != null && !ownerView.IsDisposed;
        }
    }

    /// <summary>
    /// Drives a detail view: its state (view, edit, new ...), saving and cancelling. Derived controllers write the data
    /// in DoSave and roll back in DoCancel.
    /// </summary>
    public class MvcBaseDetailViewGeneralController : MvcBaseController, IMvcDetailViewGeneralController
    {
        MvcDetailViewState state = MvcDetailViewState.None;
        bool isInSaving;

        [Inject, Optional]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject, Optional]
        public IMvcDataObjectTrackingService TrackingService { get; set; }

        [Inject, Optional]
        public IMvcViewInputDetailInitialStateParameter InputDetailInitialStateParameter { get; set; }

        [Inject, Optional]
        public IMvcViewInputFieldValuesParameter InputFieldValuesParameter { get; set; }

        [Inject, Optional]
        public IMvcViewInputFocusedSelectedParameter InputFocusedSelectedObjectsParameter { get; set; }

        [Inject, Optional]
        public IMvcViewDataRefreshingActionController ViewDataRefreshingActionController { get; set; }

        [Inject, Optional]
        public MvcDetailTemplateActionsController BottomActionsController { get; set; }

        [Inject, MvcAction("Detail view", "Previous", Keys.Control | Keys.PageUp)]
        public MvcSimpleAction ActionPrev { get; set; }

        [Inject, MvcAction("Detail view", "Next", Keys.Control | Keys.PageDown)]
        public MvcSimpleAction ActionNext { get; set; }

        public new IMvcDetailView View
        {
            get { return base.View as IMvcDetailView; }
        }

        /// <summary>The data object the view edits.</summary>
        public object DataRow
        {
            get { return View == null ? null : View.DataRow; }
        }

        public IMvcDetailViewCaptionInfo DetailViewCaption
        {
            get { return View == null || View.Template == null ? null : View.Template.Services.Service<IMvcDetailViewCaptionInfo>(); }
        }

        /// <summary>Values a caller asked for; null when nobody asked.</summary>
        public MvcDetailViewResult DetailViewResult { get; set; }

        /// <summary>Views updated together with this one after saving.</summary>
        protected IEnumerable<IMvcBaseView> syncUpdateViews
        {
            get
            {
                var owner = View == null ? null : View.OwnerView;
                return owner == null ? new IMvcBaseView[0] : new[] { owner };
            }
        }

        public bool ManualUpdateGeneralViews { get; set; }
        public bool ManualUpdateOwnerViewScope { get; set; }
        public bool NeedCheckModifiedBeforeClose { get; set; }
        public bool NextPrevEnabled { get; set; }

        protected bool IsInSaving
        {
            get { return isInSaving; }
        }

        public MvcDetailViewState State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;
                var prev = state;
                state = value;
                DoStateChanged(prev);
            }
        }

        /// <summary>True while the view makes a new object: its state, or the state it was opened in, is a new one, or it was
        /// opened to add a new object (MvcEditActionKind.AddNew).</summary>
        public virtual bool IsNew
        {
            get
            {
                var p = InputDetailInitialStateParameter;
                return IsNewState(state) || (state != MvcDetailViewState.Closed && ((p != null && IsNewState(p.InitialState))
                    || (View != null && View.InputParameters().Parameters.Contains(MvcEditActionKind.AddNew))));
            }
        }

        static bool IsNewState(MvcDetailViewState value)
        {
            {
                switch (value)
                {
                    case MvcDetailViewState.New:
                    case MvcDetailViewState.Create:
                    case MvcDetailViewState.Creating:
                    case MvcDetailViewState.EntityCreate:
                    case MvcDetailViewState.AddNewItem:
                    case MvcDetailViewState.InsertRow:
                    case MvcDetailViewState.CopyNew:
                    case MvcDetailViewState.SingleCopyNew:
                    case MvcDetailViewState.MultiCopyNew:
                        return true;
                }
                return false;
            }
        }

        public virtual bool Modified
        {
            get
            {
                var m = DataRow as IAllalioModifiedObject;
                return m != null && m.Modified;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            NeedCheckModifiedBeforeClose = true;
            State = GetInitialState();
            // the view knows what it shows (its input parameters) when it is first activated
            MvcControllerEvents.Subscribe<MvcFirstEventEventArgs>(this, MvcEventKeys.ViewActivate, (s, e) => { if (e.FirstEvent) DoInitDetailView(); });
            // the user's changes (not the loading of the data) start editing
            MvcControllerEvents.Subscribe<AllalioObjectPropertyChangedEventArgs>(this, MvcEventKeys.DataObjectTrackingPropertyChanged, (s, e) =>
            {
                var view = View as Allalio.Bf.Client.Mvc.Host.MvcBaseView;
                if (view != null && !view.IsViewUpdating) DoDataObjectTrackingPropertyChanged(s, e);
            });
            // a view closed while editing drops the edit
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.ViewClosed, (s, e) =>
            {
                if (state == MvcDetailViewState.Edit || state == MvcDetailViewState.EditWithNoLocking) DoCancel(state);
                state = MvcDetailViewState.Closed;
            });
            SetupSimpleAction(ActionPrev, (s, e) => MoveTo(false), (s, e) => UpdateActionEnable(s, CanMove(false)));
            SetupSimpleAction(ActionNext, (s, e) => MoveTo(true), (s, e) => UpdateActionEnable(s, CanMove(true)));
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.Actions_OK_Execute, (s, e) => Save());
            // a data object whose class declares an IsNew of its own (not one built for a row) learns whether the view makes it
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.DataUpdateDirect, (s, e) =>
            {
                var row = DataRow as Allalio.Components.DataObject.AllalioBaseDataObject;
                var isNew = row == null ? null : row.GetType().GetProperty("IsNew", typeof(bool));
                if (isNew != null && isNew.CanWrite && !isNew.DeclaringType.Assembly.IsDynamic) isNew.SetValue(row, IsNew, null);
            });
            // the OK of a modal window: the window closes itself once the data is saved
            MvcControllerEvents.Subscribe<CancelEventArgs>(this, MvcEventKeys.MvcEditActionsController_Saving, (s, e) => e.Cancel = !Save(true));
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.Actions_Cancel_Execute, (s, e) => CancelEdit());
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.Actions_OK_Update, (s, e) => DoDetailTemplate_ApplyUpdate(s, e));
        }

        IMvcGridView OwnerGrid
        {
            get { return View == null ? null : View.OwnerView as IMvcGridView; }
        }

        bool CanMove(bool next)
        {
            var grid = OwnerGrid;
            if (!NextPrevEnabled || grid == null || Modified)
                return false;
            var current = grid.GetFocusedDataObject();
            return current != null && (next ? grid.CanNext(current) : grid.CanPrev(current));
        }

        /// <summary>Shows the next (or previous) row of the owner grid in this view.</summary>
        void MoveTo(bool next)
        {
            if (!CanMove(next))
                return;
            var grid = OwnerGrid;
            var target = next ? grid.GetNextObject(grid.GetFocusedDataObject()) : grid.GetPrevObject(grid.GetFocusedDataObject());
            if (target == null)
                return;
            var key = target.GetType().GetProperty("Id") == null ? target : target.GetType().GetProperty("Id").GetValue(target, null);
            grid.SetFocus(key);
            if (InputFocusedSelectedObjectsParameter != null)
            {
                InputFocusedSelectedObjectsParameter.FocusedObject = key;
                InputFocusedSelectedObjectsParameter.SelectedObjects = new[] { key };
            }
            if (ViewUpdatingStrategy != null)
                ViewUpdatingStrategy.Update(View);
        }

        /// <summary>Starts editing (from the view state); false when the view cannot be edited now.</summary>
        public bool BeginEdit(bool updateView)
        {
            if (state == MvcDetailViewState.Closed || state == MvcDetailViewState.Readonly)
                return false;
            return DoBeginEditByEditSubView(updateView);
        }

        protected virtual MvcDetailViewState GetInitialState()
        {
            var p = InputDetailInitialStateParameter;
            if (p != null && p.InitialState != MvcDetailViewState.None)
                return p.InitialState;
            return MvcDetailViewState.Edit;
        }

        protected virtual void DoInitDetailView()
        {
        }

        protected virtual void DoStateChanged(MvcDetailViewState? prevState)
        {
        }

        protected virtual void DoBeginEditByPropertyChanged()
        {
            if (state == MvcDetailViewState.View || state == MvcDetailViewState.Preview)
                State = MvcDetailViewState.Edit;
        }

        protected virtual bool DoBeginEditByEditSubView(bool updateView)
        {
            DoBeginEditByPropertyChanged();
            return true;
        }

        protected virtual void DoDataObjectTrackingPropertyChanged(object o, AllalioObjectPropertyChangedEventArgs ea)
        {
            if (state == MvcDetailViewState.View || state == MvcDetailViewState.Preview)
                DoBeginEditByPropertyChanged();
        }

        /// <summary>The Apply action of the detail template: saves and keeps editing.</summary>
        protected virtual void DoDetailTemplate_ApplyUpdate(object sender, EventArgs e)
        {
            var action = sender as MvcBaseAction;
            if (action != null)
                action.Enabled.SetItemValue(ThisClassId, Modified);
        }

        /// <summary>Checks before saving; false stops the save.</summary>
        protected virtual bool DoSaving(bool continueEdit)
        {
            // the row's own rules: a row with errors is not saved, and they are shown
            var row = DataRow as Allalio.Components.DataObject.AllalioBaseDataObject;
            if (row == null)
                return true;
            row.Validate(GetString);
            // an entity's required fields (items that allow no empty value) need one
            if (View.ViewInfo.IsEntityItemDefined() && View.ViewInfo.IsDetailViewSingleEdit())
                foreach (var item in View.ViewInfo.Items().Items().Where(i => !i.Hidden && !i.AllowNull && !i.ReadOnly))
                {
                    var value = row.Get(item.Name, false);
                    if (value == null || Equals(value, string.Empty) || (value is AllalioLookupValue && ((AllalioLookupValue)value).IsEmpty))
                        row.ErrorInfoContainer.Add(item.Name, GetString("PropertyShouldBeNotEmpty"));
                }
            if (!row.ErrorInfoContainer.IsHasAnyError)
                return true;
            if (MessagingService != null)
                MessagingService.ShowError(string.Join(Environment.NewLine, row.ErrorInfoContainer.PropertyNames.Select(i => i + ": " + row.ErrorInfoContainer[i])));
            return false;
        }

        /// <summary>Writes the data.</summary>
        protected virtual void DoSave(bool continueEdit)
        {
        }

        /// <summary>The state after a successful save.</summary>
        protected virtual MvcDetailViewState DoSaved(bool continueEdit)
        {
            var m = DataRow as IAllalioModifiedObject;
            if (m != null)
                m.Modified = false;
            return continueEdit ? MvcDetailViewState.Edit : MvcDetailViewState.Closed;
        }

        protected virtual SaveExceptionResult DoSaveError(Exception ex)
        {
            return View != null && ProcessingValidationException(View, ex) ? SaveExceptionResult.Handled : SaveExceptionResult.NotHandled;
        }

        /// <summary>Rolls back the edit that started in fromState.</summary>
        protected virtual void DoCancel(MvcDetailViewState fromState)
        {
        }

        /// <summary>The id the owner view focuses after this view closes.</summary>
        protected virtual object DetermineFocusedIdForOwnerView()
        {
            return InputFocusedSelectedObjectsParameter == null ? null : InputFocusedSelectedObjectsParameter.FocusedObject;
        }

        /// <summary>Saves; closes the view unless continueEdit. False when nothing was saved.</summary>
        public bool Save(bool continueEdit = false, bool silent = false)
        {
            if (isInSaving || !DoSaving(continueEdit))
                return false;
            // the edits not sent yet go first
            var view = View as Allalio.Bf.Client.Mvc.Host.MvcBaseView;
            if (view != null) view.InPacket(() => view.Publish(MvcEventKeys.PrepareDataUpdate, EventArgs.Empty));
            isInSaving = true;
            try
            {
                // the save's commands go in one packet to the view's database
                if (view != null) view.InPacket(() => DoSave(continueEdit));
                else DoSave(continueEdit);
                State = DoSaved(continueEdit);
                // the owner view shows what was saved
                if (!ManualUpdateOwnerViewScope && View != null && View.OwnerView != null && ViewUpdatingStrategy != null)
                    ViewUpdatingStrategy.Update(View.OwnerView);
            }
            catch (Exception ex)
            {
                // a save the user cancelled (in a question of the save) ends without a message
                if (ex is OperationCanceledException)
                    return false;
                if (DoSaveError(ex) != SaveExceptionResult.Handled)
                {
                    if (silent || MessagingService == null)
                        throw;
                    MessagingService.ShowError(ex);
                }
                return false;
            }
            finally
            {
                isInSaving = false;
            }
            if (State == MvcDetailViewState.Closed)
                CloseBySelf();
            return true;
        }

        /// <summary>Drops the edit; closes the view when close is true.</summary>
        public void CancelEdit(bool close = true)
        {
            var from = state;
            DoCancel(from);
            var m = DataRow as IAllalioModifiedObject;
            if (m != null)
                m.Modified = false;
            if (close)
            {
                State = MvcDetailViewState.Closed;
                CloseBySelf();
            }
            else
                State = MvcDetailViewState.View;
        }

        protected void CloseBySelf()
        {
            NeedCheckModifiedBeforeClose = false;
            if (View != null && !View.IsDisposed)
                View.Close();
        }

        /// <summary>Sets a property of the edited data object by name.</summary>
        protected void SetFieldValue(string name, object value)
        {
            var row = DataRow;
            var p = row == null ? null : row.GetType().GetProperty(name);
            if (p != null && p.CanWrite)
                p.SetValue(row, value, null);
        }

        protected bool TryGetFieldValue<T>(string name, out T value)
        {
            value = default(T);
            var row = DataRow;
            var p = row == null ? null : row.GetType().GetProperty(name);
            if (p == null || !p.CanRead)
                return false;
            var v = p.GetValue(row, null);
            if (v is T)
            {
                value = (T)v;
                return true;
            }
            return v == null && !typeof(T).IsValueType;
        }

        /// <summary>Handler for the connection's error event while the view is active: ends a running save.</summary>
        protected void Connection_ErrorProcessing(object sender, EventArgs e)
        {
            isInSaving = false;
        }

        /// <summary>Shows a validation error of a detail view to the user; false for other exceptions.</summary>
        public static bool ProcessingValidationException(IMvcDetailView view, Exception e)
        {
            if (e == null || !(e is ArgumentException || e.GetType().Name.IndexOf("Validat", StringComparison.Ordinal) >= 0))
                return false;
            var messaging = view == null || view.Scope == null ? null : view.Scope.Get<IMvcMessagingService>();
            if (messaging != null)
                messaging.ShowError(e);
            else
                System.Windows.Forms.MessageBox.Show(e.Message);
            return true;
        }
    }
}
