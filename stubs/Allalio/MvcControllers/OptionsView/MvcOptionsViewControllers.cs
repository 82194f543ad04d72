// Stand-in for the maker's framework: option pages (a detail view over an options data object loaded from and saved to settings).
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration.RibbonBar;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.Mvc.Controllers.OptionsView
{
    /// <summary>A part of the options window that loads, checks and saves its own settings.</summary>
    public interface IMvcOptionsSubViewSaveLoadSupport
    {
        /// <summary>False stops saving.</summary>
        bool SavingOptions();
        void SaveOptions();
        void LoadOptions();
        void ValidateOptions(AllalioErrorInfoContainer errorInfo);
        void CancelOptions();
    }

    /// <summary>The ribbon of the main window, which shows the favourite views.</summary>
    public interface IMvcRibbonActionContainer
    {
        void SetFavoriteViews(BfFavoriteViewItem[] views);
    }

    /// <summary>An option page over a data object of type T: DoLoad fills it from the settings, DoSave writes them back. The
    /// options view's data object implements T.</summary>
    public class MvcBaseOptionsViewController<T> : MvcBaseController, IMvcOptionsSubViewSaveLoadSupport, NewDataSource.IMvcDataObjectOptionsProvider where T : class
    {
        public System.Collections.Generic.IEnumerable<Allalio.Components.DataObject.AllalioPropertyInfo> AdditionalProperties { get { return new Allalio.Components.DataObject.AllalioPropertyInfo[0]; } }
        public System.Collections.Generic.IEnumerable<System.Type> AdditionalViewInterfaces { get { return new System.Type[0]; } }
        public System.Collections.Generic.IEnumerable<System.Type> AdditionalDataInterfaces { get { return new[] { typeof(T) }; } }

        /// <summary>The options data object the page edits.</summary>
        public T DataRow
        {
            get
            {
                var view = View as IMvcDetailView;
                return view == null ? null : view.DataRow as T;
            }
        }

        protected virtual void DoLoad(T optionsDataRow)
        {
        }

        protected virtual void DoSave(T optionsDataRow)
        {
        }

        protected virtual void DoValidate(T dataRow, AllalioErrorInfoContainer errorInfo)
        {
        }

        protected virtual void DoCancel(T optionsDataRow)
        {
        }

        public virtual bool SavingOptions()
        {
            return true;
        }

        public void SaveOptions()
        {
            if (DataRow != null)
                DoSave(DataRow);
        }

        public void LoadOptions()
        {
            if (DataRow != null)
                DoLoad(DataRow);
        }

        public void ValidateOptions(AllalioErrorInfoContainer errorInfo)
        {
            if (DataRow != null)
                DoValidate(DataRow, errorInfo);
        }

        public void CancelOptions()
        {
            if (DataRow != null)
                DoCancel(DataRow);
        }
    }

    /// <summary>
    /// The data of an options view: one data object with the interfaces of its option pages, which load it from their
    /// settings when the view is read; in the admin window it is saved (Save / Reset) through the pages.
    /// </summary>
    [MvcController]
    public class MvcOptionsViewDataSourceController : MvcBaseCustomObjectDataSourceController<Allalio.Components.DataObject.AllalioBaseDataObject>,
        Allalio.Bf.Client.AdminView.Controllers.DetailView.IBfcAdminDetailViewStoreService
    {
        private System.Collections.Generic.IEnumerable<IMvcOptionsSubViewSaveLoadSupport> Pages
        {
            // the options view's own pages and those of its sub views (lists of options)
            get { return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<IMvcOptionsSubViewSaveLoadSupport>(System.Linq.Enumerable.SelectMany(View.WithSubViews(), v => ((Allalio.Bf.Client.Mvc.Host.MvcBaseView)v).Controllers))); }
        }

        private Allalio.Components.DataObject.AllalioBaseDataObject Row
        {
            get { return DataSource.Count == 0 ? null : (Allalio.Components.DataObject.AllalioBaseDataObject)DataSource[0]; }
        }

        protected override void RefreshData()
        {
            if (DataSource.Count == 0) DataSource.Add(CreateNewDataObject());
        }

        public override void Initialize()
        {
            base.Initialize();
            MvcControllerEvents.Subscribe<System.EventArgs>(this, MvcEventKeys.ViewDataUpdated, (s, e) =>
            {
                foreach (var page in Pages) page.LoadOptions();
                Modified = false;
                // the editors show the loaded values
                ((Allalio.Bf.Client.Mvc.Host.MvcBaseView)View).SetDataSource(ViewDataSource);
            });
            // the OK of the options window: the pages check their values (the errors are shown) and save them
            MvcControllerEvents.Subscribe<System.ComponentModel.CancelEventArgs>(this, MvcEventKeys.MvcEditActionsController_Saving, (s, e) =>
            {
                e.Cancel = Row == null || !Saving() || !Validate();
                if (Row != null && Row.ErrorInfoContainer.IsHasAnyError && MessagingService != null)
                    MessagingService.ShowError(string.Join(System.Environment.NewLine, System.Linq.Enumerable.Select(Row.ErrorInfoContainer.PropertyNames, i => Row.ErrorInfoContainer[i])));
                if (!e.Cancel) Save();
            });
        }

        [Ninject.Core.Inject, Ninject.Core.Optional]
        public Allalio.Bf.Client.Mvc.Services.IMvcMessagingService MessagingService { get; set; }

        private string loaded;

        /// <summary>The values of the data object (its properties are plain fields: a change is seen by comparing).</summary>
        private string Values()
        {
            var row = Row;
            return row == null ? null : string.Join("|", System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<System.ComponentModel.PropertyDescriptor>(
                System.ComponentModel.TypeDescriptor.GetProperties(row)), p => p.Name == "Modified" ? null : System.Convert.ToString(p.GetValue(row))));
        }

        public bool Saving() { return System.Linq.Enumerable.All(Pages, i => i.SavingOptions()); }

        public void Save()
        {
            foreach (var page in Pages) page.SaveOptions();
        }

        public bool Validate()
        {
            Row.ErrorInfoContainer.ResetAllErrors();
            foreach (var page in Pages) page.ValidateOptions(Row.ErrorInfoContainer);
            return !Row.ErrorInfoContainer.IsHasAnyError;
        }

        /// <summary>The pages' values are read from the settings again.</summary>
        public void Cancel()
        {
            foreach (var page in Pages) page.CancelOptions();
            foreach (var page in Pages) page.LoadOptions();
        }

        public bool Modified
        {
            get { return Row != null && (Row.Modified || Values() != loaded); }
            set
            {
                if (Row == null || value) return;
                Row.Modified = false;
                loaded = Values();
            }
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.ViewKind() == Allalio.Bf.Configuration.Views.BfViewKind.PopupWindow;
            }
        }
    }
}
