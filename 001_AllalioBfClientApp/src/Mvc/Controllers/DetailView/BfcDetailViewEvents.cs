/*
 * Two event-argument types for detail-view events. The first carries an array of entity infos and
 * a detail-view state. Its handlers can set a Handle flag and replace the state, so the raiser
 * reads both back after the event. The second carries only a property name, fixed when it is
 * created.
 */
using System;
using System.Web;
using System.Web.Security;
using Allalio;
using Allalio.Common.Help;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.StorageRegistry.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Server.Services.Commands;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Configuration;
using Allalio.Bf.Dtl.Configuration.Builder;
using Allalio.Bf.Dtl.Data.EntityObjects;
using Allalio.Bf.Server;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Member;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Components.SysData.Configuration;
using Allalio.Configuration.Legacy;
using Allalio.Dtl;
using Allalio.Dtl.Commands.Data;
using Allalio.Dtl.Commands.EntityObjects;
using Allalio.Dtl.Data;
using Allalio.Dtl.Commands.Tables;
using Ninject.Core;
using Allalio.Components.Annotations;
using Allalio.Bf.Configuration.Permissions;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    // ************************************************************
    // BfcErrorEntityEditEventArgs ********************************
    // ************************************************************

    public class BfcErrorEntityEditEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the array reference as given, so later changes to its elements are visible
        /// through EntityInfos.
        /// </summary>
        public BfcErrorEntityEditEventArgs(BfdEntityInfo[] entityInfos, MvcDetailViewState newState)
        {
            EntityInfos = entityInfos;
            NewState = newState;
        }

        /// <summary>
        /// Starts false. A handler sets it to report that it dealt with the event, and the raiser
        /// reads it afterwards.
        /// </summary>
        public Boolean Handle { get; set; }
        /// <summary>
        /// Has a public setter so a handler can choose a different state from the one passed in.
        /// </summary>
        public MvcDetailViewState NewState { get; set; } 
        public BfdEntityInfo[] EntityInfos { get; private set; }
    }

    // ************************************************************
    // BfcPropertyEventArgs ***************************************
    // ************************************************************

    public class BfcPropertyEventArgs : EventArgs
    {
        public BfcPropertyEventArgs(String propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Can only be set through the constructor, so it stays the same while handlers run.
        /// </summary>
        public String PropertyName { get; private set; }
    }
}
