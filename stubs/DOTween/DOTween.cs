// Stands in for DOTween (DG.Tweening): DOTween.To and Sequence (Append, AppendInterval), OnComplete,
// played over the engine's frame loop (Player.FrameTick).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal TweenCallback onComplete;
        readonly Action<float> tick;

        // A new tween plays by itself from the next frame tick on, unless a sequence takes it first.
        protected Tween()
        {
            tick = dt => { if (Goto(elapsed + dt)) Player.FrameTick -= tick; };
            Player.FrameTick += tick;
        }

        internal void Detach() => Player.FrameTick -= tick;

        // Moves to time t; true once the end is reached (OnComplete has then run).
        internal bool Goto(float t)
        {
            elapsed = Math.Min(t, duration);
            Apply();
            if (elapsed < duration) return false;
            onComplete?.Invoke();
            return true;
        }

        protected abstract void Apply();
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        Vector3 start, end;
        bool started;

        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            (this.getter, this.setter, this.end, this.duration) = (getter, setter, end, duration);
        }

        protected override void Apply()
        {
            if (!started) (start, started) = (getter(), true);
            float k = elapsed / duration;
            k *= 2 - k; // OutQuad, DOTween's default ease
            setter(new Vector3(start.x + (end.x - start.x) * k, start.y + (end.y - start.y) * k, start.z + (end.z - start.z) * k));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new();
        int next;

        public Sequence Append(Tween t)
        {
            t.Detach();
            items.Add((duration, t));
            duration += t.duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        protected override void Apply()
        {
            // At the sequence's end every child ends too, whatever the float sums say.
            for (; next < items.Count && elapsed >= items[next].at; next++)
                if (!items[next].tween.Goto(elapsed >= duration ? items[next].tween.duration : elapsed - items[next].at)) break;
        }
    }

    public static class DOTween
    {
        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration) => new(getter, setter, endValue, duration);

        public static Sequence Sequence() => new();
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
