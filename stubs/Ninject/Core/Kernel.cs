// Stand-in for Ninject 1.x: the kernel contract and the standard kernel that activates services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Core.Infrastructure;
using Ninject.Core.Logging;
using Ninject.Core.Parameters;

namespace Ninject.Core
{
    /// <summary>Resolves services from the bindings of its loaded modules.</summary>
    public interface IKernel : ILocator, IDisposable
    {
        T Get<T>(IParameterCollection parameters);
        object Get(Type type);
        object Get(Type type, IParameterCollection parameters);
        /// <summary>Fills the [Inject] members of an existing object, then calls IInitializable.Initialize.</summary>
        void Inject(object instance);
        /// <summary>Disposes the instance if it is IDisposable and not shared by the kernel.</summary>
        void Release(object instance);
        void Load(params IModule[] modules);
        bool HasBinding(Type service);
    }

    /// <summary>
    /// Kernel with last-binding-wins lookup, implicit self-binding of concrete classes, constructor,
    /// property, field and method injection, and per-kernel [Singleton] instances.
    /// </summary>
    public class StandardKernel : DisposableObject, IKernel
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly object sync = new object();
        private readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();
        private readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
        private readonly List<object> singletonOrder = new List<object>();
        private readonly List<Type> activating = new List<Type>();
        private readonly Dictionary<Type, InjectionPlan> plans = new Dictionary<Type, InjectionPlan>();

        public StandardKernel(params IModule[] modules)
        {
            Load(modules);
        }

        public T Get<T>() { return (T)Get(typeof(T), null); }

        public T Get<T>(IParameterCollection parameters) { return (T)Get(typeof(T), parameters); }

        public object Get(Type type) { return Get(type, null); }

        public object Get(Type type, IParameterCollection parameters)
        {
            if (type == null) throw new ArgumentNullException("type");
            // This stub accepts only its own ParameterCollection and throws for any other
            // IParameterCollection, unlike Ninject, whose kernel takes any implementation of the
            // interface.
            if (parameters != null && !(parameters is ParameterCollection))
                throw new ArgumentException("Only ParameterCollection (With.Parameters) is supported.", "parameters");
            lock (sync)
            {
                ThrowIfDisposed();
                return Resolve(type, null, (ParameterCollection)parameters, false);
            }
        }

        public void Inject(object instance)
        {
            if (instance == null) throw new ArgumentNullException("instance");
            lock (sync)
            {
                ThrowIfDisposed();
                InjectMembers(instance, null);
                var initializable = instance as IInitializable;
                if (initializable != null) initializable.Initialize();
            }
        }

        public void Release(object instance)
        {
            var disposable = instance as IDisposable;
            if (disposable == null) return;
            lock (sync)
            {
                if (singletonOrder.Any(s => ReferenceEquals(s, instance))) return;
                if (bindings.Values.Any(b => b.Implementation == null && b.Provider == null && ReferenceEquals(b.Constant, instance))) return;
            }
            disposable.Dispose();
        }

        public void Load(params IModule[] modules)
        {
            if (modules == null) return;
            lock (sync)
            {
                ThrowIfDisposed();
                foreach (var module in modules)
                {
                    module.Kernel = this;
                    module.Load();
                }
            }
        }

        public bool HasBinding(Type service)
        {
            lock (sync) return bindings.ContainsKey(service);
        }

        internal void AddBinding(Binding binding)
        {
            lock (sync) bindings[binding.Service] = binding;
        }

        /// <summary>Disposes the IDisposable singletons, newest first.</summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing) return;
            List<object> owned;
            lock (sync)
            {
                owned = Enumerable.Reverse(singletonOrder).ToList();
                singletonOrder.Clear();
                singletons.Clear();
            }
            Exception first = null;
            foreach (var disposable in owned.OfType<IDisposable>())
            {
                try { disposable.Dispose(); }
                catch (Exception ex) { first = first ?? ex; }
            }
            if (first != null) ExceptionDispatchInfo.Capture(first).Throw();
        }

        private void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>Resolves a service requested by <paramref name="target"/> (null for a top-level Get).</summary>
        private object Resolve(Type service, Type target, ParameterCollection parameters, bool optional)
        {
            if (service == typeof(IKernel) || service == typeof(ILocator)) return this;
            Binding binding;
            if (bindings.TryGetValue(service, out binding))
            {
                if (binding.Implementation != null) return Activate(binding.Implementation, parameters);
                if (binding.Provider != null)
                    return binding.Provider(new ActivationContext { Kernel = this, Service = service, Target = target });
                return binding.Constant;
            }
            if (service == typeof(ILogger)) return NullLogger.Instance;
            if (IsSelfBindable(service)) return Activate(service, parameters);
            if (optional) return null;
            throw new ActivationException("No binding for " + service.FullName
                + (target != null ? " (requested by " + target.FullName + ")" : "") + ".");
        }

        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsArray && !type.ContainsGenericParameters
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        private object Activate(Type type, ParameterCollection parameters)
        {
            bool singleton = type.IsDefined(typeof(SingletonAttribute), true);
            object instance;
            if (singleton && singletons.TryGetValue(type, out instance)) return instance;
            int index = activating.IndexOf(type);
            if (index >= 0)
            {
                var chain = activating.Skip(index).Concat(new[] { type }).Select(t => t.FullName);
                throw new ActivationException("Cyclic dependency while activating " + type.FullName + ": " + string.Join(" -> ", chain));
            }
            activating.Add(type);
            try
            {
                var constructor = SelectConstructor(type);
                var args = ResolveArguments(constructor.GetParameters(), type, parameters, false);
                instance = Unwrap(() => constructor.Invoke(args));
                InjectMembers(instance, parameters);
                var initializable = instance as IInitializable;
                if (initializable != null) initializable.Initialize();
                if (singleton)
                {
                    singletons[type] = instance;
                    singletonOrder.Add(instance);
                }
                return instance;
            }
            finally
            {
                activating.RemoveAt(activating.Count - 1);
            }
        }

        /// <summary>The constructor marked [Inject], else the public one with the most parameters.</summary>
        private static ConstructorInfo SelectConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.Where(c => c.IsDefined(typeof(InjectAttribute), false)).ToList();
            if (marked.Count > 1) throw new ActivationException(type.FullName + " has more than one [Inject] constructor.");
            var chosen = marked.FirstOrDefault()
                ?? all.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (chosen == null) throw new ActivationException(type.FullName + " has no public constructor and none marked [Inject].");
            return chosen;
        }

        private object[] ResolveArguments(ParameterInfo[] parameters, Type target, ParameterCollection values, bool optional)
        {
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object value;
                if (values != null && values.ConstructorArguments.TryGetValue(parameters[i].Name, out value))
                    args[i] = value;
                else
                    args[i] = Resolve(parameters[i].ParameterType, target, null,
                        optional || parameters[i].IsDefined(typeof(OptionalAttribute), false));
            }
            return args;
        }

        /// <summary>Sets requested property values, then the [Inject] properties, fields and methods.</summary>
        private void InjectMembers(object instance, ParameterCollection values)
        {
            var type = instance.GetType();
            if (values != null)
            {
                foreach (var pair in values.PropertyValues)
                {
                    var property = FindProperty(type, pair.Key);
                    if (property == null) throw new ActivationException(type.FullName + " has no writable property " + pair.Key + ".");
                    Unwrap(() => { property.SetValue(instance, pair.Value, null); return null; });
                }
            }
            var plan = GetPlan(type);
            foreach (var property in plan.Properties)
            {
                if (values != null && values.PropertyValues.ContainsKey(property.Name)) continue;
                bool optional = property.IsDefined(typeof(OptionalAttribute), true);
                var value = Resolve(property.PropertyType, type, null, optional);
                if (value != null || !optional) Unwrap(() => { property.SetValue(instance, value, null); return null; });
            }
            foreach (var field in plan.Fields)
            {
                bool optional = field.IsDefined(typeof(OptionalAttribute), true);
                var value = Resolve(field.FieldType, type, null, optional);
                if (value != null || !optional) field.SetValue(instance, value);
            }
            foreach (var method in plan.Methods)
            {
                var args = ResolveArguments(method.GetParameters(), type, null, method.IsDefined(typeof(OptionalAttribute), true));
                Unwrap(() => method.Invoke(instance, args));
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, Members);
                if (property != null && property.GetSetMethod(true) != null) return property;
            }
            return null;
        }

        /// <summary>The [Inject] members of a type and all its base types (base members first).</summary>
        private InjectionPlan GetPlan(Type type)
        {
            InjectionPlan plan;
            if (plans.TryGetValue(type, out plan)) return plan;
            plan = new InjectionPlan();
            var seen = new HashSet<RuntimeMethodHandle>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var properties = new List<PropertyInfo>();
                foreach (var property in t.GetProperties(Members))
                {
                    if (!Attribute.IsDefined(property, typeof(InjectAttribute), true)) continue;
                    var setter = property.GetSetMethod(true);
                    if (setter == null)
                    {
                        var getter = property.GetGetMethod(true);
                        if (getter != null && getter.GetBaseDefinition().DeclaringType != getter.DeclaringType) continue;
                        throw new ActivationException("[Inject] property " + t.FullName + "." + property.Name + " has no setter.");
                    }
                    if (seen.Add(setter.GetBaseDefinition().MethodHandle)) properties.Add(property);
                }
                var methods = t.GetMethods(Members)
                    .Where(m => Attribute.IsDefined(m, typeof(InjectAttribute), true) && seen.Add(m.GetBaseDefinition().MethodHandle)).ToList();
                plan.Properties.InsertRange(0, properties);
                plan.Fields.InsertRange(0, t.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute), false)));
                plan.Methods.InsertRange(0, methods);
            }
            plans[type] = plan;
            return plan;
        }

        /// <summary>Runs a reflection call and rethrows the target's own exception unwrapped.</summary>
        private static object Unwrap(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private sealed class InjectionPlan
        {
            public readonly List<PropertyInfo> Properties = new List<PropertyInfo>();
            public readonly List<FieldInfo> Fields = new List<FieldInfo>();
            public readonly List<MethodInfo> Methods = new List<MethodInfo>();
        }
    }
}
