/*
 * Concrete entity-link data object that adds the Entity lookup value and the lookup view it is
 * chosen from. Initialize and every change of EntityType run UpdateViewName. UpdateViewName
 * switches visibility and enabled flags between the Entity and HyperLink editors and finds the
 * table view for the selected entity type. A type change then clears both Entity and HyperLink.
 * Validation requires Entity for ordinary types and HyperLink for the hyperlink type.
 */
using System;
using System.Runtime.Serialization;

using PostSharp.Extensibility;
using Allalio;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.DataObjectTracker;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    [Serializable]
    public class BfEntityLinkDetailViewDataObject : BfBaseEntityLinkDataObject
    {
        /// <summary>Initializes a new instance of the <see cref="BfEntityLinkDetailViewDataObject"/> class.</summary>
        /// <param name="info">Constructor for deserialziation.</param>
        /// <param name="context">Constructor for deserialziation.</param>
        protected BfEntityLinkDetailViewDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="BfEntityLinkDetailViewDataObject"/> class.</summary>
        protected BfEntityLinkDetailViewDataObject()
        {
        }

        #region ISerializable Members

        /// <summary>Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        ///   </exception>
        /// <PermissionSet>
        ///   <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" />
        /// </PermissionSet>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        public override void Initialize()
        {
            base.Initialize();
            // Sets the editor flags and LookupView to match the EntityType present at
            // initialization.
            UpdateViewName();
        }

        protected override void DoEntityTypeChanged()
        {
            base.DoEntityTypeChanged();
            // The view and flags are updated before the old values are cleared below.
            UpdateViewName();
            UpdateProperty("EntityType", () =>
            {
                Entity = AllalioLookupValue.Empty;
                // This assignment passes through the base DoHyperLinkChanged. Unless EntityType is
                // the configuration's hyperlink value, that hook recomputes EntityType from
                // EntityMetaName.
                HyperLink = String.Empty;
            });
        }

        /// <summary>
        /// Compares the type's Id against the literal "EntityHyperLink".
        /// </summary>
        bool IsHyperLink { get { return "EntityHyperLink".Equals(EntityType.Id); } }

        private bool UpdateViewName()
        {
            // Stays empty for the empty type, for the hyperlink type and when no lookup view is
            // configured.
            string name = String.Empty;
            HyperLinkEnabled = IsHyperLink;
            EntityVisible = !IsHyperLink;
            HyperLinkVisible = IsHyperLink;
            // Only a real, non-hyperlink entity type leads to a lookup view search.
            if (EntityType != AllalioLookupValue.Empty && !IsHyperLink)
            {
                ICfgEntityItemInfo entityInfo = Configuration.GetEntityInfo((string)EntityType.Id).RootEntityItemInfo();
                ICfgTableView view = Configuration.FindLookupView<ICfgTableView>(entityInfo);
                name = view.With(i => i.ViewName, string.Empty);
            }
            // LookupView and EntityEnabled change only when the view name differs. The result is
            // true in that case, and the callers here ignore it.
            if (name != LookupView.With(i => i.ViewName))
            {
                LookupView = Configuration.FindView(name);
                // Entity stays disabled when no view is found for the name, so nothing can be
                // picked.
                EntityEnabled = LookupView != null && !IsHyperLink;
                return true;
            }
            return false;
        }

        public ICfgView LookupView
        {
            get { return lookupView; }
            set { SetPropertyValue(() => LookupView, ref lookupView, value); }
        }
        ICfgView lookupView;

        public bool EntityEnabled
        {
            get { return entityEnabled; }
            set { SetPropertyValue(() => EntityEnabled, ref entityEnabled, value); }
        }
        bool entityEnabled;

        public bool EntityVisible
        {
            get { return entityVisible; }
            set { SetPropertyValue(() => EntityVisible, ref entityVisible, value); }
        }
        bool entityVisible;

        /// <summary>
        /// Its Visible and Enabled bindings point by string to EntityVisible and EntityEnabled.
        /// </summary>
        [AllalioDataObjectProperty]
        [BfdBindingVisible("EntityVisible")]
        [BfdBindingEnabled("EntityEnabled")]
        public AllalioLookupValue Entity
        {
            get { return this.entity; }
            set { this.SetPropertyValue(() => this.Entity, ref this.entity, value); }
        }

        AllalioLookupValue entity;

        protected override void DoValidate(AllalioErrorInfoContainer errorInfo, Func<string, string> localizator)
        {
            base.DoValidate(errorInfo, localizator);
            // For a non-hyperlink type, an empty Entity is reported under the
            // "PropertyShouldBeNotEmpty" key.
            errorInfo.Assert(IsHyperLink || Entity != AllalioLookupValue.Empty, () => Entity, "PropertyShouldBeNotEmpty");
            // For the hyperlink type, an empty HyperLink fails validation; otherwise HyperLink is
            // not checked.
            errorInfo.Assert(!IsHyperLink || HyperLink.IsNotEmpty(), () => HyperLink, "PropertyShouldBeNotEmpty");
        }

    }
}
