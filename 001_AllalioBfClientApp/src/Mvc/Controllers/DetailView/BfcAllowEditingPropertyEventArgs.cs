/*
 * Event arguments naming a property by id and name, with a CancelEdit flag that receivers can set.
 */
using System;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    public class BfcAllowEditingPropertyEventArgs : EventArgs
    {
        public BfcAllowEditingPropertyEventArgs(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public Guid Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// The only writable member; it starts false.
        /// </summary>
        public bool CancelEdit
        {
            get;
            set;
        }
    }
}
