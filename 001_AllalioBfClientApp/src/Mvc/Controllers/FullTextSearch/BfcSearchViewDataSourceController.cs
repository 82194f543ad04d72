/*
 * Loads full-text search results into a grid data source in pages of at most 30 rows and draws
 * each row's highlighted content in the row preview. On every ViewUpdated event DoUpdateDataSource
 * either appends the next page or reloads from the start, then sends a search-by-query command.
 * Its callback updates AllLoaded, CurrentResultsCount, PrcessesResultsCount and IsNewSearch, and
 * it stores any error message, which the NewViewInit handler shows once as a warning. Setting a
 * different SearchText marks a new search and resets the processed count.
 */
using System;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.FullTextSearch;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Controls.HightlightEdit;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch
{
	[MvcController]
	public class BfcSearchViewDataSourceController : MvcBaseDataSourceController, IBfcSearchViewParameters
	{
		public const int INT_FetchSize = 30;

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		protected override Type BaseDataObjectType
		{
			get
			{
				return typeof (BfdViewSearchResultRow);
			}
		}

		private IMvcGridView GridView
		{
			get
			{
				return (IMvcGridView) View;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			GridView.ControlGridView.MeasurePreviewHeight += ControlGridView_MeasurePreviewHeight;
			GridView.ControlGridView.CustomDrawRowPreview += ControlGridView_CustomDrawRowPreview;
		}

		void ControlGridView_MeasurePreviewHeight(object sender, DevExpress.XtraGrid.Views.Grid.RowHeightEventArgs e)
		{
			// ViewContent has an empty chunk array as its fallback, so the height is measured even
			// when no content is given.
			AllalioHightlightEditPainter.CalcGridPreviewHeight<IBfdBaseViewSearchResultRow>(sender, e, i => i.With(k => k.ViewContent, new AllalioStringChunk[0]));
		}

		void ControlGridView_CustomDrawRowPreview(object sender, DevExpress.XtraGrid.Views.Base.RowObjectCustomDrawEventArgs e)
		{
			AllalioHightlightEditPainter.CustomDrawGridRowPreview<IBfdBaseViewSearchResultRow>(sender, e, i => i.With(k => k.ViewContent, new AllalioStringChunk[0]));
		}

		[Subscribe(MvcEventKeys.ViewUpdated)]
		private void DoUpdateDataSource(object sender, EventArgs ea)
		{
			int startRecord = 0;
			int count = INT_FetchSize;
			bool clear = true;

			// Appends a page when the same search still has more known results than rows shown.
			// For example, with CurrentResultsCount 45 and 30 rows shown, it fetches min(15, 30) =
			// 15 rows, starting at the server's processed-result count rather than at the row
			// count.
			if (!IsNewSearch && !AllLoaded && DataSource.Count < CurrentResultsCount)
			{
				startRecord = PrcessesResultsCount;
				count = Math.Min(CurrentResultsCount - DataSource.Count, INT_FetchSize);
				clear = false;
			}
			else if (!IsNewSearch)
			{
				startRecord = 0;
				PrcessesResultsCount = 0;
				count = CurrentResultsCount;

				if (count == 0) 
					count = INT_FetchSize;

				clear = true;
			}

			Connection.AddCommand(new BfdCommandSearchByQuery(SearchText, startRecord, count, true), r =>
			{
				BfdFullTextSearchResult data = (BfdFullTextSearchResult)r;
				object[] loadData = data.Data;
				FillDataSourceFromSerializableData(loadData, clear);
				// A short page marks the end: asking for 30 rows and getting 12 sets AllLoaded.
				AllLoaded = loadData.Length < count;
				CurrentResultsCount = DataSource.Count;
				IsNewSearch = false;
				// Adds up the server's loaded-result count, which becomes the start of the next
				// appended page.
				PrcessesResultsCount += data.LoadedResultsCount;
				lastErrorMessage = data.ErrorMessage;
			});
		}

		/// <summary>
		/// Holds the error from the last search result until the NewViewInit handler shows it.
		/// </summary>
		private string lastErrorMessage;

		[Subscribe(MvcEventKeys.NewViewInit)]
		private void DoViewUpdated(object sender, EventArgs ea)
		{
			if (lastErrorMessage.IsNullOrEmpty())
			{
				return;
			}

			MessagingService.ShowWarning(GetString("InvalidSearchQuery"), lastErrorMessage);

			// Cleared so the same warning is not shown again.
			lastErrorMessage = string.Empty;
		}

		protected bool IsNewSearch { get; private set; }

		private string searchText;

		public string SearchText
		{
			get
			{
				return searchText;
			}
			set
			{
				// Only a different text resets the paging state; assigning the same text leaves it
				// unchanged.
				if (searchText != value)
				{
					searchText = value;
					IsNewSearch = true;
					PrcessesResultsCount = 0;
				}
			}
		}

		public int PrcessesResultsCount { get; private set; }

		public int CurrentResultsCount { get; set; }

		public bool AllLoaded { get; set; }

		/// <summary>
		/// Attaches this controller only to grid views whose rows are IBfdViewSearchResultRow.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return view.ViewInfo.IsViewGrid<IBfdViewSearchResultRow>();
			}
		}

		[Subscribe(MvcEventKeys.XtraGridView_GetCaption)]
		private void DoView_GetCaption(object sender, GetCaptionEventArgs ea)
		{
			if (SearchText.IsNullOrEmpty())
			{
				return;
			}

			// The caption names the query, cut to 100 characters, and the handled flag stops other
			// captions from being used.
			ea.ViewCaption = GetString("ResultsForQuery").FormatEx(SearchText).Cut(100);
			ea.HandledViewCaption = true;
		}
	}
}
