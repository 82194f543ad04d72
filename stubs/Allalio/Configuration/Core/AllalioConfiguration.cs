// Stand-in for the maker's framework: the configuration (root node + schema of registered node types) and its XML file.
// File format: <Configuration> with one element per node, named after its interface (Type.Name); simple property values
// are attributes; other values (arrays, types, values with no interface property) are <_v n="name" t="type">text</_v>
// (arrays: <_v n="name" t="elementType[]"><i>text</i>...</_v>; a structure with no text form: <_v n="name" t="type" f="binary">base64
// of its serialization</_v>). Elements of node types the schema does not know are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

namespace Allalio.Configuration
{
	/// <summary>The node types a configuration can hold.</summary>
	public class AllalioConfigurationSchema
	{
		readonly Dictionary<string, Type> byName = new Dictionary<string, Type>();
		readonly List<Type> types = new List<Type>();

		public void RegisterObjects(params Type[] nodeTypes)
		{
			RegisterObjects((IEnumerable<Type>)nodeTypes);
		}

		public void RegisterObjects(IEnumerable<Type> nodeTypes)
		{
			foreach (var type in nodeTypes)
			{
				if (type == null || types.Contains(type)) continue;
				types.Add(type);
				byName[type.Name] = type;
				byName[type.FullName] = type;
			}
		}

		public IEnumerable<Type> Types { get { return types; } }

		public bool IsRegistered(Type nodeType) { return types.Contains(nodeType); }

		public Type FindType(string name)
		{
			Type type;
			return byName.TryGetValue(name, out type) ? type : null;
		}
	}

	/// <summary>A configuration: a tree of nodes below Root, the schema of its node types, and the file it is kept in.</summary>
	public interface IAllalioConfiguration
	{
		IAllalioConfigurationNode Root { get; }
		/// <summary>Folder of the file.</summary>
		string StorePath { get; set; }
		/// <summary>File name (with extension) inside StorePath.</summary>
		string FileName { get; set; }
		/// <summary>Writes the nodes and the values that were set (the difference from an empty tree) to the file.</summary>
		void SaveDifference();
	}

	public class AllalioConfiguration : IAllalioConfiguration
	{
		readonly AllalioConfigurationSchema schema;
		AllalioConfigurationNode root;

		public AllalioConfiguration() : this(new AllalioConfigurationSchema()) { }

		public AllalioConfiguration(AllalioConfigurationSchema schema)
		{
			this.schema = schema;
			Clear();
		}

		public IAllalioConfigurationNode Root { get { return root; } }
		public AllalioConfigurationSchema Schema { get { return schema; } }
		public string StorePath { get; set; }
		public string FileName { get; set; }

		public string FullFileName
		{
			get { return Path.Combine(StorePath ?? "", FileName ?? "configuration.xml"); }
		}

		/// <summary>Replaces the tree by an empty root.</summary>
		public void Clear()
		{
			root = AllalioConfigurationNodeFactory.Create(typeof(ICfgRoot));
			root.Configuration = this;
		}

		public bool IsModified { get { return root.IsModified; } }

		public void ResetModified() { root.ResetModified(); }

		public void SaveDifference() { Save(); }

		public void Save()
		{
			var file = FullFileName;
			var folder = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
			ToXml().Save(file);
		}

		/// <summary>Loads the file into the tree (merging with what is there); false when there is no file.</summary>
		public bool Load()
		{
			var file = FullFileName;
			if (!File.Exists(file)) return false;
			Merge(XDocument.Load(file));
			return true;
		}

		public XDocument ToXml()
		{
			return new XDocument(Write(root, "Configuration"));
		}

		/// <summary>Adds the nodes of the document to the tree: a non-list node or a list item with the same keys is
		/// updated, others are added.</summary>
		public void Merge(XDocument document)
		{
			if (document.Root != null) Read(document.Root, root);
		}

		public void Merge(Stream stream)
		{
			Merge(XDocument.Load(stream));
		}

		static XElement Write(AllalioConfigurationNode node, string elementName)
		{
			var element = new XElement(elementName);
			var properties = AllalioConfigurationNodeFactory.AllProperties(node.NodeType).ToDictionary(i => i.Name);
			foreach (var name in node.ValueNames)
			{
				var value = node.GetPropertyValue(name, typeof(object));
				if (value == null) continue;
				PropertyInfo property;
				if (properties.TryGetValue(name, out property) && IsSimple(property.PropertyType) && value.GetType() == (Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType))
					element.SetAttributeValue(name, ToText(value));
				else
				{
					var v = WriteValue(name, value);
					if (v != null) element.Add(v);
				}
			}
			foreach (AllalioConfigurationNode child in node.ChildNodes)
				element.Add(Write(child, child.NodeType.Name));
			return element;
		}

		static bool IsSimple(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal) || type == typeof(TimeSpan);
		}

		static string ToText(object value)
		{
			if (value is Type) return ((Type)value).AssemblyQualifiedName;
			var converter = TypeDescriptor.GetConverter(value.GetType());
			return converter.ConvertToInvariantString(value);
		}

		static object FromText(string text, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(Type)) return Type.GetType(text, false);
			if (type == typeof(string)) return text;
			var converter = TypeDescriptor.GetConverter(type);
			return converter.ConvertFromInvariantString(text);
		}

		static XElement WriteValue(string name, object value)
		{
			var element = new XElement("_v", new XAttribute("n", name));
			if (value is Type)
			{
				element.SetAttributeValue("t", "System.Type");
				element.Value = ToText(value);
				return element;
			}
			if (value is IEnumerable && !(value is string))
			{
				var elementType = value.GetType().IsArray ? value.GetType().GetElementType() : typeof(string);
				element.SetAttributeValue("t", (elementType == typeof(Type) ? "System.Type" : elementType.AssemblyQualifiedName) + "[]");
				foreach (var item in (IEnumerable)value)
					element.Add(new XElement("i", item == null ? "" : ToText(item)));
				return element;
			}
			var converter = TypeDescriptor.GetConverter(value.GetType());
			element.SetAttributeValue("t", value.GetType().AssemblyQualifiedName);
			if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
			{
				element.Value = ToText(value);
				return element;
			}
			// a value with no text form (a lookup value) is kept serialized; one that cannot be is left out
			if (!value.GetType().IsValueType || !value.GetType().IsSerializable) return null;
			element.SetAttributeValue("f", "binary");
			using (var stream = new MemoryStream())
			{
				try { new BinaryFormatter().Serialize(stream, value); }
				catch (System.Runtime.Serialization.SerializationException) { return null; }
				element.Value = Convert.ToBase64String(stream.ToArray());
			}
			return element;
		}

		static object ReadValue(XElement element)
		{
			var typeName = (string)element.Attribute("t") ?? "System.String";
			bool isArray = typeName.EndsWith("[]");
			if (isArray) typeName = typeName.Substring(0, typeName.Length - 2);
			var type = typeName == "System.Type" ? typeof(Type) : Type.GetType(typeName, false);
			if (type == null) return null;
			if ((string)element.Attribute("f") == "binary")
				using (var stream = new MemoryStream(Convert.FromBase64String(element.Value)))
					return new BinaryFormatter().Deserialize(stream);
			if (!isArray) return FromText(element.Value, type);
			var items = element.Elements("i").Select(i => FromText(i.Value, type)).ToList();
			var array = Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
			return array;
		}

		void Read(XElement element, AllalioConfigurationNode node)
		{
			var properties = AllalioConfigurationNodeFactory.AllProperties(node.NodeType).ToDictionary(i => i.Name);
			foreach (var attribute in element.Attributes())
			{
				PropertyInfo property;
				if (!properties.TryGetValue(attribute.Name.LocalName, out property)) continue;
				try { node.SetPropertyValue(property.Name, FromText(attribute.Value, property.PropertyType)); }
				catch (Exception) { }
			}
			// keyless list items are matched with the existing ones by position among the children of their type
			var positions = new Dictionary<Type, int>();
			foreach (var child in element.Elements())
			{
				if (child.Name.LocalName == "_v")
				{
					try
					{
						var value = ReadValue(child);
						if (value != null) node.SetPropertyValue((string)child.Attribute("n"), value);
					}
					catch (Exception) { }
					continue;
				}
				var type = schema.FindType(child.Name.LocalName);
				if (type == null) continue;
				var keyProperties = AllalioConfigurationNodeFactory.KeyProperties(type);
				AllalioConfigurationNode target;
				if (keyProperties.Length == 0 && !IsListItem(type))
					target = (AllalioConfigurationNode)node.GetChild(type, false, new object[0]);
				else if (keyProperties.Length > 0 && keyProperties.All(k => child.Attribute(k.Name) != null))
				{
					var keys = keyProperties.Select(k => FromText(child.Attribute(k.Name).Value, k.PropertyType)).ToArray();
					target = (AllalioConfigurationNode)node.GetChild(type, false, keys);
				}
				else
				{
					int position;
					positions.TryGetValue(type, out position);
					positions[type] = position + 1;
					target = node.ChildNodes.Where(c => ((AllalioConfigurationNode)c).NodeType == type).Skip(position).FirstOrDefault() as AllalioConfigurationNode
						?? (AllalioConfigurationNode)node.AddChild(type);
				}
				Read(child, target);
			}
		}

		static bool IsListItem(Type type)
		{
			var attribute = (AllalioConfigurationNodeAttribute)Attribute.GetCustomAttribute(type, typeof(AllalioConfigurationNodeAttribute), false);
			return attribute != null && attribute.IsListItem;
		}
	}
}
