// Stand-in for Ninject 1.x: service locator contract and disposable base class.
using System;

namespace Ninject.Core.Infrastructure
{
    /// <summary>Resolves services by type.</summary>
    public interface ILocator
    {
        T Get<T>();
    }

    /// <summary>Base class whose Dispose(bool) runs at most once.</summary>
    public abstract class DisposableObject : IDisposable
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
