// Stand-in for DOTween (DG.Tweening): tweens and sequences that really run on the frame loop.
// As in DOTween, a hidden "[DOTween]" object (kept across scene loads) drives every tween from
// its Update with the frame's Time.deltaTime; DOTween.Update(dt) is that step. A tween takes its
// start value when it first runs, interpolates towards its end value (with the simple eases the
// game uses), repeats for its loops (-1 = forever; Yoyo plays every other loop backwards), calls
// OnComplete when done and is then killed. Tweens appended to a sequence are driven by it.
// A tween whose target object has been destroyed is killed (DOTween's safe mode).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Linear, OutQuad, InCubic, Flash }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal Ease ease;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal bool active = true;      // false once killed
        internal bool playing = true;
        internal bool started;            // start values taken
        internal bool completed;
        internal bool nested;             // driven by a sequence
        internal float elapsed;           // time played, over all loops

        internal abstract float Duration { get; }
        internal virtual void Startup() { }
        // Puts the tween at a position (0..Duration) inside one loop.
        internal abstract void Goto(float position);

        internal float FullDuration => Duration * Math.Max(1, loops);

        internal static float Evaluate(Ease ease, float k)
        {
            switch (ease)
            {
                case Ease.OutQuad: return k * (2f - k);
                case Ease.InCubic: return k * k * k;
                default: return k;
            }
        }

        // Puts the tween at a time counted over all its loops.
        internal void GotoElapsed(float time)
        {
            if (!started) { started = true; Startup(); }
            float d = Duration;
            if (d <= 0f) { Goto(0f); return; }
            int loop = (int)(time / d);
            float inLoop = time - loop * d;
            if (loops >= 0 && loop >= loops) { loop = loops - 1; inLoop = d; }
            else if (loop > 0 && inLoop == 0f) { loop--; inLoop = d; }
            bool backwards = loopType == LoopType.Yoyo && loop % 2 == 1;
            Goto(backwards ? d - inLoop : inLoop);
        }

        // Advances a free-standing tween; true once it has played all its loops.
        internal bool Advance(float dt)
        {
            elapsed += dt;
            if (loops < 0 && Duration <= 0f) { GotoElapsed(0f); return false; }
            if (loops >= 0 && elapsed >= FullDuration)
            {
                GotoElapsed(FullDuration);
                return true;
            }
            GotoElapsed(elapsed);
            return false;
        }

        internal void Complete()
        {
            if (completed) return;
            completed = true;
            try { onComplete?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { ease = Ease.OutQuad; }
    }

    // A tweener over one value: taken from its getter at startup, written through its setter.
    internal sealed class ValueTweener : Tweener
    {
        readonly float duration;
        internal Action startup;
        internal Action<float> apply;

        internal ValueTweener(object target, float duration) { this.target = target; this.duration = duration; }

        internal static ValueTweener Make<T>(object target, Func<T> getter, Action<T> setter, T end, float duration,
            Func<T, T, float, T> interpolate)
        {
            var tw = new ValueTweener(target, duration);
            T from = default;
            tw.startup = () => from = getter();
            tw.apply = k => setter(interpolate(from, end, k));
            DOTween.Add(tw);
            return tw;
        }

        internal override float Duration => duration;
        internal override void Startup() => startup();

        internal override void Goto(float position)
        {
            if (TargetDestroyed) return;
            float k = duration > 0f ? Math.Clamp(position / duration, 0f, 1f) : 1f;
            apply(Evaluate(ease, k));
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<(float start, Tween tween)> items = new List<(float, Tween)>();
        float lastStart;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration
        {
            get
            {
                float d = 0f;
                foreach (var (start, tween) in items) d = Math.Max(d, start + tween.FullDuration);
                return d;
            }
        }

        internal void Add(Tween tween, float start)
        {
            if (tween == null) return;
            tween.nested = true;
            DOTween.Remove(tween);
            lastStart = start;
            items.Add((start, tween));
        }

        internal void AppendTween(Tween tween) => Add(tween, Duration);
        internal void JoinTween(Tween tween) => Add(tween, lastStart);

        internal override void Goto(float position)
        {
            float d = Duration;
            if (d > 0f) position = Evaluate(ease, Math.Clamp(position / d, 0f, 1f)) * d;
            // Finished tweens first, then the ones not reached yet (back to their start, last first),
            // then the running ones, so a running tween's value wins over the others on the same target.
            foreach (var (start, tween) in items)
            {
                if (!tween.active || position - start < tween.FullDuration) continue;
                tween.GotoElapsed(tween.FullDuration);
                tween.Complete();
            }
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var (start, tween) = items[i];
                if (tween.active && tween.started && position < start) tween.GotoElapsed(0f);
            }
            foreach (var (start, tween) in items)
            {
                float local = position - start;
                if (tween.active && local >= 0f && local < tween.FullDuration) tween.GotoElapsed(local);
            }
        }

        internal void KillNested()
        {
            foreach (var (_, tween) in items) tween.active = false;
        }
    }

    // WaitForCompletion's yield: a coroutine waits on it until the tween completes or is killed.
    sealed class TweenCompletion : YieldInstruction, IEnumerator
    {
        readonly Tween tween;
        internal TweenCompletion(Tween tween) { this.tween = tween; }
        public object Current => null;
        public bool MoveNext() => tween.active && !tween.completed;
        public void Reset() { }
    }

    // The hidden object whose Update drives the tweens.
    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent driver;

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            ValueTweener.Make<float>(null, () => startValue, v => setter(v), endValue, duration, Mathf.Lerp);

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        internal static void Kill(Tween tween)
        {
            if (!tween.active) return;
            tween.active = false;
            (tween as Sequence)?.KillNested();
            tweens.Remove(tween);
        }

        internal static void KillTarget(object target)
        {
            foreach (var t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) Kill(t);
        }

        // One step of every running tween: dt seconds of game time.
        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.nested) continue;
                if (t.TargetDestroyed) { Kill(t); continue; }
                if (!t.playing) continue;
                bool done;
                try { done = t.Advance(dt); }
                catch (Exception e) { Debug.LogException(e); Kill(t); continue; }
                if (done && t.active)
                {
                    t.Complete();
                    Kill(t);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.AppendTween(t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.JoinTween(t); return s; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }
        public static void Kill(this Tween t)
        {
            if (t != null) DOTween.Kill(t);
        }
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenCompletion(t);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            ValueTweener.Make(target, () => target.position, v => target.position = v, endValue, duration, Vector3.Lerp);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            ValueTweener.Make(target, () => target.position.x,
                x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration, Mathf.Lerp);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            ValueTweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.Lerp);

        // Moves to endValue while rising and falling numJumps times, jumpPower high.
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            int jumps = Math.Max(1, numJumps);
            var s = DOTween.Sequence();
            s.target = target;
            var move = ValueTweener.Make(target, () => target.position, v => target.position = v, endValue, duration,
                (a, b, k) =>
                {
                    float phase = k * jumps - (float)Math.Floor(k * jumps);
                    return Vector3.Lerp(a, b, k) + Vector3.up * (jumpPower * 4f * phase * (1f - phase));
                });
            move.ease = Ease.Linear;
            s.AppendTween(move);
            return s;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            ValueTweener.Make(target, () => target.color.a,
                a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Mathf.Lerp);

        public static void DOKill(this Component target) => DOTween.KillTarget(target);
    }
}
