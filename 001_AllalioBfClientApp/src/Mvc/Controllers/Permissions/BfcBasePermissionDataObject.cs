/*
 * Serves as the serializable base for permission data objects edited in the client. It holds the
 * configuration reference and an action kind whose binding is governed by ActionKindEnabled. It
 * also holds a system lock from which IsSystem is derived. Every property setter writes through
 * SetPropertyValue.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Vqs.Components.Data;
using Vqs.Components.DataObject;
using Vqs.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
    [Serializable]

    public abstract class BfcBasePermissionDataObject : VqsBaseDataObject, IVqsConfigurationHolder
    {
        #region Constructors

        protected BfcBasePermissionDataObject(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        protected BfcBasePermissionDataObject()
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        #region IVqsConfigurationHolder Members

        public IVqsConfiguration Configuration { get; set; }

        #endregion

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();
            // After base initialization, the action kind binding starts out enabled.
            ActionKindEnabled = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The attribute names ActionKindEnabled as the property that governs whether this
        /// property's binding is enabled.
        /// </summary>
        [BfdBindingEnabled("ActionKindEnabled")]
        public VqsEnumValue ActionKind
        {
            get
            {
                return actionKind;
            }
            set
            {
                SetPropertyValue(() => ActionKind, ref actionKind, value);
            }
        }

        public bool ActionKindEnabled
        {
            get
            {
                return actionKindEnabled;
            }
            set
            {
                SetPropertyValue(() => ActionKindEnabled, ref actionKindEnabled, value);
            }
        }

        public VqsEnumValue SystemLock
        {
            get
            {
                return systemLock;
            }
            set
            {
                SetPropertyValue(() => SystemLock, ref systemLock, value);
                // IsSystem is recomputed from the stored lock on every set. A value mapping to
                // BfSytemLockFlags.None gives false, and any other flag combination gives true.
                IsSystem = SystemLock.ToValue<BfSytemLockFlags>() != BfSytemLockFlags.None;
            }
        }

        /// <summary>
        /// IsSystem has its own public setter, so it can differ from SystemLock until the lock is
        /// set again.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return isSystem;
            }
            set
            {
                SetPropertyValue(() => IsSystem, ref isSystem, value);
            }
        }

        #endregion

        #region Private Fields

        private VqsEnumValue actionKind;
        private bool actionKindEnabled;
        private VqsEnumValue systemLock;
        private bool isSystem;

        #endregion
    }
}
