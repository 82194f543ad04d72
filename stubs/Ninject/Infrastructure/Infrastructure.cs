// Stand-in for Ninject 1.x: service locator contract, disposable base class and argument checks.
using System;

namespace Ninject.Core.Infrastructure
{
    /// <summary>Resolves services by type.</summary>
    public interface ILocator
    {
        T Get<T>();
    }

    /// <summary>A disposable object that tells whether it was disposed.</summary>
    public interface IDisposableEx : IDisposable
    {
        bool IsDisposed { get; }
    }

    /// <summary>Checks that throw when a condition does not hold.</summary>
    public static class Ensure
    {
        /// <summary>Throws ObjectDisposedException when the object says it was disposed (an IDisposableEx).</summary>
        public static void NotDisposed(object obj)
        {
            var disposable = obj as IDisposableEx;
            if (disposable != null && disposable.IsDisposed)
                throw new ObjectDisposedException(obj.GetType().Name);
        }
    }

    /// <summary>Base class whose Dispose(bool) runs at most once.</summary>
    public abstract class DisposableObject : IDisposableEx
    {
        private readonly object disposeLock = new object();

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            lock (disposeLock)
            {
                if (IsDisposed) return;
                IsDisposed = true;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
