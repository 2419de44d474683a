// Small working replacement of DG.Tweening, written from what the game calls: int and float tweens stepped at each frame's end.
using System;
using System.Collections.Generic;

namespace DG.Tweening;

public delegate T DOGetter<T>();
public delegate void DOSetter<T>(T value);
public delegate void TweenCallback();

public static class DOTween
{
    internal static readonly List<Tweener> running = new List<Tweener>();

    static DOTween()
    {
        // Tweens step after every component's LateUpdate here, while DOTween by default steps them
        // in its own Update.
        UnityEngine.Engine.OnFrameEnd += () =>
        {
            foreach (Tweener tween in running.ToArray()) tween.Step(UnityEngine.Time.deltaTime);
        };
    }

    /// <summary>The value is rounded, so it holds over several steps.</summary>
    public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
    {
        return new Tweener(getter(), endValue, duration, v => setter((int)MathF.Round(v, MidpointRounding.AwayFromZero)));
    }

    public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
    {
        return new Tweener(getter(), endValue, duration, v => setter(v));
    }
}

public class Tweener
{
    public bool active;

    private readonly Action<float> set;
    private float start, end, duration, elapsed;
    private Ease ease = Ease.OutQuad;
    private UnityEngine.AnimationCurve curve;
    private TweenCallback onUpdate, onComplete;

    internal Tweener(float start, float end, float duration, Action<float> set)
    {
        this.set = set;
        ChangeValues(start, end, duration);
    }

    public Tweener OnUpdate(TweenCallback action) { onUpdate = action; return this; }
    public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }
    public Tweener SetEase(Ease ease) { this.ease = ease; curve = null; return this; }
    public Tweener SetEase(UnityEngine.AnimationCurve animCurve) { curve = animCurve; return this; }

    /// <summary>Restarts from the new start to the new end, keeping ease and callbacks.</summary>
    public Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration)
    {
        start = Convert.ToSingle(newStartValue);
        end = Convert.ToSingle(newEndValue);
        duration = newDuration;
        elapsed = 0;
        if (!active) DOTween.running.Add(this);
        active = true;
        return this;
    }

    internal void Step(float deltaTime)
    {
        if (!active) return;
        elapsed += deltaTime;
        bool done = elapsed >= duration;
        float t = done ? 1f : elapsed / duration;
        set(done ? end : start + (end - start) * (curve != null ? curve.Evaluate(t) : EaseMath.Evaluate(ease, t)));
        onUpdate?.Invoke();
        if (!done) return;
        active = false;
        DOTween.running.Remove(this);
        onComplete?.Invoke();
    }
}
