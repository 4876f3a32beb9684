// Stand-in for DOTween (DG.Tweening): DOScale, DOColor and DOFloat tweens that run over the frames, with loops (Yoyo),
// speed-based durations, OnComplete/onComplete, Kill, Restart and SetAutoKill.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal bool speedBased;
        internal bool autoKill = true;
        internal bool killed;
        internal bool complete;
        internal bool started;
        internal float elapsed;
        internal int completedLoops;

        internal abstract bool TargetAlive { get; }
        internal abstract void Capture();
        internal abstract float Distance { get; }
        internal abstract void Apply(float t);

        internal void Step(float dt)
        {
            if (!started)
            {
                started = true;
                Capture();
                if (speedBased) duration = duration > 0 ? Distance / duration : 0;
            }
            elapsed += dt;
            while (duration <= 0 || elapsed >= duration)
            {
                elapsed = duration <= 0 ? 0 : elapsed - duration;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    Apply(loopType == LoopType.Yoyo && completedLoops % 2 == 0 ? 0 : 1);
                    complete = true;
                    killed = autoKill;
                    onComplete?.Invoke();
                    return;
                }
            }
            // Progress is linear here, with no ease; DOTween eases with Ease.OutQuad unless
            // SetEase picks another ease.
            float t = elapsed / duration;
            Apply(loopType == LoopType.Yoyo && completedLoops % 2 == 1 ? 1 - t : t);
        }
    }

    public class Tweener : Tween
    {
        private readonly UnityEngine.Object target;
        private readonly Func<float[]> getter;
        private readonly Action<float[]> setter;
        private readonly float[] end;
        private float[] start;

        internal Tweener(UnityEngine.Object target, Func<float[]> getter, Action<float[]> setter, float[] end, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            DOTween.active.Add(this);
        }

        internal override bool TargetAlive => target;
        internal override void Capture() => start = getter();
        internal override float Distance => (float)Math.Sqrt(start.Zip(end, (a, b) => (b - a) * (b - a)).Sum());
        internal override void Apply(float t) => setter(t >= 1 ? end : t <= 0 ? start : start.Zip(end, (a, b) => a + (b - a) * t).ToArray());
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        internal static void Update(float dt)
        {
            foreach (Tween t in active.ToList())
            {
                if (!t.TargetAlive) t.killed = true;
                if (!t.killed && !t.complete) t.Step(dt);
            }
            active.RemoveAll(t => t.killed);
        }

        internal static void KillAll() => active.Clear();
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => new[] { target.localScale.x, target.localScale.y, target.localScale.z },
                v => target.localScale = new Vector3(v[0], v[1], v[2]), new[] { endValue.x, endValue.y, endValue.z }, duration);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            new Tweener(target, () => new[] { target.color.r, target.color.g, target.color.b, target.color.a },
                v => target.color = new Color(v[0], v[1], v[2], v[3]), new[] { endValue.r, endValue.g, endValue.b, endValue.a }, duration);

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) =>
            new Tweener(target, () => new[] { target.GetFloat(property) }, v => target.SetFloat(property, v[0]), new[] { endValue }, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            t.speedBased = isSpeedBased;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// The complete argument is ignored here. DOTween's Kill(true) first sends the tween to its
        /// end values and fires OnComplete. This stub only marks the tween killed, so its callback
        /// never runs.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false) => t.killed = true;

        /// <summary>Rewinds to the start values and plays again; a killed tween stays killed.</summary>
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t.killed) return;
            if (t.started) t.Apply(0);
            t.elapsed = 0;
            t.completedLoops = 0;
            t.complete = false;
        }
    }
}
