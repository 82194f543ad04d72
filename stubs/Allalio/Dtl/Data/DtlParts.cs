// Stand-in for the maker's framework: type lookup by name and fast object creation.
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Allalio.Dtl.Parts
{
	/// <summary>Finds types by (assembly-qualified or full) name in the loaded assemblies, with a cache.</summary>
	public static class TypeCache
	{
		static readonly ConcurrentDictionary<string, Type> cache = new ConcurrentDictionary<string, Type>();

		public static Type GetType(string typeName)
		{
			if (string.IsNullOrEmpty(typeName)) return null;
			return cache.GetOrAdd(typeName, name => Type.GetType(name, false)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null));
		}
	}

	/// <summary>Creates instances of one type through its parameterless constructor.</summary>
	public class ObjectCreatorEx
	{
		public ObjectCreatorEx(Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			Type = type;
		}

		public Type Type { get; private set; }

		public object New()
		{
			return Activator.CreateInstance(Type, true);
		}
	}
}
