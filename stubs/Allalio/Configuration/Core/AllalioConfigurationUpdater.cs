// Stand-in for the maker's framework: configuration updaters (classes that add default content to a configuration) and
// the common data-type registrations run before default content is merged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Core;

namespace Allalio.Configuration
{
	/// <summary>Adds or changes content of a configuration.</summary>
	public interface IAllalioConfigurationUpdater
	{
		void UpdateConfiguration(IAllalioConfiguration configuration);
	}

	/// <summary>Marks an updater: the kind of configuration it applies to (a name or an enum value), its order among the
	/// updaters of that kind, and whether it runs when the updaters of the kind are run together.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public class AllalioConfigurationUpdaterAttribute : Attribute
	{
		public AllalioConfigurationUpdaterAttribute(object kind, int order) : this(kind, order, true) { }
		public AllalioConfigurationUpdaterAttribute(object kind, int order, bool autoRun)
		{
			Kind = kind;
			Order = order;
			AutoRun = autoRun;
		}
		public object Kind { get; private set; }
		public int Order { get; private set; }
		public bool AutoRun { get; private set; }
	}

	public static class AllalioConfigurationUpdaterExtensions
	{
		/// <summary>Gets the updater from the kernel (so its [Inject] members are filled) and runs it on the configuration.</summary>
		public static void UpdateConfiguration<TUpdater>(this IKernel kernel, IAllalioConfiguration configuration)
		{
			var updater = kernel.Get<TUpdater>() as IAllalioConfigurationUpdater;
			if (updater == null) throw new InvalidOperationException(typeof(TUpdater).FullName + " is not a configuration updater.");
			updater.UpdateConfiguration(configuration);
		}

		/// <summary>Runs, in their order, the updaters of the assemblies whose attribute has this kind (and AutoRun, unless
		/// all of the kind are asked for: the ones without AutoRun run only when their kind is run by name).</summary>
		public static void RunUpdaters(this IKernel kernel, IAllalioConfiguration configuration, object kind, IEnumerable<Assembly> assemblies, bool autoRunOnly = true)
		{
			var updaters = assemblies.Distinct()
				.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.Where(t => t.IsClass && !t.IsAbstract && typeof(IAllalioConfigurationUpdater).IsAssignableFrom(t))
				.SelectMany(t => t.GetCustomAttributes(typeof(AllalioConfigurationUpdaterAttribute), false).Cast<AllalioConfigurationUpdaterAttribute>()
					.Where(a => (a.AutoRun || !autoRunOnly) && Equals(a.Kind, kind)).Select(a => new { Type = t, a.Order }))
				.OrderBy(i => i.Order).ToList();
			foreach (var item in updaters)
				((IAllalioConfigurationUpdater)kernel.Get(item.Type)).UpdateConfiguration(configuration);
		}
	}

	public static class AllalioConfigurationDataTypesExtensions
	{
		/// <summary>Registers the node types of the framework's common nodes (strings, images, urls...).</summary>
		public static void RegisterCommonDataTypes(this IAllalioConfiguration configuration)
		{
			RegisterNamespaces(configuration, "Allalio.Configuration");
		}

		/// <summary>Registers the node types of the views, bar layouts and controls model.</summary>
		public static void RegisterControlsData(this IAllalioConfiguration configuration)
		{
			RegisterNamespaces(configuration, "Allalio.Bf.Configuration");
		}

		/// <summary>Registers the node types of filters.</summary>
		public static void RegisterFiltersData(this IAllalioConfiguration configuration)
		{
			RegisterNamespaces(configuration, "Allalio.Bf.Configuration.Filter");
		}

		/// <summary>The schema of a configuration made by the stand-in (AllalioConfiguration or a local configuration).</summary>
		public static AllalioConfigurationSchema SchemaOf(IAllalioConfiguration configuration)
		{
			var c = configuration as AllalioConfiguration;
			if (c != null) return c.Schema;
			var property = configuration.GetType().GetProperty("Schema");
			return (AllalioConfigurationSchema)property.GetValue(configuration, null);
		}

		static void RegisterNamespaces(IAllalioConfiguration configuration, string prefix)
		{
			SchemaOf(configuration).RegisterObjects(typeof(IAllalioConfigurationNode).Assembly.GetTypes()
				.Where(t => t.IsInterface && t.Namespace != null && (t.Namespace == prefix || t.Namespace.StartsWith(prefix + "."))
					&& t.IsDefined(typeof(AllalioConfigurationNodeAttribute), false)));
		}
	}
}
