/*
 * Supplies a lookup source of users for any view, pairing each user's Guid id with their display
 * name. The controller is marked single instance, and its data comes from one query sent through
 * the injected connection.
 */
using System;
using System.Linq;

using DevExpress.Data.Filtering;

using Ninject;
using Ninject.Core;

using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GenericListSelector;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.AppEnv;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.Members;
using Allalio.Configuration;
using Allalio.Dtl;
using Allalio.Dtl.Expressions;
using Allalio.Expressions.SimpleExpressions;
using Allalio.Expressions.SimpleExpressions.Building;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController(flags: MvcControllerFlags.SingleInstance)]
	public class BfcUserListLookupBindingSourceController : MvcBaseBindingSourceController<AllalioLookupValue>
	{
		#region Injection
		[Inject]
		public IBfcConnection Connection { get; set; }
		#endregion

		#region Data source setup
		/// <summary>
		/// Only original users are selected, and only their Id and DisplayName columns are
		/// projected. Each result row becomes a lookup value, and the casts require Id to hold a
		/// Guid and DisplayName a string.
		/// </summary>
		private void LoadDataFromServer()
		{
			SetupDataSource(
				Connection.Dtl.SelectQuery(new BfdSelectQuery(
					from User in this.Allalio().Dtl(i => i.BfDm.User) where User.IsOriginal()
					select new
					{
						Id = User.Property(j => j.Id), 
						DisplayName = User.Property(j => j.DisplayName)
					}))
				.Table.Select(i => new AllalioLookupValue((Guid) i["Id"], (string) i["DisplayName"]))
				);
		}

		#endregion

		#region Checker
		/// <summary>
		/// Always returns true, so this source can attach to every view.
		/// </summary>
		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				return true;
			}
		}
		#endregion
	}
}
