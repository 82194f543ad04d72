// Stand-in for Ninject 1.x: modules and the fluent binding syntax.
using System;

namespace Ninject.Core
{
    /// <summary>A set of bindings loaded into a kernel.</summary>
    public interface IModule
    {
        IKernel Kernel { get; set; }
        void Load();
    }

    /// <summary>Base module; Load declares bindings with Bind.</summary>
    public abstract class StandardModule : IModule
    {
        public IKernel Kernel { get; set; }

        public abstract void Load();

        protected IBindingTarget<T> Bind<T>()
        {
            return new BindingTarget<T>(new BindingTarget(Registry, typeof(T)));
        }

        protected IBindingTarget Bind(Type service)
        {
            if (service == null) throw new ArgumentNullException("service");
            return new BindingTarget(Registry, service);
        }

        /// <summary>Binds a service to a factory that sees the whole activation context.</summary>
        internal void BindProvider(Type service, Func<ActivationContext, object> provider)
        {
            new BindingTarget(Registry, service).ToProvider(provider);
        }

        private StandardKernel Registry
        {
            get
            {
                var kernel = Kernel as StandardKernel;
                if (kernel == null)
                    throw new InvalidOperationException("Module " + GetType().Name + " is not loaded into a StandardKernel.");
                return kernel;
            }
        }
    }

    /// <summary>Completes a binding started by Bind(Type).</summary>
    public interface IBindingTarget
    {
        /// <summary>
        /// Each completion here adds its binding to the kernel at once and returns void, so nothing
        /// can be chained after it. In Ninject 1.x these calls return further syntax for
        /// conditions, scope and parameters, and the target also offers ToProvider, which this
        /// interface lacks.
        /// </summary>
        void To(Type implementation);
        void ToSelf();
        void ToConstant(object value);
    }

    /// <summary>Completes a binding started by Bind&lt;T&gt;().</summary>
    public interface IBindingTarget<T>
    {
        void To<TImpl>() where TImpl : T;
        void ToSelf();
        void ToConstant(T value);
        void ToMethod(Func<IKernel, T> factory);
    }

    /// <summary>What the kernel knows while it resolves one service.</summary>
    internal sealed class ActivationContext
    {
        public StandardKernel Kernel;
        public Type Service;
        /// <summary>Type being activated that asked for the service; null for a top-level Get.</summary>
        public Type Target;
    }

    /// <summary>A finished binding: an Implementation to activate, a Provider to call, or else the Constant.</summary>
    internal sealed class Binding
    {
        public Type Service;
        public Type Implementation;
        public Func<ActivationContext, object> Provider;
        public object Constant;
    }

    internal sealed class BindingTarget : IBindingTarget
    {
        private readonly StandardKernel kernel;
        private readonly Type service;

        public BindingTarget(StandardKernel kernel, Type service)
        {
            this.kernel = kernel;
            this.service = service;
        }

        public void To(Type implementation)
        {
            if (implementation == null) throw new ArgumentNullException("implementation");
            if (implementation.IsAbstract || implementation.IsInterface || !service.IsAssignableFrom(implementation))
                throw new ArgumentException(implementation.FullName + " is not a concrete implementation of " + service.FullName + ".");
            kernel.AddBinding(new Binding { Service = service, Implementation = implementation });
        }

        public void ToSelf()
        {
            To(service);
        }

        public void ToConstant(object value)
        {
            if (value != null && !service.IsInstanceOfType(value))
                throw new ArgumentException("Constant of type " + value.GetType().FullName + " is not a " + service.FullName + ".");
            kernel.AddBinding(new Binding { Service = service, Constant = value });
        }

        public void ToProvider(Func<ActivationContext, object> provider)
        {
            if (provider == null) throw new ArgumentNullException("provider");
            kernel.AddBinding(new Binding { Service = service, Provider = provider });
        }
    }

    internal sealed class BindingTarget<T> : IBindingTarget<T>
    {
        private readonly BindingTarget inner;

        public BindingTarget(BindingTarget inner)
        {
            this.inner = inner;
        }

        public void To<TImpl>() where TImpl : T { inner.To(typeof(TImpl)); }
        public void ToSelf() { inner.ToSelf(); }
        public void ToConstant(T value) { inner.ToConstant(value); }

        public void ToMethod(Func<IKernel, T> factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            inner.ToProvider(context => factory(context.Kernel));
        }
    }
}
