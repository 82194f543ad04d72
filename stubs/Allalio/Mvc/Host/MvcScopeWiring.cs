// Stand-in for the maker's framework: finds the [MvcController] classes of the loaded assemblies, attaches those
// whose Checker accepts a view, fills their [Inject] members and connects their [Publish] / [Subscribe] members.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Allalio.Bf.Client.Mvc.Actions;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    /// <summary>Publish / subscribe inside one view scope; keys are compared by their value.</summary>
    public class MvcEventBus
    {
        private readonly Dictionary<string, List<Tuple<int, Action<object, object>>>> handlers = new Dictionary<string, List<Tuple<int, Action<object, object>>>>();

        public static string KeyOf(object key)
        {
            if (key == null) return string.Empty;
            if (key is CustomAttributeTypedArgument)
            {
                var arg = (CustomAttributeTypedArgument)key;
                if (arg.ArgumentType.IsEnum) return arg.ArgumentType.Name + "." + Convert.ToInt64(arg.Value);
                return KeyOf(arg.Value);
            }
            if (key is Enum) return key.GetType().Name + "." + Convert.ToInt64(key);
            // a key given as the number of an MvcEventKeys member is that member's event
            if (key is int) return KeyOf((MvcEventKeys)(int)key);
            var text = key.ToString();
            MvcEventKeys named;
            // a key given by the name of an MvcEventKeys member is that member's event
            if (Enum.TryParse(text, false, out named) && Enum.IsDefined(typeof(MvcEventKeys), text)) return KeyOf(named);
            return text;
        }

        /// <summary>Adds a handler; handlers of one key run by ascending priority, then in the order they were added.</summary>
        public void Subscribe(object key, Action<object, object> handler, int priority = 0)
        {
            var k = KeyOf(key);
            List<Tuple<int, Action<object, object>>> list;
            if (!handlers.TryGetValue(k, out list)) handlers[k] = list = new List<Tuple<int, Action<object, object>>>();
            var index = list.FindIndex(t => t.Item1 > priority);
            list.Insert(index < 0 ? list.Count : index, Tuple.Create(priority, handler));
        }

        public void Clear() { handlers.Clear(); }

        public bool HasSubscribers(object key) { return handlers.ContainsKey(KeyOf(key)); }

        public void Publish(object key, object sender, object args)
        {
            List<Tuple<int, Action<object, object>>> list;
            if (!handlers.TryGetValue(KeyOf(key), out list)) return;
            foreach (var h in list.ToArray()) h.Item2(sender, args);
        }
    }

    /// <summary>Creates and wires the controllers of a view.</summary>
    public static class MvcControllerFactory
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static List<Type> controllerTypes;
        private static readonly object sync = new object();

        /// <summary>The [MvcController] classes of the loaded assemblies (scanned once, then on new assemblies).</summary>
        public static IList<Type> ControllerTypes
        {
            get
            {
                lock (sync)
                {
                    if (controllerTypes == null)
                    {
                        controllerTypes = new List<Type>();
                        scanned = new HashSet<Assembly>();
                    }
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (!scanned.Add(asm) || asm.IsDynamic) continue;
                        Type[] types;
                        try { types = asm.GetTypes(); }
                        catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                        catch { continue; }
                        controllerTypes.AddRange(types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                            && t.IsDefined(typeof(MvcControllerAttribute), false)));
                    }
                    return controllerTypes;
                }
            }
        }

        private static HashSet<Assembly> scanned;

        public static MvcControllerFlags FlagsOf(Type type)
        {
            var a = (MvcControllerAttribute)Attribute.GetCustomAttribute(type, typeof(MvcControllerAttribute), false);
            return a == null ? MvcControllerFlags.None : a.Flags;
        }

        /// <summary>The nested Checker of the class or, failing that, of its nearest base class that has one.</summary>
        public static IChecker CheckerOf(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                var nested = t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(n => typeof(IChecker).IsAssignableFrom(n) && !n.IsAbstract && !n.ContainsGenericParameters);
                if (nested != null) return (IChecker)Activator.CreateInstance(nested, true);
            }
            return null;
        }

        /// <summary>Whether a controller class goes to the view: its checker decides; without one, only forced ones.</summary>
        public static bool Accepts(Type type, IMvcBaseView view, IMvcTemplate template)
        {
            var flags = FlagsOf(type);
            var self = typeof(IMvcSelfChecker).IsAssignableFrom(type);
            if ((flags & MvcControllerFlags.Manual) != 0 && !self) return false;
            if ((flags & MvcControllerFlags.ClientOnly) != 0 && BfcApplication.ApplicationKind == BfcMainFormKind.ServerManager) return false;
            // a controller depending on entity objects reads the rows of entity views only
            if ((flags & MvcControllerFlags.DependOnEntityObjects) != 0 && (view.ViewInfo == null || !Allalio.Bf.CfgEntityModel.IsEntityItemDefined(view.ViewInfo))) return false;
            var checker = CheckerOf(type);
            try
            {
                if (self) return ((IMvcSelfChecker)Activator.CreateInstance(type, true)).IsAttachableToView(view, template)
                    && (checker == null || checker.IsAttachableToView(view, template));
                if (checker != null) return checker.IsAttachableToView(view, template);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Checker of " + type.FullName + " failed: " + ex.Message);
                return false;
            }
            return (flags & MvcControllerFlags.AttachForced) != 0;
        }

        public static object Create(Type type, IKernel kernel)
        {
            if (type.GetConstructor(All, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(type, true);
            return kernel.Get(type);
        }

        /// <summary>Fills [Inject] properties, fields and methods: from the view scope first, then from the kernel.</summary>
        public static void Inject(object instance, MvcViewScope scope)
        {
            for (var t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var p in t.GetProperties(All | BindingFlags.DeclaredOnly))
                {
                    if (!IsInject(p)) continue;
                    var setter = p.GetSetMethod(true);
                    if (setter == null || p.GetIndexParameters().Length > 0) continue;
                    if (p.GetGetMethod(true) != null && p.GetValue(instance, null) != null && typeof(MvcBaseAction).IsAssignableFrom(p.PropertyType)) continue;
                    var value = Resolve(p.PropertyType, scope, instance);
                    if (value != null) p.SetValue(instance, value, null);
                }
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                {
                    if (!IsInject(f)) continue;
                    var value = Resolve(f.FieldType, scope, instance);
                    if (value != null) f.SetValue(instance, value);
                }
                foreach (var m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    if (!IsInject(m)) continue;
                    var args = m.GetParameters().Select(p => Resolve(p.ParameterType, scope, instance)).ToArray();
                    m.Invoke(instance, args);
                }
            }
        }

        private static bool IsInject(MemberInfo m)
        {
            return m.GetCustomAttributes(true).Any(a => a.GetType().Name == "InjectAttribute");
        }

        /// <summary>A controller or service of the scope of the given type, else the kernel's; null when neither has one.</summary>
        public static object Resolve(Type type, MvcViewScope scope, object requester)
        {
            if (scope != null)
            {
                if (type.IsInstanceOfType(scope.View) && !(type == typeof(object))) return scope.View;
                foreach (var s in scope.Services)
                    if (!ReferenceEquals(s, requester) && type.IsInstanceOfType(s)) return s;
                var templateService = scope.View == null || scope.View.Template == null ? null
                    : scope.View.Template.Services.All.FirstOrDefault(type.IsInstanceOfType);
                if (templateService != null) return templateService;
            }
            var kernel = scope == null ? null : scope.Kernel;
            if (kernel == null) return null;
            if (type.IsInterface || type.IsAbstract)
            {
                if (!kernel.HasBinding(type) && type != typeof(IKernel) && type.Name != "ILogger") return null;
            }
            try { return kernel.Get(type); }
            catch (Exception ex)
            {
                Trace.WriteLine("Cannot inject " + type.FullName + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>The [MvcAction] members of a controller; each gets its caption, category, shortcut and flags.</summary>
        public static IEnumerable<MvcBaseAction> SetupActions(object controller)
        {
            var result = new List<MvcBaseAction>();
            for (var t = controller.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMembers(All | BindingFlags.DeclaredOnly))
                {
                    var attr = (MvcActionAttribute)Attribute.GetCustomAttribute(m, typeof(MvcActionAttribute), true);
                    if (attr == null) continue;
                    var p = m as PropertyInfo;
                    var f = m as FieldInfo;
                    MvcBaseAction action = null;
                    if (p != null && p.GetGetMethod(true) != null && p.GetIndexParameters().Length == 0)
                    {
                        action = p.GetValue(controller, null) as MvcBaseAction;
                        if (action == null && p.GetSetMethod(true) != null && typeof(MvcBaseAction).IsAssignableFrom(p.PropertyType) && !p.PropertyType.IsAbstract)
                        {
                            action = (MvcBaseAction)Activator.CreateInstance(p.PropertyType, true);
                            p.SetValue(controller, action, null);
                        }
                    }
                    else if (f != null)
                    {
                        action = f.GetValue(controller) as MvcBaseAction;
                        if (action == null && typeof(MvcBaseAction).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                        {
                            action = (MvcBaseAction)Activator.CreateInstance(f.FieldType, true);
                            f.SetValue(controller, action);
                        }
                    }
                    if (action == null || result.Contains(action)) continue;
                    action.Id = t.FullName + "." + m.Name;
                    if (action.Caption == null) action.Caption = attr.Caption ?? m.Name;
                    if (action.Category == null) action.Category = attr.Category;
                    if (action.ShortCut == System.Windows.Forms.Keys.None) action.ShortCut = attr.ShortCut;
                    action.Flags |= attr.Flags;
                    if (action.Controller == null) action.Controller = controller;
                    result.Add(action);
                }
            }
            return result;
        }

        /// <summary>The key of a [Publish] / [Subscribe] attribute (its first constructor argument).</summary>
        private static IEnumerable<Tuple<object, int>> KeysOf(MemberInfo member, string attributeName)
        {
            foreach (var data in CustomAttributeData.GetCustomAttributes(member))
            {
                if (data.Constructor.DeclaringType.Name != attributeName) continue;
                var priority = data.ConstructorArguments.Count > 1 && data.ConstructorArguments[1].Value is int ? (int)data.ConstructorArguments[1].Value : 0;
                if (data.ConstructorArguments.Count > 0) yield return Tuple.Create((object)data.ConstructorArguments[0], priority);
                else
                {
                    var named = data.NamedArguments.FirstOrDefault();
                    if (named.MemberInfo != null) yield return Tuple.Create((object)named.TypedValue, priority);
                }
            }
        }

        /// <summary>Connects the [Publish] events and [Subscribe] methods of a controller to the bus.</summary>
        public static void Wire(object controller, MvcEventBus bus)
        {
            for (var t = controller.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    foreach (var key in KeysOf(m, "SubscribeAttribute"))
                    {
                        var method = m;
                        bus.Subscribe(key.Item1, (sender, args) => InvokeSubscriber(controller, method, sender, args), key.Item2);
                    }
                }
                foreach (var e in t.GetEvents(All | BindingFlags.DeclaredOnly))
                {
                    foreach (var key in KeysOf(e, "PublishAttribute"))
                    {
                        var relay = new MvcEventRelay(bus, key.Item1);
                        try
                        {
                            var handler = Delegate.CreateDelegate(e.EventHandlerType, relay, typeof(MvcEventRelay).GetMethod("Raise"), false)
                                ?? Delegate.CreateDelegate(e.EventHandlerType, relay, typeof(MvcEventRelay).GetMethod("RaiseObject"), false);
                            if (handler != null) e.GetAddMethod(true).Invoke(controller, new object[] { handler });
                        }
                        catch (Exception ex) { Trace.WriteLine("Cannot publish " + e.Name + ": " + ex.Message); }
                    }
                }
            }
        }

        private static void InvokeSubscriber(object controller, MethodInfo method, object sender, object args)
        {
            var ps = method.GetParameters();
            object[] values;
            if (ps.Length == 0) values = new object[0];
            else if (ps.Length == 1) values = new[] { Fit(ps[0].ParameterType, args) };
            else
            {
                values = new object[ps.Length];
                values[0] = sender;
                values[1] = Fit(ps[1].ParameterType, args);
            }
            if (ps.Length >= 2 && args != null && values[1] == null) return;
            try { method.Invoke(controller, values); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private static object Fit(Type type, object args)
        {
            if (args == null || type.IsInstanceOfType(args)) return args;
            if (typeof(MvcFirstEventEventArgs) == type) return new MvcFirstEventEventArgs(false);
            if (type == typeof(EventArgs)) return EventArgs.Empty;
            return null;
        }
    }

    /// <summary>Target of the handlers added to [Publish] events.</summary>
    public class MvcEventRelay
    {
        private readonly MvcEventBus bus;
        private readonly object key;

        public MvcEventRelay(MvcEventBus bus, object key) { this.bus = bus; this.key = key; }

        public void Raise(object sender, EventArgs args) { bus.Publish(key, sender, args); }
        public void RaiseObject(object sender, object args) { bus.Publish(key, sender, args); }
    }

    /// <summary>A controller class that decides itself whether it fits a view (used by generic base controllers).</summary>
    public interface IMvcSelfChecker
    {
        bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template);
    }
}
