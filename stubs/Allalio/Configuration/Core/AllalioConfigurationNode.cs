// Stand-in for the maker's framework: the configuration tree (node contract, node attributes, the common node base class).
//
// Model (for the other owners): a configuration is a tree of typed nodes. A node type is an INTERFACE deriving from
// IAllalioConfigurationNode, marked [AllalioConfigurationNode(isListItem, parentNodeType)]. Instances are made at run
// time by AllalioConfigurationNodeFactory (a class emitted per interface, derived from AllalioConfigurationNode, whose
// properties read/write the node's value dictionary). A non-list node appears at most once below its parent; list items
// are told apart by their [AllalioKey] properties (GetChild<T>(false, key...) finds or creates the item with that key).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Allalio.Configuration
{
	/// <summary>Marks a node interface: whether it is a list item and under which node type(s) it hangs.</summary>
	[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	public class AllalioConfigurationNodeAttribute : Attribute
	{
		public AllalioConfigurationNodeAttribute() : this(false) { }
		public AllalioConfigurationNodeAttribute(bool isListItem, params Type[] parentNodeTypes)
		{
			IsListItem = isListItem;
			ParentNodeTypes = parentNodeTypes ?? new Type[0];
		}
		public bool IsListItem { get; private set; }
		public Type[] ParentNodeTypes { get; private set; }
	}

	/// <summary>A node of the configuration tree.</summary>
	public interface IAllalioConfigurationNode
	{
		IAllalioConfiguration Configuration { get; }
		/// <summary>Child nodes in insertion order.</summary>
		IEnumerable<IAllalioConfigurationNode> ChildNodes { get; }
		/// <summary>True once a value or a child of this node (or below) changed since the last ResetModified.</summary>
		bool IsModified { get; }
		/// <summary>The child of type T with the given key values (none for a non-list node). When it is missing it is
		/// created, unless onlyExisting is true (then null is returned).</summary>
		T GetChild<T>(bool onlyExisting, params object[] keys) where T : class, IAllalioConfigurationNode;
		/// <summary>The list item of type T with this key, created when missing.</summary>
		T GetChild<T>(object key) where T : class, IAllalioConfigurationNode;
		/// <summary>Follows the path from this node (each step a child of the step's type), creating missing steps unless onlyExisting.</summary>
		T GetNodeByPath<T>(AllalioPath path, bool onlyExisting) where T : class, IAllalioConfigurationNode;
		/// <summary>The child of type T with the key values, else null.</summary>
		T Find<T>(params object[] keys) where T : class, IAllalioConfigurationNode;
	}

	/// <summary>Common base of all node instances: values by property name, children, parent, modified flag.</summary>
	public abstract class AllalioConfigurationNode : IAllalioConfigurationNode
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly List<AllalioConfigurationNode> children = new List<AllalioConfigurationNode>();
		AllalioConfigurationNode parent;
		IAllalioConfiguration configuration;
		bool modified;

		/// <summary>The node interface this instance implements.</summary>
		public abstract Type NodeType { get; }

		public IAllalioConfiguration Configuration
		{
			get { return configuration ?? (parent != null ? parent.Configuration : null); }
			internal set { configuration = value; }
		}

		public IAllalioConfigurationNode Parent { get { return parent; } }

		public IEnumerable<IAllalioConfigurationNode> ChildNodes { get { return children.Cast<IAllalioConfigurationNode>().ToList(); } }

		public bool IsModified { get { return modified || children.Any(i => i.IsModified); } }

		public void ResetModified()
		{
			modified = false;
			foreach (var child in children) child.ResetModified();
		}

		/// <summary>Names of the values this node holds.</summary>
		public IEnumerable<string> ValueNames { get { return values.Keys.ToList(); } }

		public bool HasValue(string name) { return values.ContainsKey(name); }

		/// <summary>The stored value or the default of the type (what the emitted property getters call).</summary>
		public object GetPropertyValue(string name, Type type)
		{
			object value;
			if (values.TryGetValue(name, out value) && value != null) return value;
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		/// <summary>Stores a value (what the emitted property setters call).</summary>
		public void SetPropertyValue(string name, object value)
		{
			object old;
			if (values.TryGetValue(name, out old) && Equals(old, value)) return;
			values[name] = value;
			modified = true;
		}

		public void ClearValue(string name)
		{
			if (values.Remove(name)) modified = true;
		}

		public T GetChild<T>(bool onlyExisting, params object[] keys) where T : class, IAllalioConfigurationNode
		{
			return (T)GetChild(typeof(T), onlyExisting, keys ?? new object[0]);
		}

		public T GetChild<T>(object key) where T : class, IAllalioConfigurationNode
		{
			return (T)GetChild(typeof(T), false, new[] { key });
		}

		public IAllalioConfigurationNode GetChild(Type nodeType, bool onlyExisting, object[] keys)
		{
			var keyProperties = AllalioConfigurationNodeFactory.KeyProperties(nodeType);
			foreach (var child in children)
			{
				if (!nodeType.IsAssignableFrom(child.NodeType)) continue;
				if (keys.Length == 0 || KeysMatch(child, keyProperties, keys)) return child;
			}
			if (onlyExisting) return null;
			var node = AddChild(nodeType);
			for (int i = 0; i < keys.Length && i < keyProperties.Length; i++)
				((AllalioConfigurationNode)node).SetPropertyValue(keyProperties[i].Name, keys[i]);
			return node;
		}

		static bool KeysMatch(AllalioConfigurationNode node, System.Reflection.PropertyInfo[] keyProperties, object[] keys)
		{
			if (keyProperties.Length == 0) return false;
			for (int i = 0; i < keys.Length && i < keyProperties.Length; i++)
			{
				var value = node.GetPropertyValue(keyProperties[i].Name, keyProperties[i].PropertyType);
				if (value is string && keys[i] is string)
				{
					if (!string.Equals((string)value, (string)keys[i], StringComparison.OrdinalIgnoreCase)) return false;
				}
				else if (!Equals(value, keys[i])) return false;
			}
			return true;
		}

		public T GetNodeByPath<T>(AllalioPath path, bool onlyExisting) where T : class, IAllalioConfigurationNode
		{
			IAllalioConfigurationNode node = this;
			foreach (var step in path.Steps)
			{
				node = ((AllalioConfigurationNode)node).GetChild(step.NodeType, onlyExisting, step.Keys);
				if (node == null) return null;
			}
			return node as T;
		}

		public T AddChild<T>() where T : class, IAllalioConfigurationNode
		{
			return (T)AddChild(typeof(T));
		}

		public IAllalioConfigurationNode AddChild(Type nodeType)
		{
			var node = AllalioConfigurationNodeFactory.Create(nodeType);
			AttachChild(node);
			return node;
		}

		/// <summary>Appends an existing detached node as the last child.</summary>
		public void AttachChild(AllalioConfigurationNode node)
		{
			if (node.parent != null) node.parent.children.Remove(node);
			node.parent = this;
			children.Add(node);
			modified = true;
		}

		public void Remove()
		{
			if (parent == null) return;
			parent.children.Remove(this);
			parent.modified = true;
			parent = null;
		}

		public void RemoveChild(IAllalioConfigurationNode child)
		{
			var node = child as AllalioConfigurationNode;
			if (node != null && node.parent == this) node.Remove();
		}

		public T Find<T>(params object[] keys) where T : class, IAllalioConfigurationNode
		{
			return GetChild<T>(true, keys);
		}

		/// <summary>The first node of type T in this node's subtree (this node included) that matches the predicate.</summary>
		public T FindDescendant<T>(Func<T, bool> predicate) where T : class, IAllalioConfigurationNode
		{
			return Descendants(true).OfType<T>().FirstOrDefault(i => predicate == null || predicate(i));
		}

		/// <summary>This node (optionally) and all nodes below it, depth first.</summary>
		public IEnumerable<IAllalioConfigurationNode> Descendants(bool includeSelf)
		{
			if (includeSelf) yield return this;
			foreach (var child in children.ToList())
				foreach (var node in child.Descendants(true))
					yield return node;
		}

		public override string ToString()
		{
			var keys = AllalioConfigurationNodeFactory.KeyProperties(NodeType).Select(i => Convert.ToString(GetPropertyValue(i.Name, i.PropertyType)));
			return NodeType.Name + (keys.Any() ? "[" + string.Join(",", keys) + "]" : "");
		}
	}

	/// <summary>The root node of every configuration.</summary>
	[AllalioConfigurationNode(false)]
	public interface ICfgRoot : IAllalioConfigurationNode { }

	/// <summary>Generic helpers over nodes for the stand-in's own code.</summary>
	public static class AllalioConfigurationNodeExtensions
	{
		/// <summary>Enumerates a node's subtree (the node itself first).</summary>
		/// <summary>The node above this one (null for the root).</summary>
		public static IAllalioConfigurationNode ParentNode(this IAllalioConfigurationNode node)
		{
			var n = node as AllalioConfigurationNode;
			return n == null ? null : n.Parent;
		}

		/// <summary>Adds a new child of type T (list items get their keys set afterwards by the caller).</summary>
		public static T AddChild<T>(this IAllalioConfigurationNode node) where T : class, IAllalioConfigurationNode
		{
			return (T)((AllalioConfigurationNode)node).AddChild(typeof(T));
		}

		/// <summary>Removes the node from its parent.</summary>
		public static void RemoveNode(this IAllalioConfigurationNode node)
		{
			var n = node as AllalioConfigurationNode;
			if (n != null) n.Remove();
		}

		/// <summary>The first node of type T in the node's subtree (the node included) that matches the predicate.</summary>
		public static T FindDescendant<T>(this IAllalioConfigurationNode node, Func<T, bool> predicate) where T : class, IAllalioConfigurationNode
		{
			return node.Descendants().OfType<T>().FirstOrDefault(i => predicate == null || predicate(i));
		}

		public static IEnumerable<IAllalioConfigurationNode> Descendants(this IAllalioConfigurationNode node)
		{
			var n = node as AllalioConfigurationNode;
			return n != null ? n.Descendants(true) : Enumerable.Empty<IAllalioConfigurationNode>();
		}

		/// <summary>A value stored on the node under a name that is not an interface property (stand-in model data).</summary>
		public static T GetNodeValue<T>(this IAllalioConfigurationNode node, string name)
		{
			var n = node as AllalioConfigurationNode;
			if (n == null) return default(T);
			var value = n.GetPropertyValue(name, typeof(object));
			return value is T ? (T)value : default(T);
		}

		public static void SetNodeValue(this IAllalioConfigurationNode node, string name, object value)
		{
			var n = node as AllalioConfigurationNode;
			if (n != null) n.SetPropertyValue(name, value);
		}
	}
}
