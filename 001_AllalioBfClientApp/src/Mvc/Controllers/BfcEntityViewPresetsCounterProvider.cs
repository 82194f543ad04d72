/*
 * Keeps a per-preset count of entity items for layouts marked as counters, and tells listeners
 * when any count changes. Each data-updated message starts a background recount: every counter
 * layout's filter runs as a count query through the connection. Each result goes through SetCount
 * into a shared concurrent dictionary, and the change event is queued only if some count moved.
 * GetCount reads the same dictionary and returns zero for presets not yet counted.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.Common;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Services.Reports.Model;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Configuration.Views.TreeView;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.Queries;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Components.Utils;
using DevExpress.Data.Filtering;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
	[MvcController]
	public class BfcEntityViewPresetsCounterProvider : MvcBaseController, IMvcPresetsCounterInfoProvider
	{
		/// <summary>
		/// Keyed by layout name. SetCount creates entries lazily, and nothing here removes them.
		/// </summary>
		private readonly ConcurrentDictionary<string, CounterInfo> counters = new ConcurrentDictionary<string, CounterInfo>();

		/// <summary>
		/// Starts true, so the first recount raises the event even when every count stays at zero.
		/// </summary>
		private bool needRaiseEvent = true;

		#region Properties

		[Inject]
		public IBfcConnection Connection { get; set; }

		[Inject]
		public IMvcMessagingService MessagingService { get; set; }

		[Inject]
		public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

		#endregion

		#region Public members

		public long GetCount(string presetName)
		{
			if (counters.TryGetValue(presetName, out CounterInfo ci))
				return ci.Count;

			return 0;
		}

		public event EventHandler CounterDataChanged;

		#endregion Public members

		private void SetCount(string name, long count)
		{
			// A new preset starts at zero, so a first count of zero does not by itself mark a
			// change.
			CounterInfo ci = counters.GetOrAdd(name, (i) => { return new CounterInfo(i, 0);  });

			if (ci.Count == count)
				return;

			ci.Count = count;
			needRaiseEvent = true;
		}

		private void RaiseCountersDataChangeEvent()
		{
			if (!needRaiseEvent)
				return;

			CounterDataChanged?.Invoke(this, EventArgs.Empty);

			// Cleared after invoking, so later recounts with unchanged counts stay silent.
			needRaiseEvent = false;
		}

		private class Checker : IChecker
		{
			public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
			{
				// Attaches to tree or grid views that show either a root entity item or, when no
				// entity item is defined, a table.
				return (view.IsTreeView() || view.IsGridView()) && (view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().IsRoot() ||
						!view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.IsTableInfoDefined());
			}
		}

		#region DataUpdate

		[Subscribe(MvcEventKeys.DataUpdated)]
		private void DoView_DataUpdated(object sender, EventArgs ea)
		{
			// The recount runs off the calling thread, because it issues one query per counter
			// layout.
			Task.Factory.StartNew(RecalculateNumbers);
		}

		private void RecalculateNumbers()
		{
			using (new AllalioUpdateTransaction(MessagingService.SuppressWaitForThread, MessagingService.RestoreWaitForThread))
			{
				try
				{
					Connection.WrapSendCommand(Configuration.DatabaseId(), (c) =>
					{
						foreach (ICfgTableViewLayout l in (Configuration as IMvcCommonViewsConfiguration).MainCategory.EnumerateLayouts())
						{
							if (!l.IsCounter)
								continue;

							// CriteriaOperator.Parse yields null for an empty filter, and the
							// query then has no criteria and counts every item.
							CriteriaOperator filter = CriteriaOperator.Parse(l.Filter);

							BfdSelectQuery<IBfBaseEntityItem> query = new BfdSelectQuery<IBfBaseEntityItem>();

							// IsOriginal is added first, so the Count column added below lands at
							// index 1, where the result is read.
							query.Columns.Add(i=>i.IsOriginal());

							if (!ReferenceEquals(filter, null))
								query.Criteria.Add(i=>filter);

							query.Columns.Add(i=>i.Count());

							BfdSelectQueryResult result = c.GetDirectDataAdmin(query.Compile());

							// The count is read from the first row and second column of the result.
							SetCount(l.Name, ((long)result.Table[0][1]));
						}
					}, false);

					// Queued once after all layouts are counted, so listeners get at most one
					// notification per recount.
					Allalio.Components.Utils.AllalioInvoker.BeginInvoke(RaiseCountersDataChangeEvent);
				}
				catch (Exception e)
				{
					// Any other failure is logged and drops this recount until the next update.
					if (e is OutOfMemoryException)
						throw;

					// A FormatException raised while logging the message is ignored, so the
					// background task ends quietly.
					try
					{
						Logger.Warn(e, e.Message);
					}
					catch (FormatException) { }
				}
			}
		}

		#endregion

		/// <summary>
		/// Mutable holder, so SetCount can change a count in place after GetOrAdd.
		/// </summary>
		private class CounterInfo
		{
			public CounterInfo(string presetName, long count)
			{
				Count = count;
				PresetName = presetName;
			}

			public string PresetName { get; private set; }

			public long Count { get; set; }
		}
	}
}
