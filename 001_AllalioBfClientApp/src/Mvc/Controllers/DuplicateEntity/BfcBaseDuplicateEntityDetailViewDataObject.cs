/*
 * A serializable data object for a duplicate-entity dialog. Each value property has backing flags
 * for visibility and, for some, enablement. Binding attributes link them to those flags by
 * property-name strings. Every setter goes through SetPropertyValue. Only DuplicateSubItemsVisible
 * acts on the result: showing sub-items also turns DuplicateSubItems on.
 */
using System;
using Allalio.Common;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio.Components.DataObject;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Configuration.Member;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity
{
  [Serializable]
  public class BfcBaseDuplicateEntityDetailViewDataObject : AllalioBaseDataObject
  {
    /// <summary>
    /// Protected deserialization constructor that hands all work to the base class.
    /// </summary>
    protected BfcBaseDuplicateEntityDetailViewDataObject(SerializationInfo info,
                                                         StreamingContext context)
      : base(info, context)
    {
    }

    public BfcBaseDuplicateEntityDetailViewDataObject()
      : base()
    {
    }

    /// <summary>
    /// Adds nothing to the base call, so the fields here are saved only if the base class writes
    /// them.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
    }

    private Boolean duplicateSubItems;
    /// <summary>
    /// The strings must match the flag property names exactly, or the binding will not find them.
    /// </summary>
    [BfdBindingVisible("DuplicateSubItemsVisible"),
     BfdBindingEnabled("DuplicateSubItemsEnabled")]
    public Boolean DuplicateSubItems
    {
      get { return duplicateSubItems; }
      set
      {
        // The result of SetPropertyValue is ignored here, so a change causes no follow-up action.
        if (SetPropertyValue(() => DuplicateSubItems,
                             ref duplicateSubItems,
                             value)) ;
      }
    }

    private Boolean duplicateSubItemsEnabled;
    public Boolean DuplicateSubItemsEnabled
    {
      get { return duplicateSubItemsEnabled; }
      set
      {
        if (SetPropertyValue(() => DuplicateSubItemsEnabled,
                             ref duplicateSubItemsEnabled,
                             value)) ;
      }
    }

    private Boolean duplicateSubItemsVisible;
    public Boolean DuplicateSubItemsVisible
    {
      get { return duplicateSubItemsVisible; }
      set
      {
        if (SetPropertyValue(() => DuplicateSubItemsVisible,
                             ref duplicateSubItemsVisible,
                             value))
        {
          // Runs only when visibility actually changes to true, and then turns sub-item
          // duplication on. Hiding the option leaves DuplicateSubItems as it was.
          if (DuplicateSubItemsVisible) DuplicateSubItems = true;
        }
      }
    }

    private String comment;
    public String Comment
    {
      get { return comment; }
      set
      {
        if (SetPropertyValue(() => Comment,
                             ref comment,
                             value)) ;
      }
    }


    private AllalioLookupValue targetParent;
    /// <summary>
    /// Bound to both a visibility flag and an enablement flag, like DuplicateSubItems.
    /// </summary>
    [BfdBindingVisible("TargetParentVisible"),
     BfdBindingEnabled("TargetParentEnabled")]
    public AllalioLookupValue TargetParent
    {
      get { return targetParent; }
      set
      {
        if (SetPropertyValue(() => TargetParent,
                             ref targetParent,
                             value)) ;
      }
    }

    private Boolean targetParentEnabled;
    public Boolean TargetParentEnabled
    {
      get { return targetParentEnabled; }
      set
      {
        if (SetPropertyValue(() => TargetParentEnabled,
                             ref targetParentEnabled,
                             value)) ;
      }
    }

    private Boolean targetParentVisible;
    public Boolean TargetParentVisible
    {
      get { return targetParentVisible; }
      set
      {
        if (SetPropertyValue(() => TargetParentVisible,
                             ref targetParentVisible,
                             value)) ;
      }
    }

    private AllalioLookupValue folder;
    /// <summary>
    /// The string must match the property name FodlerVisible exactly, spelling included. Renaming
    /// either side breaks the binding.
    /// </summary>
    [BfdBindingVisible("FodlerVisible")]
    public AllalioLookupValue Folder
    {
      get { return folder; }
      set
      {
        if (SetPropertyValue(() => Folder,
                             ref folder,
                             value)) ;
      }
    }

    private Boolean fodlerVisible;
    public Boolean FodlerVisible
    {
      get { return fodlerVisible; }
      set
      {
        if (SetPropertyValue(() => FodlerVisible, ref fodlerVisible, value)) ;
      }
    }

    private AllalioEntityLookupValue linkTo;
    /// <summary>
    /// Has only a visibility binding, so nothing here can disable it separately.
    /// </summary>
    [BfdBindingVisible("LinkToVisible")]
    public AllalioEntityLookupValue LinkTo
    {
      get { return linkTo; }
      set
      {
        if (SetPropertyValue(() => LinkTo, ref linkTo, value)) ;
      }
    }

    private Boolean linkToVisible;
    public Boolean LinkToVisible
    {
      get { return linkToVisible; }
      set
      {
        if (SetPropertyValue(() => LinkToVisible,
                             ref linkToVisible,
                             value)) ;
      }
    }

  }
}
