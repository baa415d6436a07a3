/*
 * Keeps handler lists keyed by integer event ids and calls them synchronously when an event is
 * published. Each GameEventArgs<T> type takes its id from a shared counter the first time its
 * static field is read, so ids depend on the order of first use. Publish with a sender uses the
 * args' own id, and ReferencePool.Take simply makes a new instance on each call.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Velrezo
{
    public interface IEventManager
    {
        void Subscribe(int eventId, EventHandler<GameEventArgs> handler);
        void Unsubscribe(int eventId, EventHandler<GameEventArgs> handler);
        void Publish(int eventId, GameEventArgs e);
        void Publish(object sender, GameEventArgs e);
        void Publish<T>(object sender) where T : GameEventArgs, new();
    }

    public abstract class GameEventArgs : EventArgs
    {
        static int _lastId;

        /// <summary>
        /// Interlocked keeps the counter consistent if ids are made on several threads.
        /// </summary>
        internal static int NextId() => Interlocked.Increment(ref _lastId);

        internal abstract int Id { get; }
    }

    public abstract class GameEventArgs<T> : GameEventArgs
    {
        /// <summary>
        /// Static per closed generic type: the first type touched gets 1, the next 2, and so on.
        /// </summary>
        public static readonly int EventId = NextId();

        internal override int Id => EventId;
    }

    public static class ReferencePool
    {
        public static T Take<T>() where T : class, new() => new T();

        public static T Take<T>(Action<T> initialize) where T : class, new()
        {
            var item = new T();
            initialize?.Invoke(item);
            return item;
        }
    }

    /// <summary>
    /// Calls the handlers at once, over a copy of the list, so a handler may unsubscribe.
    /// </summary>
    internal sealed class EventManager : GameModule, IEventManager
    {
        readonly Dictionary<int, List<EventHandler<GameEventArgs>>> _handlers =
            new Dictionary<int, List<EventHandler<GameEventArgs>>>();

        public void Subscribe(int eventId, EventHandler<GameEventArgs> handler)
        {
            if (!_handlers.TryGetValue(eventId, out var list))
                _handlers[eventId] = list = new List<EventHandler<GameEventArgs>>();
            // Duplicates are allowed: a handler added twice runs twice, and Remove takes away one
            // copy.
            list.Add(handler);
        }

        public void Unsubscribe(int eventId, EventHandler<GameEventArgs> handler)
        {
            if (_handlers.TryGetValue(eventId, out var list))
                list.Remove(handler);
        }

        /// <summary>
        /// Handlers receive a null sender from this overload.
        /// </summary>
        public void Publish(int eventId, GameEventArgs e) => Fire(eventId, null, e);

        public void Publish(object sender, GameEventArgs e) => Fire(e.Id, sender, e);

        public void Publish<T>(object sender) where T : GameEventArgs, new() => Publish(sender, new T());

        void Fire(int eventId, object sender, GameEventArgs e)
        {
            if (!_handlers.TryGetValue(eventId, out var list)) return;
            // An id with no subscribers does nothing. Because the loop runs over a copy, a handler
            // subscribed during the call only runs from the next publish.
            foreach (var handler in list.ToArray())
                handler(sender, e);
        }
    }
}
