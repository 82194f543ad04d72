// Stand-in for the maker's framework: reflection helpers (types of an assembly found by attribute).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Allalio.Components.Reflection
{
	public static class AllalioTypeCacheExtensions
	{
		/// <summary>
		/// The types of the assembly that carry TAttribute, each with its attribute; types that
		/// cannot be loaded are skipped.
		/// </summary>
		public static IEnumerable<KeyValuePair<Type, TAttribute>> TypeCache_TypesByAttribute<TAttribute>(this Assembly assembly)
			where TAttribute : Attribute
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types.Where(i => i != null).ToArray();
			}
			return types
				.Select(i => new KeyValuePair<Type, TAttribute>(i, (TAttribute)Attribute.GetCustomAttribute(i, typeof(TAttribute), false)))
				.Where(i => i.Value != null)
				.ToArray();
		}
	}
}
