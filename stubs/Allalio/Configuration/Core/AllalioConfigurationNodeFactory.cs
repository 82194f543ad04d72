// Stand-in for the maker's framework: makes instances of node interfaces at run time. For each interface a class is
// emitted (System.Reflection.Emit) deriving from a base class (AllalioConfigurationNode for nodes); every interface
// property reads/writes the base class's value store by property name. Methods declared on the interface (none are
// expected on nodes) throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Allalio.Configuration
{
	public static class AllalioConfigurationNodeFactory
	{
		static readonly object sync = new object();
		static ModuleBuilder module;
		static readonly Dictionary<Tuple<Type, Type>, Type> implementations = new Dictionary<Tuple<Type, Type>, Type>();
		static readonly Dictionary<Type, PropertyInfo[]> keyProperties = new Dictionary<Type, PropertyInfo[]>();

		/// <summary>A new detached node implementing the node interface.</summary>
		public static AllalioConfigurationNode Create(Type nodeType)
		{
			if (nodeType == null) throw new ArgumentNullException("nodeType");
			if (!nodeType.IsInterface || !typeof(IAllalioConfigurationNode).IsAssignableFrom(nodeType))
				throw new ArgumentException(nodeType.FullName + " is not a configuration node interface.", "nodeType");
			return (AllalioConfigurationNode)Activator.CreateInstance(GetImplementation(nodeType, typeof(AllalioConfigurationNode)));
		}

		public static T Create<T>() where T : class, IAllalioConfigurationNode
		{
			return (T)(object)Create(typeof(T));
		}

		/// <summary>The emitted class implementing the interface on top of the base class. The base class needs a public
		/// parameterless constructor, an abstract or virtual "Type NodeType { get; }" is overridden when present, and
		/// public methods "object GetPropertyValue(string, Type)" and "void SetPropertyValue(string, object)".</summary>
		public static Type GetImplementation(Type interfaceType, Type baseType)
		{
			lock (sync)
			{
				var key = Tuple.Create(interfaceType, baseType);
				Type type;
				if (implementations.TryGetValue(key, out type)) return type;
				type = Emit(interfaceType, baseType);
				implementations[key] = type;
				return type;
			}
		}

		/// <summary>The [AllalioKey] properties of the node interface (in declaration order, base interfaces included).</summary>
		public static PropertyInfo[] KeyProperties(Type nodeType)
		{
			lock (sync)
			{
				PropertyInfo[] result;
				if (keyProperties.TryGetValue(nodeType, out result)) return result;
				result = AllProperties(nodeType).Where(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "AllalioKeyAttribute")).ToArray();
				keyProperties[nodeType] = result;
				return result;
			}
		}

		/// <summary>The readable properties of a node interface and its base interfaces, except IAllalioConfigurationNode's.</summary>
		public static IEnumerable<PropertyInfo> AllProperties(Type nodeType)
		{
			return new[] { nodeType }.Concat(nodeType.GetInterfaces())
				.Where(i => i != typeof(IAllalioConfigurationNode))
				.SelectMany(i => i.GetProperties())
				.Where(p => p.GetIndexParameters().Length == 0)
				.GroupBy(p => p.Name).Select(g => g.First());
		}

		static Type Emit(Type interfaceType, Type baseType)
		{
			if (module == null)
			{
				var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Allalio.ConfigurationNodes.Dynamic"), AssemblyBuilderAccess.Run);
				module = assembly.DefineDynamicModule("Allalio.ConfigurationNodes.Dynamic");
			}
			var name = "Dyn." + baseType.Name + "." + interfaceType.FullName.Replace('+', '.') + "." + implementations.Count;
			var tb = module.DefineType(name, TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed, baseType);
			var getValue = baseType.GetMethod("GetPropertyValue", new[] { typeof(string), typeof(Type) });
			var setValue = baseType.GetMethod("SetPropertyValue", new[] { typeof(string), typeof(object) });
			var typeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");

			var interfaces = new[] { interfaceType }.Concat(interfaceType.GetInterfaces()).Distinct().ToList();
			foreach (var i in interfaces) tb.AddInterfaceImplementation(i);

			var nodeTypeProperty = baseType.GetProperty("NodeType");
			if (nodeTypeProperty != null && nodeTypeProperty.GetGetMethod() != null && nodeTypeProperty.GetGetMethod().IsVirtual)
			{
				var m = tb.DefineMethod("get_NodeType", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName, typeof(Type), Type.EmptyTypes);
				var il = m.GetILGenerator();
				il.Emit(OpCodes.Ldtoken, interfaceType);
				il.Emit(OpCodes.Call, typeFromHandle);
				il.Emit(OpCodes.Ret);
				tb.DefineMethodOverride(m, nodeTypeProperty.GetGetMethod());
			}

			int n = 0;
			foreach (var iface in interfaces)
			{
				// members already implemented by the base class are left to it
				if (iface.IsAssignableFrom(baseType)) continue;
				foreach (var method in iface.GetMethods())
				{
					var parameters = method.GetParameters();
					var m = tb.DefineMethod(iface.Name + "." + method.Name + "." + (n++),
						MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
						method.ReturnType, parameters.Select(p => p.ParameterType).ToArray());
					if (method.IsGenericMethodDefinition)
					{
						var args = method.GetGenericArguments();
						m.DefineGenericParameters(args.Select(a => a.Name).ToArray());
					}
					var il = m.GetILGenerator();
					bool isGetter = method.IsSpecialName && method.Name.StartsWith("get_") && parameters.Length == 0;
					bool isSetter = method.IsSpecialName && method.Name.StartsWith("set_") && parameters.Length == 1;
					if (isGetter && getValue != null)
					{
						il.Emit(OpCodes.Ldarg_0);
						il.Emit(OpCodes.Ldstr, method.Name.Substring(4));
						il.Emit(OpCodes.Ldtoken, method.ReturnType);
						il.Emit(OpCodes.Call, typeFromHandle);
						il.Emit(OpCodes.Call, getValue);
						il.Emit(OpCodes.Unbox_Any, method.ReturnType);
						il.Emit(OpCodes.Ret);
					}
					else if (isSetter && setValue != null)
					{
						il.Emit(OpCodes.Ldarg_0);
						il.Emit(OpCodes.Ldstr, method.Name.Substring(4));
						il.Emit(OpCodes.Ldarg_1);
						if (parameters[0].ParameterType.IsValueType) il.Emit(OpCodes.Box, parameters[0].ParameterType);
						il.Emit(OpCodes.Call, setValue);
						il.Emit(OpCodes.Ret);
					}
					else
					{
						il.Emit(OpCodes.Ldstr, iface.FullName + "." + method.Name + " is not supported by the configuration stand-in.");
						il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(new[] { typeof(string) }));
						il.Emit(OpCodes.Throw);
					}
					tb.DefineMethodOverride(m, method);
				}
			}
			return tb.CreateType();
		}
	}
}
