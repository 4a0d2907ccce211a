// Stands in for DOTween (DG.Tweening): tweens, sequences and the updater object that drives them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public abstract class Tween
    {
        internal bool unscaled;
        internal bool autoKill = true;
        internal bool playing = true;
        internal bool complete;
        internal bool killed;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;

        protected Tween()
        {
            DOTween.Add(this);
        }

        // Moves the tween on by dt; returns the time left over once it has completed, -1 before that.
        internal abstract float Advance(float dt);

        internal abstract void GoToStart();

        protected float Finish(float left)
        {
            complete = true;
            playing = false;
            onComplete?.Invoke();
            if (autoKill)
            {
                Kill();
            }
            return left;
        }

        /// <summary>
        /// includeDelay is ignored because tweens in this stub have no delays. DOTween takes the
        /// delay into account when rewinding.
        /// </summary>
        public void Rewind(bool includeDelay = true)
        {
            if (!killed)
            {
                GoToStart();
                playing = false;
            }
        }

        public void Restart()
        {
            if (!killed)
            {
                GoToStart();
                playing = true;
            }
        }

        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            if (complete && !this.complete && loops >= 0)
            {
                Advance(float.PositiveInfinity);
            }
            killed = true;
            DOTween.tweens.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        private readonly UnityEngine.Object target;
        private readonly float duration;
        private readonly Action startup;
        private readonly Action<float> apply;
        private bool started;
        private float position;
        private int loopIndex;

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal override float Advance(float dt)
        {
            if (target == null)
            {
                Kill();
                return -1f;
            }
            if (!started)
            {
                startup();
                started = true;
            }
            position += dt;
            while (position >= duration && (loops < 0 ? duration > 0f : loopIndex < loops - 1))
            {
                position -= duration;
                loopIndex++;
            }
            if (position < duration)
            {
                apply(Progress(position / duration));
                return -1f;
            }
            float left = position - duration;
            position = duration;
            apply(Progress(1f));
            return Finish(left);
        }

        internal override void GoToStart()
        {
            position = 0f;
            loopIndex = 0;
            complete = false;
            if (started && target != null)
            {
                apply(0f);
            }
        }

        private float Progress(float f)
        {
            switch (loopType)
            {
                case LoopType.Yoyo:
                    return loopIndex % 2 == 0 ? f : 1f - f;
                case LoopType.Incremental:
                    return loopIndex + f;
                default:
                    return f;
            }
        }
    }

    public class Sequence : Tween
    {
        private readonly List<object> parts = new List<object>();
        private int index;
        private float waited;

        internal Sequence()
        {
        }

        public Sequence Append(Tween t)
        {
            DOTween.tweens.Remove(t);
            t.autoKill = false;
            t.loops = Math.Max(t.loops, 1);
            parts.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            parts.Add(interval);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            parts.Add(callback);
            return this;
        }

        internal override float Advance(float dt)
        {
            while (index < parts.Count)
            {
                object part = parts[index];
                if (part is float interval)
                {
                    if (waited + dt < interval)
                    {
                        waited += dt;
                        return -1f;
                    }
                    dt -= interval - waited;
                    waited = 0f;
                }
                else if (part is Tween t)
                {
                    dt = t.Advance(dt);
                    if (t.killed)
                    {
                        Kill();
                        return -1f;
                    }
                    if (dt < 0f)
                    {
                        return -1f;
                    }
                }
                index++;
                (part as TweenCallback)?.Invoke();
                if (killed)
                {
                    return -1f;
                }
            }
            return Finish(dt);
        }

        internal override void GoToStart()
        {
            for (int i = Math.Min(index, parts.Count - 1); i >= 0; i--)
            {
                (parts[i] as Tween)?.GoToStart();
            }
            index = 0;
            waited = 0f;
            complete = false;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenUpdater updater;

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Add(Tween t)
        {
            if (updater == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenUpdater>();
            }
            tweens.Add(t);
        }
    }

    internal class DOTweenUpdater : MonoBehaviour
    {
        private void Update()
        {
            foreach (Tween t in DOTween.tweens.ToArray())
            {
                if (t.playing && !t.killed)
                {
                    t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
                }
            }
        }

        private void OnDestroy()
        {
            foreach (Tween t in DOTween.tweens)
            {
                t.killed = true;
            }
            DOTween.tweens.Clear();
        }
    }
}
