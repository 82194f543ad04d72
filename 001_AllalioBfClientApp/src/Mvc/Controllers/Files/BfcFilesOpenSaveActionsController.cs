/*
 * Provides Open File and Save File actions for grids of file entities and for entity-link grids
 * whose linked entity is a file. Both actions share one enablement rule, CanOpenFile, based on the
 * focused row, and TryGetFileValues turns that row into an entity id and a default name. Opening
 * sends a BfdCommandGetFile over the connection and, from its callback, sets a 1 ms timer that
 * hands the returned name, id and bytes to the file watcher. Saving first asks for a target path,
 * then sends the same command and writes the returned bytes there.
 */
using System;
using System.Windows.Forms;
using Ninject.Core;
using Allalio.Bf.Client.Ext.Utils;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Components.Data;
using Allalio.Dtl;
using System.IO;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Configuration;
using Allalio.Configuration;
using Ninject.Core.Infrastructure;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
  [MvcController, 
   System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance","CA1812:AvoidUninstantiatedInternalClasses")]
  public class BfcFilesOpenSaveActionsController : MvcBaseController, IBfcFilesOpenSaveActionsController
  {
    #region Injections
    [Inject] public IMvcTimerManager TimerManager { get; set; }

    [Inject] public IBfcConnection Connection { get; set; }

    [Inject] public IBfcFileWatcher FileWatcher { get; set; } 
    #endregion

    #region Actions
    [Inject, AllalioImage("file_open"), MvcAction("General view commands", "Open File")]
    public MvcSimpleAction ActionOpenFile { get; set; }

    [AllalioImage("save_to_disk"), MvcAction("General view commands", "Save File..."), Inject]
    public MvcSimpleAction ActionSaveFile { get; set; } 
    #endregion

    #region Инициализация
    public override void Initialize()
    {
      base.Initialize();

      SetupSimpleAction(ActionOpenFile, DoActionOpenFile_Execute, DoActionOpenFile_Update);

      SetupSimpleAction(ActionSaveFile, DoActionSaveFile_Execute, DoActionSaveFile_Update);
    }

    /// <summary>
    /// Attaches the controller only outside layout editing, and only to file grids or entity-link
    /// grids.
    /// </summary>
    private class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.IsNotInLayoutEditMode() && (view.ViewInfo.IsViewGrid<IDBfFile>() || view.ViewInfo.IsViewOf<IDBfEntityLinkGridView>());
      }
    } 
    #endregion

    #region DoActionOpenFile

    public bool CanOpenFile
    {
      get
      {
        // The hard cast assumes a table view; without a focused row neither action can run.
        var view = (IMvcTableView)View;
        if (!view.HasFocusedValue())
        {
          return false;
        }

        var dataObject = view.GetFocusedDataObject();
        return IsCanOpenFile(dataObject);
      }
    }

    public bool IsCanOpenFile(object dataObject)
    {
      if (dataObject is IDBfFile)
      {
        return true;
      }

      if (dataObject is IDBfEntityLinkGridView)
      {
        //проверяем, что связанная сущность является IDBfFile
        var linkedEntityView = ((IMvcBaseView)View).ViewInfo.Configuration.FindEntityInfoByMetaName(((IDBfEntityLinkGridView)dataObject).EntityMetaName);
        // A link row qualifies only if the configuration resolves its EntityMetaName to an entity
        // of file type; an unknown name gives null and so false.
        if (linkedEntityView != null && linkedEntityView.Is<IDBfFile>())
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// On a file grid the action stays visible but disabled while no row is focused; on a link grid
    /// it appears only when the focused link points to a file.
    /// </summary>
    void DoActionOpenFile_Update(object sender, EventArgs e)
    {
      ((MvcBaseAction)sender).Enabled[ThisClassId] = CanOpenFile;

      ((MvcBaseAction)sender).Visible[ThisClassId] = CanOpenFile || View.ViewInfo.IsViewGrid<IDBfFile>();
    }

    bool TryGetFileValues(out Guid entityId, out string defaultfileName)
    {
      entityId = Guid.Empty;
      defaultfileName = string.Empty;

      if (!((IMvcTableView)View).HasFocusedValue())
      {
        return false;
      }

      return TryGetFileValues(((IMvcTableView)View).GetFocusedDataObject(), out entityId, out defaultfileName);
    }

    /// <summary>
    /// A file row gives its own EntityId and Name, a link row gives the linked entity's id and
    /// title, and any other object returns false with Guid.Empty and an empty name.
    /// </summary>
    static bool TryGetFileValues(object focusedObject, out Guid entityId, out string defaultfileName)
    {
      entityId = Guid.Empty;
      defaultfileName = string.Empty;

      if (focusedObject is IDBfFile)
      {
        var file = (IDBfFile)focusedObject;
        entityId = file.EntityId;
        defaultfileName = file.Name;
      }
      else if (focusedObject is IDBfEntityLinkGridView)
      {
        //LinkedEntity
        var mainIEntityView = (IDBfEntityLinkGridView)focusedObject;
        entityId = mainIEntityView.LinkedEntityId;
        defaultfileName = mainIEntityView.EntityTitle;
      }
      else
      {
        return false;
      }
      return true;
    }

    void DoActionOpenFile_Execute(object sender, EventArgs e)
    {
      if (!((IMvcTableView)View).HasFocusedValue())
      {
        return;
      }
      var focusedObject = ((IMvcTableView)View).GetFocusedDataObject();
      this.OpenFile(focusedObject);
    }

    public void OpenFile(object dataObject)
    {
      Guid entityId;
      string defaultfileName;
      // This path does not consult IsCanOpenFile; any file row or link row proceeds to the
      // request.
      if (!TryGetFileValues(dataObject, out entityId, out defaultfileName))
      {
        return;
      }

      OpenFile(entityId, Configuration, Connection);
    }

    /// <summary>
    /// Static so it works without a controller instance: the timer manager and file watcher are
    /// resolved from the kernel inside the callback, and the command result travels to the timer as
    /// its state. A new Guid string names each timer, so repeated calls never reuse a name.
    /// </summary>
    public static void OpenFile(Guid entityId, IAllalioConfiguration configuration, IBfcConnection connection)
    {
      connection.WrapSendCommand(configuration.DatabaseId(), ctx => ctx.AddCommand(new BfdCommandGetFile(entityId), result =>
        AllalioAppKernel.Kernel.Get<IMvcTimerManager>().SetTimer(Guid.NewGuid().ToString(), 1 /*ms*/, r =>
        {
          AllalioAppKernel.Kernel.Get<IBfcFileWatcher>().OpenFile(((BfdFileData)r).FileName, entityId, ((BfdFileData)r).Data);
        }, result)));
    } 

    #endregion

    #region DoActionSaveFile 
    /// <summary>
    /// Uses the same enablement and visibility rule as the Open File action.
    /// </summary>
    private void DoActionSaveFile_Update(object sender, EventArgs e)
    {
      ((MvcBaseAction)sender).Enabled[ThisClassId] = CanOpenFile;

      ((MvcBaseAction)sender).Visible[ThisClassId] = CanOpenFile || View.ViewInfo.IsViewGrid<IDBfFile>();
    }

    void DoActionSaveFile_Execute(object sender, EventArgs e)
    {
      Guid entityId;
      string defaultFileName;

      if (!TryGetFileValues(out entityId, out defaultFileName))
      {
        return;
      }

      string fileName = string.Empty;
      // CheckFileExists off allows a new file name, while CheckPathExists still requires an
      // existing folder.
      using (var dlg = new System.Windows.Forms.SaveFileDialog
      {
        CheckFileExists = false,
        CheckPathExists = true,
        FileName = defaultFileName,
        DefaultExt = Path.GetExtension(defaultFileName)
      })
      {
        //Если расширение указано - ставим фильтр на тип файла
        if (dlg.DefaultExt.IsNotEmpty())
        {
            // A default name ending in .pdf gives the filter "*.pdf|*.pdf", so only that type is
            // listed; a name without an extension sets no filter.
            dlg.Filter = "*{0}|*{0}".FormatEx(Path.GetExtension(defaultFileName));
            dlg.FilterIndex = 0;
        }
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          fileName = dlg.FileName;
        }
      }

      // Cancelling the dialog leaves the name empty, so no command is sent.
      if (fileName.IsNullOrEmpty())
      {
        return;
      }

      Connection.WrapSendCommand(Configuration.DatabaseId(), ctx => ctx.AddCommand(new BfdCommandGetFile(entityId),
        result =>
        {
          var data = ((BfdFileData)result).Data;
          // WriteAllBytes creates the chosen file or overwrites an existing one with the returned
          // bytes.
          File.WriteAllBytes(fileName, data);
        }));
    } 
    #endregion
  }
}
