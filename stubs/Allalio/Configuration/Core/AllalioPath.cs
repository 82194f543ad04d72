// Stand-in for the maker's framework: a path through the configuration tree, one step per node type (with optional
// key values for list items). Immutable: Add returns a new path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allalio.Configuration
{
	public sealed class AllalioPath
	{
		public sealed class Step
		{
			public Step(Type nodeType, object[] keys) { NodeType = nodeType; Keys = keys ?? new object[0]; }
			public Type NodeType { get; private set; }
			public object[] Keys { get; private set; }
		}

		readonly Step[] steps;

		AllalioPath(Step[] steps) { this.steps = steps; }

		public IEnumerable<Step> Steps { get { return steps; } }

		public static AllalioPath Empty { get { return new AllalioPath(new Step[0]); } }

		public static AllalioPath Begin<T>(params object[] keys) where T : IAllalioConfigurationNode
		{
			return Empty.Add<T>(keys);
		}

		public AllalioPath Add<T>(params object[] keys) where T : IAllalioConfigurationNode
		{
			return Add(typeof(T), keys);
		}

		public AllalioPath Add(Type nodeType, params object[] keys)
		{
			return new AllalioPath(steps.Concat(new[] { new Step(nodeType, keys) }).ToArray());
		}

		public override string ToString()
		{
			return string.Join("/", steps.Select(s => s.NodeType.Name + (s.Keys.Length > 0 ? "[" + string.Join(",", s.Keys) + "]" : "")));
		}
	}
}
