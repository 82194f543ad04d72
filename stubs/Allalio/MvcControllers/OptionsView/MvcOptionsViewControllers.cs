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

    /// <summary>An option page over a data object of type T: DoLoad fills it from the settings, DoSave writes them back.</summary>
    public class MvcBaseOptionsViewController<T> : MvcBaseController, IMvcOptionsSubViewSaveLoadSupport where T : class
    {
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
}
