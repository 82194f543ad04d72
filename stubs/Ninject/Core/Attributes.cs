// Stand-in for Ninject 1.x: injection attributes and small core contracts.
using System;

namespace Ninject.Core
{
    /// <summary>Marks a constructor, property, field or method to be filled by the kernel.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute { }

    /// <summary>An injected member or parameter that stays null when its service cannot be resolved.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class OptionalAttribute : Attribute { }

    /// <summary>One instance of the class per kernel, shared by every service bound to it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute : Attribute { }

    /// <summary>Called by the kernel once all injection of an instance is done.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Thrown when the kernel cannot build a requested service.</summary>
    [Serializable]
    public class ActivationException : Exception
    {
        public ActivationException() { }
        public ActivationException(string message) : base(message) { }
        public ActivationException(string message, Exception inner) : base(message, inner) { }
    }
}
