/*
 * Carries the inputs of a duplicate operation in an immutable struct, and wraps a detail view
 * description in event arguments. The struct is filled only through its constructor. Some of its
 * values are exposed as properties over private readonly fields, and others as public readonly
 * fields.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Allalio.Components;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
    /// <summary>
    /// Вспомогательный класс для передачи параметров операции дублирования.
    /// </summary>
    public struct BfcDuplicateParams
    {
        /// <summary>
        /// References are stored as given, so the arrays and the dictionary are shared with the
        /// caller, and later changes to their contents show through. A default-constructed value
        /// has all references null and DuplicateSubItems false.
        /// </summary>
        public BfcDuplicateParams(Guid[] sourceIds, string[] duplicatedFields, bool duplicateSubItems,
            Allalio.Components.Data.AllalioLookupValue targetParent,
            Allalio.Components.Data.AllalioLookupValue folder,
            Allalio.Components.Data.AllalioEntityLookupValue linkTo,
            string  comment, IDictionary additionalParams, BfcDuplicateContextKind context)
        {
            Context = context;
            AdditionalParams = additionalParams;
            this.sourceIds = sourceIds;
            this.Folder = folder;
            this.LinkTo = linkTo;
            this.duplicatedFields = duplicatedFields;
            this.duplicateSubItems = duplicateSubItems;
            this.targetParent = targetParent;
            this.comment = comment;
        }
        public Guid[] SourceIds { get { return sourceIds; } }
        public string[] DuplicatedFields { get { return duplicatedFields; } }
        public bool DuplicateSubItems { get { return duplicateSubItems; } }
        public Allalio.Components.Data.AllalioLookupValue TargetParent { get{ return targetParent;}} // where gets duplicated objects
        public readonly Allalio.Components.Data.AllalioLookupValue Folder;  // where gets duplicated objects ( for uppper uses)
        public readonly Allalio.Components.Data.AllalioEntityLookupValue LinkTo;  // where to link duplicated objects
        public readonly IDictionary AdditionalParams;
        public readonly BfcDuplicateContextKind Context;
        public string Comment { get { return comment; } }
        readonly Guid[] sourceIds;
        readonly string[] duplicatedFields;
        readonly bool duplicateSubItems;
        readonly Allalio.Components.Data.AllalioLookupValue targetParent;
        readonly string comment;
    }
    /// <summary>
    /// Event arguments holding one detail view description. Unlike the struct, its property has a
    /// public setter, so the value can be replaced after construction.
    /// </summary>
    public class BfcGetDuplicateOptionsViewEventArgs : EventArgs
    {
        public BfcGetDuplicateOptionsViewEventArgs(Allalio.Bf.Configuration.Views.DetailView.ICfgDetailView detailViewInfo)
        {
            DetailViewInfo = detailViewInfo;
        }
        /// <summary>
        /// Детализация при дублировании
        /// </summary>
        public Allalio.Bf.Configuration.Views.DetailView.ICfgDetailView DetailViewInfo { get; set; }
    }
}
