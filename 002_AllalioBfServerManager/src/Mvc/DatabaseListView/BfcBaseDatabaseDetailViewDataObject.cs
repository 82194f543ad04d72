/*
 * Detail-view variant of the database data object that adds no fields or behavior; its
 * serialization constructor and GetObjectData only defer to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [Serializable]
    public class BfcBaseDatabaseDetailViewDataObject : BfcBaseDatabaseViewDataObject
    {
        public BfcBaseDatabaseDetailViewDataObject()
        {
        }

        protected BfcBaseDatabaseDetailViewDataObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
