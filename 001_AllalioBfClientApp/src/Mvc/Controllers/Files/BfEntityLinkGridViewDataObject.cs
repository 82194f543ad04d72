/*
 * Serializable row object for the entity-link grid. Title is derived from HyperLink when that is
 * set and from EntityTitle otherwise. SmallImage comes from the entity's own image, or else from
 * the configured image for its meta name. UpdateSourceKind marks the link Default or Related by
 * comparing EntityId with the parent entity's id.
 */
using System;
using System.Runtime.Serialization;
using Ninject.Core;
using Allalio.Bf.Client.DataObjects;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Module;
using Allalio.Bf.Configuration.Module.Xml;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Module;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Configuration;
using Allalio.Configuration.Images;
using Allalio.Dtl;
using Allalio.Dtl.DataModel;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    [System.Serializable]
    public class BfEntityLinkGridViewDataObject : BfBaseEntityLinkDataObject, IDBfBaseEntityLinkView
    {
        /// <summary>
        /// Serialization constructor; the base class restores the state.
        /// </summary>
        protected BfEntityLinkGridViewDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected BfEntityLinkGridViewDataObject()
        {
            // Starts from the shared empty image so SmallImage has a value before any image is
            // assigned.
            SmallImage = AllalioImageValue.EmptyImage;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        private string code;
        [AllalioDataObjectProperty]
        public string Code
        {
            get { return code; }
            set
            {
                // Code does not feed into the title, but a change to it still recomputes the
                // title.
                if (SetPropertyValue(() => Code, ref code, value))
                {
                    UpdateTitle();
                }
            }
        }

        private string entityTitle;
        [AllalioDataObjectProperty]
        public string EntityTitle
        {
            get { return entityTitle; }
            set
            {
                if (SetPropertyValue(() => EntityTitle, ref entityTitle, value))
                {
                    UpdateTitle();
                }
            }
        }

        /// <summary>
        /// A non-empty HyperLink wins: with both HyperLink and EntityTitle set, Title is the
        /// hyperlink text, and clearing HyperLink falls back to EntityTitle.
        /// </summary>
        void UpdateTitle()
        {
            Title = HyperLink.IsNotEmpty() ? HyperLink : EntityTitle;
        }

        private string title;
        [AllalioDataObjectProperty]
        public string Title
        {
            get { return title; }
            set { SetPropertyValue(() => Title, ref title, value); }
        }

        /// <summary>
        /// Keeps Title in step when the base class reports a HyperLink change.
        /// </summary>
        protected override void DoHyperLinkChanged()
        {
            base.DoHyperLinkChanged();
            UpdateTitle();
        }

        private Guid entityId;
        public Guid EntityId
        {
            get { return entityId; }
            set { SetPropertyValue(() => EntityId, ref entityId, value); }
        }

        private AllalioEnumValue entityLinkSourceKind;
        public AllalioEnumValue EntityLinkSourceKind
        {
            get { return entityLinkSourceKind; }
            set { SetPropertyValue(() => EntityLinkSourceKind, ref entityLinkSourceKind, value); }
        }

        private AllalioImageValue entitySmallImage;
        public AllalioImageValue EntitySmallImage
        {
            get { return entitySmallImage; }
            set 
            {
                SetPropertyValue(() => EntitySmallImage, ref entitySmallImage, value);
                // A non-empty entity image replaces SmallImage; an empty one leaves the current
                // image in place.
                if (!EntitySmallImage.IsEmpty)
                {
                    SmallImage = EntitySmallImage;
                }
            }
        }

        protected override void OnEntityMetaNameChanged()
        {
            base.OnEntityMetaNameChanged();
            // Uses the configured entity's image only when no entity image is set, so an explicit
            // EntitySmallImage wins whichever of the two is assigned first.
            if ((EntitySmallImage == null || EntitySmallImage.IsEmpty) && EntityMetaName.IsNotEmpty())
            {
                SmallImage = (AllalioImageValue)this.Configuration.GetEntityInfoByMetaName(EntityMetaName).SmallImageSafe();
            }
        }

        private AllalioImageValue smallImage;
        public AllalioImageValue SmallImage
        {
            get { return smallImage; }
            set 
            {
                // Empty images are replaced with the shared EmptyImage before storing.
                if (value.IsEmpty)
                {
                    value = AllalioImageValue.EmptyImage;
                }
                SetPropertyValue(() => SmallImage, ref smallImage, value); 
            }
        }

        public void UpdateSourceKind(Guid parentEntityId)
        {
            // A row for the parent entity itself becomes Default, which the actions controller
            // allows to be edited and deleted; a link to any other entity becomes Related.
            this.UpdateProperty("EntityLinkSourceKind", () =>
                {
                    EntityLinkSourceKind = EntityId == parentEntityId ? 
                        BfdEntityLinkSourceKind.Default.ToEnumValue(Configuration) :
                        BfdEntityLinkSourceKind.Related.ToEnumValue(Configuration);
                });
        }

        /// <summary>
        /// String conversion gives Title, which stays null until HyperLink or EntityTitle supplies
        /// one.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
