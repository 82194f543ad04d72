/*
 * A serializable row object for the entity history grid. SessionTitle is derived: setting User,
 * SessionTimeStamp or ActionKind recomputes it from all three. The final title therefore does not
 * depend on the order in which the properties are set.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Allalio;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Bf.Configuration.Extensions;
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
    [Serializable]
    public class BfHistoryGridViewDataObject : AllalioBaseDataObject
    {

        protected BfHistoryGridViewDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected BfHistoryGridViewDataObject() { }

        /// <summary>
        /// Adds nothing to the base serialization; the property values are handled there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        [AllalioDataObjectProperty]
        public AllalioLookupValue SessionTitle
        {

            get { return sessionTitle; }
            set
            {

                SetPropertyValue(() => SessionTitle
                    , ref sessionTitle, value);

            }
        }
        AllalioLookupValue sessionTitle;

        [AllalioDataObjectProperty]
        public AllalioLookupValue User
        {
            get { return user; }
            set
            {
                SetPropertyValue(() => User
                    , ref user, value);

                // Each of the three source setters ends by calling UpdateSessionTitle.
                // Intermediate titles may use default values for properties not yet set.
                UpdateSessionTitle();
            }
        }
        AllalioLookupValue user;

        [AllalioDataObjectProperty]
        public DateTimeOffset SessionTimeStamp
        {
            get { return sessionTimeStamp; }
            set
            {
                SetPropertyValue(() => SessionTimeStamp
                    , ref sessionTimeStamp, value);

                UpdateSessionTitle();

            }
        }
        DateTimeOffset sessionTimeStamp;

        [AllalioDataObjectProperty]
        public AllalioEnumValue ActionKind
        {
            get { return actionKind; }
            set
            {

                SetPropertyValue(() => ActionKind
                    , ref actionKind, value);

                UpdateSessionTitle();

            }
        }
        AllalioEnumValue actionKind;

        /// <summary>
        /// The text reads "action by 'user' on date at time". The timestamp is converted to local
        /// time and formatted with the short date and short time patterns.
        /// </summary>
        void UpdateSessionTitle()
        {

            string displayText = "{2} by '{0}' on {1:d} at {1:t}".FormatEx(

                User, SessionTimeStamp.ToLocalTime()

                , ActionKind);

            // The timestamp is the lookup key, so all rows from one session share the same
            // SessionTitle key and can be grouped by it.
            SessionTitle = new AllalioLookupValue(SessionTimeStamp, displayText);

        }


    }
}
