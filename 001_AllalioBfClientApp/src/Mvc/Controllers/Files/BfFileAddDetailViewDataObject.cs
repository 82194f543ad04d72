/*
 * Holds the editable state of a file attachment being added or edited: a display name, a local
 * path, the file's bytes and a small icon. Name and FileName feed each other, each through
 * UpdateProperty with the same "Lock" key. A new name is copied into FileName, and picking an
 * existing path loads its bytes and icon and sets Name to the path's file part. The
 * fileNameChanged flag records whether a path was picked since initialization or the last name
 * edit, and DoValidate uses it to choose its checks. Configuration must be set before an existing
 * path is assigned or validation runs, since both read the size limit from it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Services;
using DevExpress.XtraEditors.DXErrorProvider;
using Ninject.Core.Infrastructure;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Bf.Client.Ext.Utils;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using AllalioAppKernel = Allalio.Components.AllalioAppKernel;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
  /// <summary>
  /// Класс, определяющий необходимую инфраструктуру для представления типа <see cref="IDBFileEditDetailView"/> 
  /// </summary>
  [Serializable]
  public class BfFileAddDetailViewDataObject : AllalioBaseDataObject, IAllalioConfigurationHolder
  {

    #region Конструкторы
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "info"), 
    System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "context")]
    protected BfFileAddDetailViewDataObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { } 
    protected BfFileAddDetailViewDataObject() : base() { }
	  #endregion
    
    #region OnGetObjectData
    /// <summary>
    /// Событие возникает при сериализации.
    /// </summary>
    /// <remarks>Переопределяет <see cref="AllalioBaseDataObject.GetObjectData"/>.</remarks>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      // Сохранение переменных базового класса
      base.GetObjectData(info, context);
    }
	  #endregion

    #region Initialize
    public override void Initialize()
    {
      // After the base setup the flag is cleared, so a freshly initialized object counts as having
      // no picked path.
      base.Initialize();

      #region CreateDocumentDetailDataObject.Initialize()
      // Инициализация начальных состояний ручных переменных:
      fileNameChanged = false;
      #endregion
    } 	   
	  #endregion 

    /// <summary>
    /// Площадка с интерфейсными свойствами для указанного типа <see cref="T:Bf.Configuration.DataModel.IDBFileEditDetailView"/>. 
    /// </summary>
    private IDBFileEditDetailView ViewRow { get { return (IDBFileEditDetailView)this; } }
    /// <summary>
    /// Площадка со свойствами доступа к вложениям для указанного типа <see cref="T:Bf.Configuration.DataModel.IDBfFile"/>. 
    /// </summary>
    private IDBfFile Row { get { return (IDBfFile)this; } }

    #region Name
    private string name;
    /// <summary>
    /// True only after FileName stored a new value and no later Name edit reset it; it gates both
    /// file checks in DoValidate.
    /// </summary>
    private bool fileNameChanged;
    /// <summary>
    /// Наименование
    /// </summary>
    [AllalioDataObjectProperty]
    public string Name
    {
      get { return name; }
      set
      {
        // Only a real change is copied into FileName, and the FileName setter sets the flag, so it
        // is cleared afterwards to keep a plain name edit from counting as a newly picked file.
        if (SetPropertyValue(() => Name, ref name, value)) {
          UpdateProperty("Lock", () => {            
            FileName = Name;
            fileNameChanged = false;
          });          
        }
      }
    }
    #endregion  

    #region FileName
    private string fileName;        
    /// <summary>
    /// Имя файла
    /// </summary>    
    public string FileName
    {
      get { return fileName; }
      set
      {
        // An existing file larger than the limit is rejected before anything is stored; the limit
        // is compared with FileInfo.Length, so it is in bytes. A path that does not exist skips
        // this check and never touches Configuration.
        if(File.Exists(value) && new FileInfo(value).Length > Configuration.DatabaseSettings().MaxFileSize)
        {
          // Integer division rounds down to whole units of 1,048,576 bytes: a limit of 15,728,640
          // gives 15, and 5,000,000 gives 4.
          var MaxFileSize = Configuration.DatabaseSettings().MaxFileSize / 1048576L;
          AllalioAppKernel.Kernel.Get<IMvcMessagingService>().ShowLocalizedError("InvalidFileSizeFileSize", MaxFileSize);
          SetError(() => FileName,
                   Configuration.GetStringValue("InvalidFileSizeFileSize").FormatEx(MaxFileSize),
                   ErrorType.Critical);
          RaisePropertyChanged(() => FileName);
          return;
        }
        // Reassigning the same path returns here, so the file is neither reloaded nor marked as
        // changed.
        if (!SetPropertyValue(() => FileName, ref fileName, value))
        {
          return;
        }
        fileNameChanged = true;

        // A missing path still counts as changed but clears the bytes and icon; DoValidate's
        // existence check then reports it.
        if (!File.Exists(FileName))
        {
          SmallImage = null;
          Data = null;
          return;
        }

        try
        {
          // The icon callback sets SmallImage before the bytes are read; Name then becomes the
          // file part of the path, so a path ending in report.pdf gives report.pdf.
          Data = InitFileData(FileName, i => SmallImage = i);
          UpdateProperty("Lock", () => Name = Path.GetFileName(FileName));
        }
        catch (IOException ex)
        {
          // GetFileData rethrows the unwrapped task failure, so a read error reaches this handler
          // as the IOException itself.
          SetError(() => FileName, ex.Message, ErrorType.Critical);
          SmallImage = null;
          Data = null;
        }
      }
    }

    /// <summary>
    /// Инициализируем картинку из файла
    /// </summary>
    public static byte[] InitFileData(string fileName, Action<AllalioImageValue> image)
    {
      try
      {
        // Icon failures other than OutOfMemoryException yield an image with no bitmap, so a file
        // without a usable icon still loads; out-of-memory is rethrown.
        image(new AllalioImageValue(Allalio.Components.Controls.AllalioIcons2.IconFromFile(fileName).ToBitmap()));
      }
      catch (Exception ex)
      {
        if (ex is OutOfMemoryException)
        {
          throw;
        }
        image(new AllalioImageValue(null));
      }
 
      return GetFileData(fileName);
    }

    /// <summary>
    /// Возвращает данные файла.
    /// </summary>
    public static byte[] GetFileData(string _fileName)
    {
      try
      {
        byte[] _data = null;
        // The read runs on a task while the UI thread waits in 50 ms slices and calls DoEvents
        // between them, so the window keeps processing messages; a 200 ms read takes about four
        // passes.
        var task = Task.Factory.StartNew(() => _data = File.ReadAllBytes(_fileName));

        // Disposing the wait scope ends the wait display even when Wait throws for a failed read.
        using (AllalioAppKernel.Kernel.Get<IMvcMessagingService>().BeginWait("LoadingFile", _fileName.CutCenter(40)))
        {
          while (!task.Wait(50))
          {
            System.Windows.Forms.Application.DoEvents();
          }
        }

        return _data;
      }
      catch (AggregateException ex)
      {
        //Каждое прерывание в задачах оборачивается в исключение,
        //нужно закинуть оригинальные ексепшны с тем же стэком
        ex.PreserveStackTrace();
        // The first inner exception is rethrown with its stack kept, so callers can catch the
        // original type, as the FileName setter does for IOException.
        var newEx = ex.InnerExceptions[0];
        newEx.PreserveStackTrace();
        throw newEx;
      }
    }
    #endregion

    #region SmallImage
    private AllalioImageValue smallImage;
    /// <summary>
    /// Маленькая картинка   
    /// </summary>
    [AllalioDataObjectProperty]
    public AllalioImageValue SmallImage
    {
      get { return smallImage; }
      set { SetPropertyValue(() => SmallImage, ref smallImage, value); }
    }
    #endregion

    #region Data
    private byte[] data;
    /// <summary>
    /// Данные
    /// </summary>
    [AllalioDataObjectProperty]
    public byte[] Data
    {
      get { return data; }
      set { SetPropertyValue(() => Data, ref data, value); }
    }
    #endregion

    #region IsNew
    private bool isNew;
    /// <summary>
    /// Признак создания нового элемента.
    /// </summary>
    [AllalioDataObjectProperty]
    public bool IsNew
    {
      get { return isNew; }
      set { SetPropertyValue(() => IsNew, ref isNew, value); }
    }
    #endregion

    /// <summary>
    /// Режим редактирования.
    /// </summary>
    public bool EditMode { get { return !IsNew; } }

    bool IsDataValid(long maxFileSize)
    {
      // && binds tighter than ||: stored data on the row passes alone; otherwise Data must be
      // loaded and at most maxFileSize bytes, so with a limit of 1,000 a 1,001-byte Data fails.
      return Row.IsDataExists || Data != null && Data.LongLength <= maxFileSize;
    }

    #region DoValidate
    /// <summary>
    /// Метод непосредственной проверки корректности введенных значений 
    /// </summary>
    /// <param name="errorInfo">Перечень ошибок разбракованных по свойствам объектов</param>
    /// <param name="localizator">Делегат локализатора</param>
    protected override void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
    {
      base.DoValidate(errorInfo, localizator);
      // The first check passes when no new path was picked and the item is in edit mode or already
      // has data, or when FileName is an existing file; a new item with no path fails, as
      // File.Exists returns false for null.
      long maxFileSize = Configuration.DatabaseSettings().MaxFileSize;
      #region BfdFileAddDetailViewDataObject.DoValidate
      
      // Более точная проверка корректности введенных значений
      errorInfo.Assert(!fileNameChanged && (EditMode || Row.IsDataExists) || File.Exists(FileName), 
                       () => FileName, "FileNameIsEmptyOrFileDoesntExists");
      // The size check applies only after a path was picked; its message shows the limit in the
      // same rounded-down units as the setter.
      errorInfo.Assert(!fileNameChanged || IsDataValid(maxFileSize), () => FileName,
        localizator("InvalidFileSizeFileSize").FormatEx(maxFileSize / 1048576L));
      #endregion
    }
    #endregion

    #region FilterFieldsForValidationNull
    /// <summary>
    /// Предусматривает необходимые исключения для свойств с типом bool 
    /// при проверке свойств объекта на приведения типа null
    /// </summary>
    /// <param name="propertyAccessor">Свойство на проверку</param>
    /// <param name="filtered">Признак </param>
    /// <remarks>Необходимо для коректной работы метода <see cref="AllalioBaseDataObjectExtensions.ValidateEx{T}"/> </remarks>
    protected override void FilterFieldsForValidationNull(AllalioPropertyAccessorEx propertyAccessor, ref bool filtered)
    {
      base.FilterFieldsForValidationNull(propertyAccessor, ref filtered);
      // Data is left out of the generic null check, so a null Data is judged only by DoValidate,
      // which accepts it for example when an item with stored data is edited without picking a
      // path.
      if (propertyAccessor.PropertyName == Reflect.GetProperty(() => Data).Name)
      { 
        filtered = true;
      }
    }
    #endregion

    public IAllalioConfiguration Configuration { get; set; }
  }

}
