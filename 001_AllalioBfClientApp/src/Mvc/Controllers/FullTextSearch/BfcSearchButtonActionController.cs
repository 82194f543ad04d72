/*
 * Adds a search text box with a button to client-app views and to the full-text search result
 * grid. On a result grid the box shows that grid's current query, and running a search reloads the
 * same grid with the new text. On any other view it switches to the result grid and passes the
 * query in as an input parameter. Empty queries are refused with a notification and change
 * nothing.
 */
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.MessageBroker.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.FullTextSearch;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using System;
using Allalio.Bf.Configuration.Views;

namespace Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch
{
  [MvcController()]
  public class BfcSearchButtonActionController : MvcBaseController
  {
    [MvcAction("General", "Search", Keys.F3, Flags = MvcActionFlags.SearchEdit), AllalioImage("Search"), Inject]
    public MvcTextButtonAction ActionSearch { get; set; }

    [Inject]
    public IMvcViewUpdatingStrategy ViewUpdatingStrategy {get; set;}

    [Inject]
    public IBfcConnection Connection { get; set; }

    [Inject]
    public IMvcMessagingService MessagingService { get; set; } 

    #region Initialize
    public override void Initialize()
    {
      base.Initialize();

      // The update handler runs along with execute, so the box text is refreshed from the view
      // each time actions are updated.
      SetupTextButtonAction(ActionSearch, actionSearch_Execute, actionSearch_Update);
      //задается установка строки поиска справа
      ActionSearch.AlignRight = true;
      ActionSearch.InitialWidth = 300;
    }

    [SubscribeAttribute(MvcEventKeys.ViewInitialized)]
    void DoView_Initialized(object sender, EventArgs ea)
    {
      // When a view finishes initializing, the box is prefilled from that view's search
      // parameters.
      ActionSearch.NextText = View.FindService<IBfcSearchViewParameters>().With(i => i.SearchText, string.Empty);
    }

    /// <summary>
    /// A result grid shows its stored query; every other view shows an empty box.
    /// </summary>
    void actionSearch_Update(object sender, EventArgs e)
    {
      ((MvcTextButtonAction)sender).NextText = View.ViewInfo.IsViewGrid<IBfdViewSearchResultRow>() ? View.GetService<IBfcSearchViewParameters>().SearchText : string.Empty;
    }

    void actionSearch_Execute(object o, EventArgs ea)
    {
      var newText = ActionSearch.NewText;
      // An empty query stops here, so no view is reloaded or opened.
      if (newText.IsNullOrEmpty())
      {
        MessagingService.ShowLocalizedNotification("YouNeedToFillNotEmptySearchingQuery");
        return;
      }
      //таким образом проверяется, что этот экшн уже присутствует на единственном открытом гриде со строками результата поиска,
      //и с этим гридом нужно сделать только update
      if (View.ViewInfo.IsViewGrid<IBfdViewSearchResultRow>())
      {
        // The new text is stored inside the update strategy's callback, so the grid reloads with
        // it instead of a second grid being opened.
        ViewUpdatingStrategy.Update(View, () => { View.GetService<IBfcSearchViewParameters>().SearchText = ActionSearch.NewText; }, false, null);
      }
        //в противном случае нужно найти грид контрола результатов поиска и открыть его с параметрами
      else
      {
        // The new result grid receives the query through its input parameters rather than through
        // this view's service.
        View.SwitchToView<IBfdViewSearchResultRow>(BfViewKind.Grid,
          v => v.GetService<IMvcViewInputParameters>().ProcessParameter<IBfcSearchViewParameters>(p => p.SearchText = ActionSearch.NewText));
      }
    }

    #endregion

    private class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches to any view under the client application template, and to result grids under
        // any template.
        return BfcApplication.IsClientApp(template) || view.ViewInfo.IsViewGrid<IBfdViewSearchResultRow>();
      }
    }
  }
}
