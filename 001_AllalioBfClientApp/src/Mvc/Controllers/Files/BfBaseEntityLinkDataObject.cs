/*
 * Holds an entity link that is either a configured entity type or a free hyperlink, with
 * EntityType derived from the other two properties. Setting EntityMetaName, or changing HyperLink
 * while EntityType is not the configuration's hyperlink value, runs UpdateEntityType.
 * UpdateEntityType asks Configuration for either the hyperlink value or the entity found by meta
 * name. Subclasses react through the virtual hooks, and HyperLinkVisible and HyperLinkEnabled
 * drive the binding attributes on HyperLink.
 */
using System;
using System.Runtime.Serialization;
using PostSharp.Extensibility;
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
    public class BfBaseEntityLinkDataObject : AllalioBaseDataObject, IDBfBaseEntityLinkView, IAllalioConfigurationHolder
    {
        [AllalioDataObjectProperty]
        public AllalioLookupValue EntityType
        {
            get { return this.entityType; }
            set
            {
                // The hook runs only when SetPropertyValue reports that the value was stored, so
                // assigning the same value again does not trigger it.
                if (SetPropertyValue(() => this.EntityType, ref this.entityType, value))
                    DoEntityTypeChanged();
            }
        }

        AllalioLookupValue entityType;

        protected virtual void DoEntityTypeChanged() { }

        [AllalioDataObjectProperty]
        public string EntityMetaName
        {
            get { return this.entityMetaName; }
            set
            {
                // An unchanged meta name returns here, skipping both the hook and the EntityType
                // recomputation.
                if (!SetPropertyValue(() => this.EntityMetaName, ref this.entityMetaName, value))
                    return;
                // The subclass hook runs before EntityType is recomputed, so it still sees the old
                // EntityType.
                OnEntityMetaNameChanged();
                UpdateEntityType();
            }
        }

        string entityMetaName;

        protected virtual void OnEntityMetaNameChanged() { }

        void UpdateEntityType()
        {
            // Reassigns EntityType inside UpdateProperty under the "EntityType" name. That
            // assignment goes through the setter and can fire DoEntityTypeChanged.
            UpdateProperty("EntityType", () =>
            {
                // A non-empty hyperlink wins over the meta name. With HyperLink "x" and any
                // EntityMetaName, EntityType becomes the configuration's hyperlink value.
                if (HyperLink.IsNotEmpty())
                    EntityType = this.Configuration.EntityHyperLinkValue();
                else
                {
                    ICfgEntityInfo ei = Configuration.FindEntityInfoByMetaName(EntityMetaName, false);
                    // A meta name the configuration does not know yields the empty lookup value
                    // rather than an error.
                    if (ei == null)
                        EntityType = AllalioLookupValue.Empty;
                    else
                        EntityType = new AllalioLookupValue(
                            ei.Name,
                            ei.RootEntityItemInfo().DisplayName);
                }
            });
        }

        /// <summary>
        /// A plain flag named by string in the BfdBindingVisible attribute on HyperLink; renaming
        /// it needs that string changed too.
        /// </summary>
        public bool HyperLinkVisible
        {
            get { return this.hyperLinkVisible; }
            set { this.SetPropertyValue(() => this.HyperLinkVisible, ref this.hyperLinkVisible, value); }
        }

        bool hyperLinkVisible;

        /// <summary>
        /// Named by string in the BfdBindingEnabled attribute on HyperLink, like HyperLinkVisible.
        /// </summary>
        public bool HyperLinkEnabled
        {
            get { return this.hyperLinkEnabled; }
            set { this.SetPropertyValue(() => this.HyperLinkEnabled, ref this.hyperLinkEnabled, value); }
        }

        bool hyperLinkEnabled;

        [AllalioDataObjectProperty]
        [BfdBindingVisible("HyperLinkVisible")]
        [BfdBindingEnabled("HyperLinkEnabled")]
        public string HyperLink
        {
            get { return this.hyperLink; }
            set { if (this.SetPropertyValue(() => this.HyperLink, ref this.hyperLink, value)) DoHyperLinkChanged(); }
        }

        string hyperLink;

        protected virtual void DoHyperLinkChanged()
        {
            // Once EntityType equals the hyperlink value, further HyperLink edits, including
            // clearing it, leave EntityType unchanged here.
            if (EntityType != this.Configuration.EntityHyperLinkValue())
                UpdateEntityType();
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

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="BfBaseEntityLinkDataObject"/> class.</summary>
        /// <param name="info">Constructor for deserialziation.</param>
        /// <param name="context">Constructor for deserialziation.</param>
        protected BfBaseEntityLinkDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="BfBaseEntityLinkDataObject"/> class.</summary>
        protected BfBaseEntityLinkDataObject()
        {
        }

        #endregion

        #region IAllalioConfigurationHolder Members

        /// <summary>
        /// Read by UpdateEntityType and DoHyperLinkChanged; it must refer to the configuration the
        /// entity names and hyperlink value come from.
        /// </summary>
        public IAllalioConfiguration Configuration { get; set; }

        #endregion
    }
}
