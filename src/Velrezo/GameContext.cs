using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Velrezo
{
    /// <summary>
    /// Holds the game's modules and the frame-loop timers; Initialize makes everything anew, so
    /// the game can start again after Dispose.
    /// </summary>
    public class GameContext
    {
        internal static GameContext Current { get; private set; }
        readonly List<GameModule> _modules = new List<GameModule>();
        readonly List<Timer> _timers = new List<Timer>();
        double _time;

        internal MonoBehaviour Runner { get; private set; }

        public void Initialize()
        {
            Dispose();
            Current = this;
            // Entities are plain classes: their coroutines run on this object.
            var go = new GameObject(nameof(GameContext));
            Object.DontDestroyOnLoad(go);
            Runner = go.AddComponent<ContextRunner>();
            _modules.Add(new StorageManager());
            _modules.Add(new AudioManager());
            _modules.Add(new ConfigManager());
            _modules.Add(new PresenterManager());
            _modules.Add(new EventManager());
            _modules.Add(new UIManager());
            _modules.Add(new RedDotSystem());
            _modules.Add(new Interpreter());
        }

        public T GetModule<T>() => _modules.OfType<T>().First();

        /// <summary>
        /// Ticks every due timer once; timers registered or disposed meanwhile wait for the next frame.
        /// </summary>
        public void Update(float deltaTime)
        {
            _time += deltaTime;
            foreach (var timer in _timers.ToArray())
            {
                if (timer.Disposed)
                    _timers.Remove(timer);
                else if (_time >= timer.Next)
                {
                    timer.Next += timer.Interval;
                    timer.OnTick(timer.Count++);
                }
            }
        }

        internal IDisposable AddTimer(float delay, float interval, Action<long> onTick)
        {
            var timer = new Timer { Next = _time + delay, Interval = interval, OnTick = onTick };
            _timers.Add(timer);
            return timer;
        }

        public void Dispose()
        {
            foreach (var module in _modules)
                module.OnDispose();
            _modules.Clear();
            _timers.Clear();
            if (Runner != null)
                Object.Destroy(Runner.gameObject);
            Runner = null;
        }

        sealed class Timer : IDisposable
        {
            public double Next;
            public float Interval;
            public long Count;
            public Action<long> OnTick;
            public bool Disposed;

            public void Dispose() => Disposed = true;
        }
    }

    internal sealed class ContextRunner : MonoBehaviour { }

    public abstract class GameModule
    {
        public virtual void OnDispose() { }
    }

    /// <summary>
    /// Base of presenters and windows: coroutines and timers on the game's frame loop.
    /// </summary>
    public abstract class Entity
    {
        protected Coroutine StartCoroutine(System.Collections.IEnumerator routine) =>
            GameContext.Current.Runner.StartCoroutine(routine);

        /// <summary>
        /// The first tick comes after delay seconds (at the earliest on the next frame), then one
        /// every interval; the argument counts the ticks from 0.
        /// </summary>
        protected IDisposable RegisterTimer(float delay, float interval, Action<long> onTick) =>
            GameContext.Current.AddTimer(delay, interval, onTick);
    }
}
