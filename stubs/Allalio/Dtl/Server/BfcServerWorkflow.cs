// Stand-in for the maker's application server: the workflow of an entity's records (its states and the transitions between them) checked on save.
using System;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Dtl.Exceptions;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>Refuses a saved record whose State changed along no transition of its entity's &lt;Workflow&gt; (a new record: one without From).</summary>
		static void CheckWorkflow(XElement content, XElement record, XElement before)
		{
			var config = EntityConfig(content, (string)record.Attribute("Entity"));
			var workflow = config == null ? null : config.Element("Workflow");
			if (workflow == null) return;
			var from = before == null ? null : Value(before, "State") as string;
			var to = Value(record, "State") as string;
			if (string.IsNullOrEmpty(to) || from == to) return;
			if (!workflow.Elements("Transition").Any(t => (string)t.Attribute("To") == to && ((string)t.Attribute("From") ?? string.Empty) == (from ?? string.Empty)))
				throw new BfdServerException("WorkflowTransitionNotAllowed", from, to);
		}
	}
}
