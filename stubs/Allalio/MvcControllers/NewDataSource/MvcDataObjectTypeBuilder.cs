// Stand-in for the maker's framework: builds at run time the class of a view's data objects (base class + view interfaces).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource
{
    /// <summary>
    /// Makes a class that derives from a base class and implements interfaces: interface properties the base class has
    /// (same name and type) map to them, the others get a field of their own (on a data object: its value store, so
    /// that a change marks it modified and is reported). Built classes are cached.
    /// </summary>
    public static class MvcDataObjectTypeBuilder
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        static ModuleBuilder module;
        static int counter;

        /// <summary>Public instance properties of a class or of an interface and the interfaces it extends.</summary>
        public static IEnumerable<PropertyInfo> AllProperties(Type type)
        {
            if (!type.IsInterface)
                return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return new[] { type }.Concat(type.GetInterfaces()).SelectMany(t => t.GetProperties());
        }

        public static Type Build(Type baseType, IEnumerable<Type> interfaces)
        {
            var all = (interfaces ?? new Type[0]).Where(i => i != null && i.IsInterface && !i.IsAssignableFrom(baseType))
                .SelectMany(i => new[] { i }.Concat(i.GetInterfaces())).Distinct()
                .Where(i => !i.IsAssignableFrom(baseType) && (i.IsPublic || i.IsNestedPublic)).ToList();
            if (all.Count == 0 || baseType.IsSealed)
                return baseType;
            var key = baseType.AssemblyQualifiedName + "|" + string.Join("|", all.Select(i => i.AssemblyQualifiedName).OrderBy(s => s));
            lock (cache)
            {
                Type result;
                if (!cache.TryGetValue(key, out result))
                    cache[key] = result = Emit(baseType, all);
                return result;
            }
        }

        static Type Emit(Type baseType, List<Type> interfaces)
        {
            if (module == null)
            {
                var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("MvcDataObjects"), AssemblyBuilderAccess.Run);
                module = asm.DefineDynamicModule("MvcDataObjects");
            }
            var tb = module.DefineType("MvcDataObjects." + baseType.Name + "_" + (++counter),
                TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Serializable, baseType, interfaces.ToArray());

            var ctor = baseType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                var cb = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
                var il = cb.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, ctor);
                il.Emit(OpCodes.Ret);
            }

            var fields = new Dictionary<string, FieldBuilder>();
            var stored = typeof(Allalio.Components.DataObject.AllalioBaseDataObject).IsAssignableFrom(baseType);
            var publicNames = new HashSet<string>(baseType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(bp => bp.Name));
            foreach (var itf in interfaces)
            {
                foreach (var m in itf.GetMethods())
                {
                    if (m.IsSpecialName && (m.Name.StartsWith("get_") || m.Name.StartsWith("set_")))
                        continue;
                    var mb = tb.DefineMethod(itf.Name + "." + m.Name, MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                        m.ReturnType, m.GetParameters().Select(p => p.ParameterType).ToArray());
                    var il = mb.GetILGenerator();
                    il.Emit(OpCodes.Ldstr, itf.Name + "." + m.Name);
                    il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(new[] { typeof(string) }));
                    il.Emit(OpCodes.Throw);
                    tb.DefineMethodOverride(mb, m);
                }
                foreach (var p in itf.GetProperties())
                {
                    if (p.GetIndexParameters().Length > 0)
                        continue;
                    var baseProp = baseType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(bp => bp.Name == p.Name && bp.PropertyType == p.PropertyType && bp.GetIndexParameters().Length == 0);
                    FieldBuilder field = null;
                    if (baseProp == null)
                    {
                        var fkey = p.Name + ":" + p.PropertyType.FullName;
                        if (!fields.TryGetValue(fkey, out field))
                            fields[fkey] = field = tb.DefineField("_" + p.Name + "_" + fields.Count, p.PropertyType, FieldAttributes.Private);
                    }
                    // The first property of a name becomes a public property (so binding sees it), later ones with the same
                    // name are explicit implementations.
                    var isPublic = baseProp == null && publicNames.Add(p.Name);
                    var pb = tb.DefineProperty(isPublic ? p.Name : itf.Name + "." + p.Name, PropertyAttributes.None, p.PropertyType, null);
                    var attrs = (isPublic ? MethodAttributes.Public : MethodAttributes.Private) | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;
                    var prefix = isPublic ? "" : itf.Name + ".";
                    if (p.CanRead)
                    {
                        var get = tb.DefineMethod(prefix + "get_" + p.Name, attrs, p.PropertyType, Type.EmptyTypes);
                        var il = get.GetILGenerator();
                        il.Emit(OpCodes.Ldarg_0);
                        if (field != null && stored)
                        {
                            il.Emit(OpCodes.Ldstr, p.Name);
                            il.Emit(OpCodes.Call, typeof(Allalio.Components.DataObject.AllalioBaseDataObject).GetMethod("GetStored").MakeGenericMethod(p.PropertyType));
                        }
                        else if (field != null)
                            il.Emit(OpCodes.Ldfld, field);
                        else if (baseProp.CanRead)
                            il.Emit(OpCodes.Call, baseProp.GetGetMethod());
                        else
                        {
                            il.Emit(OpCodes.Pop);
                            var local = il.DeclareLocal(p.PropertyType);
                            il.Emit(OpCodes.Ldloca_S, local);
                            il.Emit(OpCodes.Initobj, p.PropertyType);
                            il.Emit(OpCodes.Ldloc, local);
                        }
                        il.Emit(OpCodes.Ret);
                        pb.SetGetMethod(get);
                        tb.DefineMethodOverride(get, p.GetGetMethod());
                    }
                    if (p.CanWrite)
                    {
                        var set = tb.DefineMethod(prefix + "set_" + p.Name, attrs, null, new[] { p.PropertyType });
                        var il = set.GetILGenerator();
                        if (field != null && stored)
                        {
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldstr, p.Name);
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Call, typeof(Allalio.Components.DataObject.AllalioBaseDataObject).GetMethod("SetStored").MakeGenericMethod(p.PropertyType));
                        }
                        else if (field != null)
                        {
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Stfld, field);
                        }
                        else if (baseProp.CanWrite && baseProp.GetSetMethod() != null)
                        {
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Call, baseProp.GetSetMethod());
                        }
                        il.Emit(OpCodes.Ret);
                        pb.SetSetMethod(set);
                        tb.DefineMethodOverride(set, p.GetSetMethod());
                    }
                    else if (isPublic)
                    {
                        // A read-only interface property still gets a public setter so that the data can be filled.
                        var set = tb.DefineMethod("set_" + p.Name, MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, new[] { p.PropertyType });
                        var il = set.GetILGenerator();
                        il.Emit(OpCodes.Ldarg_0);
                        if (stored)
                        {
                            il.Emit(OpCodes.Ldstr, p.Name);
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Call, typeof(Allalio.Components.DataObject.AllalioBaseDataObject).GetMethod("SetStored").MakeGenericMethod(p.PropertyType));
                        }
                        else
                        {
                            il.Emit(OpCodes.Ldarg_1);
                            il.Emit(OpCodes.Stfld, field);
                        }
                        il.Emit(OpCodes.Ret);
                        pb.SetSetMethod(set);
                    }
                }
            }
            return tb.CreateType();
        }
    }
}
