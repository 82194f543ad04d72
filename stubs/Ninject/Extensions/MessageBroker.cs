// Stand-in for Ninject 1.x: message broker extension (an in-memory publish/subscribe service).
using System;
using System.Collections.Generic;
using Ninject.Core;

namespace Ninject.Extensions.MessageBroker
{
    /// <summary>Delivers messages published on a named channel to the channel's subscribers.</summary>
    public interface IMessageBroker
    {
        void Publish(string channel, object sender, EventArgs args);
        void Subscribe(string channel, EventHandler handler);
        void Unsubscribe(string channel, EventHandler handler);
    }

    /// <summary>Thread-safe in-memory broker; handlers run synchronously on the publishing thread.</summary>
    [Singleton]
    public class StandardMessageBroker : IMessageBroker
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, EventHandler> channels = new Dictionary<string, EventHandler>(StringComparer.Ordinal);

        public void Publish(string channel, object sender, EventArgs args)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            EventHandler handlers;
            lock (sync) channels.TryGetValue(channel, out handlers);
            if (handlers != null) handlers(sender, args ?? EventArgs.Empty);
        }

        public void Subscribe(string channel, EventHandler handler)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (handler == null) throw new ArgumentNullException("handler");
            lock (sync)
            {
                EventHandler handlers;
                channels.TryGetValue(channel, out handlers);
                channels[channel] = handlers + handler;
            }
        }

        public void Unsubscribe(string channel, EventHandler handler)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            lock (sync)
            {
                EventHandler handlers;
                if (!channels.TryGetValue(channel, out handlers)) return;
                handlers -= handler;
                if (handlers == null) channels.Remove(channel);
                else channels[channel] = handlers;
            }
        }
    }

    /// <summary>Binds IMessageBroker; the framework host wires [Publish]/[Subscribe] members to it.</summary>
    public class MessageBrokerModule : StandardModule
    {
        public override void Load()
        {
            // This stub's module only binds the broker, unlike Ninject's, which also adds the
            // kernel strategies that connect [Publish] events and [Subscribe] handlers during
            // activation.
            Bind<IMessageBroker>().To<StandardMessageBroker>();
        }
    }
}
