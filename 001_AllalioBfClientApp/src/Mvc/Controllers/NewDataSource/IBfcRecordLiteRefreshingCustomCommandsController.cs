using System;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    /// <summary>
    /// Контроллер управляющий компонентом RecordLiteRefreshing.
    /// </summary>
    [MvcViewService]
    public interface IBfcRecordLiteRefreshingCustomCommandsController
    {
        /// <summary>
        /// Создать команду-запрос (выборки) в таблице metaName используя полный фильтр FullFilterCriteria. 
        /// </summary>
        /// <param name="tableMetaName">Имя метаданных таблицы</param>
        /// <param name="queryFields">Запрашиваемые поля</param>
        /// <param name="fullCriteria">Полный фильтр</param>
        /// <param name="reloading">Признак что режим полного обновления</param>
        /// <param name="modifiedStampCriteria">Фильтр записей по дате модификации</param>
        /// <param name="hardFilter">Фильтр представления</param>
        /// <param name="userFilter">Фильтр пользователя</param>
        BfdCommandSelectQuery CreateGeneralSelectCommand(
            string tableMetaName,
            BfdQueryFieldCollection queryFields,
            CriteriaOperator fullCriteria,
            bool reloading,
            CriteriaOperator modifiedStampCriteria,
            CriteriaOperator hardFilter,
            CriteriaOperator userFilter);

        /// <summary>
        /// Создать команду-запрос (выборки) получения записей, которые включал фильтр до последнего запроса обновления (всех записей)
        /// </summary>
        /// <param name="deletedRecordsHandleTableMetaName">Таблица в которой хранятся записи удаленные на клиенте (после обновления)</param>
        /// <param name="queryFields">Запрашиваемые поля</param>
        /// <param name="filterCriteria">Фильтр запроса</param>
        /// <param name="hardFilter">Фильтр представления</param>
        /// <param name="userFilter">Фильтр пользователя</param>
        /// <param name="safeGrandMode">Безопасный grandmode</param>
        BfdCommandSelectQuery CreateRequestForDeletedRecordIds(
            string deletedRecordsHandleTableMetaName,
            BfdQueryFieldCollection queryFields,
            CriteriaOperator filterCriteria,
            CriteriaOperator hardFilter,
            CriteriaOperator userFilter,
            bool safeGrandMode);

        /// <summary>
        /// Создать команду-запрос (выборки) получения записей, которые включал фильтр до последнего запроса обновления только с измененым фильтром дат
        /// </summary>
        /// <param name="tableMetaName">Имя таблицы метаданных</param>
        /// <param name="queryFields">Запрашиваемые поля</param>
        /// <param name="baseModifiedStampCriteria">Критерий даты</param>
        /// <param name="hardFilter">Фильтр представления</param>
        /// <param name="userFilter">Фильтр пользователя</param>
        /// <param name="lastDeleledStamp">Последняя дата -Stamp</param>
        BfdCommandSelectQuery CreateRequestForLastTimeFilteredRecordIds(
            string tableMetaName,
            BfdQueryFieldCollection queryFields,
            CriteriaOperator baseModifiedStampCriteria,
            CriteriaOperator hardFilter,
            CriteriaOperator userFilter,
            DateTimeOffset lastDeleledStamp);
    }
}
