// Stands in for UniRx: Unit, Observable.Timer, Subscribe, SubscribeOnMainThread, a coroutine's ToObservable,
// WhenAll, ToAwaitableEnumerator and MainThreadDispatcher, all on the engine's frame loop (no threads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default;
    }

    class AnonymousObservable<T>(Func<IObserver<T>, IDisposable> subscribe) : IObservable<T>
    {
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    class AnonymousObserver<T> : IObserver<T>
    {
        public Action<T> Next;
        public Action Done;
        public void OnNext(T value) => Next?.Invoke(value);
        public void OnError(Exception error) => throw error;
        public void OnCompleted() => Done?.Invoke();
    }

    class Disposable(Action dispose) : IDisposable
    {
        public void Dispose() => dispose();
    }

    public static class Observable
    {
        // Ticks on the frame loop: the first once dueTime has passed, then one each period (or done, with none).
        public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan? period = null) => new AnonymousObservable<long>(o =>
        {
            double at = dueTime.TotalSeconds, time = 0;
            long count = 0;
            Action<float> tick = null;
            tick = dt =>
            {
                for (time += dt; time >= at; at += period.Value.TotalSeconds)
                {
                    o.OnNext(count++);
                    if (period == null)
                    {
                        Player.FrameTick -= tick;
                        o.OnCompleted();
                        return;
                    }
                }
            };
            Player.FrameTick += tick;
            return new Disposable(() => { Player.FrameTick -= tick; at = double.MaxValue; });
        });

        // Runs the coroutine when subscribed; one Unit when it ends.
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine) => new AnonymousObservable<Unit>(o =>
        {
            var c = Player.StartCoroutine(Run(coroutine, o));
            return new Disposable(() => Player.StopCoroutine(c));
        });

        static IEnumerator Run(IEnumerator coroutine, IObserver<Unit> o)
        {
            yield return coroutine;
            o.OnNext(Unit.Default);
            o.OnCompleted();
        }

        // One Unit once every source has completed.
        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources) => new AnonymousObservable<Unit>(o =>
        {
            var list = sources.ToList();
            int left = list.Count;
            var subs = list.Select(s => s.Subscribe(new AnonymousObserver<Unit> { Done = () =>
            {
                if (--left > 0) return;
                o.OnNext(Unit.Default);
                o.OnCompleted();
            } })).ToList();
            return new Disposable(() => subs.ForEach(s => s.Dispose()));
        });

        // A coroutine that waits until the source completes.
        public static IEnumerator ToAwaitableEnumerator<T>(this IObservable<T> source)
        {
            bool done = false;
            source.Subscribe(new AnonymousObserver<T> { Done = () => done = true });
            while (!done) yield return null;
        }

        // Everything already runs on the frame loop, the main thread.
        public static IObservable<T> SubscribeOnMainThread<T>(this IObservable<T> source) => source;

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonymousObserver<T> { Next = onNext });
    }

    public static class MainThreadDispatcher
    {
        // Runs the action at the next frame tick.
        public static void Post(Action<object> action, object state) =>
            Observable.Timer(TimeSpan.Zero).Subscribe(_ => action(state));

        public static Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(routine);
    }
}
