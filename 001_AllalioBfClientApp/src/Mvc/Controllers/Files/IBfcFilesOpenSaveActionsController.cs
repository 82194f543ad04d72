using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    ///<summary>
    /// Контроллер действий открытия и сохранения файлов (FILE, FILEPATH).
    ///</summary>
    [MvcViewService]
    public interface IBfcFilesOpenSaveActionsController
    {
        ///<summary>
        /// Открыть файл.
        ///</summary>
        /// <param name="dataObject">Объект, для которого осуществляется открытие файла.</param>
        void OpenFile(object dataObject);

        ///<summary>
        /// Проверка на возможность открытия файла.
        ///</summary>
        /// <param name="dataObject">Объект, для которого осуществляется открытие файла.</param>
        bool IsCanOpenFile(object dataObject);

        /// <summary>
        /// Действие открытия файла.
        /// </summary>
        MvcSimpleAction ActionOpenFile { get; }

        /// <summary>
        /// Действие сохранения файла.
        /// </summary>
        MvcSimpleAction ActionSaveFile { get; }

        /// <summary>
        /// Признак доступности действия открытия файла.
        /// </summary>
        bool CanOpenFile { get; }
    }

}
