/*
 * When the detail view of a new file record initialises, asks the user to pick a file and fills
 * the record's name, small image and data from it before the view is shown. Cancelling the dialog,
 * or an IOException while reading the file, throws MvcBreakCreateViewException, which ends
 * creation of the view. The wait indicator is suppressed for the dialog and restored in a finally
 * block, so it comes back on success, cancel and error alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.FilePathControl;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
  [MvcController]
  public class BfcDetailViewFileInitController : MvcBaseDetailViewController
  {
    private static readonly string pData = ReflectOn<IDBfFile>.GetPropertyName(i => i.Data);
    private static readonly string pName = ReflectOn<IDBfFile>.GetPropertyName(i => i.Name);
    private static readonly string pSmallImage = ReflectOn<IDBfFile>.GetPropertyName(i => i.SmallImage);

    [Inject]
    public IMvcMessagingService MessagingService { get; set; }

    [Inject]
    public IMvcTimerManager TimerManager { get; set; }

    [Inject]
    public IMvcDetailViewGeneralController DetailViewGeneralController { get; set; }

    [Inject]
    public IMvcViewInputFieldValuesParameter InputFieldValuesParameter { get; set; }

    [Subscribe(MvcEventKeys.DoDetailView_InitData)]
    private void DoDetailView_InitData(object sender, System.EventArgs ea)
    {
      // Existing records open without the dialog.
      if (!DetailViewGeneralController.IsNew) return;

      MessagingService.SuppressWait();
      try
      {
        string fileName = "";
        // The validator returns false for an existing file larger than the configured maximum
        // size, after showing that limit; on true it records the chosen path in fileName.
        if (!MvcRepositoryItemFilePathEdit.ShowOpenFileDialog(null, null, i =>
        {
          if (System.IO.File.Exists(i) && new FileInfo(i).Length > Configuration.DatabaseSettings().MaxFileSize)
          {
            // The limit is divided by 1048576, so a MaxFileSize of 5242880 bytes is reported as 5
            // megabytes.
            MessagingService.ShowLocalizedError("InvalidFileSizeFileSize", Configuration.DatabaseSettings().MaxFileSize / 1048576);
            return false;
          }
          fileName = i;
          return true;
        }))
          throw new MvcBreakCreateViewException();
        try
        {
          // Values are stored in the injected parameter's InitialFieldValues, keyed by the
          // property names resolved above.
          Dictionary<object, object> initValues = InputFieldValuesParameter.InitialFieldValues;
          initValues[pName] = Path.GetFileName(fileName);
          var img = AllalioImageValue.Empty;
          // InitFileData returns the file bytes and hands a small image to the callback; img stays
          // AllalioImageValue.Empty unless the callback runs.
          byte[] bytes = BfFileAddDetailViewDataObject.InitFileData(fileName, i => img = i);
          initValues[pSmallImage] = img;
          initValues[pData] = bytes;
        }
        catch (IOException e)
        {
          MessagingService.ShowError(e);
          // A read failure is shown to the user and then ends creation, like a cancelled dialog.
          throw new MvcBreakCreateViewException();
        }
      }
      finally
      {
        MessagingService.RestoreWait();
      }
    }

    private class Checker : IChecker
    {
      #region IChecker Members

      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches to file-edit detail views, except while their layout is being edited.
        return view.IsNotInLayoutEditMode() && view.ViewInfo.IsViewDetail<IDBFileEditDetailView>();
      }

      #endregion
    }
  }
}
